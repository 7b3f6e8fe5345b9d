// Stand-in for Steamworks.NET's SteamUserStats, SteamUser, SteamFriends and SteamUtils: one local signed-in user, achievements and stats kept in memory and logged as set or stored, no network.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		// The stand-in runs as app and game id 0; achievements and leaderboards are created when first asked for.
		internal const ulong GameID = 0;
		public static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
		public static readonly Dictionary<string, float> Stats = new Dictionary<string, float>();
		static readonly List<string> s_leaderboards = new List<string>();

		public static bool RequestCurrentStats()
		{
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool StoreStats()
		{
			UnityEngine.Debug.Log("Steam: stats and achievements stored");
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			if (!Achievements.TryGetValue(pchName, out pbAchieved)) Achievements[pchName] = false;
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			Achievements[pchName] = true;
			UnityEngine.Debug.Log("Steam: achievement set: " + pchName);
			return true;
		}

		// False once the achievement is unlocked, as the service refuses progress then.
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			bool done;
			GetAchievement(pchName, out done);
			return !done;
		}

		/// <summary>
		/// Any name is accepted and stored, where Steam returns false for a stat the app does not
		/// define or one of the other type.
		/// </summary>
		public static bool SetStat(string pchName, int nData) { Stats[pchName] = nData; return true; }
		public static bool SetStat(string pchName, float fData) { Stats[pchName] = fData; return true; }

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			Stats.Clear();
			if (bAchievementsToo)
				foreach (string k in new List<string>(Achievements.Keys)) Achievements[k] = false;
			return true;
		}

		// "name" is the id itself, "hidden" is "0", other keys are empty.
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			return pchKey == "name" ? pchName : pchKey == "hidden" ? "0" : "";
		}

		/// <summary>
		/// Always 0, which Steam gives only while an icon is missing or still loading; no
		/// icon-fetched callback follows here.
		/// </summary>
		public static int GetAchievementIcon(string pchName) { return 0; }

		public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard)
		{
			int index = (int)hSteamLeaderboard.m_SteamLeaderboard - 1;
			return index >= 0 && index < s_leaderboards.Count ? s_leaderboards[index] : "";
		}

		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			if (!s_leaderboards.Contains(pchLeaderboardName)) s_leaderboards.Add(pchLeaderboardName);
			var handle = new SteamLeaderboard_t((ulong)(s_leaderboards.IndexOf(pchLeaderboardName) + 1));
			return SteamAPI.PostResult(new LeaderboardFindResult_t { m_hSteamLeaderboard = handle, m_bLeaderboardFound = 1 });
		}
	}

	public static class SteamUser
	{
		internal static readonly CSteamID LocalID = new CSteamID(76561197960265729UL);
		static uint s_lastTicket;

		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			// The ticket is just LocalID's eight bytes in machine order, cut to the smaller of
			// cbMaxTicket and the buffer, not an opaque Steam ticket.
			byte[] id = System.BitConverter.GetBytes(LocalID.m_SteamID);
			pcbTicket = (uint)System.Math.Min(id.Length, System.Math.Min(cbMaxTicket, pTicket.Length));
			System.Array.Copy(id, pTicket, pcbTicket);
			var ticket = new HAuthTicket(++s_lastTicket);
			SteamAPI.Post(new GetAuthSessionTicketResponse_t { m_hAuthTicket = ticket, m_eResult = EResult.k_EResultOK });
			return ticket;
		}

		public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
		{
			// Any ticket and id are accepted without a check.
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
		}
	}

	public static class SteamFriends
	{
		public const string LocalName = "Player";

		public static string GetPersonaName() { return LocalName; }

		// Only the local user is known: there are no friends.
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			return steamIDFriend.m_SteamID == SteamUser.LocalID.m_SteamID ? LocalName : "";
		}

		public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
		{
			return steamIDFriend.m_SteamID == SteamUser.LocalID.m_SteamID ? EPersonaState.k_EPersonaStateOnline : EPersonaState.k_EPersonaStateOffline;
		}

		public static EFriendRelationship GetFriendRelationship(CSteamID steamIDFriend) { return EFriendRelationship.k_EFriendRelationshipNone; }

		/// <summary>
		/// No overlay opens.
		/// </summary>
		public static void ActivateGameOverlay(string pchDialog) { }
	}

	public static class SteamUtils
	{
		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
		{
			pnWidth = pnHeight = 0;
			return false;
		}

		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) { return false; }

		public static AppId_t GetAppID() { return new AppId_t((uint)SteamUserStats.GameID); }
	}
}
