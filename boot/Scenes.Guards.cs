// The guards' scene data: their model prefab's struck part and recoil, and the first level's guards west of its start: a spawner and its route, an alarm, a sleeper, and two guards with guns.
using System.Collections.Generic;
using System.Linq;
using Chronos;
using UnityEngine;
using UnityEngine.Events;

public static partial class Scenes
{
	/// <summary>
	/// The guards' model prefab: its pelvis is the part that weapons strike (a box on the Enemy layer with a kinematic
	/// body of its own, as a ragdoll's bone is), and it recoils from each shot along its recoil curve.
	/// </summary>
	static void GuardModel(EnemyModel model)
	{
		var pelvis = model.m_pelvis.gameObject;
		pelvis.layer = LayerMask.NameToLayer("Enemy");
		pelvis.AddComponent<BoxCollider>();
		pelvis.AddComponent<Rigidbody>().isKinematic = true;
		Wire.Set(model.m_recoilNoIK, "m_recoilWeight", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.2f, 0f)));
	}

	/// <summary>A patrol route of waypoints at these x along z, in the level.</summary>
	static PatrolRoute Route(Transform level, float z, params float[] xs)
	{
		var route = Wire.Make<PatrolRoute>("PatrolRoute", level);
		return Wire.Set(route, "m_waypoints", xs.Select(x => Place(Wire.Make<Waypoint>("Waypoint", route.transform), x, z)).ToArray());
	}

	/// <summary>
	/// A guard like the level's own (its model, body, sight and fists) facing that way, on a route; in the level, or a
	/// prefab when parent is null.
	/// </summary>
	static Enemy Guard(Enemy like, string name, Transform parent, float x, float z, float facing, PatrolRoute route)
	{
		var guard = Place(Wire.Make<Enemy>(name, parent), x, z);
		guard.transform.rotation = Quaternion.Euler(0f, facing, 0f);
		Wire.Set(guard.gameObject.AddComponent<Timeline>(), "_globalClockKey", "Enemies");
		guard.gameObject.AddComponent<Rigidbody>();
		guard.gameObject.AddComponent<CapsuleCollider>();
		Wire.Set(guard, "m_patrol", route, "m_nav", guard.gameObject.AddComponent<NavMeshAgent>(), "m_modelPrefab", Wire.Get(like, "m_modelPrefab"));
		Wire.Fill(guard.gameObject);
		guard.gameObject.layer = LayerMask.NameToLayer("EnemyTarget");
		guard.gameObject.AddComponent<AttackTarget>();
		Wire.Set(guard.gameObject.AddComponent<CollisionSender>(), "m_receiver", guard.gameObject);
		Wire.Set(Wire.Get(guard, "m_attacking"), "m_defaultWeaponGroup", Fists("EnemyFists"));
		EnemySightAndFists(guard, 0);
		return guard;
	}

	/// <summary>A guard's gun: a weapon group of one projectile weapon whose attack fires a bullet (on the Death layer) ahead.</summary>
	static WeaponGroup Gun()
	{
		var gun = Wire.Make<WeaponGroup>("Gun");
		var fire = Wire.Make<WeaponProjectile>("Fire", gun.transform);
		var muzzle = Spawner<BulletSpawner, Bullet>("Muzzle", fire.transform, Shot("GunShot"), "m_weapon", fire, "m_setVelocity", true, "m_startSpeed", 8f,
			"m_xOffset", new RandomRange(0f, 0f), "m_yOffset", new RandomRange(0.5f, 0.5f), "m_zOffset", new RandomRange(0.5f, 0.5f));
		Wire.Set(gun, "m_primaryWeapons", new List<WeaponBase> { fire });
		Wire.Fill(gun.gameObject);
		Wire.Set(Wire.Get(fire, "m_attacking"), "m_cooldownTime", 0.5f);
		Wire.Set(Wire.Get(fire, "m_animOptions"), "m_useIK", true);
		fire.AimTransform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
		// The muzzle is on the aim transform, facing down the barrel: the shot leaves where the AimIK aims it.
		muzzle.transform.SetParent(fire.AimTransform, false);
		muzzle.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		((UnityEvent)Wire.Get(Wire.Get(fire, "m_attacking"), "m_attacking")).AddPersistentListener(muzzle.Spawn);
		return gun;
	}

	/// <summary>
	/// West of the first level's start, off the stage's walks: south-west, a floor plate that makes one spawner put a
	/// guard on a route further south and another send in an alert guard that looks round where it comes in, then runs
	/// to the alarm nearby (its press wakes a sleeping guard beside it); west, a stationary guard with a gun south of the
	/// way; north-west, a guard with a gun facing east.
	/// </summary>
	static void Guards(Level level, Enemy like)
	{
		var l = level.transform;
		var plate = Place(Wire.Make<TriggerEvent>("SpawnTrigger", l), -6f, -6f);
		plate.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		var patrol = Place(Spawner<EnemySpawner, Enemy>("GuardSpawner", l, Guard(like, "Spawned", null, 0f, 0f, 0f, null),
			"m_patrol", Route(l, -14f, -8f, -14f), "m_firstWaypointBehaviour", Enemy.FirstWaypointBehaviour.Patrol), -8f, -14f);
		var alert = Guard(like, "Alerted", null, 0f, 0f, 0f, null);
		Wire.Set(Wire.Get(alert, "m_searching"), "m_investigateTime", 2f, "m_maxAlarmDistance", 8f);
		var reinforce = Place(Spawner<EnemySpawner, Enemy>("AlertSpawner", l, alert, "m_patrol", Route(l, -20f, -10f),
			"m_firstWaypointBehaviour", Enemy.FirstWaypointBehaviour.Aware, "m_alertLevel", AIAlertLevel.AIAlertLevels.ALERT), -10f, -20f);
		foreach (var s in new UnityAction[] { patrol.Spawn, reinforce.Spawn }) ((UnityEvent)Wire.Get(plate, "m_onTrigger")).AddPersistentListener(s);
		var sleeper = Guard(like, "Sleeper", l, -18f, -20f, 0f, Route(l, -20f, -18f, -22f));
		Wire.Set(sleeper, "m_startSleeping", true);
		var alarm = Place(Wire.Make<Alarm>("Alarm", l), -16f, -20f);
		alarm.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		var button = Wire.Set(alarm.gameObject.AddComponent<AIVisible>(), "m_interaction", Enemy.AIState.PressButton, "m_requiresInvestigation", false, "m_triggerAlert", false);
		((UnityEvent)Wire.Get(button, "m_interactionEvent")).AddPersistentListener(alarm.Trigger);
		((UnityEvent)Wire.Get(alarm, "m_trigger")).AddPersistentListener(sleeper.WakeUp);
		var turret = Guard(like, "StationaryGunner", l, -12f, -3f, 0f, Route(l, -3f, -12f));
		Wire.Set(turret, "m_isStationary", true, "m_searchMode", Enemy.SearchMode.HoldPosition);
		Wire.Set(Wire.Get(turret, "m_attacking"), "m_defaultWeaponGroup", Gun());
		var gunner = Guard(like, "Gunner", l, -14f, 8f, 90f, Route(l, 8f, -14f));
		Wire.Set(Wire.Get(gunner, "m_attacking"), "m_defaultWeaponGroup", Gun());
	}
}
