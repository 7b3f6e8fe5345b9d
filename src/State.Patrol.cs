/*
 * Runs the patrol state. ToPatrol sets the relaxed speed, reapplies the stored waypoint index and
 * resumes the agent. After m_waitTimer passes m_waitTime, PatrolUpdate either walks the route
 * (PatrolMovement) or, for a stationary enemy, sweeps its aim toward each waypoint in turn
 * (PatrolLooking). Both paths advance with GetNextWaypoint, and both may speak a patrol line.
 */
using UnityEngine;

public partial class Enemy
{
	void ToPatrol()
	{
		m_waitTime = 0f;
		if(m_nav != null)
		{
			m_nav.updateRotation = false;
			time.navMeshAgent.speed = CurrentAlertLevel.RelaxedMoveSpeed;
			// Passes the stored m_currentWaypointIdx, so patrol continues from the saved waypoint.
			SetCurrentWaypoint(m_currentWaypointIdx, false);

			m_waitTime = 0f;
			m_nav.Resume();
		}
	}

	void PatrolMovement()
	{
		if(m_nav != null)
		{
			// The agent is re-enabled and resumed every frame, since other states may have stopped
			// it.
			m_nav.enabled = true;
			m_nav.Resume();
		}

		Vector3 unusedDist;
		if(!HasReachedDestination(out unusedDist, m_searching.m_acceptableWaypointDistance))
		{
			time.navMeshAgent.speed = CurrentAlertLevel.RelaxedMoveSpeed;
			m_desiredAngle = Mathf.Atan2(m_nav.velocity.x, m_nav.velocity.z)*Mathf.Rad2Deg;
			// The body follows the movement heading only while there is no target and blind fire
			// has finished.
			if(m_target == null && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration)
			{
				float newAngle =  Mathf.MoveTowardsAngle(
					transform.eulerAngles.y, 
					m_desiredAngle, 
					m_searching.m_rotSpeed * time.deltaTime);
				transform.rotation = Quaternion.Euler(0f, newAngle, 0f);
			}
		}
		else
		{
			m_nav.Stop();
			//Speak out in the patrol hit
			if(s_sharedInfo.numSpeaking == 0 && s_sharedInfo.numAlert == 0 && s_sharedInfo.numCautious == 0)
			{
				PlayVO(m_voxSet.patrol);
			}

			// With a single waypoint the enemy stays put and turns to that waypoint's yaw instead
			// of advancing.
			if(m_patrol.WaypointCount() == 1)
			{
				m_desiredAngle = m_patrol.GetWaypoint(0).transform.eulerAngles.y;
				float newAngle =  Mathf.MoveTowardsAngle(
					transform.eulerAngles.y, 
					m_desiredAngle,
					m_searching.m_rotSpeed * time.deltaTime);
				transform.rotation = Quaternion.Euler(0f, newAngle, 0f);
			}
			else
			{
				GetNextWaypoint();
			}
		}
	}

	void PatrolLooking()
	{
		m_attacking.m_isAiming = true;
		Vector3 aimDir = CurrentWaypoint.transform.position - AimStartPos;
		Vector3 currAimDir = m_model.m_aimTarget.position - AimStartPos;

		float currAngle = Mathf.Atan2(currAimDir.x, currAimDir.z) * Mathf.Rad2Deg;
		// Vector2.Angle gives the unsigned angle in the XZ plane; within 0.02 degrees the aim
		// counts as arrived.
		float deltaAngle = Vector2.Angle(new Vector2(currAimDir.x, currAimDir.z), new Vector2(aimDir.x, aimDir.z));

		if(deltaAngle > 0.02f)
		{
			m_desiredAngle = Mathf.Atan2(aimDir.x, aimDir.z)*Mathf.Rad2Deg;
			if(m_target == null && m_attacking.m_blindFireTimer >= CurrentAlertLevel.BlindFireDuration)
			{
				float newAngle = Mathf.MoveTowardsAngle(currAngle, m_desiredAngle, m_searching.m_rotSpeed * time.deltaTime);
				currAimDir = new Vector3(Mathf.Sin(newAngle * Mathf.Deg2Rad), 0f, Mathf.Cos(newAngle * Mathf.Deg2Rad));


				// The aim point rotates around AimStartPos, kept 3 units out.
				m_model.m_aimTarget.position = AimStartPos + currAimDir.normalized * 3f;

				// The body turns only when the heading differs by more than the weapon's
				// AimMinAngle.
				if(Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.y, m_desiredAngle)) > m_attacking.m_activeWeapon.AimMinAngle)
				{
					float testAngle =  Mathf.MoveTowardsAngle(
						transform.rotation.eulerAngles.y, 
						m_desiredAngle, 
						m_searching.m_rotSpeed * time.deltaTime);
					transform.rotation = Quaternion.Euler(0f, testAngle, 0f);	
				}
			}
		}
		else
		{
			GetNextWaypoint();
			//Speak out in the patrol hit
			if(s_sharedInfo.numSpeaking == 0 && s_sharedInfo.numAlert == 0 && s_sharedInfo.numCautious == 0)
			{
				PlayVO(m_voxSet.patrol);
			}
		}
	}

	void PatrolUpdate()
	{
		if(CurrentWaypoint != null)
		{
			m_waitTimer += time.deltaTime;
			// Nothing moves until the wait has elapsed.
			if(m_waitTimer > m_waitTime)
			{
				if(!m_isStationary)
				{
					PatrolMovement();
				}
				else
				{
					PatrolLooking();
				}
			}	
		}
		
		UpdateTargeting();
	}

	void PatrolExit(AIState nextState)
	{
		if(m_nav != null)
		{
			m_nav.Stop();
			m_nav.ResetPath();
		}
	}
}
