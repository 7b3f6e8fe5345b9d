/*
 * Tracks the current act, stage and level, and moves play between level scenes. LoadStage clears
 * the level cache and loads the stage's first level. Each scene is loaded once by LoadScene. Its
 * Level is kept inactive in m_loadedLevels as a template, and an Instantiate copy becomes
 * m_currentLevel through SetUpLevel. On a level change, the public LoadLevel replaces the cached
 * entry of the level being left with the live copy, so a revisited level resumes as it was left.
 * Parse answers hashed text queries about stages and scores, and Save and Load persist per-act
 * progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using GameAnalyticsSDK;
using Parse_;
using I2.Loc;
using InControl;
using DarkTonic.MasterAudio;
using Chronos;
using HeavyDutyInspector;

public class LevelManager : MonoBehaviour, Parsable, Savable {
	private Act m_currentAct;
	private Stage m_currentStage;
	private Level m_currentLevel;
	
	/// <summary>
	/// These serialized bools are never read in this class; each only carries a Button attribute
	/// naming one of the inspector methods declared further down.
	/// </summary>
	[SerializeField]
	[Button("Update Scenes", "UpdateScenes", true)]
	private bool buttonHidden;
	
	[Button("Act0 Scenes Only", "Act0ScenesOnly", true)]
	[SerializeField]
	private bool buttonHidden2;
	
	[Button("Find Missing Scenes", "FindMissingScenes", true)]
	[SerializeField]
	private bool buttonFindHidden;
	
	[SerializeField]
	[Button("Sort Act 0 Stages", "SortStages", true)]
	private bool sortStageHidden;

	[SerializeField]
	[Button("Check Act 0", "CheckAct0", true)]
	private bool checkAct0Hidden;

	// Level Loading
	[SerializeField]
	private List<Act> m_acts							= new List<Act>();
	/// <summary>
	/// Keyed by short scene name (no folder, no ".unity"), holding the inactive Level that new
	/// copies are instantiated from; cleared at every stage start and in UnloadStage.
	/// </summary>
	private Dictionary<string, Level> m_loadedLevels	= new Dictionary<string, Level>();
	private int m_previousStageIndex;
	private int m_previousActIndex;
	/// <summary>
	/// Holds a short scene name, not a full path; empty means no level, which the accessors below
	/// report as "StageSelect".
	/// </summary>
	private string m_currentLevelScenePath				= string.Empty;
	private string m_previousLevelScenePath				= string.Empty;

	/// <summary>
	/// Hash codes of the query words that Parse compares against Parser.ParseTokenHash, filled once
	/// in Awake.
	/// </summary>
	private int stageNameHash;
	private int enemiesAliveHash;
	private int scoreHash;
	private int stageCompleteHash;
	private int stageDescriptionHash;
	private int totalPerfectsHash;
	private int totalTimeHash;

	/// <summary>
	/// stageNameHashes[i] hashes "Stage" + (i + 1) and actNameHashes[i] hashes "Act" + (i + 1), so
	/// query names count from one while indices count from zero.
	/// </summary>
	private int[] stageNameHashes;
	private int[] actNameHashes;

	// Loading
	private Player.PlayerLevelSave		m_playerLevelSave;
	/// <summary>
	/// Non-null while a LoadScene coroutine runs; the private LoadLevel starts no new scene load
	/// until LoadScene sets it back to null.
	/// </summary>
	private IEnumerator			m_loadingHandle;
	private bool				m_isInitialisingLevel;
	/// <summary>
	/// Set by LoadStage and cleared at the end of SetUpLevel, which uses it to fire the stage-load
	/// event and choose stage-start music.
	/// </summary>
	private bool				m_loadingStage;
	private bool				m_sceneLoading;

	// Events
	public event Action			OnLevelLoadComplete;
	public event Action			OnStageLoaded;

	// Accessors
	public Act					CurrentAct				{ get { return m_currentAct; } }
	public Stage				CurrentStage			{ get { return m_currentStage; } }
	public Level				CurrentLevel			{ get { return m_currentLevel; } }
	public bool					IsLoadingLevel			{ get { return m_isInitialisingLevel; } }
	/// <summary>
	/// Each level path of the current stage is cut to its short name (e.g. "Levels/A.unity" becomes
	/// "A") and compared with the stored name; -1 when there is no stage or no match.
	/// </summary>
	public int					CurrentLevelIdx() {
		if (CurrentStage == null) {
			return -1;
		}

		for (int i = 0; i < CurrentStage.LevelCount; i++) {

			string currentName = LevelScenePathShort(CurrentStage.GetLevelPath(i));
			if (currentName == m_currentLevelScenePath) {
				return i;
			}
		}

		return -1;
	}
	public string				CurrentLevelScenePath	{ get { return m_currentLevelScenePath == string.Empty ? "StageSelect" : m_currentLevelScenePath; } }
	public int					ActCount				{ get { return m_acts.Count; } }
	public ReadOnlyCollection<Act> Acts					{ get { return m_acts.AsReadOnly(); } }
	public string				PreviousLevelScenePath	{ get { return m_previousLevelScenePath == string.Empty ? "StageSelect" : m_previousLevelScenePath; } }
	public int					PreviousStageIndex		{ get { return m_previousStageIndex; } }
	public int					PreviousActIndex		{ get { return m_previousActIndex; } }

	// Parseable
	public string ParseId { get { return "LevelManager"; } }
	public Act GetAct(int idx) {
		if (idx < 0 || idx >= ActCount) {
			return null;
		}

		return m_acts[idx];
	}

	/// <summary>
	/// Example: two acts of 3 and 8 stages give two act hashes and eight stage hashes; sizing by
	/// the largest act lets any act's stage index be looked up.
	/// </summary>
	private void Awake() {

		actNameHashes = new int[m_acts.Count];
		int biggestAct = 0;
		for (int i = 0; i < m_acts.Count; ++i) {
			actNameHashes[i] = ("Act" + (i + 1)).GetHashCode();
			Act act = m_acts[i];
			if (act.StageCount > biggestAct) {
				biggestAct = act.StageCount;
			}
		}

		stageNameHashes = new int[biggestAct];
		for (int i = 0; i < biggestAct; ++i) {
			stageNameHashes[i] = ("Stage" + (i + 1)).GetHashCode();
		}

		stageNameHash = ("StageName").GetHashCode();
		enemiesAliveHash = ("EnemiesAlive").GetHashCode();
		scoreHash = ("Score").GetHashCode();
		stageCompleteHash = ("StageComplete").GetHashCode();
		stageDescriptionHash = ("StageDescription").GetHashCode();
		totalTimeHash = "TotalTime".GetHashCode();
		totalPerfectsHash = "TotalPerfects".GetHashCode();
	}

	//
	// Loading
	//
	public void LoadAct(int idx) {
		// An out-of-range index leaves the current act unchanged; a valid one is also recorded as
		// the previous act for saving.
		if (idx < 0 || idx >= ActCount) {
			return;
		}

		m_previousActIndex = idx;

		m_currentAct = m_acts[idx];
	}

	public void LoadNextStage()
	{
		int next = NextStageIdx();

		if (next == -1)
		{
			return;
		}

		LoadStage(next);
	}

	private string LevelScenePathShort(string path) {
		return path.Split('/').Last().Replace(".unity", string.Empty);
	}

	/// <summary>
	/// Needs an act chosen by LoadAct first; without one, or with an index outside that act,
	/// nothing loads.
	/// </summary>
	public void LoadStage(int idx, int levelOverride = -1) {
		if (m_currentAct == null) {
			return;
		}

		if (idx < 0 || idx >= m_currentAct.StageCount) {
			return;
		}

		LoadStage(m_currentAct.GetStage(idx), levelOverride);
	}

	public void LoadStage(Stage stage, int levelOverride) {
		if (stage == null) {
			return;
		}

		// Cleared by SetUpLevel, so the level set up as a result of this call fires its stage-load
		// event.
		m_loadingStage = true;

		// Reset stats for this stage
		Singleton<StatsManager>.Instance.ResetStage();
		m_currentStage = stage;

		// Mission Setup
		ReadOnlyCollection<MissionID> opMissions = m_currentStage.OptionalMissions;
		for (int i = 0; i < opMissions.Count; i++)
			Singleton<MissionManager>.Instance.SetMission(opMissions[i], true);

		// Clear currently loaded levels
		m_loadedLevels.Clear();

		// Load this stage
		LoadFirstLevel(levelOverride);

		// When the first level loads asynchronously, this event fires before SetUpLevel has run
		// for it, so CurrentLevel may still be the old level.
		if (OnStageLoaded != null) {
			OnStageLoaded();
		}

		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Stage" + Singleton<Game>.Instance.LevelManager.CurrentStageIdx());

		m_previousStageIndex = CurrentStageIdx();
	}


	// Give one of these to the stage
	public void LoadFirstLevel(int levelOverride) {
		if (m_currentStage == null) {
			return;
		}

		// A negative override, including the default -1, selects level 0.
		if (levelOverride < 0) {
			levelOverride = 0;
		}

		Player.ResetDeathStatus();

		// First level
		LoadLevel(LevelScenePathShort(m_currentStage.GetLevelPath(levelOverride)), false, false);
	}

	/// <summary>
	/// Returns false only for a null or empty path, and true otherwise, even while the new scene is
	/// still loading.
	/// </summary>
	public bool LoadLevel(string path) {
		if (path == null || path == string.Empty) {
			return false;
		}

		Singleton<Game>.Instance.UIController.HUD.ArrowHelper.ResetArrows();
		Singleton<Game>.Instance.UIController.HideDialog();

		// Remove the old level
		m_previousLevelScenePath = m_currentLevelScenePath;
		// Only when the level being left is cached, its template is destroyed. The live copy,
		// minus the "(Clone)" suffix Instantiate added, takes the template's place.
		if (m_loadedLevels.ContainsKey(m_previousLevelScenePath)) {
			// Destroy it
			Destroy(m_loadedLevels[m_previousLevelScenePath].gameObject);
			// Chop off the (clone)
			m_currentLevel.name = m_currentLevel.name.Substring(0, m_currentLevel.name.LastIndexOf("(Clone)"));

			// Reset the clocks and timescale so the next level doesn't have missed timeline controllers
			foreach (GlobalClock c in Timekeeper.instance.clocks) {
				// Unpausing every global clock and restoring local time scale 1 keeps the cached
				// level from carrying a paused or slowed clock into its next use.
				c.paused = false;
				c.localTimeScale = 1.0f;
				c.ComputeTimeScale();
			}
			Timeline[] timelines = m_currentLevel.GetComponentsInChildren<Timeline>();
			foreach (Timeline t in timelines) {
				t.ForceSyncTimeScale();
			}

			m_loadedLevels[m_previousLevelScenePath] = m_currentLevel;
		}

		System.GC.Collect();

		// Save and update mission information
		Singleton<StatsManager>.Instance.AccumulateStage();

		// Cached on every level change; Restart calls RestoreMissionsState to return to it.
		Singleton<MissionManager>.Instance.CacheMissionsState();

		m_currentLevel.StaleSemiPermanents();

		// Load the next level
		m_isInitialisingLevel = true;

		// Kill all enemies that can exist between levels.
		m_currentLevel.DestroyRuntimeCreations();

		LoadLevel(path, true, false);
		// If the scene is still loading asynchronously, SetUpLevel clears this flag once the
		// level is ready.
		if (m_loadingHandle == null) {
			m_isInitialisingLevel = false;
		}

		return true;
	}

	public void SavePlayerData() {
		if (Singleton<Game>.Instance.Player != null) {
			m_playerLevelSave = Singleton<Game>.Instance.Player.OnLevelExit();
		}
	}

	/// <summary>
	/// Used for a stage start (additive false), a level change (additive true) and Restart (reload
	/// true). A cached scene is copied and set up at once. Otherwise LoadScene loads it, and
	/// missions stay locked until it finishes.
	/// </summary>
	private void LoadLevel(string levelScene, bool additive, bool reload) {
		// Stop blockages while loading level
		m_isInitialisingLevel = true;

		//Save whenever moving between levels.
		SaveManager.Save();

		Singleton<MissionManager>.Instance.CurrentLocation = Mission.Location.Loading;

		// Reset stats for this level
		Singleton<StatsManager>.Instance.ResetLevel();

		// Stop input from vibrating
		InputManager.ActiveDevice.StopVibration();

		// The save, stat reset and vibration stop above still happen while a load is running; only
		// the scene switch is skipped.
		if (m_loadingHandle != null) {
			return;
		}

		if (additive) {
			CurrentLevel.gameObject.SetActive(false);
		}

		// Save this so the next level can load us again
		m_currentLevelScenePath = levelScene;

		// Stop SFX so we don't hear state loops
		MasterAudio.StopBus("SFX");
		MasterAudio.StopBus("EnemyVO");
		MasterAudio.StopBus("UI");

		// If the scene has previously been loaded, recreate it upon loading
		if (m_loadedLevels.ContainsKey(m_currentLevelScenePath) &&
			m_loadedLevels[m_currentLevelScenePath] != null) {

			// Making the cached level's scene active first means Instantiate places the copy in
			// that scene.
			SceneManager.SetActiveScene(m_loadedLevels[m_currentLevelScenePath].gameObject.scene);

			Level cachedCopy = GameObject.Instantiate(m_loadedLevels[m_currentLevelScenePath]);
			// The cached template is inactive, so its copy starts inactive too and must be
			// switched on.
			cachedCopy.gameObject.SetActive(true);

			Singleton<StatsManager>.Instance.ResetLevel();

			SetUpLevel(cachedCopy, reload);
		} else {
			Singleton<MissionManager>.Instance.Lock();
			// Load scene
			m_loadingHandle = LoadScene(m_currentLevelScenePath, additive);
			StartCoroutine(m_loadingHandle);

			Singleton<StatsManager>.Instance.ResetLevel();
		}
	}

	/// <summary>
	/// Returns a float, a string or null when nothing matches. With more than three tokens, token 1
	/// picks Score or StageComplete and tokens 2 and 3 name an act and stage: Act1 and Stage2 mean
	/// m_acts[0] and its stage 1. With two or three tokens, token 1 alone picks a current-state
	/// value.
	/// </summary>
	public object Parse() {
		object returnInformation = null;

		if (Parser.ParseTokenCount() > 3) {
			if (Parser.ParseTokenHash(1) == scoreHash) {
				for (int i = 0; i < m_acts.Count; ++i) {
					if (Parser.ParseTokenHash(2) == actNameHashes[i]) {
						Act act = m_acts[i];

						for (int j = 0; j < act.StageCount; ++j) {
							if (Parser.ParseTokenHash(3) == stageNameHashes[j]) {
								// PlayerPrefs.GetFloat returns 0 for a key never written.
								return PlayerPrefs.GetFloat("Score" + act.Name + act.GetStage(j).ID);
							}
						}
						// Breaking after the matching act ends the search even when no stage token
						// matched, leaving the null result.
						break;
					}
				}
			} else if (Parser.ParseTokenHash(1) == stageCompleteHash) {
				for (int i = 0; i < m_acts.Count; ++i) {
					if (Parser.ParseTokenHash(2) == actNameHashes[i]) {
						Act act = m_acts[i];

						for (int j = 0; j < act.StageCount; ++j) {
							if (Parser.ParseTokenHash(3) == stageNameHashes[j]) {
								Stage stage = act.GetStage(j);

								if (stage != null) {
									return stage.IsCompleted ? 1f : 0f;
								}
							}
						}
						break;
					}
				}
			}
		} else if (Parser.ParseTokenCount() > 1) {
			if (Parser.ParseTokenHash(1) == enemiesAliveHash) {
				return (float)m_currentLevel.LiveEnemies.Count;
			} else if (Parser.ParseTokenHash(1) == stageNameHash) {
				return (m_currentStage == null) ? string.Empty : m_currentStage.Name;
			} else if (Parser.ParseTokenHash(1) == stageDescriptionHash) {
				return (m_currentStage == null) ? string.Empty : m_currentStage.Description;
			} else if (Parser.ParseTokenHash(1) == stageCompleteHash) {
				// In this shorter form, StageComplete means the results screen is showing, not the
				// saved completion flag.
				return (Singleton<Game>.Instance.UIController.CurrentState == UIController.State.Results) ? 1f : 0f;
			} else if (Parser.ParseTokenHash(1) == totalPerfectsHash) {

				// Example: three completed stages with best deaths 0, 2 and 0 give 2.
				float perfectCount = 0;

				Act firstAct = m_acts[0];
				for (int stageIter = 0; stageIter < firstAct.StageCount; stageIter++) {
					Stage tempStage = firstAct.GetStage(stageIter);
					if (tempStage == null) {
						continue;
					}

					if (tempStage.IsCompleted && tempStage.BestDeaths == 0) {
						perfectCount++;
					}
				}

				return perfectCount;
			} else if (Parser.ParseTokenHash(1) == totalTimeHash) {
				// Only act 0 is summed, and only completed stages, since an uncompleted stage's
				// BestTime can still be its float.MaxValue default.
				float timeCount = 0;

				for (int stageIter = 0; stageIter < Singleton<Game>.Instance.LevelManager.GetAct(0).StageCount; stageIter++)
				{
					Stage stage = Singleton<Game>.Instance.LevelManager.GetAct(0).GetStage(stageIter);
					if (stage.IsCompleted)
					{
						timeCount += stage.BestTime;
					}
				}

				return timeCount;
			}
		}

		return returnInformation;
	}

	/// <summary>
	/// Checks the StageComplete query layout in order (token count, token 1, act in token 2, stage
	/// in token 3) and names the first position that fails, or "Unknown" when all match.
	/// </summary>
	public string ParseError() {
		if (Parser.ParseTokenCount() <= 3)
			return "Token Count";
		

		int hash = Parser.ParseTokenHash(1);
		if (hash != stageCompleteHash) {
			return "Token 1";
		}

		Act foundAct = null;
		hash = Parser.ParseTokenHash(2);
		if (hash != stageCompleteHash) {
			bool actFound = false;
			for (int i = 0; i < m_acts.Count; ++i) {
				if (Parser.ParseTokenHash(2) == actNameHashes[i]) {
					foundAct = m_acts[i];
					actFound = true;
					break;
				}
			}
			if (!actFound) {
				return "Token 2";
			}
		}

		hash = Parser.ParseTokenHash(3);
		if (hash != stageCompleteHash) {
			bool stageFound = false;
			for (int j = 0; j < foundAct.StageCount; ++j) {
				if (Parser.ParseTokenHash(3) == stageNameHashes[j]) {
					Stage stage = foundAct.GetStage(j);

					if (stage != null) {
						stageFound = true;
						break;
					}
				}
			}
			if (!stageFound) {
				return "Token 3";
			}
		}
		return "Unknown";
	}

	// Scene loading
	private IEnumerator LoadScene(string levelScene, bool additive) {
		// Remove any directories incase the designer lazied on the levelscene string
		if (levelScene.Contains("/")) {
			// Example: "Levels/A.unity" becomes "A" after both steps, the name SceneManager loads
			// by and the m_loadedLevels key.
			levelScene = levelScene.Substring(levelScene.LastIndexOf("/") + 1);
		}

		if (levelScene.Contains(".unity")) {
			levelScene = levelScene.Remove(levelScene.IndexOf(".unity"));
		}

		m_sceneLoading = true;
		// Removing before adding keeps the handler registered once across repeated loads.
		SceneManager.sceneLoaded -= OnSceneLoaded;
		SceneManager.sceneLoaded += OnSceneLoaded;

		yield return SceneManager.LoadSceneAsync(levelScene, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);

		// Wait for OnSceneLoaded to trigger
		while (m_sceneLoading) {
			yield return null;
		}

		Level[] levelsLoaded = FindObjectsOfType<Level>();
		// SingleOrDefault gives null with no match and throws if several Levels sit in that scene.
		Level level = levelsLoaded.SingleOrDefault(lev => lev.gameObject.scene.name == levelScene);

		// Save the level
		if (!m_loadedLevels.ContainsKey(levelScene)) {
			m_loadedLevels.Add(levelScene, level);
		} else {
			m_loadedLevels[levelScene] = level;
		}

		// The loaded Level itself becomes the inactive template under its scene name; play happens
		// on the copy made below.
		m_loadedLevels[levelScene].gameObject.SetActive(false);
		m_loadedLevels[levelScene].name = (m_loadedLevels[levelScene].gameObject.scene.name);

		SceneManager.SetActiveScene(m_loadedLevels[levelScene].gameObject.scene);

		Singleton<MissionManager>.Instance.Unlock();

		Level copy = GameObject.Instantiate(m_loadedLevels[levelScene]);
		SetUpLevel(copy, false);
		// Cleared only after SetUpLevel, so a load requested from a load event is still refused.
		m_loadingHandle = null;
	}

	private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode loadMode) {
		m_sceneLoading = false;
	}

	private void SetUpLevel(Level levelCopy, bool reload) {
		m_currentLevel = levelCopy;

		m_currentLevel.gameObject.SetActive(true);
		m_currentLevel.SetUpLists(reload);

		Singleton<StatsManager>.Instance.GetStatTimer("PlayerTime").TimeId = "Player";
		Singleton<StatsManager>.Instance.GetStatTimer("PlayerTime").IsActive = true;

		if (OnLevelLoadComplete != null) {
			OnLevelLoadComplete();
		}

		// This makes sure level settings are done before objects can reference these values; Load triggers
		m_currentLevel.m_onLevelLoad.Invoke();
		// The visit count is read before it is increased below, so m_onFirstTimeLoad fires only
		// while this scene's count is still zero or less.
		if (Singleton<StatsManager>.Instance.GetStat("LevelVisited" + LevelScenePathShort(m_currentLevelScenePath)).StagePersistent.Current <= 0) {
			m_currentLevel.m_onFirstTimeLoad.Invoke();
		}

		if (m_loadingStage) {
			m_currentLevel.m_onStageLoad.Invoke();
		}

		// m_playerLevelSave comes from SavePlayerData and is null after UnloadStage.
		Singleton<Game>.Instance.Player.OnLevelLoad(m_playerLevelSave);

		Timekeeper.instance.Clock("Root").paused = false;
		Singleton<Game>.Instance.UIController.FadeTo(1.0f, 0.0f, 0.25f, null, true);

		Singleton<StatsManager>.Instance.GetStat("LevelVisited" + LevelScenePathShort(m_currentLevelScenePath)).IncreaseStat(1.0f);

		// Music changes only when the level wants a song other than the one playing. At a stage
		// start, stages 0 and 6 play the level's song, or stop the playlist if it names none. Any
		// other stage plays "Elevator". Within a stage, a non-empty song is triggered directly.
		if (m_currentLevel.DesiredMusic != MasterAudio.OnlyPlaylistController.CurrentPlaylistSongID) {
			if (m_loadingStage) {
				if (CurrentStageIdx() == 0 || CurrentStageIdx() == 6) {
					if (string.CompareOrdinal(m_currentLevel.DesiredMusic, string.Empty) != 0) {
						MasterAudio.ChangePlaylistByName("Master Playlist");
						MasterAudio.TriggerPlaylistClip(m_currentLevel.DesiredMusic);
					} else {
						MasterAudio.OnlyPlaylistController.StopPlaylist(false);
					}
				} else {
					if (MasterAudio.OnlyPlaylistController.CurrentPlaylistSongID != "Elevator") {
						MasterAudio.ChangePlaylistByName("Master Playlist");
						MasterAudio.TriggerPlaylistClip("Elevator");
					}
				}
			} else {
				if (string.CompareOrdinal(m_currentLevel.DesiredMusic, string.Empty) != 0) {
					MasterAudio.TriggerPlaylistClip(m_currentLevel.DesiredMusic);
				}
			}
		}

		m_loadingStage = false;
		m_isInitialisingLevel = false;
	}

	// Give one of these to the stage
	public void UnloadStage() {
		// Destroys every cached level with its runtime creations, saves, returns to the menu and
		// cancels missions, then empties the paths so the accessors report "StageSelect".
		Singleton<MissionManager>.Instance.CurrentLocation = Mission.Location.Loading;

		InputManager.ActiveDevice.StopVibration();

		MasterAudio.StopBus("SFX");
		MasterAudio.StopBus("EnemyVO");

		// Dropped so the next stage does not restore player state saved in this one.
		m_playerLevelSave = null;

		m_isInitialisingLevel = true;

		// Remove the old level
		foreach (KeyValuePair<string, Level> entry in m_loadedLevels) {
			if (entry.Value != null) {

				entry.Value.DestroyRuntimeCreations();

				// Receives the Level's GameObject; the whole cache is then cleared below.
				GameObject.DestroyImmediate(entry.Value.gameObject);
			}
		}

		SaveManager.Save();

		// Return to the menu
		Singleton<Game>.Instance.ReturnToMenu();
		Singleton<MissionManager>.Instance.CancelMissions();
		
		m_currentLevelScenePath = string.Empty;
		m_previousLevelScenePath = string.Empty;

		m_loadedLevels.Clear();
		m_isInitialisingLevel = false;

		AudioLowPassFilter lowPass = Singleton<Game>.Instance.Camera.LowPass;
		if (lowPass != null) {
			lowPass.enabled = false;
		}
	}

	/// <summary>
	/// Restores the mission state last cached by CacheMissionsState, destroys the live copy and
	/// reloads the same scene name with reload true, copying the cached entry when one exists.
	/// </summary>
	public void Restart() {
		Singleton<MissionManager>.Instance.CurrentLocation = Mission.Location.Loading;


		// Load the next level
		m_currentLevel.ResetSemiPermanents();
		m_isInitialisingLevel = true;

		// kill all the things
		m_currentLevel.DestroyRuntimeCreations();

		Singleton<Game>.Instance.UIController.HUD.ArrowHelper.ResetArrows();

		Singleton<MissionManager>.Instance.RestoreMissionsState();

		GameObject.Destroy(m_currentLevel.gameObject);

		System.GC.Collect();

		LoadLevel(m_currentLevelScenePath, true, true);

		m_isInitialisingLevel = false;
	}

	private void UpdateScenes() {
	}

	private void Act0ScenesOnly() {
	}

	public void FindMissingScenes() {
	}

	public void SortStages() {
	}

	public void CheckAct0() {
	}

	/// <summary>
	/// Returns the index of the current stage asssuming it's in that act. If not, return -1
	/// </summary>
	public int CurrentStageIdx() {
	
		// Compares stages by reference within CurrentAct, which must be set.
		int stageIdx = -1;
	
		for (int stageIter = 0; stageIter < CurrentAct.StageCount; stageIter++) {
			if (CurrentAct.GetStage(stageIter) == m_currentStage) {
				stageIdx = stageIter;
				break;
			}
		}
		
		return (stageIdx > -1) ? stageIdx : -1;
	}

	/// <summary>
	/// Example: in an act of 5 stages, index 4 gives 5, which is out of range, so -1; index 2 gives
	/// 3.
	/// </summary>
	public int NextStageIdx() {
		int idx = CurrentStageIdx();

		if (idx == -1) {
			return -1;
		}

		idx += 1; // use the next stage
		if (idx >= CurrentAct.StageCount) {
			return -1;
		} 

		return (idx >= 0 && idx < CurrentAct.StageCount) ? idx : -1;
	}

	public void UnlockNextStage() {
		int idx = NextStageIdx();

		if (idx == -1) {
			return;
		}

		CurrentAct.GetStage(idx).IsLocked = false;
	}

	/// <summary>
	/// Each act is stored under "Act" + its zero-based position, e.g. "Act0", unlike the one-based
	/// names Parse accepts.
	/// </summary>
	public void Save(ref JSONObject data) {
		JSONObject actData = new JSONObject();
		int id = 0;
		foreach (Act act in m_acts) {
			actData.AddField("Act" + id, act.Save());
			id++;
		}
		data.AddField("acts", actData);

		data.AddField("prevStage", m_previousStageIndex);
		data.AddField("prevAct", m_previousActIndex);
	}

	/// <summary>
	/// Saved entries are matched to acts by position, and missing fields keep current values. The
	/// first stage of the first act is unlocked after every load, whatever the data says.
	/// </summary>
	public void Load(JSONObject data) {
		if (data.HasField("acts")) {
			JSONObject actData = data.GetField("acts");
			int id = 0;
			foreach (Act act in m_acts) {
				if (actData.HasField("Act" + id)) {
					act.Load(actData.GetField("Act" + id));
				}
				id++;
			}
		}

		if (data.HasField("prevStage")) {
			m_previousStageIndex = data.GetField("prevStage").AsInt;
		}

		if (data.HasField("prevAct")) {
			m_previousActIndex = data.GetField("prevAct").AsInt;
		}

		m_acts[0].FirstStage.IsLocked = false;
	}

	/// <summary>
	/// Touches only the first act: its first stage open, the rest locked, previous stage index 0.
	/// The result is then written through Save.
	/// </summary>
	public void ResetSave(ref JSONObject data) {
		m_acts[0].FirstStage.IsLocked = false;

		for (int i = 1; i < m_acts[0].StageCount; ++i) {
			m_acts[0].GetStage(i).IsLocked = true;
		}

		m_previousStageIndex = 0;
		Save(ref data);
	}

	public string SaveId() {
		return "LevelManager";
	}
}
