// Stand-in for the I2 Localization term table (the game's language source): the terms src/ names, in English and French.
using System.Collections.Generic;

namespace I2.Loc
{
	static class Terms
	{
		public static readonly string[] Languages = { "English", "French" };

		// term -> one translation per language, in the order of Languages
		public static readonly Dictionary<string, string[]> Table = new Dictionary<string, string[]>
		{
			{ "Quit", new[] { "Quit", "Quitter" } },
			{ "QuitQuestion", new[] { "Are you sure you want to quit?", "Voulez-vous vraiment quitter ?" } },
			{ "CreditCount", new[] { "6", "6" } },
			{ "Credit0", new[] { "[h]Credits", "[h]Générique" } },
			{ "Credit1", new[] { "Game Design", "Conception" } },
			{ "Credit2", new[] { "Programming", "Programmation" } },
			{ "Credit3", new[] { "Art", "Graphismes" } },
			{ "Credit4", new[] { "[h]Audio", "[h]Audio" } },
			{ "Credit5", new[] { "Music and Sound", "Musique et sons" } },
		};
	}
}
