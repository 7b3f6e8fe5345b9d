using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game HUD (UIController's m_hudPrefab): holds the shift, slow mo, weapon, arrow and
/// mission parts, the interact prompts, the alarm and the image and timer overlays. It follows the
/// MissionManager from StartLevel until DeregisterMissionCallbacks and raises StageComplete when
/// the stage's last required mission completes.
/// </summary>
public class HUD : MonoBehaviour
{
	[SerializeField] private HUDShiftCounter m_shiftCounter;
	[SerializeField] private HUDSlowMo m_slowMo;
	/// <summary>
	/// Fades the slow mo bar out while hidden; the bar itself stays active so it keeps its charge.
	/// </summary>
	[SerializeField] private CanvasGroup m_slowMoGroup;
	[SerializeField] private HUDWeaponDisplay m_weaponHUD;
	[SerializeField] private HUDArrowHelper m_arrowHelper;
	[SerializeField] private HUDMissionBar m_missionBar;
	/// <summary>
	/// One per optional mission of a stage, in the stage's order.
	/// </summary>
	[SerializeField] private HUDOptionalMissionDisplay[] m_optionalMissions = new HUDOptionalMissionDisplay[0];

	[SerializeField] private GameObject m_alarm;
	[SerializeField] private GameObject m_pressInteract;
	[SerializeField] private GameObject m_holdInteract;
	[SerializeField] private Image m_holdInteractFill;
	[SerializeField] private Text m_holdInteractText;

	[SerializeField] private HUDPickup m_imageOverlay;
	[SerializeField] private HUDPickup m_timerOverlay;
	[SerializeField] private Text m_timerText;

	public event Action StageComplete;

	private bool m_shiftAndSlowmoHidden;
	private bool[] m_optionalComplete = new bool[0];

	private bool m_timerActive;
	private float m_timerValue;
	private float m_timerEnd;
	private string m_timerClock;
	private Action m_timerComplete;

	public HUDShiftCounter ShiftCounter { get { return m_shiftCounter; } }
	public HUDSlowMo SlowMo { get { return m_slowMo; } }
	public HUDWeaponDisplay WeaponHUD { get { return m_weaponHUD; } }
	public HUDArrowHelper ArrowHelper { get { return m_arrowHelper; } }

	#region Level and stage
	/// <summary>
	/// Runs as each level finishes loading: hooks the mission callbacks (once) and clears what the
	/// last level left up.
	/// </summary>
	public void StartLevel()
	{
		DeregisterMissionCallbacks();
		MissionManager missions = Singleton<MissionManager>.Instance;
		missions.OnMissionChanged += MissionChanged;
		missions.OnMissionComplete += MissionCompleted;

		m_shiftCounter.StartUp();
		HidePressInteract();
		HideHoldInteract();
		HideImageOverlay();
		HideTimerOverlay();
		StopAlarm();
		ShowShiftAndSlowmo();

		// The stage's first mission may have been set before the callbacks were hooked.
		Mission active = missions.ActiveMission;
		if (m_missionBar.CurrentMission != active)
		{
			m_missionBar.UpdateMissionHiding(active, false);
		}
		if (active != null && !active.HideHUD)
		{
			m_missionBar.ShowReminder(false);
		}
	}

	/// <summary>
	/// Runs as a stage loads: clears the mission bar and shows the stage's optional missions.
	/// </summary>
	public void SetUpStageStart()
	{
		m_missionBar.ClearMissionInfo();
		m_missionBar.Hide(true);

		Stage stage = Singleton<Game>.Instance.LevelManager.CurrentStage;
		m_optionalComplete = new bool[m_optionalMissions.Length];
		for (int i = 0; i < m_optionalMissions.Length; i++)
		{
			Mission mission = null;
			if (stage != null && i < stage.OptionalMissions.Count)
			{
				mission = Singleton<MissionManager>.Instance.GetMission(stage.OptionalMissions[i].m_id);
			}
			m_optionalMissions[i].gameObject.SetActive(mission != null);
			if (mission != null)
			{
				m_optionalMissions[i].SetMission(mission);
			}
		}
	}

	public void DeregisterMissionCallbacks()
	{
		MissionManager missions = MissionManager.InstanceNoCreate;
		if (missions != null)
		{
			missions.OnMissionChanged -= MissionChanged;
			missions.OnMissionComplete -= MissionCompleted;
		}
	}

	private void MissionChanged(Mission mission, bool isUnwinding)
	{
		// Only stage missions (or none) drive the bar; optional missions have their own displays.
		if (mission == null || mission.IsStage)
		{
			m_missionBar.UpdateMissionHiding(mission, isUnwinding);
		}
	}

	private void MissionCompleted(Mission mission)
	{
		Stage stage = Singleton<Game>.Instance.LevelManager.CurrentStage;
		if (mission.IsStage)
		{
			m_missionBar.CompleteMission(mission);

			if (stage != null && stage.Missions.Count > 0
				&& mission.m_id == (string)stage.Missions[stage.Missions.Count - 1]
				&& StageComplete != null)
			{
				StageComplete();
			}
			return;
		}

		for (int i = 0; stage != null && i < m_optionalComplete.Length && i < stage.OptionalMissions.Count; i++)
		{
			if (!m_optionalComplete[i] && mission.m_id == stage.OptionalMissions[i].m_id)
			{
				m_optionalComplete[i] = true;
				m_optionalMissions[i].CompleteMission();
			}
		}
	}
	#endregion

	#region Shift and slow mo
	public void ShowShiftAndSlowmo()
	{
		if (m_shiftAndSlowmoHidden)
		{
			m_shiftAndSlowmoHidden = false;
			m_shiftCounter.ShowShiftBar();
			m_slowMoGroup.alpha = 1f;
		}
	}

	public void HideShiftAndSlowmo()
	{
		if (!m_shiftAndSlowmoHidden)
		{
			m_shiftAndSlowmoHidden = true;
			m_shiftCounter.HideShiftBar();
			m_slowMoGroup.alpha = 0f;
		}
	}

	public void NoShiftCharges()
	{
		m_shiftCounter.NoShiftCharges();
	}

	public void FailedShiftAttempt()
	{
		m_shiftCounter.FailedShiftAttempt();
	}
	#endregion

	#region Alarm and interact prompts
	public void PlayAlarm()
	{
		m_alarm.SetActive(true);
	}

	public void StopAlarm()
	{
		m_alarm.SetActive(false);
	}

	public void ShowPressInteract()
	{
		m_pressInteract.SetActive(true);
	}

	public void HidePressInteract()
	{
		m_pressInteract.SetActive(false);
	}

	public void ShowHoldInteract()
	{
		m_holdInteract.SetActive(true);
	}

	public void HideHoldInteract()
	{
		m_holdInteract.SetActive(false);
	}

	/// <summary>
	/// fill is the held fraction (0..1); term is the localization term of the prompt text.
	/// </summary>
	public void SetHoldInteract(float fill, string term)
	{
		m_holdInteractFill.fillAmount = fill;
		m_holdInteractText.text = I2.Loc.ScriptLocalization.Get(term);
	}

	public bool HoldInteractShowing()
	{
		return m_holdInteract.activeSelf;
	}
	#endregion

	#region Overlays
	public void ShowImageOverlay(Transform target, Sprite sprite)
	{
		m_imageOverlay.gameObject.SetActive(true);
		m_imageOverlay.Target = target;
		m_imageOverlay.ImageOverlay.sprite = sprite;
		m_imageOverlay.Activate();
	}

	public void HideImageOverlay()
	{
		m_imageOverlay.Deactivate();
		m_imageOverlay.gameObject.SetActive(false);
	}

	/// <summary>
	/// Counts from startValue to endValue in seconds of the named Chronos clock over target, then
	/// hides and calls onComplete.
	/// </summary>
	public void ShowTimerOverlay(Transform target, float startValue, float endValue, bool clampToScreen, string clockKey, Action onComplete)
	{
		m_timerOverlay.gameObject.SetActive(true);
		m_timerOverlay.Target = target;
		m_timerOverlay.ClampToScreen = clampToScreen;
		m_timerOverlay.Activate();
		m_timerValue = startValue;
		m_timerEnd = endValue;
		m_timerClock = clockKey;
		m_timerComplete = onComplete;
		m_timerActive = true;
		ShowTimerValue();
	}

	public void HideTimerOverlay()
	{
		m_timerActive = false;
		m_timerOverlay.Deactivate();
		m_timerOverlay.gameObject.SetActive(false);
	}

	void Update()
	{
		if (!m_timerActive)
		{
			return;
		}

		m_timerValue = Mathf.MoveTowards(m_timerValue, m_timerEnd, Chronos.Singleton<Chronos.Timekeeper>.instance.Clock(m_timerClock).deltaTime);
		ShowTimerValue();
		if (m_timerValue == m_timerEnd)
		{
			Action onComplete = m_timerComplete;
			m_timerComplete = null;
			HideTimerOverlay();
			if (onComplete != null)
			{
				onComplete();
			}
		}
	}

	private void ShowTimerValue()
	{
		m_timerText.text = Mathf.CeilToInt(m_timerValue).ToString();
	}
	#endregion
}
