/*
 * Drives an AI enemy, holding its per-level settings (patrol, sleep, first-waypoint behaviour) and
 * per-prefab settings (attacking, dodging, searching, death, alert levels). Awake registers enter,
 * update and exit callbacks for its AI states in a StateMachine. OnFastInstantiate, which Start
 * calls, resets health, the model, the alert level, the navigation priority, the patrol route, the
 * weapon and the starting state. Field-of-view queries return an elliptical range that switches to
 * the "seen" values once a target is held. Ragdoll properties turn the death settings and the
 * corpse's speed into wall-hit scale, damage and fragment force, and remember which walls were
 * already struck.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using RootMotion.FinalIK;
using HeavyDutyInspector;
using System.Xml.Serialization;
using System.Linq;
using DarkTonic.MasterAudio;

#pragma warning disable 0414 // disables 'variable assigned but not used'

[SelectionBase]
public partial class Enemy : WeaponHolder, CollisionReceiver, IRestOnLevelLeave
{
	#region HeavyDutyInspector
	[HeavyDutyInspector.ComplexHeader("Level Values", HeavyDutyInspector.Style.Box, HeavyDutyInspector.Alignment.Center, HeavyDutyInspector.ColorEnum.White, HeavyDutyInspector.ColorEnum.Green), SerializeField, Comment("These values can be changed per level", CommentType.Info)]
	PatrolRoute m_patrol;

	/// <summary>
	/// Each HideConditional("m_patrol") field is hidden in the inspector unless a patrol route is
	/// assigned, since it only matters when there is one.
	/// </summary>
	[SerializeField, HideConditional("m_patrol")]
	int m_firstWaypointIdx = 0;

	[SerializeField, HideConditional("m_patrol")]
	bool m_startOnWaypoint = true;

	[SerializeField, HideConditional("m_patrol")]
	FirstWaypointBehaviour m_firstWaypointBehaviour = FirstWaypointBehaviour.StandCasual;

	[SerializeField, HideConditional("m_patrol")]
	SearchMode m_searchMode = SearchMode.Aggressive;

	[SerializeField]
	bool m_startSleeping = false;

	/// <summary>
	/// These bool fields only host the Button attributes, which name the methods the inspector
	/// buttons invoke.
	/// </summary>
	[Button("Create Single Waypoint", "CreateSingleWaypoint", true), SerializeField] bool createSingleWaypointButtonHidden;
	[Button("Update Waypoint Pos", "UpdateWaypointPos", true), SerializeField] bool updateWaypointPosButtonHidden;

	[HeavyDutyInspector.Comment("These values modify all enemies of this type", HeavyDutyInspector.CommentType.Info, 0)]
	[HeavyDutyInspector.ComplexHeader("Prefab Values", HeavyDutyInspector.Style.Box, HeavyDutyInspector.Alignment.Center, HeavyDutyInspector.ColorEnum.White, HeavyDutyInspector.ColorEnum.Red)]
	[SerializeField]
	Attacking m_attacking;

	[SerializeField]
	DodgeValues m_dodging;

	[SerializeField]
	Searching m_searching;

	[SerializeField]
	Death m_death;

	[SerializeField]
	EnemyVOXSet m_voxSet = null;

	/// <summary>
	/// Indexed by the integer value of m_alertedness, so the array order must follow the
	/// AIAlertLevels enum order.
	/// </summary>
	[SerializeField]
	AIAlertLevel[] m_alertLevels = new AIAlertLevel[3];
	/// <summary>
	/// NUM_ALERT_LEVELS marks "not set yet"; OnFastInstantiate replaces it with RELAXED before
	/// CurrentAlertLevel is read, because that value has no slot in m_alertLevels.
	/// </summary>
	AIAlertLevel.AIAlertLevels m_alertedness = AIAlertLevel.AIAlertLevels.NUM_ALERT_LEVELS;
	bool m_gotToAlertFromRelaxed = false;
	float m_alertTimer = 0f;

	[SerializeField]
	SleepOptions m_sleepOptions = null;

	[SerializeField]
	EnemyModel m_modelPrefab = null;
	EnemyModel m_model = null;

	[SerializeField]
	protected UnityEngine.Events.UnityEvent OnReloadWeapon;
	[SerializeField]
	protected UnityEngine.Events.UnityEvent OnWakeFromStun;
	[SerializeField]
	Renderer m_alertLevelDisplay;
	#endregion

	#region waypoint
	/// <summary>
	/// -1 means the enemy has no current waypoint, and CurrentWaypoint then returns null.
	/// </summary>
	int m_currentWaypointIdx = -1;
	float m_waitTime = 0f;
	float m_waitTimer = 0f;
	bool m_goingForward = true;

	public PatrolRoute PatrolRoute
	{
		get { return m_patrol; }
		set { m_patrol = value; }
	}

	public int FirstWaypointIdx { set { m_firstWaypointIdx = value; } get { return m_firstWaypointIdx; } }
	public FirstWaypointBehaviour BehaviourFirstWaypoint { get { return m_firstWaypointBehaviour; } set { m_firstWaypointBehaviour = value; } }
	public SearchMode SearchingMode { get { return m_searchMode; } set { m_searchMode = value; } }
	public bool StartSleeping { get { return m_startSleeping; } set { m_startSleeping = value; } }
	public bool StartOnWaypoint { get { return m_startOnWaypoint; } set { m_startOnWaypoint = value; } }

	public Waypoint FirstWaypoint
	{
		get
		{
			if (m_patrol == null)
			{
				return null;
			}
			return m_patrol.GetWaypoint(this.FirstWaypointIdx);
		}
	}
	public Waypoint CurrentWaypoint
	{
		get
		{
			if (m_patrol == null || m_currentWaypointIdx == -1)
			{
				return null;
			}
			return m_patrol.GetWaypoint(m_currentWaypointIdx);
		}
	}

	private Waypoint NextWaypoint
	{
		get
		{
			if (m_patrol == null)
			{
				return null;
			}
			return m_patrol.NextWaypoint(m_currentWaypointIdx);
		}
	}
	private Waypoint PreviousWaypoint
	{
		get
		{
			if (m_patrol == null)
			{
				return null;
			}
			return m_patrol.PreviousWaypoint(m_currentWaypointIdx);
		}
	}
	#endregion

	#region BehaviourMovement
	bool m_isGuessingTargetPosition = false;
	private EnemyTarget m_target;
	[SerializeField]
	NavMeshAgent m_nav;
	[SerializeField]
	RandomRange m_navPriority = new RandomRange(50f, 55f);
	Chronos.Timeline time;
	[SerializeField]
	AIVisible m_lastKnownPositionGhostPrefab;
	Quaternion m_lastKnownTargetRot = new Quaternion();
	Vector3 m_lastKnownTargetPosition;
	#endregion

	#region speaking

	[SerializeField]
	private GameObject m_speakingVisual = null;
	[SerializeField]
	float m_speakingMinTime = 0.5f;
	float m_speakingStartTime = 0f;

	#endregion

	[SerializeField]
	bool m_isStationary;

	#region get/set
	public bool IsDead
	{
		get
		{
			// Health at or below zero counts as dead, so overkill that drives health negative
			// still reports dead.
			return m_death.m_health <= 0;
		}
	}

	public override Chronos.Timeline TimeLine
	{
		get { return this.time; }
	}

	public override WeaponBase LastActiveWeapon
	{
		get { return null; }
	}

	public bool IsStationary
	{
		get { return m_isStationary; }
	}

	public Vector3 AimDir
	{
		get { return m_aimDir; }
	}

	public Vector3 AimStartPos
	{
		get { return m_aimStartPos; }
	}
	#endregion

	#region AlertLevel
	private AIAlertLevel CurrentAlertLevel
	{
		get
		{
			return m_alertLevels[(int)m_alertedness];
		}
	}

	public AIAlertLevel.AIAlertLevels AlertLevel
	{
		get { return this.m_alertedness; }
	}
	#endregion

	public event System.Action<int> OnDamaged;

	public Transform PelvisBone
	{
		get { return m_model.m_pelvis; }
	}
	public Renderer Mesh
	{
		get { return m_model.m_renderer; }
	}

	/// <summary>
	/// DestroyImmediate removes the agent at once instead of at the end of the frame, and nulling
	/// m_nav stops later code from touching it. The Chronos timeline then re-caches its components
	/// so it drops its cached reference to the removed agent.
	/// </summary>
	public void RemoveNavigationComponent()
	{
		if (m_nav != null)
		{
			GameObject.DestroyImmediate(m_nav);
			m_nav = null;

			this.time.CacheComponents();
		}
	}

	public float FOVAngle
	{
		// With no target the normal angle is used; once a target is held the "seen" angle applies.
		get
		{
			if (m_target == null)
			{
				return m_searching.m_fovAngle;
			}

			return m_searching.m_seenFovAngle;
		}
	}

	/// <summary>
	/// Returns the radius of an ellipse with horizontal semi-axis H and vertical semi-axis V along
	/// the direction, using r = H·V / sqrt(H²·sin²θ + V²·cos²θ). With H = 10 and V = 4: direction
	/// (1,0) gives 40/4 = 10, (0,1) gives 40/10 = 4, and (1,1) gives 40/sqrt(58) ≈ 5.25. A zero
	/// direction gives Atan2 = 0 and so returns H. The "seen" axes replace the normal ones once a
	/// target exists.
	/// </summary>
	public float FOVRange(Vector2 direction)
	{
		if (m_target == null)
		{
			float angle = Mathf.Atan2(direction.y, direction.x);

			float radiusA = m_searching.m_fovRangeH * m_searching.m_fovRangeV;
			float radiusB = Mathf.Sqrt(m_searching.m_fovRangeH * m_searching.m_fovRangeH * (Mathf.Sin(angle) * Mathf.Sin(angle))
				+ m_searching.m_fovRangeV * m_searching.m_fovRangeV * (Mathf.Cos(angle) * Mathf.Cos(angle)));

			return radiusA / radiusB;
		}
		else
		{
			float angle = Mathf.Atan2(direction.y, direction.x);

			float radiusC = m_searching.m_seenFOVRangeH * m_searching.m_seenFOVRangeV;
			float radiusD = Mathf.Sqrt(m_searching.m_seenFOVRangeH * m_searching.m_seenFOVRangeH * (Mathf.Sin(angle) * Mathf.Sin(angle))
				+ m_searching.m_seenFOVRangeV * m_searching.m_seenFOVRangeV * (Mathf.Cos(angle) * Mathf.Cos(angle)));

			return radiusC / radiusD;
		}
	}

	public float FOVAimAngle
	{
		get { return m_searching.m_fovAngle; }
	}

	/// <summary>
	/// Uses the same ellipse formula as FOVRange but always takes the unseen axes, whether or not a
	/// target is held.
	/// </summary>
	public float FOVAimRange(Vector2 direction)
	{
		float angle = Mathf.Atan2(direction.y, direction.x);

		float radiusA = m_searching.m_fovRangeH * m_searching.m_fovRangeV;
		float radiusB = Mathf.Sqrt(m_searching.m_fovRangeH * m_searching.m_fovRangeH * (Mathf.Sin(angle) * Mathf.Sin(angle))
			+ m_searching.m_fovRangeV * m_searching.m_fovRangeV * (Mathf.Cos(angle) * Mathf.Cos(angle)));

		return radiusA / radiusB;
	}

	/// <summary>
	/// Awake fills this with one callback set per AIState; the current state picks which update
	/// runs.
	/// </summary>
	private StateMachine<AIState> m_movementState = new StateMachine<AIState>();
	/// <summary>
	/// A HashSet, so an object seen again is stored only once.
	/// </summary>
	private HashSet<AIVisible> m_seenObjects = new HashSet<AIVisible>();
	private AIVisible m_mostRecentSeen;
	private AIVisible m_currentInvestigateObj;
	private AIVisible m_lastKnownPositionGhost;
	float m_desiredAngle;
	float m_lastKnownTargetingAngle = float.NaN;
	float m_lastKnownTargetingAimAngle = float.NaN;
	Color m_origColor;
	Vector3 m_deathPos;

	public Vector3 DefaultAimTarget
	{
		get
		{
			// The default aim point sits 0.55 units above the enemy's pivot rather than at its
			// feet.
			return this.transform.position + new Vector3(0f, 0.55f, 0f);
		}
	}

	/// <summary>
	/// Falls back to zero when the model, its IK or its ragdoll is missing.
	/// </summary>
	public Vector3 RagdollVelocity
	{
		get
		{
			if (m_model == null || m_model.m_ik == null || m_model.m_ragdoll == null)
			{
				return Vector3.zero;
			}

			Vector3 velocity = Vector3.zero;

			// Ragdoll is up and flying around, use it's velocity
			if (m_death.m_deathTimer >= (m_death.m_deathTime - 0.1f))
			{
				velocity = m_death.m_lastHitForce;
			}
			else if (m_ragdollWakeupComplete && m_model.m_ragdoll.RagdollWeight >= 1f && time.timeScale != 0
			                                 && time.lastTimeScale != 0)
			{
				RagdollUtility.Rigidbone[] bones = m_model.m_ragdoll.Rigidbones;
				foreach(RagdollUtility.Rigidbone bone in bones)
				{
					velocity += bone.timeline.rigidbody.velocity;
				}
				velocity /= (float)bones.Length;
			}
			else
			{
				velocity = m_death.m_lastHitForce;
			}

			return velocity;
		}
	}

	public Vector3 RagdollAngularVelocity
	{
		get
		{
			// Averages the angular velocity of four bones (pelvis, head and both calves), read
			// through each bone's Chronos timeline rigidbody.
			if (m_model == null || m_model.m_ik == null)
			{
				return Vector3.zero;
			}
			Vector3 velocity =  m_model.m_ik.references.pelvis.GetComponent<Chronos.Timeline>().rigidbody.angularVelocity;
			Vector3 velocity2 = m_model.m_ik.references.head.GetComponent<Chronos.Timeline>().rigidbody.angularVelocity;
			Vector3 velocity3 = m_model.m_ik.references.leftCalf.GetComponent<Chronos.Timeline>().rigidbody.angularVelocity;
			Vector3 velocity4 = m_model.m_ik.references.rightCalf.GetComponent<Chronos.Timeline>().rigidbody.angularVelocity;

			return (velocity + velocity2 + velocity3 + velocity4) / 4f;
		}
	}

	public float RagdollSpeed
	{
		get { return RagdollVelocity.magnitude; }
	}

	public bool RagdolCanHitWall
	{
		get
		{
			return m_death.m_canHitWall;
		}
	}

	public float RagdollWallHitScale
	{
		get
		{
			// InverseLerp clamps to 0..1: with a wall-hit speed range of 2..10, a speed of 6 gives
			// 0.5, and anything at or below 2 gives 0.
			return Mathf.InverseLerp(m_death.m_wallHitSpeed.Min, m_death.m_wallHitSpeed.Max, RagdollSpeed);
		}
	}

	public bool RagdollHasHitWall(GameObject wall)
	{
		return m_death.m_wallsHit.Contains(wall);
	}
	/// <summary>
	/// Recording the wall lets RagdollHasHitWall report repeat contacts with the same wall.
	/// </summary>
	public void RagdollHitWall(GameObject wall)
	{
		m_death.m_wallsHit.Add(wall);

		if(m_model != null)
		{
			m_model.CorpseHitWall(RagdollSpeed);

			// The thud object is spawned at the pelvis and parented under the current level's
			// transform instead of the enemy.
			GameObject obj = m_death.m_wallThudNoise.gameObject.FastInstantiate(m_model.m_pelvis.position, Quaternion.identity, null);
			obj.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
		}

	}



	public float RagdollWallDamage
	{
		get
		{
			// A scale of zero means the corpse was too slow, so no damage is dealt.
			if (RagdollWallHitScale <= 0f)
			{
				return 0f;
			}

			// Damage lerps across m_wallDamageAmount by the hit scale, then is multiplied by the
			// damage scale. For example, an amount of 10..30 at scale 0.5 gives 20, times 1 by
			// default.
			return Mathf.Lerp(m_death.m_wallDamageAmount.Min, m_death.m_wallDamageAmount.Max, RagdollWallHitScale) * RagdollWallDamageScale;
		}
	}

	public float RagdollWallDamageScale
	{
		get
		{
			// When the flag is set the getter always returns 1, though the setter still stores the
			// value; OnFastInstantiate resets the stored scale to 1.
			if(m_death.m_wallDamageDoesntScale)
			{
				return 1f;
			}
			return m_death.m_wallDamageScale;
		}
		set
		{
			m_death.m_wallDamageScale = value;
		}
	}
	public float RagdollWallFragmentForce
	{
		get
		{
			return Mathf.Lerp(m_death.m_wallFragmentForce.Min, m_death.m_wallFragmentForce.Max, RagdollWallHitScale);
		}
	}

	#region AIVisible
	Vector3 m_aimStartPos;
	Vector3 m_aimDir;
	#endregion

	#region VOX
	SoundGroupVariation m_currentVoiceSource;
	IEnumerator m_stopSpeaking;

	#endregion

	Vector3 m_alertCheckPos;
	IEnumerator m_endOfFrameUpdate;
	IEnumerator m_dashAttackDelayed;
	Vector3 m_hearingTarget;

	public override Animator WeaponAnimator
	{
		get
		{
			if (m_model == null)
			{
				return null;
			}

			return m_model.m_animator;
		}
	}

	/// <summary>
	/// With no model every bone resolves to the enemy's own transform, and with a model but no IK
	/// every bone resolves to the weapon holder root. An unlisted bone value returns null.
	/// </summary>
	public override Transform WeaponBone(WeaponBase.WeaponBone bone)
	{
		if (m_model == null)
		{
			return this.transform;
		}
		else if (m_model.m_ik == null)
		{
			return m_model.m_weaponHolderRoot;
		}

		switch (bone)
		{
			case WeaponBase.WeaponBone.Root: return m_model.m_weaponHolderRoot;
			case WeaponBase.WeaponBone.LeftForearm: return m_model.m_ik.references.leftForearm;
			case WeaponBase.WeaponBone.LeftHand: return m_model.m_weaponHolderLeft;
			case WeaponBase.WeaponBone.RightForearm: return m_model.m_ik.references.rightForearm;
			case WeaponBase.WeaponBone.RightHand: return m_model.m_weaponHolderRight;
		}
		return null;
	}

	public override void WeaponThrow(WeaponHolder.ThrowOptions throwOptions)
	{
		if(IsDead)
		{
			return;
		}
		UnityEngine.Debug.LogWarning("WeaponThrow Function Missing");
	}

	#region debug
	RaycastHit[] m_visibilityCheckRaycastResults = new RaycastHit[32];
	Dictionary<RagdollUtility.Rigidbone, DeathBone> m_deathBones = new Dictionary<RagdollUtility.Rigidbone, DeathBone>();
	bool m_ragdollWakeupComplete = false;
	Rigidbody[] m_rigidbodies;
	List<VisibilityInfo> m_visibleTargets = new List<VisibilityInfo>(32);
	List<GameObject> m_visibilityObstructions = new List<GameObject>(32);
	#endregion

	/// <summary>
	/// Static, so every Enemy shares one instance, created lazily by the first Awake; it holds the
	/// usage counts for navigation priorities.
	/// </summary>
	static SharedInfo s_sharedInfo;

	void Awake()
	{
		time = this.gameObject.GetComponent<Chronos.Timeline>();

		if (s_sharedInfo == null)
		{
			s_sharedInfo = new SharedInfo();
		}

		// States are registered only for enemies that start with health, so one placed with zero
		// health gets no state machine setup here.
		if (m_death.m_health > 0)
		{
			// Starting the death timer at its full length is what RagdollVelocity compares
			// against.
			m_death.m_deathTimer = m_death.m_deathTime;

			m_movementState.AddState(AIState.StationaryFiring,
									 new System.Action(this.ToStationaryFiring),
									 new System.Action(this.StationaryFiringUpdate),
									 null);

			// Lost has no callbacks and is the resting state until InitMovementState picks a real
			// one.
			m_movementState.AddState(AIState.Lost, null, null, null);

			m_movementState.AddState(AIState.Patrol, new System.Action(this.ToPatrol),
					new System.Action(this.PatrolUpdate),
					new System.Action<AIState>(this.PatrolExit));


			m_movementState.AddState(AIState.Stun,
									 new System.Action(this.ToStun),
									 new System.Action(this.StunUpdate),
									 new System.Action<AIState>(this.StunExit));

			m_movementState.AddState(AIState.MoveToInvestigate,
									 new System.Action(this.ToMoveToInvestigate),
									 new System.Action(this.MoveToInvestigateUpdate),
									 new System.Action<AIState>(this.MoveToInvestigateExit));

			m_movementState.AddState(AIState.Investigate,
									 new System.Action(this.ToInvestigate),
									 new System.Action(this.InvestigateUpdate),
									 null);

			m_movementState.AddState(AIState.Approach,
									 new System.Action(this.ToApproach),
									 new System.Action(this.ApproachUpdate),
									 new System.Action<AIState>(this.ApproachExit));

			m_movementState.AddState(AIState.StandAndFire,
									 new System.Action(this.ToStandAndFire),
									 new System.Action(this.StandAndFireUpdate),
									 new System.Action<AIState>(this.StandAndFireExit));

			m_movementState.AddState(AIState.ApproachAndFire,
									 new System.Action(this.ToApproachAndFire),
									 new System.Action(this.ApproachAndFireUpdate),
									 new System.Action<AIState>(this.ApproachAndFireExit));

			m_movementState.AddState(AIState.RetreatAndFire,
									 new System.Action(this.ToRetreatAndFire),
									 new System.Action(this.RetreatAndFireUpdate),
									 new System.Action<AIState>(this.RetreatAndFireExit));

			m_movementState.AddState(AIState.Dodge,
									 new System.Action(this.ToDodge),
									 new System.Action(this.DodgeUpdate),
									 new System.Action<AIState>(this.DodgeExit));

			m_movementState.AddState(AIState.Chase,
									 new System.Action(this.ToChase),
									 new System.Action(this.ChaseUpdate),
									 new System.Action<AIState>(this.ChaseExit));

			m_movementState.AddState(AIState.RunFromObject,
									 new System.Action(this.ToRunFromObject),
									 new System.Action(this.RunFromObjectUpdate),
									 new System.Action<AIState>(this.RunFromObjectExit));

			m_movementState.AddState(AIState.DashWindup,
									 new System.Action(this.ToDashWindup),
									 new System.Action(this.DashWindupUpdate),
									 new System.Action<AIState>(this.DashWindupExit));

			m_movementState.AddState(AIState.Dash,
									 new System.Action(this.ToDash),
									 new System.Action(this.DashUpdate),
									 new System.Action<AIState>(this.DashExit));

			m_movementState.AddState(AIState.DashCooldown,
									 new System.Action(this.ToDashCooldown),
									 new System.Action(this.DashCooldownUpdate),
									 new System.Action<AIState>(this.DashCooldownExit));

			m_movementState.AddState(AIState.SpinToLook,
									 new System.Action(this.ToSpinToLook),
									 new System.Action(this.SpinToLookForSoundUpdate),
									 new System.Action<AIState>(this.SpinToLookExit));

			m_movementState.AddState(AIState.PressButton,
									 new System.Action(this.ToPressButton),
									 new System.Action(this.PressButtonUpdate),
									 null);

			m_movementState.AddState(AIState.Sleep,
									 new System.Action(this.ToSleep),
									 new System.Action(this.SleepUpdate),
									 new System.Action<AIState>(this.SleepExit));

			m_movementState.AddState(AIState.Kamikaze,
									 new System.Action(this.ToKamikaze),
									 new System.Action(this.KamikazeUpdate),
									 new System.Action<AIState>(this.KamikazeExit));

			m_movementState.AddState(AIState.Retreat,
									 new System.Action(this.ToRetreat),
									 new System.Action(this.RetreatUpdate),
									 new System.Action<AIState>(this.RetreatExit));

			m_movementState.AddState(AIState.JustStandThere,
									 new System.Action(this.ToJustStandThere),
									 new System.Action(this.JustStandThereUpdate),
									 new System.Action<AIState>(this.JustStandThereExit));

			m_movementState.AddState(AIState.StandForceAiming,
									 new System.Action(this.ToStandForceAiming),
									 new System.Action(this.StandForceAimingUpdate),
									 new System.Action<AIState>(this.StandForceAimingExit));

			// Dead has only an exit callback and no enter or update.
			m_movementState.AddState(AIState.Dead,
									 null,
									 null,
									 new System.Action<AIState>(this.DeadExit));

			// Position and rotation are stored as the starting baseline in the m_old fields.
			m_movementState.CurrentState = AIState.Lost;

			m_oldPosition = this.transform.position;
			m_oldRotation = this.transform.eulerAngles.y;
		}

		// Get all child rigidbodies
		m_rigidbodies = this.gameObject.GetComponentsInChildren<Rigidbody>(true);
	}

	/// <summary>
	/// Routes through OnFastInstantiate so that the first spawn runs the same reset as any later
	/// call to it.
	/// </summary>
	public void Start()
	{
		OnFastInstantiate();
	}

	public void InitMovementState(FirstWaypointBehaviour firstWaypointBehaviour)
	{
		// Priority order: an already alert enemy searches nearby, then a sleeping start, then the
		// first-waypoint behaviour for mobile enemies, and otherwise stationary firing.
		if(m_alertedness == AIAlertLevel.AIAlertLevels.ALERT)
		{
			StartSearchingNearby();
		}
		else if (this.m_startSleeping)
		{
			m_movementState.CurrentState = AIState.Sleep;
		}
		else if (!m_isStationary)
		{

			switch (firstWaypointBehaviour)
			{
				case FirstWaypointBehaviour.Patrol:
					if (m_model.m_aimIK != null)
					{
						m_model.m_aimIK.solver.IKPositionWeight = 0f;
					}
					m_movementState.CurrentState = AIState.Patrol;
					this.FaceNextWaypoint();
					break;

				case FirstWaypointBehaviour.StandCasual:
					if (m_model.m_aimIK != null)
					{
						m_model.m_aimIK.solver.IKPositionWeight = 0f;
					}
					m_movementState.CurrentState = AIState.JustStandThere;
					break;

				// Only projectile weapons use StandForceAiming; any other weapon falls back to
				// JustStandThere, with aim IK still at full weight.
				case FirstWaypointBehaviour.StandAiming:
					if (m_model.m_aimIK != null)
					{
						m_model.m_aimIK.solver.IKPositionWeight = 1f;
					}
					if(m_attacking.m_activeWeapon is WeaponProjectile)
					{
						m_movementState.CurrentState = AIState.StandForceAiming;
					}
					else
					{
						m_movementState.CurrentState = AIState.JustStandThere;
					}
					break;
			}

		}
		else
		{
			m_movementState.CurrentState = Enemy.AIState.StationaryFiring;
		}

		// Both layers jump to the same random normalized time, so enemies don't animate in
		// lockstep but each enemy's two layers stay in step. For example, a timer of 0.37 starts
		// layers 0 and 1 at 37% through their current states.
		if (m_model != null && m_model.m_animator != null)
		{
			var timer = UnityEngine.Random.Range(0f, 1f);
			var layer0State = m_model.m_animator.GetCurrentAnimatorStateInfo(0);
			m_model.m_animator.Play(layer0State.fullPathHash, 0, timer);

			if (m_model.m_animator.layerCount > 1)
			{
				var layer1State = m_model.m_animator.GetCurrentAnimatorStateInfo(1);
				m_model.m_animator.Play(layer1State.fullPathHash, 1, timer);
			}
		}
	}

	/// <summary>
	/// Runs only for enemies with health; it restores full health and clears the death flags before
	/// rebuilding the rest of the state.
	/// </summary>
	public void OnFastInstantiate()
	{
		if (m_death.m_health > 0)
		{
			m_death.m_health = m_death.m_healthMax;
			m_death.m_canHitWall = true;
			m_death.m_wallDamageScale = 1f;
			m_death.m_dead = false;

			// An infinite blind-fire timer keeps that timer from counting down to anything until
			// it is given a real value.
			m_attacking.m_blindFireTimer = Mathf.Infinity;
			m_attacking.m_attackTimer = 0f;

			if (this.gameObject.activeInHierarchy)
			{
				// A child named "Model" is reused if present; otherwise one is created from
				// m_modelPrefab and placed at the enemy's local origin.
				Transform modelObject = this.transform.FindChild("Model");
				if (modelObject != null)
				{
					m_model = modelObject.GetComponent<EnemyModel>();
				}

				if (m_model == null)
				{
					m_model = Utils.CreateFromPrefab<EnemyModel>(m_modelPrefab, "Model");
					m_model.transform.parent = this.transform;
					m_model.transform.localPosition = Vector3.zero;
					m_model.transform.localRotation = Quaternion.identity;
				}

				m_model.SetUp(this);

				// The aim start defaults to the enemy's position and moves to the aim IK solver's
				// transform when the enemy is alive and has aim IK.
				m_aimStartPos = this.transform.position;
				if (!IsDead && m_model != null && m_model.m_aimIK != null)
				{
					m_aimStartPos = m_model.m_aimIK.solver.transform.position;
				}

				Burnable burnable = this.GetComponent<Burnable>();
				if (burnable != null && m_model != null)
				{
					burnable.SkinnedMeshRenderer = m_model.m_renderer.GetComponent<SkinnedMeshRenderer>();
					burnable.Collider = m_model.m_pelvis.GetComponent<Collider>();
				}

				// The aim target starts 3 units ahead of the aim start, along the enemy's facing.
				m_model.m_aimTarget.position = AimStartPos + (this.transform.forward * 3f);

				AttackTarget target = this.GetComponent<AttackTarget>();
				if (target != null)
				{
					target.TargetPosition = m_model.m_pelvis.GetComponent<Collider>();
				}

				m_origColor = GetColor(m_model.m_renderer);
			}

			// Only the first run replaces the NUM_ALERT_LEVELS sentinel, so a level kept from an
			// earlier run survives a reset and InitMovementState can react to ALERT.
			if (m_alertedness == AIAlertLevel.AIAlertLevels.NUM_ALERT_LEVELS)
			{
				ChangeAlertLevel(AIAlertLevel.AIAlertLevels.RELAXED);
			}
			m_searching.m_rotSpeed = CurrentAlertLevel.RotationSpeed;

			m_dodging.m_dodgeCooldownTimer = 0f;

			if (m_nav != null)
			{
				// The agent moves the enemy but does not turn it; rotation is set in code, for
				// example by FaceNextWaypoint.
				m_nav.updateRotation = false;
				m_nav.avoidancePriority = GetNavPriority();
			}

			// Every CollisionSound on the enemy and its children is disabled here.
			var collisionSounds = this.GetComponentsInChildren<CollisionSound>();
			foreach (var coll in collisionSounds)
			{
				coll.enabled = false;
			}

			// Stationary enemies never start on a waypoint, whatever StartOnWaypoint says.
			this.SetPatrolRoute(m_patrol, !IsStationary && StartOnWaypoint);
			// Weapon equipping and the start state happen only while active, since
			// InitMovementState dereferences m_model, which is only found or built in the active
			// branch above.
			if (this.gameObject.activeInHierarchy)
			{
				this.EquipWeapon(m_attacking.m_defaultWeaponGroup, true);

				this.InitMovementState(m_firstWaypointBehaviour);
			}
			// Any coroutine from a previous run is stopped before a new one starts, so two
			// end-of-frame loops never run at once.
			if (m_endOfFrameUpdate != null)
			{
				StopCoroutine(m_endOfFrameUpdate);
			}
			m_endOfFrameUpdate = EndOfFrameUpdate();
			StartCoroutine(m_endOfFrameUpdate);
		}
	}

	/// <summary>
	/// Scans whole numbers from floor(Min) to floor(Max) and takes the first unused one, or else
	/// the first with the lowest use count, then increments that count. With 50..55, and 50 used
	/// twice while 51 to 55 are used once each, 51 is picked and its count becomes 2. The
	/// randomized value survives only if the range holds no whole number.
	/// </summary>
	private int GetNavPriority()
	{
		m_navPriority.Randomize();
		int priority = Mathf.FloorToInt(m_navPriority.Value);
		int count = int.MaxValue;
		for (int i = Mathf.FloorToInt(m_navPriority.Min); i <= Mathf.FloorToInt(m_navPriority.Max); ++i)
		{
			if (!s_sharedInfo.navPrioritiesUsed.ContainsKey(i))
			{
				priority = i;
				count = 0;
				break;
			}
			if (s_sharedInfo.navPrioritiesUsed[i] < count)
			{
				priority = i;
				count = s_sharedInfo.navPrioritiesUsed[i];
			}
		}

		if (!s_sharedInfo.navPrioritiesUsed.ContainsKey(priority))
		{
			s_sharedInfo.navPrioritiesUsed.Add(priority, 1);
		}
		else
		{
			s_sharedInfo.navPrioritiesUsed[priority] = count + 1;
		}

		return priority;
	}

	public void OnDestroy()
	{
		OnFastDestroy();
	}

	/// <summary>
	/// Unsubscribing VOFinished stops the voice source from calling back into this enemy after it
	/// is destroyed.
	/// </summary>
	public void OnFastDestroy()
	{
		if (m_currentVoiceSource != null)
		{
			m_currentVoiceSource.SoundFinished -= this.VOFinished;
			m_currentVoiceSource = null;
		}
	}

	#region movement

	static readonly int[] dodgeStates = new int[] { 13, 14, 12, 15, 21, 10, 8, 7 };

	#endregion

	#region patrol
	Vector3 m_oldPosition;
	float m_oldRotation;
	/// <summary>
	/// Acts only for the Patrol behaviour. A mobile enemy faces from the first waypoint toward the
	/// next one (or the previous one when not going forward), and a stationary enemy faces from
	/// itself toward the first waypoint.
	/// </summary>
	private void FaceNextWaypoint()
	{
		if (FirstWaypointBehaviour.Patrol == this.m_firstWaypointBehaviour)
		{
			var waypointDir = Vector3.zero;
			if (!m_isStationary && FirstWaypoint != null)
			{
				if (m_goingForward && m_patrol.NextWaypoint(m_currentWaypointIdx) != null)
				{
					waypointDir = m_patrol.NextWaypoint(m_currentWaypointIdx).transform.position - FirstWaypoint.transform.position;
				}
				else if (m_patrol.PreviousWaypoint(m_currentWaypointIdx) != null)
				{
					waypointDir = m_patrol.PreviousWaypoint(m_currentWaypointIdx).transform.position - FirstWaypoint.transform.position;
				}
			}
			else if(FirstWaypoint != null)
			{
				waypointDir = FirstWaypoint.transform.position - this.transform.position;
			}
			// Flattening the direction keeps the enemy upright when waypoints sit at different
			// heights.
			waypointDir.y = 0f;
			this.transform.rotation = Quaternion.LookRotation(waypointDir, Vector3.up);
		}
	}
	#endregion

	#region spinning
	float m_spinAnimTimer = 0f;
	#endregion
}
