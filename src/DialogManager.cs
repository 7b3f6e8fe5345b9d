using System;
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Holds the game's conversations and the characters that speak them, as data set on its prefab.
/// UIController looks conversations up by id and UIDialog reads each line's character from here.
/// </summary>
public class DialogManager : Singleton<DialogManager>
{
	[Serializable]
	public class Dialog
	{
		public string m_character;
		public string m_emotion;
		[DialogKey] public string m_strKey;
		public bool m_leftSide;
		public bool m_extendedNewLinePause;
		/// <summary>
		/// Sent to the DialogEventReceivers when the line ends; empty sends nothing.
		/// </summary>
		public string m_eventMessage;
	}

	[Serializable]
	public class Conversation
	{
		public string m_id;
		public Dialog[] m_dialogs = new Dialog[0];
		public bool m_blockInput;
		/// <summary>
		/// Seconds after a page is typed before it moves on by itself; 0 waits for input.
		/// </summary>
		public float m_autoCloseTime;
		/// <summary>
		/// Pauses the "Root" clock while the conversation shows.
		/// </summary>
		public bool m_stopTime;
	}

	[Serializable]
	public class Portrait
	{
		public string m_emotion;
		public Sprite m_sprite;
	}

	[Serializable]
	public class Character
	{
		public string m_id;
		[DialogKey] public string m_name;
		[SoundGroup] public string m_sfx;
		public Color m_color = Color.white;
		/// <summary>
		/// The first portrait stands in for an emotion the character has no portrait for.
		/// </summary>
		public Portrait[] m_portraits = new Portrait[0];
	}

	[SerializeField] private Conversation[] m_conversations = new Conversation[0];
	[SerializeField] private Character[] m_characters = new Character[0];

	/// <summary>
	/// Null, with a warning, for an unknown id; UIController ignores a null conversation.
	/// </summary>
	public Conversation GetConversation(string id)
	{
		foreach (Conversation c in m_conversations)
		{
			if (c.m_id == id)
			{
				return c;
			}
		}
		Debug.LogWarning("DialogManager: no conversation " + id);
		return null;
	}

	public string GetCharacterName(string character)
	{
		Character c = GetCharacter(character);
		if (c == null)
		{
			return character;
		}
		string name = I2.Loc.ScriptLocalization.Get(c.m_name);
		return string.IsNullOrEmpty(name) ? c.m_name : name;
	}

	public Sprite GetCharacterSprite(string character, string emotion)
	{
		Character c = GetCharacter(character);
		if (c == null || c.m_portraits.Length == 0)
		{
			return null;
		}
		foreach (Portrait p in c.m_portraits)
		{
			if (p.m_emotion == emotion)
			{
				return p.m_sprite;
			}
		}
		return c.m_portraits[0].m_sprite;
	}

	public string GetCharacterSFX(string character)
	{
		Character c = GetCharacter(character);
		return c != null ? c.m_sfx : null;
	}

	public Color GetCharacterColor(string character)
	{
		Character c = GetCharacter(character);
		return c != null ? c.m_color : Color.white;
	}

	private Character GetCharacter(string id)
	{
		foreach (Character c in m_characters)
		{
			if (c.m_id == id)
			{
				return c;
			}
		}
		return null;
	}
}
