/*
 * Checks that each UIController state in a table opens its own screen and shuts the previous one.
 * Each screen is read from a field of UIController by reflection, using the field name the table
 * gives for that state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class UIStatesTests
{
    /// <summary>
    /// Maps each state to the name of the field that holds its screen. A state left out of this
    /// table is never tested, and a name that matches no field makes the lookup fail.
    /// </summary>
    static readonly Dictionary<UIController.State, string> Screens = new Dictionary<UIController.State, string>
    {
        { UIController.State.SplashScreens, "m_splashScreens" }, { UIController.State.StartScreen, "m_startScreen" },
        { UIController.State.MainMenu, "m_mainMenu" }, { UIController.State.Options, "m_options" },
        { UIController.State.OptionsInput, "m_optionsInput" }, { UIController.State.OptionsAudio, "m_optionsAudio" },
        { UIController.State.OptionsGraphics, "m_optionsGraphics" }, { UIController.State.OptionsLanguage, "m_optionsLanguage" },
        { UIController.State.Credits, "m_credits" }, { UIController.State.LevelSelect, "m_levelSelect" },
        { UIController.State.InGame, "m_hud" }, { UIController.State.Results, "m_results" },
        { UIController.State.Pause, "m_pause" }, { UIController.State.Retry, "m_retry" },
        { UIController.State.DebugLevelSelect, "m_debugLevelSelect" }, { UIController.State.MissionBrief, "m_missionBrief" },
        { UIController.State.MouseInputStyle, "m_mousePrompt" }, { UIController.State.Beta, "m_beta" },
    };

    [Fact]
    public void SetStateOpensTheScreenOfEachStateAndClosesTheLast()
    {
        // Boots with a wait and a click on Press, so the UI is running before states are set by
        // hand.
        new BootRun().Run("wait 240", "click Press");
        UIController ui = Game.Instance.UIController;
        // The field must hold a Component; its gameObject's activeSelf shows whether the screen is
        // open.
        Func<UIController.State, GameObject> screen = s =>
            ((Component)typeof(UIController).GetField(Screens[s], BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui)).gameObject;
        // Starts from whatever state boot reached, so the first pass also checks that this screen
        // closes.
        UIController.State last = ui.CurrentState;
        foreach (UIController.State state in Screens.Keys)
        {
            ui.SetState(state);
            Assert.Equal(state, ui.CurrentState);
            // PreviousState must be the state set on the pass before, or the boot state on the
            // first pass.
            Assert.Equal(last, ui.PreviousState);
            Assert.True(screen(state).activeSelf, state + " is shut");
            Assert.False(screen(last).activeSelf, last + " stayed open");
            last = state;
        }
    }
}
