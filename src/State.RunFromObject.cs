/*
 * Runs the flee state. ToRunFromObject raises the alert level, sends the agent to a spot away from
 * the seen object, registers interest in the object and may play its see line. On arrival the
 * update investigates the object, drops it and returns to Patrol.
 */
using UnityEngine;

public partial class Enemy
{
	void ToRunFromObject()
	{
		if(m_nav != null)
		{
			time.navMeshAgent.speed = CurrentAlertLevel.AlertedMoveSpeed;
		}

		ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);

		AIVisible alertObject = m_mostRecentSeen;
		Vector3 disp = transform.position - alertObject.transform.position;
		// The spot is measured from the object. Example: object at origin, enemy at (3,0,4),
		// AcceptableDistance 10 gives (6,0,8).
		Vector3 runPos = alertObject.transform.position + (disp.normalized * alertObject.AcceptableDistance);

		if(m_nav != null)
		{
			m_nav.SetDestination(runPos);
		}
		alertObject.RegisterInterest(this);

		// With that flag set, the line plays only while no enemy is alert.
		if(alertObject.SeeVOOnlyWhenNoneAlerted)
		{
			if(s_sharedInfo.numAlert == 0)
			{
				PlayVO(alertObject.SeeVO);
			}
		}
		else
		{
			PlayVO(alertObject.SeeVO);
		}

		if(m_nav != null)
		{
			m_nav.Resume();
		}
	}

	void RunFromObjectUpdate()
	{
		if(m_mostRecentSeen != null)
		{
			m_hearingTarget = m_mostRecentSeen.transform.position;

			Vector3 unusedDest;
			if(HasReachedDestination(out unusedDest, 0.1f))
			{
				m_movementState.CurrentState = AIState.Patrol;
				// The object is investigated and removed before the reference is cleared, so
				// RunFromObjectExit will not investigate it again.
				m_mostRecentSeen.Investigate(this);
				m_seenObjects.Remove(m_mostRecentSeen);
				m_mostRecentSeen = null;				
			}
		}
		else
		{
			m_movementState.CurrentState = AIState.Patrol;
			m_seenObjects.Remove(m_mostRecentSeen);
		}

		// Faces the movement direction; unlike MoveToInvestigateUpdate, zero velocity here snaps
		// the heading to 0. Without an agent the heading is kept.
		if(m_nav != null)
		{
			m_desiredAngle = Mathf.Atan2(m_nav.velocity.x, m_nav.velocity.z)*Mathf.Rad2Deg;
		}

		float newAngle = Mathf.MoveTowardsAngle(
			transform.eulerAngles.y, 
			m_desiredAngle,
			m_searching.m_rotSpeed * time.deltaTime);
		transform.rotation = Quaternion.Euler(0f, newAngle, 0f);
	}

	void RunFromObjectExit(AIState nextState)
	{
		if(m_mostRecentSeen != null)
		{
			// This also covers leaving the state before arriving.
			m_mostRecentSeen.Investigate(this);
		}
	}
}
