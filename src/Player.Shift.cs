/*
 * Runs the shift teleport: the aim cursor, charges and their recharge, shift blockers, and the
 * landing effects. ShiftUpdate runs every physics step: it ticks the bullet-proof and reload
 * timers, turns the player toward m_targetAngle, places the cursor through
 * CheckAndSetShiftCursorPos and restores charges. CheckForAndDoShift, called from FixedUpdate when
 * CanShift, spends a charge and sets off TeleportExplosion at the landing spot. It then moves the
 * player there, briefly stops the Death layers colliding with the player and re-aims the cursor.
 * CheckAndSetShiftCursorPos finds a landing spot along the aim with forward and backward sphere
 * casts, so the spot has floor under it and is clear of walls and blockers. All this state lives
 * in m_shifting, and m_cachedShift buffers a press.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Chronos;

public partial class Player
{
    [System.Serializable]
    public class Shifting
    {
        public ParticleSystem m_shiftCursor;
        [System.NonSerialized]
        public bool m_shiftCursorActive;
        [System.NonSerialized]
        public float m_shiftReloadTimer;
        [System.NonSerialized]
        public GameObject m_shiftCursorTarget;
        [System.NonSerialized]
        public Vector3 m_shiftCursorPos;

        public GameObject m_shiftExplosionPrefab;
        public Transform m_shiftExplosionPos;

        [FormerlySerializedAs("m_shiftParticleSpawners")]
        public ParticleSpawner[] m_shiftLeaveParticleSpawners;
        public ParticleSpawner m_shiftLandParticleBase;
        public ParticleSpawner[] m_shiftLandParticleSpawners;
        public ParticleSpawner m_shiftLandFinalParticleBase;
        public ParticleSpawner[] m_shiftLandFinalParticleSpawners;

        [FormerlySerializedAs("m_shiftDisabledParticleBase")]
        public ParticleSpawner m_shiftFailedParticle;
        public ParticleSystem m_shiftDisabledParticleLoop;

        public SphereCollider m_shiftDangerTriggerOuter;
        public SphereCollider m_shiftDangerTriggerInner;

        public BoxCollider m_innerShiftExplosion;
        public BoxCollider m_outerShiftExplosion;
        public PooledObject m_decoy;
        [System.NonSerialized]
        public float m_timeSinceLastShift;

        /// <summary>
        /// Marker placed at the full-range point along the aim on every cursor computation.
        /// </summary>
        public Transform m_desiredPos;

        public float m_shiftMinRange = 0.5f;
        public float m_shiftMaxRange = 4.0f;
        public float m_shiftReload = 0.25f;
        public float m_shiftCursorReturn = 0.5f;
        public float m_shiftCursorTargetRange = 1.0f;
        [System.NonSerialized]
        public bool m_canShift;
        public int m_numShifts = 5;
        /// <summary>
        /// SetupShift and SetShiftsToMax set this to m_numShifts.
        /// </summary>
        [System.NonSerialized]
        public int m_numShiftsLeft = 9999;
        /// <summary>
        /// Seconds to restore one charge, the acceleration of that restore, the multiple of the
        /// duration after which the acceleration starts, and the time to restore every charge after
        /// the final one.
        /// </summary>
        public float m_shiftRestoreDuration = 3.0f;
        public float m_shiftRestoreAcceleration = 0.2f;
        public float m_shiftRestoreAccelKickIn = 2.0f;
        public float m_shiftRestoreAllDuration = 5.0f;
        [System.NonSerialized]
        public float m_shiftRestoreTimer = 3.0f;
        public float m_fovAngle = 90.0f;
        /// <summary>
        /// Fraction of the reload time within which a press is buffered instead of failing.
        /// </summary>
        public float m_cacheRange = 0.25f;

        /// <summary>
        /// How long the Death and PlayerDeath layers ignore the player after a shift.
        /// </summary>
        public float m_bulletProofTime = 0.2f;
        [System.NonSerialized]
        public float m_bulletProofTimer = 0.2f;

        [System.NonSerialized]
        internal bool m_wasInBlocker = false;
        public bool m_disableShift = false;
    }
    [SerializeField] Shifting m_shifting = new Shifting();

    bool m_cachedShift;

    LayerMask m_shiftAllowMask;
    LayerMask m_shiftBlockMask;
    LayerMask m_floorMask;
    LayerMask m_teleportExplosionMask;
    LayerMask m_wallMask;

    /// <summary>
    /// Preallocated hit buffers for the cursor casts; hits beyond 128 are not reported.
    /// </summary>
    RaycastHit[] m_rayResultsForward = new RaycastHit[128];
    RaycastHit[] m_rayResultsBackward = new RaycastHit[128];
    /// <summary>
    /// Single-slot buffer, because only whether any overlap exists matters.
    /// </summary>
    Collider[] m_shiftCheckResults = new Collider[1];

    /// <summary>
    /// True from a shift until the end of that frame, when ShiftCloth clears it.
    /// </summary>
    public bool JustShifted { get; internal set; }

    public bool CanShift
    {
        get
        {
            return m_shifting.m_canShift && m_shifting.m_numShiftsLeft > 0 && m_shifting.m_wasInBlocker == false && m_shifting.m_disableShift == false;
        }
    }

    public Vector3 ShiftTargetPos { get { return m_shifting.m_shiftCursorPos; } }

    /// <summary>
    /// Slow-mo cuts the restore time to a third; for example, 3.0 becomes 0.99.
    /// </summary>
    float ShiftRestoreDuration()
    {
        if (SlowmoActive())
        {
            return m_shifting.m_shiftRestoreDuration * 0.33f;
        }
        else
        {
            return m_shifting.m_shiftRestoreDuration;
        }
    }

    public bool DisableShift
    {
        get { return m_shifting.m_disableShift; }
        set { m_shifting.m_disableShift = value; }
    }

    /// <summary>
    /// Restores Death-layer collisions that an earlier shift may have left disabled. It aims the
    /// cursor behind the player, turns the player to that direction, points the camera at the
    /// cursor and fills the charges.
    /// </summary>
    void SetupShift()
    {
        m_cachedShift = false;
        m_shifting.m_disableShift = false;
        m_shifting.m_shiftReloadTimer = 0.0f;
        m_shifting.m_bulletProofTimer = 0.0f;

        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Death"), LayerMask.NameToLayer("Player"), false);
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerDeath"), LayerMask.NameToLayer("Player"), false);

        Vector3 shiftDir = -transform.forward;
        shiftDir.y = 0;
        shiftDir.Normalize();

        m_shifting.m_shiftCursorActive = true;
        m_shifting.m_shiftCursor.gameObject.SetActive(true);
        m_shifting.m_shiftCursor.Play();

        CheckAndSetShiftCursorPos(transform.position, shiftDir);

        m_movement.m_targetAngle = Mathf.Atan2(shiftDir.x, shiftDir.z) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, m_movement.m_targetAngle, transform.eulerAngles.z);

        Singleton<Game>.Instance.Camera.SetTarget(m_shifting.m_shiftCursor.gameObject, true);

        JustShifted = false;
        m_shifting.m_numShiftsLeft = m_shifting.m_numShifts;
        m_shifting.m_shiftRestoreTimer = ShiftRestoreDuration();
        Singleton<Game>.Instance.UIController.HUD.ShiftCounter.RestoreAllShifts(Singleton<Game>.Instance.Player.ShiftsRemaining, false);
    }

    public void SetShiftsToMax()
    {
        m_shifting.m_numShiftsLeft = m_shifting.m_numShifts;
        m_shifting.m_shiftRestoreTimer = ShiftRestoreDuration();
        Singleton<Game>.Instance.UIController.HUD.ShiftCounter.RestoreAllShifts(Singleton<Game>.Instance.Player.ShiftsRemaining, false);
    }

    void CheckForAndDoShift()
    {
        // Shifts only when the Root time scale is exactly 1. During a freeze shorter than 0.1 the
        // press is buffered instead, so it happens as soon as the freeze ends.
        if (Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").timeScale != 1)
        {
            if (m_freezeFrame < 0.1f)
            {
                m_cachedShift = true;
            }

            return;
        }
        else
        {
            m_cachedShift = false;
        }

        // Checks for bullets before moving, so bullets near the departure point can still start
        // slow-mo.
        CheckForBulletsToTriggerSlowMo();

        // With a cursor target, the cursor goes behind it along its facing, by the magnitude of
        // its bounds extents. For example, a target at (5,0,5) facing +z with an extent of 0.5
        // puts the cursor at (5, y, 4.5).
        if (m_shifting.m_shiftCursorTarget != null)
        {
            float rad = m_shifting.m_shiftCursorTarget.transform.eulerAngles.y * Mathf.Deg2Rad;
            Vector3 dir = new Vector3(Mathf.Sin(rad), 0, Mathf.Cos(rad));

            float extents = 0.1f;
            float dist = 0f;
            Collider col = m_shifting.m_shiftCursorTarget.GetComponent<Collider>();
            if (col != null)
            {
                extents = col.bounds.extents.magnitude;
            }

            Vector3 pos = m_shifting.m_shiftCursorTarget.transform.position;
            pos = pos - dir.normalized * (extents + dist);
            pos.y = m_shifting.m_shiftCursor.transform.position.y;

            m_shifting.m_shiftCursor.transform.position = pos;
        }

        m_movement.m_rotCooldownTimer = 0.0f;

        if (!SROptions.Current.UnlimitedShift)
        {
            m_shifting.m_numShiftsLeft--;
            Singleton<Game>.Instance.UIController.HUD.ShiftCounter.UseShift(m_shifting.m_numShiftsLeft);
        }

        Singleton<StatsManager>.Instance.GetStat("ShiftCount").IncreaseStat();

        for (int i = 0; i < m_shifting.m_shiftLeaveParticleSpawners.Length; ++i)
        {
            ParticleSpawner shiftSpawner = m_shifting.m_shiftLeaveParticleSpawners[i];
            shiftSpawner.Spawn();
        }

        // Leaves a decoy at the departure point under the level.
        GameObject plop = m_shifting.m_decoy.gameObject.FastInstantiate(transform.position, transform.rotation);
        plop.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);

        Vector3 shiftDir = m_shifting.m_shiftCursorPos - transform.position;
        shiftDir.Normalize();

        // The two terms add up to shiftDir × m_shiftMaxRange; for example, a max range of 4 gives
        // a 4-unit vector, which sets the cursor after landing.
        Vector3 shiftVector = (shiftDir * (m_shifting.m_shiftMaxRange - m_shifting.m_shiftMinRange)) + (shiftDir * m_shifting.m_shiftMinRange);
        // Decided before the slow-mo check below, which can still cancel it.
        bool isFinalShift = m_shifting.m_numShiftsLeft <= 0;

        // The landing spot is the cursor object's XZ position at the player's height.
        Vector3 newShiftPos = m_shifting.m_shiftCursor.transform.position;
        newShiftPos.y = transform.position.y;

        // Destructibles around the landing spot react before the player arrives.
        TeleportExplosion(newShiftPos);

        // Moves both the transform and the rigidbody, and clears the timeline rigidbody and the
        // ragdoll velocities so no motion carries over.
        transform.position = newShiftPos;
        time.rigidbody.component.MovePosition(newShiftPos);
        time.rigidbody.ReZero();
        m_death.m_ragdoll.ResetRagdollVelocities();

        StartCoroutine(ShiftCloth());

        JustShifted = true;
        m_shifting.m_bulletProofTimer = m_shifting.m_bulletProofTime;

        // Death and PlayerDeath objects pass through the player until ShiftUpdate counts
        // m_bulletProofTimer down.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Death"), LayerMask.NameToLayer("Player"), true);
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerDeath"), LayerMask.NameToLayer("Player"), true);

        m_shifting.m_timeSinceLastShift = 0.0f;

        // In slow-mo, the last charge does not count as final, so the normal landing effects and
        // restore timer apply.
        if (SlowmoActive())
        {
            isFinalShift = false;
        }

        if (isFinalShift == false)
        {
            m_shifting.m_shiftRestoreTimer = ShiftRestoreDuration();
            MasterAudio.PlaySound3DAtTransformAndForget(m_soundEffects.m_shiftSoundEffect, transform);

            for (int i = 0; i < m_shifting.m_shiftLandParticleSpawners.Length; ++i)
            {
                ParticleSpawner shiftSpawner = m_shifting.m_shiftLandParticleSpawners[i];
                List<ParticleSystem> systems = shiftSpawner.SpawnAndReturn();

                for (int j = 0; j < systems.Count; ++j)
                {
                    // Each spawned landing particle is moved under its spawner's parent at local
                    // zero.
                    systems[j].transform.SetParent(shiftSpawner.transform.parent);
                    systems[j].transform.localPosition = Vector3.zero;
                }
            }

            if (m_shifting.m_shiftLandParticleBase != null)
            {
                m_shifting.m_shiftLandParticleBase.Spawn();
            }
        }
        else
        {
            // After the final shift, the restore timer runs the all-charges duration, and
            // ShiftUpdate's no-charges branch then restores every charge at once.
            m_shifting.m_shiftRestoreTimer = m_shifting.m_shiftRestoreAllDuration;
            MasterAudio.PlaySound3DAtTransformAndForget(m_soundEffects.m_lastShift, transform);

            for (int i = 0; i < m_shifting.m_shiftLandFinalParticleSpawners.Length; ++i)
            {
                ParticleSpawner shiftSpawner = m_shifting.m_shiftLandFinalParticleSpawners[i];
                List<ParticleSystem> systems = shiftSpawner.SpawnAndReturn();

                for (int j = 0; j < systems.Count; ++j)
                {
                    systems[j].transform.SetParent(shiftSpawner.transform.parent);
                    systems[j].transform.localPosition = Vector3.zero;
                }
            }

            if (m_shifting.m_shiftLandFinalParticleBase)
            {
                m_shifting.m_shiftLandFinalParticleBase.Spawn();
            }

            Singleton<Game>.Instance.UIController.HUD.NoShiftCharges();
        }

        if (m_shifting.m_shiftExplosionPrefab != null)
        {
            GameObject explosion = m_shifting.m_shiftExplosionPrefab.FastInstantiate(m_shifting.m_shiftExplosionPos.position, transform.rotation);
            explosion.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
        }

        // Returns the aim target to the punch pin and re-attaches it to the player.
        m_attacking.m_aimTarget.transform.position = m_attacking.m_punchPin.transform.position;
        m_attacking.m_aimTarget.transform.SetParent(gameObject.transform, true);

        // With the rotation cooldown zeroed above, the player faces the shift direction, unless a
        // cursor target overrides it below.
        if (m_movement.m_rotCooldownTimer <= 0)
        {
            m_movement.m_targetAngle = Mathf.Atan2(shiftDir.x, shiftDir.z) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0.0f, Mathf.Atan2(shiftDir.x, shiftDir.z) * Mathf.Rad2Deg, 0.0f);
        }

        if (m_shifting.m_shiftCursorTarget != null)
        {
            m_movement.m_targetAngle = m_shifting.m_shiftCursorTarget.transform.rotation.eulerAngles.y;
            transform.rotation = m_shifting.m_shiftCursorTarget.transform.rotation;
        }

        // The reload is scaled by the RapidTeleport upgrade.
        m_shifting.m_shiftReloadTimer = m_shifting.m_shiftReload * UpgradeScale(Upgrade.RapidTeleport);

        // Re-aims the cursor at full range from the new position along the same direction, then
        // corrects it with CheckAndSetShiftCursorPos.
        m_shifting.m_shiftCursorPos = transform.position + shiftVector;
        m_shifting.m_shiftCursorActive = true;
        m_shifting.m_shiftCursor.gameObject.SetActive(true);
        m_shifting.m_shiftCursor.Play();
        CheckAndSetShiftCursorPos(transform.position, shiftDir);

        if (!Singleton<PlayerOptions>.Instance.ControllerModeActive)
        {
            m_movement.m_cursorCooldownTimer = m_movement.m_cursorCooldown;
        }
    }

    /// <summary>
    /// Inner-box destructibles explode from their own position, and outer-box destructibles not in
    /// the inner box explode from the shift position, all with a value of 3. Both boxes use the
    /// sizes of their template colliders, centred on the landing spot and rotated like the player.
    /// Disabled colliders are ignored.
    /// </summary>
    void TeleportExplosion(Vector3 shiftPos)
    {
        Collider[] innerExplosions = Physics.OverlapBox(shiftPos, m_shifting.m_innerShiftExplosion.size / 2.0f, transform.rotation, m_teleportExplosionMask);
        for (int i = 0; i < innerExplosions.Length; ++i)
        {
            Collider innerCol = innerExplosions[i];
            if (innerCol.enabled)
            {
                RespondToTeleport respond = innerCol.GetComponent<RespondToTeleport>();
                if (respond != null)
                {
                    Destructible destructible = respond.Responder;
                    if (destructible != null)
                    {
                        destructible.TeleportExplosion(destructible.transform.position, 3f);
                    }
                }
            }
        }

        Collider[] outerExplosions = Physics.OverlapBox(shiftPos, m_shifting.m_outerShiftExplosion.size / 2.0f, transform.rotation, m_teleportExplosionMask);
        var outerRange = from col in outerExplosions where (System.Linq.Enumerable.Contains(innerExplosions, col) == false && col.enabled == true) select col;
        foreach (Collider outerCol in outerRange)
        {
            RespondToTeleport respond = outerCol.GetComponent<RespondToTeleport>();
            if (respond != null)
            {
                Destructible destructible = respond.Responder;
                if (destructible != null)
                {
                    destructible.TeleportExplosion(shiftPos, 3f);
                }
            }
        }
    }

    /// <summary>
    /// A press is buffered only near the end of the reload. For example, a reload of 0.25 with a
    /// cache range of 0.25 buffers once 0.0625 or less remains. It also needs a charge left and a
    /// freeze of at most 0.1.
    /// </summary>
    bool CanCacheShift()
    {
        if (m_shifting.m_shiftReloadTimer > m_shifting.m_shiftReload * UpgradeScale(Upgrade.RapidTeleport) * m_shifting.m_cacheRange)
        {
            return false;
        }
        if (m_shifting.m_numShiftsLeft <= 0)
        {
            return false;
        }
        if (m_freezeFrame > 0.1f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Most timers use the Root clock's step, but the bullet-proof timer uses Time.fixedDeltaTime,
    /// so it keeps counting while Root is paused.
    /// </summary>
    void ShiftUpdate()
    {
        float dt = Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").fixedDeltaTime;

        m_shifting.m_timeSinceLastShift += dt;

        if (m_shifting.m_bulletProofTimer > 0.0f)
        {
            m_shifting.m_bulletProofTimer -= Time.fixedDeltaTime;
            if (m_shifting.m_bulletProofTimer <= 0.0f)
            {
                if (Physics.GetIgnoreLayerCollision(LayerMask.NameToLayer("Death"), LayerMask.NameToLayer("Player")))
                {
                    Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Death"), LayerMask.NameToLayer("Player"), false);
                }
                if (Physics.GetIgnoreLayerCollision(LayerMask.NameToLayer("PlayerDeath"), LayerMask.NameToLayer("Player")))
                {
                    Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerDeath"), LayerMask.NameToLayer("Player"), false);
                }
            }
        }

        Vector3 inputVector = InputLookVector();

        // Look input past the deadzone sets the target yaw, unless the rotation cooldown is
        // running, and the cursor follows the shift input.
        if (inputVector.magnitude > Singleton<PlayerOptions>.Instance.Deadzone)
        {
            float wantAngle = Mathf.Atan2(inputVector.x, inputVector.z) * Mathf.Rad2Deg;
            if (m_movement.m_rotCooldownTimer <= 0)
            {
                m_movement.m_targetAngle = wantAngle;
            }

            Vector3 shiftPos = m_shifting.m_shiftCursorPos - transform.position;
            shiftPos.y = 0;
            shiftPos.Normalize();

            m_shifting.m_shiftCursorActive = true;
            m_shifting.m_shiftCursor.gameObject.SetActive(true);
            m_shifting.m_shiftCursor.Play();
            CheckAndSetShiftCursorPos(transform.position, InputShiftVector());
        }
        else
        {
            m_shifting.m_shiftCursorActive = true;
            m_shifting.m_shiftCursor.gameObject.SetActive(true);
            m_shifting.m_shiftCursor.Play();

            Vector3 shiftPos = m_shifting.m_shiftCursorPos - transform.position;
            shiftPos.y = 0;
            shiftPos.Normalize();

            //Keep pointing the way we were turning
            if (InputShiftVector().magnitude > Singleton<PlayerOptions>.Instance.Deadzone)
            {
                CheckAndSetShiftCursorPos(transform.position, InputShiftVector());
            }
            else
            {
                CheckAndSetShiftCursorPos(transform.position, shiftPos);
            }
        }

        // Charges restore only while below the maximum. With charges left or in slow-mo they come
        // back one at a time; with none left, they all come back together.
        if (m_shifting.m_shiftRestoreTimer > 0.0f && m_shifting.m_numShiftsLeft < m_shifting.m_numShifts)
        {
            if (m_shifting.m_numShiftsLeft > 0 || SlowmoActive())
            {
                //Restore acceleration
                float acceleration = 0.0f;
                // Once the time since the last shift reaches duration × kick-in, each step also
                // subtracts acceleration × (time past kick-in) × step. For example, with a
                // duration of 3 and a kick-in of 2, 8 seconds after a shift with acceleration 0.2
                // and a step of 0.02 adds 0.2 × 2 × 0.02 = 0.008 to the 0.02.
                if (m_shifting.m_timeSinceLastShift >= ShiftRestoreDuration() * m_shifting.m_shiftRestoreAccelKickIn)
                {
                    float x = m_shifting.m_timeSinceLastShift - (m_shifting.m_shiftRestoreAccelKickIn * ShiftRestoreDuration());
                    acceleration = m_shifting.m_shiftRestoreAcceleration * x * dt;
                }

                m_shifting.m_shiftRestoreTimer -= (dt + acceleration);
                if (m_shifting.m_shiftRestoreTimer <= 0.0f)
                {
                    // The HUD gets the count from before the increment.
                    Singleton<Game>.Instance.UIController.HUD.ShiftCounter.RechargeShift(m_shifting.m_numShiftsLeft);
                    m_shifting.m_numShiftsLeft = System.Math.Min(m_shifting.m_numShifts, m_shifting.m_numShiftsLeft + 1);
                    m_shifting.m_shiftRestoreTimer = ShiftRestoreDuration();
                }
            }
            else
            {
                m_shifting.m_shiftRestoreTimer -= dt;
                if (m_shifting.m_shiftRestoreTimer <= 0.0f)
                {
                    m_shifting.m_numShiftsLeft = m_shifting.m_numShifts;
                    m_shifting.m_shiftRestoreTimer = ShiftRestoreDuration();
                    Singleton<Game>.Instance.UIController.HUD.ShiftCounter.RestoreAllShifts(Singleton<Game>.Instance.Player.ShiftsRemaining, true);
                    MasterAudio.PlaySound3DAtTransformAndForget(m_soundEffects.m_shiftRecharge, transform);
                }
            }
        }

        // CanShift stays false on every step the reload is still counting.
        if (m_shifting.m_shiftReloadTimer > 0.0f)
        {
            m_shifting.m_shiftReloadTimer -= dt;
            
            m_shifting.m_canShift = false;
        }
        else
        {
            m_shifting.m_canShift = true;
        }

        if (m_movement.m_rotCooldownTimer <= 0.0f)
        {
            // Turns at most m_rotSpeed × the Timeline's deltaTime degrees per step toward
            // m_targetAngle.
            float desiredRot = Mathf.MoveTowardsAngle(transform.rotation.eulerAngles.y, m_movement.m_targetAngle, m_movement.m_rotSpeed * time.deltaTime);
            transform.rotation = Quaternion.Euler(0.0f, desiredRot, 0.0f);
        }

        // An active cursor sits on its target or on m_shiftCursorPos, keeping its own height. An
        // inactive one moves toward the player by m_shiftCursorReturn per step.
        if (m_shifting.m_shiftCursorActive)
        {
            m_shifting.m_shiftCursor.gameObject.SetActive(true);
            m_shifting.m_shiftCursor.Play();

            if (m_shifting.m_shiftCursorTarget != null)
            {
                Vector3 newPos = m_shifting.m_shiftCursorTarget.transform.position;
                newPos.y = m_shifting.m_shiftCursor.transform.position.y;
                m_shifting.m_shiftCursor.transform.position = newPos;
            }
            else
            {
                Vector3 newPos = m_shifting.m_shiftCursorPos;
                newPos.y = m_shifting.m_shiftCursor.transform.position.y;
                m_shifting.m_shiftCursor.transform.position = newPos;
            }
        }
        else
        {
            Vector3 playerPos = transform.position;
            playerPos.y = m_shifting.m_shiftCursor.transform.position.y;
            m_shifting.m_shiftCursor.transform.position = Vector3.MoveTowards(m_shifting.m_shiftCursor.transform.position, playerPos, m_shifting.m_shiftCursorReturn);
        }
    }

    /// <summary>
    /// Clears the cloth's motion so the teleport does not drag it, and clears JustShifted at the
    /// end of the frame.
    /// </summary>
    System.Collections.IEnumerator ShiftCloth()
    {
        m_movement.m_cloth.ClearTransformMotion();
        yield return new WaitForEndOfFrame();
        JustShifted = false;
    }

    /// <summary>
    /// Orders hits by distance, nearest first.
    /// </summary>
    public static int RayByDistance(RaycastHit r1, RaycastHit r2)
    {
        return r1.distance.CompareTo(r2.distance);
    }

    public static void SortShiftingRaycastArray(RaycastHit[] array)
    {
        if (array.Length > 0)
            QuicksortRaycastHit(array, 0, array.Length - 1);
    }

    /// <summary>
    /// Sorts the hits between left and right by distance using the Quicksort algorithm.
    /// </summary>
    public static void QuicksortRaycastHit(RaycastHit[] elements, int left, int right)
    {
        // Partitions around the middle element from both ends and then recurses on each side. Both
        // bounds are inclusive. The order of equal distances is not preserved.
        int i = left, j = right;
        RaycastHit pivot = elements[(left + right) / 2];

        while (i <= j)
        {
            while (RayByDistance(elements[i], pivot) < 0)
            {
                i++;
            }

            while (RayByDistance(elements[j], pivot) > 0)
            {
                j--;
            }

            if (i <= j)
            {
                // Swap
                RaycastHit tmp = elements[i];
                elements[i] = elements[j];
                elements[j] = tmp;

                i++;
                j--;
            }
        }

        // Recursive calls
        if (left < j)
        {
            QuicksortRaycastHit(elements, left, j);
        }

        if (i < right)
        {
            QuicksortRaycastHit(elements, i, right);
        }
    }

    /// <summary>
    /// Finds where a shift along shiftDir would land and stores it in m_shiftCursorPos. It starts
    /// at full range and pulls the range in at each obstacle whose far side is not usable ground.
    /// </summary>
    void CheckAndSetShiftCursorPos(Vector3 position, Vector3 shiftDir)
    {
        float range = m_shifting.m_shiftMaxRange;
        CapsuleCollider c = GetComponent<CapsuleCollider>();
        // Half the capsule radius serves as the cast radius and the padding below.
        float listraDist = c.radius / 2.0f;

        float bulletProofSize = listraDist * 2.0f;

        shiftDir.Normalize();
        Vector3 desiredShiftPos = position + (shiftDir * m_shifting.m_shiftMaxRange);
        desiredShiftPos.y = m_shifting.m_shiftCursor.transform.position.y;
        m_shifting.m_desiredPos.position = desiredShiftPos;
        // The chained assignment puts both points at the player's height.
        position.y = desiredShiftPos.y = transform.position.y;

        float padding = listraDist / 2.0f;
        // The floor tests cast down from 1 unit above each candidate spot.
        Vector3 ballParkOffset = new Vector3(0.0f, 1.0f, 0.0f);
        desiredShiftPos.y = transform.position.y;

        //Empty room check, no matter the range.
        bool wasInBlocker = false;
        bool wasInDecals = false;
        // The blocker test looks around the player, not the cursor, using the full capsule radius.
        Collider[] blockers = Physics.OverlapSphere(transform.position, c.radius, m_shiftBlockMask);
        foreach (Collider col in blockers)
        {
            wasInBlocker = true;
            if (col.GetComponentInChildren<MeshRenderer>() != null)
                wasInDecals = true;
        }

        // Inside any blocker, the cursor collapses onto the player. Only blockers with a
        // MeshRenderer disable shifting: they start the disabled loop, turn on the low-pass
        // filter, hide the cursor and tell the HUD.
        if (wasInBlocker)
        {
            m_shifting.m_shiftCursorPos = position;
            if (wasInDecals)
            {
                if (m_shifting.m_shiftDisabledParticleLoop != null && m_shifting.m_shiftDisabledParticleLoop.isPlaying == false)
                {
                    m_shifting.m_shiftDisabledParticleLoop.Play();
                }

                AudioLowPassFilter lowPass = Singleton<Game>.Instance.Camera.LowPass;
                if (lowPass != null)
                {
                    lowPass.enabled = true;
                }

                m_shifting.m_shiftCursorActive = false;
                m_shifting.m_shiftCursor.gameObject.SetActive(false);
                Singleton<Game>.Instance.UIController.HUD.ShiftCounter.DisableShift();
            }

            m_shifting.m_wasInBlocker = wasInDecals;
            return;
        }
        else
        {
            // Leaving a disabling blocker re-enables the HUD (when charges remain), stops the loop
            // and turns off the low-pass filter.
            if (m_shifting.m_wasInBlocker)
            {
                if (m_shifting.m_numShiftsLeft > 0)
                {
                    Singleton<Game>.Instance.UIController.HUD.ShiftCounter.EnableShift();
                }

                if (m_shifting.m_shiftDisabledParticleLoop != null)
                {
                    m_shifting.m_shiftDisabledParticleLoop.Stop();
                }

                AudioLowPassFilter lowPass = Singleton<Game>.Instance.Camera.LowPass;
                if (lowPass != null)
                {
                    lowPass.enabled = false;
                }
            }

            m_shifting.m_wasInBlocker = wasInDecals;
        }

        // Forward hits from the player out to full range plus the cast radius, sorted nearest
        // first.
        int forwardCount = Physics.SphereCastNonAlloc(new Ray(position, shiftDir), listraDist, m_rayResultsForward, m_shifting.m_shiftMaxRange + listraDist, m_shiftAllowMask);
        if (forwardCount != 0)
        {
            QuicksortRaycastHit(m_rayResultsForward, 0, forwardCount - 1);

            // Backward hits from one radius past the full-range point back toward the player. The
            // pairing below runs only when both casts report the same number of hits; otherwise
            // the range stays at its maximum.
            int backwardCount = Physics.SphereCastNonAlloc(new Ray(desiredShiftPos + (shiftDir * listraDist), -shiftDir), listraDist, m_rayResultsBackward, m_shifting.m_shiftMaxRange + listraDist, m_shiftAllowMask);

            if (backwardCount == forwardCount)
            {
                QuicksortRaycastHit(m_rayResultsBackward, 0, backwardCount - 1);
                int j = 0;
                int k = forwardCount - 1;
                // Backward hits are taken nearest the far end first, paired with forward hits
                // taken farthest first through k.
                for (; j < backwardCount; j++, k--)
                {
                    RaycastHit r = m_rayResultsBackward[j];

                    // rangeFactoring is how far the range has been pulled in, and backwardOffset
                    // is the landing spot at the current range. For example, a max of 4 with a
                    // range of 2.5 gives 1.5, and a spot 2.5 from the player.
                    float rangeFactoring = m_shifting.m_shiftMaxRange - range;
                    Vector3 backwardOffset = desiredShiftPos + ((rangeFactoring) * -shiftDir);

                    // A spot is rejected when this backward hit is closer than the pull-in plus
                    // twice the cast radius, when no floor is below it, or when it overlaps a
                    // blocker.
                    if (r.distance < rangeFactoring + bulletProofSize || Physics.Raycast(backwardOffset + ballParkOffset, new Vector3(0, -1, 0), Mathf.Infinity, m_floorMask) == false || Physics.OverlapSphereNonAlloc(backwardOffset, c.radius, m_shiftCheckResults, m_shiftBlockMask) > 0)
                    {
                        // At full range, a spot shifted by radius minus hit distance gets one more
                        // test. If it is clear of obstacles, has floor and is outside blockers,
                        // the loop stops and the range stays at the maximum.
                        if (rangeFactoring == 0.0f)
                        {
                            float cumPadding = listraDist - r.distance;
                            backwardOffset = desiredShiftPos + (shiftDir * cumPadding);

                            if (Physics.OverlapSphereNonAlloc(backwardOffset, listraDist, m_shiftCheckResults, m_shiftAllowMask) == 0 &&
                            Physics.Raycast(backwardOffset + ballParkOffset, new Vector3(0, -1, 0), Mathf.Infinity, m_floorMask) && Physics.OverlapSphereNonAlloc(backwardOffset, listraDist, m_shiftCheckResults, m_shiftBlockMask) == 0)
                            {
                                break;
                            }
                            else
                            {
                                // Pulls the range in to the paired forward hit, or to one radius
                                // less, whichever is shorter. For example, a range of 4 with a
                                // radius of 0.15 and a hit at 3.2 gives 3.2, which the next pair
                                // then tests.
                                range = Mathf.Min(m_rayResultsForward[k].distance, range - listraDist);
                            }
                        }
                        else
                        {
                            range = Mathf.Min(m_rayResultsForward[k].distance, range - listraDist);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        m_shifting.m_shiftCursorPos = position + (shiftDir * range);
    }

    /// <summary>
    /// Buffers a shift, so the next FixedUpdate tries one.
    /// </summary>
    public void ForceShift()
    {
        m_cachedShift = true;
    }

    public float SlowmoJuice
    {
        get { return m_slowMoJuice; }
    }

    /// <summary>
    /// A tiny positive timer lets the next UpdateTimeScale end slow-mo the normal way.
    /// </summary>
    public void EmptySlowmo()
    {
        m_slowMoTimer = 0.00001f;
    }
}
