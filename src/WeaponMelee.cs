/*
 * Melee weapon that gathers its own hit colliders at Awake, turns them on at each attack and, when
 * hit-once is set, off after a hit. It can require that the owner's last weapon had a given id,
 * and lets enemy owners override some auto-target and miss values, where NaN means keep the normal
 * value.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponMelee : WeaponBase
{
	protected override void Awake()
	{
		// Colliders listed in the drop ignore list are left out, so attacks never switch them on
		// or off.
		List<Collider> colliders = new List<Collider>();
		Collider[] rawCol = GetComponentsInChildren<Collider>();

		foreach (Collider col in rawCol)
		{
			if (m_dropOptions.m_ignoreColliders.Contains(col))
				continue;

			colliders.Add(col);
		}

		m_colliders = colliders.ToArray();

		// m_colliders is filled before base.Awake runs.
		base.Awake();
	}

	#region Accessors
	public override bool CanAttack
	{
		get
		{
			// A null or empty list allows every attack. Otherwise the owner's last weapon id must
			// match an entry; with no last weapon the empty string is compared, so only an empty
			// entry would match.
			if(m_prevAttackNeeded != null && m_prevAttackNeeded.Length > 0)
			{
				string previousAttack = string.Empty;
				if (m_owner.LastActiveWeapon != null)
					previousAttack = m_owner.LastActiveWeapon.Id;

				foreach(string attack in m_prevAttackNeeded)
				{
					if (attack == previousAttack)
						return true;
				}

				return false;
			}

			return true;
		}
	}

	public bool AutoTargeting { get { return m_autoTargeting.m_autoTarget; } }
	public float AutoTargetRange
	{
		get
		{
			// NaN in the enemy override means "use the normal value"; any other number replaces it
			// for enemy owners. The miss values below follow the same rule.
			if (OwnerIsEnemy && float.IsNaN(m_enemyOverride.m_autoTargetRange) == false)
				return m_enemyOverride.m_autoTargetRange;

			return m_autoTargeting.m_range;
		}
	}
	public float AutoTargetAngle { get { return m_autoTargeting.m_angle; } }
	public float AutoTargetDashSpeed { get { return m_autoTargeting.m_dashSpeed; } }
	public float AutoTargetDashCooldown { get { return m_autoTargeting.m_dashCooldown; } }
	public float AutoTargetCloseHitRange { get { return m_autoTargeting.m_closeHitRange; } }
	public float AutoTargetFXOffset { get { return m_autoTargeting.m_FXOffset; } }
	public GameObject AutoTargetFXLeft { get { return m_autoTargeting.m_leftFX; } }
	public GameObject AutoTargetFXRight { get { return m_autoTargeting.m_rightFX; } }
	public bool AutoTargetFXIsChild { get { return m_autoTargeting.m_fxIsChild; } }

	public bool MissAlwaysFullDist { get { return m_missOptions.m_alwaysFullDist; } }
	public float MissDashDist
	{
		get
		{
			if (OwnerIsEnemy && float.IsNaN(m_enemyOverride.m_missDashDist) == false)
				return m_enemyOverride.m_missDashDist;

			return m_missOptions.m_dashDist;
		}
	}

	public float MissDelay
	{
		get
		{
			if(OwnerIsEnemy && float.IsNaN(m_enemyOverride.m_missDelay) == false)
				return m_enemyOverride.m_missDelay;

			return m_missOptions.m_delay;
		}
	}
	public float MissFXOffset { get { return m_missOptions.m_FXOffset; } }
	public GameObject MissFXLeft { get { return m_missOptions.m_leftFX; } }
	public GameObject MissFXRight { get { return m_missOptions.m_rightFX; } }
	#endregion

	public override void ToAttack()
	{
		base.ToAttack();

		// The attack event is optional and only invoked when set.
		if (m_attacking.m_attacking != null)
		{
			m_attacking.m_attacking.Invoke();
		}

		foreach(Collider col in m_colliders)
		{
			col.enabled = true;
		}
	}

	protected override void IncreaseAttackCount()
	{
		// Enemy owners with infinite attacks never increase the count, so they never reach their
		// attack limit.
		if (OwnerIsEnemy && m_enemyOverride.m_infiniteAttacks)
			return;

		++m_attacking.m_attackCount;
	}

	public override void NotifyHit(GameObject other, Collider otherCollider)
	{
		base.NotifyHit(other, otherCollider);

		// Turning off every collider after the first hit allows one hit per attack until ToAttack
		// switches them back on.
		if(m_attacking.m_hitOncePerAttack)
		{
			foreach(Collider col in m_colliders)
			{
				col.enabled = false;
			}
		}
	}

	#region Internal
	[SerializeField]
	private AutoTarget m_autoTargeting;
	[SerializeField]
	private MissOptions m_missOptions;
	[SerializeField]
	private EnemyOverride m_enemyOverride;
	[SerializeField]
	private string[] m_prevAttackNeeded;

	/// <summary>
	/// Built once in Awake from child colliders minus the ignored ones.
	/// </summary>
	private Collider[] m_colliders;
	#endregion

	#region StructDefs

	#region Secondary Structs
	[System.Serializable]
	public class AutoTarget
	{
		public bool m_autoTarget;
		public float m_range;
		public float m_angle;
		public float m_dashSpeed = 5.0f;
		public float m_dashCooldown;
		public float m_closeHitRange = 0.2f;
		public GameObject m_leftFX;
		public GameObject m_rightFX;
		public float m_FXOffset = 0.4f;
		public bool m_fxIsChild;
	}

	[System.Serializable]
	public class MissOptions
	{
		public bool m_alwaysFullDist;
		public float m_dashDist = 0.75f;
		public float m_delay = 0.33f;
		public GameObject m_leftFX;
		public GameObject m_rightFX;
		public float m_FXOffset = 0.4f;
	}

	/// <summary>
	/// Numbers left at NaN fall back to the normal settings; infinite attacks is on by default.
	/// </summary>
	[System.Serializable]
	public class EnemyOverride
	{
		public bool m_infiniteAttacks = true;
		public float m_autoTargetRange = float.NaN;
		public float m_missDashDist = float.NaN;
		public float m_missDelay = float.NaN;
	}
	#endregion

	#endregion
}
