// Stand-in for the engine's UnityEngine.Object (identity, the engine null rule, Instantiate/Destroy/Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

public class Object
{
    static int s_nextId;
    int m_id = ++s_nextId;
    internal string m_name = "";
    internal bool m_destroyed;

    public HideFlags hideFlags { get; set; }

    public string name
    {
        get => this is Component c ? (c.m_gameObject != null ? c.m_gameObject.m_name : "") : m_name;
        set { Object o = this is Component c ? c.m_gameObject : this; if ((object)o != null) o.m_name = value ?? ""; }
    }

    public int GetInstanceID() => m_id;
    internal Object ShallowClone() { var c = (Object)MemberwiseClone(); c.m_id = ++s_nextId; c.m_name = m_name + "(Clone)"; return c; }
    public override string ToString() => name + " (" + GetType().FullName + ")";
    public override int GetHashCode() => m_id;
    public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

    internal static bool Alive(Object o) => (object)o != null && !o.m_destroyed;
    public static implicit operator bool(Object o) => Alive(o);
    public static bool operator ==(Object a, Object b)
    {
        bool la = Alive(a), lb = Alive(b);
        if (!la || !lb) return la == lb;
        return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);

    // Instantiate
    public static Object Instantiate(Object original) => Engine.Clone(original, null, false, null, null);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, true, position, rotation);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Engine.Clone(original, parent, true, position, rotation);
    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

    // Destroy
    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t) { if (Alive(obj)) Engine.ScheduleDestroy(obj, t); }
    public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
    public static void DontDestroyOnLoad(Object target) => Engine.DontDestroy(target);

    // Find
    public static Object FindObjectOfType(Type type) => Engine.FindObjects(type, false).FirstOrDefault();
    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    public static Object[] FindObjectsOfType(Type type)
    {
        var found = Engine.FindObjects(type, false).ToList();
        var arr = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
        for (int i = 0; i < arr.Length; i++) arr[i] = found[i];
        return arr;
    }
    public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();
}
