/*
 * Shared machinery for components that shift groups of targets in and out. Each target is wrapped
 * in a ShiftTarget holding its countdowns, its current effect and its direction. SpawnUpdate and
 * DespawnUpdate advance one target per frame in three steps: a delay, then a warm-up with its
 * effect, then the target is activated or deactivated with a final effect. Each returns false once
 * its step is finished. Subclasses fill m_shiftTargets and drive these calls from Update, all
 * timed by the Timeline cached in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Chronos;

[RequireComponent (typeof(Timeline))]
public class ShiftSpawnBase : MonoBehaviour
{
	/// <summary>
	/// Returns the serialized array itself, not a copy.
	/// </summary>
	public GameObject[] Targets {get{return m_targets;}}
	[SerializeField] protected GameObject[] m_targets = null;
	
	protected Timeline m_timeline = null;
	
	protected bool m_isEnabled = false;
	
	/// <summary>
	/// When true, the subclasses draw one delay and share it across targets instead of drawing per
	/// target.
	/// </summary>
	[SerializeField] protected bool m_targetsInSync = true;
	
	protected List<ShiftTarget> m_shiftTargets = new List<ShiftTarget>();
	
	/// <summary>
	/// Per-target state. m_delay counts down first, then m_warmupTimer, and m_isSpawning selects
	/// which update the subclass calls.
	/// </summary>
	public class ShiftTarget
	{
		public GameObject m_target = null;
		public ParticleSystem m_particle = null;
		public float m_warmupTimer = 0.0f;
		public float m_delay = 0.0f;
		public bool m_isSpawning = false;
	}
	
	void Awake()
	{
		m_timeline = gameObject.GetComponent<Timeline>();
	}
	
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
			particle.Stop();
			particle.Play();
			
			ParticleMeshConnector particleConnector = particle.GetComponent<ParticleMeshConnector>();
			
			if(particleConnector != null)
			{
				MeshRenderer meshRenderer = null;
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
	
	/// <summary>
	/// Treats a target as dead when it is destroyed, when it has a Destructible at zero health
	/// without DontDestroy, or when it has an Enemy that IsDead. Entries are gathered first and
	/// removed afterwards because the foreach cannot modify m_shiftTargets while iterating it.
	/// </summary>
	protected void RemoveDeadTargets()
	{
		List<ShiftTarget> removeTargets = new List<ShiftTarget>();
		foreach(ShiftTarget entry in m_shiftTargets)
		{
			if (entry.m_target == null)
			{
				removeTargets.Add(entry);
			}
			else
			{
				Destructible destructible = entry.m_target.GetComponent<Destructible>();
				if (destructible != null && destructible.Health <= 0.0f && !destructible.DontDestroy)
				{
					removeTargets.Add(entry);
				}
				else
				{
					Enemy e = entry.m_target.GetComponent<Enemy>();
					if(e != null && e.IsDead)
					{
						removeTargets.Add(entry);
					}
				}
			}
		}
		
		foreach(ShiftTarget entry in removeTargets)
		{
			// Retires the dead target's effect so it does not remain in the level.
			if(entry.m_particle != null)
			{
				DestoryParticle(entry.m_particle);
				entry.m_particle = null;
			}
			m_shiftTargets.Remove(entry);
		}
	}

	/// <summary>
	/// Replaces any current effect with the warm-up effect.
	/// </summary>
	protected void SpawnWarmup(ShiftTarget target, ParticleSystem particlePrefab)
	{
		DestoryParticle(target.m_particle);
		target.m_particle = null;
		target.m_particle = CreateParticle(particlePrefab, target.m_target);
	}

	protected void Spawn(ShiftTarget target, ParticleSystem particlePrefab)
	{
		DestoryParticle(target.m_particle);
		target.m_particle = null;
		// The target is activated before its spawn effect is created on it.
		target.m_target.SetActive(true);
		target.m_particle = CreateParticle(particlePrefab, target.m_target);
	}

	protected void DespawnWarmup(ShiftTarget target, ParticleSystem particlePrefab)
	{
		DestoryParticle(target.m_particle);
		target.m_particle = null;
		target.m_particle = CreateParticle(particlePrefab, target.m_target);
	}
	
	protected void Despawn(ShiftTarget target, ParticleSystem particlePrefab)
	{
		// The effect is created while the target is still active, and only then is the target
		// hidden.
		target.m_particle = CreateParticle(particlePrefab, target.m_target);
		target.m_target.SetActive(false);
	}
	
	/// <summary>
	/// Returns true while the target is still in progress. Example at dt 0.5 with delay 4: after
	/// eight frames the delay hits 0, the warm-up of 1.5 starts and its effect spawns. Three frames
	/// later the timer reaches 0, Spawn runs and false is returned. The frame that ends the delay
	/// does not count down the warm-up.
	/// </summary>
	protected bool SpawnUpdate(ShiftTarget target, float warmupTime, ParticleSystem warmupPrefab, ParticleSystem spawnPrefab)
	{
		if(target.m_delay > 0.0f)
		{
			target.m_delay -= m_timeline.deltaTime;
			if(target.m_delay <= 0.0f)
			{
				target.m_delay = 0.0f;
				target.m_warmupTimer = warmupTime;
				SpawnWarmup(target, warmupPrefab);
			}
		}
		else
		{
			target.m_warmupTimer -= m_timeline.deltaTime;
			if(target.m_warmupTimer <= 0.0f)
			{
				Spawn(target, spawnPrefab);
				return false;
			}
		}
		return true;
	}
	
	protected bool DespawnUpdate(ShiftTarget target, float warmupTime, ParticleSystem warmupPrefab, ParticleSystem spawnPrefab)
	{
		if(target.m_delay > 0.0f)
		{
			target.m_delay -= m_timeline.deltaTime;
			if(target.m_delay <= 0.0f)
			{
				target.m_delay = 0.0f;
				target.m_warmupTimer = warmupTime;
				DespawnWarmup(target, warmupPrefab);
			}
		}
		else
		{
			target.m_warmupTimer -= m_timeline.deltaTime;
			// Stops the warm-up effect early once the remaining warm-up is at most half the
			// effect's start lifetime. With a warm-up of 1.5 and a lifetime of 2, it stops when
			// the timer reaches 1.0.
			if(target.m_particle != null && target.m_warmupTimer <= (target.m_particle.startLifetime * 0.5f))
			{
				DestoryParticle(target.m_particle);
				target.m_particle = null;
			}
			if(target.m_warmupTimer <= 0.0f)
			{
				Despawn(target, spawnPrefab);
				return false;
			}
		}
		return true;
	}
}
