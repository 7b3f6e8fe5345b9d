/*
 * Registers this target with the current level while enabled and removes it on disable. m_added
 * records whether the target was registered, so removal happens only after an add.
 */
using UnityEngine;

public class EnemyTarget : MonoBehaviour
{
	#region Variables (private)
	[SerializeField]
	[Tooltip("Whether this target can not be lost track of once set as the active target")]
	private bool m_alwaysTrack;

	[SerializeField]
	private Enemy m_onlyVisibleToEnemy;

	private bool m_added = false;
	#endregion

	#region Variables (serialised)
	[SerializeField]
	private int m_priority = 1000;
	#endregion
	#region Properties
	public int Priority
	{
		get
		{
			return m_priority;
		}

		set
		{
			m_priority = value;
		}
	}

	public bool AlwaysTrack
	{
		get
		{
			return m_alwaysTrack;
		}
	}
	#endregion
	#region Functions (private)
	private void OnEnable()
	{
		// With no game, level manager or current level, the target is not registered and m_added
		// stays false.
		if (Game.InstanceNoCreate != null &&
			Game.InstanceNoCreate.LevelManager != null &&
			Game.InstanceNoCreate.LevelManager.CurrentLevel != null)
		{
			Game.Instance.LevelManager.CurrentLevel.AddEnemyTarget(this);
			m_added = true;
		}
	}

	private void OnDisable()
	{
		if (m_added && Game.InstanceNoCreate != null)
		{
			Game.Instance.LevelManager.CurrentLevel.RemoveEnemyTarget(this);
		}
		m_added = false;
	}
	#endregion
	#region Functions (public)	
	/// <summary>
	/// With no restricting enemy set, every enemy may target this.
	/// </summary>
	public bool CanTarget(Enemy enemy)
	{
		if (m_onlyVisibleToEnemy == null)
		{
			return true;
		}

		return enemy == m_onlyVisibleToEnemy;
	}

	/// <summary>
	/// Marks a registration made elsewhere, so OnDisable will still remove it.
	/// </summary>
	internal void MarkAdded()
	{
		m_added = true;
	}
	#endregion
}
