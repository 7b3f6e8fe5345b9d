// Stand-in for Steamworks.NET's handle types, callback structs and enums (the members the game reads, and those the stand-in fills).
namespace Steamworks
{
	/// <summary>
	/// Only the OK member exists; Steam's EResult also has failure codes.
	/// </summary>
	public enum EResult { k_EResultOK = 1 }

	public enum EPersonaState
	{
		k_EPersonaStateOffline = 0, k_EPersonaStateOnline = 1, k_EPersonaStateBusy = 2, k_EPersonaStateAway = 3,
		k_EPersonaStateSnooze = 4, k_EPersonaStateLookingToTrade = 5, k_EPersonaStateLookingToPlay = 6
	}

	public enum EFriendRelationship { k_EFriendRelationshipNone = 0, k_EFriendRelationshipFriend = 3 }

	public enum EBeginAuthSessionResult { k_EBeginAuthSessionResultOK = 0 }

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public struct HAuthTicket
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);
		public uint m_HAuthTicket;
		public HAuthTicket(uint value) { m_HAuthTicket = value; }
		public static bool operator ==(HAuthTicket a, HAuthTicket b) { return a.m_HAuthTicket == b.m_HAuthTicket; }
		public static bool operator !=(HAuthTicket a, HAuthTicket b) { return a.m_HAuthTicket != b.m_HAuthTicket; }
	}

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public static explicit operator uint(AppId_t that) { return that.m_AppId; }
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
		public override string ToString() { return m_SteamLeaderboard.ToString(); }
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
	}

	public struct AvatarImageLoaded_t { public int m_iImage, m_iWide, m_iTall; }
	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
	/// <summary>
	/// These callback structs carry none of Steam's fields.
	/// </summary>
	public struct UserAchievementStored_t { }
	public struct UserStatsUnloaded_t { }
	public struct UserAchievementIconFetched_t { }
	public struct LeaderboardFindResult_t { public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }
	public struct LeaderboardScoresDownloaded_t { }
	public struct LeaderboardScoreUploaded_t { }
	public struct LeaderboardUGCSet_t { }
	public struct GlobalAchievementPercentagesReady_t { }
	public struct GlobalStatsReceived_t { }
	public struct GetAuthSessionTicketResponse_t { public HAuthTicket m_hAuthTicket; public EResult m_eResult; }
}
