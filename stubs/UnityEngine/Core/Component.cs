// Stand-in for the engine's UnityEngine.Component, Behaviour and MonoBehaviour (lookups, messages, enabled, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

public class Component : Object
{
    internal GameObject m_gameObject;
    internal bool m_awoken, m_onEnabled, m_started;

    public GameObject gameObject => m_gameObject;
    public Transform transform => m_gameObject?.transform;
    public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
    public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

    public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
    public Component GetComponent(string type) => m_gameObject.GetComponent(type);
    public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
    public void GetComponents<T>(List<T> results) => m_gameObject.GetComponents(results);
    public Component[] GetComponents(Type type) => m_gameObject.GetComponents(type);
    public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
    public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
    public Component GetComponentInChildren(Type type) => m_gameObject.GetComponentInChildren(type);
    public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    public void GetComponentsInChildren<T>(List<T> results) => m_gameObject.GetComponentsInChildren(false, results);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_gameObject.GetComponentsInChildren(includeInactive, results);
    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentsInChildren(type, includeInactive);
    public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    public Component GetComponentInParent(Type type) => m_gameObject.GetComponentInParent(type);
    public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentsInParent<T>(includeInactive);

    public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, null, options);
    public void SendMessage(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessage(methodName, value, options);
    public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_gameObject.SendMessageUpwards(methodName, value, options);
    public void BroadcastMessage(string methodName) => m_gameObject.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
    public void BroadcastMessage(string methodName, object parameter) => m_gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
    public void BroadcastMessage(string methodName, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, null, options);
    public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, parameter, options);
}

public class Behaviour : Component
{
    internal bool m_enabled = true;
    public bool enabled
    {
        get => m_enabled;
        set { if (m_enabled == value) return; m_enabled = value; Engine.EnabledChanged(this); }
    }
    public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy && (!(this is MonoBehaviour) || m_onEnabled);
}

public class MonoBehaviour : Behaviour
{
    public bool useGUILayout { get; set; } = true;

    public static void print(object message) => Debug.Log(message);

    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
    public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
    public Coroutine StartCoroutine(string methodName, object value)
    {
        var m = Engine.FindMethod(GetType(), methodName, value == null ? -1 : 1);
        if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
        var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
        return Engine.StartCoroutine(this, e, methodName);
    }
    public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
    public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.m_routine == routine);
    public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
    public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.m_method == methodName);
    public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

    public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
    public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
    public void CancelInvoke() => Engine.CancelInvoke(this, null);
    public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    public bool IsInvoking() => Engine.IsInvoking(this, null);
    public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
}
