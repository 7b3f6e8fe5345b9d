// Stand-in for the engine's old UnityEngine.Input and KeyCode (key, mouse and axis state set by the start and tests).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        // The engine's default input manager: button name -> keys.
        static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } }, { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } }, { "Jump", new[] { KeyCode.Space } },
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter } }, { "Cancel", new[] { KeyCode.Escape } },
            { "Horizontal", new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.D } },
            { "Vertical", new[] { KeyCode.DownArrow, KeyCode.UpArrow, KeyCode.S, KeyCode.W } },
        };

        static Input() { Engine.FrameEnded += () => { pressed.Clear(); released.Clear(); }; }

        public static Vector3 mousePosition { get; private set; }
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => pressed.Count > 0;
        public static int touchCount => 0;

        // Setters for the start and tests. Down/Up hold until the end of the frame.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down ? held.Add(key) : held.Remove(key)) (down ? pressed : released).Add(key);
        }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void ResetInputAxes() { held.Clear(); pressed.Clear(); released.Clear(); axes.Clear(); }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => released.Contains(key);
        public static bool GetKey(string name) => GetKey(ToKey(name));
        public static bool GetKeyDown(string name) => GetKeyDown(ToKey(name));
        public static bool GetKeyUp(string name) => GetKeyUp(ToKey(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static bool GetButton(string name) => Any(name, held) || (axes.TryGetValue(name, out float v) && v != 0f);
        public static bool GetButtonDown(string name) => Any(name, pressed);
        public static bool GetButtonUp(string name) => Any(name, released);
        public static float GetAxis(string name) => GetAxisRaw(name);
        // A set value wins; else Horizontal/Vertical read their keys (negative pair first).
        public static float GetAxisRaw(string name)
        {
            if (axes.TryGetValue(name, out float v)) return v;
            if (name != "Horizontal" && name != "Vertical") return 0f;
            KeyCode[] k = Keys(name);
            float r = 0f;
            for (int i = 0; i < k.Length; i++) if (held.Contains(k[i])) r = (i % 2 == 0) ? r - 1f : r + 1f;
            return Mathf.Clamp(r, -1f, 1f);
        }

        static KeyCode[] Keys(string name)
        {
            if (buttons.TryGetValue(name, out KeyCode[] k)) return k;
            if (axes.ContainsKey(name)) return new KeyCode[0];
            throw new ArgumentException("Input Button " + name + " is not setup.");
        }
        static bool Any(string name, HashSet<KeyCode> set)
        {
            foreach (KeyCode k in Keys(name)) if (set.Contains(k)) return true;
            return false;
        }
        // The engine's key names: "a", "1", "up", "left shift", "[1]", "enter", "mouse 0", "f1"...
        static KeyCode ToKey(string name)
        {
            string n = (name ?? "").Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            switch (n) { case "up": return KeyCode.UpArrow; case "down": return KeyCode.DownArrow; case "left": return KeyCode.LeftArrow; case "right": return KeyCode.RightArrow; case "enter": return KeyCode.KeypadEnter; case "`": return KeyCode.BackQuote; }
            if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode c) && !char.IsDigit(n[0])) return c;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
