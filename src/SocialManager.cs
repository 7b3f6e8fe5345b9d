using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// The game's achievements. It makes the SteamManager the active social platform when Steam runs,
/// unlocks each achievement once its progress check passes, reports it to the platform and saves
/// it. Resetting them clears them on the platform too and sets HasResetAchievements, after which
/// nothing more unlocks and the game skips its save on quit.
/// </summary>
public class SocialManager : MonoBehaviour, Savable
{
	[SerializeField]
	private Achievement[] m_achievements = new Achievement[0];

	public static bool HasResetAchievements { get; private set; }

	public int AchievementCount { get { return m_achievements.Length; } }

	public Achievement GetAchievementAt(int index)
	{
		return m_achievements[index];
	}

	private void Awake()
	{
		foreach (Achievement achievement in m_achievements)
		{
			achievement.m_progress.Init();
		}
		if (Social.Active == null && SteamManager.Initialized)
		{
			Social.Active = SteamManager.Instance;
		}
		if (Social.localUser != null && Social.localUser.authenticated)
		{
			OnAuthenticated(true);
		}
		else if (Social.localUser != null)
		{
			Social.localUser.Authenticate(OnAuthenticated);
		}
	}

	private void OnAuthenticated(bool success)
	{
		// The platform marks each achievement it has already unlocked as passed.
		if (success)
		{
			Social.Active.LoadAchievements(achievements => Debug.Log("Achievements loaded: " + achievements.Length));
		}
	}

	private void Update()
	{
		Game game = Singleton<Game>.InstanceNoCreate;
		if (HasResetAchievements || game == null || !game.IsLoaded)
		{
			return;
		}
		foreach (Achievement achievement in m_achievements)
		{
			if (!achievement.Passed)
			{
				achievement.m_progress.Check();
				if (achievement.m_progress.Passed)
				{
					Unlock(achievement);
				}
			}
		}
	}

	private void Unlock(Achievement achievement)
	{
		achievement.Passed = true;
		IAchievement report = Social.CreateAchievement();
		if (report != null)
		{
			report.id = achievement.m_id;
			report.percentCompleted = 100.0;
		}
	}

	public void ResetAchievements()
	{
		HasResetAchievements = true;
		foreach (Achievement achievement in m_achievements)
		{
			achievement.Passed = false;
		}
		SteamManager steam = Social.Active as SteamManager;
		if (steam != null)
		{
			steam.ResetAllAchievements(success => Debug.Log("Achievements reset: " + success));
		}
	}

	public void Save(ref JSONObject data)
	{
		foreach (Achievement achievement in m_achievements)
		{
			data.AddField(achievement.m_id, achievement.Passed);
		}
		SteamManager steam = Social.Active as SteamManager;
		if (steam != null)
		{
			steam.StoreAchievementStats();
		}
	}

	public void Load(JSONObject data)
	{
		foreach (Achievement achievement in m_achievements)
		{
			// One unlocked while the platform was away is reported to it now.
			if (data.HasField(achievement.m_id) && data.GetField(achievement.m_id).AsBool && !achievement.Passed)
			{
				Unlock(achievement);
			}
		}
	}

	public void ResetSave(ref JSONObject data)
	{
		foreach (Achievement achievement in m_achievements)
		{
			achievement.Passed = false;
		}
		Save(ref data);
	}

	public string SaveId()
	{
		return "SocialManager";
	}
}
