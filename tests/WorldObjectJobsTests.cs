using UnityEngine;
using Xunit;

/// <summary>The second level's weapons, hazards, destructibles and shift spawners, set off by a walk.</summary>
public class WorldObjectJobsTests
{
    [Fact]
    public void AWalkSouthSetsOffTheLevelsHazardsDestructiblesAndShiftSpawners()
    {
        new BootRun().RunFile("jobs/play-world.txt");
        var level = Game.Instance.LevelManager.CurrentLevel.transform;
        GameObject Find(string name) => level.Find(name)?.gameObject;
        // The switch turned the laser off (its beam had reached the wall 10.5 away): the player crossed its line alive.
        var beam = level.Find("Laser/Beam");
        Assert.False(beam.gameObject.activeSelf);
        Assert.Equal(10.5f, beam.localScale.z, 2);
        Assert.False(Game.Instance.Player.IsDead);
        Assert.True(((Component)Game.Instance.Player).transform.position.z < -5.5f);
        // The mine went off: its blast broke the crate beside it into three pieces of debris that settled, its
        // shockwave broke the crate beyond the blast, and a scorch mark lies where it was.
        Assert.False(Find("Mine").activeSelf);
        Assert.Null(Find("Crate"));
        Assert.Null(Find("FarCrate"));
        var debris = level.GetComponentsInChildren<Debris>();
        Assert.Equal(3, debris.Length);
        Assert.All(debris, d => Assert.Equal(LayerMask.NameToLayer("NoCharacterInteraction"), d.gameObject.layer));
        var scorch = level.GetComponentInChildren<Decal>().transform.position;
        Assert.Equal(new Vector2(1.2f, -3f), new Vector2(scorch.x, scorch.z));
        // The turret's bullet broke its target; the flame spawner sent its chain; the fire jet's flames set the hay
        // alight, which burned down and set the next bale burning until it went out.
        Assert.Null(Find("TurretTarget"));
        Assert.NotNull(Wire.Get(level.Find("Flamer/Nozzle").GetComponent<FireBulletSpawner>(), "m_lastSpawnedBullet"));
        Assert.Null(Find("Hay"));
        var bale = Find("Bale").GetComponent<Burnable>();
        Assert.True(bale.enabled);
        Assert.False(bale.IsAlight);
        Assert.True(StatsManager.Instance.GetStat("LevelDamage").Level.Current >= 40f);
        // The shifts: one object spawned, one despawned, one blinked out, and two walls swapped.
        Assert.True(Find("Reinforcement").activeSelf);
        Assert.Null(Find("Barrier"));
        Assert.False(Find("Blinker").activeSelf);
        Assert.False(Find("WallA").activeSelf);
        Assert.True(Find("WallB").activeSelf);
    }
}
