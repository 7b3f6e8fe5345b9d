/*
 * Toggles every target between shown and hidden in an endless cycle. Trigger builds one
 * ShiftTarget per target: active objects start toward despawn with a despawn delay, inactive ones
 * toward spawn with a spawn delay. Each Update drops dead targets, then advances each remaining
 * one with SpawnUpdate or DespawnUpdate. When a phase completes, the target flips direction and
 * receives the next phase's delay.
 */
using UnityEngine;

using Chronos;

[RequireComponent (typeof(Timeline))]
public class ShiftSpawnDespawnGroup : ShiftSpawnBase
{
	[SerializeField] private ParticleSystem m_spawnWarmUpParticlePrefab = null;
	[SerializeField] private ParticleSystem m_spawnParticlePrefab = null;

	[SerializeField] private ParticleSystem m_despawnWarmUpParticlePrefab = null;
	[SerializeField] private ParticleSystem m_despawnParticlePrefab = null;

	[SerializeField] private float m_spawnWarmUpTime = 1.5f;
	[SerializeField] private RandomRange m_spawnDelay = new RandomRange(4.0f, 4.0f);

	[SerializeField] private float m_despawnWarmUpTime = 1.5f;
	[SerializeField] private RandomRange m_despawnDelay = new RandomRange(4.0f, 4.0f);

	void Awake()
	{
		m_timeline = gameObject.GetComponent<Timeline>();
	}

	public void Trigger()
	{
		// Only the first call takes effect; nothing in this class clears m_isEnabled.
		if(m_isEnabled)
		{
			return;
		}

		m_isEnabled = true;
		
		m_despawnDelay.Randomize();
		m_spawnDelay.Randomize();
		foreach(GameObject entry in m_targets)
		{
			ShiftTarget newTarget = new ShiftTarget();
			newTarget.m_target = entry;

			// Out of sync, each target gets fresh draws instead of the shared ones from above.
			if(!m_targetsInSync)
			{
				m_despawnDelay.Randomize();
				m_spawnDelay.Randomize();
			}

			if(entry.activeSelf)
			{
				newTarget.m_delay = m_despawnDelay.Value;
				newTarget.m_isSpawning = false;
				newTarget.m_particle = null;
			}
			else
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

		RemoveDeadTargets();

		m_spawnDelay.Randomize();
		m_despawnDelay.Randomize();

		foreach(ShiftTarget target in m_shiftTargets)
		{
			if(target.m_isSpawning)
			{
				target.m_isSpawning = SpawnUpdate(target, m_spawnWarmUpTime, m_spawnWarmUpParticlePrefab, m_spawnParticlePrefab);
				if (!target.m_isSpawning)
				{
					if(!m_targetsInSync)
					{
						m_despawnDelay.Randomize();
					}
					target.m_delay = m_despawnDelay.Value;
				}
			}
			else
			{
				// DespawnUpdate returns false on completion, and the negation turns that into the
				// next phase being a spawn.
				target.m_isSpawning = !DespawnUpdate(target, m_despawnWarmUpTime, m_despawnWarmUpParticlePrefab, m_despawnParticlePrefab);
				if(target.m_isSpawning)
				{
					if(!m_targetsInSync)
					{
						m_spawnDelay.Randomize();
					}
					target.m_delay = m_spawnDelay.Value;
				}
			}
		}
	}
}
