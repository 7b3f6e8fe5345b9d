using UnityEngine;
using Parse_;

/// <summary>
/// The game's event manager, as Game creates and registers it: a Savable and a Parsable under the id
/// "EventManager". No event is recorded in this build, so it saves nothing and "EventManager NAME" is 0.
/// </summary>
public class EventManager : MonoBehaviour, Savable, Parsable
{
	public string ParseId { get { return "EventManager"; } }

	public object Parse()
	{
		return Parser.ParseTokenCount() < 2 ? null : (object)0f;
	}

	public string ParseError()
	{
		return "Token Count";
	}

	public void Save(ref JSONObject data)
	{
	}

	public void Load(JSONObject data)
	{
	}

	public void ResetSave(ref JSONObject data)
	{
	}

	public string SaveId()
	{
		return "EventManager";
	}
}
