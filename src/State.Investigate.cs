using UnityEngine;
using System.Collections.Generic;

public partial class Enemy
{
	/// <summary>
	/// Per-frame update while walking to m_mostRecentSeen; on arrival hands over to that object's
	/// Interaction state, with no target left it falls back to Patrol.
	/// </summary>
	void MoveToInvestigateUpdate()
	{
		if(m_nav == null)
		{
			Debug.LogError("Somehow we're investigating without a nav. Now we're broken and lost.");
			m_movementState.CurrentState = AIState.Lost;
			return;
		}

		if(m_mostRecentSeen != null)
		{			
			Vector3 unusedDist;
			// Arrival counts either within the object's AcceptableDistance with line of sight to
			// it, or at the default reach distance regardless of sight.
			if(
				(HasReachedDestination(out unusedDist, m_mostRecentSeen.AcceptableDistance) && 
				 	CheckVisibilityRaycast(transform.forward, m_mostRecentSeen.gameObject, false, s_sharedInfo.alertSearchMask)) ||
				HasReachedDestination(out unusedDist))
			{
				m_nav.Stop();
				// Kept locally because m_mostRecentSeen may be cleared below while this object is
				// still needed.
				AIVisible InvestigateObj = m_mostRecentSeen;
				// Set before the disappear and alarm handling, so those steps act on the new
				// state's target and never change which state comes next.
				m_movementState.CurrentState = InvestigateObj.Interaction;

				if(InvestigateObj.DisappearAfterInvestigated)
				{
					//One interest per object guaranteed by this...
					//has to be here as it's questionably different behaviour to the old seen objects
					// If it becomes an issue, we can rejigger it so that i's added to the seen objects
					// but only removed when disappear after investigated.
					m_seenObjects.Remove(InvestigateObj);
					m_mostRecentSeen = null;
					// The ghost reference is cleared here too, so MoveToInvestigateExit does not
					// Forget an object already removed.
					if(InvestigateObj == m_lastKnownPositionGhost)
					{
						m_lastKnownPositionGhost = null;
					}
				}

				Alarm alarm = InvestigateObj.gameObject.GetComponent<Alarm>();
				if(alarm != null)
				{
					//In the case that the alarm is already sounding, we want to forget the alarm
					//then carry on investigating/go back to patrol
					if(!Singleton<Game>.Instance.LevelManager.CurrentLevel.IsAlarmSounding)
					{
						// Kept for PressButtonUpdate, which rechecks the alarm before triggering
						// it.
						m_currentInvestigateObj = InvestigateObj;
						PlayVO(InvestigateObj.InteractVO);
					}
					else
					{
						// An alarm that is already sounding is forgotten rather than investigated,
						// so it is not counted twice.
						InvestigateObj.Forget(this);
						if(InvestigateObj == m_lastKnownPositionGhost)
						{
							m_lastKnownPositionGhost = null;
						}
					}
				}
				else
				{
					InvestigateObj.Investigate(this);

					PlayVO(InvestigateObj.InteractVO);
				}
			}
			else
			{
				// Re-set every frame so a moving object is followed.
				m_nav.destination = m_mostRecentSeen.transform.position;
			}
		}
		else
		{
			m_movementState.CurrentState = AIState.Patrol;
			// Removes at most one null entry per frame from the seen list.
			m_seenObjects.Remove(null);
		}

		Vector3 currentVelocity = m_nav.velocity;
		// A stopped agent has zero velocity and Atan2 would give 0, so the last heading is kept
		// instead.
		if(currentVelocity.sqrMagnitude > 0f)
		{
			m_desiredAngle = Mathf.Atan2(currentVelocity.x, currentVelocity.z)*Mathf.Rad2Deg;	
		}
		float newAngle = Mathf.MoveTowardsAngle(
			transform.eulerAngles.y, 
			m_desiredAngle,
			m_searching.m_rotSpeed * time.deltaTime);
		transform.rotation = Quaternion.Euler(0f, newAngle, 0f);

		UpdateTargeting();
	}

	void PlayVO(EnemyVOXSet.Cue cue)
	{
		RandomizedSoundSet s = m_voxSet.SoundSetFromCue(cue);
		if(s != null)
		{
			PlayVO(s);
		}
	}

	void MoveToInvestigateExit(AIState nextState)
	{
		//Kill the ghost here
		if(nextState != AIState.Investigate && m_lastKnownPositionGhost != null)
		{
			m_lastKnownPositionGhost.Forget(this);
			m_lastKnownPositionGhost = null;

			// Runs after the ghost is nulled, so it only matches when m_mostRecentSeen is already
			// null.
			if(m_mostRecentSeen == m_lastKnownPositionGhost)
			{
				m_mostRecentSeen = null;
			}
		}
	}

	void ToInvestigate()
	{
		if(m_nav != null)
		{
			m_nav.updateRotation = false;
			time.navMeshAgent.speed = CurrentAlertLevel.RelaxedMoveSpeed;
		}

		m_lastKnownPositionGhost = null;
		m_waitTime = 0f;
		// Random start heading for the look-around in InvestigateUpdate.
		m_desiredAngle = Random.Range(0f, 360f);
		time.rigidbody.velocity = Vector3.zero;
	}

	void StartSearchingNearby()
	{
		//Create an investigate ghost at a random position around the last seen position.
		if((Random.Range(0f, 1f) <= m_searching.m_chanceToKnowPlayerPosition) && !SROptions.Current.PlayerInvisible)
		{
			//Test whether the nav path to the player is actually reachable.
			//If it is unreachable, continue on to GuessPlayerPosition
			Vector3 investigateGhostPosition = Singleton<Game>.Instance.Player.transform.position;
			Vector3 investigatePosition = investigateGhostPosition;
			
			//Re-sample the position.
			NavMeshHit hit;
			// Snaps the player position onto the navmesh within the search radius; on failure the
			// raw position is kept.
			if(NavMesh.SamplePosition(
				Singleton<Game>.Instance.Player.transform.position, out hit, 
				m_searching.m_searchRadius, -1))
			{
				investigatePosition =hit.position;
			}

			
			NavMeshPath pathToTest = new NavMeshPath();
			m_nav.CalculatePath(investigatePosition, pathToTest);
			//If the path completes, or its end is close enough to the player.
			if(pathToTest.status == NavMeshPathStatus.PathComplete || (pathToTest.corners.Length > 0 && (pathToTest.corners[pathToTest.corners.Length - 1] - investigateGhostPosition).sqrMagnitude <= Mathf.Pow(m_nav.radius, 2f)))
			{
				//Successfully guessed where the player was.
				CreateInvestigateGhost(investigatePosition, m_lastKnownTargetRot);
			}
			else
			{
				GuessPlayerPosition();
			}
		}
		else
		{
			GuessPlayerPosition();
		}
	}
	void GuessPlayerPosition()
	{
		//Random position in radius
		float angle = Random.Range(0f, Mathf.PI * 2);

		Vector3 offsetVec = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
		offsetVec *= m_searching.m_searchRadius;
		Vector3 investigatePos= transform.position + offsetVec;

		//Re-sample the position.
		NavMeshHit hit;
		if(NavMesh.SamplePosition(
			investigatePos, out hit, 
			m_searching.m_searchRadius, -1))
		{
			investigatePos = hit.position;
		}

		CreateInvestigateGhost(investigatePos, m_lastKnownTargetRot);
	}

	/// <summary>
	/// Chooses what comes after an investigation: Patrol unless ALERT; when ALERT, the nearest
	/// alarm while none is sounding, otherwise a nearby search.
	/// </summary>
	void FinishInvestigating()
	{
		//default to patrol
		if(m_alertedness != AIAlertLevel.AIAlertLevels.ALERT)
		{
			m_movementState.CurrentState = AIState.Patrol;
		}
		else
		{
			//If in alert...
			//if alarm isn't already sounding
			if(!Singleton<Game>.Instance.LevelManager.CurrentLevel.IsAlarmSounding)
			{
				//If there is an alarm, investigate it.
				Alarm closestAlarm = ClosestAlarm();
				if(closestAlarm != null )
				{	
					AIVisible alarmSeenObj = closestAlarm.GetComponent<AIVisible>();
					m_seenObjects.Add(alarmSeenObj);
					m_mostRecentSeen = alarmSeenObj;
					m_movementState.CurrentState = AIState.MoveToInvestigate;
				}
				else
				{
					StartSearchingNearby();
				}
			}
			else
			{
				StartSearchingNearby();
			}
		}
	}


	void InvestigateUpdate()
	{
		m_waitTime += time.deltaTime;
		float newAngle =  Mathf.MoveTowardsAngle(transform.eulerAngles.y, m_desiredAngle, m_searching.m_rotSpeed * time.deltaTime);
		transform.rotation = Quaternion.Euler(0f, newAngle, 0f);

		// Wraps the angle into 0..360 so it is comparable with m_desiredAngle.
		if(newAngle < 0f)
		{
			newAngle += 360f;
		}

		// Within 5 degrees, the guard turns to roughly behind itself, 135 to 225 degrees from the
		// current target, to sweep the area.
		if(Mathf.Abs(newAngle - m_desiredAngle) <= 5f)
		{
			m_desiredAngle = m_desiredAngle + 180f + Random.Range(-45,45);
			// Wraps back into 0..360, e.g. 300 + 180 + 10 = 490 becomes 130.
			if(m_desiredAngle > 360f)
			{
				m_desiredAngle -= 360f;
			}
		}

		// The look-around ends after m_investigateTime seconds, whatever the facing.
		if(m_waitTime >= m_searching.m_investigateTime)
		{
			FinishInvestigating();
		}

		UpdateTargeting();
	}
}
