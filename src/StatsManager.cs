using System.Collections.Generic;
using UnityEngine;
using Chronos;
using Parse_;

/// <summary>
/// Named game statistics. Each stat keeps a level value (cleared by ResetLevel), a stage value
/// (the level values gathered by AccumulateStage, cleared by ResetStage), a stage-persistent value
/// that counts every increase since the stage began, whatever restarts happen, and a persistent
/// value that counts every increase ever and is saved.
/// </summary>
public class StatsManager : Singleton<StatsManager>, Savable, Parsable
{
	public class StatValue
	{
		public float Current;
	}

	public class Stat
	{
		public readonly string Name;
		public readonly StatValue Level = new StatValue();
		public readonly StatValue Stage = new StatValue();
		public readonly StatValue StagePersistent = new StatValue();
		public readonly StatValue Persistent = new StatValue();

		public Stat(string name)
		{
			Name = name;
		}

		public void IncreaseStat(float amount = 1f)
		{
			Level.Current += amount;
			StagePersistent.Current += amount;
			Persistent.Current += amount;
		}

		public void SetValue(float value)
		{
			IncreaseStat(value - Level.Current);
		}
	}

	/// <summary>
	/// A stat that, while active, increases by the delta time of the Chronos clock named TimeId.
	/// </summary>
	public class StatTimer : Stat
	{
		public string TimeId = "Root";
		public bool IsActive;

		public StatTimer(string name) : base(name)
		{
		}
	}

	private readonly Dictionary<string, Stat> m_stats = new Dictionary<string, Stat>();

	public string ParseId { get { return "StatsManager"; } }

	public Stat GetStat(string name)
	{
		Stat stat;
		if (!m_stats.TryGetValue(name, out stat))
		{
			stat = new Stat(name);
			m_stats.Add(name, stat);
		}
		return stat;
	}

	public StatTimer GetStatTimer(string name)
	{
		StatTimer timer = GetStat(name) as StatTimer;
		if (timer == null)
		{
			Stat old = m_stats[name];
			timer = new StatTimer(name);
			timer.Persistent.Current = old.Persistent.Current;
			m_stats[name] = timer;
		}
		return timer;
	}

	private void Update()
	{
		foreach (Stat stat in m_stats.Values)
		{
			StatTimer timer = stat as StatTimer;
			if (timer != null && timer.IsActive)
			{
				timer.IncreaseStat(Timekeeper.instance.Clock(timer.TimeId).deltaTime);
			}
		}
	}

	public void ResetLevel()
	{
		foreach (Stat stat in m_stats.Values)
		{
			stat.Level.Current = 0f;
		}
	}

	public void ResetStage()
	{
		foreach (Stat stat in m_stats.Values)
		{
			stat.Level.Current = stat.Stage.Current = stat.StagePersistent.Current = 0f;
		}
	}

	public void AccumulateStage()
	{
		foreach (Stat stat in m_stats.Values)
		{
			stat.Stage.Current += stat.Level.Current;
			stat.Level.Current = 0f;
		}
	}

	/// <summary>
	/// "StatsManager NAME" gives the persistent value of the stat; a third token of Level, Stage or
	/// StagePersistent picks that value instead.
	/// </summary>
	public object Parse()
	{
		if (Parser.ParseTokenCount() < 2)
		{
			return null;
		}
		foreach (Stat stat in m_stats.Values)
		{
			if (stat.Name.GetHashCode() == Parser.ParseTokenHash(1))
			{
				int part = Parser.ParseTokenHash(2);
				if (part == "Level".GetHashCode()) return stat.Level.Current;
				if (part == "Stage".GetHashCode()) return stat.Stage.Current;
				if (part == "StagePersistent".GetHashCode()) return stat.StagePersistent.Current;
				return stat.Persistent.Current;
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
		foreach (Stat stat in m_stats.Values)
		{
			data.AddField(stat.Name, stat.Persistent.Current);
		}
	}

	public void Load(JSONObject data)
	{
		foreach (string key in data.keys)
		{
			GetStat(key).Persistent.Current = data.GetField(key).AsFloat;
		}
	}

	public void ResetSave(ref JSONObject data)
	{
		m_stats.Clear();
		Save(ref data);
	}

	public string SaveId()
	{
		return "StatsManager";
	}
}
