// Stand-in for the engine's coroutine and async types (Coroutine, WaitFor*, CustomYieldInstruction, AsyncOperation) and Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour m_owner;
    internal IEnumerator m_routine;
    internal object m_wait;          // what the routine waits on
    internal float m_until;          // WaitForSeconds deadline (scaled time)
    internal int m_frame;            // frame of the last yield
    internal bool m_done;
    internal Coroutine m_child;      // nested IEnumerator run for this routine
    internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_routine = routine; }
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal float m_Seconds;
    public WaitForSeconds(float seconds) { m_Seconds = seconds; }
}
public sealed class WaitForEndOfFrame : YieldInstruction { }
public sealed class WaitForFixedUpdate : YieldInstruction { }

public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() { }
}

public class WaitForSecondsRealtime : CustomYieldInstruction
{
    float m_until = -1f;
    public float waitTime { get; set; }
    public WaitForSecondsRealtime(float time) { waitTime = time; }
    public override bool keepWaiting
    {
        get
        {
            if (m_until < 0f) m_until = Time.realtimeSinceStartup + waitTime;
            if (Time.realtimeSinceStartup < m_until) return true;
            m_until = -1f; return false;
        }
    }
}

public class AsyncOperation : YieldInstruction
{
    internal int m_readyFrame;
    /// <summary>
    /// Unlike Unity's AsyncOperation, this has no progress, priority, allowSceneActivation or
    /// completed event.
    /// </summary>
    public bool isDone { get; internal set; }
    internal void Complete() { isDone = true; }
}

public class ResourceRequest : AsyncOperation
{
    internal Object m_asset;
    public Object asset => m_asset;
}

public static class Resources
{
    internal static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
    static Object Get(string path, Type t) => s_assets.TryGetValue(path ?? "", out var o) && o && (t == null || t.IsInstanceOfType(o)) ? o : null;

    public static T[] LoadAll<T>(string path) where T : Object => All(path, typeof(T)).Cast<T>().ToArray();
    static IEnumerable<Object> All(string path, Type t)
    {
        string pre = string.IsNullOrEmpty(path) ? "" : path.TrimEnd('/') + "/";
        return s_assets.Where(kv => (kv.Key == path || kv.Key.StartsWith(pre)) && kv.Value && t.IsInstanceOfType(kv.Value)).Select(kv => kv.Value);
    }
    public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
    public static ResourceRequest LoadAsync(string path, Type type)
    {
        var r = new ResourceRequest { m_asset = Get(path, type) };
        // The request is done before it is returned, with its asset already set, where Unity loads
        // in the background.
        r.Complete();
        return r;
    }
    public static Object GetBuiltinResource(Type type, string path) => Get(path, type);
    /// <summary>
    /// Does nothing; Unity frees the asset's memory.
    /// </summary>
    public static void UnloadAsset(Object assetToUnload) { }
}
