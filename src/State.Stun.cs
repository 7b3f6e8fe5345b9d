using System.Collections.Generic;
using UnityEngine;

public partial class Enemy
{
	//Stun

	void ToStun()
	{
		if(m_nav != null)
		{
			m_nav.Stop();
		}

		// Physics takes over while stunned; StunExit makes the rigidbody kinematic again.
		time.rigidbody.isKinematic = false;
		
		//Make sure we can't dodge straight out of stun...
		m_dodging.m_dodgeCooldownTimer = 0f;
	}

	void StunUpdate()
	{
		m_waitTimer -= time.deltaTime;
		if(m_waitTimer <= 0f)
		{
			UnStun();
		}
	}

	void StunExit(AIState nextState)
	{
		//Start the stun delay *before* we decide what happens next.
		//This allows us to use the stun delay timer elsewhere in our un-stunning logic.
		m_attacking.m_shootDelay.Randomize();
		m_attacking.m_shootDelayTimer = m_attacking.m_shootDelay.Value;

		time.rigidbody.isKinematic = true;

		if(OnWakeFromStun != null)
		{
			OnWakeFromStun.Invoke();
		}
	}

	public void Stun()
	{
		Stun(m_death.m_stunTime);
	}

	/// <summary>
	/// The timer counts down in StunUpdate, and the weapon is idled so it stops mid-attack.
	/// </summary>
	public void Stun(float stunTimeOverride)
	{
		m_movementState.CurrentState = AIState.Stun;
		m_waitTimer = stunTimeOverride;
		m_attacking.m_activeWeapon.ToIdle();
	}

	public void UnStun()
	{
		//Dash if possible...
		if(m_dodging.m_wantsDodgeAfterStun)
		{
			// The cooldown is filled before the dodge so another dodge cannot follow at once.
			m_dodging.m_dodgeCooldownTimer = m_dodging.m_dodgeCooldownDuration;
			m_dodging.m_dashOrigin = transform.position;

			//Dir from aim origin to aim target
			Vector3 baseDir = (m_model.m_aimTarget.position - DefaultAimTarget);
			baseDir.Normalize();

			//Test directions (away from target, then sweep left/right)
			List<Vector3> testDirs = new List<Vector3> { -baseDir, Quaternion.AngleAxis(90f, Vector3.up) * baseDir,
				Quaternion.AngleAxis(45f, Vector3.up) * baseDir, Quaternion.AngleAxis(-90f, Vector3.up) * baseDir,
				Quaternion.AngleAxis(-45f, Vector3.up) * baseDir};
			
			float furthestDist = float.NegativeInfinity;

			Vector3 favouredDest = Vector3.zero;
			// Every direction is tried in random order and the one with the most free distance
			// wins; random order only matters for ties, where the first one picked is kept.
			do
			{
				int pickedIdx = Random.Range(0, testDirs.Count);
				Vector3 pickedDir = testDirs[pickedIdx];
				testDirs.RemoveAt(pickedIdx);

				Vector3 testDest;
				float distToPos = CanDodgeInDirection(pickedDir, out testDest);
				if(distToPos > furthestDist)
				{
					furthestDist = distToPos;
					favouredDest = testDest;
				}
			}while(testDirs.Count > 0);

			DoDodge(favouredDest);
		}
		else if(m_searchMode == SearchMode.HoldPosition)
		{
			m_movementState.CurrentState = AIState.StandAndFire;
		}
		else if(m_movementState.PreviousState != AIState.Kamikaze)
		{
			m_movementState.CurrentState = AIState.Patrol;
		}
		else
		{
			m_movementState.CurrentState = AIState.Kamikaze;
		}
	}
}
