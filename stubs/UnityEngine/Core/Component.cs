// Stand-in for the engine's UnityEngine.Component, Behaviour and MonoBehaviour (lookups, messages, enabled, coroutines, Invoke).
using System.Collections;

namespace UnityEngine;

public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

public class Component : Object
{
    internal GameObject m_gameObject;
    internal bool m_awoken, m_onEnabled, m_started;

    public GameObject gameObject => m_gameObject;
    public Transform transform => m_gameObject?.transform;
    /// <summary>
    /// Read-only here; Unity's Component.tag can also be set.
    /// </summary>
    public string tag { get => m_gameObject.tag; }
    public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

    public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

    public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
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
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.m_routine == routine);
    public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);

    public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
    /// <summary>
    /// Drops every pending Invoke of this behaviour; unlike Unity, no overload takes a method name.
    /// </summary>
    public void CancelInvoke() => Engine.CancelInvoke(this);
}
