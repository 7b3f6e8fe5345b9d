using UnityEngine;

/// <summary>
/// Something the player's attacks aim at automatically. The level lists its targets (Level.
/// SetUpLists, or EnemySpawner for spawned ones); a disabled target stays listed but is skipped.
/// </summary>
public class AttackTarget : MonoBehaviour
{
	[SerializeField, Tooltip("Important targets are preferred when aiming.")]
	private bool m_isImportant;

	[SerializeField, Tooltip("The collider aimed at; this object's own collider when unset.")]
	private Collider m_targetPosition;

	private bool m_added;

	public bool IsImportant { get { return m_isImportant; } }

	public Collider TargetPosition
	{
		get
		{
			if (m_targetPosition == null)
			{
				m_targetPosition = GetComponent<Collider>();
			}
			return m_targetPosition;
		}
		set { m_targetPosition = value; }
	}

	/// <summary>
	/// Records that a level listed this target, so it is taken off the list when destroyed.
	/// </summary>
	internal void MarkAdded()
	{
		m_added = true;
	}

	private void OnDestroy()
	{
		var game = Singleton<Game>.InstanceNoCreate;
		if (m_added && game != null && game.LevelManager != null && game.LevelManager.CurrentLevel != null && game.LevelManager.CurrentLevel.AttackTargets != null)
		{
			game.LevelManager.CurrentLevel.RemoveAttackTarget(this);
		}
		m_added = false;
	}
}
