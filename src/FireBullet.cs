/*
 * Fire projectile that grows along a scale curve over its life, carries a looping follow particle,
 * and can be linked to a neighbouring bullet by a line renderer. Each reuse from the pool resets
 * scale, link and line, then spawns the follow particle and parents it to the bullet. On release
 * the particle moves into the current level, stops looping and is handed to its destroyer.
 * Timeout, hits, touches and explosions spawn an end particle and release the bullet, and any link
 * is cleared on both sides.
 */
using UnityEngine;
using System.Collections.ObjectModel;

[RequireComponent(typeof(ImpactForceOverride))]
public class FireBullet : Bullet
{
	[SerializeField]private AnimationCurve m_scaleCurve = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
	
	[SerializeField]private float m_maxConnectionDist = 0.5f;
	[SerializeField]private float m_maxConnectionLife = 0.5f;
	
	[SerializeField]private float m_lineWidthScale = 1.0f;
	
	[SerializeField]private GameObject m_followParticlePrefab;
	private ParticleChildren m_followParticle;
	
	[SerializeField]private GameObject m_endParticlePrefab;
	private GameObject m_endParticle;
	
	private Vector3 m_originalScale;
	
	private FireBullet m_connectedBullet;
	
	private bool m_drawLine;
	
	/// <summary>
	/// Cap on the fraction of life fed to the scale curve, so a bullet can stop growing early. The
	/// spawner sets it per bullet, and each reuse resets it to 1.
	/// </summary>
	private float m_maxScaleCurveTime = 1.0f;
	
	public float MaxScaleCurveTime
	{
		get
		{
			return m_maxScaleCurveTime;
		}
		set
		{
			m_maxScaleCurveTime = value;
		}
	}
	
	private bool m_followParticlePooled;
	private bool m_endParticlePooled;
	
	private Collider m_mainCollider;
	
	public override void OnCloned()
	{
		base.OnCloned();
		m_mainCollider = gameObject.GetComponent<Collider>();
		m_originalScale = transform.localScale;
		
		// Whether each prefab is pooled is cached once per clone, so each spawn can choose between
		// FastInstantiate and Instantiate.
		m_followParticlePooled = m_followParticlePrefab.GetComponent<PooledObject>() != null;
		m_endParticlePooled = m_endParticlePrefab != null && m_endParticlePrefab.GetComponent<PooledObject>() != null;
	}
	public override void OnFastInstantiate()
	{
		base.OnFastInstantiate();
		
		m_maxScaleCurveTime = 1.0f;
		
		float curveVal = m_scaleCurve.Evaluate(0.0f);
		transform.localScale = m_originalScale * curveVal;
		
		m_connectedBullet = null;
		
		m_drawLine = false;
		
		m_line.enabled = false;
		
		if (m_followParticlePrefab != null)
		{
			if (m_followParticlePooled)
			{
				m_followParticle = m_followParticlePrefab.gameObject.FastInstantiate(transform.position, transform.rotation).GetComponent<ParticleChildren>();
			}
			else
			{
				GameObject obj = (GameObject)Instantiate(m_followParticlePrefab, transform.position, transform.rotation);
				m_followParticle = obj.GetComponent<ParticleChildren>();
			}
			ReadOnlyCollection<ParticleSystem> fullParticles = m_followParticle.Particles;
			// Only the first particle system is restarted, so the effect begins fresh on each
			// reuse. Every system then loops until OnFastDestroy turns looping off.
			if (fullParticles[0] != null)
			{
				fullParticles[0].Stop();
				fullParticles[0].Play();
			}
			m_followParticle.transform.SetParent(transform, true);
			m_followParticle.transform.localScale = Vector3.one;
			// The destroyer stays disabled while the particle rides on the bullet, so it cannot
			// remove the particle before the bullet is released.
			m_followParticle.GetComponent<GameObjectDestroyer>().enabled = false;
			for (int i = 0; i < fullParticles.Count; i++)
			{
				fullParticles[i].loop = true;
			}
		}
	}
	
	void SpawnEndParticle()
	{
		if (m_endParticlePrefab != null)
		{
			if (m_endParticlePooled)
			{
				m_endParticle = m_endParticlePrefab.gameObject.FastInstantiate(transform.position, transform.rotation);
			}
			else
			{
				m_endParticle = (GameObject)Instantiate(m_endParticlePrefab, transform.position, transform.rotation);
			}
			
			ParticleSystem p = m_endParticle.GetComponentInChildren<ParticleSystem>();
			
			if (p != null)
			{
				p.Stop();
				p.Play();
			}
			
			// End particles are parented to the current level, so they outlive the bullet's return
			// to the pool. They copy the follow particle's scale when one exists.
			m_endParticle.transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform);



			if (m_followParticle != null)
			{
				m_endParticle.transform.localScale = m_followParticle.transform.localScale;
			}
		}
	}

	public override void OnFastDestroy()
	{
		// Detaching the follow particle and turning its looping off lets the trail play out after
		// the bullet vanishes, and the re-enabled destroyer then removes it.
		if (m_followParticle != null)
		{
            m_followParticle.transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform, true);
            
			GameObjectDestroyer dest = m_followParticle.GetComponent<GameObjectDestroyer>();
			dest.enabled = true;
			ReadOnlyCollection<ParticleSystem> fullParticles = m_followParticle.Particles;
			for (int i = 0; i < fullParticles.Count; i++)
			{
				fullParticles[i].loop = false;
			}
		}
		// Both sides are cleared so the partner's line does not keep pointing at a pooled bullet.
		if (m_connectedBullet != null)
		{
			m_connectedBullet.Disconnect();
		}
		Disconnect();
		base.OnFastDestroy();
	}
	
	/// <summary>
	/// Links are refused beyond m_maxConnectionDist, and only the side whose drawLine is true shows
	/// the line. Each end's width is twice that bullet's collider x-extent times its x-scale times
	/// m_lineWidthScale, so extent 0.1, scale 1 and width scale 1 give 0.2.
	/// </summary>
	public void Connect(FireBullet bullet, bool drawLine)
	{
		if ((bullet.transform.position - transform.position).magnitude > m_maxConnectionDist)
		{
			return;
		}
		m_drawLine = drawLine;
		m_connectedBullet = bullet;
		if (m_line != null && m_drawLine)
		{
			m_line.enabled = true;
			m_line.SetPosition(0, transform.position);
			m_line.SetPosition(1, m_connectedBullet.transform.position);
			m_line.SetWidth(
				transform.localScale.x * m_mainCollider.bounds.extents.x * 2.0f * m_lineWidthScale, 
				m_connectedBullet.transform.localScale.x * m_connectedBullet.m_mainCollider.bounds.extents.x * 2.0f * m_lineWidthScale);
		}
	}
	
	public void Disconnect()
	{
		m_connectedBullet = null;
		if (m_line != null)
		{
			m_line.enabled = false;
		}
	}

	public override void Update ()
	{
		m_heatSeekingTimer += m_timeline.deltaTime;
		m_timer -= m_timeline.deltaTime;
		
		// t is the fraction of life that has passed: with m_life 2 and 0.5 seconds left, t is
		// 0.75. The cap then applies, so a cap of 0.4 holds the curve at time 0.4.
		float t = 1.0f - m_timer / m_life;
		
		t = Mathf.Min(t, m_maxScaleCurveTime);
		
		float curveVal = m_scaleCurve.Evaluate(t);
		transform.localScale = m_originalScale * curveVal;
		
		// Timeout waits while a level is loading, and the timer keeps running below zero until
		// loading ends.
		if (m_timer <= 0.0f && !Game.Instance.LevelManager.IsLoadingLevel)
		{
			m_onTimeout.Invoke();
			SpawnEndParticle();
			PooledObject pooler = GetComponent<PooledObject>();
			pooler.Pool.FastDestroy(gameObject);
			return;
		}
		else if (m_metaDataPasser != null)
		{
			m_metaDataPasser.MetaData = m_timer;
		}
		
		// The link breaks when the bullets drift past the max distance, or when remaining life
		// falls to m_maxConnectionLife of the total. With a 2 second life and 0.5, that is 1
		// second left. Otherwise the line's endpoints and widths follow both bullets every frame.
		if (m_connectedBullet != null && m_connectedBullet.enabled && m_line != null && m_drawLine)
		{
			if ((m_connectedBullet.transform.position - transform.position).magnitude > m_maxConnectionDist)
			{
				m_connectedBullet.Disconnect();
				Disconnect();
			}
			else if (m_timer <= m_life * m_maxConnectionLife)
			{
				m_connectedBullet.Disconnect();
				Disconnect();
			}
			else
			{
				m_line.SetPosition(0, transform.position);
				m_line.SetPosition(1, m_connectedBullet.transform.position);
				m_line.SetWidth(
					transform.localScale.x * m_mainCollider.bounds.extents.x * 2.0f * m_lineWidthScale, 
					m_connectedBullet.transform.localScale.x * m_connectedBullet.m_mainCollider.bounds.extents.x * 2.0f * m_lineWidthScale);
			}
		}
		else
		{
			m_line.enabled = false;
		}
	}
	public override void NotifyHit(GameObject other, Collider otherCollider)
	{
        // Enabled Player or Enemy colliders are ignored: no effects play and the bullet is not
        // destroyed.
        if (otherCollider != null && otherCollider.enabled)
        {
            if (otherCollider.CompareTag("Player") || otherCollider.CompareTag("Enemy"))
            {
                return;
            }
        }
        
		m_onImpact.Invoke();
		SpawnEndParticle();
		Vector3 hitPosition = transform.position;
		HitEffectType attackerType = gameObject.GetComponent<HitEffectType>();
		Vector3 velocity = m_timeline.rigidbody.velocity;
		velocity.y = 0.0f;
		// The hit effect faces back along the bullet's horizontal travel, because vertical
		// velocity is removed first.
		Quaternion projectileAngle = Quaternion.LookRotation(-velocity, Vector3.up);
		Singleton<HitEffectManager>.Instance.SpawnHitEffect(attackerType, other.GetComponent<HitEffectType>(), hitPosition, projectileAngle);
        
		if (otherCollider != null && otherCollider.enabled && otherCollider.CompareTag("Player") && !Game.Instance.Player.CanHitPlayer(otherCollider))
        {
            return;
        }
        
		// m_dead stops the same bullet from being released to the pool twice when several hits
		// arrive.
		if (!m_dead && m_dieOnHit)
		{
			m_pooled.FastDestroy();
			m_dead = true;
		}
	}
	
	public override void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player") && !Game.Instance.Player.CanHitPlayer(other))
		{
			return;
		}
		// The self-destruct layers are tested as a bit mask against the other object's layer bit.
		// A match plays impact effects, runs NotifyHit, sends a Damage message of 0.5 and adds 1
		// to the LevelDamage stat.
		if (m_selfDestructOnTouch && ((int)m_selfDestructLayers & (1 << other.gameObject.layer)) != 0)
		{
			m_onImpact.Invoke();
			SpawnEndParticle();
			
			Vector3 hitPosition = transform.position;
			NotifyHit(other.gameObject, other);
			other.gameObject.SendMessage("Damage", 0.5f, SendMessageOptions.DontRequireReceiver);
			Singleton<StatsManager>.Instance.GetStat("LevelDamage").IncreaseStat(1f);
		}
		// Touching an explosion tears the bullet down through the timeout event, not the impact
		// event.
		if (other.CompareTag("Explosion"))
		{
			m_onTimeout.Invoke();
			SpawnEndParticle();
			m_pooled.FastDestroy();
		}
	}
}
