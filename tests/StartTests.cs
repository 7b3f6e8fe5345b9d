using Xunit;

public class StartTests
{
    [Fact]
    public void FirstRunPlaysTheStageAndASecondRunFindsTheSave()
    {
        var run = new BootRun().RunFile("play.txt");
        Assert.Contains("state: SplashScreens\nstate: StartScreen\nstate: MainMenu\nstate: MouseInputStyle\nstate: InGame\n", run.Output.ToString().Replace("\r", ""));
        Assert.Contains("state: Results\nstate: Beta\nstate: MainMenu\n", run.Output.ToString().Replace("\r", ""));
        Assert.True(Game.Instance.LevelManager.GetAct(0).GetStage(0).IsCompleted);

        run.Start();
        run.Run("wait 240", "click Press");
        Assert.Equal(UIController.State.MainMenu, run.State);
        Assert.True(Game.Instance.LevelManager.GetAct(0).GetStage(0).IsCompleted);
        run.Run("click Continue", "wait 60");
        Assert.Equal(UIController.State.InGame, run.State);
    }
}
