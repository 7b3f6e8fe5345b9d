/*
 * Swaps two sets of objects in and out of the scene with particle effects. Awake hides the second
 * set, so the first set starts out shown. Trigger spawns warm-up particles on the meshes of the
 * shown set and starts a countdown. Update runs the countdown down by the Chronos timeline's
 * deltaTime, releases the warm-up particles once the timer is at or below half their start
 * lifetime, and calls Swap when it reaches zero. Swap hides the shown set, shows the other one,
 * spawns arrival particles on it and fires the matching event; ForceSwap does this at once without
 * a countdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Chronos.Timeline))]
public class ShiftSwapper : MonoBehaviour
{
    [SerializeField] GameObject[] m_group1;

    [SerializeField] GameObject[] m_group2;

    [SerializeField] float m_despawnWarmUpTime = 1.5f;
    [SerializeField] ParticleSystem m_despawnWarmUpParticlePrefab;
    [SerializeField] ParticleSystem m_despawnParticlePrefab;

    [SerializeField] UnityEngine.Events.UnityEvent m_onSwap1 = new UnityEngine.Events.UnityEvent();
    [SerializeField] UnityEngine.Events.UnityEvent m_onSwap2 = new UnityEngine.Events.UnityEvent();

    /// <summary>
    /// True while group 1 is shown; it starts true to match Awake hiding group 2.
    /// </summary>
    bool m_group1Active = true;

    /// <summary>
    /// Warm-up countdown; while it is above zero a swap is pending and further Trigger calls are
    /// ignored.
    /// </summary>
    float m_timer;

    Chronos.Timeline m_timeline;

    /// <summary>
    /// Holds the warm-up particles during a countdown and the particles spawned by the last Swap
    /// afterwards; the next Trigger stops and releases whatever is left.
    /// </summary>
    List<ParticleSystem> m_particles = new List<ParticleSystem>();
    /// <summary>
    /// Start lifetime of the last warm-up particle spawned; it keeps its old value if a Trigger
    /// spawns none.
    /// </summary>
    float m_particleLifeTime;

    public GameObject[] Group1 { get { return m_group1; } }
    public GameObject[] Group2 { get { return m_group2; } }

    public void Awake()
    {
        m_timeline = gameObject.GetComponent<Chronos.Timeline>();

        foreach (GameObject group2Obj in m_group2)
            group2Obj.SetActive(false);
    }

    void Update()
    {
        if (m_timer <= 0)
            return;

        m_timer -= m_timeline.deltaTime;

        // With a lifetime of 1 and a warm-up of 1.5, the particles are released when the timer
        // reaches 0.5, one second in; a lifetime of 3 or more releases them on the first Update.
        if (m_timer <= (m_particleLifeTime * 0.5f))
        {
            foreach (ParticleSystem particle in m_particles)
                DestoryParticle(particle);
            m_particles.Clear();
        }

        // Checked after the particle step, so a frame that crosses both thresholds releases the
        // warm-up particles before Swap adds new ones to the same list.
        if (m_timer <= 0)
        {
            Swap();
        }
    }

    public void Trigger()
    {
        if (m_timer > 0)
        {
            return;
        }    
        
        // Releases the previous Swap's particles before a new warm-up starts.
        foreach (ParticleSystem particle in m_particles)
            DestoryParticle(particle);
        m_particles.Clear();

        if (m_group1Active)
        {
            foreach (GameObject targ in m_group1)
            {
                List<MeshRenderer> rends = GetMeshRenderers(targ);
                foreach (MeshRenderer rend in rends)
                {
                    ParticleSystem spawnedParticle = CreateParticle(m_despawnWarmUpParticlePrefab, targ, rend);
                    if (spawnedParticle != null)
                    {
                        m_particles.Add(spawnedParticle);
                        m_particleLifeTime = spawnedParticle.startLifetime;
                    }
                }
            }
        }
        else
        {
            foreach (GameObject targ in m_group2)
            {
                List<MeshRenderer> rends = GetMeshRenderers(targ);
                foreach (MeshRenderer rend in rends)
                {
                    ParticleSystem spawnedParticle = CreateParticle(m_despawnWarmUpParticlePrefab, targ, rend);
                    if (spawnedParticle != null)
                    {
                        m_particles.Add(spawnedParticle);
                        m_particleLifeTime = spawnedParticle.startLifetime;
                    }
                }
            }
        }

        m_timer = m_despawnWarmUpTime;
    }

    /// <summary>
    /// Swaps immediately; a countdown already running keeps going and swaps again when it reaches
    /// zero.
    /// </summary>
    public void ForceSwap()
    {
        Swap();
    }

    void Swap()
    {
        if (m_group1Active)
        {
            foreach (GameObject targ in m_group1)
                targ.SetActive(false);

            foreach (GameObject targ in m_group2)
            {
                // Activated before its renderers are gathered, because GetComponentsInChildren
                // skips inactive objects by default.
                targ.SetActive(true);
                List<MeshRenderer> rends = GetMeshRenderers(targ);
                foreach (MeshRenderer rend in rends)
                {
                    ParticleSystem spawnedParticle = CreateParticle(m_despawnParticlePrefab, targ, rend);
                    if (spawnedParticle != null)
                        m_particles.Add(spawnedParticle);
                }
            }

            m_group1Active = false;
        }
        else
        {
            foreach (GameObject targ in m_group1)
            {
                targ.SetActive(true);
                List<MeshRenderer> rends = GetMeshRenderers(targ);
                foreach (MeshRenderer rend in rends)
                {
                    ParticleSystem spawnedParticle = CreateParticle(m_despawnParticlePrefab, targ, rend);
                    if (spawnedParticle != null)
                        m_particles.Add(spawnedParticle);
                }
            }

            foreach (GameObject targ in m_group2)
                targ.SetActive(false);

            m_group1Active = true;
        }

        if (m_group1Active)
            m_onSwap1.Invoke();
        else
            m_onSwap2.Invoke();
    }

    /// <summary>
    /// Uses the first damage mesh of each Destructible under the target if there are any, otherwise
    /// the first MeshRenderer among its children. The list can be empty, and then no particle is
    /// made for that target.
    /// </summary>
    List<MeshRenderer> GetMeshRenderers(GameObject target)
    {
        List<MeshRenderer> rends = new List<MeshRenderer>();
        Destructible[] destructibles = target.GetComponentsInChildren<Destructible>();

        if (destructibles.Length > 0)
        {
            foreach (Destructible destructible in destructibles)
                if (destructible != null && destructible.DamageMeshes.Count > 0)
                    rends.Add(destructible.DamageMeshes[0].mesh);

        }
        else
        {
            MeshRenderer renderer = target.GetComponentInChildren<MeshRenderer>();
            if (renderer != null)
                rends.Add(renderer);
        }

        return rends;
    }

    /// <summary>
    /// Returns null when the target or prefab is missing. Otherwise it places the particle at the
    /// centre of the target's collider bounds, or at the target's position when there is no
    /// collider, with no rotation.
    /// </summary>
    protected ParticleSystem CreateParticle(ParticleSystem particlePrefab, GameObject target, MeshRenderer renderer)
    {
        if (target == null)
            return null;

        if (particlePrefab == null)
            return null;

        Vector3 pos = target.transform.position;
        Quaternion rot = Quaternion.identity;

        Collider col = target.GetComponent<Collider>();
        if (col != null)
        {
            pos = col.bounds.center;
        }

        // Objects on the Floor layer get their particle at world height 0.25, whatever their own
        // height.
        if (target.layer == LayerMask.NameToLayer("Floor"))
        {
            pos.y = 0.25f;
        }

        ParticleSystem particle = null;

        if (particlePrefab.GetComponent<PooledObject>() != null)
        {
            GameObject spawnedParticle = particlePrefab.gameObject.FastInstantiate(pos, rot);
            spawnedParticle.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform, true);
            particle = spawnedParticle.GetComponent<ParticleSystem>();
        }
        else
        {
            GameObject spawnedParticle = ((ParticleSystem)GameObject.Instantiate(particlePrefab, pos, rot)).gameObject;
            spawnedParticle.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform, true);
            particle = spawnedParticle.GetComponent<ParticleSystem>();
        }

        if (particle != null)
        {
            // Stop followed by Play restarts the system, so a reused pooled instance starts fresh.
            particle.Stop();
            particle.Play();
            ParticleMeshConnector particleConnector = particle.GetComponent<ParticleMeshConnector>();
            if (particleConnector != null && renderer != null)
                particleConnector.Connect(renderer);

            FixToCollision fixPos = particle.GetComponent<FixToCollision>();
            if (fixPos != null)
                fixPos.Collider = target.GetComponent<Collider>();
        }

        return particle;
    }

    /// <summary>
    /// Stops emission now and frees the object after its start lifetime, which gives particles
    /// already emitted time to finish.
    /// </summary>
    protected void DestoryParticle(ParticleSystem particle)
    {
        if (particle == null)
            return;

        particle.Stop();

        StartCoroutine(DestoryParticleDelay(particle.gameObject, particle.startLifetime));
    }

    IEnumerator DestoryParticleDelay(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);

        // Pooled objects go back to their pool; all others are destroyed.
        if (obj.GetComponent<PooledObject>() != null)
        {
            obj.GetComponent<PooledObject>().Pool.FastDestroy(obj);
        }
        else
        {
            GameObject.Destroy(obj);
        }
    }
}
