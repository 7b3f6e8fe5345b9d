/*
 * Drives the game camera. It follows a target with SmoothDamp, can pan to a point or back to the
 * player with LeanTween, snaps instantly, shakes, zooms along its forward axis and fades
 * saturation. Init must run once a player exists: it subscribes to the player's slow-motion events
 * and attaches the command buffer that OnPreRender refills each frame with the level's reveal
 * masks. Pans and SnapToTarget clear m_isFollowing, which stops Update, until a pan back to the
 * player completes or SnapToPlayer runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering;
using HeavyDutyInspector;
using UnityStandardAssets.ImageEffects;

public class GameCamera : MonoBehaviour {

	void OnPreRender()
	{
		if (Singleton<Game>.InstanceNoCreate != null && Singleton<Game>.InstanceNoCreate.Player && Singleton<Game>.Instance.LevelManager.CurrentLevel != null)
		{
			// Rebuilt each frame: a full-size (-1, -1 means camera pixel size) single-channel
			// temporary target is taken, cleared to black and handed to the level to draw reveal
			// masks into.
			int revealTexID = Shader.PropertyToID("detailRevealTexture");
			
			m_detailRevealCommands.Clear();

			m_detailRevealCommands.ReleaseTemporaryRT(revealTexID);
			m_detailRevealCommands.GetTemporaryRT(revealTexID, -1, -1, 0, FilterMode.Bilinear, RenderTextureFormat.R8);
			m_detailRevealCommands.SetRenderTarget(new RenderTargetIdentifier(revealTexID));
			m_detailRevealCommands.ClearRenderTarget(true, true, Color.black);

			Singleton<Game>.Instance.LevelManager.CurrentLevel.DrawRevealMasks(ref m_detailRevealCommands);
		}
		else if(m_detailRevealCommands != null)
		{
			m_camera.RemoveCommandBuffer(CameraEvent.BeforeDepthTexture, m_detailRevealCommands);
			m_detailRevealCommands = null;
		}
	}

	[SerializeField] GameObject m_target;
	[SerializeField] Vector3 m_offset;

	[SerializeField] float m_smoothTime = 0.2f;
	[SerializeField] float m_maxSpeed = 2.0f;
	[SerializeField] float m_viewStretch = 1.5f;
	
	Vector3 m_vel = Vector3.zero;

	public GameObject Target { get { return m_target; } }

	float m_shakeTimer = 0.0f;
	float m_shakeAmount = 0.0f;

	Vector3 m_shakeVector;

	float m_zoomOffset = 0.0f;

	float m_zoomTime = 0.0f;
	[SerializeField] LeanTweenType m_zoomOutType = LeanTweenType.linear;

	[SerializeField] ColorCorrectionCurves m_deathDesaturate;

	[SerializeField] ColorCorrectionCurves m_gameColorCorrect;
	[SerializeField] float m_bloomSlowmo = 0.75f;
	[SerializeField] float m_bloomExtended = 2.0f;
	float m_bloomTarget = 0.0f;

	[SerializeField] float m_bloomRampSpeed = 0.1f;

	[SerializeField] float m_bloomHold = 0.1f;
	float m_bloomHoldTimer = 0.0f;

	public AudioLowPassFilter LowPass { get { return m_lowPass; } }
	[SerializeField] AudioLowPassFilter m_lowPass;

	Camera m_camera;

    [SerializeField] Camera m_slowMoCam;

	/// <summary>
	/// Smoothed position without zoom or shake. Update adds those on top each frame, so they never
	/// feed back into the smoothing.
	/// </summary>
	Vector3 m_planarPosition;

	int m_zoomTween;
	int m_shakeTween;
	int m_panTweenId;

	bool m_isFollowing = true;

	bool m_panToTarget;
	bool m_panToPlayer;
	Vector3 m_panTarget;
	float m_panTime;	
	PanCallback m_panTargetReachedCallback;
	PanCallback m_panPlayerReachedCallback;

	bool m_targetIsPlayer = true;

	LTDescr m_panTween;

	LeanTweenType m_panTweenType;

	CommandBuffer m_detailRevealCommands;

	RenderTexture m_slowMoRevealTex;

	public Camera Camera { get { return m_camera; } }

	public void SetTarget(GameObject target, bool targetIsPlayer = true)
	{
		GameObject prev = m_target;
		
		m_target = target;
		m_targetIsPlayer = targetIsPlayer;

		if (m_target != null)
		{
			Vector3 targetPos = m_target.transform.position;
			targetPos += m_offset;
			
			// Only a first target or a player target resets the camera: pan, shake and zoom tweens
			// are cancelled, saturation is restored, and the camera jumps to the target with no
			// smoothing.
			if(prev == null || targetIsPlayer)
			{
				LeanTween.cancel(this.gameObject, m_panTweenId);
				LeanTween.cancel(this.gameObject, m_shakeTween);
				ShakeTweenComplete();
				LeanTween.cancel(this.gameObject, m_zoomTween);

				m_gameColorCorrect.saturation = 1.0f;
				if(m_tweenSaturation != null)StopCoroutine(m_tweenSaturation);
				
				transform.position = targetPos;
				m_planarPosition = targetPos;
			}			
		}		
	}

	void Awake()
	{
		m_camera = gameObject.GetComponent<Camera>();

		// Screen-sized single-channel texture, exposed to all shaders as slowMoRevealTexture and
		// rendered into by the slow-motion camera; OnDestroy releases it.
		m_slowMoRevealTex = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.R8);
		Shader.SetGlobalTexture("slowMoRevealTexture", m_slowMoRevealTex);
        m_slowMoCam.targetTexture = m_slowMoRevealTex;
	}

	void OnDestroy()
	{
		m_slowMoRevealTex.Release();
	}

	public void Init()
	{
		m_bloomTarget = 0.0f;
		m_bloomHoldTimer = 0.0f;
		m_isFollowing = true;

        Singleton<Game>.Instance.Player.OnSlowmoActivated += SlowmoActivated;
        Singleton<Game>.Instance.Player.OnSlowmoDeactived += SlowmoDeactivated;
        Singleton<Game>.Instance.Player.OnSlowmoExtended += SlowmoExtended;

		// A buffer from an earlier Init is removed first, so repeated calls leave only one
		// attached.
		if(m_detailRevealCommands != null)
		{
			m_camera.RemoveCommandBuffer(CameraEvent.BeforeDepthTexture, m_detailRevealCommands);
			m_detailRevealCommands = null;
		}

		m_detailRevealCommands = new CommandBuffer();
		m_camera.AddCommandBuffer(CameraEvent.BeforeDepthTexture, m_detailRevealCommands);
	}

	void Update()
	{
		if(m_target == null || Singleton<Game>.Instance.Player == null)
        {
            return;
        }

		if(!m_isFollowing)
		{
			return;
		}

		Vector3 targetPosition;
		if (m_targetIsPlayer)
		{
			Vector3 playerPosition = Singleton<Game>.Instance.Player.transform.position;

			// A dead player is tracked by the pelvis position.
			if (Singleton<Game>.Instance.Player.IsDead)
			{
				playerPosition = Singleton<Game>.Instance.Player.Pelvis.position;
			}
			playerPosition.y = 0f;

			Vector3 delta = m_target.transform.position;
			delta.y = 0.0f;

			// Example: player at (0,0,0), m_target at (2,5,0), stretch 1.5. Height is dropped,
			// giving (2,0,0), so the camera aims at (3,0,0) before the offset and LookOffset are
			// added.
			targetPosition = playerPosition + (delta - playerPosition) * m_viewStretch;
			targetPosition += m_offset;

			targetPosition += Singleton<Game>.Instance.Player.LookOffset;
		}
		else
		{
			targetPosition = m_target.transform.position;
			targetPosition += m_offset;
		}

		m_planarPosition = Vector3.SmoothDamp(m_planarPosition, targetPosition, ref m_vel, m_smoothTime, m_maxSpeed);
		// Zoom moves the camera along its forward axis; shake is added last.
		transform.position = m_planarPosition + transform.forward * m_zoomOffset;

		transform.position += m_shakeVector;
	}

	public void Shake(float min, float max, float time, float rumble, bool checkCurrent = false)
	{
		// When a tween is running on this object and checkCurrent is set, a shake weaker than the
		// current one is ignored; otherwise the old shake is cancelled and replaced.
		if (LeanTween.isTweening(this.gameObject))
        {
            if (checkCurrent && max < m_shakeAmount)
            {
                return; 
            }

            LeanTween.cancel(this.gameObject, m_shakeTween);
        }

        m_shakeTimer = time;
		m_shakeAmount = max;
		
		// Each horizontal axis gets a random sign and a size in [min, max]; y stays 0.
		Vector3 randPos = new Vector3(Mathf.Sign(Random.Range(-1.0f, 1.0f)) * Random.Range(min, max),0.0f, Mathf.Sign(Random.Range(-1.0f, 1.0f)) * Random.Range(min, max));
		// The shake eases with easeShake from the current shake vector to that offset;
		// ShakeTweenUpdate stores each value for Update to add.
		LTDescr tween = LeanTween.value(this.gameObject, m_shakeVector, randPos, m_shakeTimer);
		m_shakeTween = tween.uniqueId;
		tween.setLoopType(LeanTweenType.once);
		tween.setEase(LeanTweenType.easeShake);
		tween.setOnUpdateVector3(ShakeTweenUpdate);
		tween.setOnComplete(ShakeTweenComplete);

		PlayerOptions options = Singleton<PlayerOptions>.Instance;
		// Rumble happens only when vibration is enabled and controller mode is on;
		// ShakeTweenComplete stops it.
		if (options.Vibrate && options.ControllerModeActive)
		{
			InControl.InputManager.ActiveDevice.Vibrate(rumble);
		}
	}

	void ShakeTweenUpdate(Vector3 amount)
	{
		m_shakeVector = amount;
	}

	/// <summary>
	/// SetTarget also calls this to clear a shake whose tween it cancelled.
	/// </summary>
	void ShakeTweenComplete()
	{
		m_shakeTimer = 0.0f;
		m_shakeAmount = 0.0f;
		m_shakeVector = Vector3.zero;

		InControl.InputManager.ActiveDevice.StopVibration();
	}

	void SlowmoActivated()
	{
		m_bloomTarget = m_bloomSlowmo;
    }

	void SlowmoDeactivated()
	{
		m_bloomTarget = 0.0f;
    }

    void SlowmoExtended()
    {
    }
    
	/// <summary>
	/// Turning the effect on also sets game saturation to 1 and stops any saturation fade.
	/// </summary>
	public void SetDeathEffectEnabled(bool enable)
	{
		if (m_deathDesaturate != null)
		{
			m_deathDesaturate.enabled = enable;
			if(enable)
			{
				m_gameColorCorrect.saturation = 1.0f;
				if(m_tweenSaturation != null)StopCoroutine(m_tweenSaturation);
			}
		}	
	}

	public void CancelZoom()
	{
		LeanTween.cancel(this.gameObject, m_zoomTween);
	}

	public void SetZoom(float dist, float time)
	{
		m_zoomTime = time;

		LeanTween.cancel(this.gameObject, m_zoomTween);
		// Tweens linearly from the current zoom offset to dist.
		m_zoomTween = LeanTween.value(this.gameObject, m_zoomOffset, dist, time).setEase(LeanTweenType.linear).setOnUpdate(UpdateZoomHit).uniqueId;
	}

	internal void SetZoomHit(float dist, float time)
	{
		// Jumps straight to dist, then eases back to 0. Example: SetZoomHit(-2, 0.5) starts at -2
		// and returns to 0 over 0.5 s using m_zoomOutType.
		m_zoomOffset = dist;
		m_zoomTime = time;

		LeanTween.cancel(this.gameObject, m_zoomTween);
		m_zoomTween = LeanTween.value(this.gameObject, m_zoomOffset, 0.0f, time).setEase(m_zoomOutType).setOnUpdate(UpdateZoomHit).uniqueId;
	}

	void UpdateZoomHit(float updated)
	{
		m_zoomOffset = updated;
	}

	public delegate void PanCallback();
	public void PanToTarget(Vector3 pos, float time, LeanTweenType panTweenType, PanCallback targetReachedCallback, PanCallback playerReachedCallback)
	{
		m_panTarget = pos;
		m_panTime = time;
		m_panTweenType = panTweenType;
		m_panTargetReachedCallback = targetReachedCallback;
		m_panPlayerReachedCallback = playerReachedCallback;
		m_panToTarget = true;
		m_panToPlayer = false;

		m_isFollowing = false;

		// The destination keeps the camera's current height, so only the planar position moves.
		Vector3 targetPos = m_panTarget;
		targetPos += m_offset;
		targetPos.y = transform.position.y;

		LeanTween.cancel(this.gameObject, m_panTweenId);
		m_panTween = LeanTween.value(this.gameObject, transform.position, targetPos, m_panTime);
		m_panTweenId = m_panTween.uniqueId;  
		
		m_panTween.setLoopType(LeanTweenType.once);
		m_panTween.setEase(m_panTweenType);
		m_panTween.setOnUpdateVector3(PanTweenUpdate);
		m_panTween.setOnComplete(PanToTargetTweenComplete);
		// Manual time with deltaTimeOverride makes the tween advance by the Root clock's delta,
		// which PanTweenUpdate refreshes at every step.
		m_panTween.setUseManualTime(true);
		m_panTween.setUseEstimatedTime(false);

		m_panTween.deltaTimeOverride = Chronos.Timekeeper.instance.Clock("Root").deltaTime;
	}

	public void PanToPlayer(float time, PanCallback playerReachedCallback)
	{
		m_panTime = time;		
		m_panPlayerReachedCallback = playerReachedCallback;		
		m_panToPlayer = true;
		m_panToTarget = false;

		m_isFollowing = false;

		// The destination matches Update's player aim, but without dropping height or using the
		// pelvis. One SmoothDamp step moves m_planarPosition toward it, and then the zoom offset
		// is added.
		Vector3 playerPosition = Singleton<Game>.Instance.Player.transform.position;
		Vector3 playerTargetPos = playerPosition + (m_target.transform.position - playerPosition) * m_viewStretch;
		playerTargetPos += m_offset;

		playerTargetPos += Singleton<Game>.Instance.Player.LookOffset;

		m_planarPosition = Vector3.SmoothDamp(m_planarPosition, playerTargetPos, ref m_vel, m_smoothTime, m_maxSpeed);
		playerTargetPos = m_planarPosition + transform.forward * m_zoomOffset;

		LeanTween.cancel(this.gameObject, m_panTweenId);
		m_panTween = LeanTween.value(this.gameObject, transform.position, playerTargetPos, m_panTime);
		m_panTweenId = m_panTween.uniqueId;  

		m_panTween.setLoopType(LeanTweenType.once);
		// Uses the ease type saved by the last PanToTarget.
		m_panTween.setEase(m_panTweenType);
		m_panTween.setOnUpdateVector3(PanTweenUpdate);
		m_panTween.setOnComplete(PanToPlayerTweenComplete);
		m_panTween.setUseManualTime(true);
		m_panTween.setUseEstimatedTime(false);

		m_panTween.deltaTimeOverride = Chronos.Timekeeper.instance.Clock("Root").deltaTime;
	}

	public bool IsFollowing { get { return m_isFollowing; } }

	public bool IsPanningToTarget { get { return m_panToTarget; } }

	void PanTweenUpdate(Vector3 pos)
	{
		transform.position = pos;

		m_panTween.deltaTimeOverride = Chronos.Timekeeper.instance.Clock("Root").deltaTime;
	}

	void PanToTargetTweenComplete()
	{
		// Following stays off, so the camera holds at the target until PanToPlayer or
		// SnapToPlayer.
		m_panToTarget = false;
		if(m_panTargetReachedCallback!=null)
		{
			m_panTargetReachedCallback();
		}
	}

	void PanToPlayerTweenComplete()
	{
		m_panToPlayer = false;
		// Following resumes from m_planarPosition, which PanToPlayer set.
		m_isFollowing = true;
		if(m_panPlayerReachedCallback!=null)
		{
			m_panPlayerReachedCallback();
		}
	}

	public void SnapToTarget(Vector3 target)
	{
		// Cancelling the pan stops a running pan from moving the camera after the snap.
		LeanTween.cancel(this.gameObject, m_panTweenId);
		target += m_offset;
		target.y = transform.position.y;
		transform.position = target;
		m_isFollowing = false;
	}

	public void SnapToPlayer()
	{
		LeanTween.cancel(this.gameObject, m_panTweenId);
		Vector3 playerPosition = Singleton<Game>.Instance.Player.transform.position;
		Vector3 playerTargetPos = playerPosition + (m_target.transform.position - playerPosition) * m_viewStretch;
		playerTargetPos += m_offset;

		playerTargetPos += Singleton<Game>.Instance.Player.LookOffset;

		// Setting the planar position directly lets Update resume following from here without a
		// smoothing catch-up.
		m_planarPosition = playerTargetPos;

		playerTargetPos = m_planarPosition + transform.forward * m_zoomOffset;

		transform.position = playerTargetPos;		
		m_isFollowing = true;
	}

	public void LerpSaturation(float delay, float start, float target, float time)
	{
		if(m_tweenSaturation != null)StopCoroutine(m_tweenSaturation);
		m_tweenSaturation = LerpSaturationInternal(delay, start, target, time);
		StartCoroutine(m_tweenSaturation);		
	}

	IEnumerator m_tweenSaturation;
	IEnumerator LerpSaturationInternal(float delay, float start, float target, float time)
	{
		// WaitForSeconds and Time.deltaTime both use Unity's scaled time.
		yield return new WaitForSeconds(delay);

		float timer = 0.0f;
		m_gameColorCorrect.saturation = start;
		while(timer < time)
		{
			timer += Time.deltaTime;
			// Clamping makes the last step land exactly on target; for example, start 0, target 1
			// and time 2 give 0.25 after 0.5 s. If time is 0, the loop is skipped and target is
			// set at the end.
			timer = Mathf.Min(timer, time);
			m_gameColorCorrect.saturation = Mathf.Lerp(start, target, timer / time);
			yield return null;
		}

		m_gameColorCorrect.saturation = target;
	}
}
