// Stand-in for the engine's UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode); scenes are built by registered builders.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single = 0, Additive = 1 }

internal sealed class SceneData
{
    static int s_next;
    internal readonly int handle = ++s_next;
    internal string name, path;
    internal int buildIndex = -1;
    internal bool loaded = true, building;
    internal SceneData(string name, int buildIndex) { this.name = name; path = name == "" ? "" : "Assets/Scenes/" + name + ".unity"; this.buildIndex = buildIndex; }
}

public struct Scene
{
    internal readonly SceneData m_data;
    internal Scene(SceneData d) { m_data = d; }
    public int handle => m_data?.handle ?? 0;
    public string name => m_data?.name;
    public string path => m_data?.path;
    public int buildIndex => m_data?.buildIndex ?? -1;
    public bool isLoaded => m_data != null && m_data.loaded;
    public bool isDirty => false;
    public int rootCount => GetRootGameObjects().Length;
    public bool IsValid() => m_data != null;
    public GameObject[] GetRootGameObjects() => m_data == null ? new GameObject[0] : Engine.Roots(m_data).ToArray();
    public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
    public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
    public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    public override bool Equals(object other) => other is Scene s && s.handle == handle;
    public override int GetHashCode() => handle;
    public override string ToString() => name;
}

public static class SceneManager
{
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    public static event UnityAction<Scene> sceneUnloaded;
    public static event UnityAction<Scene, Scene> activeSceneChanged;
    internal static void RaiseLoaded(SceneData s, LoadSceneMode m) => sceneLoaded?.Invoke(new Scene(s), m);
    internal static void RaiseUnloaded(SceneData s) => sceneUnloaded?.Invoke(new Scene(s));
    internal static void RaiseActiveChanged(SceneData a, SceneData b) => activeSceneChanged?.Invoke(new Scene(a), new Scene(b));
    internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }

    public static int sceneCount => Engine.s_scenes.Count;
    public static int sceneCountInBuildSettings => Engine.s_builders.Count;
    public static Scene GetActiveScene() => new Scene(Engine.s_active);
    public static bool SetActiveScene(Scene scene)
    {
        if (scene.m_data == null || !scene.m_data.loaded || !Engine.s_scenes.Contains(scene.m_data)) return false;
        var old = Engine.s_active; Engine.s_active = scene.m_data;
        if (old != scene.m_data) RaiseActiveChanged(old, scene.m_data);
        return true;
    }
    public static Scene GetSceneAt(int index) => new Scene(Engine.s_scenes[index]);
    public static Scene GetSceneByName(string name) => new Scene(Engine.s_scenes.FirstOrDefault(s => s.name == name || s.path == name));
    public static Scene GetSceneByPath(string scenePath) => GetSceneByName(scenePath);
    public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(Engine.s_scenes.FirstOrDefault(s => s.buildIndex == buildIndex));

    public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
    public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestLoad(sceneName, mode, false);
    public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.RequestLoad(Engine.NameOf(sceneBuildIndex), mode, false);
    public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.RequestLoad(sceneName, mode, true);
    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.RequestLoad(Engine.NameOf(sceneBuildIndex), mode, true);
    public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
    public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
    public static AsyncOperation UnloadSceneAsync(Scene scene) => Engine.Unload(scene.m_data);
    public static void MoveGameObjectToScene(GameObject go, Scene scene)
    {
        if (go.transform.parent != null || scene.m_data == null) { Debug.LogError("MoveGameObjectToScene: only root GameObjects can be moved to a valid scene."); return; }
        Engine.SetScene(go, scene.m_data);
    }
}
