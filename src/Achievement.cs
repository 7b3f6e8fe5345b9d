using System;

/// <summary>
/// One achievement: its platform id, the progress check that unlocks it (a Parser query against a
/// target, the target also being the platform's maximum progress) and whether it has been passed.
/// </summary>
[Serializable]
public class Achievement
{
	public string m_id;
	public Mission.MissionCheck m_progress = new Mission.MissionCheck();

	public bool Passed { get; set; }
}
