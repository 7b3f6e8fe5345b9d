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
			// The scene data's terms (boot/Scenes.cs): missions and conversations.
			{ "Mission_Reach", new[] { "Reach the lower floor", "Atteindre l'étage inférieur" } },
			{ "Mission_Exit", new[] { "Leave the tower", "Quitter la tour" } },
			{ "Mission_Shift", new[] { "Shift at least once", "Se téléporter au moins une fois" } },
			{ "Mission_Guard", new[] { "Take out the guard", "Neutraliser le garde" } },
			{ "Dialog_Operator", new[] { "Operator", "Opératrice" } },
			{ "Dialog_Intro_1", new[] { "You're in. The exit is to your right.", "Vous y êtes. La sortie est à droite." } },
			{ "Dialog_Intro_2", new[] { "Mind the guard.", "Attention au garde." } },
			{ "Dialog_GuardDown_1", new[] { "Guard down.", "Garde neutralisé." } },
			{ "Dialog_Reached_1", new[] { "Lower floor reached.", "Étage inférieur atteint." } },
		};
	}
}
