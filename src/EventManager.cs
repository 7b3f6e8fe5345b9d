using System.Collections.Generic;
using UnityEngine;
using Parse_;

/// <summary>
/// Counts named game events, fired from the scenes' UnityEvents through Fire(name); the counts are
/// saved, and "EventManager NAME" gives how often one has happened.
/// </summary>
public class EventManager : MonoBehaviour, Savable, Parsable
{
	private readonly Dictionary<string, int> m_counts = new Dictionary<string, int>();

	public string ParseId { get { return "EventManager"; } }

	public void Fire(string eventName)
	{
		int count;
		m_counts.TryGetValue(eventName, out count);
		m_counts[eventName] = count + 1;
	}

	public object Parse()
	{
		if (Parser.ParseTokenCount() < 2)
		{
			return null;
		}
		foreach (KeyValuePair<string, int> count in m_counts)
		{
			if (count.Key.GetHashCode() == Parser.ParseTokenHash(1))
			{
				return (float)count.Value;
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
		foreach (KeyValuePair<string, int> count in m_counts)
		{
			data.AddField(count.Key, count.Value);
		}
	}

	public void Load(JSONObject data)
	{
		foreach (string key in data.keys)
		{
			m_counts[key] = data.GetField(key).AsInt;
		}
	}

	public void ResetSave(ref JSONObject data)
	{
		m_counts.Clear();
		Save(ref data);
	}

	public string SaveId()
	{
		return "EventManager";
	}
}
