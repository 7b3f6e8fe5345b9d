/*
 * Localization types: translation flags, a translation request with its results array, spreadsheet
 * update modes and term kinds.
 */
namespace I2.Loc
{
	public enum TranslationFlag : byte
	{
		AutoTranslated_Normal = 1,
		AutoTranslated_Touch = 2,
		/// <summary>
		/// 255 sets every bit of the byte, so it includes the bits of Normal (1) and Touch (2).
		/// </summary>
		AutoTranslated_All = 255,
	}

	public struct TranslationRequest
	{
		public string Term;
		public string Text;
		public string LanguageCode;
		public string[] TargetLanguagesCode;
		public string[] Results;
	}

	public enum eSpreadsheetUpdateMode
	{
		None = 0,
		Replace = 1,
		Merge = 2,
		AddNewTerms = 3,
	}

	public enum eTermType
	{
		Text = 0,
		Font = 1,
		Texture = 2,
		AudioClip = 3,
		GameObject = 4,
		Sprite = 5,
		Material = 6,
		Object = 7,
	}
}
