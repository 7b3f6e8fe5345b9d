using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The showroom build's attract mode, run from boot/jobs/ as a player would.</summary>
public class ShowroomJobsTests
{
    [Fact]
    public void TheMenuPlaysTheMovie_AKeyStartsANewGame_AndStandingStillReturnsToTheMenu()
    {
        var run = new BootRun().RunFile("jobs/menu-showroom.txt");
        string output = run.Output.ToString().Replace("\r", "");
        Assert.Contains("state: MainMenu\nMovieScreen: Attract\nstate: InGame\n", output);
        Assert.Contains("no active text MovieScreen\nstate: MainMenu\nMovieScreen: Attract\n", output);
        // Back in the menu with the stage unloaded, and attract mode's movie playing again.
        Assert.True(Game.Instance.LevelManager.CurrentLevel == null);
        Assert.True(Game.Instance.Player == null);
        var screen = Object.FindObjectsOfType<RawImage>().Single(i => i.name == "MovieScreen");
        Assert.True(((MovieTexture)screen.texture).isPlaying);
        Assert.Equal(1f, screen.color.a);
        Assert.Single(Object.FindObjectsOfType<ShowroomBuild>());
    }
}
