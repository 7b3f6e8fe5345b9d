// Stand-in for the engine's UnityEngine.EventSystems (UIBehaviour, EventSystem, event data, handler interfaces, ExecuteEvents, EventTrigger, BaseInputModule).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
		protected virtual void OnRectTransformDimensionsChange() { }
	}

	public enum MoveDirection { Left, Up, Right, Down, None }

	public class BaseEventData
	{
		readonly EventSystem m_EventSystem;
		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
		/// <summary>
		/// This property is write-only here and does nothing when the event data has no event
		/// system. In Unity it can also be read, giving the system's current selection.
		/// </summary>
		public GameObject selectedObject
		{
			set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		/// <summary>
		/// These three have no setter in this stub, so button always reads Left and delta and
		/// scrollDelta are always zero. In Unity they are settable and the input module fills them.
		/// </summary>
		public InputButton button { get; }
		public Vector2 delta { get; }
		public Vector2 scrollDelta { get; }
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
		public MoveDirection moveDir { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
	public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		/// <summary>
		/// Only the select, deselect, move, submit and cancel functors exist in this stub. Unity's
		/// ExecuteEvents also offers pointer, drag, drop, scroll and update-selected functors.
		/// </summary>
		public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
		public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove((AxisEventData)d);
		public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
		public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

		// The components of an active object that implement T; disabled behaviours are skipped.
		static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
		{
			var list = new List<T>();
			if (go == null || !go.activeInHierarchy) return list;
			foreach (Component c in go.GetComponents<Component>())
			{
				if (!(c is T)) continue;
				var b = c as Behaviour;
				if (b == null || b.isActiveAndEnabled) list.Add((T)(object)c);
			}
			return list;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			var list = Handlers<T>(target);
			foreach (T h in list)
			{
				try { functor(h, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			}
			return list.Count > 0;
		}

	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();
		[SerializeField] GameObject m_FirstSelected;
		GameObject m_CurrentSelected;
		BaseInputModule m_CurrentInputModule;

		// The most recently enabled event system.
		public static EventSystem current
		{
			get
			{
				while (s_Systems.Count > 0 && s_Systems[s_Systems.Count - 1] == null) s_Systems.RemoveAt(s_Systems.Count - 1);
				return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null;
			}
			// Here, assigning a system that was never enabled adds it and makes it current. Unity
			// logs an error instead. Unity's getter also returns the first enabled system, not the
			// last.
			set { s_Systems.Remove(value); if (value != null) s_Systems.Add(value); }
		}

		public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
		public bool alreadySelecting { get; private set; }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
			alreadySelecting = true;
			if (selected != m_CurrentSelected)
			{
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			alreadySelecting = false;
		}

		protected override void OnEnable() { base.OnEnable(); current = this; }

		protected override void OnDisable()
		{
			if (m_CurrentInputModule != null) { m_CurrentInputModule.DeactivateModule(); m_CurrentInputModule = null; }
			s_Systems.Remove(this);
			base.OnDisable();
		}

		// Picks the input module of this object that wants to run (activating it) and lets it process the frame.
		protected virtual void Update()
		{
			if (current != this) return;
			var modules = new List<BaseInputModule>();
			foreach (var m in GetComponents<BaseInputModule>()) if (m.IsActive()) { m.UpdateModule(); modules.Add(m); }
			BaseInputModule pick = null;
			foreach (var m in modules) if (m.IsModuleSupported() && m.ShouldActivateModule()) { pick = m; break; }
			if (pick == null && m_CurrentInputModule == null)
				foreach (var m in modules) if (m.IsModuleSupported()) { pick = m; break; }
			if (pick != null && pick != m_CurrentInputModule)
			{
				if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
				m_CurrentInputModule = pick;
				pick.ActivateModule();
				return;
			}
			if (m_CurrentInputModule != null) m_CurrentInputModule.Process();
		}
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		public virtual void Process() { }
		public virtual bool IsModuleSupported() { return true; }
		public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
		public virtual void ActivateModule() { }
		public virtual void DeactivateModule() { }
		public virtual void UpdateModule() { }
	}

	public enum EventTriggerType
	{
		/// <summary>
		/// Entries for Drop and InitializePotentialDrag are never called in this stub, because
		/// EventTrigger here has no drop or potential-drag handler. Unity's EventTrigger has both.
		/// </summary>
		PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
		Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
	}

	// Calls the entries registered for each event type it receives.
	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
		IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, IUpdateSelectedHandler,
		ISelectHandler, IDeselectHandler, IMoveHandler, ISubmitHandler, ICancelHandler
	{
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] List<Entry> m_Delegates;

		public List<Entry> triggers { get { return m_Delegates ?? (m_Delegates = new List<Entry>()); } }

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			var list = triggers;
			for (int i = 0; i < list.Count; i++)
				if (list[i].eventID == id && list[i].callback != null) list[i].callback.Invoke(eventData);
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
		public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
		public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
		public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
		public virtual void OnScroll(PointerEventData eventData) { Execute(EventTriggerType.Scroll, eventData); }
		public virtual void OnUpdateSelected(BaseEventData eventData) { Execute(EventTriggerType.UpdateSelected, eventData); }
		public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }
		public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
		public virtual void OnMove(AxisEventData eventData) { Execute(EventTriggerType.Move, eventData); }
		public virtual void OnSubmit(BaseEventData eventData) { Execute(EventTriggerType.Submit, eventData); }
		public virtual void OnCancel(BaseEventData eventData) { Execute(EventTriggerType.Cancel, eventData); }
	}
}
