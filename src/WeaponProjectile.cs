/*
 * Projectile weapon built on WeaponBase, with reload, aiming, range and spray settings kept in a
 * serialized Shooting block. ToAttack counts the first round of a burst, tilts the bullet spawn
 * transform in a random direction, and may add shared smoke. Update then invokes the attacking
 * event once per frame for each round left, but only while an owner is set. IsEmpty and
 * NeedsReload both compare the attack count with its limit, and whether the weapon is reloadable
 * decides which one can be true. Reloading and changes to aiming raise the matching UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class WeaponProjectile : WeaponBase
{
	//All the stuff focused for shooting
	[Serializable]
	public class Shooting
	{
		//弾数制限
		public bool m_reloadable = true;
		public float m_reloadTime = 1.0f; 
		/// <summary>
		/// Share of m_reloadTime used as blend time; a reload time of 1.0 with 0.25 gives a
		/// ReloadBlendTime of 0.25.
		/// </summary>
		public float m_reloadTweenFraction = 0.25f;

		/// <summary>
		/// One round is counted in ToAttack and the rest are fired one per frame in Update; 3 here
		/// gives one immediate round and two more over the next two frames.
		/// </summary>
		public int m_roundsPerAttack = 1;

		//Cweapon values
		public float m_attackRangeMin = 0;

		[NonSerialized]
		public int m_roundsRemaining = 0;

		public float m_attackRangeMax = 4;
		public float m_attackRangeDesired = 4;
		public float m_attackRangeUndesired = 1;

		public float m_recoil; 

		//弾のスプレイ
		public Transform m_bulletSpawnTransform;
		public float m_sprayMagnitudeMax = 1;

		public Transform m_aimTransform;
		
		public bool m_playLaserSightSound = true;
		public bool m_createSmoke = false;
	
		[NonSerialized]
		public bool m_aiming = false;

		public UnityEvent m_onStartAiming = new UnityEvent();
		public UnityEvent m_onStopAiming = new UnityEvent();
		public UnityEvent m_onReload = new UnityEvent();
	}

	[SerializeField] Shooting m_shooting;

	//弾切れ状態
	public override bool IsEmpty
	{
		get
		{
			// A limit of 0 or less means the weapon is never empty, and a reloadable weapon is
			// never empty either: it reports NeedsReload instead.
			if (m_attacking.m_attackLimit <= 0)
			{
				return false;
			}
			if (Reloadable)
			{
				return false;
			}

			return m_attacking.m_attackCount >= m_attacking.m_attackLimit;
		}
	}

	//弾切れ状態でなく、リロード可
	public bool NeedsReload
	{
		get
		{
			// Mirrors IsEmpty with the reloadable check inverted, so the two are never true at the
			// same time.
			if (m_attacking.m_attackLimit <= 0)
			{
				return false;
			}
			if (!Reloadable)
			{
				return false;
			}

			return m_attacking.m_attackCount >= m_attacking.m_attackLimit;
		}
	}

	public bool Reloadable
	{
		get
		{
			return m_shooting.m_reloadable;
		}
	}

	public float ReloadTime
	{
		get { return m_shooting.m_reloadTime; }
	}

	public float ReloadBlendTime
	{
		get { return ReloadTime * m_shooting.m_reloadTweenFraction; }
	}

	//Shoot
	public float Recoil
	{
		get
		{
			return m_shooting.m_recoil;
		}
	}

	//UI
	public Transform AimTransform
	{
		get { return m_shooting.m_aimTransform; }
	}

	//UI
	public bool IsAiming
	{
		set
		{
			// The events fire only when the value changes, so setting the same value twice raises
			// nothing.
			if (m_shooting.m_aiming != value)
			{
				if (value)
				{
					m_shooting.m_onStartAiming.Invoke();
				}
				else
				{
					m_shooting.m_onStopAiming.Invoke();
				}
			}
			m_shooting.m_aiming = value;
		}

		get
		{
			return m_shooting.m_aiming;
		}
	}

	public float AttackRangeMax
	{
		get
		{
			return m_shooting.m_attackRangeMax;
		}
	}
	public float AttackRangeDesired
	{
		get { return m_shooting.m_attackRangeDesired; }
	}
	public float AttackRangeUndesired
	{
		get { return m_shooting.m_attackRangeUndesired; }
	}
	public float AttackRangeMin
	{
		get
		{
			return m_shooting.m_attackRangeMin;
		}
	}

	//UI
	public bool PlayLaserSightSound
	{
		get { return m_shooting.m_playLaserSightSound; }
	}

	public override void Reload()
	{
		base.Reload();

		m_shooting.m_onReload.Invoke();
	}

	public override void ToAttack()
	{
		base.ToAttack();

		m_shooting.m_roundsRemaining = m_shooting.m_roundsPerAttack;

		//スプレー ランダムな方向にbulletを向ける
		if (m_shooting.m_bulletSpawnTransform != null)
		{
			// Takes a random direction in the local XY plane and a length up to
			// m_sprayMagnitudeMax, and adds it to forward. With a maximum of 1, the bullet tilts
			// up to 45 degrees away from forward.
			float a		= UnityEngine.Random.Range(0, Mathf.PI * 2);
			var random	= new Vector3(
				Mathf.Sin(a),
				Mathf.Cos(a),
				0
			);

			var dir = random * UnityEngine.Random.Range(0, m_shooting.m_sprayMagnitudeMax);
			dir += Vector3.forward;

			m_shooting.m_bulletSpawnTransform.localRotation = Quaternion.LookRotation(dir, Vector3.forward);
		}

		//煙とか
		if (m_shooting.m_createSmoke)
		{
			Game.Instance.AddSharedSmoke(transform.position);
		}

		// This accounts for the round fired in this attack; 3 rounds per attack leaves 2 for
		// Update.
		m_shooting.m_roundsRemaining--;
	}

	public override void NotifyHit(GameObject other, Collider otherCollider)
	{
		base.NotifyHit(other, otherCollider);
	}

	public void Update()
	{
		if (m_owner != null)
		{
			// Fires one of the remaining rounds each frame by invoking the attacking event;
			// nothing fires while the owner is null.
			if (m_shooting.m_roundsRemaining > 0)
			{
				m_attacking.m_attacking.Invoke();
				m_shooting.m_roundsRemaining--;
			}
		}
	}
}
