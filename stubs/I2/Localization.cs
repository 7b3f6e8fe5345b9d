// Stand-in for I2 Localization's LocalizationManager and ScriptLocalization: the current language (kept in PlayerPrefs as I2 does) and term lookup in Terms.
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		const string PrefKey = "I2 Language";

		public static string CurrentLanguage
		{
			get { string l = Find(PlayerPrefs.GetString(PrefKey, Terms.Languages[0]), true); return l ?? Terms.Languages[0]; }
			set { string l = Find(value, true); if (l != null) PlayerPrefs.SetString(PrefKey, l); }
		}

		public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true)
		{
			return Find(Language, AllowDiscartingRegion) != null;
		}

		// Translation of term in the current language; the term itself when the table lacks it.
		public static string GetTranslation(string Term)
		{
			string[] row;
			if (Term == null || !Terms.Table.TryGetValue(Term, out row)) return Term;
			return row[System.Array.IndexOf(Terms.Languages, CurrentLanguage)];
		}

		static string Find(string language, bool dropRegion)
		{
			if (string.IsNullOrEmpty(language)) return null;
			foreach (string l in Terms.Languages)
				if (l == language) return l;
			if (dropRegion)
			{
				int p = language.IndexOf(" (");
				string bare = p > 0 ? language.Substring(0, p) : language;
				foreach (string l in Terms.Languages)
					if (string.Equals(l, bare, System.StringComparison.OrdinalIgnoreCase)) return l;
			}
			return null;
		}
	}

	public static class ScriptLocalization
	{
		public static string Get(string Term) { return LocalizationManager.GetTranslation(Term); }
	}
}
