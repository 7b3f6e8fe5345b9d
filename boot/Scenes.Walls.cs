// The first level's west wall, as its scene data would hold it: a crate before it that breaks into debris, and a charge on it whose fuse a hard hit lights.
using Chronos;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// West of the first level's start, off the other walks: a wall on the Walls layer, whose CollisionTrigger lights a
	/// fuse when a weapon the player threw hits it hard; the fuse touches a charge on the wall (a 2D trigger, a
	/// ContactExplosive) that blows up. On the way to the wall, a crate breaks into debris that flies at the wall and
	/// raises dust where it hits.
	/// </summary>
	static void WestWall(Level level, int i)
	{
		if (i != 0) return;
		var l = level.transform;
		var wall = Block("WestWall", l, -6f, 3f, 1f, false, "Walls");
		wall.GetComponent<BoxCollider>().size = new Vector3(1f, 2f, 4f);
		var hit = With<CollisionTrigger>(wall, "m_applicableLayers", (LayerMask)LayerMask.GetMask("EnemyDeath"), "m_impactVelocitySquareToTrigger", 25f);
		Wire.Fill(wall);
		// The charge and its blast, and the fuse, off until the hit.
		var charge = Engine.Prefab("Charge", l);
		charge.transform.position = new Vector3(-5.3f, 0.5f, 4.5f);
		charge.AddComponent<Collider2D>().isTrigger = true;
		// Its blast lasts as level 2's explosion does; ContactExplosive instantiates it, so it is not pooled.
		var blast = With<GameObjectDestroyer>(Engine.Prefab("Blast"), "m_time", 0.3f).gameObject;
		blast.tag = "Explosion";
		var sphere = blast.AddComponent<SphereCollider>();
		sphere.isTrigger = true;
		sphere.radius = 1.2f;
		blast.AddComponent<ExplosionOnTouch>();
		With<ContactExplosive>(charge, "m_explosion", blast);
		var fuse = Engine.Prefab("Fuse", charge.transform);
		fuse.AddComponent<Collider2D>();
		fuse.SetActive(false);
		On(hit, "m_event").AddPersistentListener<bool>(fuse.SetActive, true);
		// The crate and its debris, which raises dust where it hits a wall.
		var debris = Block("Debris", null, 0f, 0f, 0.3f, false);
		debris.tag = "Debris";
		debris.AddComponent<Rigidbody>().drag = 2f;
		debris.AddComponent<ImpactForceOverride>();
		debris.AddComponent<Timeline>();
		var dust = Wire.Make<ParticleSystem>("Dust", debris.transform);
		On(With<Debris>(debris, "m_hitWalls", true), "m_onHit").AddPersistentListener<bool>(dust.Play, true);
		var crate = Crate("WallCrate", l, -3.2f, 1.5f, 3);
		var spawner = Spawner<GameObjectSpawner, GameObject>("DebrisSpawner", crate.transform, debris, "m_setVelocity", true, "m_startSpeed", 8f);
		spawner.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
		On(crate, "m_onDestroy").AddPersistentListener(spawner.Spawn);
	}
}
