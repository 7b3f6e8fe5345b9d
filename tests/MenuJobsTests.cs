/*
 * Runs each menu job file from boot/jobs in a fresh BootRun and checks the menu states and focus
 * lines the runner printed, together with the settings and saved data that result. Out strips
 * carriage returns, so a whole sequence of lines can be matched as one string. Where the saved
 * data is the point, the test calls Start again on the same data folder, as a second launch would,
 * before checking what was loaded.
 */
using System.Linq;
using Chronos;
using DarkTonic.MasterAudio;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The menus' jobs, each run from boot/jobs/ as a player would.</summary>
public class MenuJobsTests
{
    static string Out(BootRun run) => run.Output.ToString().Replace("\r", "");

    static Button MenuButton(string field) => (Button)Wire.Get(Game.Instance.UIController.MainMenu, field);

    [Fact]
    public void StartOffersContinueOnlyOnceTheFirstStageIsCompleted()
    {
        var run = new BootRun().RunFile("jobs/menu-start.txt");
        Assert.Contains("state: SplashScreens\nstate: StartScreen\nstate: MainMenu\n", Out(run));
        Assert.Equal(UIController.State.MainMenu, run.State);
        Assert.False(MenuButton("m_continue").interactable);
        Assert.False(MenuButton("m_levelSelect").interactable);
    }

    [Fact]
    public void AudioSlidersSetTheVolumesWhichTheSaveKeeps()
    {
        var run = new BootRun().RunFile("jobs/menu-audio.txt");
        // The second start reads the volumes back from the save, so the asserts cover persistence
        // as well as the sliders.
        run.Start();
        Assert.Equal(0.7f, MasterAudio.GrabBusByName("SFX").volume, 3);
        Assert.Equal(0.7f, MasterAudio.GrabBusByName("UI").volume, 3);
        Assert.Equal(0.5f, MasterAudio.PlaylistMasterVolume, 3);
        Assert.Equal(0.9f, MasterAudio.GrabBusByName("EnemyVO").volume, 3);
    }

    [Fact]
    public void GraphicsOptionsAreApplied()
    {
        var run = new BootRun().RunFile("jobs/menu-graphics.txt");
        int detected = int.Parse(PlayerPrefs.GetString("cacheQuality"));
        // The job steps Quality once past the detected level, wrapping around: with 6 names and
        // level 5 detected, next is 0.
        int next = (detected + 1) % QualitySettings.names.Length;
        Assert.Contains($"Quality/OptionText: {QualitySettings.names[next]}\nResolution/OptionText: 1280x720\n", Out(run));
        Assert.Equal(next, QualitySettings.GetQualityLevel());
        Assert.Equal(1280, Screen.width);
        Assert.Equal(720, Screen.height);
        Assert.False(Screen.fullScreen);
    }

    [Fact]
    public void KeysAreRebound_RefusedOrReset_AndTheBindingsSaved()
    {
        var run = new BootRun().RunFile("jobs/menu-input.txt");
        // Started again, so the bindings checked are the ones loaded from the save, not the ones
        // left in memory.
        run.Start();
        var f = new KeyBindingSource(Key.F);
        var interact = PlayerOptions.Instance.GetPlayerAction(PlayerOptions.Action.Interact).Bindings;
        Assert.Contains(f, interact);
        Assert.DoesNotContain(new KeyBindingSource(Key.UpArrow), interact);
        Assert.DoesNotContain(f, PlayerOptions.Instance.GetPlayerAction(PlayerOptions.Action.Attack).Bindings);
    }

    [Fact]
    public void LanguageStaysLockedInAShowroomBuild()
    {
        var run = new BootRun().RunFile("jobs/menu-language.txt");
        // No printed line names the language screen, so it was never opened.
        Assert.DoesNotContain("OptionsLanguage", Out(run));
        Assert.False(((Button)Wire.Get(Game.Instance.UIController.Options, "m_language")).interactable);
    }

    [Fact]
    public void CreditsScrollAndPromptsAnswer()
    {
        var run = new BootRun().RunFile("jobs/menu-credits.txt");
        // Two credits visits, then a new game through the mouse-style prompt; the second Contains
        // covers the results, beta and menu return later in the same run.
        Assert.Contains("state: MainMenu\nstate: Credits\nstate: MainMenu\nstate: Credits\nstate: MainMenu\nstate: MouseInputStyle\nstate: InGame\n", Out(run));
        Assert.Contains("state: Results\nstate: Beta\nstate: MainMenu\n", Out(run));
        var entries = ((ScrollRect)Wire.Get(Game.Instance.UIController.Credits, "m_scrollRect")).content.GetComponentsInChildren<UICreditEntry>(true);
        // Order matters here: the entries must appear in the scroll content in this sequence,
        // inactive ones included.
        Assert.Equal(new[] { "Credits", "Game Design", "Programming", "Art", "Audio", "Music and Sound" }, entries.Select(e => e.Name));
        Assert.False(PlayerOptions.Instance.MouseModeSelected);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void PauseStopsTheClocksAndQuitLeavesTheStage()
    {
        var run = new BootRun().RunFile("jobs/menu-pause.txt");
        Assert.Contains("state: InGame\nstate: Pause\nstate: InGame\nstate: Pause\nstate: MainMenu\n", Out(run));
        Assert.False(Timekeeper.instance.Clock("Root").paused);
        // Uses the UnityEngine.Object == operator, which also treats a destroyed level as null;
        // Assert.Null would only see a null reference.
        Assert.True(Game.Instance.LevelManager.CurrentLevel == null);
        // About three seconds played; the seven paused seconds did not count.
        Assert.InRange(StatsManager.Instance.GetStat("PlayerTime").Persistent.Current, 1f, 6f);
    }

    [Fact]
    public void MenusAnswerKeysAlone()
    {
        var run = new BootRun().RunFile("jobs/menu-keys.txt");
        string output = Out(run);
        // Return presses the focused button; Down and Up move the main menu's focus past its closed buttons; Return there
        // starts a game (any action does, in this showroom build).
        Assert.Contains("state: StartScreen\nstate: MainMenu\nfocus: NewGame\nfocus: Options\nfocus: NewGame\nstate: InGame\n", output);
        // Escape pauses; Down and Return open the options, Down twice and Return the graphics options.
        Assert.Contains("state: Pause\nfocus: Resume\nstate: Options\nfocus: Input\nstate: OptionsGraphics\n", output);
        // Right and Left step Quality; Apply, reached by Down, takes the step.
        int detected = int.Parse(PlayerPrefs.GetString("cacheQuality"));
        string[] names = QualitySettings.names;
        // Needs the detected level to be below the last, or names[detected + 1] throws
        // IndexOutOfRangeException.
        Assert.Contains($"OptionText: {names[detected]}\nOptionText: {names[detected + 1]}\nOptionText: {names[detected]}\n", output);
        Assert.Equal(detected + 1, QualitySettings.GetQualityLevel());
        // Escape closes the graphics screen and the options; Down and Return open the quit prompt, and Escape closes it
        // (as No) and resumes; Escape pauses and Escape resumes.
        Assert.EndsWith("state: Options\nstate: Pause\nfocus: Options\nTitle: Quit\nstate: InGame\nno active text Title\nstate: Pause\nstate: InGame\n", output);
        Assert.False(Engine.QuitRequested);
        Assert.Equal(UIController.State.InGame, run.State);
        Assert.False(Timekeeper.instance.Clock("Root").paused);
    }

    [Fact]
    public void DebugLevelSelectStaysClosedWhereDebugIsNotAllowed()
    {
        new BootRun().RunFile("jobs/menu-debug.txt");
        Assert.Equal(UIController.State.MainMenu, Game.Instance.UIController.CurrentState);
        // activeSelf checks the button's own flag, whatever its parents' state.
        Assert.False(MenuButton("m_debugLevelSelect").gameObject.activeSelf);
    }
}
