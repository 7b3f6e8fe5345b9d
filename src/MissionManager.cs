using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parse_;

/// <summary>
/// Runs the missions of m_missions, looked up by id: one active stage mission, taken in the current
/// stage's order, beside the stage's optional missions. A mission completes when its checks pass at
/// its location; nothing is checked while locked (a level loading). The state is cached at level
/// entry and restored on restart. Optional missions completed when a stage passes are saved, and
/// "MissionManager ID" gives 1 for such a mission ("MissionManager" alone, their count).
/// </summary>
public class MissionManager : Singleton<MissionManager>, Savable, Parsable
{
	[SerializeField]
	private Mission[] m_missions = new Mission[0];

	private Dictionary<string, Mission> m_lookup;
	private Mission m_stageMission;
	private List<Mission> m_optionalMissions = new List<Mission>();
	/// <summary>
	/// Missions completed since the stage began.
	/// </summary>
	private HashSet<string> m_completed = new HashSet<string>();
	private readonly HashSet<string> m_savedCompleted = new HashSet<string>();

	private bool m_hasCache;
	private Mission m_cachedStageMission;
	private List<Mission> m_cachedOptionalMissions;
	private HashSet<string> m_cachedCompleted;

	private bool m_locked;
	private Mission.Location m_location = Mission.Location.Loading;

	/// <summary>
	/// Raised with the mission set (null when no stage mission is active) and whether the change
	/// rolls back to cached state.
	/// </summary>
	public event Action<Mission, bool> OnMissionChanged;
	/// <summary>
	/// Raised while the completed mission is still the active one.
	/// </summary>
	public event Action<Mission> OnMissionComplete;

	public string ParseId { get { return "MissionManager"; } }
	public Mission ActiveMission { get { return m_stageMission; } }
	public string ActiveMissionId { get { return m_stageMission != null ? m_stageMission.m_id : null; } }

	/// <summary>
	/// Where the game is; missions are checked only at their own location. Reaching StagePass saves
	/// the optional missions completed in the stage.
	/// </summary>
	public Mission.Location CurrentLocation
	{
		get { return m_location; }
		set
		{
			m_location = value;
			if (value == Mission.Location.StagePass)
			{
				foreach (Mission mission in m_optionalMissions)
				{
					if (m_completed.Contains(mission.m_id))
					{
						m_savedCompleted.Add(mission.m_id);
					}
				}
			}
		}
	}

	public Mission GetMission(string id)
	{
		if (m_lookup == null)
		{
			m_lookup = new Dictionary<string, Mission>();
			foreach (Mission mission in m_missions)
			{
				if (mission != null && mission.m_id != null)
				{
					m_lookup[mission.m_id] = mission;
				}
			}
		}
		Mission found;
		m_lookup.TryGetValue(id ?? string.Empty, out found);
		return found;
	}

	public void SubscribeCallbacks()
	{
		LevelManager levelManager = Singleton<Game>.Instance.LevelManager;
		levelManager.OnStageLoaded -= StageLoaded;
		levelManager.OnStageLoaded += StageLoaded;
	}

	public void SetMission(MissionID id, bool active)
	{
		SetMission((string)id, active);
	}

	/// <summary>
	/// Starts (active) or stops the mission. A stage mission replaces the active one; optional
	/// missions run side by side. Starting a mission begins its checks anew.
	/// </summary>
	public void SetMission(string id, bool active)
	{
		Mission mission = GetMission(id);
		if (mission == null)
		{
			Debug.LogWarning("Unknown mission: " + id);
			return;
		}
		if (active)
		{
			mission.Init();
			m_completed.Remove(mission.m_id);
		}
		if (mission.IsStage)
		{
			if (active || m_stageMission == mission)
			{
				ChangeStageMission(active ? mission : null, false);
			}
		}
		else
		{
			m_optionalMissions.Remove(mission);
			if (active)
			{
				m_optionalMissions.Add(mission);
				RaiseChanged(mission, false);
			}
		}
	}

	public bool IsOptionalMissionComplete(string id)
	{
		return m_completed.Contains(id);
	}

	public void Lock()
	{
		m_locked = true;
	}

	public void Unlock()
	{
		m_locked = false;
	}

	public void Update()
	{
		if (m_locked)
		{
			return;
		}
		foreach (Mission mission in m_optionalMissions.ToArray())
		{
			if (!m_completed.Contains(mission.m_id) && mission.Check(m_location))
			{
				Complete(mission);
			}
		}
		Mission stageMission = m_stageMission;
		if (stageMission != null && stageMission.Check(m_location))
		{
			Complete(stageMission);
			// A listener may already have started another mission.
			if (m_stageMission == stageMission)
			{
				Mission next = NextStageMission(stageMission);
				if (next != null)
				{
					next.Init();
				}
				ChangeStageMission(next, false);
			}
		}
	}

	public void CacheMissionsState()
	{
		m_hasCache = true;
		m_cachedStageMission = m_stageMission;
		m_cachedOptionalMissions = new List<Mission>(m_optionalMissions);
		m_cachedCompleted = new HashSet<string>(m_completed);
	}

	public void RestoreMissionsState()
	{
		if (!m_hasCache)
		{
			return;
		}
		m_optionalMissions = new List<Mission>(m_cachedOptionalMissions);
		m_completed = new HashSet<string>(m_cachedCompleted);
		foreach (Mission mission in m_optionalMissions)
		{
			mission.Init();
		}
		if (m_cachedStageMission != null)
		{
			m_cachedStageMission.Init();
		}
		ChangeStageMission(m_cachedStageMission, true);
	}

	public void CancelMissions()
	{
		m_hasCache = false;
		m_optionalMissions.Clear();
		m_completed.Clear();
		ChangeStageMission(null, false);
	}

	private void StageLoaded()
	{
		Stage stage = Singleton<Game>.Instance.LevelManager.CurrentStage;
		if (stage == null)
		{
			return;
		}
		// LoadStage has just set this stage's optional missions; the previous stage's go.
		m_optionalMissions.RemoveAll(mission => !stage.OptionalMissions.Any(id => id != null && id.m_id == mission.m_id));
		m_completed.Clear();
		if (stage.Missions.Count > 0)
		{
			SetMission(stage.Missions[0], true);
		}
		else
		{
			ChangeStageMission(null, false);
		}
		CacheMissionsState();
	}

	private Mission NextStageMission(Mission mission)
	{
		LevelManager levelManager = Singleton<Game>.InstanceNoCreate != null ? Singleton<Game>.InstanceNoCreate.LevelManager : null;
		Stage stage = levelManager != null ? levelManager.CurrentStage : null;
		if (stage != null)
		{
			for (int i = 0; i < stage.Missions.Count - 1; i++)
			{
				if ((string)stage.Missions[i] == mission.m_id)
				{
					return GetMission((string)stage.Missions[i + 1]);
				}
			}
		}
		return null;
	}

	private void Complete(Mission mission)
	{
		m_completed.Add(mission.m_id);
		if (!mission.IsStage && m_location == Mission.Location.StagePass)
		{
			m_savedCompleted.Add(mission.m_id);
		}
		if (OnMissionComplete != null)
		{
			OnMissionComplete(mission);
		}
	}

	private void ChangeStageMission(Mission mission, bool isUnwinding)
	{
		m_stageMission = mission;
		RaiseChanged(mission, isUnwinding);
	}

	private void RaiseChanged(Mission mission, bool isUnwinding)
	{
		if (OnMissionChanged != null)
		{
			OnMissionChanged(mission, isUnwinding);
		}
	}

	public object Parse()
	{
		if (Parser.ParseTokenCount() < 2)
		{
			return (float)m_savedCompleted.Count;
		}
		foreach (string id in m_savedCompleted)
		{
			if (id.GetHashCode() == Parser.ParseTokenHash(1))
			{
				return 1f;
			}
		}
		return 0f;
	}

	public string ParseError()
	{
		return "Token Count";
	}

	public void Save(ref JSONObject data)
	{
		foreach (string id in m_savedCompleted)
		{
			data.AddField(id, true);
		}
	}

	public void Load(JSONObject data)
	{
		m_savedCompleted.Clear();
		foreach (string key in data.keys)
		{
			if (data.GetField(key).AsBool)
			{
				m_savedCompleted.Add(key);
			}
		}
	}

	public void ResetSave(ref JSONObject data)
	{
		m_savedCompleted.Clear();
		Save(ref data);
	}

	public string SaveId()
	{
		return "MissionManager";
	}
}
