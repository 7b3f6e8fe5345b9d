/*
 * Runs the stage-clear results screen. On enable it marks the stage complete, unlocks the next
 * stage, records best time and deaths, marks finished optional missions on the stage, saves and
 * sends analytics events, then slides the score panels in. FixedUpdate then advances a sequence
 * gated by m_delayTimer: the time count, then the death count, then the continue prompt, each step
 * waiting for a tween callback to re-arm the timer. Any action on the prompt fades out and either
 * loads the next stage or returns to a menu when no stage is left. All movement uses the two
 * coroutine tweens at the end.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Gradient = UnityEngine.Gradient;

using DarkTonic.MasterAudio;

public class UIResults : MonoBehaviour
{
	/// <summary>
	/// Callback run by a tween once it reaches its target; a null callback is allowed and skipped.
	/// </summary>
	private delegate void TweenComplete();

	[SerializeField] GameObject m_continue = null;
	/// <summary>
	/// Counts down in fixed steps between results steps; the sequence in FixedUpdate advances only
	/// when this crosses zero after a callback has reset it to m_delayTime.
	/// </summary>
	float m_delayTimer = 0.0f;
	[SerializeField] float m_delayTime = 0.2f;

	[Header("Time")]
	[SerializeField] Text m_timeTitle = null;
	[SerializeField] Text m_shadowTimeTitle = null;
	[SerializeField] TextTimeCounter m_timeValue = null;
	[SerializeField] TextTimeCounter m_shadowTimeValue = null;
	[SerializeField] RectTransform m_timePanel = null;
	[SerializeField] RectTransform m_timeShadowPanel = null;
	[SerializeField] float m_textStartOffset = 8.0f;
	[SerializeField] float m_shadowTextStartOffset = 8.0f;
	[SerializeField] float m_shadowTextCompleteOffset = 16.0f;
	[SerializeField] float m_textCompleteTweenTime = 0.2f;
	[SerializeField] float m_textCompleteTweenDelay = 0.2f;
	[SerializeField] GameObject m_timeBest = null;
	/// <summary>
	/// Set in Init only when an existing record was beaten; a first clear stores the time but
	/// leaves this false.
	/// </summary>
	bool m_timeIsNewBest = false;

	[Header("Deaths")]
	[SerializeField] Text m_deathTitle = null;
	[SerializeField] Text m_shadowDeathTitle = null;
	[SerializeField] TextCounter m_deathValue = null;
	[SerializeField] TextCounter m_shadowDeathValue = null;
	[SerializeField] RectTransform m_deathPanel = null;
	[SerializeField] RectTransform m_deathShadowPanel = null;
	[SerializeField] GameObject m_deathBest = null;
	[SerializeField] GameObject m_deathFlawless = null;
	[SerializeField] Gradient m_textFlawlessGradient = null;
	bool m_deathIsNewBest = false;
	/// <summary>
	/// True when the floored death count is zero; DeathTweenComplete gives it priority over a new
	/// best.
	/// </summary>
	bool m_deathIsFlawless = false;
	[SerializeField] float m_textCompleteOffset = 0.0f;
	[SerializeField] AnimationCurve m_textCompleteTween = null;
	[SerializeField] Gradient m_textGradient = null;
	[SerializeField] Gradient m_textBestGradient = null;

	[Header("Challenge Stuff")]
	[SerializeField] Text m_challenge1Text = null;
	[SerializeField] Text m_challenge1ShadowText = null;
	[SerializeField] Image m_challenge1Icon = null;
	[SerializeField] Image m_challenge1ShadowIcon = null;
	[SerializeField] RectTransform m_challenge1Panel = null;
	[SerializeField] RectTransform m_challenge1ShadowPanel = null;
	bool m_challenge1WasComplete = false;
	bool m_challenge1NeedsComplete = false;

	[SerializeField] Text m_challenge2Text = null;
	[SerializeField] Text m_challenge2ShadowText = null;
	[SerializeField] Image m_challenge2Icon = null;
	[SerializeField] Image m_challenge2ShadowIcon = null;
	[SerializeField] RectTransform m_challenge2Panel = null;
	[SerializeField] RectTransform m_challenge2ShadowPanel = null;
	bool m_challenge2WasComplete = false;
	bool m_challenge2NeedsComplete = false;

	[SerializeField] float m_challengeTextStartOffset = 4.0f;
	[SerializeField] float m_challengeShadowTextStartOffset = 4.0f;
	[SerializeField] float m_challengeShadowTextCompleteOffset = 8.0f;
	[SerializeField] float m_challengeTextCompleteTweenTime = 0.2f;
	[SerializeField] float m_challengeTextCompleteTweenDelay = 0.2f;
	[SerializeField] float m_challengeTextCompleteOffset = 0.0f;
	[SerializeField] AnimationCurve m_challengeTextCompleteTween = null;
	[SerializeField] Gradient m_challengeTextGradient = null;
	[SerializeField] Gradient m_challengeTextCompleteGradient = null;
	[SerializeField] Sprite m_challengeIcon = null;
	[SerializeField] Sprite m_challengeCompleteIcon = null;

	[Header("Tower")]
	[SerializeField] Image[] m_towerSections = null;
	/// <summary>
	/// Tower section for the next stage, blinked by FixedUpdate; stays null when no section index
	/// matches the next stage, and then nothing blinks.
	/// </summary>
	Image m_towerNextStage = null;
	float m_towerFlashTimer = 0.0f;
	[SerializeField] float m_towerFlashTime = 0.5f;

	[SerializeField] AnimationCurve m_towerTweenCurve = null;
	[SerializeField] float m_towerTweenTime = 0.5f;
	[SerializeField] float m_towerTweenDelay = 0.2f;
	[SerializeField] float m_towerStartScaleX = 2.0f;
	[SerializeField] float m_towerStartScaleY = 0.01f;
	[SerializeField] RectTransform m_towerPanel = null;

	[SerializeField] Image m_towerUndergroundOverlay = null;
	[SerializeField] Image m_towerUndergroundBacking = null;

	[SerializeField] AnimationCurve m_scoreTweenCurve = null;
	[SerializeField] float m_scoreTweenTime = 0.5f;
	[SerializeField] float m_scoreTweenDelay = 0.2f;
	[SerializeField] float m_scoreStartPosX = 2.0f;
	[SerializeField] float m_scoreStartPosY = 0.01f;
	[SerializeField] RectTransform m_stageClearPanel = null;
	[SerializeField] RectTransform m_scorePanel = null;
	/// <summary>
	/// Gates the whole FixedUpdate sequence; only ScoreTweenComplete sets it.
	/// </summary>
	bool m_scoreTweenComplete = false;

	[SoundGroup]
	[SerializeField] string m_completeSfx = null;
	[SerializeField][SoundGroup] string m_newBestSfx = null;
	[SerializeField][SoundGroup] string m_flawlessSfx = null;

	[SerializeField] Image m_backing = null;

	/// <summary>
	/// Coroutine handles are kept so the skip paths can stop a running tween before snapping its
	/// panel to the end state.
	/// </summary>
	IEnumerator m_timeTween = null;
	IEnumerator m_timeShadowTween = null;
	IEnumerator m_deathTween = null;
	IEnumerator m_deathShadowTween = null;
	IEnumerator m_challenge1Tween = null;
	IEnumerator m_challenge1ShadowTween = null;
	IEnumerator m_challenge2Tween = null;
	IEnumerator m_challenge2ShadowTween = null;
	IEnumerator m_towerTween = null;
	IEnumerator m_scoreTween = null;
	IEnumerator m_stageClearTween = null;

	void Start()
	{
	}

	void OnEnable()
	{
		// Skip setup when the game singleton does not exist yet or is not loaded, since Init reads
		// the level manager, stats and missions from it.
		if (Singleton<Game>.InstanceNoCreate == null || Singleton<Game>.Instance.IsLoaded == false)
		{
			return;
		}

		// Cleared before Init so a section from an earlier visit is not blinked when the new next
		// stage has no section.
		m_towerNextStage = null;

		Init();
	}

	private void Init()
	{
		// Tower
		Stage stage = Singleton<Game>.Instance.LevelManager.CurrentStage;
		// Sprites come from a TowerSectionOffset on each section's parent. Only the current
		// stage's section is shown; the next stage's uses the selected sprite and starts hidden,
		// to be toggled by the flash timer.
		for (int i = 0; i < m_towerSections.Length; ++i)
		{
			if (i == Singleton<Game>.Instance.LevelManager.CurrentStageIdx())
			{
				m_towerSections[i].enabled = true;
				m_towerSections[i].sprite = m_towerSections[i].transform.parent.GetComponent<TowerSectionOffset>().NormalSprite;
			}
			else if (i == Singleton<Game>.Instance.LevelManager.NextStageIdx())
			{
				m_towerNextStage = m_towerSections[i];
				m_towerSections[i].enabled = false;
				m_towerFlashTimer = m_towerFlashTime;
				m_towerSections[i].sprite = m_towerSections[i].transform.parent.GetComponent<TowerSectionOffset>().SelectedSprite;
			}
			else
			{
				m_towerSections[i].enabled = false;
				m_towerSections[i].sprite = m_towerSections[i].transform.parent.GetComponent<TowerSectionOffset>().NormalSprite;
			}
		}

		Singleton<MissionManager>.Instance.CurrentLocation = Mission.Location.StagePass;

		// Must be read before IsCompleted is set below, otherwise every clear would look like a
		// repeat.
		bool firstTimeCompleted = !(stage.IsCompleted);

		Debug.Log("firstTimeCompleted = " + firstTimeCompleted);

		stage.IsCompleted = true;
		Singleton<Game>.Instance.LevelManager.UnlockNextStage();

		m_delayTimer = m_delayTime;

		// The backing is shown only when the results screen was reached from the credits state.
		if (Singleton<Game>.Instance.UIController.PreviousState == UIController.State.Credits)
		{
			m_backing.enabled = true;
		}
		else
		{
			m_backing.enabled = false;
		}

		// Time panel
		m_timeIsNewBest = false;

		float currentTime = Singleton<StatsManager>.Instance.GetStat("PlayerTime").StagePersistent.Current;
		// A first clear always overwrites BestTime; later clears overwrite it only when strictly
		// faster, e.g. best 42.0 and current 40.5 is a new best, while an equal time is not.
		if (currentTime < Singleton<Game>.Instance.LevelManager.CurrentStage.BestTime || firstTimeCompleted)
		{
			m_timeIsNewBest = true;
			Singleton<Game>.Instance.LevelManager.CurrentStage.BestTime = currentTime;
		}
		// The record is stored on a first clear, but the badge and sound are kept for beating an
		// earlier record.
		if (firstTimeCompleted)
		{
			m_timeIsNewBest = false;
		}

		m_timeValue.StopCount();
		m_shadowTimeValue.StopCount();

		// Counters restart from zero and count up only once FixedUpdate calls StartCount; stopping
		// first halts any count left running from an earlier visit.
		m_timeValue.SetValue(0.0f);
		m_shadowTimeValue.SetValue(0.0f);
		m_timeValue.SetTarget(currentTime);
		m_shadowTimeValue.SetTarget(currentTime);

		// Panels start at the start offset and slide to the complete offset when their count
		// finishes.
		m_timePanel.anchoredPosition = new Vector2(-m_textStartOffset, -m_textStartOffset);
		m_timeShadowPanel.anchoredPosition = new Vector2(-m_shadowTextStartOffset, -m_shadowTextStartOffset);

		// Reset to the normal gradient, since an earlier visit may have left the best or flawless
		// gradient applied.
		m_timeValue.GetComponent<UnityEngine.UI.Gradient>().EffectGradient = m_textGradient;

		m_timeBest.SetActive(false);

		// Deaths panel
		m_deathIsNewBest = false;

		// The stat is stored as a float and floored, e.g. 2.7 becomes 2.
		int currentDeaths = Mathf.FloorToInt(Singleton<StatsManager>.Instance.GetStat("PlayerDeaths").StagePersistent.Current);
		if (currentDeaths < Singleton<Game>.Instance.LevelManager.CurrentStage.BestDeaths || firstTimeCompleted)
		{
			m_deathIsNewBest = true;
			Singleton<Game>.Instance.LevelManager.CurrentStage.BestDeaths = currentDeaths;
		}
		if (firstTimeCompleted)
		{
			m_deathIsNewBest = false;
		}
		// Zero deaths counts as flawless whether or not this is a first clear.
		m_deathIsFlawless = (currentDeaths == 0);

		m_deathValue.StopCount();
		m_shadowDeathValue.StopCount();

		m_deathValue.SetValue(0);
		m_shadowDeathValue.SetValue(0);
		m_deathValue.SetTarget(currentDeaths);
		m_shadowDeathValue.SetTarget(currentDeaths);

		m_deathPanel.anchoredPosition = new Vector2(-m_textStartOffset, -m_textStartOffset);
		m_deathShadowPanel.anchoredPosition = new Vector2(-m_shadowTextStartOffset, -m_shadowTextStartOffset);

		m_deathValue.GetComponent<UnityEngine.UI.Gradient>().EffectGradient = m_textGradient;

		m_deathBest.SetActive(false);
		m_deathFlawless.SetActive(false);

		// Telemetry
		GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Stage" + Singleton<Game>.Instance.LevelManager.CurrentStageIdx(), currentDeaths);
		// First-clear events are sent in addition to the per-stage events below, so a first clear
		// reports both.
		if (firstTimeCompleted)
		{
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StageTime:FirstTime:Stage" + Singleton<Game>.Instance.LevelManager.CurrentStageIdx(), currentTime);
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StageDeaths:FirstTime:Stage" + Singleton<Game>.Instance.LevelManager.CurrentStageIdx(), currentDeaths);
		}
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StageTime:Stage" + Singleton<Game>.Instance.LevelManager.CurrentStageIdx(), currentTime);
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StageDeaths:Stage" + Singleton<Game>.Instance.LevelManager.CurrentStageIdx(), currentDeaths);

		// Challenges
		m_challenge1NeedsComplete = false;
		m_challenge2NeedsComplete = false;

		// Missions are updated before querying completion so the result reflects the end of the
		// stage; only the first two optional missions are checked, each only if the stage has that
		// many.
		Singleton<MissionManager>.Instance.Update();
		if (stage.OptionalMissions.Count > 0 && Singleton<MissionManager>.Instance.IsOptionalMissionComplete(stage.OptionalMissions[0].m_id) == true)
		{
			stage.CompleteOptionalMission(stage.OptionalMissions[0].m_id);

			if (m_challenge1WasComplete == false)
			{
				m_challenge1NeedsComplete = true;
			}
		}
		if (stage.OptionalMissions.Count > 1 && Singleton<MissionManager>.Instance.IsOptionalMissionComplete(stage.OptionalMissions[1].m_id) == true)
		{
			stage.CompleteOptionalMission(stage.OptionalMissions[1].m_id);

			if (m_challenge2WasComplete == false)
			{
				m_challenge2NeedsComplete = true;
			}
		}

		// Save
		SaveManager.Save();

		// From stage index 6 upward the tower shows its underground backing and overlay.
		if (Singleton<Game>.Instance.LevelManager.CurrentStageIdx() >= 6)
		{
			m_towerUndergroundBacking.enabled = true;
			m_towerUndergroundOverlay.enabled = true;
		}
		else
		{
			m_towerUndergroundBacking.enabled = false;
			m_towerUndergroundOverlay.enabled = false;
		}

		// Hidden until FixedUpdate has run through both counters.
		m_continue.SetActive(false);

		// Tweens
		m_scoreTweenComplete = false;

		// At stage index 5 the tower stays at zero scale and is never tweened in; every other
		// stage grows it with TweenTower.
		if (Singleton<Game>.Instance.LevelManager.CurrentStageIdx() == 5)
		{
			m_towerPanel.localScale = Vector3.zero;
		}
		else
		{
			TweenTower();
		}

		// The score callback sets m_scoreTweenComplete, which starts the counter sequence in
		// FixedUpdate.
		TweenScore();
	}

	private void FixedUpdate()
	{
		// While the UI is fading nothing advances, which also ignores input during the fade
		// started below.
		if (Singleton<Game>.Instance.UIController.IsFading == true)
		{
			return;
		}

		// Step order after each delay: start the time count, then the death count, then show
		// continue. Between steps the timer sits at or below zero until TimeTweenComplete or
		// DeathTweenComplete re-arms it, so progress depends on TimeCountComplete and
		// DeathCountComplete being called.
		if (m_delayTimer > 0.0f && m_scoreTweenComplete == true)
		{
			m_delayTimer -= Time.fixedDeltaTime;

			if (m_delayTimer <= 0.0f)
			{
				if (m_timeValue.CountActive == false)
				{
					m_timeValue.StartCount();
					m_shadowTimeValue.StartCount();
				}
				else if (m_deathValue.CountActive == false)
				{
					m_deathValue.StartCount();
					m_shadowDeathValue.StartCount();

					// A count that starts at its target, such as zero deaths with value 0 and
					// target 0, is already finished, so completion is triggered here.
					if (m_deathValue.GetValue() == m_deathValue.GetTarget())
					{
						DeathCountComplete();
					}
				}
				else
				{
					m_continue.SetActive(true);
				}
			}
		}

		// Toggles the next stage's section every m_towerFlashTime seconds; with 0.5 that is half a
		// second shown, half a second hidden.
		if (m_towerFlashTimer > 0.0f && m_towerNextStage != null)
		{
			m_towerFlashTimer -= Time.fixedDeltaTime;
			if (m_towerFlashTimer <= 0.0f)
			{
				m_towerFlashTimer = m_towerFlashTime;
				m_towerNextStage.enabled = ! (m_towerNextStage.enabled);
			}
		}

		if (m_continue.activeSelf == true && Singleton<PlayerOptions>.Instance.AnyActionToggled())
		{
			// Consume input, to stop stray events
			Singleton<PlayerOptions>.Instance.Bindings.ClearInputState();

			// Fade out before moving on
			Singleton<Game>.Instance.UIController.FadeTo(0.0f, 1.0f, 0.25f, OnFadeOutComplete);
			// Hiding continue makes this branch fire only once per results screen.
			m_continue.SetActive(false);

			MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXSelect); 
		}
	}

	private void OnFadeOutComplete()
	{
		// Stage and player are released and the root Chronos clock unpaused before choosing where
		// to go next.
		Singleton<Game>.Instance.LevelManager.UnloadStage();

		Singleton<Game>.Instance.ReleasePlayer(false);

		Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").paused = false;

		// No more levels, go back to menu
		if (Singleton<Game>.Instance.LevelManager.NextStageIdx() == -1)
		{
        	// With no next stage (index -1), the showroom build always goes to the Beta state with
        	// menu music; otherwise arriving from credits leads back to level select.
        	if ( Singleton<Game>.Instance.UIController.IsShowroomBuild == false )
        	{
				if (Singleton<Game>.Instance.UIController.PreviousState == UIController.State.Credits)
				{
					Singleton<Game>.Instance.UIController.SetState(UIController.State.LevelSelect);
				}
				else
				{
					Singleton<Game>.Instance.UIController.SetState(UIController.State.Beta);
					MasterAudio.TriggerPlaylistClip("Menu");
				}
			}
			else
			{
				Singleton<Game>.Instance.UIController.SetState(UIController.State.Beta);
				MasterAudio.TriggerPlaylistClip("Menu");
			}

			// Fades back in here; the next-stage branch requests no fade-in from this class.
			Singleton<Game>.Instance.UIController.FadeTo(1.0f, 0.0f, 0.25f, null);
		}
		// Load the next level
		else
		{
			// Removing before adding keeps a single subscription even when this runs on several
			// results screens.
			Singleton<Game>.Instance.LevelManager.OnLevelLoadComplete -= OnLoadLevelComplete;
			Singleton<Game>.Instance.LevelManager.OnLevelLoadComplete += OnLoadLevelComplete;
			Singleton<Game>.Instance.LevelManager.LoadNextStage();
			Singleton<Game>.Instance.UIController.SetState(UIController.State.InGame);
		}
	}

	private void OnLoadLevelComplete()
	{
	}

	private void SetTextActive(Text text, bool active)
	{
		Color c = text.color;
		// Inactive text stays faintly visible at a quarter alpha.
		c.a = (active == true) ? 1.0f : 0.25f;
		text.color = c;
	}

	private bool IsTextActive(Text text)
	{
		Color c = text.color;
		// Exact comparison, so only an alpha of exactly 1, as set by SetTextActive(true), counts
		// as active.
		return (c.a == 1.0f);
	}

	public void TimeCountComplete(bool skip = false)
	{
		// Skip stops both tweens, snaps the panels to the complete offsets, then runs the
		// completion effects at once instead of waiting.
		if (skip == true)
		{
			if (m_timeTween != null)
			{
				StopCoroutine(m_timeTween);
			}
			if (m_timeShadowTween != null)
			{
				StopCoroutine(m_timeShadowTween);
			}

			m_timePanel.anchoredPosition = new Vector2(-m_textCompleteOffset, -m_textCompleteOffset);
			m_timeShadowPanel.anchoredPosition = new Vector2(-m_shadowTextCompleteOffset, -m_shadowTextCompleteOffset);
			TimeTweenComplete();
		}
		else
		{
			// Only the main panel's tween carries the callback, so the sound and badge fire once
			// although two panels move.
			m_timeTween = TweenAnchorPos(m_timePanel, new Vector2(-m_textCompleteOffset, -m_textCompleteOffset), m_textCompleteTween, m_textCompleteTweenTime, m_textCompleteTweenDelay, TimeTweenComplete);
			m_timeShadowTween = TweenAnchorPos(m_timeShadowPanel, new Vector2(-m_shadowTextCompleteOffset, -m_shadowTextCompleteOffset), m_textCompleteTween, m_textCompleteTweenTime, m_textCompleteTweenDelay, null);
			
			StartCoroutine(m_timeTween);
			StartCoroutine(m_timeShadowTween);
		}
	}

	/// <summary>
	/// Works like TimeCountComplete for the death panels; FixedUpdate also calls it when the death
	/// count has nothing to count.
	/// </summary>
	public void DeathCountComplete(bool skip = false)
	{
		if (skip == true)
		{
			if (m_deathTween != null)
			{
				StopCoroutine(m_deathTween);
			}
			if (m_deathShadowTween != null)
			{
				StopCoroutine(m_deathShadowTween);
			}

			m_deathPanel.anchoredPosition = new Vector2(-m_textCompleteOffset, -m_textCompleteOffset);
			m_deathShadowPanel.anchoredPosition = new Vector2(-m_shadowTextCompleteOffset, -m_shadowTextCompleteOffset);
			DeathTweenComplete();
		}
		else
		{
			m_deathTween = TweenAnchorPos(m_deathPanel, new Vector2(-m_textCompleteOffset, -m_textCompleteOffset), m_textCompleteTween, m_textCompleteTweenTime, m_textCompleteTweenDelay, DeathTweenComplete);
			m_deathShadowTween = TweenAnchorPos(m_deathShadowPanel, new Vector2(-m_shadowTextCompleteOffset, -m_shadowTextCompleteOffset), m_textCompleteTween, m_textCompleteTweenTime, m_textCompleteTweenDelay, null);
		
			StartCoroutine(m_deathTween);
			StartCoroutine(m_deathShadowTween);
		}
	}

	private void TweenTower(bool skip = false)
	{
		if (skip == true)
		{
			if (m_towerTween != null)
			{
				StopCoroutine(m_towerTween);
			}

			m_towerPanel.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}
		else
		{
			// Zero scale hides the panel during the delay; TweenScale then jumps to the start
			// scale, by default 2 by 0.01, a wide flat strip, and grows it to 1 by 1.
			m_towerPanel.localScale = Vector3.zero;
			m_towerTween = TweenScale(m_towerPanel, new Vector3(m_towerStartScaleX, m_towerStartScaleY, 1.0f), new Vector3(1.0f, 1.0f, 1.0f), m_towerTweenCurve, m_towerTweenTime, m_towerTweenDelay, TowerTweenComplete);
			StartCoroutine(m_towerTween);
		}
	}


	private void TweenScore(bool skip = false)
	{
		if (skip == true)
		{
			if (m_scoreTween != null)
			{
				StopCoroutine(m_scoreTween);
			}
			if (m_stageClearTween != null)
			{
				StopCoroutine(m_stageClearTween);
			}

			// Vector3.zero converts to a zero Vector2 here, placing both panels at their final
			// position.
			m_scorePanel.anchoredPosition = Vector3.zero;
			m_stageClearPanel.anchoredPosition = Vector3.zero;
		}
		else
		{
			// Both panels share start offset, curve, time and delay, so they move together; only
			// the score tween's callback drives the sequence.
			m_scorePanel.anchoredPosition = new Vector2(m_scoreStartPosX, m_scoreStartPosY);
			m_scoreTween = TweenAnchorPos(m_scorePanel, Vector3.zero, m_scoreTweenCurve, m_scoreTweenTime, m_scoreTweenDelay, ScoreTweenComplete);
			StartCoroutine(m_scoreTween);

			m_stageClearPanel.anchoredPosition = new Vector2(m_scoreStartPosX, m_scoreStartPosY);
			m_stageClearTween = TweenAnchorPos(m_stageClearPanel, Vector3.zero, m_scoreTweenCurve, m_scoreTweenTime, m_scoreTweenDelay, StageClearTweenComplete);
			StartCoroutine(m_stageClearTween);
		}
	}

	private void TowerTweenComplete()
	{
	}

	private void ScoreTweenComplete()
	{
		m_scoreTweenComplete = true;
		// Re-arming the delay gives a pause of m_delayTime before the time count starts.
		m_delayTimer = m_delayTime;
	}

	private void StageClearTweenComplete()
	{
	}

	private void TimeTweenComplete()
	{
		if (m_timeIsNewBest == true)
		{
			MasterAudio.PlaySound(m_newBestSfx);
			// The gradient is swapped and the text marked dirty so the gradient effect redraws
			// with the best colours.
			m_timeValue.GetComponent<UnityEngine.UI.Gradient>().EffectGradient = m_textBestGradient;
			m_timeValue.Text.SetAllDirty();
			m_timeBest.SetActive(true);
		}
		else
		{
			MasterAudio.PlaySound(m_completeSfx);
		}

		// Re-arm so FixedUpdate moves to the next step after the delay.
		m_delayTimer = m_delayTime;
	}

	private void DeathTweenComplete()
	{
		// Flawless wins over new best; only one sound and one badge are shown.
		if (m_deathIsFlawless == true)
		{
			MasterAudio.PlaySound(m_flawlessSfx);
			m_deathValue.GetComponent<UnityEngine.UI.Gradient>().EffectGradient = m_textFlawlessGradient;
			m_deathValue.Text.SetAllDirty();
			m_deathFlawless.SetActive(true);
		}
		else if (m_deathIsNewBest == true)
		{
			MasterAudio.PlaySound(m_newBestSfx);
			m_deathValue.GetComponent<UnityEngine.UI.Gradient>().EffectGradient = m_textBestGradient;
			m_deathValue.Text.SetAllDirty();
			m_deathBest.SetActive(true);
		}
		else
		{
			MasterAudio.PlaySound(m_completeSfx);
		}

		m_delayTimer = m_delayTime;
	}

	private IEnumerator TweenAnchorPos(RectTransform rt, Vector2 target, AnimationCurve curve, float time, float delay, TweenComplete completeFunc)
	{
		// Waits in scaled time, then reads the start position at that moment, so a change made
		// during the delay becomes the start.
		yield return new WaitForSeconds(delay);

		Vector2 start = rt.anchoredPosition;
		float t = 0.0f;
		// The curve is sampled at t/time, which stays below 1 inside the loop, and the final
		// assignment snaps to the target whatever the curve's end value. With time 0 or less the
		// loop is skipped and the panel jumps straight to the target. Example: time 0.2 at 60
		// frames per second samples about 0, 0.083, 0.167 and so on.
		while (t < time)
		{
			Vector2 diff = target - start;
			rt.anchoredPosition = start + diff * curve.Evaluate(t / time);
			t += Time.deltaTime;
			yield return null;
		}
		rt.anchoredPosition = target;

		// The callback runs only after the final snap, so it sees the panel at its target.
		if (completeFunc != null)
		{
			completeFunc();
		}
	}

	private IEnumerator TweenScale(RectTransform rt, Vector3 start, Vector3 target, AnimationCurve curve, float time, float delay, TweenComplete completeFunc)
	{
		yield return new WaitForSeconds(delay);

		// Unlike TweenAnchorPos, the caller gives the start value, and it is applied only after
		// the delay.
		rt.localScale = start;
		float t = 0.0f;
		while (t < time)
		{
			Vector3 diff = target - start;
			rt.localScale = start + diff * curve.Evaluate(t / time);
			t += Time.deltaTime;
			yield return null;
		}
		rt.localScale = target;

		if (completeFunc != null)
		{
			completeFunc();
		}
	}
}
