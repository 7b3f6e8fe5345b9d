/*
 * Proximity mine that starts a fuse when something on its applicable layers touches it. The fuse
 * counts down on its Timeline when there is one, and the explode event fires when it reaches zero.
 * Each whole second crossed plays a tick sound and briefly swaps in the flash material, and the
 * last half second keeps that material on with a warning sound. An explosion whose damage mask
 * includes the mine's layer sets it off after a short delay, whatever the fuse shows.
 */
using UnityEngine;
using System.Collections;
using Chronos;
using 	DarkTonic.MasterAudio;

public class Mine : MonoBehaviour
{
	[SerializeField]private MeshRenderer m_renderer;
	
	[SerializeField]private Material m_flashMat;

	[SerializeField]private float m_fuseTime = 3.0f;
	[SerializeField]private float m_deathDelay = 0.15f;
	
	[SerializeField][SoundGroupAttribute]private string m_onTriggeredSFX;
	[SerializeField][SoundGroupAttribute]private string m_onSecondSFX;
	[SerializeField][SoundGroupAttribute]private string m_onWarningSFX;
	
	[SerializeField]UnityEngine.Events.UnityEvent m_onTriggered = new UnityEngine.Events.UnityEvent();
	[SerializeField]UnityEngine.Events.UnityEvent m_onExplode = new UnityEngine.Events.UnityEvent();
	[SerializeField]UnityEngine.Events.UnityEvent m_onFlash = new UnityEngine.Events.UnityEvent();
	[SerializeField]UnityEngine.Events.UnityEvent m_onUnflash = new UnityEngine.Events.UnityEvent();
	
	[SerializeField][Tooltip("Will only trigger when colliding with this mask.")]private LayerMask m_applicableLayers;
	
	private float m_timer;
	
	private Timeline m_timeline;
	
	private bool m_triggered;
	private MetaDataPasser m_metaDataPasser;
	
	void Awake()
	{
		m_timeline = gameObject.GetComponent<Timeline>();
		m_metaDataPasser = gameObject.GetComponent<MetaDataPasser>();
		m_timer = 0.0f;
		m_triggered = false;
	}
	
	void Start()
	{
    }
	
	void OnDisable()
	{
		CancelInvoke();
	}
	
	void Update()
	{
		// A timer of zero or less means no fuse is running. Once it runs out the countdown stops
		// here, so the fuse fires the explode event once.
		if (m_timer <= 0.0f)
		{
			return;
		}
		
		float oldTimer = m_timer;
		if (m_timeline != null)
		{
			m_timer -= m_timeline.deltaTime;
		}
		else
		{
			m_timer -= Time.deltaTime;
		}
		
		if (m_metaDataPasser != null)
		{
			m_metaDataPasser.MetaData = m_timer;
		}
		
		if (m_timer <= 0.0f)
		{
			m_onExplode.Invoke();
		}
		else
		{
			// Crossing a whole number marks a second: going from 2.02 to 1.98 floors 2 to 1 and
			// gives one tick and flash.
			if (Mathf.FloorToInt(oldTimer) != Mathf.FloorToInt(m_timer))
			{
				MasterAudio.PlaySound3DAtTransform(m_onSecondSFX, gameObject.transform);
				StartCoroutine(FlashMaterial());
			}
			// Fires only on the frame that crosses 0.5.
			if (m_timer <= 0.5f && oldTimer > 0.5f)
			{
				MasterAudio.PlaySound3DAtTransform(m_onWarningSFX, gameObject.transform);
				if (m_renderer != null)
				{
					m_renderer.sharedMaterial = m_flashMat;
					m_onFlash.Invoke();
				}
			}
		}
	}
	
	
	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Explosion"))
		{
			ExplosionOnTouch explosion = other.GetComponent<ExplosionOnTouch>();
			if (explosion != null)
			{
				if (((1 << gameObject.layer) & (int)explosion.AffectedLayers) != 0)
				{
					// If the mine is disabled first, the delayed explosion is cancelled by
					// CancelInvoke in OnDisable.
					Invoke("Explode", m_deathDelay);
				}
			}
		}
		if ((m_applicableLayers.value & (1 << other.gameObject.layer)) != 0)
		{
			Trigger();
		}
	}
	
	private void Explode()
	{
		m_onExplode.Invoke();
	}
	
	public void Trigger()
	{
		// Later triggers are ignored, and this class sets m_triggered back to false only in Awake,
		// so the fuse starts at most once per instance.
		if (m_triggered)
		{
			return;
		}
		MasterAudio.PlaySound3DAtTransform(m_onTriggeredSFX, null);
		m_onTriggered.Invoke();
		m_triggered = true;
		m_timer = m_fuseTime;
		if (m_metaDataPasser != null)
		{
			m_metaDataPasser.MetaData = m_timer;
		}
	}
	
	IEnumerator FlashMaterial()
	{
		if (m_renderer == null)
		{
			yield break;
		}
		
		Material backup = m_renderer.sharedMaterial;
		m_renderer.sharedMaterial = m_flashMat;
		m_onFlash.Invoke();
		yield return new WaitForSeconds(0.33f);
		m_renderer.sharedMaterial = backup;
		m_onUnflash.Invoke();
	}
	
	/// <summary>
	/// Only shortens a running fuse, and zero is ignored. With a positive time it has no effect
	/// before the mine is triggered, because the idle timer is 0.
	/// </summary>
	public void SetMineTimer(float time)
	{
		if (time != 0 && m_timer > time)
		{
			m_timer = time;
		}
	}
	
	/// <summary>
	/// Starts the fuse if it is not running, then overrides its length, which can also lengthen it.
	/// </summary>
	public void ForceMineTimer(float time)
	{
		if (time != 0)
		{
			Trigger();
			m_timer = time;
		}
	}
}
