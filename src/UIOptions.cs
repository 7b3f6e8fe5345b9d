/*
 * Top-level options menu that routes to the input, audio, graphics and language sub-screens by
 * setting UIController states. It returns to the main menu or the pause menu depending on whether
 * a level is loaded. On enable it sets focus to the button of the sub-screen the player just left,
 * sets the backing panels and enables or disables the language and input buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using InControl;
using DarkTonic.MasterAudio;

public class UIOptions : UIBaseMenu
{
	[SerializeField]
	private Button m_input = null;
	[SerializeField]
	private Button m_audio = null;
    [SerializeField]
    private Button m_graphics = null;
    [SerializeField]
	private Button m_language = null;
	[SerializeField]
	private Button m_back = null;

    [SerializeField]
    private GameObject m_menuBacking;
    [SerializeField]
    private GameObject m_pauseBacking;
    protected override void OnEnable()
    {
        base.OnEnable();

        // base.OnEnable always runs, but the rest of the setup needs a loaded Game and is skipped
        // otherwise.
        if (Game.InstanceNoCreate == null || !Singleton<Game>.Instance.IsLoaded)
            return;

        if (Singleton<Game>.Instance.UIController.IsShowroomBuild)
        {
            // Showroom builds disable the language button, which also stops the language check
            // below from choosing it as the focus target.
            m_language.interactable = false;
        }

        // m_firstInteractable comes from UIBaseMenu and picks the button to focus. Returning from
        // a sub-screen selects that sub-screen's button, but only if the button is interactable.
        // m_input.interactable is read here before the mouse-mode check below sets it, so it holds
        // the value from the previous enable.
        if (Singleton<Game>.Instance.UIController.PreviousState == UIController.State.OptionsInput && m_input.interactable)
            m_firstInteractable = m_input;
        if (Singleton<Game>.Instance.UIController.PreviousState == UIController.State.OptionsAudio && m_audio.interactable)
            m_firstInteractable = m_audio;
        if(Singleton<Game>.Instance.UIController.PreviousState == UIController.State.OptionsGraphics && m_graphics.interactable)
            m_firstInteractable = m_graphics;
        if (Singleton<Game>.Instance.UIController.PreviousState == UIController.State.OptionsLanguage && m_language.interactable)
            m_firstInteractable = m_language;

        // The menu backing is always hidden. The pause backing shows only when a level is active,
        // meaning the menu was reached from pause.
        if (Singleton<Game>.Instance.LevelManager.CurrentLevel == null)
        {
            m_menuBacking.SetActive(false);
            m_pauseBacking.SetActive(false);
        }
        else
        {
            m_menuBacking.SetActive(false);
            m_pauseBacking.SetActive(true);
        }

        // The input button is usable only when PlayerOptions.MouseModeSet is true.
        if (PlayerOptions.Instance.MouseModeSet)
        {
            m_input.interactable = true;
        }
        else
        {
            m_input.interactable = false;
        }
    }
    protected override void Update()
    {
        base.Update();
    }

    public void Input()
    {
        Singleton<Game>.Instance.UIController.SetState(UIController.State.OptionsInput);
    }

    public void Audio()
    {
        Singleton<Game>.Instance.UIController.SetState(UIController.State.OptionsAudio);
    }

    public void Graphics()
    {
        Singleton<Game>.Instance.UIController.SetState(UIController.State.OptionsGraphics);
    }

    public void Language()
    {
        Singleton<Game>.Instance.UIController.SetState(UIController.State.OptionsLanguage);
    }

    public void Back()
    {
        MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXCancel);
        // No current level means the menu was opened from the main menu; otherwise it goes back to
        // the pause menu.
        if (Singleton<Game>.Instance.LevelManager.CurrentLevel == null)
        {
            Singleton<Game>.Instance.UIController.SetState(UIController.State.MainMenu);
        }
        else
        {
            Singleton<Game>.Instance.UIController.SetState(UIController.State.Pause);
        }
    }

    public override void OnCancel()
    {
        base.OnCancel();
        Back();
    }
}
