/*
 * Drives the menu background: an art canvas group plus three effect layers. Each layer is drawn by
 * its own camera into a screen-sized render texture that a RawImage shows. OnEnable builds these
 * textures and sets every fade and blur to its start value. Each Update reads the UI controller's
 * state and, on a change, restarts coroutines that fade the groups' alpha or tween three Blur
 * components. OnDisable destroys the cameras and textures and lifts any loading pause that
 * PlayShiftParticle set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using UnityStandardAssets.ImageEffects;
using UnityEngine.EventSystems;

using DarkTonic.MasterAudio;

public class UIBackground : MonoBehaviour
{
	[SerializeField] private CanvasGroup m_artGroup;
	[SerializeField] private CanvasGroup m_effectsGroup;
	[SerializeField] private CanvasGroup m_effectsBehindGroup;
	[SerializeField] private RawImage m_effectsImage;
	[SerializeField] private RawImage m_effectsImageBehind;
	[SerializeField] private RawImage m_effectsImageFront;
	[SerializeField] private float m_alphaTime = 1.0f;
	[SerializeField] private float m_blurTime = 1.0f;
	[SerializeField] private FixedTimeParticleSystem m_shiftParticle;
	[SerializeField] private AudioSource m_shiftSFX;

	[SerializeField] private Camera m_effectsCamera;
	[SerializeField] private Camera m_effectsCameraBehind;
	[SerializeField] private Camera m_effectsCameraFront;
	[SerializeField] private Blur m_blur;
	[SerializeField] private Blur m_effectsBlur;
	[SerializeField] private Blur m_effectsBlurBehind;

	private RenderTexture m_renderTexture;
	private RenderTexture m_renderTextureBehind;
	private RenderTexture m_renderTextureFront;

	/// <summary>
	/// Blur settings at three strengths: start is used on enable and when no blur state is active,
	/// target in the options screens, and max in level select.
	/// </summary>
	[Serializable]
	public class BlurOptions
	{
		public float m_spreadStart;
		public float m_spreadTarget;
		public float m_spreadMax = 0.25f;
		public int m_iterationsStart;
		public int m_iterationsTarget = 10;
		public int m_iterationsMax = 10;
	}

	[SerializeField] BlurOptions m_blurOptions;
	[SerializeField] BlurOptions m_blurEffectsOptions;

	private void OnEnable()
	{
		// Set the alpha to zero
		m_artGroup.alpha = 0.0f;
		m_effectsGroup.alpha = 0.0f;
		m_effectsBehindGroup.alpha = 0.0f;
		// With art marked inactive, the first Update in a state that shows art fades the groups in
		// from zero.
		m_artActive = false;

		{
			// The textures are sized to the screen at enable time with a 32-bit depth buffer;
			// nothing here resizes them later.
			m_renderTexture = new RenderTexture(Screen.width, Screen.height, 32);
			m_renderTexture.Create();
			m_effectsImage.enabled = true;
			m_effectsImage.texture = m_renderTexture;

			m_effectsCamera.targetTexture = m_renderTexture;
			m_effectsCamera.transform.position = new Vector3(0,0,-1);
		}

		{
			m_renderTextureBehind = new RenderTexture(Screen.width, Screen.height, 32);
			m_renderTextureBehind.Create();
			m_effectsImageBehind.enabled = true;
			m_effectsImageBehind.texture = m_renderTextureBehind;

			m_effectsCameraBehind.targetTexture = m_renderTextureBehind;
			m_effectsCameraBehind.transform.position = new Vector3(0,0,-1);
		}

		{
			m_renderTextureFront = new RenderTexture(Screen.width, Screen.height, 32);
			m_renderTextureFront.Create();
			m_effectsImageFront.enabled = true;
			m_effectsImageFront.texture = m_renderTextureFront;

			m_effectsCameraFront.targetTexture = m_renderTextureFront;
			m_effectsCameraFront.transform.position = new Vector3(0,0,-1);
		}

		{
			m_blurActive = false;

			m_blur.blurSpread = m_blurOptions.m_spreadStart;
			m_blur.iterations = m_blurOptions.m_iterationsStart;
			// A Blur with zero iterations stays disabled, matching how BlurTween turns it off once
			// its iterations reach zero.
			m_blur.enabled = (m_blur.iterations == 0 ? false : true);

			m_effectsBlur.blurSpread = m_blurEffectsOptions.m_spreadStart;
			m_effectsBlur.iterations = m_blurEffectsOptions.m_iterationsStart;	
			m_effectsBlur.enabled = (m_effectsBlur.iterations == 0 ? false : true);

			m_effectsBlurBehind.blurSpread = m_blurEffectsOptions.m_spreadStart;
			m_effectsBlurBehind.iterations = m_blurEffectsOptions.m_iterationsStart;
			m_effectsBlurBehind.enabled = (m_effectsBlurBehind.iterations == 0 ? false : true);
		}

		// Registration only happens when the controller already exists; Update also returns early
		// without one.
		if (Game.Instance.UIController != null)
		{
			Game.Instance.UIController.UIBackground = this;
		}
	}

	private void OnDisable()
	{
		if (m_effectsCamera != null)
		{
			Destroy(m_effectsCamera.gameObject);
		}

		if (m_effectsCameraBehind != null)
		{
			Destroy(m_effectsCameraBehind.gameObject);
		}

		if (m_effectsCameraFront != null)
		{
			Destroy(m_effectsCameraFront.gameObject);
		}

		if (m_renderTexture != null)
		{
			m_renderTexture.Release();
			Destroy(m_renderTexture);
			m_renderTexture = null;
		}

		if (m_renderTextureBehind != null)
		{
			m_renderTextureBehind.Release();
			Destroy(m_renderTextureBehind);
			m_renderTextureBehind = null;
		}

		if (m_renderTextureFront != null)
		{
			m_renderTextureFront.Release();
			Destroy(m_renderTextureFront);
			m_renderTextureFront = null;
		}

		// Disabling stops the loading pause coroutine, so the pause it set is lifted here.
		if (m_loadingPaused)
		{
			m_loadingPaused = false;
			FastPoolManager.Instance.LoadingPaused = false;
			MasterAudio.SoundLoadingPaused = false;
		}
	}

	bool m_artActive = false;
	IEnumerator m_artTween = null;

	bool m_blurActive = false;
	IEnumerator m_blurTween = null;
	IEnumerator m_blurEffectsTween;
	IEnumerator m_blurEffectsBehindTween;

	private void Update()
	{
		// Without a controller there is no state to read, so fades and blurs stay as they are.
		if (Game.Instance.UIController == null)
		{
			return;
		}

		bool blur = false;
		bool effectsBlur = false;
		bool art = true;

		// The options screens, the beta screen and the mouse-style screen use the target blur,
		// level select uses the max settings, and splash screens hide the art. Every other state
		// shows the art with the start blur.
		switch (Game.Instance.UIController.CurrentState)
		{
			case UIController.State.Options:
				blur = true;
				break;
			case UIController.State.OptionsInput:
				blur = true;
				break;
			case UIController.State.OptionsAudio:
				blur = true;
				break;
			case UIController.State.OptionsGraphics:
				blur = true;
				break;
			case UIController.State.OptionsLanguage:
				blur = true;
				break;
			case UIController.State.MouseInputStyle:
				blur = true;
				break;
			case UIController.State.Beta:
				blur = true;
				break;
			case UIController.State.LevelSelect:
				effectsBlur = true;
				break;
			case UIController.State.SplashScreens:
				art = false;
				break;
		}

		// Because of the m_artActive flag, a tween starts only on a change of state, not every
		// frame. The running tween is stopped first so two never write the same alpha.
		if (art && !m_artActive)
		{
			m_artActive = true;

			if (m_artTween != null)
			{
				StopCoroutine(m_artTween);
			}

			m_artTween = AlphaTween(m_alphaTime, 1.0f);
			StartCoroutine(m_artTween);
		}
		else if (!art && m_artActive)
		{
			m_artActive = false;

			if (m_artTween != null)
			{
				StopCoroutine(m_artTween);
			}

			m_artTween = AlphaTween(m_alphaTime, 0.0f);
			StartCoroutine(m_artTween);
		}

		// m_blurActive records only that some blur is on, not which strength. Moving straight
		// between an options state and level select keeps the current blur until a state without
		// blur is reached.
		if (blur && !m_blurActive)
		{
			m_blurActive = true;

			if (m_blurTween != null)
			{
				StopCoroutine(m_blurTween);
			}

			// Each new tween starts from the Blur's current values, so reversing partway continues
			// from where it was.
			m_blurTween = BlurTween(m_blurTime, m_blur, m_blurOptions.m_spreadTarget, m_blurOptions.m_iterationsTarget);
			StartCoroutine(m_blurTween);

			if (m_blurEffectsTween != null)
			{
				StopCoroutine(m_blurEffectsTween);
			}

			m_blurEffectsTween = BlurTween(m_blurTime, m_effectsBlur, m_blurEffectsOptions.m_spreadTarget, m_blurEffectsOptions.m_iterationsTarget);
			StartCoroutine(m_blurEffectsTween);

			if (m_blurEffectsBehindTween != null)
			{
				StopCoroutine(m_blurEffectsBehindTween);
			}

			m_blurEffectsBehindTween = BlurTween(m_blurTime, m_effectsBlurBehind, m_blurEffectsOptions.m_spreadTarget, m_blurEffectsOptions.m_iterationsTarget);
			StartCoroutine(m_blurEffectsBehindTween);
		}
		else if (effectsBlur && !m_blurActive)
		{
			m_blurActive = true;

			if (m_blurTween != null)
			{
				StopCoroutine(m_blurTween);
			}

			m_blurTween = BlurTween(m_blurTime, m_blur, m_blurOptions.m_spreadMax, m_blurOptions.m_iterationsMax);
			StartCoroutine(m_blurTween);

			if (m_blurEffectsTween != null)
			{
				StopCoroutine(m_blurEffectsTween);
			}

			m_blurEffectsTween = BlurTween(m_blurTime, m_effectsBlur, m_blurEffectsOptions.m_spreadMax, m_blurEffectsOptions.m_iterationsMax);
			StartCoroutine(m_blurEffectsTween);

			if (m_blurEffectsBehindTween != null)
			{
				StopCoroutine(m_blurEffectsBehindTween);
			}

			m_blurEffectsBehindTween = BlurTween(m_blurTime, m_effectsBlurBehind, m_blurEffectsOptions.m_spreadMax, m_blurEffectsOptions.m_iterationsMax);
			StartCoroutine(m_blurEffectsBehindTween);
		}
		else if (!blur && !effectsBlur && m_blurActive)
		{
			m_blurActive = false;

			if (m_blurTween != null)
			{
				StopCoroutine(m_blurTween);
			}

			m_blurTween = BlurTween(m_blurTime, m_blur, m_blurOptions.m_spreadStart, m_blurOptions.m_iterationsStart);
			StartCoroutine(m_blurTween);

			if (m_blurEffectsTween != null)
			{
				StopCoroutine(m_blurEffectsTween);
			}

			m_blurEffectsTween = BlurTween(m_blurTime, m_effectsBlur, m_blurEffectsOptions.m_spreadStart, m_blurEffectsOptions.m_iterationsStart);
			StartCoroutine(m_blurEffectsTween);

			if (m_blurEffectsBehindTween != null)
			{
				StopCoroutine(m_blurEffectsBehindTween);
			}

			m_blurEffectsBehindTween = BlurTween(m_blurTime, m_effectsBlurBehind, m_blurEffectsOptions.m_spreadStart, m_blurEffectsOptions.m_iterationsStart);
			StartCoroutine(m_blurEffectsBehindTween);
		}
	}

	/// <summary>
	/// Fades all three groups together, starting each from the art group's alpha. The timer is
	/// clamped so the last frame hits the target exactly. With a time of zero or less the loop
	/// never runs and the alpha is left unchanged.
	/// </summary>
	private IEnumerator AlphaTween(float time, float alphaTarget)
	{
		float alphaStart = m_artGroup.alpha;

		float timer = 0.0f;
		while (timer < time)
		{
			// This uses scaled time, so a time scale of zero halts the fade.
			timer += Time.deltaTime;
			timer = Mathf.Min(timer, time);

			m_artGroup.alpha = Mathf.Lerp(alphaStart, alphaTarget, (timer / time));
			m_effectsGroup.alpha = Mathf.Lerp(alphaStart, alphaTarget, (timer / time));
			m_effectsBehindGroup.alpha = Mathf.Lerp(alphaStart, alphaTarget, (timer / time));
			yield return null;
		}
	}

	IEnumerator BlurTween(float time, Blur blur, float spreadTarget, int iterationsTarget)
	{
		float spreadStart = blur.blurSpread;
		int iterationsStart = blur.iterations;

		float timer = 0.0f;
		while (timer < time)
		{
			timer += Time.deltaTime;
			timer = Mathf.Min(timer, time);

			float spread =  Mathf.Lerp(spreadStart, spreadTarget, (timer / time));
			// Iterations are whole numbers and follow the floor of the lerp: going from 0 to 10,
			// at a quarter of the time floor(2.5) gives 2.
			int iterations = Mathf.FloorToInt(Mathf.Lerp(iterationsStart, iterationsTarget, (timer / time)));

			// The Blur is switched on before the values are written when iterations are positive,
			// and off afterwards when they reach zero, so a zero-iteration blur is never left
			// running.
			if (iterations > 0)
			{
				blur.enabled = true;			
			}

			blur.blurSpread = spread;
			blur.iterations = iterations;

			if (iterations <= 0)
			{
				blur.enabled = false;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Pauses pool and sound loading for one second alongside the effect. Calling Stop before Play
	/// restarts the particle from its beginning even if it is still playing.
	/// </summary>
	public void PlayShiftParticle()
	{
		if (m_shiftParticle != null)
		{
			StartCoroutine(DisableLoading(1.0f));

			m_shiftParticle.Stop();
			m_shiftParticle.Play();
			m_shiftSFX.Play();
		}
	}

	/// <summary>
	/// True while DisableLoading holds the pause, so OnDisable knows to lift it if the coroutine
	/// was cut short.
	/// </summary>
	private bool m_loadingPaused = false;

	private IEnumerator DisableLoading(float time)
	{
		m_loadingPaused = true;
		FastPoolManager.Instance.LoadingPaused = true;
		MasterAudio.SoundLoadingPaused = true;

		// WaitForSeconds uses scaled time, so the pause lasts longer under a reduced time scale.
		yield return new WaitForSeconds(time);

		FastPoolManager.Instance.LoadingPaused = false;
		MasterAudio.SoundLoadingPaused = false;
		m_loadingPaused = false;
	}
}
