using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Solid contacts: boot/jobs/play-throw-wall.txt and play-throw-guard.txt.</summary>
public class ContactJobsTests
{
    static Transform Level => Game.Instance.LevelManager.CurrentLevel.transform;

    [Fact]
    public void AThrownBatBreaksACrateStopsAtTheWallSetsOffItsChargeAndIsPickedUpAgain()
    {
        new BootRun().RunFile("jobs/play-throw-wall.txt");
        // The bat stopped at the wall: the player, stopped by the wall (its face at x -5.5) too, picked it up there.
        Assert.InRange(((Component)Game.Instance.Player).transform.position.x, -5f, -4.5f);
        Assert.DoesNotContain(Level.GetComponentsInChildren<Debris>(), d => d.name == "BatMesh");
        Assert.Equal("Bat", ((WeaponGroup)Wire.Get(Wire.Get(Game.Instance.Player, "m_attacking"), "m_currentWeaponGroupPrefab")).name);
        // The crate it passed broke; its debris flew on to the wall and raised dust there.
        Assert.Null(Level.Find("WallCrate"));
        var debris = Level.GetComponentsInChildren<Debris>().Single(d => d.name == "Debris(Clone)");
        Assert.InRange(debris.MainCollider.bounds.min.x, -5.5f, -5.49f);
        Assert.True(debris.GetComponentInChildren<ParticleSystem>().isPlaying);
        // The wall's CollisionTrigger lit the fuse; the charge it touched blew up. Its blast is gone: the player walked on
        // through where it was (at z 4.5, by the wall) and lives.
        Assert.Null(Level.Find("Charge"));
        Assert.Null(GameObject.Find("Blast(Clone)"));
        Assert.True(((Component)Game.Instance.Player).transform.position.z > 5f);
        Assert.False(Game.Instance.Player.IsDead);
    }

    [Fact]
    public void AThrownBatKnocksTheGuardDownAndStopsAtItsBody()
    {
        new BootRun().RunFile("jobs/play-throw-guard.txt");
        var guard = Object.FindObjectsOfType<Enemy>().Single(e => e.name.StartsWith("Enemy"));
        Assert.True(guard.IsDead);
        Assert.Equal(1f, Singleton<StatsManager>.Instance.GetStat("EnemiesKilled").StagePersistent.Current);
        var bat = Level.GetComponentsInChildren<Debris>().Single(d => d.name == "BatMesh");
        Assert.False(bat.CanDamage);
        // It stopped at the guard's body (the model's pelvis, a kinematic body) and lies short of it.
        Assert.True(bat.transform.position.z < guard.transform.position.z);
        Assert.Equal(0f, bat.Rigidbody.velocity.z, 3);
    }
}
