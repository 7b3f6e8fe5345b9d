/*
 * Runs a one-shot despawn of a single target object. After Trigger, a warm-up effect plays on the
 * target while a timer counts down in the Chronos Timeline's scaled time. When the timer ends, the
 * warm-up effect is retired and the optional shift effect is spawned. If the target is an Enemy,
 * its death is reported to the current level, then the target is destroyed and m_onDespawn fires.
 * Effects are placed by CreateParticle and retired by DestoryParticle, which waits out the
 * particles' start lifetime before releasing the object.
 */
using UnityEngine;
using System.Collections;
using Chronos;
using UnityEngine.Events;

[RequireComponent (typeof(Timeline))]
public class ShiftDespawner : MonoBehaviour
{
	[SerializeField] private GameObject m_target = null;
	[SerializeField] private float m_warmUpTime = 1.5f;
	[SerializeField] private ParticleSystem m_warmUpParticlePrefab = null;
	[SerializeField] private ParticleSystem m_shiftParticlePrefab = null;
    [SerializeField] private UnityEvent m_onDespawn = new UnityEvent();

	/// <summary>
	/// Remaining warm-up in timeline seconds, reloaded from m_warmUpTime by Trigger.
	/// </summary>
	private float m_timer = 0.0f;
	private ParticleSystem m_warmUpParticle = null;

	private ParticleSystem m_shiftParticle = null;

	private Timeline m_timeline = null;

	private bool m_isEnabled = false;

	public void SetTarget(GameObject target)
	{
		m_target = target;
	}
	
	void Awake()
	{
		m_timeline = gameObject.GetComponent<Timeline>();
	}

	/// <summary>
	/// Does nothing without a target, so SetTarget or the serialized field must supply one first.
	/// Calling it again restarts the countdown from the full warm-up time.
	/// </summary>
	public void Trigger()
	{
		if(m_target == null)
		{
			return;
		}

		m_isEnabled = true;
		
		m_timer = m_warmUpTime;

		m_warmUpParticle = CreateParticle(m_warmUpParticlePrefab, m_target);
	}

	void Update()
	{
		if(!m_isEnabled)
		{
			return;
		}

		// The target was destroyed elsewhere during warm-up, so only the warm-up effect is cleaned
		// up. m_onDespawn does not fire.
		if(m_target == null)
		{
			DestoryParticle(m_warmUpParticle);
			m_isEnabled = false;
			return;
		}

		// Timeline deltaTime follows the Timeline's time scale, so a 1.5 s warm-up at scale 0.5
		// lasts 3 real seconds.
		m_timer -= m_timeline.deltaTime;

		if(m_timer > 0.0f)
		{
			return;
		}

		DestoryParticle(m_warmUpParticle);

		if(m_shiftParticlePrefab != null)
		{
			m_shiftParticle = CreateParticle(m_shiftParticlePrefab, m_target);
		}

		// This runs before the Destroy call while the Enemy component is still reachable. The
		// InstanceNoCreate checks make a missing Game or level skip the report.
		if(m_target.GetComponent<Enemy>() != null && Singleton<Game>.InstanceNoCreate != null && Singleton<Game>.InstanceNoCreate.LevelManager.CurrentLevel != null)
		{
			Singleton<Game>.Instance.LevelManager.CurrentLevel.NotifyEnemyDeath(m_target.GetComponent<Enemy>());
		}
		
		GameObject.Destroy(m_target);

        m_onDespawn.Invoke();

		m_isEnabled = false;
	}

	/// <summary>
	/// Returns null for a missing target or prefab. Otherwise it centres the effect on the collider
	/// bounds when there is one, else on the transform. An object on the "Floor" layer gets y
	/// forced to 0.25, so a floor tile at y = 3 still gets its effect at 0.25.
	/// </summary>
	protected ParticleSystem CreateParticle(ParticleSystem particlePrefab, GameObject target)
	{
		if(target == null)
		{
			return null;
		}

		if(particlePrefab == null)
		{
			return null;
		}

		Vector3 pos = target.transform.position;
		Quaternion rot = Quaternion.identity;
		
		Collider collider = target.GetComponent<Collider>();
		if(collider != null)
		{
			pos = collider.bounds.center;
		}
		
		if(target.layer == LayerMask.NameToLayer("Floor"))
		{
			pos.y = 0.25f;
		}
		
		ParticleSystem particle = null;
		
		// Pooled prefabs go through FastInstantiate, others through Instantiate. Both are
		// reparented to the current level with world position kept, so a Game with a current level
		// must exist.
		if(particlePrefab.GetComponent<PooledObject>() != null)
		{
			GameObject obj = particlePrefab.gameObject.FastInstantiate(pos, rot);
			obj.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform, true);
			particle = obj.GetComponent<ParticleSystem>();
		}
		else
		{
			GameObject obj = GameObject.Instantiate(particlePrefab.gameObject, pos, rot) as GameObject;
			obj.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform, true);
			particle = obj.GetComponent<ParticleSystem>();
		}
		
		if(particle != null)
		{
			// Stop then Play restarts the system from the beginning, including on a reused pooled
			// instance.
			particle.Stop();
			particle.Play();
			
			ParticleMeshConnector particleConnector = particle.GetComponent<ParticleMeshConnector>();
			
			if(particleConnector != null)
			{
				MeshRenderer meshRenderer = null;
				// When a Destructible exists, only its first damage mesh is used; with no damage
				// meshes nothing is connected and no MeshRenderer fallback is tried.
				Destructible destructible = target.GetComponentInChildren<Destructible>();
				
				if(destructible != null)
				{
					if(destructible.DamageMeshes.Count > 0)
					{
						meshRenderer = destructible.DamageMeshes[0].mesh;
					}
				}
				else
				{
					meshRenderer = target.GetComponentInChildren<MeshRenderer>();
				}
				
				if(meshRenderer != null)
				{
					particleConnector.Connect(meshRenderer);
				}
			}
			
			FixToCollision fixToCollision = particle.GetComponent<FixToCollision>();
			
			if(fixToCollision != null)
			{
				fixToCollision.Collider = target.GetComponent<Collider>();
			}
		}
		
		return particle;
	}
	
	/// <summary>
	/// Stopping ends emission only. The object is released after startLifetime seconds, giving
	/// particles already emitted time to finish.
	/// </summary>
	protected void DestoryParticle(ParticleSystem particle)
	{
		if(particle == null)
		{
			return;
		}
		particle.Stop();
		StartCoroutine(DestoryParticleDelay(particle.gameObject, particle.startLifetime));
	}
	
	private IEnumerator DestoryParticleDelay(GameObject obj, float delay)
	{
		yield return new WaitForSeconds(delay);
		// Pooled objects are handed back only while still InUse, so one already returned is not
		// released again.
		if(obj.GetComponent<PooledObject>() != null)
		{
			if(obj.GetComponent<PooledObject>().InUse)
			{
				obj.GetComponent<PooledObject>().Pool.FastDestroy(obj);
			}
		}
		else
		{
			GameObject.Destroy(obj);
		}
	}
}
