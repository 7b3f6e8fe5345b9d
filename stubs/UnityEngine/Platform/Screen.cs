// Stand-in for the engine's UnityEngine.Screen, Resolution, ScreenOrientation, QualitySettings and Cursor (settings held, and kept in PlayerPrefs as a standalone player keeps them).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class Screen
    {
        static Resolution R(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };

        // Kept in PlayerPrefs under the engine's own keys, as a standalone player keeps them across runs.
        public static int width => PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
        public static int height => PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
        public static bool fullScreen { get => PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", 1) == 1; set => PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", value ? 1 : 0); }
        /// <summary>
        /// Fixed in this stub, while in Unity it follows the device.
        /// </summary>
        public static ScreenOrientation orientation { get; } = ScreenOrientation.LandscapeLeft;
        public static Resolution currentResolution => R(width, height);
        /// <summary>
        /// A fixed list here, while Unity lists the modes the display supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { R(1280, 720), R(1366, 768), R(1600, 900), R(1920, 1080) };

        public static void SetResolution(int w, int h, bool full) { PlayerPrefs.SetInt("Screenmanager Resolution Width", w); PlayerPrefs.SetInt("Screenmanager Resolution Height", h); fullScreen = full; }
    }

    public static class QualitySettings
    {

        public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() => PlayerPrefs.GetInt("UnityGraphicsQuality", 5);
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        /// <summary>
        /// applyExpensiveChanges is ignored, and only the stored level changes.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { if (index >= 0 && index < names.Length) PlayerPrefs.SetInt("UnityGraphicsQuality", index); }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
