/*
 * Runs the player's physics step. FixedUpdate reads input and accelerates or slows a working copy
 * of the rigidbody velocity in MoveUpdate. It then handles taunts, pickups, slow-mo triggers,
 * attacks and shifting, in that order. UpdateSpeeds caps the copy and writes it back, and
 * UpdateAnimation drives the Speed parameter from the distance actually moved since m_oldPosition.
 * While dead, only movement, shift and animation run.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public partial class Player
{
    [System.Serializable]
    public class Movement
    {
        [System.NonSerialized]
        public float m_targetAngle;
        [System.NonSerialized]
        public float m_rotCooldownTimer;

        public float m_walkSpeed = 2.0f;
        public float m_walkAccel = 2.0f;
        public float m_walkDeccel = 0.8f;
        public float m_rotSpeed = 10.0f;
        public float m_rotVelMin = 0.2f;
        public float m_rotCooldown = 0.5f;
        public float m_lookMaxDist = 2.5f;
        public Cloth m_cloth;

        [System.NonSerialized]
        public float m_cursorCooldownTimer = 0.0f;
        public float m_cursorCooldown = 0.25f;
    }
    [SerializeField] Movement m_movement = new Movement();

    [System.Serializable]
    public class SoundEffects
    {
        /// <summary>
        /// The string fields are sound names passed to MasterAudio.
        /// </summary>
        public string m_footsteps;
        public float m_footstepRange = 0.1f;
        public string m_shiftSoundEffect;
        public string m_lastShift;
        public string m_noShiftsLeft;
        public string m_shiftRecharge;
        [System.NonSerialized]
        public Vector3 m_lastFootstep;
        [System.NonSerialized]
        public bool m_wasWalking;
        public string m_tauntSoundEffect;
        public string m_weaponPickup;
        public UnityEngine.Audio.AudioMixer m_masterMixer;
    }
    [SerializeField] SoundEffects m_soundEffects = new SoundEffects();

    Vector3 m_oldPosition = Vector3.zero;
    Quaternion m_oldRotation = Quaternion.identity;

    void SetUpMovement()
    {
        m_oldPosition = transform.position;
        m_oldRotation = transform.rotation;
        m_movement.m_cursorCooldownTimer = 0.0f;
        m_animator.SetFloat("Speed", 0.0f);
    }

    void FixedUpdate()
    {
        // The pause check runs first, before death or movement.
        if (InputPaused())
        {
            Singleton<Game>.Instance.UIController.SetState(UIController.State.Pause);
        }

        // While dead, FixedUpdateDeath may restart the level, and an active ragdoll keeps the body
        // still. Otherwise movement still runs; during a burn death, InputCanMove is true and
        // InputMoveVector returns the burning direction until the ragdoll starts.
        if (IsDead)
        {
            if (FixedUpdateDeath())
            {
                return;
            }

            if (m_death.m_ragdoll.RagdollWeight > 0.0f)
            {
                time.rigidbody.velocity = Vector3.zero;
                return;
            }

            Vector3 velocity = time.rigidbody.velocity;
            Vector3 movingDir = InputMoveVector();
            if (InputCanMove)
            {
                MoveUpdate(true, movingDir, ref velocity);
            }
            else
            {
                MoveUpdate(false, movingDir, ref velocity);
            }

            ShiftUpdate();
            UpdateSpeeds(velocity);
            UpdateAnimation();

            m_oldPosition = transform.position;
            m_oldRotation = transform.rotation;
            return;
        }
        else if (m_death.m_ragdoll.RagdollWeight > 0.0f)
        {
            m_movement.m_rotCooldownTimer = time.fixedDeltaTime * 2.0f;
        }

        // Every change to this copy, including those made by AttackCheck and AttackUpdate, reaches
        // the body only through UpdateSpeeds near the end.
        Vector3 velocity2 = time.rigidbody.velocity;
        Vector3 movingDir2 = InputMoveVector();

        // Auto-move pushes along its fixed direction with no input check.
        if (m_autoMove)
        {
            MoveUpdate(true, m_autoMoveDir, ref velocity2);
        }
        else if (InputCanMove)
        {
            MoveUpdate(true, movingDir2, ref velocity2);
        }
        else
        {
            MoveUpdate(false, movingDir2, ref velocity2);
        }

        if (InputTauntPressed() && m_tauntTimer <= 0.0f)
        {
            Taunt();
        }

        FindInteractions();

        if (m_currentInteractables.Count > 0)
        {
            Singleton<Game>.Instance.UIController.HUD.ShowPressInteract();
        }
        else
        {
            Singleton<Game>.Instance.UIController.HUD.HidePressInteract();
        }

        // Grabbing is skipped while the hold-to-interact prompt is showing.
        if (InputGrabPressed() && !Singleton<Game>.Instance.UIController.HUD.HoldInteractShowing())
        {
            Grab();
        }

        CheckForBulletsToTriggerSlowMo();

        bool attack = InputAttackPressed();
        bool attackSecondary = InputSecondaryAttackPressed();

        // Both buttons together request the Special attack.
        if (attack && attackSecondary)
        {
            AttackCheck(AttackType.Special, ref velocity2);
        }
        else if (attack)
        {
            AttackCheck(AttackType.Primary, ref velocity2);
        }
        else if (attackSecondary)
        {
            AttackCheck(AttackType.Secondary, ref velocity2);
        }

        AttackUpdate(ref velocity2);
        ShiftUpdate();

        // A press, or a buffered shift, tries in this order: shift if allowed, show the failed
        // particle inside a blocker, buffer the press if CanCacheShift, or else play the
        // out-of-shifts feedback, but only when no reload or miss penalty is pending.
        if (InputShiftPressed() || m_cachedShift)
        {
            if (CanShift)
            {
                CheckForAndDoShift();
            }
            else if(m_shifting.m_wasInBlocker)
            {
                if ( m_shifting.m_shiftFailedParticle != null )
                {
                    m_shifting.m_shiftFailedParticle.Spawn();
                }
            }
            else if (CanCacheShift())
            {
                m_cachedShift = true;
            }
            else if (m_shifting.m_shiftReloadTimer <= 0.0f && m_missTimer <= 0.0f)
            {
                MasterAudio.PlaySound3DAtTransformAndForget(m_soundEffects.m_noShiftsLeft, transform);
                Singleton<Game>.Instance.UIController.HUD.FailedShiftAttempt();
            }
        }

        UpdateSpeeds(velocity2);

        m_state.Update();

        UpdateAnimation();

        m_oldPosition = transform.position;
        m_oldRotation = transform.rotation;
    }

    /// <summary>
    /// Ticks the rotation and cursor cooldowns on the Root clock. It then caps the velocity
    /// according to the attack state and writes it to the rigidbody.
    /// </summary>
    void UpdateSpeeds(Vector3 vel)
    {
        if (m_movement.m_rotCooldownTimer > 0.0f)
        {
            m_movement.m_rotCooldownTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").fixedDeltaTime;
        }

        if (m_movement.m_cursorCooldownTimer > 0.0f)
        {
            m_movement.m_cursorCooldownTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").fixedDeltaTime;
        }

        // The speed cap scales with input strength. For example, full input with a walk speed of 2
        // and no upgrade caps speed at 2.
        float speedCap = InputMoveVector().magnitude * m_movement.m_walkSpeed * UpgradeScale(Upgrade.FasterMoveSpeed);

        if (m_autoMove)
        {
            speedCap = m_autoMoveDir.magnitude * m_movement.m_walkSpeed * UpgradeScale(Upgrade.FasterMoveSpeed);
        }

        // A dash caps speed at the weapon's dash speed. A dash cooldown caps it at the walk cap ×
        // m_dashCooldownMoveScale, for example 2 × 0.25 = 0.5. Idle uses the walk cap, and a swing
        // without a dash stops the player.
        if (m_isAttackDashing)
        {
            float speed = speedCap;
            WeaponMelee wep = m_activeWeapon as WeaponMelee;
            if (wep != null)
            {
                speed = wep.AutoTargetDashSpeed;
            }

            if (vel.magnitude > speed)
            {
                vel = vel.normalized * speed;
            }
        }
        else if (m_attacking.m_dashCooldownTimer > 0.0f)
        {
            // The dash cooldown only counts down when no dash is running.
            m_attacking.m_dashCooldownTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").fixedDeltaTime;

            if (vel.magnitude > speedCap * m_attacking.m_dashCooldownMoveScale)
            {
                vel = vel.normalized * speedCap * m_attacking.m_dashCooldownMoveScale;
            }
        }
        else if (m_attackTimer <= 0.0f)
        {
            if (vel.magnitude > speedCap)
            {
                vel = vel.normalized * speedCap;
            }
        }
        else
        {
            vel = Vector3.zero;
        }

        time.rigidbody.velocity = vel;
    }

    /// <summary>
    /// Speed is the flat distance moved this step divided by the step and by the walk speed. For
    /// example, 0.04 in 0.02 seconds at a walk speed of 2 gives 1.
    /// </summary>
    void UpdateAnimation()
    {
        if (time.fixedDeltaTime != 0.0f)
        {
            Vector3 pos = transform.position - m_oldPosition;
            pos.y = 0.0f;
            float posSpeed = pos.magnitude / time.fixedDeltaTime;
            float animSpeed = posSpeed / m_movement.m_walkSpeed;
            m_animator.SetFloat("Speed", animSpeed);
        }

        if (m_movement.m_cloth != null)
        {
            // DeltaAngle gives the shortest signed difference, so 350° against 10° counts as 20°.
            // A turn of more than 45° in one step clears the cloth's motion so it does not whip.
            float yDiff = Mathf.DeltaAngle(transform.rotation.eulerAngles.y, m_oldRotation.eulerAngles.y);

            if (Mathf.Abs(yDiff) > 45.0f)
            {
                m_movement.m_cloth.ClearTransformMotion();
            }
        }
    }

    private void LateUpdate()
    {
        LateUpdateSlowmo();
    }

    /// <summary>
    /// Moving adds dir × accel × 60 × step; for example, 2 × 60 × 0.02 = 2.4 per step for full
    /// input, later capped by UpdateSpeeds.
    /// </summary>
    void MoveUpdate(bool moving, Vector3 dir, ref Vector3 velocity)
    {
        if (moving)
        {
            velocity += dir * m_movement.m_walkAccel * 60.0f * time.fixedDeltaTime * UpgradeScale(Upgrade.FasterMoveSpeed);

            m_soundEffects.m_wasWalking = true;
            Vector3 moved = transform.position - m_soundEffects.m_lastFootstep;
            // A footstep plays each time m_footstepRange has been covered, found by a ray from
            // height 1 down through 1.01 onto the Floor layer. With no floor found, m_lastFootstep
            // is not updated, so the next step tries again.
            if (moved.magnitude >= m_soundEffects.m_footstepRange)
            {
                RaycastHit hit;
                if (Physics.Raycast(new Vector3(transform.position.x, 1.0f, transform.position.z), Vector3.down, out hit, 1.01f, LayerMask.GetMask(new string[] { "Floor" })))
                {
                    FloorType floor = hit.transform.GetComponentInParent<FloorType>();
                    if (floor != null)
                    {
                        MasterAudio.PlaySound3DAtTransformAndForget(floor.FootstepSound, transform);
                        m_soundEffects.m_lastFootstep = transform.position;
                    }
                }
            }
        }
        else
        {
            // Stopping plays one last footstep.
            if (m_soundEffects.m_wasWalking)
            {
                m_soundEffects.m_wasWalking = false;
                RaycastHit hit;
                if (Physics.Raycast(new Vector3(transform.position.x, 1.0f, transform.position.z), Vector3.down, out hit, 1.01f, LayerMask.GetMask(new string[] { "Floor" })))
                {
                    FloorType floor = hit.transform.GetComponentInParent<FloorType>();
                    if (floor != null)
                    {
                        MasterAudio.PlaySound3DAtTransformAndForget(floor.FootstepSound, transform);
                        m_soundEffects.m_lastFootstep = transform.position;
                    }
                }
            }

            if (!m_isAttackDashing)
            {
                // Deceleration is skipped during a dash. For example, 0.8 × 60 × 0.02 = 0.96, so
                // velocity keeps 96% per step.
                velocity *= m_movement.m_walkDeccel * 60.0f * time.fixedDeltaTime;
            }
        }
    }

    /// <summary>
    /// Spawns a noise object sourced at the player that is destroyed after 0.33 seconds, and starts
    /// the taunt cooldown that UpdateTimeScale counts down.
    /// </summary>
    void Taunt()
    {
        GameObject go = m_noisePrefab.FastInstantiate(transform.position, Quaternion.identity);
        go.GetComponent<Noise>().Source = gameObject;
        GameObjectDestroyer goDestroy = go.GetComponent<GameObjectDestroyer>();
        goDestroy.Lifetime = 0.33f;
        goDestroy.enabled = true;
        MasterAudio.PlaySound3DAtTransformAndForget(m_soundEffects.m_tauntSoundEffect, transform);
        m_tauntTimer = m_tauntCooldown;
    }

    /// <summary>
    /// The first WeaponPickup among the interactables wins and is destroyed. MetaData values from
    /// its linked object's MetaDataPasser components are collected by Id and copied onto matching
    /// Ids in the new group's mesh. Ids must be unique there, because Dictionary.Add throws on a
    /// repeated key.
    /// </summary>
    void Grab()
    {
        WeaponGroup toEquip = null;
        int attackCountOverride = -1;
        Dictionary<string, float> assMetaData = new Dictionary<string, float>();
        for (int i = 0; i < m_currentInteractables.Count; ++i)
        {
            GameObject go = m_currentInteractables[i].gameObject;

            WeaponPickup pickup = go.GetComponent<WeaponPickup>();
            if (pickup != null)
            {
                toEquip = pickup.WeaponGroupPrefab;
                attackCountOverride = pickup.AttackCountOverride;

                if(pickup.LinkedGameObject != null)
                {
                    MetaDataPasser[] metaDatas = pickup.LinkedGameObject.GetComponentsInChildren<MetaDataPasser>();
                    foreach(MetaDataPasser metaData in metaDatas)
                    {
                        assMetaData.Add(metaData.Id, metaData.MetaData);
                    }
                }

                Destroy(pickup.gameObject);
                break;
            }
        }

        if (toEquip != null)
        {
            EquipWeapon(toEquip);
            MasterAudio.PlaySound(m_soundEffects.m_weaponPickup);
            if (m_attacking.m_currentWeaponGroup != null)
            {
                // A pickup's attack count of -1 keeps the group's own count.
                if(attackCountOverride != -1)
                {
                    m_attacking.m_currentWeaponGroup.PrimaryAttackCount = attackCountOverride;
                }

                if(m_attacking.m_currentWeaponGroup.Mesh != null)
                {
                    MetaDataPasser[] ass = m_attacking.m_currentWeaponGroup.Mesh.GetComponentsInChildren<MetaDataPasser>();
                    foreach(MetaDataPasser meta in ass)
                    {
                        float dopeMetadataBro;
                        if(assMetaData.TryGetValue(meta.Id, out dopeMetadataBro))
                        {
                            meta.SetMetaData(dopeMetadataBro);
                        }
                    }
                }
            }
        }
        else if (m_attacking.m_currentWeaponGroupPrefab != m_attacking.m_defaultWeaponGroup)
        {
            DropWeapon();
        }
    }

    /// <summary>
    /// Looks for pickups only while the default group is equipped. The search is a capsule from the
    /// floor to height 2 with m_grabRadius on the Pickup layer, reading at most 16 colliders.
    /// </summary>
    void FindInteractions()
    {
        m_currentInteractables.Clear();

        if (m_attacking.m_currentWeaponGroupPrefab != m_attacking.m_defaultWeaponGroup)
        {
            return;
        }

        LayerMask selectLayer = LayerMask.GetMask(new string[] { "Pickup" });
        Vector3 from = transform.position;
        Vector3 to = transform.position;
        from.y = 0.0f;
        to.y = 2f;
        int count = Physics.OverlapCapsuleNonAlloc(from, to, m_grabRadius, m_interactablesList, selectLayer);

        for (int i = 0; i < count; ++i)
        {
            Collider other = m_interactablesList[i];
            // Skips the object just thrown and any burning pickup.
            if (other.gameObject == m_thrownObject) continue;

            WeaponPickup pickup = other.gameObject.GetComponentInParent<WeaponPickup>();
            if (pickup == null) continue;

            Fire fire = pickup.GetComponentInChildren<Fire>();	
            if (fire) continue;

            // A ray from just inside the pickup's bounds, 0.1 toward the player, to the player at
            // height 0.5 drops pickups that have a wall in between.
            Vector3 vPos = new Vector3(transform.position.x, 0.50f, transform.position.z);
            Vector3 hBox = vPos - other.bounds.center;
            Vector3 startPosition = other.bounds.center + (hBox.normalized * 0.1f);
            hBox = vPos - startPosition;

            RaycastHit hit;
            if (Physics.Raycast(startPosition, hBox, out hit, hBox.magnitude, m_wallMask)) continue;
           
	        m_currentInteractables.Add(pickup.gameObject);
        }
    }

    public void AutoMove(Vector3 dir)
    {
        m_autoMoveDir = dir;
        m_autoMove = true;
    }

    public void AutoMoveStop()
    {
        m_autoMove = false;
    }
}
