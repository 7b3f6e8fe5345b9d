using UnityEngine;

/// <summary>
/// A point of a PatrolRoute; an enemy that reaches it waits a random time from its wait range.
/// </summary>
public class Waypoint : MonoBehaviour
{
	[SerializeField, Tooltip("Seconds to wait here, picked anew on each arrival.")]
	private RandomRange m_waitTime = new RandomRange(0f, 0f);

	public float RandomizedWaitTime { get { return m_waitTime.RandomValue; } }
}
