/*
 * Hides every target in Awake, then brings them back once on Trigger. Each one comes back after
 * its delay and a warm-up with effects, and there is no despawn phase. Update only advances
 * targets still flagged as spawning.
 */
using UnityEngine;

using Chronos;

public class ShiftSpawnGroup : ShiftSpawnBase
{
	[SerializeField] private ParticleSystem m_spawnWarmUpParticlePrefab = null;
	[SerializeField] private ParticleSystem m_spawnParticlePrefab = null;
	
	[SerializeField] private float m_spawnWarmUpTime = 1.5f;
	[SerializeField] private RandomRange m_spawnDelay = new RandomRange(4.0f, 4.0f);
	
	void Awake()
	{
		m_timeline = gameObject.GetComponent<Timeline>();
		foreach(GameObject entry in m_targets)
		{
			entry.SetActive(false);
		}
	}
	
	public void Trigger()
	{
		if(m_isEnabled)
		{
			return;
		}
		
		m_isEnabled = true;

		m_spawnDelay.Randomize();
		foreach(GameObject entry in m_targets)
		{
			ShiftTarget newTarget = new ShiftTarget();
			newTarget.m_target = entry;
			
			if(!m_targetsInSync)
			{
				m_spawnDelay.Randomize();
			}

			// A target already active at Trigger keeps m_isSpawning false and is never advanced by
			// Update.
			if(!entry.activeSelf)
			{
				newTarget.m_delay = m_spawnDelay.Value;
				newTarget.m_isSpawning = true;
				newTarget.m_particle = null;
			}

			m_shiftTargets.Add(newTarget);
		}
	}
	
	void Update()
	{
		if(!m_isEnabled)
		{
			return;
		}

		m_spawnDelay.Randomize();

		int spawning = 0;

		foreach(ShiftTarget target in m_shiftTargets)
		{
			if(target.m_isSpawning)
			{
				spawning++;
				// Once SpawnUpdate returns false the flag stays false, so a spawned target is
				// skipped from then on.
				target.m_isSpawning = SpawnUpdate(target, m_spawnWarmUpTime, m_spawnWarmUpParticlePrefab, m_spawnParticlePrefab);
			}
		}
	}
}
