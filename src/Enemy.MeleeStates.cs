/*
 * Runs several AI movement states of an enemy, above all the melee dash cycle: windup, dash,
 * cooldown, then chase. Kamikaze, chase, stationary firing, forced aiming and approach are handled
 * alongside it. Each state has an entry (To…), a per-frame (…Update) and an exit (…Exit) method,
 * and they move between states by writing m_movementState.CurrentState. UpdateTarget sends a
 * target-holding enemy into DashWindup or Chase. The windup turns toward the target and then
 * switches to Dash. ToDash works out the dash length and velocity, spawns FX and starts the weapon
 * attack. DashUpdate pushes the rigidbody until that length is covered, and StopAttack hands over
 * to DashCooldown, which counts down and returns to Chase. m_waitTimer is shared by these states:
 * it counts up in windup and dash and down in cooldown. The m_attacking fields carry the dash data
 * from ToDash to DashUpdate, NotifyHit and the animation callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using Chronos;
using DarkTonic.MasterAudio;
using UnityEngine;

public partial class Enemy : WeaponHolder, CollisionReceiver, IRestOnLevelLeave {

    /// <summary>
    /// Fades the dodge trail's alpha to zero over m_trailFadeTime on the timeline's clock, then
    /// disables it. For example, with a 0.5 s fade, alpha is halved after 0.25 s. A fade time of
    /// zero skips the loop and disables the trail at once.
    /// </summary>
    IEnumerator DodgeTrailFade() {
        if (m_dodging.m_trail != null) {
            float trailFadeTimer = 0f;
            while (trailFadeTimer < m_dodging.m_trailFadeTime) {
                trailFadeTimer += time.deltaTime;
                float progress = trailFadeTimer / m_dodging.m_trailFadeTime;
                Color lineStartCol = Color.Lerp(m_dodging.m_trailBeginColour, new Color(m_dodging.m_trailBeginColour.r, m_dodging.m_trailBeginColour.g, m_dodging.m_trailBeginColour.b, 0f), progress);
                Color lineEndCol = Color.Lerp(m_dodging.m_trailEndColour, new Color(m_dodging.m_trailEndColour.r, m_dodging.m_trailEndColour.g, m_dodging.m_trailEndColour.b, 0f), progress);
                m_dodging.m_trail.SetColors(lineStartCol, lineEndCol);
                yield return null;
            }
            m_dodging.m_trail.enabled = false;
        }
        else {
            yield break;
        }
    }

    /// <summary>
    /// Entering kamikaze forces the ALERT level and alerted speed. It then picks a destination and
    /// resumes the agent, which other states such as ToDashWindup and ToDashCooldown leave stopped.
    /// </summary>
    private void ToKamikaze() {
        if (m_nav != null) {
            ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);
            time.navMeshAgent.speed = CurrentAlertLevel.AlertedMoveSpeed;
            
            // no target: head off in a random direction
            if (m_target == null) {
                // A random integer goes straight into Sin and Cos, which gives a unit vector on
                // the XZ plane. Scaling it by 100 puts the destination far away.
                int Rand = Random.Range(0, 360);
                Vector3 Dir = new Vector3(Mathf.Sin(Rand), 0f, Mathf.Cos(Rand));
                Dir *= 100f;
                m_nav.SetDestination(transform.position + Dir);
            }
            else {
                m_nav.SetDestination(m_lastKnownTargetPosition);
            }

            m_nav.Resume();
        }
    }
    /// <summary>
    /// Each frame this retargets to the first entry CalculateSortedTargetList leaves in
    /// m_visibleTargets, or to none. With no target it steers toward the nearest live enemy that
    /// passes FOVThenRaycast. If there is none, it wanders 5 units in a random direction each time
    /// the current destination is reached within 0.1.
    /// </summary>
    private void KamikazeUpdate() {
        CalculateSortedTargetList(transform.forward);
        if (m_visibleTargets.Count > 0) {
            SetTarget(m_visibleTargets[0].target, false);
        }
        else {
            SetTarget(null, false);
        }
        if (m_target == null) {
            Vector3 dist = new Vector3();

            List<Enemy> Enemies = Singleton<Game>.Instance.LevelManager.CurrentLevel.LiveEnemies;
            // The capacity is preset to the enemy count, but only enemies that pass the view check
            // are added.
            List<KeyValuePair<Enemy, float>> enemyDist = new List<KeyValuePair<Enemy, float>>(Enemies.Count);
            for (int i = 0; i < Enemies.Count; i++) {
                if (FOVThenRaycast(transform.forward, Enemies[i].gameObject, transform.forward, null)) {
                    dist = Enemies[i].transform.position - transform.position;
                    enemyDist.Add(new KeyValuePair<Enemy, float>(Enemies[i], dist.magnitude));
                }
            }

            if (enemyDist.Count > 0) {
                // This sorts by ascending distance so index 0 is the nearest. For example,
                // distances 4 and 2.5 put the 2.5 entry first.
                enemyDist.Sort((a, b) => a.Value.CompareTo(b.Value));
                m_nav.SetDestination(enemyDist[0].Key.transform.position);
            }
		    else if (HasReachedDestination(out dist, 0.1f)) {
                int Rand = Random.Range(0, 360);
                Vector3 Dir = new Vector3(Mathf.Sin(Rand), 0f, Mathf.Cos(Rand));
                Dir *= 5f;
                m_nav.SetDestination(transform.position + Dir);
            }
        }
        else {
            m_nav.SetDestination(m_target.transform.position);
            
        }
        // The yaw follows the agent's desired velocity but turns at most m_rotSpeed * deltaTime
        // per frame. For example, 180 at 0.02 s allows 3.6 degrees.
        float yAngle = Mathf.MoveTowardsAngle(transform.rotation.eulerAngles.y, Mathf.Atan2(m_nav.desiredVelocity.x, m_nav.desiredVelocity.z) * Mathf.Rad2Deg, m_searching.m_rotSpeed * time.deltaTime);
        transform.rotation = Quaternion.Euler(0f, yAngle, 0f);
    }

    private void KamikazeExit(AIState nextState) { }

    /// <summary>
    /// Dead is treated as a terminal state, so any transition out of it is logged as an error.
    /// </summary>
    private void DeadExit(AIState toState) {
        Debug.LogError("Trying to leave death movement state to " + toState.ToString());
    }

    /// <summary>
    /// Freezes the enemy for the windup. Velocity is zeroed, the path is cleared and the body is
    /// made kinematic so physics cannot shove it while it aims.
    /// </summary>
    void ToDashWindup() {
        m_waitTimer = 0f;
        time.rigidbody.velocity = Vector3.zero;
        if (m_nav != null) {
            m_nav.ResetPath();
            m_nav.Stop();
        }
        time.rigidbody.isKinematic = true;
        ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);
        m_attacking.m_isAiming = true;
        // Flipping LeftAttack makes successive attacks alternate hands. ToDash and
        // AttackAnimComplete read this flag to choose left or right FX.
        m_model.m_animator.SetBool("LeftAttack", !m_model.m_animator.GetBool("LeftAttack"));
        m_model.m_animator.SetBool("Windup", true);
    }

    /// <summary>
    /// Turns toward the target at the weapon's AimRotSpeed and keeps the aim target in front. After
    /// m_dashWarmUpTime of accumulated time it switches to Dash. The dodge cooldown keeps ticking
    /// during the windup.
    /// </summary>
    void DashWindupUpdate() {
        WeaponMelee melee = (m_attacking.m_activeWeapon as WeaponMelee);
        if (melee == null) { return; }

        m_dodging.m_dodgeCooldownTimer -= time.deltaTime;

        UpdateTargeting();
        time.rigidbody.velocity = Vector3.zero;
        m_waitTimer += time.deltaTime;
        Vector3 dir = m_lastKnownTargetPosition - transform.position;
        // A visible target's live position takes priority over the last known position.
        if (m_target != null) { dir = m_target.transform.position - transform.position; }
        dir.y = 0f;
        float desiredAngle = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        desiredAngle = Mathf.MoveTowardsAngle(transform.eulerAngles.y, desiredAngle, m_attacking.m_activeWeapon.AimRotSpeed * time.deltaTime);
        transform.eulerAngles = new Vector3(0f, desiredAngle, 0f);
        m_model.m_aimTarget.position = AimStartPos + transform.forward.normalized * 3;
        if (m_waitTimer >= m_attacking.m_dashWarmUpTime) {
            m_movementState.CurrentState = AIState.Dash;
        }
    }

    /// <summary>
    /// Aiming and the Windup flag are kept when going on into Dash, because ToDash clears Windup
    /// and DashExit clears aiming.
    /// </summary>
    void DashWindupExit(AIState nextState) {
        if (nextState != AIState.Dash) {
            m_attacking.m_isAiming = false;
            m_model.m_animator.SetBool("Windup", false);
        }
    }
    void ToDash() {
        WeaponMelee melee = (m_attacking.m_activeWeapon as WeaponMelee);
        if (melee == null) { return; }
        m_nav.ResetPath();
        m_nav.Stop();
        time.rigidbody.isKinematic = false;
        Vector3 velocity = time.rigidbody.velocity;
        Vector3 dir = m_lastKnownTargetPosition - transform.position;
        dir.y = 0f;
        // The vector keeps the distance to the last known target position but points along the
        // current facing. The dash therefore goes where the windup aimed. For example, a target 6
        // units away off to the side gives a 6-unit dash straight ahead.
        dir = transform.forward * dir.magnitude;
        Collider collider = gameObject.GetComponent<Collider>();
        Vector2 size = new Vector2(collider.bounds.extents.x, collider.bounds.extents.z);
        // A quarter of the collider's XZ extent diagonal is taken off the distance. For example,
        // extents 0.5 and 0.5 give about 0.177, so 6 units becomes about 5.82.
        float radius = size.magnitude * 0.25f;
        m_attacking.m_attackDistNeeded = Mathf.Max(0f, dir.magnitude - radius);
        // Weapons that may hit more than once, or that set MissAlwaysFullDist, always dash the
        // full MissDashDist.
        if (!melee.HitOncePerAttack || melee.MissAlwaysFullDist) {
            m_attacking.m_attackDistNeeded = melee.MissDashDist;
        }
        // Caps the dash at MissDashDist. For example, 5.82 with a MissDashDist of 4 becomes 4.
        m_attacking.m_attackDistNeeded = Mathf.Min(m_attacking.m_attackDistNeeded, melee.MissDashDist);
        
        // A positive length means a normal dash at AutoTargetDashSpeed. Zero, meaning the target
        // is inside the radius or MissDashDist is 0, goes to CalculateMiss instead. CalculateMiss
        // overwrites the MissDashDist written here with its sphere-cast result.
        if (m_attacking.m_attackDistNeeded > 0) {
            m_attacking.m_attackStartPos = transform.position;
            dir.Normalize();
            velocity = dir * melee.AutoTargetDashSpeed;
            m_model.m_animator.SetBool("Missed", false);
        }
        else {
            m_attacking.m_attackDistNeeded = melee.MissDashDist;
            m_attacking.m_attackStartPos = transform.position;
            // CalculateMiss changes velocity only when the clear distance exceeds the collider
            // radius. Otherwise the velocity read from the rigidbody above is kept.
            CalculateMiss(melee, dir, ref velocity);
            m_model.m_animator.SetBool("Missed", true);
        }

        //play anims
        m_model.m_animator.SetBool("Missed", true);
        // The miss timer is primed here. NotifyHit zeroes it, so AttackAnimComplete treats a
        // still-positive timer as a miss.
        m_attacking.m_missTimer = melee.MissDelay;
        // DashUpdate reapplies this stored direction every frame.
        m_attacking.m_attackDir = velocity.normalized;
        // For example, with AutoTargetCloseHitRange 1.5, a 4-unit dash plays "Attack" and a 1-unit
        // dash plays "CloseAttack".
        if (m_attacking.m_attackDistNeeded > melee.AutoTargetCloseHitRange) {
            m_model.m_animator.SetBool("Attack", true);
        }
        else {
            m_model.m_animator.SetBool("CloseAttack", true);
        }

        GameObject attackFX;
        if (m_model.m_animator.GetBool("LeftAttack")) {
            attackFX = melee.AutoTargetFXLeft;
        }
        else {
            attackFX = melee.AutoTargetFXRight;
        }

        //play special effect
        if (attackFX != null && !m_model.m_animator.GetBool("CloseAttack")) {
            // calc FX spawn position
            Vector3 pos = transform.position + transform.forward.normalized * melee.AutoTargetFXOffset;
            // The FX height is fixed at 0.5 in world space, whatever the enemy's height.
            pos.y = 0.5f;
            GameObject fx = null;
            //spawn attack indicator FX
            // test if we got a (pooled) gameobject
            if (attackFX.GetComponent<PooledObject>() != null) {
                // Prefabs carrying PooledObject come from the pool via FastInstantiate. Others are
                // instantiated normally.
                fx = attackFX.gameObject.FastInstantiate(pos, transform.rotation);
            }
            else {
                // otherwise use blunt hammer
                fx = (Instantiate(attackFX, pos, transform.rotation)) as GameObject;
            }

            if (fx != null && melee.AutoTargetFXIsChild) {
                fx.transform.SetParent(transform, true);
            }

            // see if we could spawn the FX - seems to be needed since instantiate could fail
            if (fx != null) {
                // The effect is placed under the current level's transform.
                fx.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
                

                // put all chronos timelines in children on the enemy clock
                var timelines = fx.GetComponentsInChildren<Chronos.Timeline>();

                // Putting every Chronos timeline on the "Enemies" global clock makes time effects
                // on enemies also slow or speed the spawned FX.
                foreach (var tl in timelines) {
                    tl.globalClockKey = "Enemies";
                }
            }
        }

        // end windup
        m_model.m_animator.SetBool("Windup", false);

        // The dash velocity is applied only now, after the body was made non-kinematic at the
        // start of this method.
        time.rigidbody.velocity = velocity;

        // A zero delay starts the weapon's attack immediately. Otherwise any pending delayed
        // attack is stopped first, so only one can be outstanding.
        if (m_attacking.m_dashAttackDelay == 0) {
            melee.ToAttack();
		}
		else {
			if (m_dashAttackDelayed != null) {
				StopCoroutine (m_dashAttackDelayed);
			}

			m_dashAttackDelayed = DashAttackDelayed (m_attacking.m_dashAttackDelay);

			StartCoroutine (m_dashAttackDelayed);
		}
        if (m_target != null) {
            m_attacking.m_weaponTarget = m_target.gameObject;
        }
        else {
            m_attacking.m_weaponTarget = null;
        }
        m_attacking.m_attackTimer = melee.AttackTime;
        m_attacking.m_attackReloadTimer = melee.AttackCooldown;
        // MissDelay is stored as the cooldown length. StopAttack copies it into m_waitTimer when
        // it switches to DashCooldown.
        m_attacking.m_nextDashCooldownTime = melee.MissDelay;
        // Both trail vertices start at the collider centre. DashUpdate then moves vertex 1 each
        // frame, so the line stretches from the dash start to the current position.
        if (m_attacking.m_trail != null) {
            m_attacking.m_trail.enabled = true;
            m_attacking.m_trail.SetVertexCount(2);
            Collider collider1 = GetComponent<Collider>();
            m_attacking.m_trail.SetPositions(new Vector3[] { collider1.bounds.center, collider1.bounds.center });
            m_attacking.m_trail.SetColors(m_attacking.m_trailBeginColour, m_attacking.m_trailEndColour);
        }
        if (m_attacking.m_dashParticle != null) {
            m_attacking.m_dashParticle.Play();
        }
        m_waitTimer = 0f;
    }

	/// <summary>
	/// After the delay the attack fires only if the enemy is still dashing with a melee weapon, so
	/// leaving Dash early cancels the hit. WaitForSeconds runs on Unity's scaled time, not on this
	/// enemy's Chronos timeline.
	/// </summary>
	IEnumerator DashAttackDelayed(float delay) {
		yield return new WaitForSeconds (delay);

		if (m_movementState.CurrentState != AIState.Dash) {
			yield break;
		}
		
		WeaponMelee melee = (m_attacking.m_activeWeapon as WeaponMelee);
		if (melee == null) {
			yield break;
		}
		
		melee.ToAttack ();
	}

    /// <summary>
    /// Keeps the dash going each frame and ends it through StopAttack when the weapon is no longer
    /// melee, after 3.5 s, or once the needed distance is covered.
    /// </summary>
    void DashUpdate() {
        WeaponMelee melee = (m_attacking.m_activeWeapon as WeaponMelee);
        if (melee == null) {
            StopAttack();
            return;
        }

        m_waitTimer += time.deltaTime;
        if (m_waitTimer >= 3.5f) {
            StopAttack();
            return;
        }
        if (m_attacking.m_trail != null) {
            Collider collider1 = GetComponent<Collider>();
            m_attacking.m_trail.SetPosition(1, collider1.bounds.center);
        }

        Vector3 velocity = time.rigidbody.velocity;
        // Velocity is overwritten every frame with the fixed dash speed, so collisions and drag
        // cannot slow the dash.
        velocity = m_attacking.m_attackDir.normalized * melee.AutoTargetDashSpeed;
        time.rigidbody.velocity = velocity;
        // When the needed distance is zero, for example after NotifyHit, this check is skipped.
        // Only the 3.5 s cap or an outside StopAttack then ends the dash.
        if (m_attacking.m_attackDistNeeded > 0) {
            Vector3 attackMag = transform.position - m_attacking.m_attackStartPos;
            float attackDist = attackMag.magnitude;
            // For example, a start at (0,0,0) and a position of (3,0,4) give 5. With 4 needed, the
            // dash stops.
            if (attackDist >= m_attacking.m_attackDistNeeded) {
                time.rigidbody.velocity = Vector3.zero;
                StopAttack();
            }
        }
    }

    /// <summary>
    /// Leaving the dash starts the attack trail fade coroutine.
    /// </summary>
    void DashExit(AIState nextState) {
        m_attacking.m_isAiming = false;
        if (m_attacking.m_trail != null) {
            StartCoroutine(AttackTrailFade());
        }
    }

    /// <summary>
    /// Zeroes m_waitTimer. StopAttack assigns the cooldown length to m_waitTimer after its state
    /// change.
    /// </summary>
    void ToDashCooldown() {
        m_waitTimer = 0f;
        m_attacking.m_isAiming = false;
        m_nav.ResetPath();
        m_nav.Stop();
    }

    /// <summary>
    /// Holds the body still while m_waitTimer counts down, then returns to Chase. For example, a
    /// MissDelay of 0.8 gives 0.8 s of standing still.
    /// </summary>
    void DashCooldownUpdate() {
        m_waitTimer -= time.deltaTime;
        time.rigidbody.velocity = Vector3.zero;
        time.rigidbody.angularVelocity = Vector3.zero;
        m_dodging.m_dodgeCooldownTimer -= time.deltaTime;
        if (m_waitTimer <= 0f) {
            m_movementState.CurrentState = AIState.Chase;
        }
    }

    void DashCooldownExit(AIState nextState) {

    }

    /// <summary>
    /// The body goes kinematic so only the nav agent moves it. The alert level is raised only when
    /// arriving from another state, not on a re-entry into Chase.
    /// </summary>
    void ToChase() {
        if (m_nav != null) {
            time.navMeshAgent.speed = CurrentAlertLevel.AlertedMoveSpeed;
            m_nav.Resume();
        }
        time.rigidbody.isKinematic = true;
        if (m_movementState.PreviousState != AIState.Chase) {
            ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);
        }
    }

    /// <summary>
    /// Keeps the path on the last known target position and turns toward the agent's actual
    /// velocity at m_rotSpeed. With no target it places or moves the investigate ghost at the last
    /// known position and rotation.
    /// </summary>
    void ChaseUpdate() {
        m_dodging.m_dodgeCooldownTimer -= time.deltaTime;

        // keep updating information about the target we are chasing
        UpdateTargeting();

        if (m_target != null) {
            if (m_nav != null) {
                m_nav.SetDestination(m_lastKnownTargetPosition);
                time.navMeshAgent.speed = CurrentAlertLevel.AlertedMoveSpeed;
            }
            m_desiredAngle = Mathf.Atan2(m_nav.velocity.x, m_nav.velocity.z) * Mathf.Rad2Deg;
            float yAngle = Mathf.MoveTowardsAngle(transform.eulerAngles.y, m_desiredAngle, m_searching.m_rotSpeed * time.deltaTime);
            transform.rotation = Quaternion.Euler(0f, yAngle, 0f);

        }
        else {
            CreateOrUpdateInvestigateGhost(m_lastKnownTargetPosition, m_lastKnownTargetRot);
        }
    }

    /// <summary>
    /// On leaving Chase, the agent drops back to the relaxed speed.
    /// </summary>
    void ChaseExit(AIState nextState) {
        if (m_nav != null) {
            time.navMeshAgent.speed = CurrentAlertLevel.RelaxedMoveSpeed;
        }
    }


    /// <summary>
    /// Idles the weapon, records it as the last active weapon and drops it when it is empty. If the
    /// enemy is dashing, this also switches to DashCooldown, stops the body and sets the cooldown
    /// from m_nextDashCooldownTime.
    /// </summary>
    void StopAttack(WeaponMelee weapon) {
        if (weapon != null) {
            m_attacking.m_lastActiveWeapon = weapon;
            weapon.ToIdle();
            if (weapon.IsEmpty) {
                DropWeapon(true);
            }
        }
        m_attacking.m_attackDistNeeded = 0f;
        if (m_movementState.CurrentState == AIState.Dash) {
            m_movementState.CurrentState = AIState.DashCooldown;
            time.rigidbody.velocity = Vector3.zero;
            m_attacking.m_attackDistNeeded = 0f;
            m_waitTimer = m_attacking.m_nextDashCooldownTime;
        }
    }
    /// <summary>
    /// Clears Attack once the animation has begun, so the animator does not start it again.
    /// </summary>
    public void AttackAnimStarted() {
        m_model.m_animator.SetBool("Attack", false);
    }

    /// <summary>
    /// A miss timer still above zero means NotifyHit never ran for this swing. In that case the
    /// miss animation is started, its speed is fitted, and the miss sound and side-matched FX are
    /// spawned.
    /// </summary>
    public void AttackAnimComplete() {

        WeaponMelee melee = (m_attacking.m_activeWeapon as WeaponMelee);

        if (melee == null) { return; }

        m_model.m_animator.SetBool("Attack", false);
        if (m_attacking.m_missTimer > 0f) {
            m_model.m_animator.SetBool("Missed", true);
            StartCoroutine(SetMissAnimLength());

            // attack missed fx + sound
            Transform handEffect;
            GameObject attackFX;
            if (m_model.m_animator.GetBool("LeftAttack")) {
                handEffect = m_model.m_ik.references.leftHand;
                attackFX = melee.MissFXLeft;
            }
            else {
                handEffect = m_model.m_ik.references.rightHand;
                attackFX = melee.MissFXRight;
            }


            if (attackFX != null && m_attacking.m_activeWeapon != null) {
                // calc FX spawn position
                Vector3 pos = transform.position + transform.forward.normalized * melee.MissFXOffset;
                // As in ToDash, the miss FX sits at a fixed world height of 0.5.
                pos.y = 0.5f;

                // make impact sound
                MasterAudio.PlaySound3DAtTransformAndForget(m_attacking.m_activeWeapon.MissSFX, handEffect);

                GameObject effect = null;
                // test if we got a (pooled) gameobject
                if (attackFX.GetComponent<PooledObject>() != null) {
                    effect = attackFX.gameObject.FastInstantiate(pos, transform.rotation);
                }
                else {
                    // otherwise use blunt hammer
                    effect = (Instantiate(attackFX, pos, transform.rotation)) as GameObject;
                }

                // see if we could spawn the effect - seems to be needed since instantiate could fail
                if (effect != null) {
                    effect.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);

                    // put all chronos timelines in children on the enemy clock

                    var timelines = effect.GetComponentsInChildren<Chronos.Timeline>();

                    foreach (var tl in timelines) {
                        tl.globalClockKey = "Enemies";
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears CloseAttack so the close attack does not repeat.
    /// </summary>
    public void CloseAttackAnimComplete() {
        m_model.m_animator.SetBool("CloseAttack", false);
    }

    public void MissAnimComplete() {
    }


    /// <summary>
    /// Waits until the next clip on animator layer 0 is "puncherMiss", and gives up if the miss
    /// timer runs out first. It then sets MissSpeedOverride so the clip fits into the remaining
    /// miss time, never below 1. For example, a 1.2 s clip with 0.6 s left gives 2, and with 2 s
    /// left gives 1.
    /// </summary>
    IEnumerator SetMissAnimLength() {
        if (m_model.m_animator == null) {
            yield break;
        }

        AnimatorClipInfo[] clipInfos = m_model.m_animator.GetNextAnimatorClipInfo(0);
        while ((clipInfos.Length <= 0 || clipInfos[0].clip.name != "puncherMiss")) {
            if (m_attacking.m_missTimer <= 0f) {
                yield break;
            }
            yield return null;
            clipInfos = m_model.m_animator.GetNextAnimatorClipInfo(0);
        }
        if (m_attacking.m_missTimer <= 0f) {
            yield break;
        }

        m_model.m_animator.SetFloat("MissSpeedOverride", Mathf.Max(1f, clipInfos[0].clip.length / m_attacking.m_missTimer));
    }

    /// <summary>
    /// Sphere-casts from 0.5 above the start, along dir, with half the capsule radius, up to
    /// MissDashDist. It checks against the Walls, NoBullet and TargetableDestructible layers to
    /// find how far the miss dash can travel.
    /// </summary>
    void CalculateMiss(WeaponMelee weapon, Vector3 dir, ref Vector3 velocity) {
        m_attacking.m_missTimer = weapon.MissDelay;
        m_attacking.m_attackDistNeeded = weapon.MissDashDist;
        m_attacking.m_attackStartPos = transform.position;
        m_attacking.m_weaponTarget = null;
        Collider collider = gameObject.GetComponent<Collider>();
        Vector2 size = new Vector2(collider.bounds.extents.x, collider.bounds.extents.z);
        float radius = size.magnitude;
        GameObject obj = null;
        LayerMask layerMask = (LayerMask)LayerMask.GetMask(new string[] { "Walls", "NoBullet", "TargetableDestructible" });
        m_attacking.m_attackDistNeeded = CheckDistance(m_attacking.m_attackStartPos + new Vector3(0f, 0.5f, 0f), dir, GetComponent<CapsuleCollider>().radius / 2f, weapon.MissDashDist, layerMask, ref obj);
        // The dash velocity is set only if the clear distance exceeds the full XZ extent diagonal,
        // not the quarter used in ToDash. For example, a radius of 0.707 and a hit at 0.5 leave
        // velocity unchanged.
        if (m_attacking.m_attackDistNeeded > radius) {
            velocity = dir * weapon.AutoTargetDashSpeed;
            if (obj != null) {
                // When something was hit, the dash stops 0.33 short of it, clamped at zero.
                m_attacking.m_attackDistNeeded = Mathf.Max(0f, m_attacking.m_attackDistNeeded - 0.33f);
            }
        }

        bool attackMissed = false;
        if (obj != null) {
            Destructible de = obj.GetComponent<Destructible>();
            if (de != null && weapon != null) {
                // This tests whether the weapon's layer bit is in MaxDamageLayers. For example,
                // layer 9 checks bit 512.
                if ((de.MaxDamageLayers.value & 1 << weapon.gameObject.layer) == 1 << weapon.gameObject.layer) {
                    attackMissed = true;
                }
                else if (de.DontDestroy) {
                    attackMissed = false;
                }
                else if (de.Health <= weapon.Damage) {
                    attackMissed = true;
                }
            }
        }
        if (attackMissed) {
            m_attacking.m_attackDistNeeded = weapon.MissDashDist;
        }
    }

    /// <summary>
    /// Returns the sphere-cast hit distance and the hit object, or the full range with obj
    /// unchanged when nothing is hit.
    /// </summary>
    float CheckDistance(Vector3 pos, Vector3 dir, float radius, float range, LayerMask searchMask, ref GameObject obj) {
        RaycastHit hit = new RaycastHit();
        if (Physics.SphereCast(pos, radius, dir, out hit, range, (int)searchMask)) {
            obj = hit.collider.gameObject;
            return hit.distance;
        }
        else
            return range;
    }


    /// <summary>
    /// Stops the dash motion and plays the hit sound, hit effect and weapon shake. It zeroes the
    /// miss timer so AttackAnimComplete skips the miss, and ends the attack for one-hit weapons or
    /// when there is no active weapon.
    /// </summary>
    public override void NotifyHit(WeaponBase weapon, GameObject struck) {
        Vector3 pos;
        if (struck.CompareTag("Player")) {
            // For the player, the effect goes 0.5 ahead of the enemy at the weapon holder's
            // height. Other objects use the point on the weapon collider's bounds closest to the
            // struck object.
            pos = transform.position + transform.forward * 0.5f;
            pos.y = m_model.m_weaponHolderRoot.position.y;
        }
        else {
            Collider collider = weapon.GetComponent<Collider>();
            pos = collider.ClosestPointOnBounds(struck.transform.position);
        }

        time.rigidbody.velocity = Vector3.zero;
        // A zero distance turns off DashUpdate's distance check.
        m_attacking.m_attackDistNeeded = 0f;

        // make impact sound
        MasterAudio.PlaySound3DAtVector3AndForget(weapon.HitSFX, pos);

        // hit fx
        HitEffectType hitType = weapon.GetComponent<HitEffectType>();
        Singleton<HitEffectManager>.Instance.SpawnHitEffect(hitType, 
            struck.GetComponent<HitEffectType>(), 
            pos, 
            weapon.transform.rotation);

        if (m_attacking.m_activeWeapon != null) {
            m_attacking.m_activeWeapon.HitShake();
        }
        m_model.m_animator.SetBool("Missed", false);
        m_attacking.m_missTimer = 0f;
        if (m_attacking.m_activeWeapon == null || m_attacking.m_activeWeapon.HitOncePerAttack) {

            StopAttack();
        }
    }

    #region Line of Sight
    /// <summary>
    /// With no target, it sets the investigate ghost unless the enemy is dashing or cooling down.
    /// With a target, it raises ALERT, playing the see-player line only on the change. Outside the
    /// windup, dash, cooldown and dodge states, an auto-targeting weapon then chooses DashWindup or
    /// Chase.
    /// </summary>
    void UpdateTarget(VisibilityInfo priorityTarget, WeaponMelee weapon) {
        if (weapon == null) { return; }
        if (m_target == null) {
            if (m_movementState.CurrentState != AIState.Dash && m_movementState.CurrentState != AIState.DashCooldown) {
                CreateOrUpdateInvestigateGhost(m_lastKnownTargetPosition, m_lastKnownTargetRot);
            }
        }
        else {
            if (m_target != null) {
                if (m_alertedness != AIAlertLevel.AIAlertLevels.ALERT) {
                    PlayVO(m_voxSet.seePlayer, true, false);
                }
                ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);
            }
            if (m_movementState.CurrentState != AIState.DashWindup && m_movementState.CurrentState != AIState.Dash && m_movementState.CurrentState != AIState.DashCooldown && m_movementState.CurrentState != AIState.Dodge) {
                if (priorityTarget != null) {
                    float dist = priorityTarget.direction.magnitude;
                    if (weapon.AutoTargeting) {
                        float diff = Mathf.DeltaAngle(transform.rotation.eulerAngles.y, m_lastKnownTargetingAngle);
                        // A NaN angle, or a gap wider than AimMinAngle while within
                        // AutoTargetRange, starts the windup. Anything else chases. For example,
                        // facing 10 with a targeting angle of 40 and AimMinAngle 15 gives a gap of
                        // 30, which starts the windup if the target is in range.
                        if (float.IsNaN(m_lastKnownTargetingAngle) || Mathf.Abs(diff) > m_attacking.m_activeWeapon.AimMinAngle) {
                            if (dist <= weapon.AutoTargetRange) {
                                m_movementState.CurrentState = AIState.DashWindup;
                            }
                            else {
                                m_movementState.CurrentState = AIState.Chase;
                            }
                        }
                        else {
                            m_movementState.CurrentState = AIState.Chase;
                        }
                    }
                }
            }
        }
    }

    void TargetShifted(VisibilityInfo priorityTarget, WeaponMelee weapon) {

    }

    /// <summary>
    /// Once a dodge finishes, the enemy resumes chasing.
    /// </summary>
    void DodgeComplete(WeaponMelee weapon) {
        m_movementState.CurrentState = AIState.Chase;
    }

    /// <summary>
    /// Fades the attack trail the same way DodgeTrailFade fades the dodge trail, then disables it.
    /// </summary>
    IEnumerator AttackTrailFade() {
        if (m_attacking.m_trail != null) {
            float m_trailFadeTimer = 0f;
            while (m_trailFadeTimer < m_attacking.m_trailFadeTime) {
                m_trailFadeTimer += time.deltaTime;
                float progress = m_trailFadeTimer / m_attacking.m_trailFadeTime;
                Color lineStartCol = Color.Lerp(m_attacking.m_trailBeginColour, new Color(m_attacking.m_trailBeginColour.r, m_attacking.m_trailBeginColour.g, m_attacking.m_trailBeginColour.b, 0f), progress);
                Color lineEndCol = Color.Lerp(m_attacking.m_trailEndColour, new Color(m_attacking.m_trailEndColour.r, m_attacking.m_trailEndColour.g, m_attacking.m_trailEndColour.b, 0f), progress);
                m_attacking.m_trail.SetColors(lineStartCol, lineEndCol);
                yield return null;
            }
            m_attacking.m_trail.enabled = false;
        }
        else {
            yield break;
        }
    }

    #region Stationary Firing

    /// <summary>
    /// Stops the agent and clears its path so the enemy fires from where it stands.
    /// </summary>
    void ToStationaryFiring() {
        if (m_nav != null) {
            m_nav.Stop();
            m_nav.ResetPath();
        }
    }

    /// <summary>
    /// Applies only to projectile weapons and fires through FiringBehaviourUpdate. With no target,
    /// it falls back to Patrol once the blind-fire timer reaches the alert level's duration, unless
    /// the search mode is HoldPosition.
    /// </summary>
    void StationaryFiringUpdate() {
        //reference to the weapon
        WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;
        if (weapon == null) {
            return;
        }

        m_dodging.m_dodgeCooldownTimer -= time.deltaTime;

        //enemy fires its weapon as per its designated fire modifier
        float bulletsToShoot;
        FiringBehaviourUpdate(out bulletsToShoot);
        
        if (m_target == null && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration && m_searchMode != SearchMode.HoldPosition) {
            m_movementState.CurrentState = AIState.Patrol;
        }
    }

    #endregion

    #region Stand and Fire / Aiming

    /// <summary>
    /// Stops moving, turns on aiming and the laser sight, and puts the aim target 3 units ahead of
    /// AimStartPos.
    /// </summary>
    void ToStandForceAiming() {
        if (m_nav != null) {
            m_nav.Stop();
            m_nav.ResetPath();
        }
        m_attacking.m_isAiming = m_attacking.m_isLaserSightActive = true;
        if (m_attacking.m_activeWeapon is WeaponProjectile) { (m_attacking.m_activeWeapon as WeaponProjectile).IsAiming = true; }
        m_model.m_aimTarget.position = AimStartPos + transform.forward * 3;
    }

    /// <summary>
    /// Acts only after m_retargetDelay has passed with a target. For a projectile weapon with a
    /// range of 3 to 10, a distance of 12 gives Approach, 2 gives Retreat and 6 gives StandAndFire.
    /// HoldPosition blocks Approach and Retreat, so the enemy keeps aiming instead. Melee weapons
    /// go to SpinToLook.
    /// </summary>
    void StandForceAimingUpdate() {
        UpdateTargeting();

        // retarget after some time to prevent lightning quick locking
        m_attacking.m_retargetTimer += time.deltaTime;

        // if we locked onto a target and its new then select it
        if (m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay) {
            Vector3 dif = m_target.transform.position - transform.position;
            float dist = dif.magnitude;

            // ranged weapon
            if (m_attacking.m_activeWeapon is WeaponProjectile) {
                WeaponProjectile weapon = (m_attacking.m_activeWeapon as WeaponProjectile);
                if (dist > weapon.AttackRangeMax) {
                    if (m_searchMode != SearchMode.HoldPosition) {
                        m_movementState.CurrentState = AIState.Approach;
                    }
                }
                else if (dist < weapon.AttackRangeMin) {
                    if (m_searchMode != SearchMode.HoldPosition) {
                        m_movementState.CurrentState = AIState.Retreat;
                    }
                }
                else {
                    m_alertedness = AIAlertLevel.AIAlertLevels.ALERT;
                    m_movementState.CurrentState = AIState.StandAndFire;
                }
            }
            else {
                // its a melee weapon - just spin until dash possible
                m_movementState.CurrentState = AIState.SpinToLook;
            }



        }
    }

    /// <summary>
    /// Turns off the aiming and laser flags set on entry, including the projectile weapon's own
    /// flag.
    /// </summary>
    void StandForceAimingExit(AIState obj) {
        m_attacking.m_isAiming = m_attacking.m_isLaserSightActive = false;
        if (m_attacking.m_activeWeapon is WeaponProjectile) { (m_attacking.m_activeWeapon as WeaponProjectile).IsAiming = false; }
    }
    #endregion

    #region Approach

    /// <summary>
    /// Moves at the alerted speed toward the last known target position.
    /// </summary>
    void ToApproach() {
        if (m_nav != null) {
            time.navMeshAgent.speed = CurrentAlertLevel.AlertedMoveSpeed;
            m_nav.SetDestination(m_lastKnownTargetPosition);
            m_nav.Resume();
            m_nav.enabled = true;
        }

    }
    #endregion
    #endregion
}
