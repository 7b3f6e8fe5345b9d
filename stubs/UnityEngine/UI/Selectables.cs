// Stand-in for the engine's UnityEngine.UI selectables (Selectable, Navigation, ColorBlock, Button, Toggle, Slider): real selection, navigation and click logic, colour tints held.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct Navigation
	{
		[Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		[SerializeField] Mode m_Mode;
		[SerializeField] Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;

		public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
		public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
		public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
		public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
		public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }
		public static Navigation defaultNavigation { get { return new Navigation { m_Mode = Mode.Automatic }; } }
	}

	[Serializable]
	public struct ColorBlock
	{
		[SerializeField] Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_DisabledColor;
		[SerializeField] float m_ColorMultiplier, m_FadeDuration;

		/// <summary>
		/// These are read-only here. Unity's ColorBlock lets each colour, the multiplier and the
		/// fade duration be set.
		/// </summary>
		public Color normalColor { get { return m_NormalColor; } }
		public Color highlightedColor { get { return m_HighlightedColor; } }
		public Color pressedColor { get { return m_PressedColor; } }
		public Color disabledColor { get { return m_DisabledColor; } }
		public float colorMultiplier { get { return m_ColorMultiplier; } }
		public float fadeDuration { get { return m_FadeDuration; } }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					m_NormalColor = Color.white, m_HighlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					m_PressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), m_DisabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
					m_ColorMultiplier = 1f, m_FadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
		IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

		static readonly List<Selectable> s_List = new List<Selectable>();

		[SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		SelectionState m_CurrentSelectionState;
		bool isPointerInside, isPointerDown, hasSelection;

		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
		public Transition transition { get { return m_Transition; } }
		public ColorBlock colors { get { return m_Colors; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } }
		protected SelectionState currentSelectionState { get { return m_CurrentSelectionState; } }

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				var es = EventSystem.current;
				if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
				if (value) UpdateSelectionState();
				InternalEvaluateAndTransition(false);
			}
		}

		// Its own flag, and no enabled CanvasGroup above it (up to one that ignores its parents) with interactable off.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (var g in t.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.interactable) return false;
					if (g.ignoreParentGroups) stop = true;
				}
				if (stop) break;
			}
			return true;
		}

		protected override void Awake()
		{
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_List.Add(this);
			var es = EventSystem.current;
			if (es != null && es.currentSelectedGameObject == gameObject) hasSelection = true;
			m_CurrentSelectionState = hasSelection ? SelectionState.Highlighted : SelectionState.Normal;
			InternalEvaluateAndTransition(true);
		}

		protected override void OnDisable()
		{
			s_List.Remove(this);
			isPointerInside = isPointerDown = hasSelection = false;
			if (m_Transition == Transition.ColorTint) StartColorTween(Color.white, true);
			base.OnDisable();
		}

		void UpdateSelectionState()
		{
			m_CurrentSelectionState = IsActive() && isPointerInside && isPointerDown ? SelectionState.Pressed
				: hasSelection || isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
		}

		void EvaluateAndTransition()
		{
			if (!IsActive() || !IsInteractable()) return;
			UpdateSelectionState();
			InternalEvaluateAndTransition(false);
		}

		void InternalEvaluateAndTransition(bool instant)
		{
			var state = m_CurrentSelectionState;
			if (IsActive() && !IsInteractable()) state = SelectionState.Disabled;
			DoStateTransition(state, instant);
		}

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			// Only ColorTint has an effect in this stub. SpriteSwap and Animation transitions do
			// nothing, unlike Unity, which swaps the sprite or fires animator triggers.
			if (!gameObject.activeInHierarchy || m_Transition != Transition.ColorTint) return;
			Color c = state == SelectionState.Highlighted ? m_Colors.highlightedColor : state == SelectionState.Pressed ? m_Colors.pressedColor
				: state == SelectionState.Disabled ? m_Colors.disabledColor : m_Colors.normalColor;
			StartColorTween(c * m_Colors.colorMultiplier, instant);
		}

		void StartColorTween(Color target, bool instant)
		{
			if (m_TargetGraphic != null) m_TargetGraphic.CrossFadeColor(target, instant ? 0f : m_Colors.fadeDuration, true, true);
		}

		public virtual void Select()
		{
			var es = EventSystem.current;
			if (es == null || es.alreadySelecting) return;
			es.SetSelectedGameObject(gameObject);
		}

		// Nearest interactable selectable whose position lies in the given direction (the engine's automatic navigation).
		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			// Distances here run between transform positions. Unity measures from the edge of this
			// rect to each candidate's rect centre, so close or overlapping controls can rank
			// differently.
			Vector3 pos = transform.position;
			float best = float.NegativeInfinity;
			Selectable found = null;
			foreach (var sel in s_List)
			{
				if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
				Vector3 v = sel.transform.position - pos;
				float dot = Vector3.Dot(dir, v);
				if (dot <= 0) continue;
				float score = dot / v.sqrMagnitude;
				if (score > best) { best = score; found = sel; }
			}
			return found;
		}

		Selectable FindOn(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
			return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
		}

		public virtual Selectable FindSelectableOnLeft() { return FindOn(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }
		public virtual Selectable FindSelectableOnRight() { return FindOn(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }
		public virtual Selectable FindSelectableOnUp() { return FindOn(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }
		public virtual Selectable FindSelectableOnDown() { return FindOn(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable sel = null;
			switch (eventData.moveDir)
			{
				case MoveDirection.Left: sel = FindSelectableOnLeft(); break;
				case MoveDirection.Right: sel = FindSelectableOnRight(); break;
				case MoveDirection.Up: sel = FindSelectableOnUp(); break;
				case MoveDirection.Down: sel = FindSelectableOnDown(); break;
			}
			if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			var es = EventSystem.current;
			if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && es != null) es.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			EvaluateAndTransition();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			isPointerDown = false;
			EvaluateAndTransition();
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; EvaluateAndTransition(); }
		public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; EvaluateAndTransition(); }
		public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; EvaluateAndTransition(); }
		public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; EvaluateAndTransition(); }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } }

		// A click: only when active and interactable.
		void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
			if (!IsActive() || !IsInteractable()) return;
			DoStateTransition(SelectionState.Pressed, false);
			StartCoroutine(OnFinishSubmit());
		}

		IEnumerator OnFinishSubmit()
		{
			float end = Time.unscaledTime + colors.fadeDuration;
			while (Time.unscaledTime < end) yield return null;
			DoStateTransition(currentSelectionState, false);
		}
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		/// <summary>
		/// No toggle group is consulted and no checkmark graphic is shown or hidden here, unlike
		/// Unity. Only the flag changes and the event fires.
		/// </summary>
		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}

		void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
	}

	/// <summary>
	/// Pointer presses and drags never set the value in this stub, since it handles neither and
	/// moves no fill or handle rect. Unity's Slider does both.
	/// </summary>
	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } }
		public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }

		protected virtual void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}

		// Left/right steps the value (a tenth of the range, or 1 for whole numbers) unless navigation leads elsewhere.
		public override void OnMove(AxisEventData eventData)
		{
			// Only a left-to-right horizontal slider is modelled. Up and Down always navigate,
			// whereas Unity steps vertical sliders on those keys and inverts the step for reversed
			// directions.
			bool left = eventData.moveDir == MoveDirection.Left, right = eventData.moveDir == MoveDirection.Right;
			if (!IsActive() || !IsInteractable() || !(left || right) || (left ? FindSelectableOnLeft() : FindSelectableOnRight()) != null)
			{
				base.OnMove(eventData);
				return;
			}
			float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
			Set(value + (left ? -step : step), true);
		}

		public override Selectable FindSelectableOnLeft()
		{
			return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();
		}

		public override Selectable FindSelectableOnRight()
		{
			return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();
		}
	}
}
