/*
 * Fires bursts of fire projectiles from a set of outlets in a repeating cycle on this object's
 * Chronos timeline. Each cycle waits out a delay and lights the warning flames for its last part.
 * It then spawns one projectile per outlet every jet-frequency seconds until the burst count is
 * used up. Always-on mode skips the delay and keeps spawning. Enable, Disable and Toggle switch
 * the cycle through the component's enabled flag.
 */
using UnityEngine;
using Chronos;
using UnityEngine.Events;

[System.Serializable]
public class FireJetOutlet
{
    public Transform m_spawnPoint;
    public GameObject m_warningFlame;
}

[RequireComponent(typeof(Timeline))]
public class FireJet : MonoBehaviour
{
    [SerializeField]
    private float m_jetTime = 1;
    [SerializeField]
    private bool m_jetAlwaysOn = false;
    [SerializeField]
    private float m_warningTime = 0.3f;
    /// <summary>
    /// Counts down the wait before the next burst; it starts at the time offset, so jets with
    /// different offsets fire out of step.
    /// </summary>
    private float m_delayTimer = 0.0f;
    [SerializeField]
    private float m_timeOffset;
    [SerializeField]
    private float m_delayTime = 2.0f;
    [SerializeField]
    private float m_jetSpeed = 10.0f;
    [SerializeField]
    private float m_jetFrequency = 0.1f;
    [SerializeField]
    private FireJetOutlet[] m_spawnTransforms;
    [SerializeField]
    private GameObject m_firePrefab;
    private bool m_firePrefabPooled = false;
    private Timeline m_timeline;
    /// <summary>
    /// Projectiles still to spawn in the current burst, e.g. a jet time of 1 and a frequency of
    /// 0.25 give 4.
    /// </summary>
    private int m_countNeeded = 0;
    private float m_spawnDelayTimer = 0.0f;
    private bool m_warningActive = false;
    private GameObject[] spawnObjectHolder;

    [SerializeField]
    private UnityEvent m_onEnabled = new UnityEvent();
    private bool m_enableEventDone = false;
    [SerializeField]
    private UnityEvent m_onDisabled = new UnityEvent();

    void Awake()
    {
        m_timeline = gameObject.GetComponent<Timeline>();
        // Every outlet must have a warning flame and the fire prefab must be set, as both are
        // dereferenced here.
        for (int i = 0; i < m_spawnTransforms.Length; ++i)
        {
            m_spawnTransforms[i].m_warningFlame.SetActive(false);
        }
        m_firePrefabPooled = m_firePrefab.GetComponent<PooledObject>() != null;
        spawnObjectHolder = new GameObject[m_spawnTransforms.Length];
    }

    void OnEnable()
    {
        m_countNeeded = Mathf.FloorToInt(m_jetTime / m_jetFrequency);
        m_delayTimer = m_timeOffset;
        m_onEnabled.Invoke();
        // Marks the event as sent so the first warning in Update does not send it again.
        m_enableEventDone = true;
    }

    void OnDisable()
    {
        m_enableEventDone = false;
        m_onDisabled.Invoke();
    }

    void OnDestroy()
    {
        m_enableEventDone = false;
        m_onDisabled.Invoke();
    }

    public void Enable()
    {
        enabled = true;
    }
    public void Disable()
    {
        // Turning the component off also runs OnDisable and its disabled event; the warning flames
        // are hidden here because Update will no longer do it.
        enabled = false;
        m_warningActive = false;
        for (int i = 0; i < m_spawnTransforms.Length; ++i)
        {
            m_spawnTransforms[i].m_warningFlame.SetActive(false);
        }
    }

    public void Toggle()
    {
        if (!enabled)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    void Update()
    {
        // With a delay of 2 and a warning time of 0.3, the warning flames appear for the last 0.3
        // seconds of the wait and stay on through the burst.
        if (m_delayTimer <= m_warningTime || m_jetAlwaysOn)
        {
            if (!m_warningActive)
            {
                for (int i = 0; i < m_spawnTransforms.Length; ++i)
                {
                    m_spawnTransforms[i].m_warningFlame.SetActive(true);
                }
                m_warningActive = true;
                if (!m_enableEventDone)
                {
                    m_onEnabled.Invoke();
                }
            }
        }

        if (m_delayTimer > 0 && !m_jetAlwaysOn)
        {
            m_delayTimer -= m_timeline.deltaTime;
            if (m_delayTimer <= 0)
            {
                // Refills the burst count as the wait ends; spawning starts on the next frame
                // because of the return below.
                m_countNeeded = Mathf.FloorToInt(m_jetTime / m_jetFrequency);
            }
            return;
        }

        // Each pass subtracts the frame step, so a frame that spawns also starts counting down the
        // next interval; the loop stops as soon as the spawn timer is still positive.
        while (m_countNeeded > 0 || m_jetAlwaysOn)
        {
            m_spawnDelayTimer -= m_timeline.deltaTime;
            if (m_spawnDelayTimer <= 0)
            {
                if (m_firePrefabPooled)
                {
                    for (int i = 0; i < m_spawnTransforms.Length; i++)
                    {
                        spawnObjectHolder[i] = m_firePrefab.gameObject.FastInstantiate(m_spawnTransforms[i].m_spawnPoint.position, m_spawnTransforms[i].m_spawnPoint.rotation);
                    }
                }
                else
                {
                    Debug.LogWarning("Fire object \"" + name + "\" does is not pooled correctly!");
                    for (int i = 0; i < m_spawnTransforms.Length; i++)
                    {
                        spawnObjectHolder[i] = Instantiate(m_firePrefab, m_spawnTransforms[i].m_spawnPoint.position, m_spawnTransforms[i].m_spawnPoint.rotation) as GameObject;
                    }
                }
                Transform currentLevelTransform = Singleton<Game>.Instance.LevelManager.CurrentLevel.transform;
                // One slot per outlet is reused for each batch; each projectile is moved to its
                // spawn point and sent along its forward axis at the jet speed.
                for (int i = 0; i < spawnObjectHolder.Length; i++)
                {
                    spawnObjectHolder[i].transform.SetParent(currentLevelTransform);
                    Rigidbody rigidbody = spawnObjectHolder[i].GetComponent<Rigidbody>();
                    if (rigidbody != null)
                    {
                        Vector3 velocity = spawnObjectHolder[i].transform.forward.normalized * m_jetSpeed;
                        rigidbody.MovePosition(m_spawnTransforms[i].m_spawnPoint.position);
                        Timeline childTimeline = spawnObjectHolder[i].GetComponent<Timeline>();
                        if (childTimeline != null)
                        {
                            // The Timeline's rigidbody wrapper is used when present so the
                            // velocity is applied under that object's time scale.
                            childTimeline.rigidbody.velocity = velocity;
                        }
                        else
                        {
                            rigidbody.velocity = velocity;
                        }
                    }
                }

                --m_countNeeded;
                m_spawnDelayTimer = m_jetFrequency;
            }
            else
            {
                break;
            }
        }

        if (m_countNeeded <= 0 && !m_jetAlwaysOn)
        {
            // Starts the next wait and turns off the warning flames, firing the disabled event
            // once per burst.
            m_delayTimer = m_delayTime;
            if (m_warningActive)
            {
                for (int i = 0; i < m_spawnTransforms.Length; ++i)
                {
                    m_spawnTransforms[i].m_warningFlame.SetActive(false);
                }
                m_warningActive = false;
                m_enableEventDone = false;
                m_onDisabled.Invoke();
            }
        }
    }
}
