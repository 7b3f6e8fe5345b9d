using UnityEngine;

/// <summary>
/// Something a level keeps until it is restarted (decals, baked casings). Marked stale when the
/// player leaves the level; stale ones survive a restart of that level, fresh ones are removed.
/// </summary>
public class LevelSemiPermanent : MonoBehaviour
{
	// Serialized so the cached level's clone keeps the mark.
	[SerializeField, HideInInspector]
	private bool m_stale;

	public bool IsFresh { get { return !m_stale; } }

	internal void SetStale()
	{
		m_stale = true;
	}
}
