using UnityEngine;

/// <summary>
/// An ordered line of waypoints that enemies walk. It does not loop: past either end the next or
/// previous waypoint is null (index -1), and the enemy turns back.
/// </summary>
public class PatrolRoute : MonoBehaviour
{
	[SerializeField]
	private Waypoint[] m_waypoints = new Waypoint[0];

	public int WaypointCount()
	{
		return m_waypoints.Length;
	}

	/// <summary>
	/// Null when idx is outside the route.
	/// </summary>
	public Waypoint GetWaypoint(int idx)
	{
		return (idx >= 0 && idx < m_waypoints.Length) ? m_waypoints[idx] : null;
	}

	public int NextWaypointIdx(int idx)
	{
		return (idx >= 0 && idx + 1 < m_waypoints.Length) ? idx + 1 : -1;
	}

	public int PreviousWaypointIdx(int idx)
	{
		return (idx > 0 && idx - 1 < m_waypoints.Length) ? idx - 1 : -1;
	}

	public Waypoint NextWaypoint(int idx)
	{
		return GetWaypoint(NextWaypointIdx(idx));
	}

	public Waypoint PreviousWaypoint(int idx)
	{
		return GetWaypoint(PreviousWaypointIdx(idx));
	}
}
