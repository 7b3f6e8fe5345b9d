// Stand-in for the engine's UnityEngine.Events (UnityAction delegates, UnityEvent with persistent and runtime listeners).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

[Serializable]
internal class PersistentCall
{
    [SerializeField] internal Object m_Target;
    [SerializeField] internal string m_MethodName;
    [SerializeField] internal UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;
    [SerializeField] internal object m_Argument; // the static argument of a one-parameter call, as the inspector sets it
    [NonSerialized] MethodInfo m_cached;

    internal void Invoke(object[] args)
    {
        if (!m_Target || m_CallState == UnityEventCallState.Off) return;
        if (m_cached == null || !m_cached.DeclaringType.IsInstanceOfType(m_Target))
        {
            m_cached = null;
            for (var t = m_Target.GetType(); t != null && m_cached == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == m_MethodName && (m.GetParameters().Length == args.Length || m.GetParameters().Length == (m_Argument != null ? 1 : 0))
                        && (m_Argument == null || m.GetParameters().Length != 1 || m.GetParameters()[0].ParameterType.IsInstanceOfType(m_Argument))) { m_cached = m; if (m.GetParameters().Length == args.Length) break; }
            if (m_cached == null) { Debug.LogError("UnityEvent: method " + m_MethodName + " not found on " + m_Target); return; }
        }
        int n = m_cached.GetParameters().Length;
        m_cached.Invoke(m_Target, n == 0 ? null : n == args.Length ? args : new[] { m_Argument });
    }
}

[Serializable]
public abstract class UnityEventBase
{
    [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
    [NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

    public void AddPersistentListener<T>(UnityAction<T> call, T argument) { AddPersistent(call); m_PersistentCalls[m_PersistentCalls.Count - 1].m_Argument = argument; }

    protected void AddPersistent(Delegate call)
    {
        if (!(call.Target is Object o)) throw new ArgumentException("A persistent listener's target must be a UnityEngine.Object.");
        m_PersistentCalls.Add(new PersistentCall { m_Target = o, m_MethodName = call.Method.Name });
    }
    protected void InvokeAll(object[] args, Action<Delegate> runtime)
    {
        foreach (var p in m_PersistentCalls.ToArray()) p.Invoke(args);
        foreach (var d in m_Calls.ToArray()) runtime(d);
    }
    public override string ToString() => base.ToString() + " " + GetType().FullName;
}

[Serializable]
public class UnityEvent : UnityEventBase
{
    /// <summary>
    /// Unlike Unity's UnityEvent, which also offers RemoveListener and RemoveAllListeners, this
    /// stub's parameterless event has no way to remove a runtime listener once it is added.
    /// </summary>
    public void AddListener(UnityAction call) => m_Calls.Add(call);
    public void AddPersistentListener(UnityAction call) => AddPersistent(call);
    public void Invoke() => InvokeAll(new object[0], d => ((UnityAction)d)());
}

[Serializable]
public abstract class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
    public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
    public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);
    public void AddPersistentListener(UnityAction call) => AddPersistent(call);
    public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
}
