using System;
using System.Globalization;
using UnityEngine;
using I2.Loc;
using Parse_;

/// <summary>
/// A mission's data: its id, description, whether it is a stage (required) mission, and the checks
/// that complete it, run only while the game is at the mission's location.
/// </summary>
[Serializable]
public class Mission
{
	public enum Location
	{
		Loading,
		InGame,
		StagePass
	}

	/// <summary>
	/// Compares the value of a Parser query, such as "StatsManager Kills Level", with a target.
	/// </summary>
	[Serializable]
	public class MissionCheck
	{
		public string m_parameter;
		public float m_target = 1f;

		private string[] m_tokens;
		private bool m_passed;

		public bool Passed { get { return m_passed; } }

		public void Init()
		{
			m_tokens = Parser.PreParseTokens(m_parameter);
			m_passed = false;
		}

		/// <summary>
		/// Evaluates the query again; a result that is not a number never passes.
		/// </summary>
		public void Check()
		{
			if (m_tokens == null)
			{
				Init();
			}
			object result = Parser.ParseFromTokens(m_tokens);
			m_passed = result is IConvertible && !(result is string) && Convert.ToSingle(result, CultureInfo.InvariantCulture) >= m_target;
		}
	}

	/// <summary>
	/// A localized format filled with the results of Parser queries, as UIParseText does.
	/// </summary>
	[Serializable]
	public class ParsedText
	{
		[DialogKeyAttribute]
		public string m_format;
		public string[] m_parse;

		public string Parsed
		{
			get
			{
				string format = ScriptLocalization.Get(m_format);
				if (string.IsNullOrEmpty(format))
				{
					format = m_format ?? string.Empty;
				}
				return m_parse == null || m_parse.Length == 0 ? format : string.Format(format, Parser.Parse(m_parse));
			}
		}
	}

	public string m_id;
	public ParsedText m_description = new ParsedText();

	[SerializeField]
	private bool m_isStage;
	[SerializeField]
	private bool m_hideHUD;
	[SerializeField]
	private Location m_location = Location.InGame;
	[SerializeField]
	private MissionCheck[] m_checks = new MissionCheck[0];

	public bool IsStage { get { return m_isStage; } }
	public bool HideHUD { get { return m_hideHUD; } }

	public void Init()
	{
		for (int i = 0; i < m_checks.Length; i++)
		{
			m_checks[i].Init();
		}
	}

	/// <summary>
	/// At the mission's location, runs every check and tells whether all pass. A mission without
	/// checks never completes by itself.
	/// </summary>
	public bool Check(Location location)
	{
		if (location != m_location || m_checks.Length == 0)
		{
			return false;
		}
		for (int i = 0; i < m_checks.Length; i++)
		{
			m_checks[i].Check();
		}
		for (int i = 0; i < m_checks.Length; i++)
		{
			if (!m_checks[i].Passed)
			{
				return false;
			}
		}
		return true;
	}
}
