/*
 * Drives a level-select screen that steps an act, stage and level index through the LevelManager's
 * data, and repaints the panels after every change. SelectStage reads the chosen stage's record
 * and fills in the texts, counters, borders, tower sprites and debug level buttons. Left and right
 * moves arrive through OnMove, which sends a submit event to the on-screen previous or next button
 * and briefly highlights it. Debug toggles polled in FixedUpdate switch stepping between stages,
 * levels and acts. Play fades out, and the fade's completion loads the chosen act, stage and
 * level. Input handlers return early while the UIController is fading.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Gradient = UnityEngine.Gradient;
using UnityEngine.EventSystems;

public class UILevelSelect : UIBaseMenu
{
	// Level Info
	[SerializeField] Text m_totalTimeTitle;
	[SerializeField] Text m_shadowTotalTimeTitle;
	[SerializeField] TextTimeCounter m_totalTimeValue;
	[SerializeField] TextTimeCounter m_shadowTotalTimeValue;

	[SerializeField] Text m_stageNum;
	[SerializeField] Text m_shadowStageNum;
	[SerializeField] RectTransform m_stageNumPanel;
	[SerializeField] RectTransform m_stageNumShadowPanel;
	[SerializeField] Text m_stageName;
	[SerializeField] Text m_shadowStageName;
	[SerializeField] RectTransform m_stageNamePanel;
	[SerializeField] RectTransform m_stageNameShadowPanel;

	// Time
	[SerializeField] Text m_timeTitle;
	[SerializeField] Text m_shadowTimeTitle;
	[SerializeField] TextTimeCounter m_timeValue;
	[SerializeField] TextTimeCounter m_shadowTimeValue;
	[SerializeField] RectTransform m_timePanel;
	[SerializeField] RectTransform m_timeShadowPanel;
	/// <summary>
	/// At each pulse a panel snaps to (-offset, -offset) using the start offset, then tweens to its
	/// complete offset. Main panels end at m_pulseCompleteOffset, declared further down, and shadow
	/// panels end at m_pulseShadowCompleteOffset.
	/// </summary>
	[SerializeField] float m_pulseStartOffset = 8f;
	[SerializeField] float m_pulseShadowStartOffset = 8f;
	[SerializeField] float m_pulseShadowCompleteOffset = 16f;
	[SerializeField] float m_pulseCompleteTweenTime = 0.2f;
	[SerializeField] float m_pulseCompleteTweenDelay = 0.2f;

	// Deaths
	[SerializeField] Text m_deathTitle;
	[SerializeField] Text m_shadowDeathTitle;
	[SerializeField] TextCounter m_deathValue;
	[SerializeField] TextCounter m_shadowDeathValue;
	[SerializeField] RectTransform m_deathPanel;
	[SerializeField] RectTransform m_deathShadowPanel;
	[SerializeField] GameObject m_deathFlawless;
	[SerializeField] RectTransform m_deathFlawlessPanel;
	[SerializeField] RectTransform m_deathFlawlessShadowPanel;

	// Challenge 1
	[SerializeField] Text m_challenge1Text;
	[SerializeField] Text m_challenge1ShadowText;
	[SerializeField] Image m_challenge1Icon;
	[SerializeField] Image m_challenge1ShadowIcon;
	[SerializeField] RectTransform m_challenge1Panel;
	[SerializeField] RectTransform m_challenge1ShadowPanel;

	// Challenge 2
	[SerializeField] Text m_challenge2Text;
	[SerializeField] Text m_challenge2ShadowText;
	[SerializeField] Image m_challenge2Icon;
	[SerializeField] Image m_challenge2ShadowIcon;
	[SerializeField] RectTransform m_challenge2Panel;
	[SerializeField] RectTransform m_challenge2ShadowPanel;

	// Challenges
	[SerializeField] Gradient m_challengeTextGradient;
	[SerializeField] Gradient m_challengeTextCompleteGradient;
	[SerializeField] Sprite m_challengeIcon;
	[SerializeField] Sprite m_challengeCompleteIcon;

	/// <summary>
	/// Indexed by stage index. Each section's parent must carry a TowerSectionOffset, because
	/// SelectStage reads the sprites from it.
	/// </summary>
	[SerializeField] Image[] m_towerSections;
	[SerializeField] Image m_towerUndergroundOverlay;
	[SerializeField] Image m_towerUndergroundBacking;

	[SerializeField] Selectable m_prev;
	[SerializeField] RectTransform m_prevPanel;
	/// <summary>
	/// Holds the running highlight coroutine so a repeated press can stop it before its delayed
	/// deselect fires.
	/// </summary>
	IEnumerator m_prevPressDepress;

	[SerializeField] Selectable m_next;
	[SerializeField] RectTransform m_nextPanel;
	IEnumerator m_nextPressDepress;

	[SerializeField] GameObject m_scoreBorder;
	[SerializeField] GameObject m_missionBorder;
	[SerializeField] CanvasGroup m_scoreFlash;
	[SerializeField] CanvasGroup m_missionFlash;
	[SerializeField] AnimationCurve m_flashCurve;
	[SerializeField] float m_flashTime;
	[SerializeField] float m_pulseCompleteOffset;
	[SerializeField] AnimationCurve m_pulseCompleteTween;

	[SerializeField] GameObject m_debugLevelSelect;

	[SerializeField] Selectable m_select;
	IEnumerator m_selectPressDepress;

	[SerializeField] Selectable m_back;
	IEnumerator m_backPressDepress;

	[SerializeField] Selectable[] m_levelButtons;
	[SerializeField] Selectable m_levelPrev;
	[SerializeField] Selectable m_levelNext;

	/// <summary>
	/// Act index, stage index within that act, and level index within that stage. After the toggles
	/// in FixedUpdate and Play, at most one of the two mode flags is true.
	/// </summary>
	int m_actIdx;
	int m_stageIdx;
	int m_levelIdx;
	bool m_levelSelectMode;
	bool m_actSelectMode;

	/// <summary>
	/// Coroutine handles kept so TweenPanels can stop a pulse that is still running before
	/// restarting it on the same panel.
	/// </summary>
	IEnumerator m_stageNumTween;
	IEnumerator m_stageNumShadowTween;
	IEnumerator m_stageNameTween;
	IEnumerator m_stageNameShadowTween;
	IEnumerator m_timeTween;
	IEnumerator m_timeShadowTween;
	IEnumerator m_deathTween;
	IEnumerator m_deathShadowTween;
	IEnumerator m_challenge1Tween;
	IEnumerator m_challenge1ShadowTween;
	IEnumerator m_challenge2Tween;
	IEnumerator m_challenge2ShadowTween;
	IEnumerator m_deathFlawlessTween;
	IEnumerator m_deathFlawlessShadowTween;

	protected override void OnEnable()
	{
		base.OnEnable();
		if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded)
			return;

		m_levelSelectMode = false;
		m_actSelectMode = false;
		m_levelIdx = 0;

		// The act is always reset to 0 here, so the remembered stage index is kept only when the
		// previous act was also 0. Otherwise the screen starts at stage 0.
		m_stageIdx = Game.Instance.LevelManager.PreviousStageIndex;
		m_actIdx = 0;
		if (Game.Instance.LevelManager.PreviousActIndex != 0)
			m_stageIdx = 0;
		
		m_debugLevelSelect.SetActive(false);

		// Selecting this object itself, not a child button, lets it receive navigation events
		// while the buttons are driven by hand.
		EventSystem.current.firstSelectedGameObject = this.gameObject;
		EventSystem.current.SetSelectedGameObject(this.gameObject);

		SelectStage();

		// Computed once on enable for act m_actIdx, so switching acts in debug act mode does not
		// refresh this value.
		float t = GetTotalTime();
		m_totalTimeValue.SetValue(t);
		m_shadowTotalTimeValue.SetValue(t);

		// Fades in only when returning from gameplay or pause. Arriving from other states shows
		// the screen without this fade.
		if (Game.Instance.UIController.PreviousState == UIController.State.InGame ||
			Game.Instance.UIController.PreviousState == UIController.State.Pause)
		{
			Game.Instance.UIController.FadeTo(1f, 0f, 0.25f, OnFadeInComplete, true);
		}
	}

	/// <summary>
	/// Sums best times of completed stages only. For example, completed stages at 30.5 and 42.0
	/// plus one incomplete stage give 72.5.
	/// </summary>
	float GetTotalTime()
	{
		float total = 0f;
		for (int i = 0; i < Game.Instance.LevelManager.GetAct(m_actIdx).StageCount; ++i)
		{
			Stage stage = Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(i);
			if (stage.IsCompleted)
			{
				total += stage.BestTime;
			}
		}
		return total;
	}

	public override void UpdateNavigation()
	{
		EventSystem.current.firstSelectedGameObject = this.gameObject;
		EventSystem.current.SetSelectedGameObject(this.gameObject);
	}

	public void OnMove(BaseEventData data)
	{
		if (Game.Instance.UIController.IsFading)
			return;

		var axisData = data as AxisEventData;
		if(axisData != null)
		{
			if (axisData.moveDir == MoveDirection.Left)
			{
				Selectable prevButton = null;
				if (!m_levelSelectMode)
				{
					prevButton = m_prev;
				}
				else
				{
					prevButton = m_levelPrev;
				}

				// In stage mode the press goes ahead only if the neighbouring stage exists and is
				// unlocked. In level-select mode it is forwarded with no check.
				if (StageAvailable(m_stageIdx-1) || m_levelSelectMode)
				{
					// Sends a submit to the button, so the button's own submit handler performs
					// the step. The lines after it only animate the highlight.
					ExecuteEvents.Execute(prevButton.gameObject, data, ExecuteEvents.submitHandler);
					// Stopping the old coroutine keeps its pending deselect from cutting the new
					// highlight short.
					if (m_prevPressDepress != null)
						StopCoroutine(m_prevPressDepress);
					m_prevPressDepress = PressDepress(data, prevButton, 0.1f);
					StartCoroutine(m_prevPressDepress);
				}
			}
			else if (axisData.moveDir == MoveDirection.Right)
			{
				Selectable nextButton = null;
				if (!m_levelSelectMode)
				{
					nextButton = m_next;
				}
				else
				{
					nextButton = m_levelNext;
				}

				if (StageAvailable(m_stageIdx+1) || m_levelSelectMode)
				{
					ExecuteEvents.Execute(nextButton.gameObject, data, ExecuteEvents.submitHandler);
					if (m_nextPressDepress != null)
						StopCoroutine(m_nextPressDepress);
					// The next button's highlight lasts 0.05 s, while the previous button's lasts
					// 0.1 s.
					m_nextPressDepress = PressDepress(data, nextButton, 0.05f);
					StartCoroutine(m_nextPressDepress);
				}
			}
		}
	}

	/// <summary>
	/// Shows the selectable's selected state, waits delay seconds, then clears it again to mimic a
	/// button press.
	/// </summary>
	IEnumerator PressDepress(BaseEventData data, Selectable selectable, float delay)
	{
		selectable.OnSelect(data);
		yield return new WaitForSeconds(delay);
		selectable.OnDeselect(data);
	}

	/// <summary>
	/// The handles are passed by ref so the fields keep the new coroutines for the next call to
	/// stop. For example, with the shadow defaults of 8 and 16, the shadow snaps to (-8,-8) and,
	/// after a 0.2 s delay, moves to (-16,-16) over 0.2 s.
	/// </summary>
	void TweenPanels(RectTransform panel, RectTransform shadowPanel, ref IEnumerator tweenEnum, ref IEnumerator tweenShadowEnum)
	{
		if (tweenEnum != null)
			StopCoroutine(tweenEnum);
		if (tweenShadowEnum != null)
			StopCoroutine(tweenShadowEnum);

		panel.anchoredPosition = new Vector2(-m_pulseStartOffset, -m_pulseStartOffset);
		shadowPanel.anchoredPosition = new Vector2(-m_pulseShadowStartOffset, -m_pulseShadowStartOffset);

		tweenEnum = TweenAnchorPos(panel, new Vector2(-m_pulseCompleteOffset, -m_pulseCompleteOffset), m_pulseCompleteTween, m_pulseCompleteTweenTime, m_pulseCompleteTweenDelay, PulseTweenComplete);
		tweenShadowEnum = TweenAnchorPos(shadowPanel, new Vector2(-m_pulseShadowCompleteOffset, -m_pulseShadowCompleteOffset), m_pulseCompleteTween, m_pulseCompleteTweenTime, m_pulseCompleteTweenDelay, PulseTweenComplete);

		StartCoroutine(tweenEnum);
		StartCoroutine(tweenShadowEnum);	
	}

	/// <summary>
	/// Pulses five panel pairs and starts the score flash. The challenge tween fields are not
	/// touched here.
	/// </summary>
	void DoFlash()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySound(Game.Instance.UIController.SFXChangeSelection);
		TweenPanels(m_stageNumPanel, m_stageNumShadowPanel, ref m_stageNumTween, ref m_stageNumShadowTween);
		TweenPanels(m_stageNamePanel, m_stageNameShadowPanel, ref m_stageNameTween, ref m_stageNameShadowTween);
		TweenPanels(m_timePanel, m_timeShadowPanel, ref m_timeTween, ref m_timeShadowTween);
		TweenPanels(m_deathPanel, m_deathShadowPanel, ref m_deathTween, ref m_deathShadowTween);
		TweenPanels(m_deathFlawlessPanel, m_deathFlawlessShadowPanel, ref m_deathFlawlessTween, ref m_deathFlawlessShadowTween);

		// The flash coroutine is not stored, so overlapping flashes from fast presses both write
		// the same alpha.
		StartCoroutine(Flash());
	}

	void PulseTweenComplete()
	{
		
	}

	/// <summary>
	/// Alpha follows m_flashCurve over normalised time 0..1 and is forced back to 0 at the end. The
	/// last frame's ratio can exceed 1 by up to one frame's delta.
	/// </summary>
	IEnumerator Flash()
	{
		m_scoreFlash.alpha = 0f;
		float time = 0f;
		while (time < m_flashTime)
		{
			time += Time.deltaTime;
			m_scoreFlash.alpha = m_flashCurve.Evaluate(time / m_flashTime);
			yield return null;
		}
		m_scoreFlash.alpha = 0f;
	}

	public void NextStage()
	{
		if (Game.Instance.UIController.IsFading)
			return;

		// Level mode clamps the level to the stage's LevelCount - 1 and neither flashes nor plays
		// a sound.
		if (m_levelSelectMode)
		{
			++m_levelIdx;
			m_levelIdx = Mathf.Min(m_levelIdx, Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(m_stageIdx).LevelCount - 1);
			SelectStage();
			return;
		}
		else if (m_actSelectMode)
		{
			m_levelIdx = 0;
			m_stageIdx = 0;
			++m_actIdx;
			m_actIdx = Mathf.Min(m_actIdx, Game.Instance.LevelManager.ActCount - 1);
			SelectStage();
			return;
		}

		int prev = m_stageIdx;
		m_levelIdx = 0;
		++m_stageIdx;
		m_stageIdx = Mathf.Min(m_stageIdx, 18);
		// For example, stepping from stage 3 to 4 with stage 4 locked restores 3 without a flash.
		// SelectStage still repaints.
		if (Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(m_stageIdx).IsLocked)
			m_stageIdx = prev;
		else
			DoFlash();
		SelectStage();
	}

	public void PrevStage()
	{
		if (Game.Instance.UIController.IsFading)
			return;

		// Mirrors NextStage, with each index floored at 0 instead of capped.
		if (m_levelSelectMode)
		{
			--m_levelIdx;
			m_levelIdx = Mathf.Max(m_levelIdx, 0);
			SelectStage();
			return;
		}
		else if (m_actSelectMode)
		{
			m_levelIdx = 0;
			m_stageIdx = 0;
			--m_actIdx;
			m_actIdx = Mathf.Max(m_actIdx, 0);
			SelectStage();
			return;
		}

		int prev = m_stageIdx;
		m_levelIdx = 0;
		--m_stageIdx;
		m_stageIdx = Mathf.Max(m_stageIdx, 0);
		if (Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(m_stageIdx).IsLocked)
			m_stageIdx = prev;
		else
			DoFlash();
		SelectStage();
	}

	/// <summary>
	/// True only for an in-range, unlocked stage of the current act. Both -1 and StageCount give
	/// false.
	/// </summary>
	bool StageAvailable(int idx)
	{
		if (idx < 0 || idx >= Game.Instance.LevelManager.GetAct(m_actIdx).StageCount)
			return false;
		if (Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(idx).IsLocked)
			return false;
		return true;
	}

	/// <summary>
	/// A stage counts as perfect when it is available, completed and has a best death count of 0.
	/// </summary>
	bool StageIsPerfect(int idx)
	{
		if (!StageAvailable(idx))
			return false;
		var stage = Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(idx);
		if (!stage.IsCompleted)
			return false;
		if (stage.BestDeaths > 0)
			return false;
		return true;
	}

	void SelectStage()
	{
		var stage = Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(m_stageIdx);

		m_stageNum.text = stage.Name;
		m_shadowStageNum.text = stage.Name;

		m_stageName.text = stage.Description;
		m_shadowStageName.text = stage.Description;

		// Incomplete stages show placeholder strings written straight to the counters' Text,
		// bypassing SetValue.
		if (stage.IsCompleted)
		{
			m_timeValue.SetValue(stage.BestTime);
			m_shadowTimeValue.SetValue(stage.BestTime);

			m_deathValue.SetValue(stage.BestDeaths);
			m_shadowDeathValue.SetValue(stage.BestDeaths);

			m_deathFlawless.SetActive(stage.BestDeaths == 0);
		}
		else
		{
			m_timeValue.Text.text = "--:--.---";
			m_shadowTimeValue.Text.text = "--:--.---";

			m_deathValue.Text.text = "-";
			m_shadowDeathValue.Text.text = "-";

			m_deathFlawless.SetActive(false);
		}

		// Arrow panels hide only at the first and last index. Separately, next is interactable
		// only when the next stage is unlocked, so a locked next stage leaves its arrow visible
		// but inert.
		if (m_stageIdx == 0)
		{
			m_prevPanel.gameObject.SetActive(false);
		}
		else
		{
			m_prevPanel.gameObject.SetActive(true);
		}

		if (m_stageIdx == Game.Instance.LevelManager.GetAct(m_actIdx).StageCount - 1)
		{
			m_nextPanel.gameObject.SetActive(false);
		}
		else
		{
			m_nextPanel.gameObject.SetActive(true);
		}

		m_prev.interactable = m_stageIdx > 0;
		m_next.interactable = StageAvailable(m_stageIdx + 1);

		if (StageIsPerfect(m_stageIdx))
		{
			m_scoreBorder.SetActive(true);
		}
		else
		{
			m_scoreBorder.SetActive(false);
		}

		// The underground images appear only when the act has more than six stages and the stage
		// at index 6 is unlocked.
		if (Game.Instance.LevelManager.GetAct(m_actIdx).StageCount <= 6)
		{
			m_towerUndergroundBacking.enabled = false;
			m_towerUndergroundOverlay.enabled = false;
		}
		else if (!Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(6).IsLocked)
		{
			m_towerUndergroundBacking.enabled = true;
			m_towerUndergroundOverlay.enabled = true;
		}
		else
		{
			m_towerUndergroundBacking.enabled = false;
			m_towerUndergroundOverlay.enabled = false;
		}

		// The selected section is always shown, with the perfect or normal sprite. Other sections
		// are shown only if perfect, using the unselected-perfect sprite. For example, with stage
		// 2 selected and not perfect and stage 0 perfect: section 0 shows PerfectUnselected,
		// section 1 is hidden and section 2 shows Normal.
		for (int i = 0; i < m_towerSections.Length; i++)
		{
			if (i == m_stageIdx)
			{
				if (i < Game.Instance.LevelManager.GetAct(m_actIdx).StageCount && StageIsPerfect(i))
				{
					m_towerSections[i].enabled = true;
					m_towerSections[i].sprite = m_towerSections[i].transform.parent.GetComponent<TowerSectionOffset>().PerfectSprite;
				}
				else
				{
					m_towerSections[i].enabled = true;
					m_towerSections[i].sprite = m_towerSections[i].transform.parent.GetComponent<TowerSectionOffset>().NormalSprite;
				}
			}
			else
			{
				if (i < Game.Instance.LevelManager.GetAct(m_actIdx).StageCount && StageIsPerfect(i))
				{
					m_towerSections[i].enabled = true;
					m_towerSections[i].sprite = m_towerSections[i].transform.parent.GetComponent<TowerSectionOffset>().PerfectUnselectedSprite;
				}
				else
				{
					m_towerSections[i].enabled = false;
					m_towerSections[i].sprite = m_towerSections[i].transform.parent.GetComponent<TowerSectionOffset>().NormalSprite;
				}
			}
		}

		// Level buttons are updated only in level mode. Buttons past LevelCount are hidden, and
		// only the one at m_levelIdx is drawn selected.
		if (m_levelSelectMode)
		{
			BaseEventData data = new BaseEventData(EventSystem.current);
			for (int i = 0; i < m_levelButtons.Length; i++)
			{
				if (i >= stage.LevelCount)
				{
					m_levelButtons[i].gameObject.SetActive(false);
				}
				else
				{
					if (i == m_levelIdx)
					{
						m_levelButtons[i].gameObject.SetActive(true);
						m_levelButtons[i].OnSelect(data);
					}
					else
					{
						m_levelButtons[i].gameObject.SetActive(true);
						m_levelButtons[i].OnDeselect(data);
					}
				}
			}
		}
	}

	public void Play()
	{
		if (Game.Instance.UIController.IsFading)
			return;

		// In act mode the first Play only leaves act mode and repaints. A second Play is needed to
		// start.
		if (m_actSelectMode)
		{
			m_actSelectMode = false;
			m_levelIdx = 0;
			SelectStage();
			return;
		}
		else if (m_actIdx >= Game.Instance.LevelManager.ActCount)
		{
			return;
		}
		else if (m_stageIdx >= Game.Instance.LevelManager.GetAct(m_actIdx).StageCount)
		{
			return;
		}
		else if (m_levelIdx >= Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(m_stageIdx).LevelCount)
		{
			return;
		}
		
		if (m_selectPressDepress != null)
			StopCoroutine(m_selectPressDepress);
		BaseEventData data = new BaseEventData(EventSystem.current);
		m_selectPressDepress = PressDepress(data, m_select, 0.1f);
		StartCoroutine(m_selectPressDepress);

		DarkTonic.MasterAudio.MasterAudio.PlaySound(Game.Instance.UIController.SFXSelect);

		// Fades from 0 to 1 over 0.25 s. Loading waits for OnFadeComplete, and further input is
		// ignored while IsFading holds.
		Game.Instance.UIController.FadeTo(0f, 1f, 0.25f, OnFadeComplete, true);
	}

	void OnFadeInComplete()
	{
		
	}

	void OnFadeComplete()
	{
		// Records whether the level was picked through debug level mode, then loads the act and
		// then the stage and level within it, using the indices the screen showed.
		Game.Instance.DebugLevelEntry = m_levelSelectMode;
		Game.Instance.UIController.SetState(UIController.State.InGame);
		Game.Instance.LevelManager.LoadAct(m_actIdx);
		Game.Instance.LevelManager.LoadStage(m_stageIdx, m_levelIdx);
	}

	/// <summary>
	/// The highlight coroutine is started but the state switch happens immediately, without waiting
	/// for it.
	/// </summary>
	public void Back()
	{
		if (Game.Instance.UIController.IsFading)
			return;
		
		if (m_backPressDepress != null)
			StopCoroutine(m_backPressDepress);
		BaseEventData data = new BaseEventData(EventSystem.current);
		m_backPressDepress = PressDepress(data, m_back, 0.1f);
		StartCoroutine(m_backPressDepress);

		Game.Instance.UIController.SetState(UIController.State.MainMenu);
	}

	public override void OnCancel()
	{
		base.OnCancel();
		Back();
	}

	private void FixedUpdate()
	{
		// Polled here rather than in event handlers, so the toggles are read at the fixed-step
		// rate.
		if (Game.Instance.UIController.IsFading)
			return;

		// Level mode toggles only for an in-range stage with more than one level, and each toggle
		// restarts at level 0.
		if (Singleton<PlayerOptions>.Instance.DebugLevelSelectToggled() && m_stageIdx < Game.Instance.LevelManager.GetAct(m_actIdx).StageCount && Game.Instance.LevelManager.GetAct(m_actIdx).GetStage(m_stageIdx).LevelCount > 1)
		{
			m_levelIdx = 0;
			m_levelSelectMode = !m_levelSelectMode;
			m_debugLevelSelect.SetActive(m_levelSelectMode);
			m_actSelectMode = false;
			SelectStage();
		}

		// If both toggles fire in the same step, this one runs last, so level mode ends up off.
		if (Singleton<PlayerOptions>.Instance.DebugActSelectToggled())
		{
			m_actSelectMode = !m_actSelectMode;
			m_levelSelectMode = false;
			m_debugLevelSelect.SetActive(false);
			SelectStage();
		}
	}

	delegate void TweenComplete();
	/// <summary>
	/// The start position is read after the delay, so the snap done by TweenPanels becomes the
	/// start point. The final assignment lands exactly on target even when the last frame
	/// overshoots, and if time is 0 or less the loop is skipped and the panel jumps straight there.
	/// </summary>
	IEnumerator TweenAnchorPos(RectTransform rt, Vector2 target, AnimationCurve curve, float time, float delay, TweenComplete completeFunc)
	{
		if (delay > 0f)
			yield return new WaitForSeconds(delay);
		Vector2 start = rt.anchoredPosition;
		float t = 0f;
		while (t < time)
		{
			Vector2 diff = target - start;
			t += Time.deltaTime;
			rt.anchoredPosition = start + diff * curve.Evaluate(t / time);
			yield return null;
		}
		rt.anchoredPosition = target;
		if (completeFunc != null)
			completeFunc();
	}
}
