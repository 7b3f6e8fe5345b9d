// Stand-in for the engine's player loop: object registry, lifecycle calls, coroutines, frames, scenes and Instantiate copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class Engine
{
    // ---- public part, for the start and the tests ----
    public static float FrameStep = 1f / 60f;
    public static bool QuitRequested;
    /// <summary>The project's Script Execution Order: the updates of a listed script run before (below 0) or after (above 0) the others' (0).</summary>
    public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();
    internal static event Action FrameStarted, FixedStepped, FrameEnded;
    /// <summary>Raised by Reset: a fresh program, whose libraries start from their prefabs again.</summary>
    internal static event Action Resetting;

    static string s_dataPath;
    public static string DataPath
    {
        get
        {
            if (s_dataPath == null)
            {
                var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                DataPath = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
            }
            return s_dataPath;
        }
        set { s_dataPath = value; try { Directory.CreateDirectory(value); } catch (Exception) { } }
    }

    public static void RegisterScene(string name, Action build)
    {
        int i = s_builders.FindIndex(b => b.Key == name);
        if (i >= 0) s_builders[i] = new KeyValuePair<string, Action>(name, build);
        else s_builders.Add(new KeyValuePair<string, Action>(name, build));
    }
    public static void RegisterResource(string path, Object asset) => Resources.s_assets[path] = asset;

    public static GameObject Prefab(string name, Transform parent = null)
    {
        var go = new GameObject(name, parent?.m_gameObject.m_scene, true);
        if (parent != null) { Link(go.m_transform, parent); ActivationChanged(go, false); }
        return go;
    }

    public static void Frame()
    {
        if (s_inFrame) throw new InvalidOperationException("Engine.Frame() called from inside a frame.");
        s_inFrame = true;
        try
        {
            EnsureActive();
            double dt = Math.Min(FrameStep, Time.maximumDeltaTime) * Time.timeScale;
            s_time += dt; s_unscaled += FrameStep;
            Time.frameCount++;
            Time.deltaTime = (float)dt; Time.unscaledDeltaTime = FrameStep;
            // realtimeSinceStartup moves on by FrameStep each frame rather than by wall-clock time
            // as in Unity, so a WaitForSecondsRealtime counts simulated frames.
            Time.time = (float)s_time; Time.unscaledTime = Time.realtimeSinceStartup = (float)s_unscaled;
            Raise(FrameStarted);
            // Start for what was enabled since the last frame began: one enabled in a fixed step starts after this frame's Updates.
            RunStarts();
            s_fixedAcc += dt;
            while (s_fixedAcc >= Time.fixedDeltaTime - 1e-7 && Time.fixedDeltaTime > 0f)
            {
                s_fixedAcc -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var mb in Updatable()) Call(mb, "FixedUpdate");
                Resume(c => c.m_wait is WaitForFixedUpdate);
                Raise(FixedStepped);
                Time.deltaTime = (float)dt;
            }
            foreach (var mb in Updatable()) Call(mb, "Update");
            int f = Time.frameCount;
            Resume(c => c.m_frame < f && (c.m_wait switch
            {
                null => true,
                WaitForSeconds _ => Time.time >= c.m_until,
                Coroutine w => w.m_done,
                AsyncOperation op => op.isDone,
                CustomYieldInstruction y => !y.keepWaiting,
                WaitForEndOfFrame _ => false,
                WaitForFixedUpdate _ => false,
                _ => true
            }));
            RunInvokes();
            foreach (var mb in Updatable()) Call(mb, "LateUpdate");
            Resume(c => c.m_wait is WaitForEndOfFrame);
            RunLoads();
            RunDestroys();
            Raise(FrameEnded);
            s_gameObjects.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
        }
        finally { s_inFrame = false; }
    }

    public static void Reset()
    {
        foreach (var g in s_gameObjects) { g.m_destroyed = true; foreach (var c in g.m_components) c.m_destroyed = true; }
        s_gameObjects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear(); s_pending.Clear();
        s_scenes.Clear(); s_builders.Clear(); Resources.s_assets.Clear(); ExecutionOrder.Clear();
        s_active = s_ddol = s_building = null;
        s_time = s_unscaled = s_fixedAcc = 0;
        Time.Reset(); PlayerPrefs.Forget(); SceneManager.ClearEvents(); Resetting?.Invoke();
        FrameStep = 1f / 60f; QuitRequested = false; s_inFrame = false;
    }

    // ---- registry ----
    internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
    static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
    internal static readonly List<SceneData> s_scenes = new List<SceneData>();
    internal static readonly List<KeyValuePair<string, Action>> s_builders = new List<KeyValuePair<string, Action>>();
    internal static SceneData s_active, s_ddol, s_building;
    static bool s_inFrame;
    static double s_time, s_unscaled, s_fixedAcc;

    internal static void Register(GameObject go) => s_gameObjects.Add(go);
    internal static void Register(MonoBehaviour mb) => s_behaviours.Add(mb);
    internal static IEnumerable<MonoBehaviour> Behaviours() => s_behaviours.Where(b => !b.m_destroyed);
    // Checked again as each is called: one disabled or destroyed earlier in the frame gets no more calls, as in the engine.
    static IEnumerable<MonoBehaviour> Updatable() => s_behaviours.Where(Updates).OrderBy(Order).ToArray().Where(Updates);
    static bool Updates(MonoBehaviour b) => !b.m_destroyed && b.m_onEnabled && b.m_started;
    static int Order(MonoBehaviour mb) => ExecutionOrder.TryGetValue(mb.GetType(), out var o) ? o : 0;
    internal static IEnumerable<GameObject> SceneObjects() => s_gameObjects.Where(g => !g.m_destroyed && g.m_scene != null).ToArray();
    internal static IEnumerable<GameObject> Roots(SceneData s) => s_gameObjects.Where(g => !g.m_destroyed && g.m_scene == s && g.m_transform.m_parent == null);
    internal static int RootIndex(Transform t) => Roots(t.m_gameObject.m_scene).ToList().IndexOf(t.m_gameObject);
    internal static SceneData EnsureActive()
    {
        if (s_active == null) { s_active = new SceneData(""); s_scenes.Add(s_active); }
        return s_active;
    }
    internal static SceneData SceneForNew() => s_building ?? EnsureActive();
    internal static void Link(Transform child, Transform parent) { child.m_parent = parent; parent.m_children.Add(child); }
    internal static void SetScene(GameObject go, SceneData s) { foreach (var g in go.Tree(true)) g.m_scene = s; }

    static void Raise(Action a)
    {
        if (a == null) return;
        foreach (Action h in a.GetInvocationList())
            try { h(); } catch (Exception e) { Debug.LogException(e); }
    }

    // ---- reflection calls ----
    static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
    internal static MethodInfo FindMethod(Type type, string name, int argc)
    {
        if (s_methods.TryGetValue((type, name, argc), out var found)) return found;
        for (var t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                int n = m.GetParameters().Length;
                if (m.Name == name && !m.IsGenericMethodDefinition && (argc < 0 ? n <= 1 : n == argc)) { found = m; if (argc >= 0 || n == 1) break; }
            }
        return s_methods[(type, name, argc)] = found;
    }
    internal static bool Call(MonoBehaviour mb, string name, params object[] args)
    {
        var m = FindMethod(mb.GetType(), name, args.Length);
        if (m == null) return false;
        Invoke(mb, m, args);
        return true;
    }
    static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
    {
        try
        {
            if (m.Invoke(mb, args.Length == 0 ? null : args) is IEnumerator e && m.ReturnType != typeof(void)) StartCoroutine(mb, e);
        }
        catch (Exception e) { Debug.LogException(e); }
    }
    internal static bool Message(IEnumerable<GameObject> gos, string name, object value)
    {
        bool any = false;
        foreach (var g in gos.ToArray())
        {
            if (g.m_destroyed || !g.activeInHierarchy) continue;
            foreach (var mb in g.m_components.OfType<MonoBehaviour>().ToArray())
            {
                var m = FindMethod(mb.GetType(), name, -1);
                if (m == null || mb.m_destroyed) continue;
                any = true;
                Invoke(mb, m, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
            }
        }
        return any;
    }

    // ---- lifecycle ----
    internal static bool Live(GameObject go) => !go.m_destroyed && go.m_scene != null && !go.m_scene.building && go.activeInHierarchy;

    internal static void ActivationChanged(GameObject go, bool was)
    {
        bool now = Live(go);
        if (now && !was) Activate(go);
        else if (was && !now) Deactivate(go);
    }
    static void Activate(GameObject go)
    {
        foreach (var c in go.m_components.ToArray()) { if (!Live(go)) return; if (c is MonoBehaviour mb) Wake(mb); }
        foreach (var t in go.m_transform.m_children.ToArray())
            if (t.m_gameObject.m_activeSelf && Live(t.m_gameObject)) Activate(t.m_gameObject);
    }
    static void Wake(MonoBehaviour mb)
    {
        if (mb.m_destroyed) return;
        if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
        if (mb.m_enabled && !mb.m_onEnabled && !mb.m_destroyed && Live(mb.m_gameObject)) { mb.m_onEnabled = true; Call(mb, "OnEnable"); }
    }
    static void Deactivate(GameObject go)
    {
        foreach (var c in go.m_components.ToArray())
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, _ => true);
                if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
            }
        foreach (var t in go.m_transform.m_children.ToArray())
            if (t.m_gameObject.m_activeSelf) Deactivate(t.m_gameObject);
    }
    internal static void EnabledChanged(Behaviour b)
    {
        if (!(b is MonoBehaviour mb) || mb.m_destroyed || mb.m_gameObject == null || !Live(mb.m_gameObject)) return;
        if (mb.m_enabled) Wake(mb);
        else if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
    }
    static void RunStarts()
    {
        foreach (var mb in s_behaviours.Where(b => !b.m_destroyed && b.m_onEnabled && !b.m_started).ToArray())
            if (mb.m_onEnabled && !mb.m_destroyed) { mb.m_started = true; Call(mb, "Start"); }
    }

    internal static Component AddComponent(GameObject go, Type type)
    {
        if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("AddComponent: '" + type + "' is not a concrete Component type."); return null; }
        if (typeof(Transform).IsAssignableFrom(type))
        {
            if (type.IsInstanceOfType(go.m_transform)) return go.m_transform;
            var old = go.m_transform; var rt = (Transform)Activator.CreateInstance(type, true);
            rt.CopyLocal(old); rt.m_gameObject = go; rt.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            foreach (var ch in old.m_children) { ch.m_parent = rt; rt.m_children.Add(ch); }
            go.m_components[go.m_components.IndexOf(old)] = rt; go.m_transform = rt; old.m_destroyed = true;
            return rt;
        }
        if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
        { Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because it doesn't allow multiple instances."); return null; }
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                if (req != null && go.GetComponent(req) == null) AddComponent(go, req);
        Component c;
        try { c = (Component)Activator.CreateInstance(type, true); }
        catch (Exception e) { Debug.LogException(e); return null; }
        go.Attach(c);
        if (c is MonoBehaviour mb && Live(go)) Wake(mb);
        return c;
    }

    // ---- destroy ----
    static readonly List<KeyValuePair<Object, double>> s_destroys = new List<KeyValuePair<Object, double>>();
    internal static void ScheduleDestroy(Object o, float t) => s_destroys.Add(new KeyValuePair<Object, double>(o, s_time + t));
    static void RunDestroys()
    {
        for (int guard = 0; guard < 100; guard++)
        {
            var due = s_destroys.Where(d => d.Value <= s_time + 1e-6).ToList();
            if (due.Count == 0) break;
            s_destroys.RemoveAll(d => d.Value <= s_time + 1e-6);
            foreach (var d in due) DestroyNow(d.Key);
        }
    }
    internal static void DestroyNow(Object o)
    {
        if (!Object.Alive(o)) return;
        if (o is GameObject go)
        {
            if (Live(go)) Deactivate(go);
            var all = go.Tree(true).ToList();
            foreach (var g in all)
                foreach (var mb in g.m_components.OfType<MonoBehaviour>().ToArray())
                    if (mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
            foreach (var g in all) { foreach (var c in g.m_components) Kill(c); g.m_destroyed = true; }
            go.m_transform.m_parent?.m_children.Remove(go.m_transform);
        }
        else if (o is Transform t) Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
        else if (o is Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
                if (mb.m_awoken) Call(mb, "OnDestroy");
            }
            c.m_gameObject?.m_components.Remove(c);
            Kill(c);
        }
        else o.m_destroyed = true;
    }
    static void Kill(Component c)
    {
        c.m_destroyed = true;
        if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); CancelInvoke(mb); mb.m_onEnabled = false; }
    }
    internal static void DontDestroy(Object target)
    {
        var go = target as GameObject ?? (target as Component)?.m_gameObject;
        if (!Object.Alive(go) || go.m_scene == null) return;
        if (go.m_transform.m_parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
        SetScene(go, s_ddol ??= new SceneData("DontDestroyOnLoad"));
    }

    // ---- find ----
    internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
    {
        var gos = SceneObjects().Where(g => includeInactive || g.activeInHierarchy);
        if (type == typeof(GameObject)) return gos;
        return gos.SelectMany(g => g.m_components).Where(c => !c.m_destroyed && type.IsInstanceOfType(c));
    }
    internal static GameObject FindGameObject(string name)
    {
        bool abs = name.StartsWith("/");
        var parts = name.Trim('/').Split('/');
        foreach (var g in SceneObjects())
        {
            if (!g.activeInHierarchy || g.m_name != parts[0] || (abs && g.m_transform.m_parent != null)) continue;
            var t = g.m_transform;
            for (int i = 1; i < parts.Length && t != null; i++)
                t = t.m_children.FirstOrDefault(c => c.m_gameObject.m_name == parts[i] && c.m_gameObject.activeInHierarchy);
            if (t != null) return t.m_gameObject;
        }
        return null;
    }

    // ---- coroutines ----
    static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
    internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
    {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (mb.m_destroyed || mb.m_gameObject == null || !mb.m_gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
            return null;
        }
        var co = new Coroutine(mb, routine);
        s_coroutines.Add(co);
        Step(co);
        return co;
    }
    static void Step(Coroutine co)
    {
        if (co.m_done) return;
        bool more;
        try { more = co.m_routine.MoveNext(); }
        catch (Exception e) { Debug.LogException(e); more = false; }
        if (co.m_done) return;
        if (!more) { Finish(co); return; }
        object y = co.m_routine.Current;
        co.m_wait = y; co.m_frame = Time.frameCount; co.m_child = null;
        if (y is WaitForSeconds w) co.m_until = Time.time + w.m_Seconds;
        else if (y is IEnumerator e && !(y is CustomYieldInstruction))
        {
            var child = new Coroutine(co.m_owner, e);
            co.m_child = child; co.m_wait = child;
            s_coroutines.Add(child);
            Step(child);
        }
    }
    static void Finish(Coroutine co)
    {
        co.m_done = true;
        foreach (var w in s_coroutines.Where(c => !c.m_done && c.m_wait == co).ToArray())
            if (CanRun(w)) Step(w); else Stop(w);
    }
    static bool CanRun(Coroutine c) => !c.m_owner.m_destroyed && c.m_owner.m_gameObject.activeInHierarchy;
    static void Stop(Coroutine c) { for (; c != null && !c.m_done; c = c.m_child) c.m_done = true; }
    static void Resume(Func<Coroutine, bool> ready)
    {
        foreach (var c in s_coroutines.ToArray())
        {
            if (c.m_done) continue;
            if (!CanRun(c)) { Stop(c); continue; }
            bool r;
            try { r = ready(c); } catch (Exception e) { Debug.LogException(e); r = true; }
            if (r) Step(c);
        }
    }
    internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
    {
        foreach (var c in s_coroutines.ToArray()) if (c.m_owner == (object)mb && !c.m_done && which(c)) Stop(c);
    }

    // ---- Invoke ----
    sealed class Pending { public MonoBehaviour mb; public string name; public double at; public bool dead; }
    static readonly List<Pending> s_invokes = new List<Pending>();
    internal static void AddInvoke(MonoBehaviour mb, string name, float time) => s_invokes.Add(new Pending { mb = mb, name = name, at = s_time + time });
    internal static void CancelInvoke(MonoBehaviour mb) { foreach (var p in s_invokes) if (p.mb == (object)mb) p.dead = true; s_invokes.RemoveAll(p => p.dead); }
    static void RunInvokes()
    {
        foreach (var p in s_invokes.ToArray())
        {
            if (p.dead || p.mb.m_destroyed) { p.dead = true; continue; }
            if (p.at > s_time + 1e-6) continue;
            p.dead = true;
            if (!Call(p.mb, p.name)) Debug.LogError("Trying to Invoke method: " + p.mb.GetType().Name + "." + p.name + " couldn't be called.");
        }
        s_invokes.RemoveAll(p => p.dead);
    }

    // ---- scenes ----
    sealed class Load { public int index; public LoadSceneMode mode; public AsyncOperation op; }
    static readonly List<Load> s_pending = new List<Load>();
    internal static AsyncOperation RequestLoad(string name, LoadSceneMode mode, bool async)
    {
        int i = s_builders.FindIndex(b => b.Key == name);
        if (i < 0)
        {
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return null;
        }
        var l = new Load { index = i, mode = mode, op = new AsyncOperation { m_readyFrame = Time.frameCount + (async ? 1 : 0) } };
        if (!async && !s_inFrame) Run(l); else s_pending.Add(l);
        return l.op;
    }
    static void RunLoads()
    {
        foreach (var l in s_pending.ToArray())
        {
            if (l.op.m_readyFrame > Time.frameCount) continue;
            s_pending.Remove(l);
            Run(l);
            // As in the engine, a coroutine waiting on the load goes on once its objects are awake, before their Start.
            Resume(c => c.m_wait == l.op);
        }
    }
    static void Run(Load l)
    {
        if (l.mode == LoadSceneMode.Single) foreach (var s in s_scenes.ToArray()) UnloadNow(s);
        var kv = s_builders[l.index];
        var sd = new SceneData(kv.Key) { building = true };
        s_scenes.Add(sd);
        if (l.mode == LoadSceneMode.Single || s_active == null) s_active = sd;
        var prev = s_building; s_building = sd;
        try { kv.Value?.Invoke(); }
        catch (Exception e) { Debug.LogException(e); }
        finally { s_building = prev; sd.building = false; }
        foreach (var root in Roots(sd).ToArray()) if (Live(root)) Activate(root);
        l.op.Complete();
        SceneManager.RaiseLoaded(sd, l.mode);
    }
    static void UnloadNow(SceneData s)
    {
        foreach (var root in Roots(s).ToArray()) DestroyNow(root);
        s.loaded = false; s_scenes.Remove(s);
        if (s_active == s) s_active = s_scenes.FirstOrDefault();
    }

    // ---- Instantiate ----
    sealed class RefEq : IEqualityComparer<Object>
    {
        public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
        public int GetHashCode(Object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
    }
    static readonly object Skip = new object();

    internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
    {
        if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        var src = original as GameObject ?? (original as Component)?.m_gameObject;
        var map = new Dictionary<Object, Object>(new RefEq());
        if (src == null)
        {
            var copy = original.ShallowClone();
            map[original] = copy;
            CopyFields(original, copy, original.GetType(), map, true, 0);
            return copy;
        }
        var root = CloneTree(src, map);
        foreach (var kv in map.ToArray())
            if (kv.Key is Component c)
            {
                CopyFields(c, kv.Value, c.GetType(), map, IsEngineType(c.GetType()), 0);
                if (c is Behaviour b) ((Behaviour)kv.Value).m_enabled = b.m_enabled;
            }
        root.m_name = src.m_name + "(Clone)";
        var t = root.m_transform; var st = src.m_transform;
        if (pos.HasValue)
        {
            t.localPosition = parent == null ? pos.Value : parent.InverseTransformPoint(pos.Value);
            t.localRotation = parent == null ? rot.Value : Quaternion.Inverse(parent.rotation) * rot.Value;
        }
        else if (parent == null || worldStays)
        {
            t.localPosition = parent == null ? st.position : parent.InverseTransformPoint(st.position);
            t.localRotation = parent == null ? st.rotation : Quaternion.Inverse(parent.rotation) * st.rotation;
        }
        if (parent != null) Link(t, parent);
        SetScene(root, parent != null ? parent.m_gameObject.m_scene : SceneForNew());
        if (Live(root)) Activate(root);
        return original is Component oc ? map[oc] : root;
    }
    static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map)
    {
        var g = new GameObject(s.m_name, null, false) { layer = s.layer, tag = s.tag, isStatic = s.isStatic, hideFlags = s.hideFlags };
        g.m_activeSelf = s.m_activeSelf;
        map[s] = g;
        foreach (var c in s.m_components)
        {
            Component n;
            try { n = (Component)Activator.CreateInstance(c.GetType(), true); }
            catch (Exception e) { Debug.LogException(e); continue; }
            if (n is Transform nt) { nt.CopyLocal((Transform)c); g.m_transform = nt; }
            g.Attach(n);
            map[c] = n;
        }
        foreach (var ch in s.m_transform.m_children) Link(CloneTree(ch.m_gameObject, map).m_transform, g.m_transform);
        return g;
    }
    static bool IsEngineType(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
    static readonly Type[] s_stop = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(object) };
    static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, bool all, int depth)
    {
        for (var t = type; t != null && Array.IndexOf(s_stop, t) < 0; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsNotSerialized || (!all && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
                var v = CopyValue(f.GetValue(src), map, all, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
    }
    static object CopyValue(object v, Dictionary<Object, Object> map, bool all, int depth)
    {
        // A null field stays null in the copy, where Unity's serializer gives a custom
        // serializable class field a new instance.
        if (v == null) return null;
        if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
        var t = v.GetType();
        if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
        // Values nested deeper than this keep the copy's own default, while Unity's serializer
        // goes down ten levels.
        if (depth > 7 || v is Delegate) return Skip;
        // Nested arrays and lists are copied here too, which Unity's serializer does not do.
        if (t.IsArray && t.GetArrayRank() == 1)
        {
            var a = (Array)v; var n = Array.CreateInstance(t.GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) { var x = CopyValue(a.GetValue(i), map, all, depth + 1); if (x == Skip) return Skip; n.SetValue(x, i); }
            return n;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            var n = (IList)Activator.CreateInstance(t);
            foreach (var e in (IList)v) { var x = CopyValue(e, map, all, depth + 1); if (x == Skip) return Skip; n.Add(x); }
            return n;
        }
        bool sys = t.Namespace != null && t.Namespace.StartsWith("System");
        if (sys && all && t.IsGenericType && v is IEnumerable)
            try { return Activator.CreateInstance(t, v); } catch (Exception) { return Skip; }
        // A struct is copied whatever its attributes, with Object references inside remapped;
        // Unity drops a custom struct not marked [Serializable].
        if (t.IsValueType) { CopyFields(v, v, t, map, all || IsEngineType(t), depth + 1); return v; }
        if ((!t.IsSerializable && !(v is Events.UnityEventBase)) || sys) return Skip;
        object copy;
        // The copy takes the value's runtime type, so a subclass in a base-typed field stays a
        // subclass; Unity's plain serialization would store only the declared type.
        try { copy = Activator.CreateInstance(t, true); } catch (Exception) { return Skip; }
        CopyFields(v, copy, t, map, IsEngineType(t), depth + 1);
        return copy;
    }
}
