/*
 * On enable, shows the summed best time and best deaths of the completed stages in act 0 on main
 * and shadow counters. The counters are set directly with no count-up. It also fades the movie
 * group from transparent to opaque over one second. Cancel plays the cancel sound and switches the
 * UI to the main menu state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections;
using System.Collections.Generic;

using DarkTonic.MasterAudio;

public class UIBeta : UIBaseMenu
{
	[SerializeField] private TextTimeCounter m_timeValue;
	[SerializeField] private TextTimeCounter m_shadowTimeValue;
	[SerializeField] private TextCounter m_deathValue;
	[SerializeField] private TextCounter m_shadowDeathValue;

	[SerializeField] private CanvasGroup m_movieGroup;

	public void Back()
	{
		MasterAudio.PlaySound(Game.Instance.UIController.SFXCancel);
		Game.Instance.UIController.SetState(UIController.State.MainMenu);
	}

	public override void OnCancel()
	{
		Back();
	}

	/// <summary>
	/// This is empty, so submitting on this screen plays no sound; pointer-up still uses the base
	/// sounds.
	/// </summary>
	public override void OnSubmit(BaseEventData data)
	{
	}

	protected override void OnEnable()
	{
		// The check comes before calling the base, so an unloaded game skips the counter setup as
		// well.
		if (Game.InstanceNoCreate == null || !Game.InstanceNoCreate.IsLoaded)
		{
			return;
		}

		base.OnEnable();

		float totalTime = GetTotalTime();
		m_timeValue.SetValue(totalTime);
		m_shadowTimeValue.SetValue(totalTime);

		int totalDeaths = GetTotalDeaths();
		m_deathValue.SetValue(totalDeaths);
		m_shadowDeathValue.SetValue(totalDeaths);

		m_movieGroup.alpha = 0.0f;

		StartCoroutine(AlphaTween(1.0f, 1.0f));
	}

	private float GetTotalTime()
	{
		float time = 0.0f;

		for (int i = 0; i < Game.Instance.LevelManager.GetAct(0).StageCount; i++)
		{
			Stage stage = Game.Instance.LevelManager.GetAct(0).GetStage(i);
			// Stages that are not completed add nothing, so a partial run shows only the totals of
			// the finished stages.
			if (stage.IsCompleted)
			{
				time += stage.BestTime;
			}
		}

		return time;
	}

	private int GetTotalDeaths()
	{
		int deaths = 0;

		for (int i = 0; i < Game.Instance.LevelManager.GetAct(0).StageCount; i++)
		{
			Stage stage = Game.Instance.LevelManager.GetAct(0).GetStage(i);
			if (stage.IsCompleted)
			{
				deaths += stage.BestDeaths;
			}
		}

		return deaths;
	}

	/// <summary>
	/// Same timer and clamp as the background fade, applied to the movie group only.
	/// </summary>
	private IEnumerator AlphaTween(float time, float alphaTarget)
	{
		float alphaStart = m_movieGroup.alpha;

		float timer = 0.0f;
		while (timer < time)
		{
			timer += Time.deltaTime;
			timer = Mathf.Min(timer, time);

			m_movieGroup.alpha = Mathf.Lerp(alphaStart, alphaTarget, (timer / time));
			yield return null;
		}
	}
}
