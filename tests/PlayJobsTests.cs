/*
 * Plays the continue, player and death job files and checks the level, the player's place and the
 * stats they leave. PlayerPos casts the player to Component to reach its transform. The movement
 * test then starts twice more on the same data, once plain and once with an upgrade in
 * PlayerPrefs, and compares how far the same held key walks.
 */
using UnityEngine;
using Xunit;

/// <summary>Continuing, moving and dying: boot/jobs/play-continue.txt, play-player.txt and play-death.txt played as a player would.</summary>
public class PlayJobsTests
{
    static Vector3 PlayerPos => ((Component)Game.Instance.Player).transform.position;

    [Fact]
    public void CompletedStageLoadsAgainWithThePlayerAtTheStart()
    {
        new BootRun().RunFile("jobs/play-continue.txt");
        var levels = Game.Instance.LevelManager;
        Assert.Equal(UIController.State.InGame, Game.Instance.UIController.CurrentState);
        Assert.Same(levels.GetAct(0), levels.CurrentAct);
        Assert.Same(levels.GetAct(0).GetStage(0), levels.CurrentStage);
        Assert.True(levels.CurrentStage.IsCompleted);
        Assert.Equal(0, levels.CurrentLevelIdx());
        Assert.Equal(Vector3.zero, PlayerPos);
    }

    [Fact]
    public void PlayerMovesShiftsAndKnocksOutTheEnemy()
    {
        var run = new BootRun().RunFile("jobs/play-player.txt");
        var enemy = Object.FindObjectOfType<Enemy>();
        Assert.True(PlayerPos.z > 8f && PlayerPos.x < -2f);
        Assert.Equal(1f, Singleton<StatsManager>.Instance.GetStat("ShiftCount").StagePersistent.Current);
        Assert.True(enemy.IsDead);
        // The punch aimed at the enemy's AttackTarget: the player turned to face it.
        Vector3 toEnemy = enemy.transform.position - PlayerPos;
        // Only the horizontal part of the bearing counts, so a height difference between the two
        // does not widen the angle; the facing must be within 3 degrees.
        Assert.InRange(Vector3.Angle(((Component)Game.Instance.Player).transform.forward, new Vector3(toEnemy.x, 0f, toEnemy.z)), 0f, 3f);

        // Upgrades are read from PlayerPrefs when the player starts: faster movement walks further.
        run.Start();
        // The same inputs are used in both runs, so the distance walked differs only through the
        // upgrade.
        run.Run("wait 240", "click Press", "click NewGame", "click MouseLook", "wait 60", "hold W 40");
        float plain = PlayerPos.z;
        // Set before Restart because the upgrades are read when the player starts.
        PlayerPrefs.SetString("UpgradesEnabled", "FasterMoveSpeed,");
        run.Restart();
        run.Run("wait 240", "click Press", "click NewGame", "click MouseLook", "wait 60", "hold W 40");
        Assert.True(Game.Instance.Player.UpgradeEnabled(Player.Upgrade.FasterMoveSpeed));
        // At least 20% further: a plain z of 10 needs more than 12.
        Assert.True(PlayerPos.z > plain * 1.2f);
    }

    [Fact]
    public void DeathShowsRetryWhichRestartsTheLevelCountingTheDeath()
    {
        var run = new BootRun().RunFile("jobs/play-death.txt");
        Assert.Contains("state: InGame\nstate: Retry\nstate: InGame\n", run.Output.ToString().Replace("\r", ""));
        Assert.False(Game.Instance.Player.IsDead);
        Assert.Equal(Vector3.zero, PlayerPos);
        Assert.Equal(1f, Singleton<StatsManager>.Instance.GetStat("PlayerDeaths").StagePersistent.Current);
    }
}
