using UnityEngine;

public class BulletSpawner : BaseSpawner<Bullet>
{
	[SerializeField]
	private WeaponBase m_weapon;

	public override GameObject GetGameObjectPrefab()
	{
		// PROBLEM: Using GetComponent at runtime is a problem & will creat garbage!
		return m_prefab.gameObject;
	}

	public override void OnSpawned(GameObject spawned)
	{
		// Cast to spawnclass
		var bullet = spawned.GetComponent<Bullet>();
		if (bullet != null)
		{
			// Records the launch velocity so the bullet keeps at least this speed.
			bullet.LastGoodVelocity = m_lastVel;
			bullet.MinSpeed = m_lastVel.magnitude;

			// Optional variables
			if (m_weapon != null && m_weapon.Owner != null)
				bullet.Owner = m_weapon.Owner.gameObject;
		}
	}
}
