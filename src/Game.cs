/*
 * Bootstraps the game as a singleton and serves its managers, player, camera and UI to other code.
 * Awake starts LoadScene, a coroutine that creates the camera and each manager from its prefab a
 * frame apart and wires level callbacks. It registers parsable and savable systems, waits for the
 * save load, flags the game as loaded and loads the first scene. Update does nothing until that
 * flag is set, then reports aspect-ratio and orientation changes and plays the shared gun smoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse_;
using Chronos;
using DarkTonic.MasterAudio;
using eageramoeba.DeviceRating;
using HeavyDutyInspector;

public class Game : Singleton<Game>
{
    [SerializeField]
    private MissionManager m_missionManagerPrefab;
    [SerializeField]
    private SocialManager m_socialManagerPrefab;

    private SocialManager m_socialManager;

    [SerializeField]
    private EventManager m_eventManagerPrefab;

    private EventManager m_eventManager;

    private bool m_isLoaded;
    private bool m_loading;

    [SerializeField, Scene("UI")]
    private Scene m_firstScene = new Scene();

    [SerializeField]
    private Player m_playerPrefab;

    private Player m_player;

    [SerializeField]
    private GameCamera m_cameraPrefab;

    private GameCamera m_camera;

    [SerializeField]
    private LevelManager m_levelManagerPrefab;

    private LevelManager m_levelManager;

    [SerializeField]
    private GameObject m_debuggerPrefab;

    private GameObject m_debugger;

    private float m_aspectRatio;
    private ScreenOrientation m_orientation;
    public delegate void AspectRatioChanged();
    public event AspectRatioChanged AspectRatioChangedEvent;

    [SerializeField]
    private UIController m_uiControllerPrefab;

    private UIController m_uiController;

    // Smoke
    [SerializeField]
    private ParticleSystem m_sharedGunSmokePrefab; //< Has to be prefab in order to declare a new particle system
    private ParticleSystem m_sharedGunSmoke;
    /// <summary>
    /// Positions queued this frame by AddSharedSmoke; UpdateSmoke plays one puff at a random one of
    /// them and clears the list, so many shots in one frame make a single puff.
    /// </summary>
    private List<Vector3> m_smokePositions = new List<Vector3>();
    // End: Smoke

    [SerializeField]
    private HitEffectManager m_hitEffectManagerPrefab;
    private HitEffectManager m_hitEffectManager;

    [SerializeField]
    private DialogManager m_dialogManagerPrefab;

    private DialogManager m_dialogManager;

    /// <summary>
    /// Invoked by StartNewLife when set; while null, StartNewLife does nothing.
    /// </summary>
    public Action OnStartNewLife { get; set; }

    public GameCamera Camera
    {
        get { return m_camera; }
    }

    public bool IsLoaded
    {
        get { return m_isLoaded; }
    }

    /// <summary>
    /// Always false, so anything gated on it stays off.
    /// </summary>
    public bool IsDebugAllowed
    {
        get
        {
            return false;
        }
    }

    public Player Player
    {
        get { return m_player; }
    }

    public LevelManager LevelManager
    {
        get { return m_levelManager; }
    }

    public UIController UIController
    {
        get { return m_uiController; }
    }

    #region Device Rating
    [SerializeField]
    private DeviceRating m_deviceRating;

    [SerializeField]
    private float[] m_qualityBands;
    #endregion

    public bool DebugLevelEntry
    {
        get;
        internal set;
    }

    public SocialManager SocialManager
    {
        get { return m_socialManager; }
    }

    [SerializeField]
    private float m_minSFXSpeed = 0.6f;
    public float MinSFXSpeed
    {
        get
        {
            return m_minSFXSpeed;
        }
    }

    private void Awake()
    {
        // Caps the frame rate at 60 before anything is loaded.
        Application.targetFrameRate = 60;
        Profiler.maxNumberOfSamplesPerFrame = 125000;
        m_isLoaded = false;
        m_loading = false;

        // Stored so Update can compare against the current screen and raise the change event only
        // when something differs.
        m_aspectRatio = Screen.width / (float)Screen.height;
        m_orientation = Screen.orientation;
        StartCoroutine(LoadScene());
        ResetSmoke();
    }

    internal void ResetSmoke()
    {
        // Destroys the previous smoke instance and builds a fresh, stopped one; the smoke prefab
        // must be set because it is instantiated here.
        m_smokePositions.Clear();
        if (m_sharedGunSmoke != null)
        {
            Destroy(m_sharedGunSmoke.gameObject);
        }
        m_sharedGunSmoke = Instantiate(m_sharedGunSmokePrefab);
        m_sharedGunSmoke.Stop();
    }

    private void OnDestroy()
    {
        base.OnDestroy();
    }

    public void Restart()
    {
        // Destroys the player without saving and resets the enemy, player and music clocks to a
        // scale of 1 before the level manager restarts, so an altered time scale does not carry
        // into the new attempt.
        ReleasePlayer(false);
        Utils.SetEnemyClockScale(1f);
        Utils.SetPlayerClockScale(1f);
        Chronos.Singleton<Timekeeper>.instance.Clock("Music").localTimeScale = 1f;
        m_levelManager.Restart();
    }

    private void LevelLoadComplete()
    {
        // Picks up whichever Player the loaded level contains; the camera and HUD are set up only
        // after that.
        m_player = FindObjectOfType<Player>();
        m_camera.Init();
        UIController.HUD.StartLevel();
    }

    public IEnumerator LoadScene()
    {
        m_loading = true;

        // Any object carrying the player prefab's name is removed at once, before the managers are
        // built.
        GameObject playerObj = GameObject.Find(m_playerPrefab.name);
        if (playerObj != null)
        {
            // NOTE: Avoids issue where awake on player will be called again when destroy is delayed until the end of the frame.
            DestroyImmediate(playerObj);
        }
        if (m_cameraPrefab != null)
        {
            m_camera = Utils.CreateFromPrefab<GameCamera>(m_cameraPrefab, "Camera");
        }
        // Each yield gives the creation of one manager its own frame.
        yield return null;

        // Instantiate our managers and attach them as a child of this object
        if (m_missionManagerPrefab != null)
        {
            Utils.CreateFromPrefab<MissionManager>(m_missionManagerPrefab, "MissionManager");
        }
        yield return null;

        if (m_eventManagerPrefab != null)
        {
            m_eventManager = Utils.CreateFromPrefab<EventManager>(m_eventManagerPrefab, "EventManager");
        }
        yield return null;

        if (m_uiControllerPrefab != null)
        {
            m_uiController = Utils.CreateFromPrefab<UIController>(m_uiControllerPrefab, "UI");
        }
        yield return null;

        if (m_hitEffectManagerPrefab != null)
        {
            m_hitEffectManager = Utils.CreateFromPrefab<HitEffectManager>(m_hitEffectManagerPrefab,
                "HitEffectManager");
        }
        yield return null;

        if (m_dialogManagerPrefab != null)
        {
            m_dialogManager = Utils.CreateFromPrefab<DialogManager>(m_dialogManagerPrefab, "DialogManager");
        }
        yield return null;

        // NOTE: SocialManager goes before SaveManager. However it can't be loaded 
        // before SaveLoad as then the Save Messages overlap into its backend messages
        if (m_socialManagerPrefab != null)
        {
            m_socialManager = Utils.CreateFromPrefab<SocialManager>(m_socialManagerPrefab, "SocialManager");
        }
        HitEffectManager loadHitEffectMan = Singleton<HitEffectManager>.Instance;

        // The level manager prefab is required: it is created unconditionally and named after the
        // prefab.
        m_levelManager = Utils.CreateFromPrefab<LevelManager>(m_levelManagerPrefab, m_levelManagerPrefab.name);
        m_levelManager.OnLevelLoadComplete += LevelLoadComplete;
        m_levelManager.OnStageLoaded += StageLoaded;

        Singleton<MissionManager>.Instance.SubscribeCallbacks();
        
        // NOTE: Register saves
        Parser.RegisterParsable(Singleton<MissionManager>.Instance);
        Parser.RegisterParsable(Singleton<StatsManager>.Instance);
        Parser.RegisterParsable(m_eventManager);
        Parser.RegisterParsable(Singleton<InventoryManager>.Instance);
        Parser.RegisterParsable(m_levelManager);

        // OnFirstRun is called by the save system on a first run, which triggers the device
        // benchmark and quality setup.
        SaveManager.OnFirstRun += OnFirstRun;

        // Load save types
        SaveManager.RegisterSaveType<bool>(new SaveTypeBool());
        SaveManager.RegisterSaveType<Vector2>(new SaveTypeVector2());
        SaveManager.RegisterSaveType<Vector3>(new SaveTypeVector3());
        SaveManager.RegisterSaveType<Color>(new SaveTypeColor());
        SaveManager.RegisterSaveType<Rect>(new SaveTypeRect());
        SaveManager.RegisterSaveType<JSONObject>(new SaveTypeJSON());

        SaveManager.RegisterSavable(Singleton<MissionManager>.Instance);
        SaveManager.RegisterSavable(Singleton<StatsManager>.Instance);
        SaveManager.RegisterSavable(m_eventManager);
        SaveManager.RegisterSavable(Singleton<InventoryManager>.Instance);
        SaveManager.RegisterSavable(m_socialManager);
        SaveManager.RegisterSavable(Singleton<PlayerOptions>.Instance);
        SaveManager.RegisterSavable(m_levelManager);

        // Everything registered above must be in place before this load runs, and nothing below
        // runs until it completes.
        yield return StartCoroutine(SaveManager.Load());

        // NOTE: Always init messaging service after save files are loaded and we have an ID
        SaveManager.InitCloud();

        m_isLoaded = true;
        // Shows the splash screens, then loads the first scene; the menu playlist starts unless
        // the UI is on the results screen.
        m_uiController.SetState(UIController.State.SplashScreens);
        ReturnToMenu();
    }

    private void OnFirstRun()
    {
        // IMPORTANT: Call this to have the device bench mark get run for the first time.
        m_deviceRating.DetectScore();
        // Cached as text in PlayerPrefs under "cacheQuality" and applied straight away.
        int qlevel = GetQualitySetting();

        PlayerPrefs.SetString("cacheQuality", qlevel + string.Empty);
        QualitySettings.SetQualityLevel(qlevel);
    }

    #region InFirstRun Quality Setting
    /// <summary>
    /// Returns the index of the first band above the score, or the band count if the score passes
    /// them all. With bands 100, 200 and 300, a score of 150 gives 1 and a score of 350 gives 3.
    /// Fewer than two bands always gives 0.
    /// </summary>
    private int GetQualitySetting()
    {
        float score = DeviceRating.AverageScore;
        if (m_qualityBands.Length > 1)
        {
            for (int index = 0; index < m_qualityBands.Length; index++)
            {
                if (score < m_qualityBands[index])
                {
                    return index;
                }
            }
            return m_qualityBands.Length;
        }
        else
        {
            Debug.Log("Auto Quality: Quality band array set to 0, auto quality will not run. Setting quality to 0.");
            return 0;
        }
    }
    #endregion

    private void StageLoaded()
    {
        m_uiController.HUD.SetUpStageStart();
    }









    internal void ReleasePlayer(bool save = false)
    {
        if (m_player != null)
        {
            if (save)
            {
                m_levelManager.SavePlayerData();
            }
            // Destroyed immediately so no later code in the same frame sees the old player.
            DestroyImmediate(m_player.gameObject);
        }
    }

    private void Update()
    {
        if (!IsLoaded)
        {
            return;
        }
        // Both checks can fire in one frame, so listeners may get the event twice when the aspect
        // ratio and the orientation change together.
        float tmpAspectRatio = Screen.width / (float)Screen.height;
        if (m_aspectRatio != tmpAspectRatio)
        {
            m_aspectRatio = tmpAspectRatio;
            if (AspectRatioChangedEvent != null)
            {
                AspectRatioChangedEvent();
            }
        }
        if (m_orientation != Screen.orientation)
        {
            m_orientation = Screen.orientation;
            if (AspectRatioChangedEvent != null)
            {
                AspectRatioChangedEvent();
            }
        }

        UpdateSmoke();
    }
    internal void StartNewLife()
    {
        if (OnStartNewLife != null)
        {
            OnStartNewLife();
        }
    }

    private void FixedUpdate()
    {
        if (!IsLoaded)
        {
            return;
        }
    }

    internal void ReturnToMenu()
    {
        m_uiController.HUD.DeregisterMissionCallbacks();
        UnityEngine.SceneManagement.SceneManager.LoadScene((string)m_firstScene);
        if (UIController.CurrentState != UIController.State.Results)
        {
            MasterAudio.TriggerPlaylistClip("Menu");
        }
    }

    private void UpdateSmoke()
    {
        if (m_smokePositions.Count > 0)
        {
            m_sharedGunSmoke.transform.position = m_smokePositions[UnityEngine.Random.Range(0, m_smokePositions.Count)];
            m_sharedGunSmoke.Play();
            m_smokePositions.Clear();
        }
    }

    public void OpenSpecialURL(string specialUrl, string backupURL)
    {
        StartCoroutine(OpenSpecialURLInternal(specialUrl, backupURL));
    }

    private int m_leftAppCount = 0;
    /// <summary>
    /// Counts pause calls so OpenSpecialURLInternal can tell whether opening a link sent the app to
    /// the background.
    /// </summary>
    private void OnApplicationPause()
    {
        ++m_leftAppCount;
    }
    /// <summary>
    /// Tries the special link first; if no pause arrives within one second of scaled time, the
    /// backup link is opened instead.
    /// </summary>
    IEnumerator OpenSpecialURLInternal(string specialUrl, string backupURL)
    {
        int oldLeftAppCount = m_leftAppCount;
        Application.OpenURL(specialUrl);
        yield return new WaitForSeconds(1);
        if (m_leftAppCount <= oldLeftAppCount)
        {
            Application.OpenURL(backupURL);
        }
    }

    private void OnApplicationQuit()
    {
        // The save on quit is skipped once achievements have been reset.
        if (!SocialManager.HasResetAchievements)
        {
            // NOTE: Save before app quits.
            SaveManager.Save();
        }
    }

    internal void AddSharedSmoke(Vector3 position)
    {
        m_smokePositions.Add(position);
    }

    public void OnApplicationFocus(bool focus)
    {
        if (MasterAudio.IsWarming || (Singleton<Game>.InstanceNoCreate == null) || !MasterAudio.OnlyPlaylistController.ControllerIsReady)
        {
            return;
        }
    }
}
