/*
 * Asks the player to choose between mouse-look and keyboard controls before play begins. Enabling
 * it fades in and pauses the Chronos "Root" clock. UseMouseLook rebinds the Shift and Attack
 * actions, sets MouseModeSet, and calls Back, which fades out and loads stage 0 of act 0. Every
 * exit path here that unpauses the clock also calls StopHighPass to drop the audio-mixer
 * overrides. A separate confirm-prompt path unloads the stage and returns to a level-select or
 * main-menu state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;
using Chronos;
using System.Collections;
using InControl;

public class UIMousePrompt : UIBaseMenu
{
  /// <summary>
  /// Mixer whose exposed parameters HighpassCutoff, HighpassResonance and MusicVolumeOverride are
  /// ramped and cleared here.
  /// </summary>
  [SerializeField] private AudioMixer m_masterMixer;
  [SerializeField] private float m_highPassCutoffTarget = 500f;
  [SerializeField] private float m_highpassResonanceTarget = 5f;
  [SerializeField] private float m_pauseMenuVolumeReductionDB = -10f;

  private IEnumerator m_pauseEffectFadeIn;


  protected override void OnEnable () {
    base.OnEnable();

    if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded) {
      return;
    }

    Game.Instance.UIController.FadeTo(1.0f, 0.0f, 0.3f);

    // Pauses gameplay time while the prompt is open. The fade-out callbacks unpause it.
    Timekeeper.instance.Clock("Root").paused = true;
  }


  public void OnSelect () {
    MasterAudio.PlaySound(Game.Instance.UIController.SFXChangeSelection);
  }


  private IEnumerator PauseEffectFadeIn () {
    float timer = 0.0f;
    // The do-while sets the parameters at timer 0 before the first frame. Each one moves linearly
    // over 0.5 seconds and is then set exactly to its target. Example: at 0.25 s with the
    // defaults, cutoff is 250, resonance 1 + 0.5 × 4 = 3, and music volume −5 dB.
    do {
      m_masterMixer.SetFloat("HighpassCutoff", (timer / 0.5f) * m_highPassCutoffTarget);
      m_masterMixer.SetFloat("HighpassResonance", 1.0f + (timer / 0.5f) * (m_highpassResonanceTarget - 1.0f));
      m_masterMixer.SetFloat("MusicVolumeOverride", (timer / 0.5f) * m_pauseMenuVolumeReductionDB);
      timer += Time.deltaTime;
      yield return null;
    } while (timer < 0.5f);
    m_masterMixer.SetFloat("HighpassCutoff", m_highPassCutoffTarget);
    m_masterMixer.SetFloat("HighpassResonance", m_highpassResonanceTarget);
    m_masterMixer.SetFloat("MusicVolumeOverride", m_pauseMenuVolumeReductionDB);
  }


  private void PromptCallback (bool result) {
    if (result) {
      Game.Instance.UIController.FadeTo(0.0f, 1.0f, 0.25f, OnFadeOutComplete);
    }
    Button selectedButton = null;
    if (EventSystem.current.currentSelectedGameObject != null) {
      selectedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
    }
    // Reselects the first interactable only when focus has left this menu's ordered buttons.
    if (selectedButton == null || !m_buttonOrder.Contains(selectedButton)) {
      EventSystem.current.SetSelectedGameObject(m_firstInteractable.gameObject);
    }
  }


  private void OnFadeOutComplete () {
    MasterAudio.StopAllOfSound("Alarm");
    Game.Instance.ReleasePlayer(false);
    // The stage is unloaded before choosing the menu. Outside showroom builds, act index 0 leads
    // to Level Select and any other index leads to Debug Level Select. Showroom builds go to the
    // main menu.
    Game.Instance.LevelManager.UnloadStage();

    if (!Game.Instance.UIController.IsShowroomBuild) {
      if (Game.Instance.LevelManager.PreviousActIndex == 0) {
        Game.Instance.UIController.SetState(UIController.State.LevelSelect);
      }
      else {
        Game.Instance.UIController.SetState(UIController.State.DebugLevelSelect);
      }
    }
    else {
      Game.Instance.UIController.SetState(UIController.State.MainMenu);
    }
    Timekeeper.instance.Clock("Root").paused = false;
    StopHighPass();
  }


  private void StopHighPass () {
    if (m_pauseEffectFadeIn != null) {
      StopCoroutine(m_pauseEffectFadeIn);
    }
    // ClearFloat hands each exposed parameter back to the mixer's snapshot value, undoing any
    // ramp.
    m_masterMixer.ClearFloat("HighpassCutoff");
    m_masterMixer.ClearFloat("HighpassResonance");
    m_masterMixer.ClearFloat("MusicVolumeOverride");
  }


  public void Back () {
    Game.Instance.UIController.FadeTo(0.0f, 1.0f, 0.25f, OnFadeNewGameComplete);
  }


  private void OnFadeNewGameComplete () {
    Game.Instance.UIController.SetState(UIController.State.InGame);
    Game.Instance.LevelManager.LoadAct(0);
    Game.Instance.LevelManager.LoadStage(0, 0);
    Timekeeper.instance.Clock("Root").paused = false;
    StopHighPass();
  }


  public override void OnCancel () {
    Back();
  }


  public void UseMouseLook (bool useMouseLook) {
    PlayerAction action = PlayerOptions.Instance.GetPlayerAction(PlayerOptions.Action.Shift);
    action.ClearBindings();
    if (useMouseLook) {
      // Both modes bind the same mouse button and key. Only the order they are added in differs,
      // with the mouse button first in mouse mode.
      action.AddDefaultBinding(Mouse.RightButton);
      action.AddDefaultBinding(Key.Space);
      PlayerOptions.Instance.MouseModeSelected = true;
    }
    else {
      action.AddDefaultBinding(Key.Space);
      action.AddDefaultBinding(Mouse.RightButton);
      PlayerOptions.Instance.MouseModeSelected = false;
    }
    // Gamepad bindings are added in both modes, so a controller works whichever style is chosen.
    action.AddDefaultBinding(InputControlType.Action1);
    action.AddDefaultBinding(InputControlType.RightBumper);

    action = PlayerOptions.Instance.GetPlayerAction(PlayerOptions.Action.Attack);
    action.ClearBindings();
    if (useMouseLook) {
      action.AddDefaultBinding(Mouse.LeftButton);
      // Attack uses Command on macOS player and editor builds and Control elsewhere.
      if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor) {
        action.AddDefaultBinding(Key.Command);
      }
      else {
        action.AddDefaultBinding(Key.Control);
      }
    }
    else {
      if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor) {
        action.AddDefaultBinding(Key.Command);
      }
      else {
        action.AddDefaultBinding(Key.Control);
      }
      action.AddDefaultBinding(Mouse.LeftButton);
    }
    action.AddDefaultBinding(InputControlType.Action3);
    action.AddDefaultBinding(InputControlType.LeftBumper);

    // Marks the choice as made, so UIMainMenu's New Game skips this prompt afterwards.
    PlayerOptions.Instance.MouseModeSet = true;
    Back();
  }
}
