/*
 * Start screen that fades its canvas group in and animates loading dots until the pool manager and
 * audio are ready, then swaps the loading panel for the press prompt. Submit moves to the main
 * menu only once loading is complete.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class UIStartScreen : UIBaseMenu
{
	[SerializeField] private	CanvasGroup m_canvasGroup = null;
	[SerializeField] private	GameObject m_press = null;
	[SerializeField] private	GameObject m_loadingPanel = null;
	[SerializeField] private	GameObject[] m_loadingDots = null;
	private int m_loadingDotIdx = 0;
	private float m_timer = 0.0f;

	protected override void OnEnable()
	{
		m_press.SetActive(false);
		m_loadingPanel.SetActive(true);

		for (int i = 0; i < m_loadingDots.Length; ++i)
		{
			m_loadingDots[i].SetActive(false);
		}
		m_loadingDotIdx = 0;
		m_timer = 0.0f;

		// Alpha is zeroed first so AlphaTween fades in from hidden to fully visible over two
		// seconds.
		m_canvasGroup.alpha = 0.0f;
		StartCoroutine(AlphaTween(2.0f, 1.0f));
	}

	protected override void Update()
	{
		if (m_loadingPanel.activeSelf == true)
		{
			m_timer += Time.deltaTime;

			// Every 0.5 seconds the next dot is shown; after all are shown, one more tick hides
			// them all. With 3 dots a full cycle takes 4 ticks, or 2 seconds.
			if (m_timer > 0.5f)
			{
				if (m_loadingDotIdx >= m_loadingDots.Length)
				{
					for (int i = 0; i < m_loadingDots.Length; ++i)
					{
						m_loadingDots[i].SetActive(false);
					}
					m_loadingDotIdx = 0;
				}
				else
				{
					m_loadingDots[m_loadingDotIdx].SetActive(true);
					m_loadingDotIdx++;
				}

				m_timer = 0.0f;
			}

			// Once loading completes, the loading panel is hidden, so this whole block stops
			// running.
			if (LoadingComplete() == true)
			{
				m_loadingPanel.SetActive(false);
				m_press.SetActive(true);
			}
		}
	}

	public void OnSubmit()
	{
		// Submit can arrive before the prompt is shown, so it is ignored until loading completes.
		if (LoadingComplete() == false)
		{
			return;
		}

		MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXSelect); 
		Singleton<Game>.Instance.UIController.SetState(UIController.State.MainMenu);
	}

	private bool LoadingComplete()
	{
		if (FastPoolManager.Instance.IsLoading == true)
		{
			return false;
		}

		if (MasterAudio.SoundsReady == false)
		{
			return false;
		}

		return true;
	}

	private IEnumerator AlphaTween(float time, float alphaTarget)
	{
		float alphaStart = m_canvasGroup.alpha;

		float timer = 0f;
		while (timer < time)
		{
			timer += Time.deltaTime;
			// Clamping makes the last frame lerp to exactly the target alpha.
			timer = Mathf.Min(timer, time);

			m_canvasGroup.alpha = Mathf.Lerp(alphaStart, alphaTarget, timer / time);

			yield return null;
		}
	}
}
