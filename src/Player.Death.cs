/*
 * Tracks health and turns hits into damage, knockback, death, ragdoll and a retry. Damage arrives
 * through OnTriggerReceived and OnTriggerEnter, is filtered by CanHitPlayer and ends in Hit, which
 * lowers health and calls Kill at zero. Kill records stats, stops any dash and starts EnableDeath,
 * which runs the ragdoll and cloth coroutines. RagdollWakeupComplete captures clamped bone
 * velocities, and EnableRagdoll puts them back. UpdateDeath counts down to the retry screen, and
 * FixedUpdateDeath restarts the level on any action after that. The static m_dead flag outlives a
 * Player instance, and Start reads it to begin a new life.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;
using DarkTonic.MasterAudio;
using RootMotion.FinalIK;
using Chronos;

public partial class Player
{
    [System.Serializable]
    public class PlayerDeath
    {
        public RagdollUtility m_ragdoll;
        public HitReaction m_hitReaction;
        public GameObject m_hitEffectPrefab;
        /// <summary>
        /// Multiplies the knockback of the hit that kills the player.
        /// </summary>
        public float m_deathKnockbackMultiplier;
        public Burnable m_burn;
        [System.NonSerialized]
        public Vector3 m_burningInput;
        /// <summary>
        /// Time spent below y = -0.5 without a ragdoll; Update kills the player once it passes 2
        /// seconds.
        /// </summary>
        public float m_safetyTimer;

        /// <summary>
        /// Seconds from death until the Retry screen. SetUpDeath arms the timer and UpdateDeath
        /// counts it down only while dead.
        /// </summary>
        public float m_deathTime = 3.0f;
        public float m_explosionReactionScaler = 0.25f;
        public RandomRange m_shakeAmount = new RandomRange(0.1f, 0.2f);
        public RandomRange m_rumbleAmount = new RandomRange(0.3f, 0.4f);
        public float m_shakeTime = 0.25f;
        /// <summary>
        /// Caps on each ragdoll bone's speed and spin at death, scaled by that bone's timeline time
        /// scale.
        /// </summary>
        public float m_deathBoneMaxVel = 14f;
        public float m_deathBoneMaxAngular = 8f;
        /// <summary>
        /// Death count on a level at which OnLevelLoad fills the slow-mo meter.
        /// </summary>
        public int m_slowmoAfterDying = 10;
    }
    [SerializeField] PlayerDeath m_death = new PlayerDeath();

    /// <summary>
    /// Velocities captured from one bone when the ragdoll wakes, for EnableRagdoll to put back a
    /// frame later.
    /// </summary>
    public class DeathBone
    {
        public Vector3 m_vel;
        public Vector3 m_angularVel;
        public DeathBone(Vector3 vel, Vector3 angularVel)
        {
            m_vel = vel;
            m_angularVel = angularVel;
        }
    }

    /// <summary>
    /// Static, so every Player instance shares it. Kill sets it and returns early while it is set,
    /// so only the first kill in a life runs; SetUpDeath and ResetDeathStatus clear it.
    /// </summary>
    static bool m_dead = false;
    bool m_ragdollWakeupComplete;
    Dictionary<RagdollUtility.Rigidbone, DeathBone> m_deathBones;
    /// <summary>
    /// Health runs from 0 to 1, so damage of 1 or more from full health kills.
    /// </summary>
    float m_healthMax = 1.0f;
    float m_health = 1.0f;
    float m_deathTimer = 0.0f;
    DeathEffectType.DeathEffect m_deathType;
    System.Collections.IEnumerator m_musicEnum;

    /// <summary>
    /// Dead is judged by health, not by m_dead, so god mode refilling health keeps the player
    /// alive.
    /// </summary>
    public bool IsDead { get { return m_health <= 0.0f; } }

    internal static void ResetDeathStatus()
    {
        m_dead = false;
    }

    /// <summary>
    /// Restores full health and arms the retry timer.
    /// </summary>
    void SetUpDeath()
    {
        m_health = m_healthMax;

        m_deathTimer = m_death.m_deathTime;
        
        m_dead = false;
    }

    /// <summary>
    /// Called from Update only while dead. It hides the slow-mo visual every frame and switches the
    /// UI to Retry once, when the timer crosses zero.
    /// </summary>
    void UpdateDeath()
    {
        m_slowmo.m_slowmoVisual.SetActive(false);
        if (m_deathTimer > 0.0f)
        {
            m_deathTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").deltaTime;

            if (m_deathTimer <= 0.0f)
            {
                Singleton<Game>.Instance.UIController.SetState(UIController.State.Retry);
            }
        }
    }

    /// <summary>
    /// Returns true when level is over
    /// </summary>
    bool FixedUpdateDeath()
    {
        // A restart needs the retry delay to have passed and any action to be toggled. The pending
        // music fade and its volume override are cleared, and the input state is reset so the
        // press that restarts is not read again.
        if (m_deathTimer <= 0.0f && Singleton<PlayerOptions>.Instance.AnyActionToggled())
        {
            if (m_musicEnum != null)
                StopCoroutine(m_musicEnum);

            m_soundEffects.m_masterMixer.ClearFloat("MusicVolumeOverride");

            Singleton<PlayerOptions>.Instance.Bindings.ClearInputState();
            Singleton<Game>.Instance.UIController.SetState(UIController.State.InGame);

            Singleton<Game>.Instance.Restart();
            return true;
        }

        return false;
    }

    //For handling bullets and stuff
    public void OnTrigger2DReceived(CollisionAction action, Collider2D collider, Collider2D other)
    {
    }
    /// <summary>
    /// Only Enter events are handled, and hits on the arm colliders, or every hit while BulletProof
    /// is on, are ignored. Each damage source supplies its own force, position and damage, along
    /// with an optional DeathEffectType that picks the death.
    /// </summary>
    public void OnTriggerReceived(CollisionAction action, Collider collider, Collider other)
    {
        if (CanHitPlayer(collider) == false)
            return;

        if (action == CollisionAction.Enter)
        {
            if (other.CompareTag("Bullet"))
            {
                Bullet bullet = other.GetComponent<Bullet>();
                if (bullet != null)
                {
                    // A bullet that cannot damage is skipped without being told about the contact.
                    if (bullet.CanDamage == false)
                        return;

                    DeathEffectType death = bullet.GetComponent<DeathEffectType>();
                    Hit(collider, bullet.ImpactOverride.ForceVector, other.transform.position, bullet.m_damage, death);
                    bullet.NotifyHit(gameObject, collider);
                }
            }
            else if (other.CompareTag("Weapon"))
            {
                WeaponBase wep = other.gameObject.GetComponent<WeaponBase>();
                if (wep == null && other.transform.parent != null) //Since we are no longer using trigger colliders on weapons
                    wep =  other.transform.parent.gameObject.GetComponent<WeaponBase>();

                //Need to have owner check since owner companion in trigger is parent of weapons ;.;
                if (wep != null && wep.Owner != null && wep.Owner.gameObject != gameObject)
                {
                    // Knockback comes from the weapon's impact override, and the hit position is
                    // the centre of the player collider that was struck.
                    Vector3 knockback = wep.ImpactOverride.ForceVector;
                    Vector3 pos = collider.bounds.center;

                    DeathEffectType death = wep.GetComponent<DeathEffectType>();

                    Hit(collider, knockback, pos, wep.Damage, death);
                    wep.NotifyHit(gameObject, collider);
                }
            }
            else if (other.gameObject.layer == LayerMask.NameToLayer("PlayerDeath"))
            {
                // Touching a PlayerDeath object kills outright with the default effect.
                if (IsDead == false)
                {
                    Kill();
                }
            }
            else if (other.CompareTag("Explosion"))
            {
                ExplosionOnTouch explosion = other.GetComponent<ExplosionOnTouch>();
                // gameObject.layer is a layer index, so it is shifted into a bit mask before being
                // ANDed with AffectedLayers.
                if (explosion != null && ((1 << gameObject.layer) & explosion.AffectedLayers) != 0)
                {
                    // An explosion only hurts while its x scale is below PlayerSafeScale. The
                    // impulse is flat and points away from the explosion centre, lowered to y 0.3.
                    // It goes to the main body through its Timeline and then to every rigidbody
                    // found in the children, each scaled by m_explosionReactionScaler.
                    if (explosion.transform.localScale.x < explosion.PlayerSafeScale)
                    {
                        Vector3 hitPos = explosion.transform.position;
                        hitPos.y = 0.3f;

                        Rigidbody body = gameObject.GetComponent<Rigidbody>();
                        if (body != null)
                        {
                            body.velocity = Vector3.zero;
                            Vector3 actualPos = body.transform.position;
                            Vector3 direction = body.transform.position - hitPos;
                            direction.y = 0.0f;
                            direction = direction.normalized * explosion.ImpulseForce * m_death.m_explosionReactionScaler;
                            time.rigidbody.AddForce(direction, ForceMode.Impulse);
                        }

                        Rigidbody[] bodies = gameObject.GetComponentsInChildren<Rigidbody>();
                        for (int i = 0; i < bodies.Length; i++)
                        {
                            Rigidbody r = bodies[i];
                            r.velocity = Vector3.zero;
                            Vector3 actualPos = r.transform.position;
                            Vector3 direction = r.transform.position - hitPos;
                            direction.y = 0.0f;
                            direction = direction.normalized * explosion.ImpulseForce * m_death.m_explosionReactionScaler;
                            r.AddForce(direction, ForceMode.Impulse);
                        }

                        // The reaction force is a tenth of the impulse, pointing from the hit
                        // position to the struck collider's centre.
                        Vector3 hitDir = collider.bounds.center - hitPos;
                        hitDir.y = 0.0f;
                        hitDir = hitDir.normalized * explosion.ImpulseForce * 0.1f;

                        DeathEffectType death = explosion.GetComponent<DeathEffectType>();
                        // The explosion decides the damage from the player's layer.
                        float damage = explosion.GetDamage(gameObject.layer);

                        Hit(collider, hitDir, hitPos, damage, death);
                    }
                }
            }
            else if (other.CompareTag("Hazard"))
            {
                Hazard hazard = other.GetComponent<Hazard>();

                // The Hazard component may sit on a parent of the collider that was touched.
                if (hazard == null && other.transform.parent != null)
                {
                    hazard = other.transform.GetComponentInParent<Hazard>();
                }

                // An already dead player takes no more hazard damage.
                if (hazard != null && !IsDead)
                {
                    DeathEffectType death = hazard.GetComponent<DeathEffectType>();
                    Hit(collider, Vector3.zero, hazard.GetHitPos(collider, other), hazard.Damage, death);
                    hazard.NotifyHit(gameObject, collider, other);
                }
            }
        }
    }
    public void OnCollisionReceived(CollisionAction action, Collider collider, Collision collision)
    {
    }
    public void OnCollision2DReceived(CollisionAction action, Collider2D collider, Collision2D collision)
    {
    }

    /// <summary>
    /// Damage the player and play the response animation
    /// </summary>
    /// <param name="force"> Impact force on the hit object, magnitude determines how far the player is knocked back</param>
    /// <param name="hitPos"> World position of collision</param>
    /// <param name="damage"> Amount of damage this collision does to player</param>
    public void Hit(Collider colliderHit, Vector3 force, Vector3 hitPos, float damage, DeathEffectType deathEffect = null)
    {
        // Under GodMode, health is refilled right after the damage, so the hit reaction still
        // plays but IsDead stays false.
        m_health -= damage;
        if (SROptions.Current.GodMode)
        {
            m_health = m_healthMax;
        }

        // The killing hit scales its force. For example, a force of (0,0,2) with a multiplier of 3
        // becomes (0,0,6).
        float modifier = 1.0f;
        if (m_health <= 0.0f)
        {
            modifier = m_death.m_deathKnockbackMultiplier;
        }

        m_death.m_hitReaction.Hit(colliderHit, force * modifier, hitPos, IsDead);

        if (m_health <= 0.0f)
        {
            // Uses the source's death effect when it supplies one, and Default otherwise.
            DeathEffectType.DeathEffect deathType = DeathEffectType.DeathEffect.Default;
            if (deathEffect != null)
                deathType = deathEffect.DeathType;

            Kill(deathType);
        }
    }

    /// <summary>
    /// Kill the player.
    /// </summary>
    public void Kill(DeathEffectType.DeathEffect deathEffect = DeathEffectType.DeathEffect.Default)
    {
        // Kill is ignored outside the InGame UI state, and again while m_dead is set, so only one
        // death happens per life.
        if (Singleton<Game>.Instance.UIController.CurrentState != UIController.State.InGame)
            return;

        if (m_dead)
        {
            return;
        }

        m_dead = true;

        // Stats and analytics are recorded before the GodMode check, so deaths under god mode are
        // still counted.
        int stageIdx = Singleton<Game>.Instance.LevelManager.CurrentStageIdx();
        int levelIdx = Singleton<Game>.Instance.LevelManager.CurrentLevelIdx();

        Singleton<StatsManager>.Instance.GetStat("PlayerDeaths").IncreaseStat();
        Singleton<StatsManager>.Instance.GetStat("PlayerDeathsLevel" + levelIdx).IncreaseStat();

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("PlayerDeaths:Stage" + stageIdx + ":Level" + levelIdx);
        if (!Singleton<Game>.Instance.LevelManager.CurrentStage.IsCompleted)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("PlayerDeaths:FirstTime:Stage" + stageIdx + ":Level" + levelIdx);
        }

        if (SROptions.Current.GodMode)
        {
            m_health = m_healthMax;
            return;
        }

        // EnableRagdoll reads the stored type to pick the slowdown style.
        m_deathType = deathEffect;
        m_health = 0f;
        Singleton<Game>.Instance.UIController.HideDialog();

        // A dash running at death is aborted and its timers cleared, so no leftover velocity or
        // cooldown carries over.
        if (m_isAttackDashing)
        {
            StopAttack();

            m_isAttackDashing = false;
            m_attackTimer = 0f;
            m_attacking.m_dashCooldownTimer = 0f;
        }

        m_shifting.m_shiftCursorActive = false;

        // A burn death sets the player alight and steers them along the flat reverse of their
        // current velocity, which the input methods return while burning. If that direction is
        // zero, a random direction in the +x/+z quadrant is used. The ragdoll waits
        // BurnDeathDelay.
        if (deathEffect == DeathEffectType.DeathEffect.Burn && m_death.m_burn != null)
        {
            m_death.m_burn.Burn();
            m_death.m_burningInput = -time.rigidbody.velocity.normalized;
            if (Mathf.Approximately(m_death.m_burningInput.x, 0.0f) && Mathf.Approximately(m_death.m_burningInput.z, 0.0f))
            {
                m_death.m_burningInput = new Vector3(Random.Range(0.0f, 1.0f), 0.0f, Random.Range(0.0f, 1.0f)).normalized;
            }

            StartCoroutine(EnableDeath(m_death.m_burn.BurnDeathDelay));
        }
        else
        {
            StartCoroutine(EnableDeath(0.0f));
        }

        Singleton<Game>.Instance.Camera.SetDeathEffectEnabled(true);

        // The weapon is dropped without re-equipping the default group, and the disable-dropping
        // flag is bypassed.
        DropWeapon(false);
    }

    /// <summary>
    /// Ragdolls without killing. The EvilElevator type makes EnableRagdoll skip the freeze and the
    /// slowdown.
    /// </summary>
    public void RagdollPlayer()
    {
        time.rigidbody.isKinematic = true;
        m_deathType = DeathEffectType.DeathEffect.EvilElevator;
        StartCoroutine(EnableRagdoll());  
        StartCoroutine(EnableClothCollision());
    }

    /// <summary>
    /// Waits the delay in scaled time, shakes the camera with a random rumble, then starts the
    /// ragdoll and the cloth coroutines.
    /// </summary>
    System.Collections.IEnumerator EnableDeath(float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        Singleton<Game>.Instance.Camera.Shake(m_death.m_shakeAmount.Min, m_death.m_shakeAmount.Max, m_death.m_shakeTime, Random.Range(m_death.m_rumbleAmount.Min, m_death.m_rumbleAmount.Max), false);

        time.rigidbody.isKinematic = true;
        StartCoroutine(EnableRagdoll());
        StartCoroutine(EnableClothCollision());
    }

    /// <summary>
    /// Disables the main collider and wakes the ragdoll, then polls until RagdollWakeupComplete
    /// sets the flag. After the end of that frame it puts back the captured bone velocities with
    /// interpolation on.
    /// </summary>
    System.Collections.IEnumerator EnableRagdoll()
    {
        gameObject.GetComponent<Collider>().enabled = false;

        time.rigidbody.isKinematic = true;
        m_ragdollWakeupComplete = false;
        m_death.m_ragdoll.m_wakeupComplete += RagdollWakeupComplete;
        m_death.m_ragdoll.EnableRagdoll();

        while(m_ragdollWakeupComplete == false)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        time.rigidbody.useGravity = false;
        time.rigidbody.component.interpolation = RigidbodyInterpolation.Interpolate;

        foreach (KeyValuePair<RagdollUtility.Rigidbone, DeathBone> pair in m_deathBones)
        {
            pair.Key.timeline.rigidbody.velocity = pair.Value.m_vel;
            pair.Key.timeline.rigidbody.angularVelocity = pair.Value.m_angularVel;
            pair.Key.r.interpolation = RigidbodyInterpolation.Interpolate;
        }

        // The default death freezes Root for 0.05 seconds, slows enemies to 0.1 and lerps the
        // player clock toward 0.1 0.2 seconds later. The other deaths, apart from EvilElevator,
        // slow the player clock to 0.33 instead. Both fade the Music clock to 0 over 1 second and
        // silence the music after 1 second.
        if (m_deathType == DeathEffectType.DeathEffect.Default)
        {
            m_freezeFrame = 0.05f;
            Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").paused = true;
            StartCoroutine(SlowDelay(0.2f));
            Utils.SetEnemyClockScale(0.1f);

            Singleton<Game>.Instance.UIController.KOVignetteTween(1.0f, 1.3f);

            Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Music").LerpTimeScale(0.0f, 1.0f, false);
            
            StopMusic(1f);
        }
        else if (m_deathType != DeathEffectType.DeathEffect.EvilElevator)
        {
            m_freezeFrame = 0.05f;
            Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").paused = true;
            Utils.SetPlayerClockScale(0.33f);
            Utils.SetPlayerClockScale(0.33f);

            Singleton<Game>.Instance.UIController.KOVignetteTween(1.0f, 1.3f);

            Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Music").LerpTimeScale(0.0f, 1.0f, false);
            
            StopMusic(1f);
        }
    }

    System.Collections.IEnumerator SlowDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        Utils.LerpPlayerClockScale(0.1f, 0.175f);   
    }

    /// <summary>
    /// Stops any pending music stop first, so only one is waiting at a time.
    /// </summary>
    public void StopMusic(float delay)
    {
        if (m_musicEnum != null)
            StopCoroutine(m_musicEnum);

        m_musicEnum = StopMusicInternal(delay);
        StartCoroutine(m_musicEnum);
    }

    public void RestartMusic()
    {
        m_soundEffects.m_masterMixer.ClearFloat("MusicVolumeOverride");
    }

    /// <summary>
    /// After the delay, sets the mixer's exposed MusicVolumeOverride to -100. ClearFloat elsewhere
    /// hands the parameter back to the mixer.
    /// </summary>
    System.Collections.IEnumerator StopMusicInternal(float delay)
    {
        yield return new WaitForSeconds(delay);

        m_soundEffects.m_masterMixer.SetFloat("MusicVolumeOverride", -100.0f);
    }

    /// <summary>
    /// For each bone, reads its velocity through its Timeline. A timeline at time scale zero or
    /// below falls back to the raw rigidbody with a scale of 1. Speed and spin are capped at the
    /// maxima times that scale; for example, a speed of 20 with a cap of 14 and scale 0.5 is cut to
    /// 7. The values are stored, then the bone is stilled and gravity is moved from the raw
    /// component to the Timeline wrapper.
    /// </summary>
    void RagdollWakeupComplete()
    {
        m_deathBones = new Dictionary<RagdollUtility.Rigidbone, DeathBone>();

        RagdollUtility.Rigidbone[] bones = m_death.m_ragdoll.Rigidbones;
        foreach(RagdollUtility.Rigidbone bone in bones)
        {
            Vector3 vel = bone.timeline.rigidbody.component.velocity;
            Vector3 angular = bone.timeline.rigidbody.component.angularVelocity;
            float timeScale = bone.timeline.timeScale;
            
            //If not being affected by time, do timeless stuff!
            if (timeScale <= 0.0f)
            {
                vel = bone.r.velocity;
                angular = bone.r.angularVelocity;
                timeScale = 1.0f;
            }

            if (vel.magnitude > m_death.m_deathBoneMaxVel * timeScale)
            {
                vel = vel.normalized * m_death.m_deathBoneMaxVel * timeScale;
            }

            if (angular.magnitude > m_death.m_deathBoneMaxAngular * timeScale)
            {
                angular = angular.normalized * m_death.m_deathBoneMaxAngular * timeScale;
            }
            DeathBone db = new DeathBone(vel, angular);
            m_deathBones.Add(bone, db);

            bone.timeline.rigidbody.velocity = Vector3.zero;
            bone.timeline.rigidbody.angularVelocity = Vector3.zero;
            bone.timeline.rigidbody.component.useGravity = false;
            bone.timeline.rigidbody.useGravity = true;
            bone.timeline.rigidbody.component.WakeUp();
        }

        m_ragdollWakeupComplete = true;
    }

    /// <summary>
    /// Builds cloth colliders from the leg and spine capsules plus 8 pairs of floor-level capsules.
    /// The group follows the pelvis's XZ position every physics step while dead and is destroyed
    /// afterwards.
    /// </summary>
    System.Collections.IEnumerator EnableClothCollision()
    {
        if (m_movement.m_cloth == null)
        {
            yield break;
        }

        float height = 2.0f;
        float radius = 0.25f;

        int countNeeded = 8;

        // 8 / 2 is integer division, so the offset starts at -(0.25 × 4) = -1.0 and rises by 0.25
        // to 0.75 on the last pair.
        float posOffset = -(radius * (countNeeded / 2));

        List<CapsuleCollider> colliders = new List<CapsuleCollider>();

        GameObject colliderGroup = new GameObject("ClothColliderGroup");

        Vector3 pos = transform.position;
        pos.y = 0f;
        colliderGroup.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
        colliderGroup.transform.position = pos;

        //Let the ragdoll collide with the player's clothes
        colliders.Add(m_ik.references.leftCalf.GetComponent<CapsuleCollider>());
        colliders.Add(m_ik.references.leftThigh.GetComponent<CapsuleCollider>());
        colliders.Add(m_ik.references.rightCalf.GetComponent<CapsuleCollider>());
        colliders.Add(m_ik.references.rightThigh.GetComponent<CapsuleCollider>());
        colliders.Add(m_ik.references.spine[1].GetComponent<CapsuleCollider>());

        for (int i = 0; i < countNeeded; ++i)
        {
            CapsuleCollider capsuleZ = colliderGroup.AddComponent<CapsuleCollider>();
            capsuleZ.radius = radius;
            capsuleZ.direction = 0;
            capsuleZ.height = height;
            // A centre at y = -radius puts the top of each capsule at the group's floor height.
            // One capsule of each pair runs along X and is offset in z, and the other runs along Z
            // and is offset in x.
            capsuleZ.center = new Vector3(0.0f, -radius, posOffset);
            colliders.Add(capsuleZ);

            CapsuleCollider capsuleX = colliderGroup.AddComponent<CapsuleCollider>();
            capsuleX.radius = radius;
            capsuleX.direction = 2;
            capsuleX.height = height;
            capsuleX.center = new Vector3(0.0f + posOffset, -radius, 0.0f);
            colliders.Add(capsuleX);

            posOffset += radius;
        }

        m_movement.m_cloth.capsuleColliders = colliders.ToArray();

        while(IsDead)
        {
            Vector3 pelvisPos = m_ik.references.pelvis.transform.position;
            pelvisPos.y = 0.0f;
            colliderGroup.transform.position = pelvisPos;
            yield return new WaitForFixedUpdate();
        }

        Destroy(colliderGroup);
    }

    /// <summary>
    /// Unity trigger path for PlayerDeath objects. It also plays the trigger's sound at the player
    /// on the kill.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerDeath"))
        {
            if (IsDead == false)
            {
                Kill();

                SoundTriggerable sound = other.gameObject.GetComponent<SoundTriggerable>();
                if (sound != null)
                {
                    sound.Play(transform.position);
                }
            }
        }
    }
    
    /// <summary>
    /// Rejects every hit while BulletProof is on, and hits on either arm's upper arm or forearm.
    /// </summary>
    public bool CanHitPlayer(Collider colliderHit)
    {
        if (SROptions.Current.BulletProof) { return false; }
        if (colliderHit.gameObject == m_ik.references.leftUpperArm.gameObject) { return false;  }
        if (colliderHit.gameObject == m_ik.references.leftForearm.gameObject) { return false;  }
        if (colliderHit.gameObject == m_ik.references.rightUpperArm.gameObject) { return false;  }
        if (colliderHit.gameObject == m_ik.references.rightForearm.gameObject) { return false; }
        return true;
    }
}
