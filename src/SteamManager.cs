using System;
using System.Text;
using GameAnalyticsSDK;
using SteamworksSocial;
using Steamworks;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[DisallowMultipleComponent]
class SteamManager : MonoBehaviour, ISocialPlatform
{
    /// <summary>
    /// Not used for matching; stats callbacks are compared with the running app's ID.
    /// </summary>
    private const int s_gameID = 0;
    
    private static SteamManager s_instance;
    private static bool s_EverInialized;

    private bool m_bInitialized;

    protected Callback<AvatarImageLoaded_t> m_avatarLoadedCallback;
    protected Callback<UserStatsReceived_t> m_userStatsReceivedCallback;
    protected Callback<UserStatsStored_t> m_userStatsStored;
    protected Callback<UserAchievementStored_t> m_userAchievementStored;
    protected Callback<UserStatsUnloaded_t> m_userStatsUnloaded;
    protected Callback<UserAchievementIconFetched_t> m_userAchievementIconFetched;
    private CallResult<LeaderboardFindResult_t> m_leaderboardFindResult;
    private CallResult<LeaderboardScoresDownloaded_t> m_leaderboardScoresDownloaded;
    private CallResult<LeaderboardScoreUploaded_t> m_leaderboardScoreUploaded;
    private CallResult<LeaderboardUGCSet_t> m_leaderboardUGCSet;
    private CallResult<GlobalAchievementPercentagesReady_t> m_globalAchievementPercentagesReady;
    private CallResult<GlobalStatsReceived_t> m_globalStatsReceived;

    private SteamworksSocial.SteamworksUser m_localUser;
    
    /// <summary>
    /// Kept in a field so the delegate handed to native code stays referenced for as long as the
    /// hook is installed.
    /// </summary>
    private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

    private bool m_statsValid;
    /// <summary>
    /// Indexed like the SocialManager achievement list. Entries whose GetAchievement call failed
    /// stay null.
    /// </summary>
    private SteamworksAchievement[] m_achievements;
    private SteamworksLeaderboard[] m_leaderboards;

    private event Action<IAchievementDescription[]> m_achievementDescriptionsLoadedEvent;
    private event Action<IAchievement[]> m_achievementsLoadedEvent;
    private event Action<IScore[]> m_leaderboardsLoadedEvent;
    private event Action<bool> m_resetAchievementsEvent;

    ILocalUser ISocialPlatform.localUser
    {
        get { return m_localUser; }
    }

    void ISocialPlatform.LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
    {
    }

    void ISocialPlatform.ReportProgress(string achievementID, double progress, Action<bool> callback)
    {
        // Progress is truncated to a whole number and shown out of 100, so 42.9 reports 42/100.
        bool res = SteamUserStats.IndicateAchievementProgress(achievementID, (uint)progress, 100);
        if (callback != null)
            callback(res);
    }

    void ISocialPlatform.LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
    {
        bool res = SteamUserStats.RequestCurrentStats();
        // The callback is only subscribed if the request was sent. On failure it is never called.
        if (!res)
            UnityEngine.Debug.LogWarning("Could not request achievements. Make sure the user is logged in.");
        else
            m_achievementDescriptionsLoadedEvent += callback;
    }

    void ISocialPlatform.LoadAchievements(Action<IAchievement[]> callback)
    {
        bool res = SteamUserStats.RequestCurrentStats();
        // The callback is only subscribed if the request was sent. On failure it is never called.
        // It is invoked and cleared in OnUserStatsReceivedCallback.
        if (!res)
            UnityEngine.Debug.LogWarning("Could not request achievements. Make sure the user is logged in.");
        else
            m_achievementsLoadedEvent += callback;
    }

    IAchievement ISocialPlatform.CreateAchievement()
    {
        return new SteamworksAchievement();
    }

    void ISocialPlatform.ReportScore(long score, string board, Action<bool> callback)
    {
    }
    void ISocialPlatform.LoadScores(string leaderboardID, Action<IScore[]> callback)
    {
        m_leaderboardsLoadedEvent += callback;
        var hsl = SteamUserStats.FindLeaderboard(leaderboardID);
        // The result is delivered to OnLeaderboardFindResult during a later SteamAPI.RunCallbacks.
        m_leaderboardFindResult.Set(hsl);
    }

    void ISocialPlatform.ShowAchievementsUI()
    {
        SteamFriends.ActivateGameOverlay("Achievements");
    }

    void ISocialPlatform.ShowLeaderboardUI()
    {
    }

    void ISocialPlatform.Authenticate(ILocalUser user, Action<bool> callback)
    {
        user.Authenticate(callback);
    }

    void ISocialPlatform.LoadFriends(ILocalUser user, Action<bool> callback)
    {
        user.LoadFriends(callback);
    }

    void ISocialPlatform.LoadScores(ILeaderboard board, Action<bool> callback)
    {
        board.LoadScores(callback);
    }


    bool ISocialPlatform.GetLoading(ILeaderboard board)
    {
        return board.loading;
    }

    public static SteamManager Instance
    {
        get
        {
            // Awake runs inside AddComponent, so the new component registers itself in s_instance
            // before it is returned. Reading Initialized can therefore create the manager.
            return s_instance ?? new GameObject("SteamManager").AddComponent<SteamManager>();
        }
    }
    public static bool Initialized
    {
        get
        {
            return Instance.m_bInitialized;
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Handles receiving Steam debug text and post warnings in the Unity console
    //-----------------------------------------------------------------------------
    private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
    {
        UnityEngine.Debug.LogWarning(pchDebugText);
    }

    void Awake()
    {
        // Only one instance of SteamManager at a time!
        if (s_instance != null)
        {
            // A duplicate destroys itself. Its OnDestroy returns early because it is not
            // s_instance, so it never shuts the API down.
            Destroy(gameObject);
            return;
        }
        s_instance = this;

        if (s_EverInialized)
        {
            // This is almost always an error.
            // The most common case of this happening is when SteamManager gets destroyed,
            // because of Application.Quit(), and then some other GameObject talks to Steam.
            throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
        }

        // We want our SteamManager Instance to persist across scenes.
        DontDestroyOnLoad(gameObject);

        if (!Packsize.Test())
        {
            Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
        }

        if (!DllCheck.Test())
        {
            Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
        }

        try {
        }
        catch (System.DllNotFoundException e)
        { // We catch this exception here, as it will be the first occurrence of it.
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

            Application.Quit();
            return;
        }
        
        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        // Valve's documentation for this is located here:
        // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

            return;
        }

        // Set only after a successful Init, so a failed Init does not make a later manager throw
        // the double-initialization exception.
        s_EverInialized = true;
        
        m_localUser = new SteamworksSocial.SteamworksUser();
    }

    // This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
    void OnEnable()
    {
        // An assembly reload clears statics while the component survives, so it re-registers here.
        if (s_instance == null)
        {
            s_instance = this;
        }

        // Steam callbacks need an initialized API. After a failed Init the manager stays inert.
        if (!m_bInitialized)
            return;
        
        if (m_SteamAPIWarningMessageHook == null)
        {
            // Set up our callback to receive warning messages from Steam.
            // You must launch with "-debug_steamapi" in the launch args to receive warnings.
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
        }

        // These are example callbacks from the SteamFriends interface

        m_avatarLoadedCallback = Callback<AvatarImageLoaded_t>.Create(OnAvatarImageLoaded);

        // These are example callbacks from the SteamUserStats interface
        m_userStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceivedCallback);
        m_userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_userAchievementStored = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);
        m_userStatsUnloaded = Callback<UserStatsUnloaded_t>.Create(OnUserStatsUnloaded);
        m_userAchievementIconFetched = Callback<UserAchievementIconFetched_t>.Create(OnUserAchievementIconFetched);
        m_leaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
        m_leaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
        m_leaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
        m_globalAchievementPercentagesReady = CallResult<GlobalAchievementPercentagesReady_t>.Create(OnGlobalAchievementPercentagesReady);
        m_leaderboardUGCSet = CallResult<LeaderboardUGCSet_t>.Create(OnLeaderboardUGCSet);
        m_globalStatsReceived = CallResult<GlobalStatsReceived_t>.Create(OnGlobalStatsReceived);
    }

    /// <summary>
    /// Pushes each loaded achievement's progress. Null slots left by failed loads are skipped.
    /// </summary>
    internal void StoreAchievementStats()
    {
        if (m_achievements != null)
        {
            for (int i = 0; i < m_achievements.Length; i++)
            {
                if (m_achievements[i] != null)
                    m_achievements[i].StoreProgress();
            }
        }
    }
    
    private void OnUserStatsStored(UserStatsStored_t param)
    {
        if (param.m_nGameID == (uint)SteamUtils.GetAppID())
        {
            if (m_resetAchievementsEvent != null)
            {
                // Reports whether the store succeeded, then clears the subscribers so a later
                // UserStatsStored does not call them a second time.
                m_resetAchievementsEvent(param.m_eResult == EResult.k_EResultOK);
                m_resetAchievementsEvent = null;
            }
        }
    }
    
    private void OnGlobalStatsReceived(GlobalStatsReceived_t param, bool bIOFailure)
    {
    }

    private void OnLeaderboardUGCSet(LeaderboardUGCSet_t param, bool bIOFailure)
    {
    }

    private void OnGlobalAchievementPercentagesReady(GlobalAchievementPercentagesReady_t param, bool bIOFailure)
    {
    }

    private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t param, bool bIOFailure)
    {
    }

    private void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t param, bool bIOFailure)
    {
    }

    private void OnUserAchievementIconFetched(UserAchievementIconFetched_t param)
    {
    }

    private void OnUserStatsUnloaded(UserStatsUnloaded_t param)
    {
    }

    private void OnUserAchievementStored(UserAchievementStored_t param)
    {
    }

    private void OnLeaderboardFindResult(LeaderboardFindResult_t param, bool bIOFailure)
    {
    }

    private void OnAvatarImageLoaded(AvatarImageLoaded_t param)
    {
        if (!Initialized)
            return;

        // Steam returns 4 bytes (RGBA) per pixel, so a 64x64 avatar needs 16384 bytes.
        byte[] avatarBytes = new byte[4 * param.m_iTall * param.m_iWide];
        bool res = SteamUtils.GetImageRGBA(param.m_iImage, avatarBytes, avatarBytes.Length * sizeof(byte));
        if (res)
        {
            var avatar = new Texture2D(param.m_iTall, param.m_iWide, TextureFormat.RGBA32, false);
            var pixColors = new Color32[param.m_iTall * param.m_iWide];
            for (int i = 0; i < pixColors.Length; i++)
            {
                // Pixel i occupies bytes 4i to 4i+3, so pixel 2 uses bytes 8 to 11.
                int j = i * 4;
                pixColors[i] = new Color32(avatarBytes[j], avatarBytes[j + 1], avatarBytes[j + 2], avatarBytes[j + 3]);
            }

            avatar.SetPixels32(pixColors);
            avatar.Apply();
            m_localUser.image = avatar;
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Our achievements have been loaded from Steam!
    //-----------------------------------------------------------------------------
    private void OnUserStatsReceivedCallback(UserStatsReceived_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if (!Initialized)
            return;

        if (pCallback.m_nGameID != (uint)SteamUtils.GetAppID())
            return;

        if (pCallback.m_eResult == EResult.k_EResultOK)
        {
            UnityEngine.Debug.Log("Received stats and achievements from Steam\n");
            m_statsValid = true;
            var achievMgr = Singleton<Game>.Instance.SocialManager;
            // Rebuilt on every successful stats callback. A slot is filled only when
            // GetAchievement succeeds, so consumers must skip null entries.
            m_achievements = new SteamworksAchievement[achievMgr.AchievementCount];
            //Load achieve names
            var achievementDescriptions = new SteamworksAchievementDescription[achievMgr.AchievementCount];
            // One timestamp is shared by all achievements loaded in this pass.
            var now = DateTime.Now;
            // load stats
            for (int i = 0; i < achievMgr.AchievementCount; ++i)
            {
                Achievement ach = Singleton<Game>.Instance.SocialManager.GetAchievementAt(i);
                achievementDescriptions[i] = new SteamworksAchievementDescription { id = ach.m_id };
                //Attempt to get the state of the achiev.
                bool status;
                bool ret = SteamUserStats.GetAchievement(ach.m_id, out status);
                if (ret)
                {
                    var steamAch = (SteamworksAchievement) UnityEngine.Social.CreateAchievement();
                    steamAch.SetMaxProgress((uint)ach.m_progress.m_target);
                    steamAch.id = ach.m_id;
                    steamAch.UpdateReportDate(now);
                    steamAch.SetProgressStat(ach.m_progress.m_parameter);
                    steamAch.completed = status;
                    m_achievements[i] = steamAch;
                    ach.Passed = status;
                }
                else
                {
                    UnityEngine.Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_id + "\nIs it registered in the Steam Partner site?");
                }
            }

            if (m_achievementsLoadedEvent != null)
                m_achievementsLoadedEvent(m_achievements);
            // Cleared even when nobody subscribed, so each subscriber is called at most once per
            // request.
            m_achievementsLoadedEvent = null;
            if (m_achievementDescriptionsLoadedEvent != null)
                m_achievementDescriptionsLoadedEvent(achievementDescriptions);
            m_achievementDescriptionsLoadedEvent = null;
        }
        else
        {
            UnityEngine.Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Unity event function. Called when the scene ends.
    //-----------------------------------------------------------------------------
    void OnDestroy()
    {
        // Only the registered instance shuts Steam down.
        if (s_instance != this)
            return;

        s_instance = null;

        if (!m_bInitialized)
            return;

        SteamAPI.Shutdown();
    }

    //-----------------------------------------------------------------------------
    // Purpose: Unity event function. Called once per frame after Update().
    //-----------------------------------------------------------------------------
    void Update()
    {
        // Every Callback and CallResult handler runs inside RunCallbacks on the main thread.
        // Without this call, no handler here would ever fire.
        if (!m_bInitialized)
            return;

        // Run Steam client callbacks
        SteamAPI.RunCallbacks();
    }

    public void ResetAllAchievements(Action<bool> callback)
    {
        // Passing true clears achievements as well as stats.
        if (SteamUserStats.ResetAllStats(true))
        {
            // StoreStats commits the reset to Steam. The outcome arrives later through
            // OnUserStatsStored.
            if (SteamUserStats.StoreStats())
            {
                DateTime now = DateTime.Now;
                if (m_achievements != null)
                {
                    foreach (var steamAch in m_achievements)
                    {
                        if (steamAch != null)
                        {
                            steamAch.completed = false;
                            steamAch.UpdateReportDate(now);
                            steamAch.percentCompleted = 0.0;
                        }
                    }
                }
                // Subscribing after StoreStats still catches its result, because UserStatsStored
                // is delivered only inside a later SteamAPI.RunCallbacks call in Update.
                m_resetAchievementsEvent += callback;
            }
            else
            {
                // Failure paths call back immediately, so the callback must not be null here.
                callback(false);
            }
        }
        else
        {
            callback(false);
        }
        
    }

    public ILeaderboard CreateLeaderboard()
    {
        return new SteamworksLeaderboard();
    }
}
