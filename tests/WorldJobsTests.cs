/*
 * Plays scripted input files through the boot runner and checks level results, missions and
 * dialog. It checks them first in the running game, then again after Restart to see what was kept.
 * Stage1 looks up the first stage of the first act anew on each access, so after Restart it is
 * read again.
 */
using Parse_;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Level exits, missions and dialog, each run from boot/ on its input file.</summary>
public class WorldJobsTests
{
    static Stage Stage1 => Game.Instance.LevelManager.GetAct(0).GetStage(0);

    [Fact]
    public void LeavingLevelsEndsTheStageWithResultsKeptInTheSave()
    {
        var run = new BootRun().RunFile("jobs/play-exit.txt");
        // Carriage returns are stripped so the expected state log matches on either line ending.
        Assert.Contains("state: SplashScreens\nstate: StartScreen\nstate: MainMenu\nstate: MouseInputStyle\nstate: InGame\n", run.Output.ToString().Replace("\r", ""));
        Assert.Contains("state: Results\nstate: Beta\nstate: MainMenu\n", run.Output.ToString().Replace("\r", ""));
        Assert.Equal(1f, StatsManager.Instance.GetStat("LevelVisitedLevel2").Persistent.Current);
        // The best time is held so it can be compared exactly after the restart.
        float time = Stage1.BestTime;
        Assert.True(Stage1.IsCompleted);
        Assert.InRange(time, 1f, 10f);
        Assert.Equal(0, Stage1.BestDeaths);

        // After a restart and a short wait, the same stage results and stat must still be there.
        run.Restart();
        run.Run("wait 60");
        Assert.True(Stage1.IsCompleted);
        Assert.Equal(time, Stage1.BestTime);
        Assert.Equal(0, Stage1.BestDeaths);
        Assert.Equal(1f, StatsManager.Instance.GetStat("LevelVisitedLevel2").Persistent.Current);
    }

    [Fact]
    public void StageMissionsAreShownCompletedAndTheOptionalOneSaved()
    {
        var run = new BootRun().RunFile("jobs/play-missions.txt");
        string output = run.Output.ToString().Replace("\r", "");
        Assert.Contains("MissionText: Reach the lower floor\nOptionalMission1Text: Shift at least once\nOptionalMission2Text: Take out the guard\n", output);
        // Once the first mission's completion clip ends, the mission bar shows the next one.
        Assert.Contains("MissionText: Leave the tower\n", output);
        Assert.Equal(UIController.State.Results, run.State);
        var missions = MissionManager.Instance;
        // Both main missions and the shift mission report complete, while the guard mission was
        // never done.
        Assert.True(missions.IsOptionalMissionComplete("S1_Reach"));
        Assert.True(missions.IsOptionalMissionComplete("S1_Exit"));
        Assert.True(missions.IsOptionalMissionComplete("S1_Shift"));
        Assert.False(missions.IsOptionalMissionComplete("S1_Guard"));
        Assert.Null(missions.ActiveMission);
        Assert.True(Stage1.IsOptionalMissionComplete("S1_Shift"));
        // Wire.Get reads the named field: the HUD's optional-mission slots in order, then each
        // slot's animator. Only the first slot, shift, plays its completed animation.
        var shown = (HUDOptionalMissionDisplay[])Wire.Get(Game.Instance.UIController.HUD, "m_optionalMissions");
        Assert.True(((Animator)Wire.Get(shown[0], "m_animator")).GetCurrentAnimatorStateInfo(0).IsName("OptionalMissionComplete"));
        Assert.False(((Animator)Wire.Get(shown[1], "m_animator")).GetCurrentAnimatorStateInfo(0).IsName("OptionalMissionComplete"));

        run.Restart();
        run.Run("wait 60");
        Assert.True(Stage1.IsOptionalMissionComplete("S1_Shift"));
        Assert.False(Stage1.IsOptionalMissionComplete("S1_Guard"));
        // The parser query reads the same saved flag as a number, with 1 for complete.
        Assert.Equal(1f, Parser.Parse("MissionManager S1_Shift"));
    }

    [Fact]
    public void ALevelConversationOpensTypesItsLinesAndCloses()
    {
        var run = new BootRun().RunFile("jobs/play-dialog.txt");
        // Newlines are removed as well, so typed lines that wrap still match whole.
        string output = run.Output.ToString().Replace("\r", "").Replace("\n", "");
        Assert.Contains("DialogLeft: You're in. The exit is to your right.", output);
        Assert.Contains("DialogRight: Mind the guard.", output);
        var ui = Game.Instance.UIController;
        Assert.False(ui.DialogActive);
        Assert.Equal(UIController.State.InGame, ui.CurrentState);
        Assert.Equal("Level1", Game.Instance.LevelManager.CurrentLevelScenePath);
        // Goes from the dialog to its right panel, then to the panel's text object and the Text
        // inside it. After the dialog has closed, that Text still holds the last line.
        Assert.Equal("Mind the guard.", ((Text)Wire.Get(Wire.Get(Wire.Get(ui.Dialog, "m_dialogRight"), "m_text"), "m_text")).text.Replace("\n", ""));
    }
}
