// Stand-in for the GameAnalytics SDK's GameAnalytics class: nothing is sent, each event is logged as the service receives it.
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
	public static class GameAnalytics
	{
		// e.g. "GameAnalytics: Progression:Start:Stage1", "GameAnalytics: Design:StageTime:Stage1:42.5".
		static void Receive(string gaEvent)
		{
			Debug.Log("GameAnalytics: " + gaEvent);
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
		{
			Receive("Progression:" + progressionStatus + ":" + progression01);
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
		{
			Receive("Progression:" + progressionStatus + ":" + progression01 + ":" + score);
		}

		public static void NewDesignEvent(string eventName)
		{
			Receive("Design:" + eventName);
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Receive("Design:" + eventName + ":" + eventValue.ToString(CultureInfo.InvariantCulture));
		}
	}
}
