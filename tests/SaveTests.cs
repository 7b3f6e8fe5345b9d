using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests
{
    public SaveTests()
    {
        Engine.Reset();
        Engine.DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    }

    static void Run(IEnumerator routine)
    {
        while (routine.MoveNext())
        {
        }
    }

    static StatsManager FreshStats()
    {
        StatsManager stats = new GameObject("Stats").AddComponent<StatsManager>();
        SaveManager.RegisterSavable(stats);
        return stats;
    }

    [Fact]
    public void ProgressSavedLoadsIntoFreshManagers()
    {
        StatsManager stats = FreshStats();
        stats.GetStat("EnemiesKilled").IncreaseStat(3f);
        stats.GetStat("PlayerDeaths").IncreaseStat();
        SaveManager.Save();

        Engine.Reset();
        StatsManager fresh = FreshStats();
        Run(SaveManager.Load());
        Assert.Equal(3f, fresh.GetStat("EnemiesKilled").Persistent.Current);
        Assert.Equal(1f, fresh.GetStat("PlayerDeaths").Persistent.Current);
        Assert.Equal(0f, fresh.GetStat("PlayerDeaths").Level.Current);
    }

    [Fact]
    public void MissingOrDamagedSaveIsAFirstRun()
    {
        int firstRuns = 0;
        Action onFirstRun = () => firstRuns++;
        SaveManager.OnFirstRun += onFirstRun;
        try
        {
            FreshStats().GetStat("EnemiesKilled").IncreaseStat(2f);
            Run(SaveManager.Load());
            Assert.Equal(1, firstRuns);
            Assert.True(File.Exists(Path.Combine(Engine.DataPath, "save.json")));

            File.WriteAllText(Path.Combine(Engine.DataPath, "save.json"), "{ not json");
            StatsManager fresh = FreshStats();
            fresh.GetStat("EnemiesKilled").IncreaseStat(5f);
            Run(SaveManager.Load());
            Assert.Equal(2, firstRuns);
            Assert.Equal(0f, fresh.GetStat("EnemiesKilled").Persistent.Current);
        }
        finally
        {
            SaveManager.OnFirstRun -= onFirstRun;
        }
    }

    [Fact]
    public void SaveTypesRoundTripTheirStringForm()
    {
        SaveType[] types = { new SaveTypeBool(), new SaveTypeVector2(), new SaveTypeVector3(), new SaveTypeColor(), new SaveTypeRect() };
        object[] values = { true, new Vector2(1.5f, -2f), new Vector3(0.1f, 2f, -3.25f), new Color(0.2f, 0.4f, 0.6f, 1f), new Rect(1f, 2f, 3f, 4f) };
        for (int i = 0; i < types.Length; ++i)
        {
            string str = types[i].ToString(values[i]);
            Assert.True(types[i].IsType(str));
            Assert.Equal(values[i], types[i].FromString(str));
        }
        Assert.False(new SaveTypeVector3().IsType("1,2"));
        var json = new SaveTypeJSON();
        Assert.Equal(3, ((JSONObject)json.FromString(json.ToString(new JSONObject("{\"a\":3}")))).GetField("a").AsInt);
    }
}
