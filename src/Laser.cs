/*
 * Drives one or more laser beams as a hazard. While enabled, each active beam is stretched every
 * LateUpdate from its root to the first hit on m_collisionMask. When m_alwaysOn is false, Update
 * blinks all beams on timers measured in the Chronos Timeline's time. Enable and Disable set both
 * m_laserEnabled and its shadow m_oldLaserEnabled, so LateUpdate can detect a change to
 * m_laserEnabled made any other way and replay it. Sound coroutines read m_on so that looping
 * sounds start only if the beam is still on. Trigger enters relayed by a CollisionSender fire
 * m_onTriggered.
 */
using UnityEngine;
using UnityEngine.Events;
using DarkTonic.MasterAudio;
using Chronos;
using System.Collections;

[RequireComponent(typeof(Timeline))]
[ExecuteInEditMode]
public class Laser : Hazard, CollisionReceiver
{
    [SerializeField] private LaserTransforms[] m_lasers;
    /// <summary>
    /// The current blink phase. Enable sets it true, so the first timer expiry switches the beams
    /// off.
    /// </summary>
    private bool m_on;
    [SerializeField] private float m_timeOffset;
    [SerializeField] private float m_delayTime;
    private float m_delayTimer;
    [SerializeField] private bool m_startEnabled = true, m_seperateOffDelay;
    [SerializeField] private float m_delayTimeOff;
    /// <summary>
    /// When this changes without going through Enable or Disable, the change is applied in the next
    /// LateUpdate.
    /// </summary>
    [SerializeField, HideInInspector] private bool m_laserEnabled = true;
    private bool m_oldLaserEnabled = true;
    private Timeline m_timeline;

    /// <summary>
    /// Serialized so that m_startEnabled is copied into m_laserEnabled only once, and only in play
    /// mode. Edit-mode runs keep the stored m_laserEnabled.
    /// </summary>
    [SerializeField, HideInInspector] bool m_hasBeenInitialised;

    [SoundGroup]
    [SerializeField]
    private string m_humSound;
    [SerializeField, SoundGroup]
    private string m_burnSound;
    [SerializeField, SoundGroup]
    private string m_activateSound;
    [SoundGroup, SerializeField]
    private string m_deactivateSound;

    private Coroutine m_soundCoroutine;

    [SerializeField]
    private int m_damage = 100;
    public override int Damage { get { return m_damage; } }

    [SerializeField]
    private bool m_alwaysOn = true;
    [SerializeField]
    private LayerMask m_collisionMask = (1 << 4);

    [SerializeField]
    private UnityEvent m_onTriggered = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onEnabled = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onDisabled = new UnityEvent();


    void Awake()
    {
        m_timeline = gameObject.GetComponent<Timeline>();
    }

    void Start()
    {
        if (!m_hasBeenInitialised && Application.isPlaying)
        {
            m_laserEnabled = m_startEnabled;
            m_hasBeenInitialised = true;
        }
        m_oldLaserEnabled = m_laserEnabled;
        if (m_laserEnabled) { Enable(); }
        else { Disable(); }
    }

    void Update()
    {
        if (!m_alwaysOn && m_laserEnabled)
        {
            // Timeline.deltaTime follows that Timeline's time scale, so slowing or pausing it
            // slows or stops the blinking.
            m_delayTimer -= m_timeline.deltaTime;
            if (m_delayTimer <= 0)
            {
                // Only the first beam's body decides the phase, so at least one laser is required.
                // A showing body means the beam is about to switch off, so the next interval is
                // the off time. With m_delayTime 2 and m_delayTimeOff 1, beams stay on for 2 and
                // off for 1.
                if (m_lasers[0].body.gameObject.activeSelf && m_seperateOffDelay)
                {
                    m_delayTimer = m_delayTimeOff;
                }
                else
                {
                    m_delayTimer = m_delayTime;
                }

                m_on = !m_on;
                if (m_on) { VisualsAndSoundsOn(); }
                else { VisualsAndSoundsOff(); }
            }
        }
    }

    void LateUpdate()
    {
        // Catches changes to m_laserEnabled that bypassed Enable and Disable, since those two
        // methods keep both flags equal.
        if (m_laserEnabled != m_oldLaserEnabled)
        {
            if (m_laserEnabled) { Enable(); }
            else { Disable(); }
        }
        for (int i = 0; i < m_lasers.Length; ++i)
        {
            LaserTransforms laser = m_lasers[i];
            if (laser.root != null && laser.body != null && laser.body.gameObject.activeSelf)
            {
                Vector3 rootSameHeight = laser.root.position;
                rootSameHeight.y = laser.root.position.y;
                RaycastHit hit;
                // The ray runs unbounded along the body's forward. With no hit, the beam keeps its
                // previous position and length.
                if (Physics.Raycast(rootSameHeight, laser.body.forward, out hit, Mathf.Infinity, m_collisionMask))
                {
                    // Example: a root at (0,1,0) and a hit at (0,1,10) place the body at (0,1,5)
                    // with local z scale 10, at the root's height.
                    Vector3 diff = hit.point - laser.root.position;
                    float height = laser.root.position.y;
                    laser.body.position = laser.root.position + (diff * 0.5f);
                    laser.body.position = new Vector3(laser.body.position.x, height, laser.body.position.z);
                    Vector3 scale = laser.body.localScale;
                    scale.z = hit.distance;
                    laser.body.localScale = scale;

                    if (laser.endParticle != null)
                    {
                        laser.endParticle.transform.position = hit.point;
                    }
                }
            }
        }
        m_oldLaserEnabled = m_laserEnabled;
    }

    /// <summary>
    /// Casts from this laser's position, lifted to the damage dealer's height, along its forward
    /// and against the hit collider's layer only. If nothing is hit, it falls back to the centre of
    /// that collider's bounds.
    /// </summary>
    public override Vector3 GetHitPos(Collider toHit, Collider damageDealer)
    {
        Vector3 checkPos = transform.position;
        checkPos.y = damageDealer.transform.position.y;
        RaycastHit hit;
        if (Physics.Raycast(checkPos, transform.forward, out hit, Mathf.Infinity, (1 << toHit.gameObject.layer)))
        {
            return hit.point;
        }
        else
        {
            return toHit.bounds.center;
        }
    }

    private void VisualsAndSoundsOn()
    {
        for (int i = 0; i < m_lasers.Length; ++i)
        {
            if (m_lasers[i] != null)
            {
                m_lasers[i].body.gameObject.SetActive(true);
                if (m_lasers[i].onParticle != null)
                {
                    m_lasers[i].onParticle.Play();
                }
                if (m_lasers[i].endParticle != null)
                {
                    m_lasers[i].endParticle.Play();
                }
                if(m_lasers[i].doSFX)
                {
                    // Each laser with doSFX gets its own sound coroutine, and this field holds the
                    // last one started.
                    m_soundCoroutine = StartCoroutine(StartSounds(m_lasers[i]));
                }
            }
        }
    }

    private IEnumerator StartSounds(LaserTransforms laserTransforms)
    {
        Game gameInst = Singleton<Game>.InstanceNoCreate;

        // When no Game exists or a level is loading, the activate sound is skipped and looping
        // sounds may start at once.
        if (gameInst != null && !gameInst.LevelManager.IsLoadingLevel)
        {
            yield return StartCoroutine(MasterAudio.PlaySound3DFollowTransformAndWaitUntilFinished(m_activateSound, laserTransforms.body.transform));
        }

        // If the beam blinked off while the activate sound played, the looping sounds are not
        // started.
        if (m_on)
        {
            PlayLoopingSounds(laserTransforms);
        }
    }

    private void PlayLoopingSounds(LaserTransforms laserTrans)
    {
        PlaySoundResult result;

        // Stops any running burn and hum first, so repeated calls replace the loops instead of
        // layering them.
        if (laserTrans.burnVariation != null)
        {
            laserTrans.burnVariation.Stop(false);
            laserTrans.burnVariation = null;
        }
        if (laserTrans.humVariation != null)
        {
            laserTrans.humVariation.Stop(false);
            laserTrans.humVariation = null;
        }

        // The burn sound follows the end particle, so this path needs endParticle set; the hum
        // follows the root.
        result = MasterAudio.PlaySound3DFollowTransform(m_burnSound, laserTrans.endParticle.transform);
        if (result != null)
        {
            laserTrans.burnVariation = result.ActingVariation;
        }
        result = MasterAudio.PlaySound3DFollowTransform(m_humSound, laserTrans.root.transform);
        if (result != null)
        {
            laserTrans.humVariation = result.ActingVariation;
        }
    }

    /// <summary>
    /// Starts the looping sounds for every non-null laser, and only while the beams are on.
    /// </summary>
    void ActivateSoundFinished()
    {
        if (m_on)
        {
            for (int i = 0; i < m_lasers.Length; ++i)
            {
                if (m_lasers[i] != null)
                {
                    PlayLoopingSounds(m_lasers[i]);
                }
            }
        }
    }

    public override void Enable()
    {
        m_laserEnabled = true;
        m_oldLaserEnabled = true;

        m_on = true;
        VisualsAndSoundsOn();
        m_onEnabled.Invoke();

        // The first blink switch comes after m_timeOffset, so lasers that share m_delayTime but
        // have different offsets run out of step.
        m_delayTimer = m_timeOffset;
    }

    private void VisualsAndSoundsOff()
    {
        for (int i = 0; i < m_lasers.Length; ++i)
        {
            m_lasers[i].body.gameObject.SetActive(false);
            if (m_lasers[i].onParticle != null)
            {
                m_lasers[i].onParticle.Stop();
            }
            if (m_lasers[i].endParticle != null)
            {
                m_lasers[i].endParticle.Stop();
            }
            if (m_lasers[i].burnVariation != null)
            {
                m_lasers[i].burnVariation.Stop(false);
                m_lasers[i].burnVariation = null;
            }
            if (m_lasers[i].humVariation != null)
            {
                m_lasers[i].humVariation.Stop(false);
                m_lasers[i].humVariation = null;
            }
            // The deactivate sound plays for each laser with doSFX, and only when a Game exists
            // and no level is loading.
            Game gameInst = Singleton<Game>.InstanceNoCreate;
            if (gameInst != null && !gameInst.LevelManager.IsLoadingLevel && m_lasers[i].doSFX)
            {
                MasterAudio.PlaySound3DAtTransform(m_deactivateSound, m_lasers[i].body);
            }
        }
    }

    public override void Disable()
    {
        m_laserEnabled = false;
        m_oldLaserEnabled = false;
        m_on = false;
        VisualsAndSoundsOff();
        m_onDisabled.Invoke();
    }

	void OnDisable()
	{
		// Hides the beams and stops their sounds without touching m_laserEnabled or m_on.
		VisualsAndSoundsOff();
	}

	public override void Toggle()
    {
        if (!m_laserEnabled) { Enable(); }
        else { Disable(); }
    }

    /// <summary>
    /// Only the Enter phase fires m_onTriggered. Exit and Stay are ignored here, as are all 2D and
    /// solid-collision reports below.
    /// </summary>
    public void OnTriggerReceived(CollisionAction action, Collider collider, Collider other)
    {
        if (action == CollisionAction.Enter)
        {
            m_onTriggered.Invoke();
        }
    }

    public void OnTrigger2DReceived(CollisionAction action, Collider2D collider, Collider2D other)
    {

    }

    public void OnCollisionReceived(CollisionAction action, Collider collider, Collision collision)
    {

    }

    public void OnCollision2DReceived(CollisionAction action, Collider2D collider, Collision2D collision)
    {

    }

    public override void NotifyHit(GameObject other, Collider recipientCollider, Collider damageCollider)
    {
        // Spawns a hit effect at the raycast hit position with no rotation, pairing this object's
        // HitEffectType with the other object's.
        Vector3 hitPos = GetHitPos(recipientCollider, damageCollider);

        Quaternion hitRot = Quaternion.identity;
        HitEffectType hitEffectType = gameObject.GetComponent<HitEffectType>();
        HitEffectManager effects = Singleton<HitEffectManager>.Instance;
        effects.SpawnHitEffect(hitEffectType, other.GetComponent<HitEffectType>(), hitPos, hitRot);
        if (recipientCollider.CompareTag("Player"))
        {
            if (!Singleton<Game>.Instance.Player.CanHitPlayer(recipientCollider)) { return; }
        }
    }
}
