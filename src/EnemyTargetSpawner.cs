using UnityEngine;

public class EnemyTargetSpawner : BaseSpawner<EnemyTarget>
{
	/// <summary>
	/// Spawns enemy targets with no extra setup after spawning.
	/// </summary>
	public override GameObject GetGameObjectPrefab()
	{
		// PROBLEM: Using GetComponent at runtime is a problem & will creat garbage!
		return m_prefab.gameObject;
	}
}
