/*
 * Holds an act's serialized name and ordered stage list, and saves or loads each stage's progress
 * into one JSON object whose fields are named by the stage's position in the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Act
{
	[SerializeField]
	private string m_name;

	[SerializeField]
	private List<Stage> m_stages = new List<Stage>();

	public string Name => m_name;
	public bool IsLocked => false;
	public int StageCount => m_stages.Count;

	public Stage FirstStage
	{
		get
		{
			if (m_stages.Count <= 0)
			{
				return null;
			}
			return m_stages[0];
		}
	}

	public void SortStages()
	{
		// Reorders by ID. Save and Load key stages by list position, so sorting between a save and
		// a load changes which stage reads which field.
		m_stages = m_stages.OrderBy(o => o.ID).ToList();
	}

	public Stage GetStage(int idx)
	{
		if (idx < 0 || idx >= m_stages.Count)
		{
			return null;
		}
		return m_stages[idx];
	}

	public JSONObject Save()
	{
		JSONObject data = new JSONObject();
		int stageIdx = 0;
		foreach (Stage stage in m_stages)
		{
			data.AddField("Stage" + stageIdx, stage.Save());
			stageIdx++;
		}
		return data;
	}

	public void Load(JSONObject data)
	{
		int stageIdx = 0;
		foreach (Stage stage in m_stages)
		{
			if (data.HasField("Stage" + stageIdx))
			{
				stage.Load(data.GetField("Stage" + stageIdx));
			}
			stageIdx++;
		}
	}
}
