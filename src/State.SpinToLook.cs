using UnityEngine;

public partial class Enemy
{
	void ToSpinToLook()
	{
		if(m_nav != null)
		{
			m_nav.Stop();
			m_nav.ResetPath();
		}
	}

	/// <summary>
	/// Turns toward the heard sound, then picks a state once facing within 1 degree.
	/// </summary>
	void SpinToLookForSoundUpdate()
	{
		Vector3 disp = m_hearingTarget - transform.position;

		m_desiredAngle = Mathf.Atan2(disp.x, disp.z) * Mathf.Rad2Deg;

		float newAngle = Mathf.MoveTowardsAngle(
			transform.eulerAngles.y, 
			m_desiredAngle, 
			m_searching.m_rotSpeed * time.deltaTime);

		transform.rotation = Quaternion.Euler(0f, newAngle, 0f);

		if(Mathf.Abs(Mathf.DeltaAngle(newAngle, m_desiredAngle)) <= 1f)
		{
			//If we're already in a mode where we're 'reacting' don't start searching somwhere new. 
			if(m_target == null)
			{
				if(!m_isStationary)
				{
					// Stationary guards do not move to the sound; they note nothing and return to
					// Patrol.
					CreateOrUpdateInvestigateGhost(m_hearingTarget, Quaternion.identity);
					//If it's not in HoldPosition mode, we'd usually want to carry on that mode.
					if(m_searchMode == SearchMode.HoldPosition || m_searchMode == SearchMode.Defensive)
					{
						//This happens for guards in defensive mode (which goes to hold position when they investiate)
						//and those with initial mode of hold position.
						m_movementState.CurrentState = AIState.StandAndFire;
					}
					else if(m_movementState.CurrentState != AIState.MoveToInvestigate)
					{
						m_movementState.CurrentState = AIState.MoveToInvestigate;		
					}
				}
				else
				{
					m_movementState.CurrentState = AIState.Patrol;
				}
			}
			//If we have a target...
			else if(m_attacking.m_activeWeapon is WeaponProjectile)
			{
				//...we need to re-evaluate our distance
				WeaponProjectile projWeapon = (m_attacking.m_activeWeapon as WeaponProjectile);

				// Until the retarget delay has passed, a guard with a projectile weapon stays in
				// this state.
				if(m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay)
				{
					disp = m_target.transform.position - transform.position;
					// Distance is measured flat, so height differences do not push the guard into
					// Approach or Retreat.
					disp.y = 0f;
					float dist = disp.magnitude;

					if (dist > projWeapon.AttackRangeMax && m_searchMode != SearchMode.HoldPosition)
					{
						m_movementState.CurrentState = (AIState.Approach);
					}
					else if (dist < projWeapon.AttackRangeMin && m_searchMode != SearchMode.HoldPosition)
					{
						m_movementState.CurrentState = (AIState.Retreat);
					}
					else
					{
						m_movementState.CurrentState = (AIState.StandAndFire);
					}
				}
			}
			else
			{
				// Guards without a projectile weapon close in by chasing.
				m_movementState.CurrentState = (AIState.Chase);
			}
		}		

		UpdateTargeting();
	}

	void SpinToLookExit(AIState obj)
	{

	}
}
