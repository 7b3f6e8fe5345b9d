// Stand-in for InControl's bindings: BindingSource with its key (KeyCombo), mouse and device kinds, the listeners that turn the next press into a binding, and BindingListenOptions.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace InControl
{
	// Keyboard keys as the engine's KeyCodes (read from UnityEngine.Input) and their display names.
	static class KeyInfo
	{
		public static readonly Key[] All;
		static readonly Dictionary<Key, KeyCode[]> codes = new Dictionary<Key, KeyCode[]>();

		static KeyInfo()
		{
			List<Key> all = new List<Key>();
			foreach (Key k in Enum.GetValues(typeof(Key)))
			{
				if (k == Key.None) continue;
				all.Add(k);
				string n = k.ToString();
				string[] names = k <= Key.Control ? new[] { "Left" + n, "Right" + n }
					: n.Length == 4 && n.StartsWith("Key") ? new[] { "Alpha" + n[3] }
					: n.StartsWith("Pad") ? new[] { "Keypad" + n.Substring(3) } : new[] { n };
				List<KeyCode> list = new List<KeyCode>();
				foreach (string name in names)
				{
					KeyCode c;
					if (Enum.TryParse(name, true, out c)) list.Add(c);
				}
				codes[k] = list.ToArray();
			}
			All = all.ToArray();
		}

		public static KeyCode[] Codes(Key k)
		{
			KeyCode[] c;
			return codes.TryGetValue(k, out c) ? c : new KeyCode[0];
		}

		// Held now, or (last) held at the end of the previous frame.
		public static bool IsDown(Key k, bool last)
		{
			foreach (KeyCode c in Codes(k))
				if (last ? Input.GetKeyUp(c) || (Input.GetKey(c) && !Input.GetKeyDown(c)) : Input.GetKey(c)) return true;
			return false;
		}

		public static bool WasPressed(Key k) { return IsDown(k, false) && !IsDown(k, true); }

		public static string Name(Key k)
		{
			switch (k)
			{
				case Key.Backquote: return "`";
				case Key.Minus: return "-";
				case Key.Equals: return "=";
				case Key.LeftBracket: return "[";
				case Key.RightBracket: return "]";
				case Key.Backslash: return "\\";
				case Key.Semicolon: return ";";
				case Key.Quote: return "'";
				case Key.Comma: return ",";
				case Key.Period: return ".";
				case Key.Slash: return "/";
			}
			string n = k.ToString();
			if (n.Length == 4 && n.StartsWith("Key")) return n.Substring(3);
			if (n.StartsWith("Pad")) n = "Num" + n.Substring(3);
			return Words(n);
		}

		public static string Words(string n) { return Regex.Replace(n, "(?<=[a-z])(?=[A-Z0-9])", " "); }
	}

	public struct KeyCombo
	{
		readonly Key[] keys;
		public KeyCombo(params Key[] keys) { this.keys = keys; }
		public int IncludeCount { get { return keys == null ? 0 : keys.Length; } }
		public Key Get(int index) { return keys[index]; }

		internal bool IsDown(bool last)
		{
			if (IncludeCount == 0) return false;
			foreach (Key k in keys)
				if (!KeyInfo.IsDown(k, last)) return false;
			return true;
		}

		public override string ToString()
		{
			return IncludeCount == 0 ? "" : string.Join(" + ", Array.ConvertAll(keys, KeyInfo.Name));
		}

		internal string Save() { return IncludeCount == 0 ? "" : string.Join("+", Array.ConvertAll(keys, k => k.ToString())); }
	}

	public abstract class BindingSource : InputControlSource, IEquatable<BindingSource>
	{
		public abstract string Name { get; }
		public abstract string DeviceName { get; }
		public abstract BindingSourceType BindingSourceType { get; }
		public abstract float GetValue(InputDevice inputDevice);
		internal abstract float GetLastValue(InputDevice inputDevice);
		// Text form, e.g. "K:LeftShift+A", "M:LeftButton", "D:Action1": also what equality compares.
		internal abstract string Save();

		public bool GetState(InputDevice inputDevice) { return GetValue(inputDevice) != 0f; }

		internal static BindingSource Load(string text)
		{
			if (text == null || text.Length < 3 || text[1] != ':') return null;
			string v = text.Substring(2);
			switch (text[0])
			{
				case 'K':
					List<Key> keys = new List<Key>();
					foreach (string s in v.Split('+'))
					{
						Key k;
						if (!Enum.TryParse(s, out k) || k == Key.None) return null;
						keys.Add(k);
					}
					return new KeyBindingSource(keys.ToArray());
				case 'M':
					Mouse m;
					return Enum.TryParse(v, out m) && m != Mouse.None ? new MouseBindingSource(m) : null;
				case 'D':
					InputControlType t;
					return Enum.TryParse(v, out t) && t != InputControlType.None ? new DeviceBindingSource(t) : null;
			}
			return null;
		}

		public bool Equals(BindingSource other) { return !ReferenceEquals(other, null) && Save() == other.Save(); }
		public override bool Equals(object obj) { return Equals(obj as BindingSource); }
		public override int GetHashCode() { return Save().GetHashCode(); }
		public override string ToString() { return Name; }

		public static bool operator ==(BindingSource a, BindingSource b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}
		public static bool operator !=(BindingSource a, BindingSource b) { return !(a == b); }
	}

	public class KeyBindingSource : BindingSource
	{
		public KeyCombo Control { get; protected set; }
		public KeyBindingSource(params Key[] keys) { Control = new KeyCombo(keys); }

		public override string Name { get { return Control.ToString(); } }
		public override string DeviceName { get { return "Keyboard"; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }
		public override float GetValue(InputDevice inputDevice) { return Control.IsDown(false) ? 1f : 0f; }
		internal override float GetLastValue(InputDevice inputDevice) { return Control.IsDown(true) ? 1f : 0f; }
		internal override string Save() { return "K:" + Control.Save(); }
	}

	public class MouseBindingSource : BindingSource
	{
		public Mouse Control { get; protected set; }
		public MouseBindingSource(Mouse mouseControl) { Control = mouseControl; }

		public override string Name { get { return KeyInfo.Words(Control.ToString()).Replace("Button", "Mouse Button"); } }
		public override string DeviceName { get { return "Mouse"; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.MouseBindingSource; } }
		public override float GetValue(InputDevice inputDevice) { return IsDown(Control, false) ? 1f : 0f; }
		internal override float GetLastValue(InputDevice inputDevice) { return IsDown(Control, true) ? 1f : 0f; }
		internal override string Save() { return "M:" + Control; }

		internal static bool IsDown(Mouse m, bool last)
		{
			if (m == Mouse.None) return false;
			int b = (int)m - 1;
			return last ? Input.GetMouseButtonUp(b) || (Input.GetMouseButton(b) && !Input.GetMouseButtonDown(b)) : Input.GetMouseButton(b);
		}
	}

	public class DeviceBindingSource : BindingSource
	{
		public InputControlType Control { get; protected set; }
		public DeviceBindingSource(InputControlType control) { Control = control; }

		public override string Name { get { return KeyInfo.Words(Control.ToString()); } }
		public override string DeviceName { get { return InputManager.ActiveDevice.Name; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }
		public override float GetValue(InputDevice inputDevice) { return inputDevice == null ? 0f : inputDevice.GetControl(Control).Value; }
		internal override float GetLastValue(InputDevice inputDevice) { return inputDevice == null ? 0f : inputDevice.GetControl(Control).LastValue; }
		internal override string Save() { return "D:" + Control; }
	}

	public class BindingListenOptions
	{
		public bool IncludeControllers = true;
		public bool IncludeKeys = true;
		public bool IncludeMouseButtons;
		public bool IncludeModifiersAsFirstClassKeys;
		public uint MaxAllowedBindings;
		public bool AllowDuplicateBindingsPerSet;
		public bool UnsetDuplicateBindingsOnSet;
		public bool RejectRedundantBindings;
		public BindingSource ReplaceBinding;
		public Func<PlayerAction, BindingSource, bool> OnBindingFound;
		public Action<PlayerAction, BindingSource> OnBindingAdded;
		public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
	}

	// Listeners: each turns a press that began this frame into a candidate binding.
	public class KeyBindingSourceListener : BindingSourceListener
	{
		/// <summary>
		/// Reset does nothing here, and Listen reports a key combination on the frame it goes down.
		/// InControl's listener instead waits until the pressed keys are released before it returns
		/// the binding, and its Reset clears that progress.
		/// </summary>
		public void Reset() { }

		public BindingSource Listen(BindingListenOptions listenOptions, InputDevice device)
		{
			if (!listenOptions.IncludeKeys) return null;
			bool firstClass = listenOptions.IncludeModifiersAsFirstClassKeys;
			foreach (Key k in KeyInfo.All)
			{
				if (k <= Key.Control || (k <= Key.RightControl && !firstClass) || !KeyInfo.WasPressed(k)) continue;
				List<Key> combo = new List<Key>();
				if (!firstClass && k > Key.RightControl)
					for (Key m = Key.Shift; m <= Key.Control; m++)
						if (KeyInfo.IsDown(m, false)) combo.Add(m);
				combo.Add(k);
				return new KeyBindingSource(combo.ToArray());
			}
			return null;
		}
	}

	public class MouseBindingSourceListener : BindingSourceListener
	{
		public void Reset() { }

		public BindingSource Listen(BindingListenOptions listenOptions, InputDevice device)
		{
			if (!listenOptions.IncludeMouseButtons) return null;
			for (Mouse m = Mouse.LeftButton; m <= Mouse.MiddleButton; m++)
				if (MouseBindingSource.IsDown(m, false) && !MouseBindingSource.IsDown(m, true)) return new MouseBindingSource(m);
			return null;
		}
	}

	public class DeviceBindingSourceListener : BindingSourceListener
	{
		/// <summary>
		/// As with keys, this stub returns the control on the frame it is pressed and keeps no
		/// progress for Reset to clear. InControl's device listener waits for the control to be
		/// released first.
		/// </summary>
		public void Reset() { }

		public BindingSource Listen(BindingListenOptions listenOptions, InputDevice device)
		{
			if (!listenOptions.IncludeControllers || device == null) return null;
			foreach (InputControl c in device.Controls)
				if (c.WasPressed) return new DeviceBindingSource(c.Target);
			return null;
		}
	}
}
