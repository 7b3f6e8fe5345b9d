using System.IO;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>The jobs of saves, queries, achievements, first run and analytics, each run from boot/jobs as a player would.</summary>
public class SaveJobsTests
{
    static Stage Stage1 { get { return Game.Instance.LevelManager.GetAct(0).GetStage(0); } }

    [Fact]
    public void ProgressIsSavedAndTheNextStartLoadsIt()
    {
        var run = new BootRun().RunFile("jobs/save-progress.txt");
        string save = Path.Combine(run.DataPath, "save.json");
        string saved = File.ReadAllText(save);
        Assert.True(Stage1.IsCompleted);
        Assert.Matches("Attack=[^;]*K:F[,;]", saved);
        Assert.Contains("\"sfx\":0.9,", saved);
        float best = Stage1.BestTime;

        // The next start loads everything: saving it again gives the same file.
        run.Start();
        Assert.True(Stage1.IsCompleted);
        Assert.Equal(best, Stage1.BestTime);
        // No optional mission was done, and none reads as done after loading.
        Assert.Empty(Stage1.CompletedOptionalMissions);
        Assert.Equal(0.9f, DarkTonic.MasterAudio.MasterAudio.GrabBusByName("SFX").volume, 3);
        SaveManager.Save();
        Assert.Equal(saved, File.ReadAllText(save));

        // A damaged save is a first run: progress starts anew and a sound save replaces it.
        File.WriteAllText(save, "{ not json");
        run.Start();
        Assert.False(Stage1.IsCompleted);
        Assert.DoesNotContain("true", new JSONObject(File.ReadAllText(save)).GetField("LevelManager").GetField("acts").ToString());
    }

    [Fact]
    public void QueriesShowLiveValuesAndTheParsablesError()
    {
        var run = new BootRun().RunFile("jobs/save-queries.txt");
        string[] shown = run.Output.ToString().Replace("\r", "").Split('\n').Where(l => l.StartsWith("StageInfo: ")).ToArray();
        Assert.Equal(new[] { "StageInfo: Stage1 | done 0 | score 0 | LevelManager error: Token Count",
            "StageInfo: Stage1 | done 1 | score 0 | LevelManager error: Token Count" }, shown);
    }

    [Fact]
    public void AchievementsUnlockReportAndResetStopsTheSaveOnQuit()
    {
        // The Steam account holds no achievement yet.
        SteamAPI.Shutdown();
        SteamUserStats.Achievements.Clear();
        var run = new BootRun().RunFile("jobs/save-achievements.txt");
        string save = Path.Combine(run.DataPath, "save.json");
        // Unlocked at the stage's end and reported (set, then stored) before the reset; the save before it keeps it.
        string log = run.Log.ToString();
        int set = log.IndexOf("Steam: achievement set: ACH_STAGE1");
        Assert.True(set >= 0 && log.IndexOf("Steam: stats and achievements stored", set) > set);
        Assert.True(SocialManager.HasResetAchievements);
        Assert.False(SteamUserStats.Achievements["ACH_STAGE1"]);
        Assert.False(Game.Instance.SocialManager.GetAchievementAt(0).Passed);
        Assert.True(new JSONObject(File.ReadAllText(save)).GetField("SocialManager").GetField("ACH_STAGE1").AsBool);

        // The next start loads it from the save and reports it again.
        run.Start();
        Assert.True(Game.Instance.SocialManager.GetAchievementAt(0).Passed);
        Assert.True(SteamUserStats.Achievements["ACH_STAGE1"]);

        // Descriptions come with the next stats Steam delivers, one for each achievement.
        UnityEngine.SocialPlatforms.IAchievementDescription[] descriptions = null;
        Social.Active.LoadAchievementDescriptions(loaded => descriptions = loaded);
        run.Run("wait 2");
        Assert.Equal("ACH_STAGE1", descriptions.Single().id);
    }

    [Fact]
    public void FirstRunRatesTheDeviceAndCachesTheQuality()
    {
        var run = new BootRun().RunFile("jobs/save-firstrun.txt");
        float score = eageramoeba.DeviceRating.DeviceRating.AverageScore;
        int level = new[] { 20f, 40f, 80f }.Count(band => score >= band);
        Assert.Equal(level, QualitySettings.GetQualityLevel());
        Assert.Contains("OptionText: " + QualitySettings.names[level], run.Output.ToString());
        run.Start();
        Assert.Equal(level.ToString(), PlayerPrefs.GetString("cacheQuality"));
    }

    [Fact]
    public void AnalyticsGetTheStagesStartFailureAndCompletion()
    {
        var run = new BootRun().RunFile("jobs/save-analytics.txt");
        string[] events = run.Log.ToString().Replace("\r", "").Split('\n').Where(l => l.StartsWith("GameAnalytics: ")).Select(l => l.Substring(15)).ToArray();
        Assert.Equal(new[] { "Progression:Start:Stage0", "Design:PlayerDeaths:Stage0:Level0", "Design:PlayerDeaths:FirstTime:Stage0:Level0",
            "Progression:Complete:Stage0:1" }, events.Where(e => e.StartsWith("Progression") || e.StartsWith("Design:PlayerDeaths")));
        Assert.Contains("Design:StageDeaths:FirstTime:Stage0:1", events);
    }
}
