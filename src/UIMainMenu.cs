/*
 * Runs the title menu: it enables or disables the entry buttons from save progress and build
 * flags, picks which button gets focus, and starts the matching state change when one is pressed.
 * OnEnable sets the buttons once. Update recomputes Continue and Level Select every frame and
 * rebuilds navigation only when they change. FixedUpdate polls a debug toggle. Every action
 * returns early while a fade is running, so a press during a transition can't start a second one.
 * New Game and Continue change state only in the callback handed to FadeTo.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using InControl;
using Chronos;

public class UIMainMenu : UIBaseMenu
{
  [SerializeField] private Button m_newGame;
  [SerializeField] private Button m_continue;
  [SerializeField] private Button m_levelSelect;
  [SerializeField] private Button m_debugLevelSelect;
  [SerializeField] private Button m_options;
  [SerializeField] private Button m_credits;
  [SerializeField] private Button m_quit;

  /// <summary>
  /// Set in OnEnable when the previous act index is non-zero. OnEnable never clears it, so it stays
  /// on across re-enables until FixedUpdate toggles it off.
  /// </summary>
  private bool m_debugMenuActive;


  protected override void OnEnable () {
    base.OnEnable();

    // Skips setup until the Game singleton exists and is loaded. The buttons then keep their
    // previous interactable values.
    if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded) {
      return;
    }

    if (Game.Instance.LevelManager.PreviousActIndex != 0) {
      m_debugMenuActive = true;
    }

    m_newGame.interactable = true;
    // Continue and Level Select unlock together once the first stage of act 0 is completed.
    m_continue.interactable = Game.Instance.LevelManager.GetAct(0).GetStage(0).IsCompleted == true;
    m_levelSelect.interactable = m_continue.interactable;
    m_options.interactable = Game.Instance.UIController.Options != null;
    m_credits.interactable = Game.Instance.UIController.Credits != null;

    m_debugLevelSelect.interactable = m_debugMenuActive;
    m_debugLevelSelect.gameObject.SetActive(m_debugMenuActive);

    // Showroom builds always lock Level Select. On returning from gameplay or pause, they also
    // start a FadeTo, since no load follows that would otherwise trigger one.
    if (Game.Instance.UIController.IsShowroomBuild) {
      m_levelSelect.interactable = false;
      if (Game.Instance.UIController.PreviousState == UIController.State.InGame || Game.Instance.UIController.PreviousState == UIController.State.Pause) {
        Game.Instance.UIController.FadeTo(1.0f, 0.0f, 0.25f);
      }
    }

    // Focus goes back to the button that opened the submenu being left, if it is still
    // interactable. Otherwise it falls to Continue, then New Game. Example: leaving Options with
    // Options enabled makes m_options the first interactable.
    if (Game.Instance.UIController.PreviousState == UIController.State.LevelSelect && m_levelSelect.interactable) {
      m_firstInteractable = m_levelSelect;
    }
    else if (Game.Instance.UIController.PreviousState == UIController.State.DebugLevelSelect && m_debugLevelSelect.interactable) {
      m_firstInteractable = m_debugLevelSelect;
    }
    else if (Game.Instance.UIController.PreviousState == UIController.State.Options && m_options.interactable) {
      m_firstInteractable = m_options;
    }
    else if (Game.Instance.UIController.PreviousState == UIController.State.Credits && m_credits.interactable) {
      m_firstInteractable = m_credits;
    }
    else if (m_continue.interactable) {
      m_firstInteractable = m_continue;
    }
    else {
      m_firstInteractable = m_newGame;
    }
  }


  protected override void Update () {
    base.Update();

    if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded) {
      return;
    }

    // The old values are kept so that UpdateNavigation runs only on the frame a stage completion,
    // or the showroom lock, actually changes one of the two buttons.
    bool continueInteractable = m_continue.interactable;
    bool lvlSelInteractable = m_levelSelect.interactable;

    m_continue.interactable = Game.Instance.LevelManager.GetAct(0).GetStage(0).IsCompleted == true;
    m_levelSelect.interactable = m_continue.interactable;

    if (Game.Instance.UIController.IsShowroomBuild) {
      m_levelSelect.interactable = false;
    }

    if (continueInteractable != m_continue.interactable || 
        lvlSelInteractable != m_levelSelect.interactable) {
      UpdateNavigation();
    }
  }


  private void FixedUpdate () {
    if (PlayerOptions.Instance.DebugActSelectToggled()) {
      m_debugMenuActive = !m_debugMenuActive;
      m_debugLevelSelect.interactable = m_debugMenuActive;
      m_debugLevelSelect.gameObject.SetActive(m_debugMenuActive);

      // The focus anchor and the current EventSystem selection are moved off the debug button, so
      // neither is left pointing at a hidden object.
      if (m_firstInteractable == m_debugLevelSelect) {
        m_firstInteractable = m_newGame;
      }

      if (EventSystem.current.currentSelectedGameObject == m_debugLevelSelect.gameObject) {
        EventSystem.current.SetSelectedGameObject(m_firstInteractable.gameObject);
      }

      UpdateNavigation();
    }
  }


  public void ShowroomNewGame () {
    NewGameInternal();
  }


  public void NewGame () {
    NewGameInternal();
  }


  public void NewGameInternal () {
    if (Game.Instance.UIController.IsFading) {
      return;
    }
    Game.Instance.UIController.FadeTo(0.0f, 1.0f, 0.25f, OnFadeNewGameComplete);
  }


  private void OnFadeNewGameComplete () {
    PlayerOptions playerOptions = PlayerOptions.Instance;

    // Off console, when controller mode is off and no mouse mode has been chosen yet, the player
    // is sent to the input-style state instead of starting play. UIMousePrompt.UseMouseLook sets
    // MouseModeSet, so this branch is only taken until a choice is made.
    if (!Application.isConsolePlatform && !playerOptions.ControllerModeActive && !playerOptions.MouseModeSet) {
      Game.Instance.UIController.SetState(UIController.State.MouseInputStyle);
    }
    else {
      // Setting MouseModeSet here means later New Game presses skip the input-style state as well.
      playerOptions.MouseModeSet = true;
      Game.Instance.UIController.SetState(UIController.State.InGame);
      Game.Instance.LevelManager.LoadAct(0);
      Game.Instance.LevelManager.LoadStage(0, 0);
    }
  }


  public void Continue () {
    if (Game.Instance.UIController.IsFading) {
      return;
    }
    Game.Instance.UIController.FadeTo(0.0f, 1.0f, 0.25f, OnFadeContinueComplete);
  }


  private void OnFadeContinueComplete () {
    // Find the next uncompleted stage
    int stage = 0;
    for (; stage < Game.Instance.LevelManager.GetAct(0).StageCount; stage++) {
      if (!Game.Instance.LevelManager.GetAct(0).GetStage(stage).IsCompleted) {
        break;
      }
    }

    // If every stage is completed, load the last one
    stage = Mathf.Min(stage, Game.Instance.LevelManager.GetAct(0).StageCount - 1);

    // Continue clears DebugLevelEntry before loading. The New Game path leaves the flag unchanged.
    Game.Instance.DebugLevelEntry = false;
    Game.Instance.UIController.SetState(UIController.State.InGame);
    Game.Instance.LevelManager.LoadAct(0);
    Game.Instance.LevelManager.LoadStage(stage, 0);
  }


  public void LevelSelect () {
    if (Game.Instance.UIController.IsFading) {
      return;
    }

    if (Game.Instance.UIController.IsShowroomBuild) {
      return;
    }

    Game.Instance.UIController.SetState(UIController.State.LevelSelect);
  }


  public void Options () {
    if (Game.Instance.UIController.IsFading) {
      return;
    }
    Game.Instance.UIController.SetState(UIController.State.Options);
  }


  public void Credits () {
    if (Game.Instance.UIController.IsFading) {
      return;
    }
    Game.Instance.UIController.SetState(UIController.State.Credits);
  }


  public void Wishlist () {
    if (Game.Instance.UIController.IsFading) {
      return;
    }

    if (Game.Instance.UIController.IsShowroomBuild) {
      return;
    }

    // Opens an external store page in the system browser. Showroom builds skip it.
    Application.OpenURL("http://store.steampowered.com/app/489140/");
  }


  public void ShowQuitPrompt () {
    // Focus is remembered before the prompt opens. If the selection is one of this menu's ordered
    // buttons, it becomes the anchor; otherwise Quit does. PromptCallback can then restore focus.
    Button selectedButton = null;
    if (EventSystem.current.currentSelectedGameObject != null) {
      selectedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
    }
    if (selectedButton != null && m_buttonOrder.Contains(selectedButton)) {
      m_firstInteractable = selectedButton;
    }
    else {
      m_firstInteractable = m_quit;
    }
    Game.Instance.UIController.ShowPrompt(I2.Loc.ScriptLocalization.Get("Quit"), I2.Loc.ScriptLocalization.Get("QuitQuestion"), true, PromptCallback);
  }


  private void PromptCallback (bool result) {
    if (result) {
      // Execution carries on after Application.Quit, so the focus-restoring code below also runs
      // when the player confirms.
      Application.Quit();
    }
    if (m_firstInteractable == null) {
      m_firstInteractable = m_quit;
    }
    Button selectedButton = null;
    if (EventSystem.current.currentSelectedGameObject != null) {
      selectedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
    }
    // The remembered button is reselected only if focus has been lost or has moved outside this
    // menu's buttons.
    if (selectedButton == null || !m_buttonOrder.Contains(selectedButton)) {
      EventSystem.current.SetSelectedGameObject(m_firstInteractable.gameObject);
    }
  }


  public void Quit () {
    if (Game.Instance.UIController.IsFading) {
      return;
    }
    ShowQuitPrompt();
  }


  public override void OnCancel () {
    if (Game.Instance.UIController.IsFading) {
      return;
    }
    base.OnCancel();
    // Cancel on the main menu has no parent to return to, so after the base handling it opens the
    // quit prompt.
    ShowQuitPrompt();
  }


  public void DebugLevelSelect () {
    if (Game.Instance.UIController.IsFading) {
      return;
    }
    Game.Instance.UIController.SetState(UIController.State.DebugLevelSelect);
  }
}
