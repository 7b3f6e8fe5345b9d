/*
 * Plays the weapon and slow-motion job files and checks the player's weapon group, the thrown bat,
 * the clocks and the HUD animators afterwards. Attacking is read again on every use, so each
 * assert sees the player's current weapon state.
 */
using System.Linq;
using Chronos;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The player's weapons and slow motion: boot/jobs/play-weapons.txt and play-slowmo.txt.</summary>
public class PlayerJobsTests
{
    static object Attacking => Wire.Get(Game.Instance.Player, "m_attacking");

    [Fact]
    public void ThePlayerPicksUpTheBatAndThrowsItAhead()
    {
        var run = new BootRun().RunFile("jobs/play-weapons.txt");
        Assert.Contains("WeaponName: Bat\n", run.Output.ToString().Replace("\r", ""));
        // After the throw, the current group is the default one again.
        Assert.Same(Wire.Get(Attacking, "m_defaultWeaponGroup"), Wire.Get(Attacking, "m_currentWeaponGroupPrefab"));
        Assert.Null(GameObject.Find("BatSpot"));
        var bat = Object.FindObjectsOfType<Debris>().Single(d => d.name == "BatMesh");
        Assert.Same(Game.Instance.Player.gameObject, bat.Owner);
        Assert.Equal(LayerMask.NameToLayer("EnemyDeath"), bat.gameObject.layer);
        Assert.True(bat.transform.position.z > Game.Instance.Player.transform.position.z + 6f);
        // The bat is still moving along z at 10 when the job ends, checked to three decimals.
        Assert.Equal(10f, bat.Timeline.rigidbody.velocity.z, 3);
        Assert.Equal("Bat", bat.GetComponentInChildren<WeaponPickup>().WeaponGroupPrefab.name);
        var panel = (Animator)Wire.Get(Game.Instance.UIController.HUD.WeaponHUD, "m_anim");
        Assert.True(panel.GetCurrentAnimatorStateInfo(0).IsName("weaponPanelTransitionOut"));
    }

    [Fact]
    public void TenDeathsFillTheMeterAndAShotNearThePlayerSlowsTime()
    {
        new BootRun().RunFile("jobs/play-slowmo.txt");
        var stats = StatsManager.Instance;
        Assert.Equal(10f, stats.GetStat("PlayerDeathsLevel0").StagePersistent.Current);
        Assert.Equal(1f, stats.GetStat("SlowMoActivated").StagePersistent.Current);
        Assert.True(Game.Instance.Player.SlowmoActive());
        // The enemies' clock is stopped entirely, while the player's clock runs slowly, between
        // 0.01 and 0.05.
        Assert.Equal(0f, Timekeeper.instance.Clock("Enemies").timeScale);
        Assert.InRange(Timekeeper.instance.Clock("Player").timeScale, 0.01f, 0.05f);
        var bar = Game.Instance.UIController.HUD.SlowMo;
        Assert.True(((Animator)Wire.Get(bar, "m_anim")).GetCurrentAnimatorStateInfo(0).IsName("slowMoActivate"));
        Assert.InRange(((Image)Wire.Get(bar, "m_chargeImmediate")).fillAmount, 0.1f, 0.9f);
    }
}
