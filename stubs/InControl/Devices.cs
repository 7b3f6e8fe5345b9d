// Stand-in for InControl's input plumbing: InputManager (active device, keyboard/mouse read from UnityEngine.Input, per-frame edges, binding listening), InputDevice, NativeInputDevice, InputControl, TwoAxisInputControl and InControlInputModule.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace InControl
{
	// One control of a device: its value now and at the end of the previous frame.
	public class InputControl
	{
		internal float value, last;
		public InputControlType Target { get; private set; }
		public InputControl(InputControlType target) { Target = target; }
		public float Value { get { return value; } }
		public float LastValue { get { return last; } }
		public bool IsPressed { get { return value != 0f; } }
		public bool WasPressed { get { return value != 0f && last == 0f; } }
		public bool HasChanged { get { return value != last; } }
	}

	// Stick or pad made of four direction controls.
	public class TwoAxisInputControl
	{
		readonly InputControl left, right, down, up;
		internal TwoAxisInputControl(InputControl left, InputControl right, InputControl down, InputControl up)
		{
			this.left = left; this.right = right; this.down = down; this.up = up;
		}
		public float X { get { return Sides(left.value, right.value); } }
		public float Y { get { return Sides(down.value, up.value); } }
		public Vector2 Vector { get { return new Vector2(X, Y); } }
		public bool IsPressed { get { return X != 0f || Y != 0f; } }

		// The stronger side wins; equal sides cancel.
		internal static float Sides(float negative, float positive)
		{
			float n = Math.Abs(negative), p = Math.Abs(positive);
			return n == p ? 0f : n > p ? -n : p;
		}
	}

	public class InputDevice
	{
		readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();
		public string Name { get; protected set; }

		public InputDevice(string name) { Name = name; }

		public InputControl GetControl(InputControlType type)
		{
			InputControl c;
			if (!controls.TryGetValue(type, out c)) controls[type] = c = new InputControl(type);
			return c;
		}

		// State setter for the start and tests. A whole axis (LeftStickX...) sets its two directions.
		public void SetControl(InputControlType type, float value)
		{
			switch (type)
			{
				case InputControlType.LeftStickX: SetAxis(InputControlType.LeftStickLeft, InputControlType.LeftStickRight, value); break;
				case InputControlType.LeftStickY: SetAxis(InputControlType.LeftStickDown, InputControlType.LeftStickUp, value); break;
				case InputControlType.RightStickX: SetAxis(InputControlType.RightStickLeft, InputControlType.RightStickRight, value); break;
				case InputControlType.RightStickY: SetAxis(InputControlType.RightStickDown, InputControlType.RightStickUp, value); break;
				case InputControlType.DPadX: SetAxis(InputControlType.DPadLeft, InputControlType.DPadRight, value); break;
				case InputControlType.DPadY: SetAxis(InputControlType.DPadDown, InputControlType.DPadUp, value); break;
				default: GetControl(type).value = value; break;
			}
		}

		void SetAxis(InputControlType negative, InputControlType positive, float value)
		{
			GetControl(negative).value = Math.Max(-value, 0f);
			GetControl(positive).value = Math.Max(value, 0f);
		}

		public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
		public InputControl DPadLeft { get { return GetControl(InputControlType.DPadLeft); } }
		public InputControl DPadRight { get { return GetControl(InputControlType.DPadRight); } }
		public InputControl LeftStickLeft { get { return GetControl(InputControlType.LeftStickLeft); } }
		public InputControl LeftStickRight { get { return GetControl(InputControlType.LeftStickRight); } }
		public TwoAxisInputControl LeftStick { get { return Stick(InputControlType.LeftStickLeft); } }
		public TwoAxisInputControl RightStick { get { return Stick(InputControlType.RightStickLeft); } }
		public TwoAxisInputControl DPad { get { return Stick(InputControlType.DPadLeft); } }

		// Pressed while any control other than a stick or pad direction is.
		public InputControl AnyButton
		{
			get
			{
				InputControl any = new InputControl(InputControlType.None);
				foreach (InputControl c in controls.Values)
					if (!IsDirection(c.Target))
					{
						if (c.value != 0f) any.value = 1f;
						if (c.last != 0f) any.last = 1f;
					}
				return any;
			}
		}

		/// <summary>
		/// Both do nothing in this stub, unlike InControl, which passes vibration on to devices
		/// that support it.
		/// </summary>
		public void Vibrate(float intensity) { }
		public void StopVibration() { }

		internal IEnumerable<InputControl> Controls { get { return controls.Values; } }
		internal bool AnyPressed { get { return AnyButton.IsPressed || LeftStick.IsPressed || RightStick.IsPressed || DPad.IsPressed; } }

		internal void Commit()
		{
			foreach (InputControl c in controls.Values) c.last = c.value;
		}

		// Each stick and the pad are declared Up, Down, Left, Right: found from the Left control.
		TwoAxisInputControl Stick(InputControlType leftType)
		{
			return new TwoAxisInputControl(GetControl(leftType), GetControl(leftType + 1), GetControl(leftType - 1), GetControl(leftType - 2));
		}

		internal static bool IsDirection(InputControlType t)
		{
			return t >= InputControlType.LeftStickUp && t <= InputControlType.DPadRight
				&& t != InputControlType.LeftStickButton && t != InputControlType.RightStickButton;
		}
	}

	public class InputDeviceProfile
	{
		public string Name;
	}

	public class NativeInputDevice : InputDevice
	{
		public InputDeviceProfile profile;
		public NativeInputDevice(string profileName) : base(profileName) { profile = new InputDeviceProfile { Name = profileName }; }
	}

	public static class InputManager
	{
		static InputDevice active;
		static readonly List<InputDevice> devices = new List<InputDevice>();
		static readonly BindingSourceListener[] listeners = { new KeyBindingSourceListener(), new MouseBindingSourceListener(), new DeviceBindingSourceListener() };
		internal static PlayerAction listening;
		internal static int frame;

		/// <summary>
		/// This stub never raises it, because the active device never changes; InControl raises it
		/// when a different device becomes active.
		/// </summary>
		public static event Action<InputDevice> OnActiveDeviceChanged;

		static InputManager()
		{
			Engine.FrameStarted += Listen;
			Engine.FrameEnded += Commit;
		}

		// A plain gamepad is active from the start.
		public static InputDevice ActiveDevice
		{
			// On first read this creates and registers a device named Gamepad, so it is never
			// null. InControl instead returns InputDevice.Null while no controller is active.
			get { if (active == null) { active = new InputDevice("Gamepad"); devices.Add(active); } return active; }
		}

		public static bool AnyKeyIsPressed
		{
			get
			{
				foreach (Key k in KeyInfo.All)
					if (KeyInfo.IsDown(k, false)) return true;
				return false;
			}
		}

		// Keyboard and mouse state live in UnityEngine.Input; these set it by InControl's names.
		public static void SetKey(Key key, bool down)
		{
			KeyCode[] codes = KeyInfo.Codes(key);
			if (codes.Length > 0) Input.SetKey(codes[0], down);
		}

		public static void SetMouseButton(Mouse button, bool down)
		{
			if (button != Mouse.None) Input.SetMouseButton((int)button - 1, down);
		}

		static void Listen()
		{
			PlayerAction a = listening;
			if (a == null) return;
			BindingListenOptions o = a.ListenOptions ?? a.Owner.ListenOptions;
			InputDevice d = a.Owner.Device ?? ActiveDevice;
			foreach (BindingSourceListener l in listeners)
			{
				BindingSource b = l.Listen(o, d);
				if (b != null) { a.Found(b, o); return; }
			}
		}

		static void Commit()
		{
			foreach (InputDevice d in devices) d.Commit();
			frame++;
		}
	}

	// Event-system module for menus: sends move, submit and cancel to the selected object from the active device
	// (pad/left stick, Action1, Action2) and the keyboard (arrows, Return/Space, Escape); holds whether mouse input is on.
	public class InControlInputModule : BaseInputModule
	{
		public bool allowMouseInput = true;

		public void DisableMouse() { allowMouseInput = false; }
		public void EnableMouse() { allowMouseInput = true; }

		// True while keys, gamepad controls or (when asked and allowed) mouse buttons are held.
		public bool InputActive(bool includeMouse)
		{
			if (InputManager.AnyKeyIsPressed || InputManager.ActiveDevice.AnyPressed) return true;
			return includeMouse && allowMouseInput && (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2));
		}

		EventSystem System { get { EventSystem es = GetComponent<EventSystem>(); return es != null ? es : EventSystem.current; } }

		public override void ActivateModule()
		{
			base.ActivateModule();
			EventSystem es = System;
			if (es == null) return;
			GameObject select = es.currentSelectedGameObject;
			if (select == null) select = es.firstSelectedGameObject;
			es.SetSelectedGameObject(select, new BaseEventData(es));
		}

		/// <summary>
		/// Each press sends one move here, with no repeat while a direction is held and no pointer
		/// or mouse events. InControl's module repeats moves while a direction is held and
		/// processes the mouse when allowMouseInput is set.
		/// </summary>
		public override void Process()
		{
			EventSystem es = System;
			GameObject selected = es != null ? es.currentSelectedGameObject : null;
			if (selected == null) return;
			InputDevice d = InputManager.ActiveDevice;
			float x = Pressed(d, Key.RightArrow, Key.None, InputControlType.DPadRight, InputControlType.LeftStickRight) - Pressed(d, Key.LeftArrow, Key.None, InputControlType.DPadLeft, InputControlType.LeftStickLeft);
			float y = Pressed(d, Key.UpArrow, Key.None, InputControlType.DPadUp, InputControlType.LeftStickUp) - Pressed(d, Key.DownArrow, Key.None, InputControlType.DPadDown, InputControlType.LeftStickDown);
			if (x != 0f || y != 0f)
			{
				MoveDirection dir = x > 0f ? MoveDirection.Right : x < 0f ? MoveDirection.Left : y > 0f ? MoveDirection.Up : MoveDirection.Down;
				ExecuteEvents.Execute(selected, new AxisEventData(es) { moveDir = dir }, ExecuteEvents.moveHandler);
			}
			if (Pressed(d, Key.Return, Key.Space, InputControlType.Action1) > 0f)
				ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.submitHandler);
			else if (Pressed(d, Key.Escape, Key.None, InputControlType.Action2) > 0f)
				ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.cancelHandler);
		}

		// 1 when one of the keys or controls went down this frame.
		static float Pressed(InputDevice d, Key k1, Key k2, params InputControlType[] controls)
		{
			bool down = KeyInfo.WasPressed(k1) || KeyInfo.WasPressed(k2);
			foreach (InputControlType c in controls) down |= d.GetControl(c).WasPressed;
			return down ? 1f : 0f;
		}
	}
}
