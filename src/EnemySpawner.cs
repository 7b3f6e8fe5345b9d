using UnityEngine;
using System.Collections;
using UnityEngine.Events;

/* Spawns an enemy at the provided location in the game, assuming a few parameters
 * Can spawn with stunned enemies, etc
 */
public class EnemySpawner : BaseSpawner<Enemy>
{
	[System.Serializable]
	public class PassEnemyEvent : UnityEvent<GameObject> { };

	[SerializeField]
	private PatrolRoute m_patrol;
	[SerializeField]
	private bool m_autoTargetPlayer;
	[SerializeField]
	private AIAlertLevel.AIAlertLevels m_alertLevel;
    [SerializeField]
    private Enemy.FirstWaypointBehaviour m_firstWaypointBehaviour;
    [SerializeField]
	private float m_alertDelay;
	[SerializeField]
	private float m_spawnStunTime;
	[SerializeField]
	private bool m_spawnDead;
	[SerializeField]
	private float m_spawnDeadForce;
	[SerializeField]
	private bool m_startOnWaypoint = true;

	[SerializeField]
	private PassEnemyEvent m_passEnemy = new PassEnemyEvent();

	/// <summary>
	/// Enemy prefab whose spawns are registered with the current level and given patrol, stun or
	/// death state.
	/// </summary>
	public override GameObject GetGameObjectPrefab()
	{
		// return our enemy prefab
		return m_prefab.gameObject;
	}

	public override void OnSpawned(GameObject spawned)
	{
		// Setup enemy
		var enemy = spawned.GetComponent<Enemy>();
		if (enemy != null)
		{
			// Add enemy
			AttackTarget attackTarget = enemy.GetComponent<AttackTarget>();
			if (attackTarget != null)
			{
				Singleton<Game>.Instance.LevelManager.CurrentLevel.AddAttackTarget(attackTarget);
				attackTarget.MarkAdded();
			}

			// Unique name
			enemy.name += Singleton<Game>.Instance.LevelManager.CurrentLevel.AddEnemy(enemy).ToString();

			// Set patrol
			enemy.StartOnWaypoint = m_startOnWaypoint;
            enemy.BehaviourFirstWaypoint = m_firstWaypointBehaviour;
            enemy.SetPatrolRoute(m_patrol, m_startOnWaypoint);

			if (m_spawnDead)
			{
				enemy.RemoveNavigationComponent();

				// Spawned dead enemies lose navigation first, then take an immediate hit pushing
				// them forward.
				enemy.HitDelayed(0, enemy.transform.forward * m_spawnDeadForce, 10);
			}
			else
			{
				// Only Aware first-waypoint behaviour raises alert, after m_alertDelay seconds.
				if(m_firstWaypointBehaviour == Enemy.FirstWaypointBehaviour.Aware)
                    StartCoroutine(SetAlertLevel(enemy));

				// Should only be used when not spawning with alertness
				if (m_spawnStunTime > 0)
				{
					StartCoroutine(EnemyStun(enemy));
				}
			}

			// Send the spawned enemy to any components that require it
			m_passEnemy.Invoke(spawned);
		}

		// Parent correctly
		spawned.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
	}

	// Stun line
	IEnumerator EnemyStun(Enemy target)
	{
		// Don't do this directly after spawning, thread will be yielded until spawn flags take effect
		yield return null;

		target.Stun(m_spawnStunTime);
	}

	IEnumerator SetAlertLevel(Enemy enemy)
	{
		if (enemy == null || enemy.IsDead)
			yield break;

		// Wait delay before doing anything
		yield return new WaitForSeconds(m_alertDelay);

		// Rare true
		if (enemy.IsDead)
			yield break;
		
		if (m_autoTargetPlayer) // Connect immediately to player
			enemy.CreateInvestigateGhost(Singleton<Game>.Instance.Player.transform.position, Quaternion.identity);
		else // Only use broadcast waypoint
			enemy.CreateInvestigateGhost(enemy.FirstWaypoint.transform.position, enemy.FirstWaypoint.transform.rotation);

		// Finally we are ready to change after a valid target has been set
		enemy.ChangeAlertLevel(m_alertLevel);
	}

}
