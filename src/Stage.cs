/*
 * Serializable data for one stage: name and description keys, required and optional mission IDs,
 * and the level scenes in load order. It also holds progress: lock, completion, best time, best
 * deaths and finished optional missions. Save writes the progress fields to a JSON object, and
 * Load reads them back, keeping current values for missing fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using HeavyDutyInspector;
using I2.Loc;
using System.Linq;
using System;

[Serializable]
public class Stage {
	[SerializeField]
	private string			m_id;
	[SerializeField]
	[DialogKeyAttribute]
	private string			m_name;
	[SerializeField]
	[DialogKeyAttribute]
	private string			m_description;

	[SerializeField]
	private MissionID[]		m_stageMissions; // Required
	[SerializeField]
	private MissionID[]		m_optionalMissions;

	// Level Data
	[SerializeField]
	[Scene("Levels")]
	private Scene[]			m_scenes; // List of scenes to load upon start

	private bool			m_locked;
	private bool			m_completed;
	/// <summary>
	/// float.MaxValue means no time recorded yet, so any real time is lower.
	/// </summary>
	private float			m_bestTime							= float.MaxValue;
	/// <summary>
	/// Starts at -1, so a stage with no loaded count never equals the 0 that LevelManager's perfect
	/// count looks for.
	/// </summary>
	private int				m_bestDeaths						= -1;
	private List<string>	m_completedOptionalMissions			= new List<string>();

	public string			ID									{ get { return m_id; } }
	/// <summary>
	/// Name and Description return ScriptLocalization text for the stored keys; DebugName returns
	/// the raw key.
	/// </summary>
	public string			Name								{ get { return ScriptLocalization.Get(m_name); } }
	public string			DebugName							{ get { return m_name; } }
	public string			Description							{ get { return ScriptLocalization.Get(m_description); } }
	public float			BestTime							{ get { return m_bestTime; } set { m_bestTime = value; } }
	public int				BestDeaths							{ get { return m_bestDeaths; } set { m_bestDeaths = value; } }
	public string			GetLevelName(int levelIter)			{ return m_scenes[levelIter].fullPath; }
	/// <summary>
	/// Example: a fullPath of "Levels/A.unity" gives "A", the form LevelManager uses as a scene
	/// key.
	/// </summary>
	public string			GetLevelNameShort(int levelIter)	{ return m_scenes[levelIter].fullPath.Split('/').Last().Replace(".unity", string.Empty); }
	public bool				IsLocked							{ get { return m_locked; } set { m_locked = value; } }
	public bool				IsCompleted							{ get { return m_completed; } set { m_completed = value; } }
	public List<string>		CompletedOptionalMissions			{ get { return m_completedOptionalMissions; } }

	public int				LevelCount							{ get { return m_scenes.Length; } }
	public string			FirstLevelPath						{ get { return m_scenes.Length > 0 ? m_scenes[0].fullPath : string.Empty; } }

	public ReadOnlyCollection<MissionID> Missions				{ get { return Array.AsReadOnly(m_stageMissions); } }
	public ReadOnlyCollection<MissionID> OptionalMissions		{ get { return Array.AsReadOnly(m_optionalMissions); } }

	/// <summary>
	/// Returns null rather than throwing for an index outside the scene array.
	/// </summary>
	public string GetLevelPath(int idx) {
		if (idx < 0 || idx >= m_scenes.Length) {
			return null;
		}

		return m_scenes[idx].fullPath;
	}

	public int GetLevelIdx(string path) {
		for (int i = 0; i < m_scenes.Length; ++i) {
			if (m_scenes[i].fullPath == path) {
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Duplicates are not checked, so one ID can be added twice.
	/// </summary>
	public void CompleteOptionalMission(string id) {
		m_completedOptionalMissions.Add(id);
	}
	
	public bool IsOptionalMissionComplete(string id) {
		return m_completedOptionalMissions.Contains(id);
	}

	public JSONObject Save() {
		JSONObject data = new JSONObject();

		data.AddField("locked", m_locked);
		data.AddField("completed", m_completed);
		data.AddField("time", m_bestTime);
		data.AddField("deaths", m_bestDeaths);
		// Example: ["A","B"] gives "A,B"; an empty list gives an empty string.
		string message = string.Empty;
		for (int i = 0; i < m_completedOptionalMissions.Count; ++i) {
			if (i != 0) {
				message += ",";
			}
			message += m_completedOptionalMissions[i];
		}
		data.AddField("missions", message);

		return data;
	}

	public void Load(JSONObject data) {
		if (data.HasField("locked")) {
			m_locked = data.GetField("locked").AsBool;
		}
		if (data.HasField("completed")) {
			m_completed = data.GetField("completed").AsBool;
		}
		if (data.HasField("time")) {
			m_bestTime = data.GetField("time").AsFloat;
		}
		if (data.HasField("deaths")) {
			m_bestDeaths = data.GetField("deaths").AsInt;
		}
		if (data.HasField("missions")) {
			// Whenever a saved "missions" field exists, the list is replaced, not merged.
			m_completedOptionalMissions.Clear();
			string missions = data.GetField("missions").AsString;
			// An empty saved string would split into a single empty entry, so it is skipped.
			if (!string.IsNullOrEmpty(missions)) {
				m_completedOptionalMissions.AddRange(missions.Split(','));
			}
		}
	}
}
