// Stand-in for the engine's Time, Application, PlayerPrefs, Debug and Profiler (repeatable time, file-backed prefs, console logging).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine;

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float smoothDeltaTime => deltaTime;
    public static float time { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
    public static float timeSinceLevelLoad => time - Engine.s_levelLoadTime;
    public static float fixedTime { get; internal set; }
    public static float fixedUnscaledTime => fixedTime;
    public static int frameCount { get; internal set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float maximumDeltaTime { get; set; } = 1f / 3f;
    public static float timeScale
    {
        get => s_timeScale;
        set { if (value < 0f) Debug.LogError("Time.timeScale is out of range."); else s_timeScale = value; }
    }
    internal static float s_timeScale = 1f;
    public static bool inFixedTimeStep { get; internal set; }
    internal static void Reset()
    {
        deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = fixedTime = 0f;
        frameCount = 0; s_timeScale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f; inFixedTimeStep = false;
    }
}

public enum RuntimePlatform
{
    OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
    LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32
}

public static class Application
{
    public static string persistentDataPath => Engine.DataPath;
    public static string dataPath => AppDomain.CurrentDomain.BaseDirectory;
    public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
    public static string temporaryCachePath => Path.GetTempPath();
    public static bool isPlaying => true;
    public static bool isEditor => false;
    public static bool isConsolePlatform => false;
    public static bool isMobilePlatform => false;
    public static bool isFocused => true;
    public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    public static string version { get; set; } = "1.0";
    public static string unityVersion => "2017.4.0f1";
    public static string productName { get; set; } = "Game";
    public static string companyName { get; set; } = "";
    public static int targetFrameRate { get; set; } = -1;
    public static bool runInBackground { get; set; }
    public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    public static void Quit()
    {
        foreach (var mb in Engine.Behaviours().Where(b => b.m_awoken).ToArray()) Engine.Call(mb, "OnApplicationQuit");
        Engine.QuitRequested = true;
    }
}

public static class PlayerPrefs
{
    static Dictionary<string, string[]> s_data;
    static string s_path;
    internal static void Forget() { s_data = null; s_path = null; }
    static Dictionary<string, string[]> Data
    {
        get
        {
            string p = Path.Combine(Engine.DataPath, "PlayerPrefs.json");
            if (s_data != null && p == s_path) return s_data;
            s_path = p;
            try { s_data = File.Exists(p) ? JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(p)) : null; }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + p + ": " + e.Message); s_data = null; }
            return s_data ??= new Dictionary<string, string[]>();
        }
    }
    static string Get(string key, string type) => Data.TryGetValue(key, out var v) && v.Length == 2 && v[0] == type ? v[1] : null;
    static void Set(string key, string type, string value) { Data[key] = new[] { type, value }; Save(); }

    public static int GetInt(string key, int defaultValue = 0) => Get(key, "i") is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => Get(key, "f") is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Get(key, "s") ?? defaultValue;
    public static void SetInt(string key, int value) => Set(key, "i", value.ToString(CultureInfo.InvariantCulture));
    public static void SetFloat(string key, float value) => Set(key, "f", value.ToString("R", CultureInfo.InvariantCulture));
    public static void SetString(string key, string value) => Set(key, "s", value ?? "");
    public static bool HasKey(string key) => Data.ContainsKey(key);
    public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
    public static void DeleteAll() { Data.Clear(); Save(); }
    public static void Save()
    {
        var d = Data;
        try { Directory.CreateDirectory(Path.GetDirectoryName(s_path)); File.WriteAllText(s_path, JsonConvert.SerializeObject(d, Formatting.Indented)); }
        catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + s_path + ": " + e.Message); }
    }
}

public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

public static class Debug
{
    public static bool isDebugBuild => false;
    internal static void Write(LogType type, string msg)
    {
        string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Assert ? "Assert: " : "Error: ";
        Console.Out.WriteLine(prefix + msg);
    }
    static string Str(object o) => o == null ? "Null" : o.ToString();
    public static void Log(object message) => Write(LogType.Log, Str(message));
    public static void Log(object message, Object context) => Log(message);
    public static void LogWarning(object message) => Write(LogType.Warning, Str(message));
    public static void LogWarning(object message, Object context) => LogWarning(message);
    public static void LogError(object message) => Write(LogType.Error, Str(message));
    public static void LogError(object message, Object context) => LogError(message);
    public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
    public static void LogFormat(Object context, string format, params object[] args) => Log(string.Format(format, args));
    public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarning(string.Format(format, args));
    public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args));
    public static void LogException(Exception exception) => LogException(exception, null);
    public static void LogException(Exception exception, Object context)
    {
        while (exception is System.Reflection.TargetInvocationException && exception.InnerException != null) exception = exception.InnerException;
        string at = exception.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
        Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message + (at != null ? " (" + at + ")" : ""));
    }
    public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
    public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Str(message)); }
    public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
    public static void DrawLine(Vector3 start, Vector3 end) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
    public static void DrawRay(Vector3 start, Vector3 dir) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    public static void Break() { }
}

public static class Profiler
{
    public static int maxNumberOfSamplesPerFrame { get; set; }
    public static bool enabled { get; set; }
    public static void BeginSample(string name) { }
    public static void BeginSample(string name, Object targetObject) { }
    public static void EndSample() { }
}
