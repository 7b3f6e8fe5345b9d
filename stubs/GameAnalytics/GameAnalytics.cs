// Stand-in for the GameAnalytics SDK's GameAnalytics class: nothing is sent, each event is recorded in GameAnalytics.Events.
using System.Collections.Generic;
using System.Globalization;

namespace GameAnalyticsSDK
{
	public static class GameAnalytics
	{
		// e.g. "Progression:Start:Stage1", "Progression:Complete:Stage1:3", "Design:StageTime:Stage1:42.5".
		public static readonly List<string> Events = new List<string>();

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
		{
			Events.Add("Progression:" + progressionStatus + ":" + progression01);
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
		{
			Events.Add("Progression:" + progressionStatus + ":" + progression01 + ":" + score);
		}

		public static void NewDesignEvent(string eventName)
		{
			Events.Add("Design:" + eventName);
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Events.Add("Design:" + eventName + ":" + eventValue.ToString(CultureInfo.InvariantCulture));
		}
	}
}
