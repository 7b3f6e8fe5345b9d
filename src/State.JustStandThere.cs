using UnityEngine;

public partial class Enemy
{
	//State for when they definitely need to be facing a certain direction.
	void ToJustStandThere()
	{
		if(m_nav != null)
		{
			m_nav.Stop();
			m_nav.ResetPath();
		}
	}
	/// <summary>
	/// Waits for the retarget delay, then picks a combat state from the distance to the target.
	/// </summary>
	void JustStandThereUpdate()
	{
		UpdateTargeting();

		m_attacking.m_retargetTimer += time.deltaTime;

		// With no target the guard stays in this state.
		if(m_target != null && m_attacking.m_retargetTimer >= m_attacking.m_retargetDelay)
		{
			Vector3 disp = m_target.transform.position - transform.position;
			float dist = disp.magnitude;

			//If max dist < dist then we should approach.
			if(m_attacking.m_activeWeapon is WeaponProjectile)
			{
				WeaponProjectile projWeapon = (m_attacking.m_activeWeapon as WeaponProjectile);

				// HoldPosition guards never approach or retreat; they fire from wherever they
				// stand.
				if(dist > projWeapon.AttackRangeMax && m_searchMode != SearchMode.HoldPosition)
				{
					m_movementState.CurrentState = AIState.Approach;
				}
				//if target is too close, and we aren't a "hold position" guard, retreat
				else if(dist < projWeapon.AttackRangeMin && m_searchMode != SearchMode.HoldPosition)
				{
					m_movementState.CurrentState = AIState.Retreat;
				}
				//within range, carry on
				else
				{
					m_movementState.CurrentState = AIState.StandAndFire;
				}
			}
			else
			{
				//Melee (Spin to look, then move)
				m_movementState.CurrentState = AIState.SpinToLook;
			}
		}
	}

	void JustStandThereExit(AIState toState)
	{
	}
}
