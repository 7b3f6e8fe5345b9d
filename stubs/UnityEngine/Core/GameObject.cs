// Stand-in for the engine's UnityEngine.GameObject (components, activation, tags/layers, scene membership, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> m_components = new List<Component>();
    internal Transform m_transform;
    internal bool m_activeSelf = true;
    internal SceneData m_scene;
    string m_tag = "Untagged";

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, Engine.SceneForNew(), true) { }
    public GameObject(string name, params Type[] components) : this(name)
    {
        foreach (var t in components) AddComponent(t);
    }
    internal GameObject(string name, SceneData scene, bool withTransform)
    {
        this.name = name;
        m_scene = scene;
        Engine.Register(this);
        if (withTransform) { m_transform = new Transform(); Attach(m_transform); }
    }
    internal void Attach(Component c) { c.m_gameObject = this; m_components.Add(c); if (c is MonoBehaviour mb) Engine.Register(mb); }

    public GameObject gameObject => this;
    public Transform transform => m_transform;
    /// <summary>
    /// Any int is stored here, while Unity refuses a layer outside 0 to 31 with an error.
    /// </summary>
    public int layer { get; set; }
    public bool isStatic { get; set; }
    /// <summary>
    /// Any string is kept here, and null or empty becomes Untagged, while Unity throws when the tag
    /// is not defined in its tag list.
    /// </summary>
    public string tag { get => m_tag; set => m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
    /// <summary>
    /// This is a plain string comparison, while Unity also logs an error when the tag is not
    /// defined.
    /// </summary>
    public bool CompareTag(string tag) => m_tag == tag;
    public Scene scene => new Scene(m_scene);
    public bool activeSelf => m_activeSelf;
    public bool activeInHierarchy => m_activeSelf && (m_transform?.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (m_activeSelf == value) return;
        bool was = Engine.Live(this);
        m_activeSelf = value;
        Engine.ActivationChanged(this, was);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type) => Engine.AddComponent(this, type);

    public T GetComponent<T>()
    {
        foreach (var c in m_components) if (c is T t) return t;
        return default;
    }
    public Component GetComponent(Type type)
    {
        foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c;
        return null;
    }
    public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

    internal IEnumerable<GameObject> Tree(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) yield break;
        yield return this;
        foreach (var ch in m_transform.m_children.ToArray())
            foreach (var g in ch.m_gameObject.Tree(includeInactive)) yield return g;
    }
    IEnumerable<GameObject> Ancestry() { for (var t = m_transform; t != null; t = t.m_parent) yield return t.m_gameObject; }

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.m_components).OfType<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.m_components).OfType<T>().ToArray();
    public T GetComponentInParent<T>() => Ancestry().Where(g => g.activeInHierarchy).SelectMany(g => g.m_components).OfType<T>().FirstOrDefault();

    public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
    public void SendMessage(string methodName, object value, SendMessageOptions options)
    {
        if (!Engine.Message(new[] { this }, methodName, value) && options == SendMessageOptions.RequireReceiver)
            Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }
    public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
    public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
    {
        if (!Engine.Message(Tree(false), methodName, parameter) && options == SendMessageOptions.RequireReceiver)
            Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
    }

    public static GameObject Find(string name) => Engine.FindGameObject(name);
}
