/*
 * Declares the nested enums and data types of the partial Enemy class, plus the EnableRagdoll
 * coroutine that turns a dying enemy into a ragdoll. The Serializable groups mix inspector
 * settings with [NonSerialized] runtime state, so one Death or Attacking instance holds both
 * tuning and live values. EnableRagdoll waits for any delay and sets the movement state to Dead.
 * It optionally makes a corpse, enables the ragdoll and waits for its wakeup callback. It then
 * runs the boss-death sequence if flagged, restores stored per-bone velocities, drops the held
 * weapon and finally moves the hierarchy onto the DeadEnemy layer.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using HoudiniEngineUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;
using RootMotion;
using GameAnalyticsSDK;
using UnityEngine.UI;
using SRF;

public partial class Enemy : WeaponHolder, CollisionReceiver, IRestOnLevelLeave
{
	#region Enums
	/// <summary>
	/// Values for m_movementState.CurrentState; EnableRagdoll sets Dead once any delay has passed.
	/// </summary>
	public enum AIState
	{
		StationaryFiring,
		Patrol,
		MoveToInvestigate,
		Investigate,
		Stun,
		Grabbed,
		Lost,
		Chase,
		DashWindup,
		Dash,
		DashCooldown,
		SpinToLook,
		StandAndFire,
		Approach,
		ApproachAndFire,
		RetreatAndFire,
		Dodge,
		PressButton,
		Sleep,
		Kamikaze,
		RunFromObject,
		Retreat,
		JustStandThere,
		StandForceAiming,
		Dead
	}

	public enum FirstWaypointBehaviour
	{
		Patrol,
		StandCasual,
		StandAiming,
		Aware,
	}

	public enum SearchMode
	{
		Aggressive,
		Defensive,
		HoldPosition,
	}
	#endregion

	#region Embedded Classes
	public partial class DodgeValues
	{
		[FormerlySerializedAs("m_backDodgeDuration")]
		public float m_dodgeDuration = 0.5f;
		[Tooltip("The time after completing a dodge before we can dodge again.")]
		public float m_dodgeCooldownDuration = 2.0f;
		[Tooltip("Dodge won't activate if there is not at least this much free space in the jump direction.")]
		[FormerlySerializedAs("m_backDodgeActivationMinDist")]
		public float m_dodgeActivationMinDist = 1.0f;
		[FormerlySerializedAs("m_backDodgeCurve")]
		public AnimationCurve m_dodgeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public float m_trailFadeTime = 1f;
		public Color m_trailBeginColour = new Color(1f, 1f, 1f, 1f);
		public Color m_trailEndColour = new Color(1f, 1f, 1f, 0.7f);
    }

	/// <summary>
	/// Settings and live death state for one enemy; fields marked NonSerialized are not saved by
	/// Unity and start from their initializers at runtime.
	/// </summary>
	[System.Serializable]
	public class Death
	{
		/// <summary>
		/// EnableRagdoll resets this to m_deathTime every frame while the ragdoll wakes up, so it
		/// stays at its full value until wakeup completes.
		/// </summary>
		[NonSerialized]
		public float m_deathTimer;
		public float m_deathTime = 2.0f;
		public float m_deathKnockbackMultiplier = 3.0f;
		public float m_explosionReactionScaler = 0.25f;
		public float m_stunTime = 0.5f;
		public bool m_punchStunImmune = false;
		public GameObject m_hitEffectPrefab = null;
		public GameObject m_wallRumblePrefab = null;
		public PooledObject m_wallThudNoise;
		public int m_healthMax = 2;
		[HideInInspector]
		public int m_health = 1;
		public bool m_flameRetardant = false;
		public bool m_bulletProof = false;
		public int m_damageTakenCurrentWeapon = 0;
		[NonSerialized]
		public Vector3 m_knockback = Vector3.zero;
		public bool m_noKnockback = false;
		[NonSerialized]
		public float m_knockbackTimer;
		[HideInInspector]
		public bool m_canHitWall = true;
		[SerializeField]
		public bool m_wallDamageDoesntScale = false;
		[NonSerialized]
		public float m_wallDamageScale = 1.0f;
		public RandomRange m_wallHitSpeed = new RandomRange(5.0f, 16.0f);
		public RandomRange m_wallShakeAmount = new RandomRange(0f, 0.075f);
		public RandomRange m_wallDamageAmount = new RandomRange(5f, 15.075f);
		public RandomRange m_wallFragmentForce = new RandomRange(2f, 12f);
		public RandomRange m_wallHitRumble = new RandomRange(0.1f, 0.2f);
		[NonSerialized]
		public bool m_dead;
		[NonSerialized]
		public List<GameObject> m_wallsHit = new List<GameObject>();
		[NonSerialized]
		public List<GameObject> m_wallsHitEffected = new List<GameObject>();
		[NonSerialized]
		public DeathEffectType.DeathEffect m_deathType;
		[NonSerialized]
		public Vector3 m_lastHitForce = Vector3.zero;
		[NonSerialized]
		public Vector3 m_lastHitPos = Vector3.zero;
		public LayerMask m_ignoreDamageLayer;
		public float m_deathBoneMaxVel = 32f;
		public float m_deathBoneMaxAngular = 8f;
		/// <summary>
		/// When true, EnableRagdoll moves this object and all its children to the DeadEnemy layer
		/// as its very last step.
		/// </summary>
		public bool m_switchToDeadEnemyLayer = true;
		/// <summary>
		/// Makes EnableRagdoll add a freeze frame, slowdown, music stop, letterbox, zoom-out and
		/// saturation change, and disable pausing and shifting.
		/// </summary>
		public bool m_isBoss = false;
		[NonSerialized]
		public bool m_outWindow = false;
		[NonSerialized]
		public bool m_isSleeping = false;
		[NonSerialized]
		internal bool m_canScream;
		[NonSerialized]
		internal float m_screamSafety;
		/// <summary>
		/// When true, EnableRagdoll calls EnableCorpse before the ragdoll is enabled.
		/// </summary>
		public bool m_becomeCorpse = true;
		[SerializeField]
		public UnityEvent m_onHit = new UnityEvent();
		[SerializeField]
		public UnityEvent m_onDeath = new UnityEvent();
	}

	/// <summary>
	/// Attack tuning plus live weapon and timer state; the weapon group fields are filled at
	/// runtime and are not serialized.
	/// </summary>
	[System.Serializable]
	public class Attacking
	{
		public float m_aimTransitionSpeed = .1f;
		public float m_aimRotSpeed = 300f;
		[NonSerialized]
		public bool m_isAiming = false;
		[NonSerialized]
		public bool m_isLaserSightActive;
		public float m_retargetDelay = 0.1f;
		[NonSerialized]
		public float m_retargetTimer = float.PositiveInfinity;
		public float m_aimingMoveSpeed = 1f;
		public WeaponGroup m_defaultWeaponGroup;
		[NonSerialized]
		public float m_blindFireTimer;
		public float m_fireAfterShiftChance = 0.2f;
		public float m_realizationDuration = 0.5f;
		public float m_dashWarmUpTime = 0.5f;
		[NonSerialized]
		public WeaponGroup m_currentWeaponGroup;
		[NonSerialized]
		public WeaponGroup m_currentWeaponGroupPrefab;
		[NonSerialized]
		public WeaponBase m_activeWeapon;
		[NonSerialized]
		public WeaponBase m_lastActiveWeapon;
		[NonSerialized]
		public float m_attackTimer;
		[NonSerialized]
		public float m_attackReloadTimer;
		[NonSerialized]
		public float m_shootDelayTimer;
		public RandomRange m_shootDelay;
		[NonSerialized]
		public float m_realizationTimer;
		[NonSerialized]
		public bool m_isReloading;
		[NonSerialized]
		public float m_attackDistNeeded;
		[NonSerialized]
		public Vector3 m_attackStartPos;
		[NonSerialized]
		public Vector3 m_attackDir;
		[NonSerialized]
		public float m_nextDashCooldownTime;
		[NonSerialized]
		public GameObject m_weaponTarget;
		[NonSerialized]
		public float m_missTimer;
		public float m_dashAttackDelay;
		[NonSerialized]
		public float m_weaponSwitchCooldown;
		public float m_trailFadeTime = 1f;
		public Color m_trailBeginColour = new Color(1f, 1f, 1f, 1f);
		public Color m_trailEndColour = new Color(1f, 1f, 1f, 0.7f);
		[NonSerialized]
		public bool m_isLeftAttack;
		public LineRenderer m_trail;
		public ParticleSystem m_dashParticle;
	}

	[System.Serializable]
	public class SleepOptions
	{
		public bool m_dropWeaponOnSleep;
		public UnityEvent m_onSleep = new UnityEvent();
		public UnityEvent m_onWake = new UnityEvent();
	}

	/// <summary>
	/// Linear and angular velocity stored for one ragdoll bone in m_deathBones, applied to that
	/// bone's rigidbody after the ragdoll finishes waking.
	/// </summary>
	public class DeathBone
	{
		public DeathBone(Vector3 vel, Vector3 angularVel)
		{
			m_vel = vel;
			m_angularVel = angularVel;
		}

		public Vector3 m_vel;
		public Vector3 m_angularVel;
	}

	/// <summary>
	/// Pairs a target with the direction to it and the objects found between, used only inside
	/// Enemy.
	/// </summary>
	private class VisibilityInfo
	{
		public VisibilityInfo(EnemyTarget target, Vector3 direction, List<GameObject> obstructions)
		{
			this.target = target;
			this.direction = direction;
			this.obstructions = obstructions;
		}

		public EnemyTarget target;
		public Vector3 direction;
		public List<GameObject> obstructions;
	}

	/// <summary>
	/// Layer masks and layer index are looked up by name once, when an instance is built;
	/// LayerMask.NameToLayer gives -1 for a layer name that does not exist.
	/// </summary>
	private class SharedInfo
	{
		public int numSpeaking;
		public int numCautious;
		public int numAlert;
		public int numRelaxed;
		public readonly int dragZoneLayer = LayerMask.NameToLayer("HighDragZone");
		public LayerMask alertSearchMask = LayerMask.GetMask("Walls", "Alert", "TargetableDestructible", "DeadEnemy");
		public LayerMask targetSightSearchMask = LayerMask.GetMask("Walls", "PlayerTarget", "EnemyTarget", "TargetableDestructible");
		public LayerMask weaponHitMask = LayerMask.GetMask("Walls", "Enemy");
		public LayerMask floorMask = LayerMask.GetMask("Floor", "Walls");
		public LayerMask enemyMask = LayerMask.GetMask("EnemyTarget");
		public Dictionary<int, int> navPrioritiesUsed = new Dictionary<int, int>();
	}
	#endregion
	
	/// <summary>
	/// Coroutine; each step after the wait happens only after the ragdoll wakeup loop has ended, so
	/// a long wakeup delays the boss sequence, bone velocities and weapon drop.
	/// </summary>
	private IEnumerator EnableRagdoll(float delay)
	{
		// A delay of exactly zero skips the wait, so the state becomes Dead in the same frame
		// StartCoroutine is called.
		if (delay != 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		m_movementState.CurrentState = Enemy.AIState.Dead;
		if (m_death.m_becomeCorpse)
		{
			EnableCorpse();
		}

		if (m_model.m_ragdoll != null)
		{
			// The flag is cleared before subscribing, so a value left from an earlier wakeup
			// cannot end the wait below at once; the loop runs until it becomes true.
			m_ragdollWakeupComplete = false;
			m_model.m_ragdoll.m_wakeupComplete += new RootMotion.FinalIK.RagdollUtility.WakeUpComplete(RagdollWakeupComplete);
			m_model.m_ragdoll.EnableRagdoll();
			while (!m_ragdollWakeupComplete)
			{
				m_death.m_deathTimer = m_death.m_deathTime;
				yield return null;
			}
		}
		
		// Setting the freeze frame here means the pause check below always fires for a boss.
		if (m_death.m_isBoss)
		{
			Game.Instance.Player.FreezeFrame = .05f;
		}

		// Any pending freeze frame, boss or not, pauses the Chronos "Root" clock.
		if (Game.Instance.Player.FreezeFrame > 0f)
		{
			Chronos.Timekeeper.instance.Clock("Root").paused = true;
		}

		// These calls start several coroutines and timed camera, UI and music changes that run in
		// parallel after this point.
		if (m_death.m_isBoss)
		{
			StartCoroutine(SlowDelay(0.2f, 0.175f));
			Utils.SetPlayerClockScale(0f);
			Chronos.Timekeeper.instance.Clock("Music").LerpTimeScale(0f, 1f);
			Game.Instance.Player.StopMusic(1f);
			StartCoroutine(PlayStageSting(2f));
			Game.Instance.UIController.ShowLetterBox(2f);
			StartCoroutine(SlowDelay(2f, 0f));
			Game.Instance.Camera.CancelZoom();
			StartCoroutine(ZoomOut(0f));
			Game.Instance.Camera.LerpSaturation(2f, 1f, 0f, 0.5f);
			StartCoroutine(StopTalkingInternal(3f));
			Game.Instance.Player.DisablePauseScreen();
			Game.Instance.Player.DisableShift = true;
		}

		// Each bone's rigidbody gets the velocity saved for it, after wakeup has completed.
		if (m_model.m_ragdoll != null)
		{
			foreach (KeyValuePair<RagdollUtility.Rigidbone, DeathBone> kvp in m_deathBones)
			{
				var rigid = kvp.Key.timeline.rigidbody.component;
				rigid.velocity = kvp.Value.m_vel;
				rigid.angularVelocity = kvp.Value.m_angularVel;
			}
		}

		if (m_attacking.m_activeWeapon != null)
		{
			// The aim IK solver is stepped once more before the weapon is released.
			if (m_model.m_aimIK != null)
			{
				m_model.m_aimIK.solver.Update();
			}
			if (m_attacking.m_activeWeapon != null)
			{
				var weapon = DropWeapon();
				if (weapon != null)
				{
					var timeline = weapon.GetComponent<Chronos.Timeline>();
					if (timeline != null)
					{
						// The dropped weapon takes a quarter of the ragdoll's velocity, e.g. a
						// RagdollVelocity of (8, 0, 4) gives (2, 0, 1).
						timeline.rigidbody.velocity = RagdollVelocity * .25f;
						timeline.rigidbody.component.useGravity = false;
						timeline.rigidbody.useGravity = true;
					}
					var wp = weapon.GetComponentInChildren<WeaponPickup>();
					// A weapon with a timeline but no pickup is turned into settling debris so it comes to rest
					// and stays put, reusing existing components where present.
					if (wp == null && timeline != null)
					{
						var debris = weapon.GetComponent<Debris>();
						if (debris == null)
						{
							debris = weapon.AddComponent<Debris>();
						}
						var ipo = weapon.GetComponent<ImpactForceOverride>();
						if (ipo == null)
						{
							ipo = weapon.AddComponent<ImpactForceOverride>();
						}
						debris.Rigidbody = timeline.rigidbody.component;
						debris.ImpactOverride = ipo;
						debris.Timeline = timeline;
						debris.SettleDebris = true;
						debris.SettleDebrisPermanent = true;
						debris.SettleSpeed = 0.05f;
					}
				}
			}
		}

		// Done last, after the ragdoll, bone velocities and weapon drop are all handled.
		if (m_death.m_switchToDeadEnemyLayer)
		{
			gameObject.SetLayerRecursive(LayerMask.NameToLayer("DeadEnemy"));
		}
	}
}
