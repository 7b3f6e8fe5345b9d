using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A way out of a level, and the way in from the level it leads to. The player walking into it
/// leaves for that level (carrying weapon and meter over), or, when it leads nowhere, ends the
/// stage and shows the results. A player coming from that level starts at its spawn point.
/// </summary>
public class ExitPoint : MonoBehaviour
{
	[SerializeField, Scene("Levels"), Tooltip("The level through this exit; none ends the stage.")]
	private Scene m_leadsTo = new Scene();

	[SerializeField, Tooltip("Where an entering player starts; this transform when unset.")]
	private Transform m_spawnPoint;

	[SerializeField]
	private Player m_playerPrefab;

	[SerializeField, Tooltip("Used by the debug level select when no entry matches.")]
	private bool m_isDebugEntry;

	[SerializeField]
	private UnityEvent m_onEntry = new UnityEvent();
	[SerializeField]
	private UnityEvent m_onExit = new UnityEvent();

	// Touches just after an entry are ignored, so a player starting inside does not leave at once.
	private const float k_entryGrace = 0.1f;
	private float m_entryTime = float.MinValue;
	private bool m_used;

	public bool IsDebugEntry { get { return m_isDebugEntry; } }
	public bool IsStageExit { get { return string.IsNullOrEmpty((string)m_leadsTo); } }
	public string LeadsTo { get { return (string)m_leadsTo; } }

	/// <summary>
	/// Puts the player at this entry if they came from the level it leads to, or always when
	/// forced. reload is a restart of the level (no entry event). Returns whether it did.
	/// </summary>
	public bool ActivateEntry(bool force, bool reload)
	{
		if (!force && (IsStageExit || LeadsTo != Singleton<Game>.Instance.LevelManager.PreviousLevelScenePath))
		{
			return false;
		}

		Transform spawn = m_spawnPoint != null ? m_spawnPoint : transform;
		Player player = Singleton<Game>.Instance.Player;
		if (player == null)
		{
			player = FindObjectOfType<Player>();
		}
		if (player == null && m_playerPrefab != null)
		{
			player = Instantiate(m_playerPrefab, spawn.position, spawn.rotation);
			player.name = m_playerPrefab.name;
		}
		else if (player != null)
		{
			player.transform.SetPositionAndRotation(spawn.position, spawn.rotation);
		}

		m_used = false;
		m_entryTime = Time.unscaledTime;
		if (!reload)
		{
			m_onEntry.Invoke();
		}
		return true;
	}

	private void OnTriggerEnter(Collider other)
	{
		Player player = other.GetComponentInParent<Player>();
		if (player == null || player.IsDead || m_used || Time.unscaledTime - m_entryTime < k_entryGrace)
		{
			return;
		}
		var game = Singleton<Game>.Instance;
		if (game.LevelManager.IsLoadingLevel || game.UIController.CurrentState != UIController.State.InGame)
		{
			return;
		}
		m_used = true;
		m_onExit.Invoke();

		if (IsStageExit)
		{
			Singleton<StatsManager>.Instance.GetStatTimer("PlayerTime").IsActive = false;
			Singleton<StatsManager>.Instance.AccumulateStage();
			game.UIController.SetState(UIController.State.Results);
		}
		else
		{
			game.ReleasePlayer(true);
			game.LevelManager.LoadLevel(LeadsTo);
		}
	}
}
