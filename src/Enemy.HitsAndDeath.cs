/*
 * Decides how an enemy notices targets and noises, takes damage from bullets, hazards, melee
 * weapons, explosions, thrown debris and shockwaves, and dies. Trigger events arrive at
 * OnTriggerReceived, which sends Enter events for a living enemy to TriggerEnterResponse. Each
 * tagged branch there works out a force, hit position, damage and optional death effect, then
 * calls Hit. Hit subtracts health, runs the hit callbacks and reactions, and then either stuns and
 * alerts the enemy or calls Kill. Kill runs only once, guarded by the dead flag. EnableCorpse and
 * RagdollWakeupComplete then move the body onto the dead-enemy clock and cap its bone velocities.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Chronos;
using DarkTonic.MasterAudio;
using UnityEngine;

public partial class Enemy : WeaponHolder, CollisionReceiver, IRestOnLevelLeave
{
	/// <summary>
	/// Casts into the shared m_visibilityCheckRaycastResults buffer, sorts the first hitCount
	/// entries with Player.QuicksortRaycastHit, and walks them in that order. It returns true at
	/// the first hit that is the target or one of its children, provided every earlier hit was on a
	/// layer in allowableObstructions. The first hit on any other layer ends the walk with false.
	/// Example: hits [glass (allowed), target] give true and fill the list with [glass]. Hits [wall
	/// (not allowed), target] give false and an empty list.
	/// </summary>
	bool CheckVisibilityRaycast (Vector3 rayFrom, Vector3 targetDir, GameObject desiredTarget, bool useFOVDistance, LayerMask mask, LayerMask allowableObstructions, List<GameObject> allowedObstructionsFound) {
		int hitCount;
		if (useFOVDistance) {
			// With useFOVDistance the ray length comes from FOVRange, using only the horizontal x
			// and z of the direction; otherwise the ray is unlimited. Hits beyond the buffer's
			// capacity are dropped by RaycastNonAlloc.
			hitCount = Physics.RaycastNonAlloc(rayFrom, targetDir, m_visibilityCheckRaycastResults, FOVRange(new Vector2(targetDir.x, targetDir.z)), mask);
		} else {
			hitCount = Physics.RaycastNonAlloc(rayFrom, targetDir, m_visibilityCheckRaycastResults, Mathf.Infinity, mask);
		}

		if (hitCount > 0) {
			// Only the first hitCount entries are sorted and read, because entries past that count
			// still hold hits from earlier casts.
			Player.QuicksortRaycastHit(m_visibilityCheckRaycastResults, 0, hitCount - 1);
			for (int i = 0; i < hitCount; i++) {
				var hit = m_visibilityCheckRaycastResults[i];
				if (hit.collider.gameObject == desiredTarget || hit.collider.transform.IsChildOf(desiredTarget.transform)) {
					if (allowedObstructionsFound != null) {
						allowedObstructionsFound.Clear();
						for (int j = 0; j < i; j++) {
							allowedObstructionsFound.Add(m_visibilityCheckRaycastResults[j].collider.gameObject);
						}
					}
					return true;
				}
				else if ((allowableObstructions & (1 << hit.collider.gameObject.layer)) == 0) {
					break;
				}
			}
		}

		if (allowedObstructionsFound != null) {
			allowedObstructionsFound.Clear();
		}
		return false;
	}

	/// <summary>
	/// Sleeping enemies ignore targets that come into range, and stationary, stunned or already
	/// turning enemies skip them. If the target can be seen along a ray but FOVThenRaycast fails
	/// from the current facing, the enemy switches to SpinToLook and goes to ALERT. Its position is
	/// also stored as m_hearingTarget.
	/// </summary>
	public void NotifyInRange (EnemyTarget target) {
		if (m_movementState.CurrentState == AIState.Sleep) {
			return;
		}

		if (!m_isStationary && m_movementState.CurrentState != AIState.Stun && m_movementState.CurrentState != AIState.SpinToLook) {
			if (CheckVisibilityRaycast(target.transform.position - transform.position, target.gameObject, false, s_sharedInfo.targetSightSearchMask, LayerMask.GetMask(new string[] { "EnemyTarget", "Player", "PlayerTarget" }), null)) {
				if (!FOVThenRaycast(transform.forward, target.gameObject, target.transform.position - transform.position, null)) {
					m_movementState.CurrentState = AIState.SpinToLook;
					ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);
					MaintainAlertedness();
					m_hearingTarget = target.transform.position;
				}
			}
		}
	}

	/// <summary>
	/// Unity trigger callback that only reacts to objects tagged Noise; dead or stationary enemies
	/// ignore it.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		if (IsDead || m_isStationary) {
			return;
		}

		Collider col = GetComponent<Collider>();

		if (other.CompareTag("Noise")) {
			Noise noise = other.GetComponent<Noise>();
			// Noises this enemy made and any noise heard while asleep are ignored; every other
			// noise raises alertness to ALERT before its priority is looked at.
			if (noise.Source != gameObject && m_movementState.CurrentState != AIState.Sleep) {
				ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);
				// A Normal-priority noise needs CanRespondToSound. The enemy turns toward the
				// noise unless two checks both pass: the noise lies inside a 180-degree cone
				// around the look direction, and a ray from the noise reaches this enemy. So a
				// noise that is behind the enemy or blocked by a wall starts SpinToLook.
				if (noise.Priority == Noise.PriorityLevel.Normal) {
					if (CanRespondToSound(m_movementState.CurrentState)) {
						List<GameObject> blockedPieces = null;

						// Flattened to the horizontal plane so the cone test compares only
						// heading.
						Vector3 toNoise = noise.transform.position - AimStartPos;
						toNoise.y = 0f;
						Vector3 lookDir = transform.forward;
						if (m_attacking.m_isAiming) {
							lookDir = AimDir;
						}

						// Raycast from the noise's bounds center towards this enemy
						bool checkVisibilityRaycastPass = CheckVisibilityRaycast(other.bounds.center, transform.position - noise.transform.position, gameObject,
							true, s_sharedInfo.targetSightSearchMask, LayerMask.GetMask(new string[] { "EnemyTarget", "Player", "PlayerTarget" }), blockedPieces);

						// Check if the target is within the cone
						bool hearSoundFOVFirst = FOVCheck(lookDir, toNoise, 180f, FOVAimRange(new Vector2(toNoise.x, toNoise.z)));

						// This voice line plays for every Normal noise that passes
						// CanRespondToSound, even when the enemy does not turn.
						PlayVO(m_voxSet.hearSomething, true, false);

						if (!hearSoundFOVFirst || !checkVisibilityRaycastPass) {
							m_movementState.CurrentState = AIState.SpinToLook;
							MaintainAlertedness();
							m_hearingTarget = other.transform.position;
						}
					}
				}
				else if (noise.Priority == Noise.PriorityLevel.Urgent && !m_isStationary && m_movementState.CurrentState != AIState.Stun) {
					m_movementState.CurrentState = AIState.SpinToLook;

					PlayVO(m_voxSet.hearSomething, true, false);

					MaintainAlertedness();
					m_hearingTarget = other.transform.position;
					if (noise.Attackable != null) {
						List<EnemyTarget> spawned = noise.Attackable.SpawnAndReturn();
						if (CheckVisibilityRaycast(spawned[0].transform.position - transform.position, spawned[0].gameObject, false, s_sharedInfo.targetSightSearchMask, LayerMask.GetMask(new string[] { "EnemyTarget", "Player", "PlayerTarget" }), null)) {
							// Adopting the visible spawned target makes the realization timer
							// start full and the shoot delay start at zero.
							SetTarget(spawned[0], false);
							m_attacking.m_realizationTimer = m_attacking.m_realizationDuration;
							m_attacking.m_shootDelayTimer = 0f;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when noise is not being ignored and the enemy is alive, has no target and
	/// is mobile. The blind-fire timer must also have reached the current alert level's
	/// BlindFireDuration. The switch reads m_movementState.CurrentState, and the ten states listed
	/// there all refuse.
	/// </summary>
	private bool CanRespondToSound (AIState currentState)
	{
		if (m_searching.m_ignoreNoise) {
			return false;
		}

		if (!IsDead && m_target == null && !m_isStationary && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration) {
			switch (m_movementState.CurrentState) {
				case AIState.MoveToInvestigate:
				case AIState.Stun:
				case AIState.SpinToLook:
				case AIState.StandAndFire:
				case AIState.Approach:
				case AIState.ApproachAndFire:
				case AIState.RetreatAndFire:
				case AIState.Dodge:
				case AIState.Sleep:
				case AIState.Retreat:
					return false;
				default:
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Stores a knockback of the normalized dir times amount, with its timer, and shoves the
	/// rigidbody at once. Example: dir (3,0,4), amount 2 gives knockback (1.2,0,1.6); a shove of
	/// 0.5 moves it by (0.3,0,0.4). A zero dir gives zero knockback.
	/// </summary>
	void StartKnockback (float amount, Vector3 dir, float time, float immediateShoveAmount)
	{
		dir.Normalize();
		m_death.m_knockback = dir * amount;
		m_death.m_knockbackTimer = time;
		Rigidbody rb = GetComponent<Rigidbody>();
		rb.MovePosition(rb.position + (dir * immediateShoveAmount));
	}

	void OnTriggerStay(Collider col)
	{
	}

	void OnCollisionStay(Collision col)
	{
	}

	public void OnTrigger2DReceived(CollisionAction action, Collider2D collider, Collider2D other) {
	}

	public void OnCollision2DReceived(CollisionAction action, Collider2D collider, Collision2D collision) {
	}

    /// <summary>
    /// Chooses a response by the other collider's tag; collider is the part of this enemy that was
    /// touched. Every damaging branch ends in Hit, with the DeathEffectType read from the source
    /// object.
    /// </summary>
    void TriggerEnterResponse(ref Collider other, ref Collider collider) {
        // A bullet is rejected if it cannot damage, was fired by this enemy, or is a flame hitting
        // a flame-retardant enemy. Against a bullet-proof enemy the bullet is still told of the
        // hit, but no damage is applied.
        if (other.CompareTag("Bullet")) {
            Bullet bullet = other.GetComponent<Bullet>();
            if (bullet != null) {
                if (!bullet.CanDamage) {
                    return;
                }

                if (bullet.Owner == gameObject) {
                    return;
                }

                if (bullet.IsFlame && m_death.m_flameRetardant) {
                    return;
                }

                if (m_death.m_bulletProof) {
                    bullet.NotifyHit(gameObject, collider);
                    return;
                }

                var bulletDeathType = bullet.GetComponent<DeathEffectType>();

                Hit (collider, other, bullet.ImpactOverride.ForceVector, bullet.transform.position, bullet.m_damage, bulletDeathType);
                bullet.NotifyHit(gameObject, collider);

                // IsDead is read after Hit, and dead enemies never reach this method, so the stat
                // counts only the killing bullet.
                if (IsDead) {
                    Singleton<StatsManager>.Instance.GetStat("EnemyKilledByBullet").IncreaseStat();
                }
            }
        }
        else if (other.CompareTag("Hazard")) {
            Hazard hazard = other.GetComponentInParent<Hazard>();
            if (hazard != null && !IsDead) {
                var hazardDeathType = hazard.GetComponent<DeathEffectType>();
                Hit (collider, other, Vector3.zero, hazard.GetHitPos(collider, other), hazard.Damage, hazardDeathType);
                hazard.NotifyHit(gameObject, collider, other);
            }
        }
        else if (other.CompareTag("Weapon") && (m_movementState.CurrentState != AIState.Dodge || time.timeScale != 1f)) {
            WeaponBase weapon = other.gameObject.GetComponent<WeaponBase>();
            // The WeaponBase may sit on the touched collider itself or on its parent.
            if (weapon == null && other.transform.parent != null) {
                weapon = other.transform.parent.gameObject.GetComponent<WeaponBase>();
            }
            if (weapon != null && weapon.Owner != null && weapon.Owner.gameObject != gameObject) {
                RaycastHit weaponCloseEnoughHit;
                // Reach check: a ray of length 3 from the weapon owner toward the touched collider
                // must hit something on weaponHitMask that belongs to this enemy. An owner more
                // than 3 units away, or anything in between, cancels the hit.
                if (!Physics.Raycast(weapon.Owner.transform.position, collider.transform.position - weapon.Owner.transform.position, out weaponCloseEnoughHit, 3f, s_sharedInfo.weaponHitMask)) {
                    return;
                }

                if (!weaponCloseEnoughHit.transform.IsChildOf(transform)) {
                    return;
                }

                if (m_alertedness != AIAlertLevel.AIAlertLevels.ALERT) {
                    Singleton<StatsManager>.Instance.GetStat("EnemyAttackedOffGuard").IncreaseStat();
                }

                var force = weapon.ImpactOverride.ForceVector;
                // For player attacks the force goes through the player's knockback modifier. If
                // the blow would bring health to zero or below, the force is scaled by the death
                // multiplier and slowmo juice is credited. Example: health 2 and damage 3 give -1,
                // which qualifies.
                if (weapon.Owner == Singleton<Game>.Instance.Player) {
                    force = Singleton<Game>.Instance.Player.GetModifiedKnockbackDir(force);
                            
                    if (m_death.m_health - weapon.Damage <= 0) {
                        force *= m_death.m_deathKnockbackMultiplier;
                        Singleton<Game>.Instance.Player.AddSlowmoJuice();
                        if (Singleton<Game>.Instance.Player.SlowmoActive()){
                            Singleton<Game>.Instance.Player.SlowmoEnemyKill();
                        }
                    }
                }
                        
                // Removes the vertical part but keeps the length: (3,4,0), with magnitude 5,
                // becomes (5,0,0). A purely vertical force becomes zero.
                var forceMag = force.magnitude;
                force.y = 0;
                force = force.normalized * forceMag;

                if (m_currentVoiceSource != null) {
                    StopTalking();
                }

                var hitPos = collider.bounds.center;
                var weaponDeathType = weapon.GetComponent<DeathEffectType>();
                Hit (collider, other, force, hitPos, weapon.Damage, weaponDeathType);

                weapon.NotifyHit(gameObject, collider);
            }
        }
        else if (other.CompareTag("Explosion")) {
            // Acts only if this enemy's layer is in AffectedLayers. The nav agent is disabled,
            // then the body and every other child rigidbody are pushed horizontally away from the
            // explosion point. That point is lowered to y 0.3, and the push is scaled by
            // ImpulseForce and m_explosionReactionScaler.
            var explosion = other.GetComponent<ExplosionOnTouch>();
            if (explosion != null) {
                if (((1 << gameObject.layer) & explosion.AffectedLayers) != 0) {
                    if (m_nav != null) {
                        m_nav.enabled = false;
                    }

                    var pos = explosion.transform.position;
                    pos.y = 0.3f;

                    var rb = gameObject.GetComponent<Rigidbody>();
                    if (rb != null) {
                        time.rigidbody.isKinematic = false;
                        var forceDir = rb.transform.position - pos;
                        forceDir.y = 0f;
                        forceDir = forceDir.normalized * explosion.ImpulseForce * m_death.m_explosionReactionScaler;
                        time.rigidbody.AddForce(forceDir, ForceMode.Impulse);
                    }

                    var allRBs = gameObject.GetComponentsInChildren<Rigidbody>();
                    foreach (Rigidbody child in allRBs) {
                        if (child == rb) {
                            continue;
                        }
                        var forceDir = child.transform.position - pos;
                        forceDir.y = 0f;
                        forceDir = forceDir.normalized * explosion.ImpulseForce * m_death.m_explosionReactionScaler;

                        // A child with a Timeline gets its force through that Timeline's
                        // rigidbody; others take it directly.
                        var childTimeline = child.GetComponent<Timeline>();
                        if (childTimeline != null) {
                            childTimeline.rigidbody.AddForce(forceDir, ForceMode.Impulse);
                        }
                        else {
                            child.AddForce(forceDir, ForceMode.Impulse);
                        }
                    }

                    // The force passed to Hit runs from the explosion point to the touched
                    // collider's center and uses ImpulseForce without the reaction scaler; damage
                    // comes from GetDamage for this layer.
                    Vector3 animForceDir = collider.bounds.center - pos;
                    animForceDir.y = 0f;
                    animForceDir = animForceDir.normalized * explosion.ImpulseForce;

                    var hitPos = pos;

                    var explosionDeathType = explosion.GetComponent<DeathEffectType>();
                    Hit (collider, other, animForceDir, hitPos, explosion.GetDamage(gameObject.layer), explosionDeathType);
                    m_model.Explode ();
                }
            }
        }
        else if (other.CompareTag("Debris")) {
            var debris = other.GetComponent<Debris>();
            if (debris != null && debris.CanDamage) {
                // The kill tests use the ceiling of debris damage, matching what Hit receives: 1.2
                // becomes 2. Debris whose rigidbody object is named Door counts a DoorKills stat
                // as well.
                if (debris.Rigidbody.gameObject.name == "Door" && m_death.m_health - Mathf.CeilToInt(debris.Damage) <= 0) {
                    Singleton<StatsManager>.Instance.GetStat("DoorKills").IncreaseStat();
                    Singleton<Game>.Instance.Player.AddSlowmoJuice();
                    if (Singleton<Game>.Instance.Player.SlowmoActive()){
                        Singleton<Game>.Instance.Player.SlowmoEnemyKill();
                    }
                }
                if (debris.Owner == Singleton<Game>.Instance.Player.gameObject && m_death.m_health - Mathf.CeilToInt(debris.Damage) <= 0) {
                    Singleton<Game>.Instance.Player.AddSlowmoJuice();
                    if (Singleton<Game>.Instance.Player.SlowmoActive()){
                        Singleton<Game>.Instance.Player.SlowmoEnemyKill();
                    }
                }

                var joinTo = debris.GetComponentInChildren<JoinTo>();
                // Any positive damage qualifies here, since its ceiling is at least 1.
                if (joinTo != null && Mathf.CeilToInt(debris.Damage) > 0) {
                    if (joinTo.EnemyFaceObject) {
                        // atan2(vx, vz) gives the debris heading in degrees, and adding 180 faces
                        // back along it. Example: velocity (0,0,5) gives 0 and then 180, so the
                        // enemy faces -z toward where the debris came from.
                        float angle = Mathf.Atan2(debris.GetComponent<Rigidbody>().velocity.x, debris.GetComponent<Rigidbody>().velocity.z) * Mathf.Rad2Deg;
                        angle += 180f;
                        m_desiredAngle = angle;
                        transform.rotation = Quaternion.Euler(0f, angle, 0f);
                        m_model.m_aimIK.solver.IKPositionWeight = 0f;

                        float extraOffset = 0f;
                        // Each enemy already attached pushes the next one a further AttachedOffset
                        // back along the debris velocity: with 2 attached and offset 0.5, the
                        // shift is 1.5. The enemy keeps its own height.
                        extraOffset = (joinTo.AttachedCount + 1) * joinTo.AttachedOffset;
                        Vector3 newPos = other.bounds.center;
                        newPos -= debris.GetComponent<Rigidbody>().velocity.normalized * extraOffset;
                        newPos.y = transform.position.y;
                        transform.position = newPos;

                        m_death.m_canHitWall = false;
                    }

                    if (joinTo.ForceYPosOnStick) {
                        Vector3 newPos = debris.transform.position;
                        newPos.y = joinTo.YPosOnStick;
                        debris.transform.position = newPos;
                    }

                    // Gravity is turned off on both the Rigidbody and its Timeline wrapper, and
                    // vertical velocity is zeroed, so the debris keeps moving level.
                    if (joinTo.DisableGravityOnStick) {
                        var rb = debris.GetComponent<Rigidbody>();
                        if (rb != null) {
                            rb.useGravity = false;
                            Vector3 velocity = rb.velocity;
                            velocity.y = 0f;
                            rb.velocity = velocity;

                            var t = debris.GetComponent<Timeline>();
                            if (t != null) {
                                t.rigidbody.useGravity = false;
                            }
                        }
                    }
                }

                var hitPos = collider.bounds.center;
                var debrisDeathType = debris.GetComponent<DeathEffectType>();
                Hit (collider, other, debris.ImpactOverride.ForceVector, hitPos, Mathf.CeilToInt(debris.Damage), debrisDeathType);
                // With EnemyStickToPelvis the debris is told it hit the pelvis collider instead of
                // the touched part.
                if (joinTo != null && joinTo.EnemyStickToPelvis) {
                    debris.NotifyHit(gameObject, m_model.m_pelvis.GetComponent<Collider>());
                }
                else {
                    debris.NotifyHit(gameObject, collider);
                }

                var attach = debris.GetComponent<AttachTo>();
                // Debris with an enabled AttachTo puts a surviving enemy into Kamikaze.
                if (attach != null && attach.enabled && !IsDead) {
                    if (m_movementState.CurrentState != AIState.Kamikaze) {
                        m_movementState.CurrentState = AIState.Kamikaze;
                    }
                }
            }
        }
        else if (other.CompareTag("Shockwave")) {
            // The force comes from the shockwave at the touched collider's center; with no death
            // effect type, a kill here uses Default.
            var hitPos = collider.bounds.center;
            var shockwave = other.GetComponentInParent<Shockwave>();

            Hit (collider, other, shockwave.ForceAt(collider.bounds.center), hitPos, shockwave.Damage, null);
        }
    }

	/// <summary>
	/// For a dead enemy, an entering bullet that can damage is only notified, while every other
	/// event goes to TriggerStayResponse. A living enemy reacts only to Enter events.
	/// </summary>
	public void OnTriggerReceived (CollisionAction action, Collider collider, Collider other)
	{
		if (IsDead) {
			if (action == CollisionAction.Enter && other.CompareTag ("Bullet")) {
				var bullet = other.GetComponent<Bullet>();
				if (bullet != null && bullet.CanDamage) {
					bullet.NotifyHit(gameObject, collider);
				}
			}
			else {
				TriggerStayResponse (other, collider);
			}
			return;
		}

		switch (action) {
		case CollisionAction.Enter:
			TriggerEnterResponse (ref other, ref collider);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Damage becomes zero when the other collider's layer is in m_ignoreDamageLayer, yet
	/// callbacks, hit reactions, stun and alerting still run. Health can drop below zero, and
	/// m_damageTakenCurrentWeapon keeps accumulating.
	/// </summary>
	public void Hit (Collider colliderHit, Collider otherCollider, Vector3 force, Vector3 hitPos, int damage, DeathEffectType deathEffect = null)
	{
		if (otherCollider != null && (m_death.m_ignoreDamageLayer & (1 << otherCollider.gameObject.layer)) != 0) {
			damage = 0;
		}

		m_death.m_health -= damage;
		m_death.m_damageTakenCurrentWeapon += damage;

		m_death.m_onHit.Invoke();
		if (OnDamaged != null) {
			OnDamaged(m_death.m_health);
		}

		if (m_death.m_health <= 0) {
			GetComponent<Collider>().enabled = false;
		}
		else {
			PlayVO(m_voxSet.hurt, false, true);
		}

		if (m_model.m_hitReaction != null) {
			m_model.m_hitReaction.Hit (colliderHit, force, hitPos, IsDead);
		}

		// Stored before Kill runs, because Kill passes m_lastHitForce and m_lastHitPos to
		// m_model.Killed.
		m_death.m_lastHitForce = force;
		m_death.m_lastHitPos = hitPos;
		m_model.Hit(force, hitPos);

		if (m_death.m_health <= 0)
		{
			var de = DeathEffectType.DeathEffect.Default;
			if (deathEffect != null) {
				de = deathEffect.DeathType;
			}

			Kill (de);
		}
		else
		{
			// Unless punch-stun immune, a blow at or above a positive m_damageTrigger flags a
			// dodge after the stun (trigger 3, damage 4 sets it). Sleeping enemies are not
			// stunned.
			if (!m_death.m_punchStunImmune) {
				if (m_dodging.m_damageTrigger > 0 && damage >= m_dodging.m_damageTrigger) {
					m_dodging.m_wantsDodgeAfterStun = true;
				}
				if (m_movementState.CurrentState != AIState.Sleep) {
					Stun();
				}
			}
			ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);
		}
	}

	/// <summary>
	/// Waits with WaitForSeconds, so the delay follows Unity's scaled time. Extra delayed kills
	/// return early at Kill's dead check.
	/// </summary>
	public void KillDelayed (float delay, DeathEffectType.DeathEffect deathEffect = DeathEffectType.DeathEffect.Default)
	{
		StartCoroutine (KillDelayInternal (delay, deathEffect));
	}

	IEnumerator KillDelayInternal (float delay, DeathEffectType.DeathEffect deathEffect)
	{
		yield return new WaitForSeconds (delay);
		Kill (deathEffect);
	}

	public void HitDelayed (float delay, Vector3 force, int damage)
	{
		StartCoroutine (HitDelayInternal (delay, force, damage));
	}

	IEnumerator HitDelayInternal (float delay, Vector3 force, int damage)
	{
		yield return new WaitForSeconds (delay);
		// The pelvis collider is passed as both the hit and the other collider, so the
		// ignore-damage test uses the pelvis's own layer.
		Hit (PelvisBone.GetComponent<Collider>(), PelvisBone.GetComponent<Collider>(), force, PelvisBone.position, damage);
	}

	public void ForceKill()
	{
		Kill(DeathEffectType.DeathEffect.Default);
	}

	/// <summary>
	/// Runs at most once per enemy, thanks to m_dead, and forces health to 0. A Burn death on an
	/// enemy with Burnable sets it burning, switches to Kamikaze and delays the ragdoll by
	/// BurnDeathDelay; every other effect starts the ragdoll at once.
	/// </summary>
	public void Kill(DeathEffectType.DeathEffect deathEffect = DeathEffectType.DeathEffect.Default)
	{
		if (m_death.m_dead)
			return;
		m_death.m_dead = true;
		m_death.m_deathType = deathEffect;
		m_death.m_health = 0;

		if (deathEffect == DeathEffectType.DeathEffect.Burn && gameObject.GetComponent<Burnable>() != null)
		{
			Burnable burnable = gameObject.GetComponent<Burnable>();
			burnable.Burn();
			if (m_movementState.CurrentState != AIState.Kamikaze)
			{
				m_movementState.CurrentState = AIState.Kamikaze;
			}
			StartCoroutine(EnableRagdoll(burnable.BurnDeathDelay));
		}
		else if (deathEffect == DeathEffectType.DeathEffect.Skewer) {
			StartCoroutine (EnableRagdoll (0f));
		}
		else {
			StartCoroutine(EnableRagdoll(0f));
		}
		m_model.Killed(m_death.m_lastHitForce, m_death.m_lastHitPos);

		if (m_model.m_ragdoll != null) {
			// Enables DontGoThroughThings on each ragdoll bone, and DestructibleBreakCheck with
			// its velocity overridden by RagdollVelocity.
			RootMotion.FinalIK.RagdollUtility.Rigidbone[] allBones = m_model.m_ragdoll.Rigidbones;
			foreach (var rb in allBones) {
				var dont = rb.timeline.rigidbody.component.GetComponent<DontGoThroughThings>();
				if (dont != null) {
					dont.enabled = true;
				}

				var destructible = rb.timeline.rigidbody.component.GetComponent<DestructibleBreakCheck>();
				if (destructible != null) {
					destructible.enabled = true;
					destructible.overrideVelocity = true;
					destructible.velocity = RagdollVelocity;
				}
			}
		}

		if (m_model.m_alertable != null) {
			m_model.m_alertable.enabled = true;
		}
		if (m_model.Reveal) {
			m_model.Reveal.enabled = false;
		}

		if (m_searching.m_closeHearingRange != null) {
			m_searching.m_closeHearingRange.SetActive(false);
		}

		if (m_speakingVisual != null) {
			m_speakingVisual.SetActive(false);
		}

		// Removes this enemy from the shared tally for its current alert level.
		switch (m_alertedness) {
			case AIAlertLevel.AIAlertLevels.ALERT:
				s_sharedInfo.numAlert--;
				break;
			case AIAlertLevel.AIAlertLevels.CAUTIOUS:
				s_sharedInfo.numCautious--;
				break;
			case AIAlertLevel.AIAlertLevels.RELAXED:
				s_sharedInfo.numRelaxed--;
				break;
		}

		SetColor(m_model.m_renderer, Color.white);

		// An enemy that dies while investigating something it has seen calls Forget on
		// m_mostRecentSeen.
		if (m_seenObjects.Count > 0 && m_movementState.CurrentState == AIState.MoveToInvestigate) {
			m_mostRecentSeen.Forget(this);
		}

		Singleton<StatsManager>.Instance.GetStat("EnemiesKilled").IncreaseStat();
		Singleton<Game>.Instance.LevelManager.CurrentLevel.NotifyEnemyDeath(this);

		PlayVO(m_voxSet.KO, false, true);

		m_death.m_onDeath.Invoke();

		if (m_alertLevelDisplay != null) {
			m_alertLevelDisplay.enabled = false;
		}

		// Starts the death countdown from m_deathTime.
		m_death.m_deathTimer = m_death.m_deathTime;
	}

	IEnumerator SlowDelay (float delay, float slow)
	{
		yield return new WaitForSeconds(delay);
		// Lerps the enemy clock scale to slow over 0.175 once the delay has passed.
		Utils.LerpEnemyClockScale(slow, 0.175f);
	}

	IEnumerator ZoomOut (float delay)
	{
		yield return new WaitForSeconds(delay);
		Singleton<Game>.Instance.Camera.SetZoom(-4f, 2.4f);
	}

	IEnumerator PlayStageSting (float delay)
	{
		yield return new WaitForSeconds(delay);
		// Swaps to the sting playlist, plays the stage-end clip and resumes playback. The Music
		// clock is set back to time scale 1 over zero duration, and then the player restarts the
		// music.
		MasterAudio.OnlyPlaylistController.StopPlaylist(false);
		MasterAudio.ChangePlaylistByName ("Sting Playlist", true);
		MasterAudio.TriggerPlaylistClip ("StageEndSting");
		MasterAudio.OnlyPlaylistController.ResumePlaylist ();
		Clock musicClock = Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Music");
		musicClock.LerpTimeScale (1f, 0f, false);
		Singleton<Game>.Instance.Player.RestartMusic();
	}

	IEnumerator StopTalkingInternal (float delay)
	{
		yield return new WaitForSeconds (delay);
		StopTalking ();
	}

	/// <summary>
	/// Records the pelvis position; a boss becomes the camera's target and any other enemy fades
	/// out. The body is made non-kinematic and moved onto the DeadEnemies clock, its main collider
	/// is disabled and its collision sounds are enabled.
	/// </summary>
	public void EnableCorpse()
	{
		m_deathPos = PelvisBone.position;

		if (m_death.m_isBoss) {
			Singleton<Game>.Instance.Camera.SetTarget(PelvisBone.gameObject, true);
		}
		else {
			m_model.StartFadeout();
		}

		time.rigidbody.isKinematic = false;
		time.globalClockKey = "DeadEnemies";
		GetComponent<Collider>().enabled = false;

		var sound = GetComponentsInChildren<CollisionSound> ();
		foreach (CollisionSound collSound in sound) {
			collSound.enabled = true;
		}
        
		// The enemy's own timeline already reads DeadEnemies by now, so this loop moves only the
		// first remaining child timeline still on Enemies and then stops.
		Timeline[] wepTimelines = gameObject.GetComponentsInChildren<Timeline>();
        foreach (Timeline timeline in wepTimelines) {
            if (timeline.globalClockKey == "Enemies") {
                timeline.globalClockKey = "DeadEnemies";
				break;
            }
        }

		HitEffectType effects = GetComponent<HitEffectType>();
		if (effects != null) {
			effects.SurfaceType = HitEffectManager.SurfaceType.Corpse;
		}

		if (m_nav != null) {
			m_nav.enabled = false;
		}
	}

	/// <summary>
	/// Rebuilds m_deathBones from each bone's velocity, capping linear and angular magnitude at the
	/// maximum times the timeline timeScale. Example: max 10, timeScale 0.5 and speed 8 give a cap
	/// of 5, so the velocity shrinks to 5.
	/// </summary>
	void RagdollWakeupComplete ()
	{
		m_deathBones = new Dictionary<RootMotion.FinalIK.RagdollUtility.Rigidbone, DeathBone>();

		var bones = m_model.m_ragdoll.Rigidbones;
		foreach (var rb in bones) {
			var velocity = rb.timeline.rigidbody.velocity;
			var al = rb.timeline.rigidbody.angularVelocity;

			// If we have a cached rigidbody, it's not going to have velocity through a timeline.
			// time scale will equal zero
			var scale = rb.timeline.timeScale;
			// A scale of zero or less means the velocity is read straight from the raw rigidbody,
			// with the cap left unscaled.
			if (scale <= 0f) {
				velocity = rb.r.velocity;
				al = rb.r.angularVelocity;
				scale = 1f;
			}

			if (velocity.magnitude > m_death.m_deathBoneMaxVel * scale) {
				velocity = velocity.normalized * (m_death.m_deathBoneMaxVel * scale);
			}
			if (al.magnitude > m_death.m_deathBoneMaxAngular * scale) {
				al = al.normalized * (m_death.m_deathBoneMaxAngular * scale);
			}

			DeathBone bone = new DeathBone(velocity, al);
			m_deathBones.Add(rb, bone);

			// After the snapshot, bones are stopped and woken. Gravity is off on the raw component
			// but on through the timeline.
			rb.timeline.rigidbody.velocity = Vector3.zero;
			rb.timeline.rigidbody.angularVelocity = Vector3.zero;
			rb.timeline.rigidbody.component.useGravity = false;
			rb.timeline.rigidbody.useGravity = true;

			rb.timeline.rigidbody.component.WakeUp ();
		}

		m_ragdollWakeupComplete = true;
	}
}
