// Stand-in for the engine's UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode); scenes are built by registered builders.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single = 0, Additive = 1 }

internal sealed class SceneData
{
    static int s_next;
    internal readonly int handle = ++s_next;
    internal string name;
    internal bool loaded = true, building;
    internal SceneData(string name) { this.name = name; }
}

public struct Scene
{
    internal readonly SceneData m_data;
    internal Scene(SceneData d) { m_data = d; }
    public int handle => m_data?.handle ?? 0;
    public string name => m_data?.name;
    public bool IsValid() => m_data != null;
    public override bool Equals(object other) => other is Scene s && s.handle == handle;
    public override int GetHashCode() => handle;
    public override string ToString() => name;
}

public static class SceneManager
{
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    internal static void RaiseLoaded(SceneData s, LoadSceneMode m) => sceneLoaded?.Invoke(new Scene(s), m);
    internal static void ClearEvents() { sceneLoaded = null; }

    public static bool SetActiveScene(Scene scene)
    {
        if (scene.m_data == null || !scene.m_data.loaded || !Engine.s_scenes.Contains(scene.m_data)) return false;
        Engine.s_active = scene.m_data;
        return true;
    }

    public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
    public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestLoad(sceneName, mode, false);
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.RequestLoad(sceneName, mode, true);
}
