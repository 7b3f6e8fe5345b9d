using System.Collections.Generic;
using UnityEngine;

public partial class Enemy
{
	//Misc. Utility things

	Vector3 CalculateBackUpPosition(float dist)
	{
		//'Back up' from the last position they saw the target (knowing we'd prefer to be furthest away)
		Vector3 dir = transform.position - m_lastKnownTargetPosition;
		// Flattened and normalized so dist is in horizontal world units; if the enemy stands
		// exactly on the last known position, dir becomes zero and the result is that position.
		dir.y = 0f;
		dir.Normalize();

		float thisDist = dist;
		Vector3 testPos;

		RaycastHit hit;
		// The ray starts at the target's last known position and runs through the enemy's side, so
		// a wall shortens the retreat. Example: target at (0,0,0), enemy at (3,0,4), dist 10 gives
		// dir (0.6,0,0.8) and, with no wall, (6,0,8).
		if(Physics.Raycast(m_lastKnownTargetPosition, dir, out hit, thisDist,
			LayerMask.GetMask("Walls")))
		{
			//Hit position.
			testPos = hit.point; 
		}
		else
		{
			testPos = m_lastKnownTargetPosition + (dir * thisDist);
		}

		return testPos;
	}

	bool CanDodgeInState(AIState nextState)
	{
		// dodgeStates holds ints, so the enum is cast; IndexOf returns -1 when the state is
		// absent.
		return System.Array.IndexOf(dodgeStates, (int)nextState) > -1;
	}

	void ToPressButton()
	{
		m_nav.Stop();
		m_nav.ResetPath();
		RootMotion.FinalIK.InteractionSystem interactionSys = GetComponent<RootMotion.FinalIK.InteractionSystem>();
		// Without an interaction system, the one-second m_waitTimer makes PressButtonUpdate pause
		// before finishing.
		if(interactionSys != null)
		{
			//Select a hand at random
			RootMotion.FinalIK.InteractionObject buttonInterObj = m_mostRecentSeen.GetComponent<RootMotion.FinalIK.InteractionObject>();
			if(buttonInterObj != null)
			{
				// The integer Random.Range excludes its upper bound, so each hand has an even
				// chance.
				interactionSys.StartInteraction(
					Random.Range(0, 2) > 0 ? RootMotion.FinalIK.FullBodyBipedEffector.RightHand : 
					RootMotion.FinalIK.FullBodyBipedEffector.LeftHand, 
					buttonInterObj, false);
			}

			// A zero delay lets PressButtonUpdate act on the next frame.
			m_waitTimer = 0f;
		}
		else
		{
			m_waitTimer = 1f;
		}
	}

	void PressButtonUpdate()
	{
		if(m_waitTimer > 0f)
		{
			m_waitTimer -= time.deltaTime;
			return;
		}

		if(m_currentInvestigateObj != null)
		{
			Alarm alarm = m_currentInvestigateObj.gameObject.GetComponent<Alarm>();
			if(alarm != null)
			{
				// An alarm is used only while the level alarm is silent and this alarm can
				// trigger; otherwise the enemy forgets it.
				if(!Singleton<Game>.Instance.LevelManager.CurrentLevel.IsAlarmSounding && alarm.CanTrigger)
				{
					m_currentInvestigateObj.Investigate(this);
				}
				else
				{
					m_currentInvestigateObj.Forget(this);	
				}
			}
			else
			{
				m_currentInvestigateObj.Investigate(this);
			}
		}
		
		RootMotion.FinalIK.InteractionSystem interactionSys = GetComponent<RootMotion.FinalIK.InteractionSystem>();
		if(interactionSys != null)
		{
			// Investigating ends only once the IK hand interaction is over.
			if(!interactionSys.inInteraction)
			{
				FinishInvestigating();
			}
		}
		else
		{
			FinishInvestigating();
		}
	}
	//Sleep State

	//Turrets/Watchtowers should be able to Sleep and wake up
	void ToSleep()
	{
		// The agent can be null, for example on turrets.
		if(m_nav != null)
		{
			m_nav.Stop();
			m_nav.ResetPath();
		}

		if(m_sleepOptions.m_dropWeaponOnSleep)
		{
			//Drop weapon 
			DropWeapon(false);
		}

		m_attacking.m_isLaserSightActive = false;
		WeaponProjectile projWeapon = m_attacking.m_activeWeapon as WeaponProjectile;
		if(projWeapon != null)
		{
			projWeapon.IsAiming = false;
		}

		if(m_model != null && m_model.m_animator != null)
		{
			m_model.m_animator.SetBool("Sleeping", true);
		}

		m_sleepOptions.m_onSleep.Invoke();
	}

	void SleepUpdate()
	{
		//Nothing.
	}

	void SleepExit(AIState nextState)
	{
		// The default weapon group is re-equipped only if sleeping dropped the weapon.
		if(m_sleepOptions.m_dropWeaponOnSleep)
		{
			//Re-equip weapon
			EquipWeapon(m_attacking.m_defaultWeaponGroup, true);
		}

		if(m_model != null && m_model.m_animator != null)
		{
			m_model.m_animator.SetBool("Sleeping", false);
		}

		m_sleepOptions.m_onWake.Invoke();

		//If we ever started sleeping with isStationary
		//then reset mechanics that would normally be set @ start as well
		if(m_isStationary)
		{
			// Stationary enemies get their laser sight and aiming switched back on after waking.
			m_attacking.m_isLaserSightActive = true;
			WeaponProjectile projWeapon = m_attacking.m_activeWeapon as WeaponProjectile;
			if(projWeapon != null)
			{
				projWeapon.IsAiming = m_attacking.m_isLaserSightActive;
			}
		}
	}

	//Dodge things.
	System.Collections.IEnumerator SetBackDodgeLength()
	{
		//First, we need to wait until animator is updated so that we can fetch the length of our anim..
		//We need ~2 frames.
		
		if(m_model.m_animator == null)
		{
			yield break;
		}

		// Two end-of-frame waits give the animator time to enter the BackJump transition;
		// GetNextAnimatorClipInfo reads the clip being transitioned to on layer 0.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		AnimatorClipInfo[] clipInfos = m_model.m_animator.GetNextAnimatorClipInfo(0);

		if(clipInfos.Length <= 0)
		{
			yield break;
		}

		// Example: a 1.2s clip with m_dodgeDuration 0.6 plays at speed 2, so it ends with the
		// dash.
		float playspeed = clipInfos[0].clip.length / m_dodging.m_dodgeDuration;
		
		m_model.m_animator.SetFloat("BackJumpSpeedOverride", playspeed);
	}

	//Returns distance and out parameter is set to a dest.pos if applicable.
	float CanDodgeInDirection(Vector3 dashDir, out Vector3 destPos)
	{
		RaycastHit hit;
		CapsuleCollider collider = GetComponent<CapsuleCollider>();
		float colliderRadius = collider.radius;

		// Sweeps the capsule's own radius from its centre, up to the full dodge distance.
		if(Physics.SphereCast(
			transform.position + collider.center, 
			colliderRadius,
			dashDir, out hit, m_dodging.m_dodgeDist, s_sharedInfo.targetSightSearchMask))
		{
			// Stops one agent radius short of the hit. The returned distance lets UnStun prefer
			// the clearest direction.
			destPos = hit.point - dashDir * m_nav.radius;
			destPos.y = 0f;
			
			return hit.distance;
		}
		
		destPos = transform.position + dashDir * (m_dodging.m_dodgeDist - m_nav.radius);
		return m_dodging.m_dodgeDist;
	}

	void DoDodge(Vector3 toPos)
	{
		m_movementState.CurrentState = AIState.Dodge;
		m_dodging.m_dashOrigin = transform.position;
		m_dodging.m_dashDest = toPos;
	}

	//*** The actual state:
	void ToDodge()
	{
		// Clears the request so a later UnStun does not dodge again.
		m_dodging.m_wantsDodgeAfterStun = false;
		if(m_nav != null)
		{
			m_nav.Stop();
		}

		//Play animations etc.
		m_model.m_animator.SetTrigger("BackJump");
		StartCoroutine(SetBackDodgeLength());
	
		// m_waitTimer counts up from zero here as the elapsed dash time.
		m_waitTimer = 0f;

		if(m_dodging.m_trail != null)
		{
			m_dodging.m_trail.enabled = true;
			m_dodging.m_trail.SetVertexCount(2);

			Collider col = GetComponent<Collider>();

			// Both trail points start at the collider centre; DodgeUpdate then drags point 1 with
			// the body.
			m_dodging.m_trail.SetPositions(new Vector3[]{col.bounds.center, col.bounds.center});
			m_dodging.m_trail.SetColors(m_dodging.m_trailBeginColour, m_dodging.m_trailEndColour);
		}

		if(m_dodging.m_dashParticle != null)
		{
			m_dodging.m_dashParticle.Play();
		}
	}

	void DodgeUpdate()
	{
		m_waitTimer += time.deltaTime;
		// Normalized time goes through the curve. Example: duration 0.5 and timer 0.25 evaluate
		// the curve at 0.5.
		transform.position = Vector3.Lerp(
			m_dodging.m_dashOrigin, 
			m_dodging.m_dashDest, 
			m_dodging.m_dodgeCurve.Evaluate(m_waitTimer / m_dodging.m_dodgeDuration));

		if(m_dodging.m_trail != null)
		{
			Collider col = GetComponent<Collider>();
			m_dodging.m_trail.SetPosition(1, 
				col.bounds.center);
		}

		if(m_target != null)
		{
			//Aim at player
			//Body turns *slightly*, but aim is all over the place
			Vector3 faceTarget = m_target.transform.position - transform.position;
			// Atan2(x, z) gives yaw with 0 along +Z, which is shifted into 0..360.
			float fDesiredAngle = Mathf.Atan2(faceTarget.x, faceTarget.z) * Mathf.Rad2Deg;			
			if(fDesiredAngle < 0f)
			{
				fDesiredAngle += 360f;
			}
			float deltaAngle = Mathf.DeltaAngle(transform.rotation.eulerAngles.y, fDesiredAngle);


			//Basically, we want it to be done by the end of the anim..
			float rotAmount = Mathf.MoveTowardsAngle(
				transform.rotation.eulerAngles.y, 
				fDesiredAngle, 
				Mathf.Abs(deltaAngle) * 0.5f);
			transform.rotation = Quaternion.Euler(0f, rotAmount, 0f);

			m_model.m_aimTarget.position = Vector3.MoveTowards(m_model.m_aimTarget.position, m_target.transform.position + new Vector3(0f, 0.55f, 0f), m_attacking.m_aimTransitionSpeed * time.deltaTime);
			
			faceTarget = m_model.m_aimTarget.position - DefaultAimTarget;
			// Keeps the aim point within 3 units of DefaultAimTarget.
			if(faceTarget.magnitude > 3f)
			{
				m_model.m_aimTarget.position = DefaultAimTarget + faceTarget.normalized * 3f;
			}

		}

		// The DodgeComplete overload is chosen by the active weapon's concrete type.
		if(m_waitTimer >= m_dodging.m_dodgeDuration)
		{
			WeaponProjectile projWeapon = m_attacking.m_activeWeapon as WeaponProjectile;
			WeaponMelee meleeWeapon = m_attacking.m_activeWeapon as WeaponMelee;
			
			if(projWeapon != null)
			{
				DodgeComplete(projWeapon );
			}
			else if(meleeWeapon != null)
			{
				DodgeComplete(meleeWeapon);
			}
		}
	}

	void DodgeExit(AIState destinationState)
	{
		if(m_dodging.m_trail != null)
		{
			// The trail is faded out by a coroutine rather than cut off.
			StartCoroutine(DodgeTrailFade());
		}
	}
}
