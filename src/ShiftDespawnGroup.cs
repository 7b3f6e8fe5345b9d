using Chronos;
using UnityEngine;

/// <summary>
/// Fades out its targets after a delay, then disables itself once none are left despawning.
/// </summary>
[RequireComponent(typeof(Timeline))]
public class ShiftDespawnGroup : ShiftSpawnBase
{
    [SerializeField]
    ParticleSystem m_despawnWarmUpParticlePrefab;
    [SerializeField]
    ParticleSystem m_despawnParticlePrefab;
    
    [SerializeField]
    float m_despawnWarmUpTime = 1.5f; // How long do we wait to despawn from beginning of warmup?
    [SerializeField]
    RandomRange m_despawnDelay = new RandomRange(4, 4);
    
    // Initializes the local timeline
    private void Awake()
    {
        m_timeline = gameObject.GetComponent<Timeline>();
    }

    public void Trigger()
    {
        // Check activation
        if (m_isEnabled)
            return;
        m_isEnabled = true;
        m_despawnDelay.Randomize();
        
        // Setup shift targets
        foreach (var target in m_targets)
        {
            // Move targets to spawning
            ShiftTarget st = new ShiftTarget();
            st.m_target = target;
            
            // Randomize spawn time if not toggled
            if (!m_targetsInSync)
                m_despawnDelay.Randomize();
            
            // Check for activity
            if (target.activeSelf)
            {
                st.m_delay = m_despawnDelay.Value;
                st.m_particle = null; // Anim decides
                st.m_isSpawning = true; // Spawn
            }

            // Move to shiftlist
            m_shiftTargets.Add(st);
        }
    }

    private void Update()
    {
        // Check activation
        if (!m_isEnabled)
            return;

        // Remove destroyed targets
        RemoveDeadTargets();

        // Calc spawns
        m_despawnDelay.Randomize();
        int spawnCount = 0;
        foreach (var target in m_shiftTargets)
        {
            if (target.m_isSpawning)
            {
                ++spawnCount;
                target.m_isSpawning = DespawnUpdate(target, m_despawnWarmUpTime, m_despawnWarmUpParticlePrefab, m_despawnParticlePrefab);
            }
        }

        // Stops once every target has finished, allowing Trigger to run again.
        if (spawnCount == 0)
        {
            m_shiftTargets.Clear(); // Bulk remove
            m_isEnabled = false; // Done spawning
        }
    }
}
