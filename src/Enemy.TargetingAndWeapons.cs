/*
 * Handles an enemy's collision reactions, its settling after death, picking targets by sight, and
 * the life cycle of its weapons. Collision events come in through OnCollisionReceived. Debris hits
 * can turn and pin the enemy, fix the debris in place, add to the player's slow-motion resource
 * and pass damage to Hit. After death, ragdoll contacts with walls and floors drive effects
 * instead. Each targeting pass rebuilds m_visibleTargets, sorts it by priority and gives the
 * winner to SetTarget, which advances timers stored in m_attacking. UpdateWeapon counts those
 * timers down, starts reloads and checks switch triggers, while EquipWeapon, DropWeapon and
 * SwitchWeapon change the active weapon group and weapon and reset the shared timers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RootMotion.FinalIK;
using System.Linq;
using System;
using Chronos;

public partial class Enemy : WeaponHolder, CollisionReceiver, IRestOnLevelLeave
{
    /// <summary>
    /// Stationary enemies only pass debris hits on to the debris. Mobile enemies take debris damage
    /// while alive, and once dead react only to wall and floor contacts. Here collider is the
    /// enemy's own collider that was touched, and collision.collider belongs to the other object.
    /// The ref parameter is never reassigned in this method.
    /// </summary>
    void CollisionEnterResponse(Collision collision, ref Collider collider)
    {
        if (m_isStationary)
        {
            if (collision.gameObject.CompareTag("Debris"))
            {
                Debris debris = collision.gameObject.GetComponent<Debris>();
                if (debris != null)
                {
                    // A stationary enemy takes no damage and is not turned, but the debris is
                    // still told which collider it struck. The return then skips all the live and
                    // dead handling below.
                    debris.NotifyHit(this.gameObject, collider);
                }
            }
            return;
        }
        else
        {
            if (!IsDead)
            {
                if (collision.gameObject.CompareTag("Debris"))
                {
                    Debris debris = collision.gameObject.GetComponent<Debris>();

                    // Debris that reports CanDamage as false is ignored entirely, so it neither
                    // sticks nor deals damage nor changes state.
                    if (debris != null && debris.CanDamage)
                    {
                        JoinTo joinTo = debris.GetComponentInChildren<JoinTo>();
                        // Damage is rounded up, so 0.2 becomes 1 and still counts as a hit. Only
                        // debris whose damage is zero or less skips the sticking logic.
                        if (joinTo != null && Mathf.CeilToInt(debris.Damage) > 0)
                        {
                            if (joinTo.EnemyFaceObject)
                            {
                                // Atan2(x, z) gives the yaw of the debris velocity around Y, with
                                // 0° meaning +Z. Adding 180 turns the enemy back toward where the
                                // debris came from. For example, a velocity of (0, 0, 5) gives 0°,
                                // so the enemy snaps to 180° and faces -Z.
                                float direction = Mathf.Atan2(debris.GetComponent<Rigidbody>().velocity.x, debris.GetComponent<Rigidbody>().velocity.z) * Mathf.Rad2Deg;
                                direction += 180;

                                // The snapped yaw is also stored as the desired angle, so the
                                // stored target angle matches the transform.
                                m_desiredAngle = direction;
                                transform.rotation = Quaternion.Euler(0, direction, 0);

                                // A weight of zero stops the aim IK solver from bending the body
                                // toward its aim target after the snap.
                                m_model.m_aimIK.solver.IKPositionWeight = 0;

                                float shiftAmount = 0.0f;
                                // The pushback grows with each object already attached. With
                                // AttachedCount 2 and AttachedOffset 0.3, the enemy is moved 0.9
                                // units back.
                                shiftAmount = (joinTo.AttachedCount + 1) * joinTo.AttachedOffset;

                                // The new spot starts at the point on the debris bounds closest to
                                // the enemy. It then moves against the debris velocity by the
                                // shift amount and keeps the enemy's current height.
                                Vector3 shiftedPosition = collision.collider.ClosestPointOnBounds(this.transform.position);
                                shiftedPosition -= debris.GetComponent<Rigidbody>().velocity.normalized * shiftAmount;
                                shiftedPosition.y = transform.position.y;

                                transform.position = shiftedPosition;

                                m_death.m_canHitWall = false;
                            }
                            // The debris is pinned to a fixed world height when it sticks.
                            if (joinTo.ForceYPosOnStick)
                            {
                                Vector3 debrisPos = debris.transform.position;
                                debrisPos.y = joinTo.YPosOnStick;
                                debris.transform.position = debrisPos;
                            }
                            // Gravity is turned off and the vertical speed is zeroed, so the
                            // debris keeps flying flat. The Chronos Timeline's rigidbody wrapper
                            // is updated too, so both views of the body have gravity off.
                            if (joinTo.DisableGravityOnStick)
                            {
                                Rigidbody selfBody = debris.GetComponent<Rigidbody>();
                                if (selfBody != null)
                                {
                                    selfBody.useGravity = false;
                                    Vector3 selfVel = selfBody.velocity;
                                    selfVel.y = 0;
                                    selfBody.velocity = selfVel;
                                    Timeline selfTimeline = debris.GetComponent<Timeline>();
                                    if (selfTimeline != null)
                                    {
                                        selfTimeline.rigidbody.useGravity = false;
                                    }                           
                                }
                            }
                        }

                        // This runs before Hit, so m_health still holds the value from before the
                        // hit. For example, health 3 with debris damage 2.4 rounds up to 3 and
                        // leaves 0, so it counts as a player kill and adds slow-motion juice.
                        if (debris.Owner == Game.Instance.Player.gameObject && m_death.m_health - Mathf.CeilToInt(debris.Damage) <= 0)
                        {
                            Game.Instance.Player.AddSlowmoJuice();
                            if (Game.Instance.Player.SlowmoActive())
                            {
                                Game.Instance.Player.SlowmoEnemyKill();
                            }
                        }

                        // The reported hit location is the centre of the struck collider's bounds,
                        // not the contact point.
                        Vector3 location = collider.bounds.center;

                        DeathEffectType deathEffectType = debris.GetComponent<DeathEffectType>();
                        Hit(collider, collision.collider, debris.ImpactOverride.ForceVector, location, Mathf.CeilToInt(debris.Damage), deathEffectType);

                        // With EnemyStickToPelvis set, the debris is told it hit the pelvis
                        // collider instead of the part it actually touched.
                        if (joinTo != null && joinTo.EnemyStickToPelvis)
                        {
                            debris.NotifyHit(this.gameObject, m_model.m_pelvis.GetComponent<Collider>());
                        }
                        else
                        {
                            debris.NotifyHit(this.gameObject, collider);
                        }

                        AttachTo attachTo = debris.GetComponent<AttachTo>();
                        // IsDead is checked again because Hit above may have just killed the
                        // enemy. Only a living enemy carrying an enabled AttachTo switches to
                        // Kamikaze.
                        if (attachTo != null && attachTo.enabled && !IsDead)
                        {
                            if (m_movementState.CurrentState != AIState.Kamikaze)
                                m_movementState.CurrentState = AIState.Kamikaze;
                        }
                    }
                }
            }
            else if (collision.gameObject.layer == LayerMask.NameToLayer("Walls"))
            {
                /* ragdoll wall hits */
                var ragdollBody = collider.GetComponent<Rigidbody>();
                // This branch runs only for dead enemies, and only for colliders that have their
                // own Rigidbody, meaning ragdoll parts.
                if (ragdollBody != null)
                {
                    // RagdollWallHitScale is the blend factor for both ranges, and Mathf.Lerp
                    // clamps it to 0..1. For example, a shake range of 0.2–1.0 with a scale of 0.5
                    // gives a shake of 0.6.
                    var hitPercent = RagdollWallHitScale;
                    var shakeAmount = Mathf.Lerp(m_death.m_wallShakeAmount.Min, m_death.m_wallShakeAmount.Max, hitPercent);
                    var rumble = Mathf.Lerp(m_death.m_wallHitRumble.Min, m_death.m_wallHitRumble.Max, hitPercent);

                    // When the scale or the resulting shake is zero, no shake, effect or rumble
                    // object is produced.
                    if (hitPercent > 0 && shakeAmount > 0)
                    {
                        var wallHitEffect = gameObject.GetComponent<HitEffectType>();
                        // Each wall object triggers the effect at most once per enemy: once it is
                        // added to m_wallsHitEffected, later contacts with it are skipped.
                        if (!RagdollHasHitWall(collision.gameObject) && !m_death.m_wallsHitEffected.Contains(collision.gameObject))
                        {
                            m_death.m_wallsHitEffected.Add(collision.gameObject);

                            Game.Instance.Camera.Shake(shakeAmount * .5f, shakeAmount, .1f, rumble, false);

                            // The first contact point places the effect, and the effect faces
                            // opposite to the ragdoll's velocity.
                            Vector3 hitPos = collision.contacts[0].point;
                            Quaternion hitRot = Quaternion.LookRotation(-RagdollVelocity);
                            Singleton<HitEffectManager>.Instance.SpawnHitEffect(wallHitEffect, collision.gameObject.GetComponent<HitEffectType>(), hitPos, hitRot);

                            var rumbleObj = m_death.m_wallRumblePrefab.FastInstantiate(hitPos, Quaternion.identity);
                            // The rumble object is parented under the current level.
                            rumbleObj.transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform);
                        }
                    }
                }
            }
            else if (collision.gameObject.layer == LayerMask.NameToLayer("Floor"))
            {
                // Floor contact counts only when the touching collider belongs to the head bone in
                // the FinalIK references.
                if (m_model != null && m_model.m_ik.references.head == collider.transform)
                {
                    m_model.CorpseHitFloor();
                }
            }
        }
    }

    /// <summary>
    /// Only Enter contacts are acted on; Stay and Exit are accepted and ignored.
    /// </summary>
    public void OnCollisionReceived(CollisionAction action, Collider collider, Collision collision)
    {
        switch (action)
        {
            case CollisionAction.Enter:
                CollisionEnterResponse(collision, ref collider);
                break;

            case CollisionAction.Stay:

                break;

            case CollisionAction.Exit:

                break;
        }

    }

    /// <summary>
    /// Only triggers on the drag-zone layer matter here; they allow the dead enemy to scream. Here
    /// the first parameter is the other collider.
    /// </summary>
    void TriggerStayResponse(Collider collision, Collider collider)
    {
        if (collision.gameObject.layer == s_sharedInfo.dragZoneLayer)
        {
            m_death.m_canScream = true;

            return;
        }
    }

    /// <summary>
    /// Freezes a dead enemy's ragdoll once it has settled. It stops early if the enemy is already
    /// asleep or time is slowed, and waits while the death timer is running, a FixedJoint holds a
    /// part, or anything is burning. When every child body is nearly still, it disables timelines,
    /// colliders, physics helpers, animation and IK, then marks the enemy as sleeping.
    /// </summary>
    public void DeathSleepCheck()
    {
        if (m_death.m_isSleeping)
        {
            return;
        }

        // While the timescale is below 1, for example during slow motion, neither the gravity
        // reset nor the timer countdown happens.
        if (time.timeScale < 1)
            return;

        var rigidbodies = gameObject.GetComponentsInChildren<Rigidbody>();
        foreach (var child in rigidbodies)
        {
            child.useGravity = true;
        }

        // The timer uses the Chronos "Root" clock rather than this enemy's own timeline.
        m_death.m_deathTimer -= Timekeeper.instance.Clock("Root").deltaTime;
        // When the ragdoll component exists but is disabled, the body is not treated as a settling
        // ragdoll and sleep is put off.
        if (
            m_death.m_deathTimer > 0 ||
            m_model == null ||
            (m_model.m_ragdoll != null && !m_model.m_ragdoll.enabled))
            return;

        // A FixedJoint anywhere under the enemy means something is attached, so sleep waits.
        var existingJoint = gameObject.GetComponentInChildren<FixedJoint>();
        if (existingJoint != null)
            return;

        var burnables = gameObject.GetComponentsInChildren<Burnable>();
        foreach (var burnable in burnables)
        {
            if (burnable.IsAlight)
                return;
        }

        var noMotion = true;
        rigidbodies = gameObject.GetComponentsInChildren<Rigidbody>();
        foreach (var child in rigidbodies)
        {
            // A squared speed of 0.1 equals about 0.32 units per second. Any single body moving
            // faster than that keeps the whole enemy awake.
            if (child.velocity.sqrMagnitude > .1f)
            {
                noMotion = false;
                break;
            }
        }

        if (noMotion)
        {
            var timelines = gameObject.GetComponentsInChildren<Timeline>();
            for (int i = 0; i < timelines.Length; i++)
            {
                // Turning off each Timeline and making its body kinematic stops further physics
                // and time-scaling from moving the corpse.
                timelines[i].enabled = false;
                if (timelines[i].rigidbody != null)
                {
                    timelines[i].rigidbody.useGravity = true;
                    timelines[i].rigidbody.isKinematic = true;
                    // Both the Timeline wrapper and the underlying Rigidbody component are made
                    // kinematic.
                    timelines[i].rigidbody.component.isKinematic = true;
                }
            }

            // Stationary enemies keep their colliders enabled after sleeping; only mobile ones
            // have every child collider turned off.
            if (!m_isStationary)
            {
                var colliders = gameObject.GetComponentsInChildren<Collider>();
                for (int i = 0; i < colliders.Length; i++)
                {
                    colliders[i].enabled = false;
                }
            }

            DestructibleBreakCheck[] breaks = GetComponentsInChildren<DestructibleBreakCheck>();
            for(int i = 0; i < breaks.Length; i++)
            {
                breaks[i].enabled = false;
            }

            DontGoThroughThings[] dgtt = GetComponentsInChildren<DontGoThroughThings>();
            for (int i = 0; i < dgtt.Length; i++)
            {
                dgtt[i].enabled = false;
            }

            if (m_model.m_aimTarget != null)
            {
                m_model.m_aimTarget.gameObject.SetActive(false);
            }

            if (m_model.m_animator != null)
            {
                m_model.m_animator.enabled = false;
            }

            if (m_model.m_ik != null)
            {
                m_model.m_ik.enabled = false;
            }

            if (m_model.m_aimIK != null)
            {
                m_model.m_aimIK.enabled = false;
            }

            if (m_model.m_ragdoll != null)
            {
                m_model.m_ragdoll.enabled = false;
            }

            if (m_model.m_recoil != null )
            {
                m_model.m_recoil.enabled = false;
            }

            // The flag is set before Sleep is called, so the next DeathSleepCheck returns at its
            // first check.
            m_death.m_isSleeping = true;

            m_model.Sleep();
        }
    }

    public void UpdateDeath()
    {
        DeathSleepCheck();
    }

    /// <summary>
    /// True only when three things hold: the shoot delay has run out, the time without a target is
    /// still under the alert level's blind-fire duration, and realization is complete. For example,
    /// right after SwitchWeapon sets the blind-fire timer to that duration, this stays false until
    /// SetTarget resets the timer.
    /// </summary>
    public bool IsFiring
    {
        get
        {
            return (m_attacking.m_shootDelayTimer <= 0 && m_attacking.m_blindFireTimer < CurrentAlertLevel.BlindFireDuration && m_attacking.m_realizationTimer >= m_attacking.m_realizationDuration);
        }
    }

    /// <summary>
    /// Every call with a target advances realization and may fire. A change of target is then
    /// handled on its own: it resets the shoot delay or plays voice lines.
    /// </summary>
    public void SetTarget(EnemyTarget target, bool shouldFire)
    {
        EnemyTarget prevTarget = m_target;

        m_target = target;

        if (m_target != null)
        {
            m_lastKnownTargetPosition = m_target.transform.position;

            // Realization builds up by one frame's delta on each call that has a target. Nothing
            // in this file lowers it.
            m_attacking.m_realizationTimer += time.deltaTime;

            if (!m_attacking.m_isReloading)
            {
                // Holding a target restarts the blind-fire window, unless a reload is in progress.
                m_attacking.m_blindFireTimer = 0;
            }

            if (m_attacking.m_realizationTimer >= m_attacking.m_realizationDuration)
            {
                // This runs on every call where the enemy has finished realizing but is not yet
                // ALERT. Each such call picks a new shoot delay and adds 1 to the TimesSeen stat.
                if (m_alertedness != AIAlertLevel.AIAlertLevels.ALERT)
                {
                    m_attacking.m_shootDelay.Randomize();
                    m_attacking.m_shootDelayTimer = m_attacking.m_shootDelay.Value;
                    Singleton<StatsManager>.Instance.GetStat("TimesSeen").IncreaseStat(1f);
                }


                // Only projectile weapons fire from here; melee attacks go through UpdateTarget.
                if (shouldFire && m_attacking.m_activeWeapon is WeaponProjectile)
                    Fire();
            }           
        }

        if (m_target != prevTarget)
        {
            Player player = Game.Instance.Player;

            if (m_target != null)
            {
                // When an ALERT enemy gains a new target, it gets a fresh random shoot delay
                // before firing.
                if (m_alertedness == AIAlertLevel.AIAlertLevels.ALERT)
                {
                    m_attacking.m_shootDelay.Randomize();
                    m_attacking.m_shootDelayTimer = m_attacking.m_shootDelay.Value;
                }

                MaintainAlertedness();
            }
            else if (m_alertedness == AIAlertLevel.AIAlertLevels.ALERT)
            {
                // An ALERT enemy that loses its target plays the lost-player line if the player is
                // alive. If the player is dead, the player's EnemyTarget is assigned directly,
                // skipping the timer logic above.
                if (!player.IsDead)
                {
                    PlayVO(m_voxSet.losePlayer, true);
                }
                else
                {
                    m_target = player.GetComponent<EnemyTarget>();
                }
            }
            else if (m_alertedness == AIAlertLevel.AIAlertLevels.CAUTIOUS)
            {
                PlayVO(m_voxSet.glimpsePlayer, true);
            }
        }
    }

    /// <summary>
    /// Returns whether a flattened ray toward the target finds it, filling allowedObstructions with
    /// whatever was in the way. When the PlayerInvisible debug option is on, the player is never
    /// found and is dropped as the current target. Other targets are still tested normally.
    /// </summary>
    internal bool RaycastCheckForTarget(GameObject target, Vector3 direction, List<GameObject> allowedObstructions)
    {
        if (SROptions.Current.PlayerInvisible)
        {
            if (allowedObstructions != null)
                allowedObstructions.Clear();

            if (target == Game.Instance.Player.gameObject)
            {
                if (m_target != null && m_target.gameObject == Game.Instance.Player.gameObject)
                {
                    SetTarget(null, false);
                }
                return false;
            }
        }

        // The vertical part is removed, so the sight ray is cast horizontally.
        direction.y = 0;

        bool hitGoodObj = false;
        if (CheckVisibilityRaycast(direction, target, true, s_sharedInfo.targetSightSearchMask, s_sharedInfo.enemyMask, allowedObstructions))
        {
            hitGoodObj = true;
        }

        return hitGoodObj;
    }

    void UpdateTargeting()
    {
        if (m_attacking.m_isAiming)
        {
            // While aiming, vision follows the aim: it points from the enemy toward a spot 3 units
            // along AimDir from AimStartPos, flattened to the horizontal plane.
            Vector3 aimTargetPos = AimStartPos + AimDir * 3.0f;

            Vector3 aimDir = aimTargetPos - transform.position;
            aimDir.y = 0;
            aimDir = aimDir.normalized;
            CheckVisionForTargets(aimDir);

        }
        else
        {
            CheckVisionForTargets(transform.forward);
        }
    }

    /// <summary>
    /// Rebuilds m_visibleTargets from the level's target list on every call. It skips null entries
    /// and targets that refuse this enemy, keeps those that pass the field-of-view and raycast
    /// test, then sorts the result by descending priority.
    /// </summary>
    void CalculateSortedTargetList(Vector3 direction)
    {
        List<EnemyTarget> targets = Game.Instance.LevelManager.CurrentLevel.EnemyTargets;
        m_visibleTargets.Clear();
        for(int i = 0; i < targets.Count; i++)
        {
            EnemyTarget target = targets[i];
            if (target == null)
                continue;

            if (!target.CanTarget(this))
                continue;

            // Flattening makes both the angle and range tests horizontal.
            Vector3 targetDir = target.transform.position - transform.position;
            targetDir.y = 0;
            if (FOVThenRaycast(direction, target.gameObject, targetDir, m_visibilityObstructions))
            {
                m_visibleTargets.Add(new VisibilityInfo(target, targetDir, m_visibilityObstructions));
            }
        }

        if (m_visibleTargets.Count > 0)
        {
            // After sorting, index 0 holds the highest-priority visible target. The sort is not
            // stable, so targets with equal priority may come in any order.
            QuicksortVisibilityInfo(m_visibleTargets, 0, m_visibleTargets.Count - 1);
        }
    }

    /// <summary>
    /// An in-place quicksort over elements[left..right] that uses the middle element as the pivot
    /// and SortByPriority as the comparison. For example, priorities [1, 5, 3] end up as [5, 3, 1].
    /// </summary>
    static void QuicksortVisibilityInfo(List<VisibilityInfo> elements, int left, int right)
    {
        int i = left, j = right;
        VisibilityInfo pivot = elements[(left + right) / 2];

        while (i <= j)
        {
            // The two scans stop at elements that belong on the other side of the pivot. The pivot
            // value itself always stops a scan, so neither index runs past the range.
            while (SortByPriority(elements[i], pivot) < 0)
            {
                i++;
            }

            while (SortByPriority(elements[j], pivot) > 0)
            {
                j--;
            }

            if (i <= j)
            {
                // Swap
                VisibilityInfo tmp = elements[i];
                elements[i] = elements[j];
                elements[j] = tmp;

                // Both indices move past the swapped pair. The loop ends once they cross, with
                // left..j and i..right left to sort.
                i++;
                j--;
            }
        }

        // Recursive calls
        if (left < j)
        {
            QuicksortVisibilityInfo(elements, left, j);
        }

        if (i < right)
        {
            QuicksortVisibilityInfo(elements, i, right);
        }
    }

    static int SortByPriority(VisibilityInfo t1, VisibilityInfo t2)
    {
        // Negating CompareTo gives descending order. For example, comparing priority 5 with 3
        // gives 1, which is negated to -1, so 5 is placed first.
        return -t1.target.Priority.CompareTo(t2.target.Priority);
    }

    /// <summary>
    /// Runs in one of two modes. With no target and the blind-fire window used up, it only picks
    /// the top visible target, without firing. Otherwise it grows the blind-fire timer, chooses a
    /// target (handling the player's shift as a special case), calls SetTarget, records where the
    /// target was last seen, and updates the weapon once realization is complete.
    /// </summary>
    void CheckVisionForTargets(Vector3 direction, bool allowFiring = true)
    {
        CalculateSortedTargetList(direction);

        if (m_target == null && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration)
        {
            if (m_visibleTargets.Count > 0)
                SetTarget(m_visibleTargets[0].target, false);
        }
        else
        {
            // SetTarget resets this timer whenever a target is held, so it measures time since a
            // target was last held.
            m_attacking.m_blindFireTimer += time.deltaTime;

            VisibilityInfo selectedTarget = null;
            if(m_target != null && m_target.AlwaysTrack)
            {
                // An AlwaysTrack target is kept even when out of sight. It is wrapped with a null
                // obstruction list, and no visibility test is run.
                selectedTarget = new VisibilityInfo(m_target, m_target.transform.position - transform.position, null);
            }
            else if (m_visibleTargets.Count > 0)
            {
                selectedTarget = m_visibleTargets[0];
            }

            // This holds when the current target is the player and the player has just shifted.
            if (m_target != null && m_target == Game.Instance.Player.EnemyTarget && Game.Instance.Player.JustShifted)
            {
                // When the player has just shifted, the top visible target is used even over an
                // AlwaysTrack choice. It goes to TargetShifted instead of SetTarget.
                if(m_visibleTargets.Count > 0)
                {
                    selectedTarget = m_visibleTargets[0];
                }

                WeaponProjectile proj = m_attacking.m_activeWeapon as WeaponProjectile;
                WeaponMelee melee = m_attacking.m_activeWeapon as WeaponMelee;
                if(proj != null)
                {
                    TargetShifted(selectedTarget, proj);
                }
                else if(melee != null)
                {
                    TargetShifted(selectedTarget, melee);
                }
            }

            else if(selectedTarget != null)
            {
                // Firing is allowed when the target was tracked without an obstruction list and
                // allowFiring is true, or when its obstruction list is empty.
                SetTarget(selectedTarget.target, (allowFiring && selectedTarget.obstructions == null) || selectedTarget.obstructions.Count == 0);
            }
            else
            {
                SetTarget(null, false);
            }

            if (m_target != null)
            {
                m_lastKnownTargetPosition = m_target.transform.position;
                m_lastKnownTargetRot = m_target.transform.rotation;
            }

            // Weapon-specific target updates only start once realization is complete.
            if (m_attacking.m_realizationTimer >= m_attacking.m_realizationDuration)
            {
                WeaponProjectile proj = m_attacking.m_activeWeapon as WeaponProjectile;
                WeaponMelee melee = m_attacking.m_activeWeapon as WeaponMelee;
                if (proj != null)
                {
                    UpdateTarget(selectedTarget, proj);
                }

                else if (melee != null)
                {
                    UpdateTarget(selectedTarget, melee);
                }
            }
        }
    }

    /// <summary>
    /// Runs the cheap angle and range test first and raycasts only if it passes. The target must be
    /// strictly within half of FOVAngle, so a 90° view accepts angles under 45°. Its horizontal
    /// distance must also be below FOVRange for that direction. On failure the obstruction list is
    /// cleared so old entries are not kept.
    /// </summary>
    bool FOVThenRaycast(Vector3 forward, GameObject target, Vector3 direction, List<GameObject> obstructions)
    {
        float targetAngle = Vector3.Angle(direction, forward);
        float halfFovAngle = FOVAngle / 2;

        if (targetAngle < halfFovAngle && direction.magnitude < FOVRange(new Vector2(direction.x, direction.z)))
        {
            return RaycastCheckForTarget(target, direction, obstructions);
        }

        if (obstructions != null)
            obstructions.Clear();
        return false;
    }

    /// <summary>
    /// The same strict angle and range test as FOVThenRaycast but without a raycast, using the
    /// angle and range passed in. A target exactly on the edge fails.
    /// </summary>
    bool FOVCheck(Vector3 forward, Vector3 targetDir, float fovAngle, float fovRange)
    {
        float targetAngle = Vector3.Angle(targetDir, forward);
        float halfFovAngle = fovAngle / 2;

        if (targetAngle < halfFovAngle)
        {
            if (targetDir.magnitude < fovRange)
            {
                return true;
            }
            return false;
        }
        else
            return false;
    }

    /// <summary>
    /// During a reload only the timers run, and weapon switching is skipped.
    /// </summary>
    void UpdateWeapon()
    {
        if (IsDead)
            return;

        if (m_attacking.m_activeWeapon == null)
            return;

        if (m_attacking.m_isReloading)
        {
            CountDownAttackTimers();
            return;
        }
        else
        {
            // The shoot delay counts down only while the laser sight is active. It uses the
            // Chronos "EnemyReaction" clock rather than the enemy's own timeline.
            if(m_attacking.m_isLaserSightActive)
            {
                if (m_target != null)
                {
                    if (m_attacking.m_shootDelayTimer > 0)
                    {
                        m_attacking.m_shootDelayTimer -= Timekeeper.instance.Clock("EnemyReaction").deltaTime;
                    }
                }
                else
                {
                    if (m_attacking.m_shootDelayTimer > 0)
                        m_attacking.m_shootDelayTimer -= Timekeeper.instance.Clock("EnemyReaction").deltaTime;
                }
            }

            CountDownAttackTimers();
        }

        CheckWeaponSwitching();
    }

    void StopAttack()
    {
        WeaponProjectile proj = m_attacking.m_activeWeapon as WeaponProjectile;
        WeaponMelee melee = m_attacking.m_activeWeapon as WeaponMelee;
        if (proj != null)
        {
            StopAttack(proj);
        }

        else if (melee != null)
        {
            StopAttack(melee);
        }
    }

    /// <summary>
    /// Advances the attack, reload and miss timers by the enemy's timeline delta. When the attack
    /// timer crosses zero, the attack ends.
    /// </summary>
    void CountDownAttackTimers()
    {
        if (m_attacking.m_attackTimer > 0)
        {
            m_attacking.m_attackTimer -= time.deltaTime;
            if (m_attacking.m_attackTimer <= 0)
            {
                StopAttack();
            }
        }

        // An idle timer sits at 0, which still passes the >= 0 test. 0 minus delta is at or below
        // 0, so it is reset to 0 and NeedsReload is checked again on every frame.
        if (m_attacking.m_attackReloadTimer >= 0)
        {
            m_attacking.m_attackReloadTimer -= time.deltaTime;
            if (m_attacking.m_attackReloadTimer <= 0)
            {
                m_attacking.m_attackReloadTimer = 0;
                WeaponProjectile proj = m_attacking.m_activeWeapon as WeaponProjectile;
                if (proj != null && proj.NeedsReload)
                {
                    // A reload lasts ReloadTime. When it expires, NeedsReload is checked again,
                    // and the reloading flag clears only once it returns false.
                    m_attacking.m_attackReloadTimer = proj.ReloadTime;
                    if (m_model.m_animator != null)
                    {
                        m_model.m_animator.SetTrigger("Reload");
                        if (OnReloadWeapon != null)
                        {
                            OnReloadWeapon.Invoke();
                        }

                        // The Reload trigger, the OnReloadWeapon event and the SetReloadLength
                        // coroutine all depend on the animator existing. The weapon reload below
                        // happens either way.
                        StartCoroutine(SetReloadLength());
                    }

                    proj.Reload();
                    // Every reload ends with a fresh random delay before the next shot.
                    m_attacking.m_shootDelay.Randomize();
                    m_attacking.m_shootDelayTimer = m_attacking.m_shootDelay.Value;
                    m_attacking.m_isReloading = true;
                }
                else
                {
                    m_attacking.m_isReloading = false;
                }
            }
        }

        if (m_attacking.m_missTimer >= 0)
        {
            m_attacking.m_missTimer -= time.deltaTime;
        }
    }

    /// <summary>
    /// Optionally drops the current group, records the prefab and creates a new group instance,
    /// equips it, and resets the attack timers. It then activates the first primary weapon that can
    /// attack, leaving the movement state unchanged. Stationary enemies always switch the laser
    /// sight on, even when weaponGroup is null.
    /// </summary>
    public void EquipWeapon(WeaponGroup weaponGroup, bool dropPrev = true)
    {
        // Passing false keeps DropWeapon from equipping the default group, which would be replaced
        // right away.
        if (dropPrev)
            DropWeapon(false);

        m_attacking.m_currentWeaponGroupPrefab = weaponGroup;
        if (weaponGroup != null)
        {
            // The prefab itself is kept in m_currentWeaponGroupPrefab, while this new instance is
            // the one that gets equipped.
            m_attacking.m_currentWeaponGroup = Utils.CreateFromPrefab<WeaponGroup>(weaponGroup, weaponGroup.name);
            m_attacking.m_currentWeaponGroup.EquipWeaponGroup(this);

            m_attacking.m_attackReloadTimer = 0;
            m_attacking.m_attackTimer = 0;

            // GetWeapon may return null when no primary weapon can attack, and SwitchWeapon then
            // leaves the enemy without an active weapon.
            SwitchWeapon(GetWeapon(), 0, false);

            WeaponProjectile proj = m_attacking.m_activeWeapon as WeaponProjectile;
            if (proj != null && m_model.m_aimIK != null)
            {
                // The aim IK aims through the projectile weapon's aim transform.
                m_model.m_aimIK.solver.transform = proj.AimTransform;
            }
        }

        if (m_isStationary)
        {
            m_attacking.m_isLaserSightActive = true;

            WeaponProjectile proj = m_attacking.m_activeWeapon as WeaponProjectile;
            if (proj != null)
            {
                proj.IsAiming = m_attacking.m_isLaserSightActive;
            }
        }
    }

    /// <summary>
    /// Returns the dropped object, or null when nothing was held or the group cannot be dropped. A
    /// droppable group is dropped and may then be destroyed, while a group that cannot be dropped
    /// is unequipped and destroyed. Both references are then cleared, and the default group can be
    /// equipped afterwards.
    /// </summary>
    public GameObject DropWeapon(bool equipDefault = true)
    {
        GameObject result = null;
        if (m_attacking.m_currentWeaponGroup == null)
            return result;

        WeaponProjectile proj = m_attacking.m_activeWeapon as WeaponProjectile;
        if (proj != null)
            proj.IsAiming = false;

        if (m_attacking.m_currentWeaponGroup.CanDrop)
        {
            result = m_attacking.m_currentWeaponGroup.Drop(this);
            if (m_attacking.m_currentWeaponGroup.DropThenDeleteGroup)
                Destroy(m_attacking.m_currentWeaponGroup.gameObject);
        }
        else
        {
            m_attacking.m_currentWeaponGroup.UnequipWeaponGroup(this);
            Destroy(m_attacking.m_currentWeaponGroup.gameObject);
        }

        m_attacking.m_currentWeaponGroup = null;
        m_attacking.m_currentWeaponGroupPrefab = null;
        if (m_model.m_aimIK != null)
        {
            m_model.m_aimIK.solver.transform = null;
        }

        if (equipDefault)
        {
            // Passing false for dropPrev stops EquipWeapon from calling back into DropWeapon,
            // since the group has already been cleared.
            EquipWeapon(m_attacking.m_defaultWeaponGroup, false);
        }
        return result;
    }

    public WeaponBase GetWeapon()
    {
        // The current weapon group must be set here, because it is used without a null check.
        // Weapons are tried in PrimaryWeapons order.
        ReadOnlyCollection<WeaponBase> weapons = m_attacking.m_currentWeaponGroup.PrimaryWeapons;
        foreach (var weapon in weapons)
        {
            if (weapon.CanAttack)
            {
                return weapon;
            }
        }

        return null;
    }

    /// <summary>
    /// Lowers the switch cooldown, then checks each trigger of the weapon that was active when the
    /// call began. A trigger with OverrideCooldown ignores the cooldown. Because the array is read
    /// only once, the old weapon's remaining triggers are still checked after a switch, unless the
    /// new cooldown blocks them.
    /// </summary>
    void CheckWeaponSwitching()
    {
        if (m_attacking.m_activeWeapon != null)
        {
            m_attacking.m_weaponSwitchCooldown -= time.deltaTime;

            WeaponBase.WeaponSwitchInfo[] switches = m_attacking.m_activeWeapon.SwitchTriggers;
            for (int i = 0; i < switches.Length; i++)
            {
                WeaponBase.WeaponSwitchInfo switchInfo = switches[i];

                if (m_attacking.m_weaponSwitchCooldown <= 0 || switchInfo.OverrideCooldown)
                {
                    switch (switchInfo.Trigger)
                    {
                        case WeaponBase.WeaponSwitchTrigger.WithinRange:
                            if (m_target != null)
                            {
                                // This distance is measured in full 3D, including height, unlike
                                // the flattened sight checks.
                                float distance = (m_target.transform.position - transform.position).magnitude;
                                if (distance <= switchInfo.Threshold)
                                {
                                    SwitchWeapon(switchInfo.SwitchTo, switchInfo.SwitchbackCooldown);
                                }
                            }
                            break;

                        case WeaponBase.WeaponSwitchTrigger.OutsideRange:
                            if (m_target != null)
                            {
                                float distance = (m_target.transform.position - transform.position).magnitude;
                                if (distance >= switchInfo.Threshold)
                                {
                                    SwitchWeapon(switchInfo.SwitchTo, switchInfo.SwitchbackCooldown);
                                }
                            }
                            break;

                        case WeaponBase.WeaponSwitchTrigger.AfterFiring:
                            if (m_attacking.m_activeWeapon.AttackCount >= switchInfo.Threshold)
                            {
                                SwitchWeapon(switchInfo.SwitchTo, switchInfo.SwitchbackCooldown);
                            }
                            break;

                        case WeaponBase.WeaponSwitchTrigger.OwnerDamaged:
                            // This counts damage taken since the last switch, because SwitchWeapon
                            // resets it to 0.
                            if (m_death.m_damageTakenCurrentWeapon >= switchInfo.Threshold)
                            {
                                SwitchWeapon(switchInfo.SwitchTo, switchInfo.SwitchbackCooldown);
                            }
                            break;

                        case WeaponBase.WeaponSwitchTrigger.Never:
                        default:
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The old weapon is reloaded before being unequipped, so it is full if it is switched back to.
    /// All attack timers are reset, the shoot delay is rerolled, and the switch cooldown is set.
    /// With updateState, a mobile enemy's movement state is then matched to the new weapon type.
    /// </summary>
    void SwitchWeapon(WeaponBase switchTo, float cooldown, bool updateState = true)
    {
        if (m_attacking.m_activeWeapon != null)
        {
            m_attacking.m_activeWeapon.Reload();
            m_attacking.m_activeWeapon.UnequipWeapon(this);
        }
        m_attacking.m_activeWeapon = switchTo;
        if (m_attacking.m_activeWeapon != null)
            m_attacking.m_activeWeapon.EquipWeapon(this);
        m_attacking.m_attackReloadTimer = 0;
        m_attacking.m_isReloading = false;
        m_attacking.m_attackTimer = 0;
        // Setting the blind-fire timer to the full duration makes IsFiring false until SetTarget
        // resets it. If there is no target, CheckVisionForTargets only picks one without firing.
        m_attacking.m_blindFireTimer = CurrentAlertLevel.BlindFireDuration;
        m_attacking.m_shootDelayTimer = m_attacking.m_shootDelay.RandomValue;
        m_attacking.m_weaponSwitchCooldown = cooldown;
        m_death.m_damageTakenCurrentWeapon = 0;

        if (updateState && !m_isStationary)
        {
            // With a projectile weapon, the melee chase and dash states become StandAndFire. With
            // any other weapon, the firing states become Chase. Every other state falls back to
            // Patrol.
            if (m_attacking.m_activeWeapon is WeaponProjectile)
            {
                switch (m_movementState.CurrentState)
                {
                    case AIState.Chase:
                    case AIState.DashWindup:
                    case AIState.Dash:
                    case AIState.DashCooldown:
                        m_movementState.CurrentState = AIState.StandAndFire;
                        break;

                    default:
                        m_movementState.CurrentState = AIState.Patrol;
                        break;
                }
            }
            else
            {
                switch (m_movementState.CurrentState)
                {
                    case AIState.StandAndFire:
                    case AIState.ApproachAndFire:
                    case AIState.RetreatAndFire:
                        m_movementState.CurrentState = AIState.Chase;
                        break;

                    default:
                        m_movementState.CurrentState = AIState.Patrol;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Inspector-tuned values for field of view, searching and investigating.
    /// </summary>
    [Serializable]
    public class Searching
    {
        public float m_fovAngle;
        public float m_fovRangeV;
        public float m_fovRangeH;
        public float m_seenFovAngle;
        /// <summary>
        /// Data serialized under the name m_seenFovRange is loaded into this field.
        /// </summary>
        [FormerlySerializedAs("m_seenFovRange")]
        public float m_seenFOVRangeH;
        public float m_seenFOVRangeV = 4.0f;
        /// <summary>
        /// Unity does not serialize this field, so it always starts at 10 and cannot be changed in
        /// the inspector.
        /// </summary>
        [NonSerialized]
        public float m_rotSpeed = 10;
        public float m_investigateTime = 8;
        [SerializeField]
        [Range(0, 1)]
        public float m_chanceToKnowPlayerPosition = .2f;
        public float m_searchRadius = 4.0f;
        public float m_maxAlarmDistance = 5.0f;

        public GameObject m_closeHearingRange;
        public float m_blindChaseTime = 4.0f; //how long should they chase toward the player's last known position if it's within the blind chase FOV?
        public bool m_ignoreNoise;

        public float m_acceptableWaypointDistance = 0.2f; // how close should the AI get to their current Waypoint before considering it "arrived"
    }

    [Serializable]
    public partial class DodgeValues
    {
        public LineRenderer m_trail;
        public ParticleSystem m_dashParticle;
        public int m_damageTrigger;
        [NonSerialized]
        public Vector3 m_dashOrigin;
        [NonSerialized]
        public Vector3 m_dashDest;

        [Tooltip("Distance to jump when dodging backwards. Does not do back dodge if this is 0."), FormerlySerializedAs("m_backDodgeDist")]
        public float m_dodgeDist;
        [NonSerialized]
        public float m_dodgeCooldownTimer;

        [NonSerialized]
        public bool m_wantsDodgeAfterStun;
    }
}
