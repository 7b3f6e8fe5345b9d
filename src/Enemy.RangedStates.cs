/*
 * Runs the ranged-weapon combat states of an enemy. Each state has an entry method (To...), a
 * per-frame Update and an Exit, and each Update picks the next AIState by comparing the flat
 * distance to the target with the projectile weapon's range bands: undesired, desired, aim range
 * and max. The three firing states share FiringBehaviourUpdate, which switches the laser sight,
 * turns the body and the IK aim target toward the last known target angle, and returns the capped
 * aim range. Fire shoots only after a chain of checks on alert level, laser, IK weight, aim angle
 * and the reload timer. When the target has been lost longer than the blind-fire duration, every
 * state Update falls back, by search mode, to standing, patrolling or investigating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using HeavyDutyInspector;
using DarkTonic.MasterAudio;
using Chronos;

public partial class Enemy : WeaponHolder, CollisionReceiver, IRestOnLevelLeave {
	/// <summary>
	/// Turns toward the last known target angle at search rotation speed, ticks the dodge cooldown
	/// and retarget timer, and switches to a firing state once the target is close enough. It does
	/// nothing when the active weapon is not a WeaponProjectile.
	/// </summary>
	private void ApproachUpdate() {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			return;
		}

		UpdateTargeting();

		// DeltaAngle wraps correctly, so a facing of 350 against a target angle of 10 counts as 20
		// degrees off, not 340. Differences up to AimMinAngle leave the facing unchanged.
		if (Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.y, m_lastKnownTargetingAngle)) > m_attacking.m_activeWeapon.AimMinAngle) {
			// The step is clamped to m_rotSpeed * deltaTime; at 180 degrees per second and 0.02 s
			// the body turns at most 3.6 degrees this frame.
			float newAngle = Mathf.MoveTowardsAngle(transform.rotation.eulerAngles.y, m_lastKnownTargetingAngle, m_searching.m_rotSpeed * time.deltaTime);
			transform.rotation = Quaternion.Euler(0, newAngle, 0);
		}

		m_dodging.m_dodgeCooldownTimer -= time.deltaTime;
		m_attacking.m_retargetTimer += time.deltaTime;

		// TargetShifted resets m_retargetTimer to 0, so no state change happens here until
		// m_retargetDelay has passed again.
		if (m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay) {
			Vector3 diff = m_target.transform.position - transform.position;
			diff.y = 0;
			// This is the horizontal distance, because the height difference was zeroed on the
			// previous line.
			float distSqr = diff.magnitude;

			float aimRange = FOVAimRange(new Vector2(diff.x, diff.z));

			// The aim range from FOVAimRange is capped so that it never exceeds the weapon's
			// maximum range.
			aimRange = Mathf.Min(aimRange, weapon.AttackRangeMax);

			// The agent walks to the last known position, not the target's live transform.
			m_nav.SetDestination(m_lastKnownTargetPosition);
			// The bands are tested from nearest outward. With undesired 3, desired 8 and aim range
			// 15, a distance of 2 gives RetreatAndFire, 5 gives StandAndFire and 12 gives
			// ApproachAndFire, while 20 keeps Approach.
			if (distSqr <= weapon.AttackRangeUndesired) {
				m_movementState.CurrentState = AIState.RetreatAndFire;
			} else if (distSqr <= weapon.AttackRangeDesired) {
				m_movementState.CurrentState = AIState.StandAndFire;
			} else if (distSqr <= aimRange) {
				m_movementState.CurrentState = AIState.ApproachAndFire;
			}
		} else if (m_target == null && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration) {
			if (m_searchMode == SearchMode.HoldPosition) {
				m_movementState.CurrentState = AIState.JustStandThere;
			} else if (m_searchMode == SearchMode.Defensive) {
				m_movementState.CurrentState = AIState.Patrol;
			} else {
				CreateOrUpdateInvestigateGhost(m_lastKnownTargetPosition, m_lastKnownTargetRot);

				// The investigate ghost is refreshed every frame, but the state is assigned only
				// when it is not already MoveToInvestigate.
				if (m_movementState.CurrentState != AIState.MoveToInvestigate) {
					m_movementState.CurrentState = AIState.MoveToInvestigate;
				}
			}
		}
	}

	/// <summary>
	/// Approach leaves nothing to undo on exit; the nav destination set during updates stays as it
	/// is.
	/// </summary>
	private void ApproachExit(AIState nextState) {

	}

	/// <summary>
	/// Targets the agent's own position, stops it and clears its path, so the enemy stands where it
	/// is while firing.
	/// </summary>
	private void ToStandAndFire() {
		if (m_nav != null) {
			m_nav.SetDestination(transform.position);
			m_nav.Stop();
			m_nav.ResetPath();
		}
	}

	/// <summary>
	/// Shared per-frame aiming step for the firing states. currentAimRange stays 0 if the active
	/// weapon is not a WeaponProjectile; otherwise it is capped at AttackRangeMax at the end.
	/// </summary>
	private void FiringBehaviourUpdate(out float currentAimRange) {
		currentAimRange = 0;

		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			return;
		}

		// m_isAiming makes the slowdown to m_aimingMoveSpeed happen once; the Exit methods clear
		// it again.
		if (!m_attacking.m_isAiming && m_alertedness == AIAlertLevel.AIAlertLevels.ALERT) {
			m_attacking.m_isAiming = true;

			if (m_nav != null) {
				time.navMeshAgent.speed = m_attacking.m_aimingMoveSpeed;
			}
		}

		// The laser turns on when the enemy is alert and not reloading, and either the target is
		// within max range and inside the aim FOV, or there is no target at all.
		if (!m_attacking.m_isLaserSightActive) {
			if (m_alertedness == AIAlertLevel.AIAlertLevels.ALERT && !m_attacking.m_isReloading) {
				if (m_target != null) {
					if (m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay) {
						// Measured from AimStartPos, the aim origin, rather than the body
						// position.
						Vector3 toTargetAimStart = m_target.transform.position - AimStartPos;
						currentAimRange = FOVAimRange(new Vector2(toTargetAimStart.x, toTargetAimStart.z));

						toTargetAimStart.y = 0;

						Vector3 aimDir = AimDir;

						// Both conditions must hold: the flat distance is below AttackRangeMax,
						// and FOVCheck accepts the target within FOVAimAngle and the current aim
						// range.
						if (toTargetAimStart.magnitude < weapon.AttackRangeMax && FOVCheck(aimDir, toTargetAimStart, FOVAimAngle, currentAimRange)) {
							m_attacking.m_isLaserSightActive = true;

							// The sound plays only if the weapon asks for it and does not need a
							// reload.
							if (weapon.PlayLaserSightSound && !weapon.NeedsReload) {
								MasterAudio.PlaySound3DFollowTransformAndForget("laserSightOn", null);
							}
						}
					}
				} else {
					Vector3 currRot = transform.rotation.eulerAngles;
					currentAimRange = FOVAimRange(new Vector2(currRot.x, currRot.z));

					// With no target, the laser goes on without any range or FOV test, and the
					// sound ignores PlayLaserSightSound.
					m_attacking.m_isLaserSightActive = true;
					MasterAudio.PlaySound3DFollowTransformAndForget("laserSightOn", null);
				}
			} else if (m_target != null) {
				Vector3 toTargetAimStart = m_target.transform.position - AimStartPos;
				currentAimRange = FOVAimRange(new Vector2(toTargetAimStart.x, toTargetAimStart.z));
			} else {
				Vector3 currRot = transform.rotation.eulerAngles;
				currentAimRange = FOVAimRange(new Vector2(currRot.x, currRot.z));
			}
		} else {
			// A laser that is already on is switched off as soon as a reload starts or is needed.
			if (m_attacking.m_isReloading || weapon.NeedsReload) {
				m_attacking.m_isLaserSightActive = false;
			}

			if (m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay) {
				Vector3 toTargetAimStart = m_target.transform.position - AimStartPos;
				toTargetAimStart.y = 0;

				Vector3 aimDir = AimDir;

				currentAimRange = FOVAimRange(new Vector2(toTargetAimStart.x, toTargetAimStart.z));

				// The laser goes off when the target leaves max range or the aim FOV; with no
				// target it stays on.
				if (toTargetAimStart.magnitude > weapon.AttackRangeMax || !FOVCheck(aimDir, toTargetAimStart, FOVAimAngle, currentAimRange)) {
					m_attacking.m_isLaserSightActive = false;
				}
			}
		}

		if (weapon != null) {
			// The weapon's IsAiming mirrors the laser state every frame.
			weapon.IsAiming = m_attacking.m_isLaserSightActive;
		}

		UpdateTargeting();

		if (m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay) {
			Vector3 diff = m_target.transform.position - transform.position;
			diff.y = 0;
			float distSqr = diff.magnitude;

			// Atan2(x, z) gives a yaw in degrees with 0 along +z and 90 along +x, matching Unity's
			// Y rotation; a diff of (1, 0, 1) gives 45.
			float angle = Mathf.Atan2(diff.x, diff.z) * Mathf.Rad2Deg;

			Vector3 toTargetAimStart = m_target.transform.position - AimStartPos;
			// The angle measured from the aim origin drives the IK aim target and Fire's tolerance
			// check.
			float angleAimStart = Mathf.Atan2(toTargetAimStart.x, toTargetAimStart.z) * Mathf.Rad2Deg;

			m_lastKnownTargetingAngle = angle;
			m_lastKnownTargetingAimAngle = angleAimStart;

			if (UnityEngine.Random.Range(0, 1f) > 0.5f) {
				angle += Mathf.Lerp(0, CurrentAlertLevel.AimInaccuracyAngle, Mathf.Max(0, distSqr - 2) / FOVRange(new Vector2(diff.x, diff.z)));
			} else {
				angle -= Mathf.Lerp(0, CurrentAlertLevel.AimInaccuracyAngle, Mathf.Max(0, distSqr -2) / FOVRange(new Vector2(diff.x, diff.z)));
			}

			// Runs only while a target is in view and the retarget delay has passed.
			MaintainAlertedness();

			// The IK aim target swings around AimStartPos toward the aim angle at m_aimRotSpeed
			// and is placed 3 units out on the horizontal plane; a testAngle of 90 puts it at
			// AimStartPos + (3, 0, 0).
			Vector3 direction = m_model.m_aimTarget.position - AimStartPos;
			direction.y = 0;
			float currentAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
			float testAngle = Mathf.MoveTowardsAngle(currentAngle, m_lastKnownTargetingAimAngle, m_attacking.m_aimRotSpeed * time.deltaTime);
			direction = new Vector3(Mathf.Sin(testAngle * Mathf.Deg2Rad), 0, Mathf.Cos(testAngle * Mathf.Deg2Rad));
			m_model.m_aimTarget.position = AimStartPos + direction.normalized * 3;
		} else {
			// In the firing states the retarget timer advances only in this branch; Approach and
			// Retreat advance it every frame.
			m_attacking.m_retargetTimer += time.deltaTime;

			// When idle (not reloading, attack timer done, reload timer exactly 0) with no target,
			// the shoot delay is cleared so the next Fire is not held back.
			if (!m_attacking.m_isReloading && m_attacking.m_attackTimer <= 0 && m_attacking.m_attackReloadTimer == 0 && m_target == null) {
				m_attacking.m_shootDelayTimer = 0;
			}
		}

		// The body turns here at the weapon's AimRotSpeed, whereas Approach and Retreat use the
		// search rotation speed.
		if (Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.y, m_lastKnownTargetingAngle)) > m_attacking.m_activeWeapon.AimMinAngle) {
			float newAngle = Mathf.MoveTowardsAngle(transform.rotation.eulerAngles.y, m_lastKnownTargetingAngle, m_attacking.m_activeWeapon.AimRotSpeed * time.deltaTime);
			transform.rotation = Quaternion.Euler(0, newAngle, 0);
		}

		currentAimRange = Mathf.Min(currentAimRange, weapon.AttackRangeMax);
	}

	/// <summary>
	/// Maps a distance to a movement state using the weapon's range bands. Stationary enemies go to
	/// StationaryFiring unless they are already force-aiming.
	/// </summary>
	private void SwitchMovementFromRange(float dist, WeaponProjectile weapon) {
		if (!m_isStationary) {
			if (dist > weapon.AttackRangeMax) {
				// HoldPosition beyond max range keeps StandForceAiming if it is already active;
				// otherwise the enemy just stands there.
				if (m_searchMode == SearchMode.HoldPosition && m_movementState.CurrentState == AIState.StandForceAiming) {
					m_movementState.CurrentState = AIState.StandForceAiming;
				} else if (m_searchMode == SearchMode.HoldPosition) {
					m_movementState.CurrentState = AIState.JustStandThere;
				} else if (m_movementState.CurrentState != AIState.Approach) {
					m_movementState.CurrentState = AIState.Approach;
				}
			} else if (dist < weapon.AttackRangeUndesired) {
				// HoldPosition never retreats, so a target that is too close still gets
				// StandAndFire.
				if (m_searchMode == SearchMode.HoldPosition) {
					m_movementState.CurrentState = AIState.StandAndFire;
				} else if (m_movementState.CurrentState != AIState.Retreat) {
					m_movementState.CurrentState = AIState.RetreatAndFire;
				}
			} else if (dist <= weapon.AttackRangeDesired) {
				if (m_movementState.CurrentState != AIState.StandAndFire) {
					m_movementState.CurrentState = AIState.StandAndFire;
				}
			} else if (m_searchMode == SearchMode.HoldPosition) {
				m_movementState.CurrentState = AIState.StandAndFire;
			} else if (m_movementState.CurrentState != AIState.ApproachAndFire) {
				m_movementState.CurrentState = AIState.ApproachAndFire;
			}
		} else if (m_movementState.CurrentState != AIState.StandForceAiming) {
			m_movementState.CurrentState = AIState.StationaryFiring;
		}
	}

	/// <summary>
	/// Fires in place and leaves only when the target's distance crosses the aim range or the
	/// undesired band.
	/// </summary>
	private void StandAndFireUpdate() {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			return;
		}

		m_dodging.m_dodgeCooldownTimer -= time.deltaTime;

		float currentAimRange;

		FiringBehaviourUpdate(out currentAimRange);

		if (m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay) {
			Vector3 diff = m_target.transform.position - transform.position;
			diff.y = 0;
			float distSqr = diff.magnitude;

			if (m_searchMode == SearchMode.HoldPosition) {
				// HoldPosition only gives up when the target moves beyond the current aim range;
				// it never retreats or approaches.
				if (distSqr > currentAimRange) {
					m_movementState.CurrentState = AIState.JustStandThere;
				}
			} else {
				// Between AttackRangeUndesired and the aim range the state stays StandAndFire.
				if (distSqr > currentAimRange) {
					m_movementState.CurrentState = AIState.Approach;
				} else if (distSqr < weapon.AttackRangeUndesired) {
					m_movementState.CurrentState = AIState.RetreatAndFire;
				}
			}
		} else if (m_target == null && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration) {
			if (m_searchMode == SearchMode.HoldPosition) {
				m_movementState.CurrentState = AIState.JustStandThere;
			} else if (m_searchMode == SearchMode.Defensive) {
				m_movementState.CurrentState = AIState.Patrol;
			} else {
				CreateOrUpdateInvestigateGhost(m_lastKnownTargetPosition, m_lastKnownTargetRot);
				if (m_movementState.CurrentState != AIState.MoveToInvestigate) {
					m_movementState.CurrentState = AIState.MoveToInvestigate;
				}
			}
		}
	}

	/// <summary>
	/// Undoes the aiming set up by FiringBehaviourUpdate: clears m_isAiming so the next firing
	/// state slows the agent again, restores AlertedMoveSpeed, and turns off the laser and the
	/// weapon's IsAiming.
	/// </summary>
	private void StandAndFireExit(AIState nextState) {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			return;
		}

		m_attacking.m_isAiming = false;

		if (m_nav != null) {
			time.navMeshAgent.speed = CurrentAlertLevel.AlertedMoveSpeed;
		}

		m_attacking.m_isLaserSightActive = false;

		if (weapon != null) {
			weapon.IsAiming = false;
		}
	}

	/// <summary>
	/// Resumes and enables the agent, heading for the last known target position.
	/// </summary>
	private void ToApproachAndFire() {
		if (m_nav != null) {
			m_nav.SetDestination(m_lastKnownTargetPosition);
			m_nav.Resume();
			m_nav.enabled = true;
		}
	}

	private void ApproachAndFireUpdate() {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			return;
		}

		m_dodging.m_dodgeCooldownTimer -= time.deltaTime;

		float currentAimRange;

		FiringBehaviourUpdate(out currentAimRange);

		if (m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay) {
			Vector3 diff = m_target.transform.position - transform.position;
			diff.y = 0;
			float distSqr = diff.magnitude;

			// The destination is refreshed every frame so the agent follows the latest known
			// position.
			m_nav.SetDestination(m_lastKnownTargetPosition);
			// Beyond desired but within the aim range, the state stays ApproachAndFire.
			if (distSqr <= weapon.AttackRangeUndesired) {
				m_movementState.CurrentState = AIState.RetreatAndFire;
			} else if (distSqr <= weapon.AttackRangeDesired) {
				m_movementState.CurrentState = AIState.StandAndFire;
			} else if (distSqr > currentAimRange) {
				m_movementState.CurrentState = AIState.Approach;
			}
		} else if (m_target == null && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration) {
			if (m_searchMode == SearchMode.HoldPosition) {
				m_movementState.CurrentState = AIState.JustStandThere;
			} else if (m_searchMode == SearchMode.Defensive) {
				m_movementState.CurrentState = AIState.Patrol;
			} else {
				CreateOrUpdateInvestigateGhost(m_lastKnownTargetPosition, m_lastKnownTargetRot);
				if (m_movementState.CurrentState != AIState.MoveToInvestigate) {
					m_movementState.CurrentState = AIState.MoveToInvestigate;
				}
			}
		}
	}

	/// <summary>
	/// Same cleanup as StandAndFireExit, so whichever firing state follows starts aiming from
	/// scratch.
	/// </summary>
	private void ApproachAndFireExit(AIState nextState) {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			return;
		}

		m_attacking.m_isAiming = false;

		if (m_nav != null) {
			time.navMeshAgent.speed = CurrentAlertLevel.AlertedMoveSpeed;
		}

		m_attacking.m_isLaserSightActive = false;

		if (weapon != null) {
			weapon.IsAiming = false;
		}
	}

	/// <summary>
	/// Backs away at BackwardsMoveSpeed toward a point from CalculateBackUpPosition, which is given
	/// the desired range.
	/// </summary>
	private void ToRetreatAndFire() {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;
		if (weapon == null) {
			return;
		}

		if (m_nav != null) {
			time.navMeshAgent.speed = CurrentAlertLevel.BackwardsMoveSpeed;
			Vector3 backUpPoint = CalculateBackUpPosition(weapon.AttackRangeDesired);
			m_nav.SetDestination(backUpPoint);
			m_nav.Resume();
		}
	}

	private void RetreatAndFireUpdate() {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			return;
		}

		m_dodging.m_dodgeCooldownTimer -= time.deltaTime;

		float currentAimRange;

		FiringBehaviourUpdate(out currentAimRange);

		if (m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay) {
			Vector3 diff = m_target.transform.position - transform.position;
			diff.y = 0;
			float distSqr = diff.magnitude;

			// Beyond the aim range gives Approach, at or past desired range gives StandAndFire,
			// and closer than AttackRangeMin gives Retreat without firing; between min and desired
			// the enemy keeps retreating while firing.
			if (distSqr > currentAimRange) {
				m_movementState.CurrentState = AIState.Approach;
			} else if (distSqr >= weapon.AttackRangeDesired) {
				m_movementState.CurrentState = AIState.StandAndFire;
			} else if (distSqr < weapon.AttackRangeMin) {
				m_movementState.CurrentState = AIState.Retreat;
			}

			Vector3 hitPoint;

			// On reaching the back-up point, a new one is computed and the speed is reapplied, so
			// the retreat continues until a distance rule changes the state.
			if (m_movementState.CurrentState == AIState.RetreatAndFire && HasReachedDestination(out hitPoint, 1)) {
				Vector3 backUpPoint = CalculateBackUpPosition(weapon.AttackRangeDesired);
				time.navMeshAgent.speed = CurrentAlertLevel.BackwardsMoveSpeed;
				m_nav.SetDestination(backUpPoint);
			}
		} else if (m_target == null && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration) {
			if (m_searchMode == SearchMode.HoldPosition) {
				m_movementState.CurrentState = AIState.JustStandThere;
			} else if (m_searchMode == SearchMode.Defensive) {
				m_movementState.CurrentState = AIState.Patrol;
			} else {
				CreateOrUpdateInvestigateGhost(m_lastKnownTargetPosition, m_lastKnownTargetRot);
				if (m_movementState.CurrentState != AIState.MoveToInvestigate) {
					m_movementState.CurrentState = AIState.MoveToInvestigate;
				}
			}
		}
	}

	/// <summary>
	/// Clears aiming and laser state; the agent speed is left as it is.
	/// </summary>
	private void RetreatAndFireExit(AIState nextState) {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			return;
		}

		m_attacking.m_isAiming = false;

		m_attacking.m_isLaserSightActive = false;

		if (weapon != null) {
			weapon.IsAiming = false;
		}
	}

	/// <summary>
	/// Same setup as ToRetreatAndFire: backwards speed and a back-up destination based on the
	/// desired range.
	/// </summary>
	private void ToRetreat() {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;
		if (weapon == null) {
			return;
		}

		if (m_nav != null) {
			time.navMeshAgent.speed = CurrentAlertLevel.BackwardsMoveSpeed;
			Vector3 backUpPoint = CalculateBackUpPosition(weapon.AttackRangeDesired);
			m_nav.SetDestination(backUpPoint);
			m_nav.Resume();
		}
	}

	/// <summary>
	/// Retreats without FiringBehaviourUpdate, so it turns the body and records
	/// m_lastKnownTargetingAngle itself.
	/// </summary>
	private void RetreatUpdate() {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			return;
		}

		UpdateTargeting();

		if (Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.y, m_lastKnownTargetingAngle)) > m_attacking.m_activeWeapon.AimMinAngle) {
			float newAngle = Mathf.MoveTowardsAngle(transform.rotation.eulerAngles.y, m_lastKnownTargetingAngle, m_searching.m_rotSpeed * time.deltaTime);
			transform.rotation = Quaternion.Euler(0, newAngle, 0);
		}

		m_dodging.m_dodgeCooldownTimer -= time.deltaTime;
		m_attacking.m_retargetTimer += time.deltaTime;

		if (m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay) {
			Vector3 diff = m_target.transform.position - transform.position;
			diff.y = 0;
			float distSqr = diff.magnitude;

			float angle = Mathf.Atan2(diff.x, diff.z) * Mathf.Rad2Deg;

			m_lastKnownTargetingAngle = angle;

			// With min 2, desired 8 and max 20, a distance of 25 gives Approach, 10 gives
			// StandAndFire and 5 gives RetreatAndFire, while 1 keeps Retreat.
			if (distSqr > weapon.AttackRangeMax) {
				m_movementState.CurrentState = AIState.Approach;
			} else if (distSqr >= weapon.AttackRangeDesired) {
				m_movementState.CurrentState = AIState.StandAndFire;
			} else if (distSqr >= weapon.AttackRangeMin) {
				m_movementState.CurrentState = AIState.RetreatAndFire;
			}

			Vector3 hitPoint;

			// Picks a fresh back-up point once the current one is reached, so the enemy keeps
			// moving away.
			if (m_movementState.CurrentState == AIState.Retreat && HasReachedDestination(out hitPoint, 1)) {
				Vector3 backUpPoint = CalculateBackUpPosition(weapon.AttackRangeDesired);
				m_nav.SetDestination(backUpPoint);
			}
		} else if (m_target == null && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration) {
			if (m_searchMode == SearchMode.HoldPosition) {
				m_movementState.CurrentState = AIState.JustStandThere;
			} else if (m_searchMode == SearchMode.Defensive) {
				m_movementState.CurrentState = AIState.Patrol;
			} else {
				CreateOrUpdateInvestigateGhost(m_lastKnownTargetPosition, m_lastKnownTargetRot);
				if (m_movementState.CurrentState != AIState.MoveToInvestigate) {
					m_movementState.CurrentState = AIState.MoveToInvestigate;
				}
			}
		}
	}

	/// <summary>
	/// Retreat leaves nothing to undo on exit.
	/// </summary>
	private void RetreatExit(AIState nextState) {

	}

	/// <summary>
	/// Seeing a target raises the alert level, then a chain of early returns decides whether a shot
	/// is actually taken this call.
	/// </summary>
	private void Fire() {
		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;
		if (weapon == null) {
			return;
		}

		if (m_target != null) {
			// The see-player voice line plays only on the change into ALERT, not on every call.
			if (m_alertedness != AIAlertLevel.AIAlertLevels.ALERT) {
				PlayVO(m_voxSet.seePlayer, true, false);
			}

			ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);
		}

		// Set by TargetShifted; while it is positive no shot is taken.
		if (m_attacking.m_shootDelayTimer > 0) {
			return;
		}

		if (m_alertedness != AIAlertLevel.AIAlertLevels.ALERT) {
			return;
		}

		if (!m_attacking.m_isLaserSightActive) {
			return;
		}

		// Shots wait until the IK solvers are fully weighted, at exactly 1.
		if (m_model.m_aimIK != null && m_model.m_aimIK.solver.IKPositionWeight != 1) {
			return;
		}

		if (m_model.m_ik != null && m_model.m_ik.solver.IKPositionWeight != 1) {
			return;
		}

		// With a target, the aim direction must lie within AimInaccuracyAngle of the last recorded
		// aim angle; a NaN angle blocks the shot.
		if (m_target != null) {
			Vector3 aimDir = AimDir;
			float angle = Mathf.Atan2(aimDir.x, aimDir.z) * Mathf.Rad2Deg;

			if (float.IsNaN(m_lastKnownTargetingAimAngle) || Mathf.Abs(Mathf.DeltaAngle(angle, m_lastKnownTargetingAimAngle)) > CurrentAlertLevel.AimInaccuracyAngle) {
				return;
			}
        } else {
            Vector3 aimDir = AimDir;
            float angle = Mathf.Atan2(aimDir.x, aimDir.z) * Mathf.Rad2Deg;

            // Without a target, the body yaw is compared with the last aim angle against
            // AimMinAngle instead.
            if (float.IsNaN(m_lastKnownTargetingAimAngle) || Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.y, m_lastKnownTargetingAimAngle)) > m_attacking.m_activeWeapon.AimMinAngle) {
                return;
            }
        }

        // Shoots only after the reload timer has run out, then restarts both the attack timer and
        // the reload timer from the weapon.
        if (m_attacking.m_attackReloadTimer <= 0) {
			m_attacking.m_isReloading = false;

			weapon.ToAttack();
			// Toggled on each shot so that consecutive shots alternate sides; when m_recoilLeft is
			// missing, the left shot uses m_recoil instead.
			m_attacking.m_isLeftAttack = !m_attacking.m_isLeftAttack;

			if (m_attacking.m_isLeftAttack && m_model.m_recoilLeft != null) {
				m_model.m_recoilLeft.Fire(weapon.Recoil);
			} else if (m_model.m_recoil != null) {
				m_model.m_recoil.Fire(weapon.Recoil);
			}

			if (m_model.m_recoilNoIK != null) {
				m_model.m_recoilNoIK.Fire(weapon.Recoil);
			}
			
			m_attacking.m_attackTimer = m_attacking.m_activeWeapon.AttackTime;
			m_attacking.m_attackReloadTimer = m_attacking.m_activeWeapon.AttackCooldown;
		}
	}

	/// <summary>
	/// Coroutine that scales the reload animation to the weapon's ReloadTime. A 2 s clip with a
	/// ReloadTime of 1 s gives a playback speed of 2.
	/// </summary>
	private IEnumerator SetReloadLength() {
		if (m_model.m_animator == null) {
			yield break;
		}

		// The reload clip is read from layer index 1, so at least two layers are needed.
		if (m_model.m_animator.layerCount < 2) {
			yield break;
		}

		WeaponProjectile weapon = m_attacking.m_activeWeapon as WeaponProjectile;

		if (weapon == null) {
			yield break;
		}

		// Waits two end-of-frame points so the animator transition into the reload clip has
		// started before the next clip is read.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		AnimatorClipInfo[] clipInfos = m_model.m_animator.GetNextAnimatorClipInfo(1);

		// The clip list is empty when no transition is in progress, and then the speed is left
		// unchanged.
		if (clipInfos.Length > 0) {
			m_model.m_animator.SetFloat("PlaybackSpeedOverride", clipInfos[0].clip.length / weapon.ReloadTime);
		}
	}

	/// <summary>
	/// Records the weapon as the last active one, puts it into idle and drops it when it is empty.
	/// </summary>
	private void StopAttack(WeaponProjectile weapon) {
		if (weapon != null) {
			m_attacking.m_lastActiveWeapon = weapon;
			weapon.ToIdle();
			if (weapon.IsEmpty) {
				DropWeapon(true);
			}
		}
	}

	/// <summary>
	/// With no target, keeps blind-firing until BlindFireDuration, then investigates. With a
	/// target, the range switch is skipped in states where CanDodgeInState is true. This distance
	/// uses the full direction magnitude, including height, unlike the flat distances in the state
	/// updates.
	/// </summary>
	private void UpdateTarget(VisibilityInfo priorityTarget, WeaponProjectile weapon) {
		if (weapon == null) {
			return;
		}

		if (m_target == null) {
			if (m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration) {
				CreateOrUpdateInvestigateGhost(m_lastKnownTargetPosition, m_lastKnownTargetRot);
			} else {
				Fire();
			}
		} else if (priorityTarget != null && !CanDodgeInState(m_movementState.CurrentState)) {
			float dist = priorityTarget.direction.magnitude;
			SwitchMovementFromRange(dist, weapon);
		}
	}

	private void TargetShifted(VisibilityInfo priorityTarget, WeaponProjectile weapon) {
		// Resetting the timer holds back range-based state changes until m_retargetDelay has
		// passed again.
		m_attacking.m_retargetTimer = 0;

		if (priorityTarget != null) {
			// With m_fireAfterShiftChance 0.3, a roll of 0.2 clears the target and the shoot
			// delay, so Fire can blind-fire at once; a roll of 0.5 sets a fresh random shoot delay
			// instead.
			if (m_attacking.m_fireAfterShiftChance > UnityEngine.Random.Range(0, 1f)) {
				Vector3 toTarget = m_target.transform.position - transform.position;
				float angle = Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg;

				m_target = null;
				m_attacking.m_shootDelayTimer = 0;
			} else {
				m_attacking.m_shootDelay.Randomize();
				m_attacking.m_shootDelayTimer = m_attacking.m_shootDelay.Value;
			}
		}
	}

	/// <summary>
	/// After a dodge the enemy always returns to StandAndFire, and the next update re-checks the
	/// range.
	/// </summary>
	private void DodgeComplete(WeaponProjectile weapon) {
		m_movementState.CurrentState = AIState.StandAndFire;
	}

	void OnCollisionEnter(Collision col) {

	}

	/// <summary>
	/// Returns true while the enemy is dead or knockback is active. Knockback velocity is reapplied
	/// each frame until the timer runs out, then zeroed; a 0.3 s timer at 0.1 s frames lasts
	/// roughly three frames.
	/// </summary>
	private bool UpdateKnockback() {
		if (IsDead) {
			return true;
		}

		if (m_death.m_knockbackTimer > 0) {
			m_death.m_knockbackTimer -= time.deltaTime;

			if (m_death.m_knockbackTimer > 0) {
				time.rigidbody.velocity = m_death.m_knockback;
			} else if (!IsDead) {
				time.rigidbody.velocity = Vector3.zero;
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Passes an empty LayerMask for allowable obstructions and no list to collect them.
	/// </summary>
	private bool CheckVisibilityRaycast(Vector3 targetDir, GameObject desiredTarget, bool useFOVDistance, LayerMask mask) {
		return CheckVisibilityRaycast(targetDir, desiredTarget, useFOVDistance, mask, new LayerMask(), null);
	}

	private bool CheckVisibilityRaycast(Vector3 targetDir, GameObject desiredTarget, bool useFOVDistance, LayerMask mask, LayerMask allowableObstructions, List<GameObject> allowedObstructionsFound) {
		// Rays start at the centre of the collider's bounds; the collider is looked up on every
		// call.
		Vector3 mover = GetComponent<Collider>().bounds.center;

		return CheckVisibilityRaycast(mover, targetDir, desiredTarget, useFOVDistance, mask, allowableObstructions, allowedObstructionsFound);
	}
}
