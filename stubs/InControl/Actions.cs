// Stand-in for InControl's player actions: PlayerAction, PlayerTwoAxisAction and PlayerActionSet (bindings with defaults, listening for new bindings, Save/Load to a string, Reset).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;

namespace InControl
{
	public class PlayerAction
	{
		readonly List<BindingSource> defaults = new List<BindingSource>();
		readonly List<BindingSource> bindings = new List<BindingSource>();
		int clearedFrame = -1;

		public string Name { get; private set; }
		public PlayerActionSet Owner { get; private set; }
		public ReadOnlyCollection<BindingSource> Bindings { get; private set; }
		public BindingListenOptions ListenOptions;

		public PlayerAction(string name, PlayerActionSet owner)
		{
			Name = name; Owner = owner; Bindings = bindings.AsReadOnly();
			owner.actions.Add(this);
		}

		public void AddDefaultBinding(params Key[] keys) { AddDefaultBinding(new KeyBindingSource(keys)); }
		public void AddDefaultBinding(Mouse control) { AddDefaultBinding(new MouseBindingSource(control)); }
		public void AddDefaultBinding(InputControlType control) { AddDefaultBinding(new DeviceBindingSource(control)); }
		public void AddDefaultBinding(BindingSource binding)
		{
			if (binding == null) return;
			if (!defaults.Contains(binding)) defaults.Add(binding);
			AddBinding(binding);
		}

		public bool AddBinding(BindingSource binding)
		{
			if (binding == null || bindings.Contains(binding)) return false;
			bindings.Add(binding);
			return true;
		}

		public bool HasBinding(BindingSource binding) { return bindings.Contains(binding); }
		public void RemoveBinding(BindingSource binding) { bindings.Remove(binding); }
		public bool FindAndRemoveBinding(BindingSource binding) { return bindings.Remove(binding); }
		public void ClearBindings() { bindings.Clear(); }
		public void ResetBindings() { bindings.Clear(); bindings.AddRange(defaults); }

		public bool ReplaceBinding(BindingSource findBinding, BindingSource withBinding)
		{
			int i = bindings.IndexOf(findBinding);
			if (i < 0 || withBinding == null) return false;
			if (bindings.Contains(withBinding)) bindings.RemoveAt(i);
			else bindings[i] = withBinding;
			return true;
		}

		// Listening: the next key, mouse button or control pressed (per the listen options) becomes a binding.
		public bool IsListeningForBinding { get { return InputManager.listening == this; } }
		public void ListenForBinding() { InputManager.listening = this; }
		public void ListenForBindingReplacing(BindingSource binding)
		{
			(ListenOptions ?? Owner.ListenOptions).ReplaceBinding = binding;
			ListenForBinding();
		}
		public void StopListeningForBinding() { if (IsListeningForBinding) InputManager.listening = null; }

		internal void Found(BindingSource binding, BindingListenOptions o)
		{
			if (o.OnBindingFound != null && !o.OnBindingFound(this, binding)) return;
			if (HasBinding(binding))
			{
				if (o.RejectRedundantBindings) Reject(o, binding, BindingSourceRejectionType.DuplicateBindingOnAction);
				return;
			}
			if (o.UnsetDuplicateBindingsOnSet)
				foreach (PlayerAction a in Owner.actions) a.FindAndRemoveBinding(binding);
			if (!o.AllowDuplicateBindingsPerSet && Owner.actions.Exists(a => a.HasBinding(binding)))
			{
				Reject(o, binding, BindingSourceRejectionType.DuplicateBindingOnActionSet);
				return;
			}
			StopListeningForBinding();
			if (o.ReplaceBinding != null) ReplaceBinding(o.ReplaceBinding, binding);
			else
			{
				if (o.MaxAllowedBindings > 0)
					while (bindings.Count >= o.MaxAllowedBindings) bindings.RemoveAt(0);
				AddBinding(binding);
			}
			if (o.OnBindingAdded != null) o.OnBindingAdded(this, binding);
		}

		void Reject(BindingListenOptions o, BindingSource binding, BindingSourceRejectionType type)
		{
			if (o.OnBindingRejected != null) o.OnBindingRejected(this, binding, type);
		}

		// State, read through the bindings: now and at the end of the previous frame. A cleared action reads 0 for the rest of the frame.
		public float Value { get { return Read(false); } }
		public float LastValue { get { return Read(true); } }
		public bool IsPressed { get { return Value != 0f; } }
		public bool WasPressed { get { return Value != 0f && LastValue == 0f; } }
		public void ClearInputState() { clearedFrame = InputManager.frame; }

		float Read(bool last)
		{
			if (clearedFrame == InputManager.frame) return 0f;
			// Owner.Device has no setter in this stub, so it stays null and every action reads
			// InputManager.ActiveDevice; in InControl a set's Device can be assigned, and its
			// actions then read only that device.
			InputDevice d = Owner.Device ?? InputManager.ActiveDevice;
			float best = 0f;
			foreach (BindingSource b in bindings)
			{
				float v = last ? b.GetLastValue(d) : b.GetValue(d);
				if (Math.Abs(v) > Math.Abs(best)) best = v;
			}
			return best;
		}
	}

	public class PlayerTwoAxisAction
	{
		readonly PlayerAction negativeX, positiveX, negativeY, positiveY;

		internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			this.negativeX = negativeX; this.positiveX = positiveX; this.negativeY = negativeY; this.positiveY = positiveY;
		}

		public float X { get { return TwoAxisInputControl.Sides(negativeX.Value, positiveX.Value); } }
		public float Y { get { return TwoAxisInputControl.Sides(negativeY.Value, positiveY.Value); } }
		public Vector2 Vector { get { return new Vector2(X, Y); } }
		public bool HasChanged
		{
			get
			{
				return X != TwoAxisInputControl.Sides(negativeX.LastValue, positiveX.LastValue)
					|| Y != TwoAxisInputControl.Sides(negativeY.LastValue, positiveY.LastValue);
			}
		}
	}

	public abstract class PlayerActionSet
	{
		internal readonly List<PlayerAction> actions = new List<PlayerAction>();
		// Device the actions read; null means InputManager.ActiveDevice.
		public InputDevice Device { get; }
		public BindingListenOptions ListenOptions { get; set; }

		protected PlayerActionSet()
		{
			ListenOptions = new BindingListenOptions();
		}

		protected PlayerAction CreatePlayerAction(string name) { return new PlayerAction(name, this); }

		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			return new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
		}

		public void Reset() { foreach (PlayerAction a in actions) a.ResetBindings(); }
		public void ClearInputState() { foreach (PlayerAction a in actions) a.ClearInputState(); }

		// "Action Name=K:LeftShift+A,M:LeftButton,D:Action1;Next Action=..." (no characters that need escaping).
		public string Save()
		{
			// This stub writes readable text, unlike InControl, whose Save returns the bindings as
			// binary data encoded in Base64. Neither form can be read by the other's Load.
			StringBuilder sb = new StringBuilder();
			foreach (PlayerAction a in actions)
			{
				if (sb.Length > 0) sb.Append(';');
				sb.Append(a.Name).Append('=');
				for (int i = 0; i < a.Bindings.Count; i++)
					sb.Append(i > 0 ? "," : "").Append(a.Bindings[i].Save());
			}
			return sb.ToString();
		}

		// Restores the bindings of the actions named in data; other actions and unreadable bindings are left out.
		public void Load(string data)
		{
			if (string.IsNullOrEmpty(data)) return;
			foreach (string entry in data.Split(';'))
			{
				int eq = entry.IndexOf('=');
				if (eq < 0) continue;
				PlayerAction a = actions.Find(x => x.Name == entry.Substring(0, eq));
				if (a == null) continue;
				a.ClearBindings();
				foreach (string b in entry.Substring(eq + 1).Split(','))
					a.AddBinding(BindingSource.Load(b));
			}
		}
	}
}
