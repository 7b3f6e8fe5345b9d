/*
 * Plays two job files from boot/jobs line by line through a BootRun and checks the game at the end
 * of each commented section. RunSections sends every non-comment line to the runner and picks the
 * check to run from the first comment of each comment block. The checks read private state such as
 * movement machines, weapons and line points through Wire.Get and the small helpers below, so they
 * see the level as it stands at that moment of the run.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The guards and level parts that boot/jobs/play-guards.txt and play-parts.txt play.</summary>
public class LevelPartsJobsTests
{
    /// <summary>
    /// Runs a job file through boot's runner; each comment after a command opens a section, and the check named by the
    /// start of its comment runs when the section is over.
    /// </summary>
    static void RunSections(BootRun run, string file, params (string comment, Action check)[] checks)
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "boot", file)))
        {
            dir = Path.GetDirectoryName(dir);
        }
        // pending holds the check picked by the current section's opening comment; it runs only
        // when the next comment after commands arrives.
        Action pending = null;
        bool commented = false;
        // The extra "#" closes the last section, so its check runs once the file's final command
        // has been played.
        foreach (string line in File.ReadLines(Path.Combine(dir, "boot", file)).Append("#"))
        {
            if (!line.StartsWith("#"))
            {
                run.Run(line);
            }
            else if (!commented)
            {
                // Only the first comment of a block closes the section and picks the next check;
                // later comment lines in the same block are skipped. For "hold W 5", "# North
                // ...", "wait 9", "# Next", the North check runs after "wait 9", when "# Next" is
                // read.
                pending?.Invoke();
                // With no matching prefix, FirstOrDefault gives the default tuple, whose check is
                // null, so that section checks nothing.
                pending = checks.FirstOrDefault(c => line.StartsWith(c.comment)).check;
            }
            commented = line.StartsWith("#");
        }
    }

    static Transform Level => Game.Instance.LevelManager.CurrentLevel.transform;

    /// <summary>
    /// Single throws unless exactly one enemy's name starts with the prefix; "Gunner" does not
    /// match "StationaryGunner", because StartsWith compares from the first character.
    /// </summary>
    static Enemy Guard(string name) => UnityEngine.Object.FindObjectsOfType<Enemy>().Single(e => e.name.StartsWith(name));

    /// <summary>
    /// Gives the movement state and the alert level in the form the checks compare, such as
    /// "Patrol/RELAXED".
    /// </summary>
    static string State(Enemy enemy)
    {
        var machine = Wire.Get(enemy, "m_movementState");
        return machine.GetType().GetProperty("CurrentState").GetValue(machine) + "/" + enemy.AlertLevel;
    }

    static int Shots(Enemy enemy) => ((WeaponBase)Wire.Get(Wire.Get(enemy, "m_attacking"), "m_activeWeapon")).AttackCount;

    [Fact]
    public void GuardsWithGunsShootThePlayerASpawnedGuardPatrolsAnAlertGuardPressesTheAlarmAndTheSleeperWakes()
    {
        var run = new BootRun();
        RunSections(run, "jobs/play-guards.txt",
            ("# North", () =>
            {
                Assert.True(Game.Instance.Player.IsDead);
                Assert.Equal("StandAndFire/ALERT", State(Guard("Gunner")));
                Assert.True(Shots(Guard("Gunner")) > 0);
                Assert.Equal(0, Shots(Guard("StationaryGunner")));
            }),
            ("# West from", () =>
            {
                Assert.True(Game.Instance.Player.IsDead);
                var stationary = Guard("StationaryGunner");
                Assert.Equal("StationaryFiring/ALERT", State(stationary));
                Assert.Equal(new Vector3(-12f, 0f, -3f), stationary.transform.position);
                var bearing = Game.Instance.Player.transform.position - stationary.transform.position;
                // Atan2(x, z) gives the bearing's yaw, 0 along +z, the same frame as
                // eulerAngles.y, and DeltaAngle wraps the gap into -180..180. A bearing of (1, 0,
                // 1) is 45 degrees, so a facing of 35 passes with a 10-degree gap. The guard must
                // be turned toward the player but still 5 to 20 degrees off.
                Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(stationary.transform.eulerAngles.y, Mathf.Atan2(bearing.x, bearing.z) * Mathf.Rad2Deg)), 5f, 20f);
                Assert.True(Shots(stationary) > 0);
                Assert.Equal(0, Shots(Guard("Gunner")));
            }),
            ("# West, then south", () =>
            {
                var spawned = Guard("Spawned");
                Assert.Equal("Patrol/RELAXED", State(spawned));
                Assert.InRange(spawned.transform.position.x, -14f, -9f);
                // Compared to two decimal places.
                Assert.Equal(-14f, spawned.transform.position.z, 2);
                Assert.Contains(spawned.GetComponent<AttackTarget>(), Game.Instance.LevelManager.CurrentLevel.AttackTargets);
                Assert.EndsWith("/ALERT", State(Guard("Alerted")));
                Assert.Equal("Sleep/RELAXED", State(Guard("Sleeper")));
                Assert.False(Game.Instance.LevelManager.CurrentLevel.IsAlarmSounding);
            }),
            ("# Finding nothing", () =>
            {
                Assert.True(Game.Instance.LevelManager.CurrentLevel.IsAlarmSounding);
                Assert.Same(Level.Find("Alarm").GetComponent<AIVisible>(), Wire.Get(Guard("Alerted"), "m_currentInvestigateObj"));
                Assert.Equal("MoveToInvestigate/ALERT", State(Guard("Sleeper")));
                Assert.False(Game.Instance.Player.IsDead);
            }));
    }

    [Fact]
    public void TheBatBreaksACrateAndFellsTheGuardTheDragZoneStopsItTheHazardKillsTheFistsHitBoxGoesOffAndThePartsMove()
    {
        var run = new BootRun();
        // A local function, so each call reads the weapon group the player holds when the check
        // runs rather than at the start.
        Collider Fists() => ((WeaponGroup)Wire.Get(Wire.Get(Game.Instance.Player, "m_attacking"), "m_currentWeaponGroup")).PrimaryWeapons[0].GetComponent<Collider>();
        RunSections(run, "jobs/play-parts.txt",
            ("# Up left", () =>
            {
                Assert.Equal("Bat", ((WeaponGroup)Wire.Get(Wire.Get(Game.Instance.Player, "m_attacking"), "m_currentWeaponGroupPrefab")).name);
                Assert.Null(Level.Find("WallCrate"));
            }),
            ("# Up beside", () => Assert.Equal("Dead/RELAXED", State(Guard("Enemy")))),
            ("# Throw", () =>
            {
                var bat = UnityEngine.Object.FindObjectsOfType<Debris>().Single(d => d.name == "BatMesh");
                Assert.True(bat.Timeline.rigidbody.velocity.magnitude < 0.01f);
                Assert.True(bat.GetComponent<Collider>().bounds.Intersects(Level.Find("DragZone").GetComponent<Collider>().bounds));
            }),
            ("# Right, into the hazard", () =>
            {
                Assert.True(Game.Instance.Player.IsDead);
                Assert.True((Game.Instance.Player.transform.position - Level.Find("Hazard").position).magnitude < 2f);
            }),
            ("# A punch", () => Assert.False(Fists().enabled)),
            ("# Right, into the second", () =>
            {
                // Strips "(Clone)" so the level can be matched by its plain name.
                Assert.Equal("Level2", Game.Instance.LevelManager.CurrentLevel.name.Replace("(Clone)", ""));
                // The fan has turned more than 10 degrees away from yaw 0, whichever way it spins.
                Assert.True(Mathf.Abs(Mathf.DeltaAngle(0f, Level.Find("Fan").eulerAngles.y)) > 10f);
                Assert.InRange(Level.Find("Lift").position.y, 0.6f, 2.5f);
                var laser = Level.Find("Laser");
                // The first point of the line must sit at the laser and the third at the laser
                // plus its forward times the beam's z scale. A laser at (0, 1, 0) facing +z with
                // scale z 6 gives (0, 1, 6).
                var line = (Vector3[])Wire.Get(laser.Find("Beam/LineStart/Line").GetComponent<LineRenderer>(), "m_positions");
                Assert.True((laser.position - line[0]).magnitude < 0.01f);
                Assert.True((laser.position + laser.forward * laser.Find("Beam").localScale.z - line[2]).magnitude < 0.01f);
            }),
            ("# South onto the switch", () => Assert.False(Level.Find("Laser/Beam/LineStart/Line").gameObject.activeInHierarchy)));
    }
}
