/*
 * Runs the enemy's per-frame AI. Update handles death, alert detection, the movement state
 * machine, weapons and aim IK blending. FixedUpdate switches limb IK on or off by visibility, and
 * LateUpdate feeds alert, speed and spin values to the animator from the frame's movement. The
 * EndOfFrameUpdate coroutine records the aim origin and flat aim direction after posing.
 * UpdateAlerts scans the level's AIVisible list through a view cone, ProcessAlert reacts to newly
 * seen objects, and ChangeAlertLevel adjusts the shared level and speaking counts in s_sharedInfo.
 * Voice lines, patrol stepping, alarm lookup by nav path length and last-known-position ghosts
 * complete the behaviour.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;
using DarkTonic.MasterAudio;

/// <summary>
/// Main Enemy class.
/// Performs AI.
/// Contains inherited instances of Attacking, Searching, Death (see also).
/// </summary>
public partial class Enemy : WeaponHolder, CollisionReceiver, IRestOnLevelLeave
{	
	/// <summary>
	/// Stores the route, where null clears it. For a non-null route it starts at
	/// m_firstWaypointIdx, optionally warping onto it.
	/// </summary>
	public void SetPatrolRoute (PatrolRoute route, bool startOnWaypoint)
	{
		m_patrol = route;
		if (route != null) {
			SetCurrentWaypoint (m_firstWaypointIdx, startOnWaypoint);
		}
	}
	
	/// <summary>
	/// Makes waypointIdx current, restarts its randomized wait and points the nav agent at the
	/// neighbour in the current direction. When the lookup in that direction returns null, the
	/// direction flips first, so at a route's end the guard heads back along it.
	/// </summary>
	private void SetCurrentWaypoint (int waypointIdx, bool centreOnWaypoint)
	{
		if (centreOnWaypoint && m_nav != null) {
			m_nav.Warp (m_patrol.GetWaypoint (waypointIdx).transform.position);
		}
		
		m_currentWaypointIdx = waypointIdx;
		
		if (CurrentWaypoint == null) {
			Debug.LogError ("waypoint idx incorrect on " + name);
			return;
		}	
		m_waitTime = CurrentWaypoint.RandomizedWaitTime;
		m_waitTimer = 0f;

		// Zeroing velocity stops the body from carrying momentum into the wait.
		if (time.rigidbody != null && time.rigidbody.component != null) {
			time.rigidbody.velocity = Vector3.zero;
		}

		if (m_goingForward) {
			if (NextWaypoint == null) {
				m_goingForward = false;
			}
		} else {
			if (PreviousWaypoint == null) {
				m_goingForward = true;
			}
		}

		if (m_nav != null) {
			if (m_goingForward && NextWaypoint != null) {
				m_nav.SetDestination (NextWaypoint.transform.position);
			} else if (PreviousWaypoint != null) {
				m_nav.SetDestination (PreviousWaypoint.transform.position);
			}
		}
	}

	/// <summary>
	/// Limb IK is solved with one iteration only while the model is on screen or aiming. Otherwise
	/// weight and iterations drop to zero, so the solver does no work.
	/// </summary>
	public void FixedUpdate()
	{	
		if (m_model == null) {
			return;
		}

		if ((m_model.m_renderer != null && m_model.m_renderer.isVisible) || m_attacking.m_isAiming) {
			if (m_model.m_ik != null) {
				m_model.m_ik.solver.IKPositionWeight = 1f;
				m_model.m_ik.solver.iterations = 1;
			}
		} else {
			if (m_model.m_ik != null) {
				m_model.m_ik.solver.IKPositionWeight = 0f;
				m_model.m_ik.solver.iterations = 0;
			}
		}
	}

	/// <summary>
	/// Loops forever once started and samples after the frame's animation and IK have posed the
	/// model. It falls back to the transform position and the direction from DefaultAimTarget to
	/// the aim target. A live enemy with aim IK uses the IK transform's position and its negative
	/// up axis instead.
	/// </summary>
	IEnumerator EndOfFrameUpdate ()
	{
		while (true) {
			if (m_model != null) {
				m_aimStartPos = transform.position;
				if (!IsDead && m_model != null && m_model.m_aimIK != null) {
					m_aimStartPos = m_model.m_aimIK.solver.transform.position;
				}

				m_aimDir = m_model.m_aimTarget.position - DefaultAimTarget;
				if (!IsDead && m_model != null && m_model.m_aimIK != null) {
					m_aimDir = -m_model.m_aimIK.solver.transform.up;
				}
				// Flattening then normalising leaves a horizontal unit vector, and a purely
				// vertical direction becomes zero.
				m_aimDir.y = 0f;
				m_aimDir = m_aimDir.normalized;
			}
			yield return new WaitForEndOfFrame ();
		}
	}

	void Update()
	{
		//Skip if dead
		if (IsDead) {
			if (m_model != null) {
				foreach (DestructibleBreakCheck c in m_model.DBCs) {
					//Need to set override velocity untill destructible breaks ragdoll
					if (m_model == null || m_model.m_ragdoll == null || m_model.m_ragdoll.RagdollWeight <= 1f) {
						c.overrideVelocity = true;
					} else {
						c.overrideVelocity = false;
					}
					// Ragdoll velocity is copied whether or not the override is on.
					c.velocity = RagdollVelocity;
				}
			}
			// Once the scream delay has run out and screaming is allowed, a 10-unit downward ray
			// from 1 unit above the pelvis that finds no floor marks the body as out the window.
			// It counts the stat once and plays the falling line despite death, without the
			// speaking visual.
			if (!m_death.m_outWindow) {
				RaycastHit hit;
				if (m_death.m_screamSafety <= 0f && m_death.m_canScream && m_model != null && PelvisBone != null && !Physics.Raycast (PelvisBone.position + new Vector3 (0f, 1f, 0f), new Vector3 (0f, -1f, 0f), out hit, 10f, s_sharedInfo.floorMask)) {
					Singleton<StatsManager>.Instance.GetStat ("EnemyOutWindow").IncreaseStat (1f);
					m_death.m_outWindow = true;
					PlayVO (m_voxSet.falling, false, true);
				}
			} else {
				// While flagged, the pelvis must rise or hold level for more than 0.1 s in total
				// before the scream fades and the flag clears, and any downward frame resets that
				// total. Example: three 0.04 s frames reach 0.12 and end it.
				if (m_model != null && m_model.m_pelvis.GetComponent<Chronos.Timeline> ().rigidbody.velocity.y >= 0f) {
					m_death.m_screamSafety += time.deltaTime;
					if (m_death.m_screamSafety > 0.1f) {
						FadeOutTalk ();
						m_death.m_outWindow = false;
					}
				} else {
					m_death.m_screamSafety = 0f;
				}
			}
			UpdateDeath ();
			// A dead enemy goes no further unless its ragdoll exists at zero weight. This return
			// also skips the m_canScream reset at the end.
			if (m_model == null || m_model.m_ragdoll == null || m_model.m_ragdoll.RagdollWeight > 0f) {
				if (time.rigidbody != null) {
					time.rigidbody.velocity = Vector3.zero;
				}
				return;
			}
		}
		// Keeps the agent on the y = 0 plane, but only positions above it are pulled down.
		if (transform.position.y > 0 && m_nav != null && m_nav.enabled) {
			Vector3 newPos = transform.position;
			newPos.y = 0;
			m_nav.Warp (newPos);
		}

		if (Singleton<Game>.Instance.Player == null) {
			return;
		}

		UpdateAlerts ();
		
		m_movementState.Update ();

		UpdateWeapon ();

		// Reload blend time stays 0 for weapons that are not WeaponProjectile.
		float reloadBlendTime = 0f;

		WeaponProjectile projectile = m_attacking.m_activeWeapon as WeaponProjectile;
		if (projectile != null) {
			reloadBlendTime = projectile.ReloadBlendTime;
		}

		// Aim IK is wanted while aiming with an IK weapon, either when not reloading or while
		// m_attackReloadTimer is at most reloadBlendTime.
		if (m_attacking.m_isAiming && (!m_attacking.m_isReloading || m_attacking.m_attackReloadTimer <= reloadBlendTime) && m_attacking.m_activeWeapon.WantsIK) {
			// Parenting the aim target to the level stops it moving with the body, and always
			// animating keeps the pose updated off screen.
			m_model.m_aimTarget.parent = Singleton<Game>.Instance.LevelManager.CurrentLevel.transform;
			if (m_model.m_animator != null) {
				m_model.m_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			}
			if (m_model.m_aimIK != null) {
				m_model.m_aimIK.solver.maxIterations = 2;
				if (m_model.m_aimIK.solver.IKPositionWeight != 1f) {
					float blendWeight;
					if (m_attacking.m_isReloading) {
						blendWeight = reloadBlendTime;
					} else {
						blendWeight = m_attacking.m_activeWeapon.AimWarmUpSpeed;
					}
					// Weight rises linearly and is capped at 1. Example: AimWarmUpSpeed 4 at 0.02
					// s per frame adds 0.08, taking 0 to 1 in 0.25 s. During a reload,
					// reloadBlendTime is the rate instead.
					m_model.m_aimIK.solver.IKPositionWeight = Mathf.Min (m_model.m_aimIK.solver.IKPositionWeight + blendWeight * time.deltaTime, 1f);
				}
			}
		} else {
			if (m_model.m_animator != null) {
				m_model.m_animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
			}
			if (m_model.m_aimIK != null && m_model.m_aimIK.solver.IKPositionWeight != 0f) {
				// Weight falls at the weapon's warm-up rate. The Max clamp lands it on exactly 0,
				// which is when iterations are turned off.
				m_model.m_aimIK.solver.IKPositionWeight = Mathf.Max (m_model.m_aimIK.solver.IKPositionWeight - m_attacking.m_activeWeapon.AimWarmUpSpeed * time.deltaTime, 0f);
				if (m_model.m_aimIK.solver.IKPositionWeight == 0f) {
					m_model.m_aimIK.solver.maxIterations = 0;
				}
			}

			//Rotate aim towards direction faster than turning, reducing delay between facing player and shooting
			if (m_attacking.m_activeWeapon != null && !m_attacking.m_isReloading) {
				// Atan2(x, z) gives degrees from +Z toward +X, like a Y rotation. The aim yaw
				// steps toward the facing yaw by at most m_aimRotSpeed * deltaTime, and the target
				// is rebuilt 3 units out along it. Example: aim 90, facing 0, speed 180 and 0.1 s
				// gives 72.
				float toAhead = Mathf.Atan2 (transform.forward.x, transform.forward.z) * Mathf.Rad2Deg;
				Vector3 diff = m_model.m_aimTarget.position - AimStartPos;
				float toAim = Mathf.Atan2 (diff.x, diff.z) * Mathf.Rad2Deg;
				float newAimRot = Mathf.MoveTowardsAngle (toAim, toAhead, m_attacking.m_aimRotSpeed * time.deltaTime);
				
				diff = new Vector3 (Mathf.Sin (newAimRot * Mathf.Deg2Rad), 0, Mathf.Cos (newAimRot * Mathf.Deg2Rad));
				m_model.m_aimTarget.position = AimStartPos + diff.normalized * 3f;
			}
		}
		
		// This is cleared on every frame that reaches it, so it only holds if set again before the
		// next Update.
		m_death.m_canScream = false;
	}
	
	/// <summary>
	/// Animator values come from how the transform moved since the previous LateUpdate, which is
	/// stored at the end in m_oldPosition and m_oldRotation.
	/// </summary>
	void LateUpdate ()
	{
		if (m_model != null) {
			if (m_model.m_animator != null) {
				// StandForceAiming shows the alert pose even when relaxed.
				if (m_alertedness != AIAlertLevel.AIAlertLevels.RELAXED || m_movementState.CurrentState == AIState.StandForceAiming) {
					m_model.m_animator.SetBool ("IsAlert", true);
				} else {
					m_model.m_animator.SetBool ("IsAlert", false);
				}
			}
			float diffRot = Mathf.DeltaAngle (transform.eulerAngles.y, m_oldRotation);
			Vector3 diff = transform.position - m_oldPosition;
			diff.y = 0f;

			// Forward component of the flat displacement per second, divided by the ALERT level's
			// move speed. A value of 1 means full alerted speed forward, and negatives mean
			// backing. Example: 0.05 forward in 0.02 s is 2.5, which over a speed of 5 gives 0.5.
			float ourSpeed = Vector3.Dot (diff, transform.forward) / time.deltaTime;
			float speed = ourSpeed / m_alertLevels [(int)AIAlertLevel.AIAlertLevels.ALERT].AlertedMoveSpeed;
			// Frames with zero time scale now or last frame are skipped, since they give no usable
			// speed.
			if (m_model.m_animator != null && time.timeScale != 0f && time.lastTimeScale != 0f) {
				m_model.m_animator.SetFloat ("Speed", speed);
			}
				
			if (m_model.m_animator.GetBool ("IsSpinning")) {
				m_spinAnimTimer += time.deltaTime;
			}
			// The spin starts when the enemy turns in place off patrol: zero forward speed and
			// more than 1 degree of yaw change. DeltaAngle(new, old) is positive when yaw
			// decreased. Once stopped turning, the spin ends after 0.5 s of spinning or forward
			// speed above 0.1.
			if (m_movementState.CurrentState != AIState.Patrol && Mathf.Abs (ourSpeed) <= 0f && Mathf.Abs (diffRot) > 1f) {
				m_model.m_animator.SetFloat ("SpinningDir", Mathf.Sign (diffRot));
				m_model.m_animator.SetBool ("IsSpinning", true);
			} else if (m_spinAnimTimer >= 0.5f || Mathf.Abs (ourSpeed) > 0.1f) {
				m_model.m_animator.SetBool ("IsSpinning", false);
				m_spinAnimTimer = 0f;
			}
			m_oldPosition = transform.position;
			m_oldRotation = transform.eulerAngles.y;
		}
	}
	
	/// <summary>
	/// Alert decays one level per step. Each step needs a full TimeBeforeReduceAlert with no
	/// sounding alarm, and ChangeAlertLevel zeroes the timer, so the next step waits again.
	/// </summary>
	void UpdateAlerts()
	{
		m_alertTimer += time.deltaTime;
		if (m_alertedness >= AIAlertLevel.AIAlertLevels.CAUTIOUS && m_alertTimer >= CurrentAlertLevel.TimeBeforeReduceAlert && !Singleton<Game>.Instance.LevelManager.CurrentLevel.IsAlarmSounding) {
			ChangeAlertLevel (m_alertedness - 1);
		}

		// Stationary, investigating or sleeping enemies still decay but look for nothing new.
		if (m_isStationary || m_movementState.CurrentState == AIState.MoveToInvestigate || m_movementState.CurrentState == AIState.Sleep) {
			return;
		}
		
		// Vision is measured from the collider's bounds centre.
		Vector3 enemyPos = GetComponent<Collider> ().bounds.center;

		List<AIVisible> visibles = Singleton<Game>.Instance.LevelManager.CurrentLevel.AIVisibles;

		AIVisible visible;
		
		for (int i = 0; i < visibles.Count; i++) {
			visible = visibles [i];
			if (visible == null || !visible.enabled) {
				continue;
			}
			Vector3 diff = visible.transform.position - enemyPos;
			float angle = Vector3.Angle (diff, transform.forward);
			float maxangle = FOVAngle / 2f;
			
			// A visible is in view within half of FOVAngle from the facing and closer than
			// FOVRange for the flat offset. m_alertCheckPos is set for each candidate before
			// ProcessAlert's raycast, so it ends on the last one in list order.
			if (angle < maxangle && diff.magnitude < FOVRange (new Vector2 (diff.x, diff.z))) {
				m_alertCheckPos = visible.transform.position;
				//This checks if the found visible is an alert
				ProcessAlert (visible, ref diff);
			}
			
		}
	}
	
	/// <summary>
	/// Refreshes the level without escalating past cautious. Relaxed becomes cautious, while
	/// cautious and alert are reapplied, which zeroes the decay timer.
	/// </summary>
	void MaintainAlertedness ()
	{
		switch (m_alertedness) {
		case AIAlertLevel.AIAlertLevels.RELAXED:
		case AIAlertLevel.AIAlertLevels.CAUTIOUS:
			ChangeAlertLevel (AIAlertLevel.AIAlertLevels.CAUTIOUS);
			break;
		case AIAlertLevel.AIAlertLevels.ALERT:
			ChangeAlertLevel (AIAlertLevel.AIAlertLevels.ALERT);
			break;
		}
	}
	
	/// <summary>
	/// Reacts once per visible. A visible joins m_seenObjects on its first successful sighting and
	/// is then ignored until removed.
	/// </summary>
	void ProcessAlert (AIVisible alert, ref Vector3 direction)
	{
		//Nothing to alert if we are dead
		if (IsDead) {
			return;
		}

		//Check visible hasn't got one investigator limit, or if it does, that it has no investigators
		if (alert.OneInvestigatorOnly == false || alert.NumInvestigating == 0) {
			//Check that this is a new visible
			if (!m_seenObjects.Contains (alert) && CheckVisibilityRaycast (direction, alert.gameObject, false, s_sharedInfo.alertSearchMask)) {
				//visible is fresh!
				m_seenObjects.Add (alert);
				
				// A fresh sighting replaces any last-known-position ghost, which is told to forget
				// this enemy and dropped.
				m_mostRecentSeen = alert;
				
				if (m_lastKnownPositionGhost != null) {
					m_lastKnownPositionGhost.Forget (this);
					m_lastKnownPositionGhost = null;
				}
				
				//Need to investigate visible
				if (alert.RequiresInvestigation) {
					switch (m_movementState.CurrentState) {
					case AIState.MoveToInvestigate: //If investigating than check if to forget what we were looking at
						if (m_waitTime >= m_searching.m_investigateTime / 2f) {
							m_movementState.CurrentState = AIState.MoveToInvestigate;
						}
						break;
					// A firing enemy breaks off to investigate only after blind fire has lasted
					// BlindFireDuration, and only in Defensive search mode. Kamikaze never does.
					case AIState.StandAndFire: //If firing at target that is lost
					case AIState.ApproachAndFire:
						if (m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration && m_searchMode == SearchMode.Defensive) {
							m_movementState.CurrentState = AIState.MoveToInvestigate;
						}
						break;
					case AIState.Kamikaze:
						break;
					default: //Any other situaion, always check out visibles
						// Only Defensive search mode switches state here.
						if (m_searchMode == SearchMode.Defensive)
							m_movementState.CurrentState = AIState.MoveToInvestigate;
						break;
					}
				} else if (alert.RunFrom && m_movementState.CurrentState != AIState.RunFromObject) {
					if (m_movementState.CurrentState != AIState.SpinToLook || m_movementState.PreviousState != AIState.RunFromObject) {
						m_movementState.CurrentState = AIState.RunFromObject;
					}
				}
				
				// TriggersAlert raises the level regardless of the state chosen above.
				if (alert.TriggersAlert) {
					ChangeAlertLevel (AIAlertLevel.AIAlertLevels.ALERT);
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the level and zeroes the decay timer even when dead, but dead enemies skip all count,
	/// stat, voice and display updates.
	/// </summary>
	public void ChangeAlertLevel (AIAlertLevel.AIAlertLevels changeToLevel)
	{
		//Store the old alert level
		AIAlertLevel.AIAlertLevels oldLevel = m_alertedness;
		//Set the new alert level
		m_alertedness = changeToLevel;
		//Reset the alert timer
		m_alertTimer = 0f;

		if (IsDead) {
			return;
		}

		// On an actual change, the old level's shared count drops by one. Entering ALERT also
		// rolls a fresh shoot delay.
		if (m_alertedness != oldLevel) {
			switch (oldLevel) {
			case AIAlertLevel.AIAlertLevels.RELAXED:
				s_sharedInfo.numRelaxed--;
				break;
			case AIAlertLevel.AIAlertLevels.CAUTIOUS:
				s_sharedInfo.numCautious--;
				break;
			case AIAlertLevel.AIAlertLevels.ALERT:
				s_sharedInfo.numAlert--;
				break;
			default:
				break;
			}
			if (m_alertedness == AIAlertLevel.AIAlertLevels.ALERT) {
				m_attacking.m_shootDelay.Randomize ();
				m_attacking.m_shootDelayTimer = m_attacking.m_shootDelay.Value;
			}
		}

		Color targetColor = Color.white;
			
		switch (changeToLevel) {
		case AIAlertLevel.AIAlertLevels.RELAXED:
			targetColor = Color.blue;
			m_attacking.m_realizationTimer = 0f;
			// Relaxing from cautious or alert adds back to numRelaxed. The relax line plays only
			// if ALERT was not reached since the last relax: relaxed, cautious, relaxed plays it,
			// but relaxed, alert, cautious, relaxed does not. An old level of NUM_ALERT_LEVELS
			// also counts as relaxed.
			switch (oldLevel) {
			case AIAlertLevel.AIAlertLevels.CAUTIOUS:
			case AIAlertLevel.AIAlertLevels.ALERT:
				s_sharedInfo.numRelaxed++;
				if (!m_gotToAlertFromRelaxed) {
					PlayVO (m_voxSet.relaxFromCaution);
				}
				m_gotToAlertFromRelaxed = false;
				break;
			case AIAlertLevel.AIAlertLevels.NUM_ALERT_LEVELS:
				s_sharedInfo.numRelaxed++;
				break;
			default:
				break;
			}
			break;
		case AIAlertLevel.AIAlertLevels.CAUTIOUS:
			// Stats and counts move only on a change, so repeated calls at the same level do not
			// inflate them.
			if (m_alertedness != oldLevel) {
				Singleton<StatsManager>.Instance.GetStat ("EnemiesCautioned").IncreaseStat (1f);
				s_sharedInfo.numCautious++;
			}
			targetColor = Color.yellow;
			break;
		case AIAlertLevel.AIAlertLevels.ALERT:
			if (m_alertedness != oldLevel) {
				Singleton<StatsManager>.Instance.GetStat ("EnemiesAlerted").IncreaseStat (1f);
				s_sharedInfo.numAlert++;
			}
			m_gotToAlertFromRelaxed = true;
			// A mobile, patrolling enemy with no target starts searching nearby when alerted.
			if (!m_isStationary && m_movementState.CurrentState == AIState.Patrol && m_target == null) {
				StartSearchingNearby ();
			}
			targetColor = Color.red;
			break;
		}

		if (m_alertLevelDisplay != null) {
			m_alertLevelDisplay.material.color = targetColor;
		}
	
		m_searching.m_rotSpeed = CurrentAlertLevel.RotationSpeed;
	}

	/// <summary>
	/// Plays a random-chance voice cue that follows the pelvis, or follows the transform when there
	/// is no model.
	/// </summary>
	void PlayVO (RandomizedSoundSet soundInfo, bool showSpeakingVisual = true, bool evenIfDead = false)
	{
		if (IsDead && !evenIfDead) {
			return;
		}
		// The roll is inclusive, so a chanceToActivate of 1 always passes. Unless the cue allows
		// overlap, any enemy already speaking, as counted by the shared numSpeaking, blocks it.
		if (soundInfo.cueName != string.Empty && Random.Range (0f, 1f) <= soundInfo.chanceToActivate) {
			if (s_sharedInfo.numSpeaking > 0 && !soundInfo.canPlayWhileOthersAreTalking) {
				return;
			}
			// Each enemy has one voice at a time, so the current one is stopped first.
			if (m_currentVoiceSource != null) {
				m_currentVoiceSource.Stop (false);
			}
			PlaySoundResult result;
			if (m_model != null) {
				result = MasterAudio.PlaySound3DFollowTransform (soundInfo.cueName, m_model.m_pelvis);
			} else {
				result = MasterAudio.PlaySound3DFollowTransform (soundInfo.cueName, transform);
			}
			// Each success increments numSpeaking, and StopSpeakingVisualInternal decrements it
			// when a stop completes.
			if (result != null) {
				m_currentVoiceSource = result.ActingVariation;
				result.ActingVariation.SoundFinished += VOFinished;
				m_speakingStartTime = time.time;
				if (showSpeakingVisual && m_speakingVisual != null) {
					m_speakingVisual.SetActive (true);
				}
				s_sharedInfo.numSpeaking++;
			} else {
				m_currentVoiceSource = null;
				if (m_speakingVisual != null) {
					m_speakingVisual.SetActive (false);
				}
			}
		}
	}

	void StopTalking ()
	{
		if (m_currentVoiceSource != null) {
			m_currentVoiceSource.Stop (false);
		}
	}

	void FadeOutTalk ()
	{
		if (m_currentVoiceSource != null) {
			m_currentVoiceSource.FadeOutNow (); 
		}
	}

	/// <summary>
	/// Keeps the speaking visual up for at least m_speakingMinTime. Example: started at 10.0,
	/// finished at 10.8, minimum 1.5, so the stop waits 0.7 s. It returns early when disabled or
	/// inactive, since coroutines cannot start on an inactive object.
	/// </summary>
	void VOFinished ()
	{
		if (!enabled || !gameObject.activeInHierarchy) {
			return;
		}
		if (m_speakingStartTime + m_speakingMinTime > time.time) {
			if (m_stopSpeaking != null) {
				StopCoroutine (m_stopSpeaking);
			}
			m_stopSpeaking = StopSpeakingVisualInternal (m_speakingMinTime - (time.time - m_speakingStartTime));
			StartCoroutine (m_stopSpeaking);
		} else {
			StopSpeakingVisual ();
		}
	}

	/// <summary>
	/// Any pending delayed stop is cancelled, so only one stop runs.
	/// </summary>
	void StopSpeakingVisual ()
	{
		if (m_stopSpeaking != null) {
			StopCoroutine (m_stopSpeaking);
		}
		m_stopSpeaking = StopSpeakingVisualInternal (0f);
		StartCoroutine (m_stopSpeaking);
	}

	/// <summary>
	/// With zero delay the body runs straight through inside StartCoroutine.
	/// </summary>
	IEnumerator StopSpeakingVisualInternal (float delay)
	{
		if (delay > 0f) {
			yield return new WaitForSeconds (delay);
		}

		m_currentVoiceSource = null;
		if (m_speakingVisual != null) {
			m_speakingVisual.SetActive (false);
		}
		s_sharedInfo.numSpeaking--;
	}

	/// <summary>
	/// Picks the triggerable alarm with the shortest complete nav path, summing corner-to-corner
	/// distances, within m_maxAlarmDistance. Ties go to the later alarm in the list. It returns
	/// null with no level or no alarm in range. Example: corners (0,0,0), (3,0,0), (3,0,4) give 3 +
	/// 4 = 7.
	/// </summary>
	Alarm ClosestAlarm ()
	{
		Alarm retVal = null;

		if (Singleton<Game>.Instance.LevelManager.CurrentLevel != null) {
			List<Alarm> alarms = Singleton<Game>.Instance.LevelManager.CurrentLevel.Alarms;
			
			float closestDist = m_searching.m_maxAlarmDistance;
			
			foreach (Alarm a in alarms) {
				if (!a.CanTrigger) {
					continue;
				}
				
				NavMeshPath path = new NavMeshPath ();
				if (NavMesh.CalculatePath (transform.position, a.transform.position, m_nav.areaMask, path)) {
					float navDist = 0f;
					if (path.status == NavMeshPathStatus.PathComplete && path.corners.Length > 1) {
						for (int i = 1; i < path.corners.Length; i++) {
							navDist += Vector3.Distance (path.corners [i - 1], path.corners [i]);
						}
						if (closestDist >= navDist) {
							closestDist = navDist;
							retVal = a;
						}
					}
				}
			}
		}

		return retVal;
	}

	/// <summary>
	/// An index of -1 means no current waypoint, so nothing happens. Otherwise it steps one
	/// waypoint in the current direction, or backward when forward has nothing.
	/// </summary>
	void GetNextWaypoint (bool centreOnWaypoint = false)
	{
		//Get the next waypoint
		if (m_currentWaypointIdx == -1) {
			return;
		}
		if (m_goingForward && NextWaypoint != null) {
			SetCurrentWaypoint (m_patrol.NextWaypointIdx (m_currentWaypointIdx), centreOnWaypoint);
		} else if (PreviousWaypoint != null) {
			SetCurrentWaypoint (m_patrol.PreviousWaypointIdx (m_currentWaypointIdx), centreOnWaypoint);
		}
	}

	/// <summary>
	/// Whether the guard is within reach of its nav destination (flat distance; a negative reach
	/// means the waypoint reach). distance is the flat offset still to go.
	/// </summary>
	bool HasReachedDestination (out Vector3 distance, float reach = -1f)
	{
		// With no agent, the distance is zero and the result is true. A pending path counts as not
		// reached.
		distance = m_nav != null ? m_nav.destination - transform.position : Vector3.zero;
		distance.y = 0f;
		if (reach < 0f) {
			reach = m_searching.m_acceptableWaypointDistance;
		}
		return m_nav == null || (!m_nav.pathPending && distance.magnitude <= reach);
	}

	/// <summary>
	/// Only enemies that move, and search outside HoldPosition and Defensive modes, track last
	/// known positions.
	/// </summary>
	void CreateOrUpdateInvestigateGhost (Vector3 position, Quaternion rotation)
	{
		if (!m_isStationary && m_searchMode != SearchMode.HoldPosition && m_searchMode != SearchMode.Defensive) {
			NavMeshHit navHit;
			// Snaps to the nearest nav mesh point within m_searchRadius over all areas. If none is
			// found, the raw position is kept.
			if (NavMesh.SamplePosition (position, out navHit, m_searching.m_searchRadius, -1)) {
				position = navHit.position;
			}
			
			//See if investigate ghost already exists, and has been seen
			if (m_lastKnownPositionGhost != null && m_seenObjects.Count > 0 && m_mostRecentSeen == m_lastKnownPositionGhost) {
				m_mostRecentSeen.transform.position = position;
				m_mostRecentSeen.transform.rotation = rotation;
				m_nav.SetDestination (position);
			} else { //Create visiblity at position
				CreateInvestigateGhost (position, rotation);
			}
		}
	}

	/// <summary>
	/// The ghost joins m_seenObjects at once, so ProcessAlert never treats it as fresh.
	/// </summary>
	public void CreateInvestigateGhost (Vector3 position, Quaternion rotation)
	{
		//Create the ghost object
		m_lastKnownPositionGhost = FastPoolExtensions.FastInstantiate (m_lastKnownPositionGhostPrefab.gameObject, position, rotation, null).GetComponent <AIVisible> ();
		
		m_lastKnownPositionGhost.transform.SetParent (Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
		
		//Set this ghost as most recently seen
		m_seenObjects.Add (m_lastKnownPositionGhost);
		m_mostRecentSeen = m_lastKnownPositionGhost;

		// Once blind fire has lasted BlindFireDuration outside HoldPosition and Defensive modes,
		// the enemy investigates. Otherwise it only registers interest in the ghost.
		if (m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration && m_searchMode != SearchMode.HoldPosition && m_searchMode != SearchMode.Defensive) {
			if (m_movementState.CurrentState != AIState.MoveToInvestigate) {
				m_movementState.CurrentState = AIState.MoveToInvestigate;
			}
		} else {
			//Register our interest in this ghost
			m_lastKnownPositionGhost.RegisterInterest (this);
		}
	}

	//Force us to lose track of this AI visible. Happens if it is (un)registered holding a certain number of enemies
	//as they do not want to be investigated from multiple enemies if for example, they want to look at the same thing
	//If forcefully unregistered and we were about to investigate it, lots and lots of lost investigation ghosts (ouch)
	//may be created, make sure we only create one on the spot (if a more recent seen is not being investigated)
	internal void ForceForgetAIVisible (AIVisible aIVisible)
	{
		if (aIVisible == m_lastKnownPositionGhost) {
			m_lastKnownPositionGhost = null;
		}
		// m_mostRecentSeen is cleared first, so the call below always creates a new ghost rather
		// than moving the forgotten one.
		if (m_mostRecentSeen == aIVisible) {
			m_mostRecentSeen = null;
			Game game = Singleton<Game>.Instance;
			// A replacement is made only while investigating, not loading and in the InGame UI
			// state, at the last known target position and rotation.
			if (m_movementState.CurrentState == AIState.MoveToInvestigate && !game.LevelManager.IsLoadingLevel && game.UIController.CurrentState == UIController.State.InGame) {
				CreateOrUpdateInvestigateGhost (m_lastKnownTargetPosition, m_lastKnownTargetRot);
			}
		}
		
		// Removing it last lets the same visible be seen fresh again.
		m_seenObjects.Remove (aIVisible);
	}
	
	/// <summary>
	/// Renderer.material gives the renderer its own material instance, so only this renderer
	/// changes colour.
	/// </summary>
	public void SetColor (Renderer renderer, Color color)
	{
		if (renderer != null) {
			renderer.material.color = color;
		}
	}
	
	public Color GetColor (Renderer renderer)
	{
		if (renderer != null) {
			return renderer.material.color;
		}
		return Color.white;
	}
	
	/// <summary>
	/// Any state other than Sleep goes to sleep, and waking always returns to Patrol.
	/// </summary>
	public void SleepToggle ()
	{
		if (m_movementState.CurrentState != AIState.Sleep) {
			Sleep ();
		} else {
			WakeUp ();
		}
	}
	
	public void Sleep ()
	{
		m_movementState.CurrentState = AIState.Sleep;
	}

	public void WakeUp ()
	{
		m_movementState.CurrentState = AIState.Patrol;
	}

	/// <summary>
	/// Only dead enemies rest; it also clears the death state's wall-hit flag.
	/// </summary>
	public void SetToRest ()
	{
		if (IsDead) {
			if (m_model != null) {
				m_model.SetToRest ();
			}
			m_death.m_canHitWall = false;
		}
	}

	public void TurnOffShield ()
	{
		if (m_model != null) {
			m_model.TurnOffShield ();
		}
	}

	public void TurnOnShield ()
	{
		if (m_model != null) {
			m_model.TurnOnShield ();
		}
	}
	
	void CreateSingleWaypoint ()
	{
		//not implemented
	}

	void UpdateWaypointPos ()
	{
		//not implemented
	}
	
	#region Internal

	internal void EnableReveal ()
	{
		if (m_model != null) {
			DetailReveal reveal = m_model.GetComponent<DetailReveal> ();
			if (reveal != null) {
				reveal.enabled = true;
			}
		}
	}

	#endregion

	#region Grabbing

	void ToGrabbed ()
	{
		m_waitTime = 0f;
	}
	
	void GrabbedUpdate ()
	{

	}

	#endregion

	#region Investigate

	/// <summary>
	/// Requires m_mostRecentSeen to be set, because it is dereferenced unconditionally. The enemy
	/// heads there at the current level's alerted speed and registers interest. It plays the
	/// visible's sighting line, or plays it only when no enemy is at ALERT if the visible asks for
	/// that.
	/// </summary>
	void ToMoveToInvestigate ()
	{
		AIVisible investigating = m_mostRecentSeen;
		if (m_nav != null) {
			time.navMeshAgent.speed = CurrentAlertLevel.AlertedMoveSpeed;
			m_nav.enabled = true;
			m_nav.SetDestination (investigating.transform.position);
		}
		investigating.RegisterInterest (this);
		if (m_lastKnownPositionGhost != null && m_mostRecentSeen != m_lastKnownPositionGhost) {
			Debug.LogError ("Investigate ghost is an unexpected value");
		}

		if (investigating.SeeVOOnlyWhenNoneAlerted) {
			if (s_sharedInfo.numAlert == 0) {
				PlayVO (investigating.SeeVO);
			}
		} else {
			PlayVO (investigating.SeeVO);
		}
	
		if (m_nav != null) {
			m_nav.Resume ();
		}
	}
	
	#endregion
}
