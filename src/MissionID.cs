using System;

/// <summary>
/// Names a mission of the MissionManager by its id; casts to that id.
/// </summary>
[Serializable]
public class MissionID
{
	public string m_id;

	public static explicit operator string(MissionID missionId)
	{
		return missionId != null ? missionId.m_id : null;
	}
}
