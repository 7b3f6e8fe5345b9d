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
    public static float time { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float maximumDeltaTime { get; set; } = 1f / 3f;
    /// <summary>
    /// Scripts can set Unity's Time.timeScale, but here it is read-only and only s_timeScale
    /// changes it.
    /// </summary>
    public static float timeScale => s_timeScale;
    internal static float s_timeScale = 1f;
    internal static void Reset()
    {
        deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
        frameCount = 0; s_timeScale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f;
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
    public static bool isPlaying => true;
    public static bool isConsolePlatform => false;
    /// <summary>
    /// This is always LinuxPlayer, whatever system runs the code, while Unity reports the platform
    /// actually running.
    /// </summary>
    public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    public static int targetFrameRate { get; set; } = -1;
    /// <summary>
    /// This only logs the URL, while Unity opens it.
    /// </summary>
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
    /// <summary>
    /// Unlike Unity's PlayerPrefs, this stub has no SetFloat, DeleteKey or DeleteAll, so GetFloat
    /// only finds float entries already in the file.
    /// </summary>
    public static void SetInt(string key, int value) => Set(key, "i", value.ToString(CultureInfo.InvariantCulture));
    public static void SetString(string key, string value) => Set(key, "s", value ?? "");
    public static bool HasKey(string key) => Data.ContainsKey(key);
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
    internal static void Write(LogType type, string msg)
    {
        string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Assert ? "Assert: " : "Error: ";
        Console.Out.WriteLine(prefix + msg);
    }
    static string Str(object o) => o == null ? "Null" : o.ToString();
    public static void Log(object message) => Write(LogType.Log, Str(message));
    public static void LogWarning(object message) => Write(LogType.Warning, Str(message));
    public static void LogError(object message) => Write(LogType.Error, Str(message));
    /// <summary>
    /// The context object is ignored here, while Unity uses it to link the message to that object
    /// in the Editor.
    /// </summary>
    public static void LogError(object message, Object context) => LogError(message);
    public static void LogException(Exception exception) => LogException(exception, null);
    public static void LogException(Exception exception, Object context)
    {
        while (exception is System.Reflection.TargetInvocationException && exception.InnerException != null) exception = exception.InnerException;
        string at = exception.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
        Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message + (at != null ? " (" + at + ")" : ""));
    }
}

public static class Profiler
{
    public static int maxNumberOfSamplesPerFrame { get; set; }
}
