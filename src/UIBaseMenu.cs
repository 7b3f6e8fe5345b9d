/*
 * Base for menus built from an ordered list of selectables. Awake hooks select, submit and
 * pointer-up triggers on each entry to play UI sounds. Once the game reports loaded, the first
 * Update calls OnLoadComplete, which links up and down navigation across the interactable entries
 * and selects the first one. Later Updates pull the selection back into the list whenever it
 * leaves. OnEnable clears this state, so each enable repeats the setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

using DarkTonic.MasterAudio;

[ExecuteInEditMode]
public class UIBaseMenu : MonoBehaviour
{
	[SerializeField] protected List<Selectable> m_buttonOrder;
	/// <summary>
	/// First interactable entry found by UpdateNavigation. Once set it is kept, and it is only
	/// cleared in OnEnable.
	/// </summary>
	protected Selectable m_firstInteractable;

	private bool m_loadComplete;
	private bool m_isCanceled;

	public void Awake()
	{
		AddEventListeners();
	}

	public void Start()
	{
		if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded)
		{
			return;
		}

		UpdateNavigation();
	}

	protected virtual void OnEnable()
	{
		if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded)
		{
			return;
		}

		m_firstInteractable = null;
		m_loadComplete = false;
		m_isCanceled = false;
	}

	/// <summary>
	/// Navigation is built before m_loadComplete turns true, so the selection made there plays no
	/// select sound.
	/// </summary>
	protected virtual void OnLoadComplete()
	{
		UpdateNavigation();
		m_loadComplete = true;
	}

	protected virtual void Update()
	{
		if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded)
		{
			return;
		}

		if (!m_loadComplete && this.enabled)
		{
			OnLoadComplete();
		}

		// Selection is left alone while a prompt or the debug panel is open, or while the input
		// module reports no input.
		if (Game.Instance.UIController.PromptActive || (Game.Instance.IsDebugAllowed && SRDebug.Instance.IsDebugPanelVisible))
		{
			return;
		}

		if (!Game.Instance.UIController.GetComponent<InControl.InControlInputModule>().InputActive(false))
		{
			return;
		}

		if (m_firstInteractable != null)
		{
			Selectable sel = null;

			if (EventSystem.current.currentSelectedGameObject != null)
			{
				sel = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
			}

			// A null selection is never in the list, so a click on empty space that clears the
			// selection also brings back the first entry.
			if (!m_buttonOrder.Contains(sel))
			{
				EventSystem.current.SetSelectedGameObject(m_firstInteractable.gameObject);
			}
		}
	}

	public void AddEventListeners()
	{
		for (int i = 0; i < m_buttonOrder.Count; i++)
		{
			EventTrigger trigger = m_buttonOrder[i].gameObject.GetComponent<EventTrigger>();
			if (trigger == null)
			{
				trigger = m_buttonOrder[i].gameObject.AddComponent<EventTrigger>();
			}

			if (trigger != null)
			{
				// Existing trigger entries are reused by type, and are only added to the list
				// when not already present.
				EventTrigger.Entry entry1 = GetEventTriggerEntry(trigger, EventTriggerType.Select);
				UnityEngine.Events.UnityAction<BaseEventData> tempData1 = new UnityEngine.Events.UnityAction<BaseEventData>(OnSelect);
				// Removing before adding stops a repeated call from registering the same method
				// twice, since delegates for the same method and target compare equal.
				entry1.callback.RemoveListener(tempData1);
				entry1.callback.AddListener(tempData1);
				if (!trigger.triggers.Contains(entry1)) trigger.triggers.Add(entry1);

				EventTrigger.Entry entry2 = GetEventTriggerEntry(trigger, EventTriggerType.Submit);
				UnityEngine.Events.UnityAction<BaseEventData> tempData2 = new UnityEngine.Events.UnityAction<BaseEventData>(OnSubmit);
				entry2.callback.RemoveListener(tempData2);
				entry2.callback.AddListener(tempData2);
				if (!trigger.triggers.Contains(entry2)) trigger.triggers.Add(entry2);

				EventTrigger.Entry entry3 = GetEventTriggerEntry(trigger, EventTriggerType.PointerUp);
				UnityEngine.Events.UnityAction<BaseEventData> tempData3 = new UnityEngine.Events.UnityAction<BaseEventData>(OnPointerUp);
				entry3.callback.RemoveListener(tempData3);
				entry3.callback.AddListener(tempData3);
				if (!trigger.triggers.Contains(entry3)) trigger.triggers.Add(entry3);
			}
		}
	}

	public virtual void UpdateNavigation()
	{
		for (int i = 0; i < m_buttonOrder.Count; ++i)
		{
			if (m_firstInteractable == null && m_buttonOrder[i].interactable)
			{
				m_firstInteractable = m_buttonOrder[i];
			}

			// Navigation is a struct, so the edited copy has to be assigned back at the end.
			Navigation button = m_buttonOrder[i].navigation;
			if (i == 0)
			{
				 button.selectOnUp = null;
			}
			if (i == (m_buttonOrder.Count - 1))
			{
				 button.selectOnDown = null;
			}

			// Each link goes to the nearest interactable entry in that direction, skipping
			// disabled ones. For A, a disabled B and C, A moves down to C and C moves up to A.
			button.selectOnUp = null;
			for (int j = (i - 1); j >= 0; j--)
			{
				if (m_buttonOrder[j].interactable)
				{
					 button.selectOnUp = m_buttonOrder[j];
					 break;
				}
			}

			button.selectOnDown = null;
			for (int j = (i + 1); j < m_buttonOrder.Count; ++j)
			{
				if (m_buttonOrder[j].interactable)
				{
					 button.selectOnDown = m_buttonOrder[j];
					 break;
				}
			}

			 m_buttonOrder[i].navigation = button;
		}

		if (m_firstInteractable != null)
		{
			EventSystem.current.firstSelectedGameObject = m_firstInteractable.gameObject;

			Button curButton = null;
			if (EventSystem.current.currentSelectedGameObject != null)
			{
				curButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
			}

			// Only a Button in the list counts as already selected; any other current selection is
			// replaced.
			if (curButton == null || !m_buttonOrder.Contains(curButton))
			{
				EventSystem.current.SetSelectedGameObject(m_firstInteractable.gameObject);
			}
		}
	}

	/// <summary>
	/// Returns the first entry for that event type, or a new one that is not yet in the trigger's
	/// list, which the caller must add.
	/// </summary>
	public EventTrigger.Entry GetEventTriggerEntry(EventTrigger eventTrigger, EventTriggerType type)
	{
		EventTrigger.Entry entry = null;

		foreach (EventTrigger.Entry e in eventTrigger.triggers)
		{
			if (e.eventID == type)
			{
				entry = e;
				break;
			}
		}

		if (entry == null)
		{
			entry = new EventTrigger.Entry();
			entry.eventID = type;
		}

		return entry;
	}

	public virtual void OnCancel()
	{
		if (m_loadComplete)
		{
			// The flag stays set until the next OnEnable, so later submit and pointer-up events
			// play the cancel sound.
			m_isCanceled = true;
			MasterAudio.PlaySound(Game.Instance.UIController.SFXCancel);
		}
	}	

	public void AutoAddToCanvas()
	{
	}

	public void OnSelect(BaseEventData data)
	{
		if (!MasterAudio.SoundsReady)
		{
			return;
		}

		if (m_loadComplete)
		{
			MasterAudio.PlaySound(Game.Instance.UIController.SFXChangeSelection);
		}
	}

	public virtual void OnSubmit(BaseEventData data)
	{
		if (!MasterAudio.SoundsReady)
		{
			return;
		}

		if (m_loadComplete)
		{
			if (m_isCanceled)
			{
				MasterAudio.PlaySound(Game.Instance.UIController.SFXCancel);
			}
			else
			{
				MasterAudio.PlaySound(Game.Instance.UIController.SFXSelect);
			}
		}
	}

	public virtual void OnPointerUp(BaseEventData data)
	{
		if (!MasterAudio.SoundsReady)
		{
			return;
		}

		if (m_loadComplete)
		{
			if (m_isCanceled)
			{
				MasterAudio.PlaySound(Game.Instance.UIController.SFXCancel);
			}
			else
			{
				MasterAudio.PlaySound(Game.Instance.UIController.SFXSelect);
			}
		}
	}
}
