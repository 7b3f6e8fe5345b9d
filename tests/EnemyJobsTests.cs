using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The enemies: boot/jobs/play-enemies.txt played as a player would.</summary>
public class EnemyJobsTests
{
    /// <summary>Notes, each frame, the loaded level's enemy's movement state and alert level, and how far its patrol walks.</summary>
    class EnemyWatch : MonoBehaviour
    {
        public readonly HashSet<string> States = new HashSet<string>();
        public float MinX = float.MaxValue, MaxX = float.MinValue;

        void LateUpdate()
        {
            var enemy = FindObjectOfType<Enemy>();
            if (enemy == null) return;
            var machine = Wire.Get(enemy, "m_movementState");
            string state = machine.GetType().GetProperty("CurrentState").GetValue(machine).ToString();
            States.Add(state + "/" + enemy.AlertLevel);
            if (state != "Patrol") return;
            MinX = Mathf.Min(MinX, enemy.transform.position.x);
            MaxX = Mathf.Max(MaxX, enemy.transform.position.x);
        }
    }

    [Fact]
    public void EnemiesPatrolHearAndSeeThePlayerAttackAreStunnedDodgeInvestigateAndDie()
    {
        var run = new BootRun();
        var go = new GameObject("EnemyWatch");
        Object.DontDestroyOnLoad(go);
        var watch = go.AddComponent<EnemyWatch>();
        run.RunFile("jobs/play-enemies.txt");
        var s = watch.States;
        // The first level's guard stands, then is knocked out.
        Assert.Contains("JustStandThere/RELAXED", s);
        Assert.Contains("Dead/RELAXED", s);
        Assert.Equal(1f, Singleton<StatsManager>.Instance.GetStat("EnemiesKilled").StagePersistent.Current);
        // The second level's guard walks from one waypoint (x -3) to the other (x 3) and back.
        Assert.Contains("Patrol/RELAXED", s);
        Assert.True(watch.MinX < -2.5f && watch.MaxX > 2.5f);
        // The punch's noise alerts it and sends it to look; seeing the player, it chases and punches: the player dies once.
        Assert.Contains("MoveToInvestigate/ALERT", s);
        foreach (var state in new[] { "Chase", "DashWindup", "Dash", "Stun", "Dodge", "Investigate" }) Assert.Contains(state + "/ALERT", s);
        Assert.Contains("state: Retry\nstate: InGame\n", run.Output.ToString().Replace("\r", ""));
        Assert.Equal(1f, Singleton<StatsManager>.Instance.GetStat("PlayerDeaths").StagePersistent.Current);
        // After the retry it took one punch (2 of its 4 health) and lives on.
        var enemy = Object.FindObjectOfType<Enemy>();
        Assert.False(enemy.IsDead);
        Assert.Equal(2, Wire.Get(Wire.Get(enemy, "m_death"), "m_health"));
        Assert.False(Game.Instance.Player.IsDead);
    }
}
