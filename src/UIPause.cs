/*
 * Pause menu. On enable it pauses the Chronos "Root" clock and starts a coroutine that ramps the
 * master AudioMixer's high-pass filter and music volume reduction over half a second. Resuming,
 * through Back or the pause binding, restores the clock's earlier paused state and clears the
 * mixer overrides. Quitting asks for confirmation through a UIController prompt, then fades out,
 * unloads the stage and moves to a level select or the main menu. Which button gets focus depends
 * on the state the menu was opened from.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using System;
using System.Collections;
using InControl;
using I2.Loc;
using Chronos;
using DarkTonic.MasterAudio;

public class UIPause : UIBaseMenu
{
	[SerializeField]
	private Button m_resume = null;
	[SerializeField]
	private Button m_quit = null;
	[SerializeField]
	private Button m_options = null;

    [SerializeField]
    private AudioMixer m_masterMixer;

    private IEnumerator m_pauseEffectFadeIn;
    /// <summary>
    /// Captured only when the menu is opened from InGame. Coming back from Options keeps the
    /// earlier value rather than recording the forced pause.
    /// </summary>
    private bool m_pauseBackup;

    [SerializeField]
    private float m_highPassCutoffTarget = 500f;
    [SerializeField]
    private float m_highpassResonanceTarget = 5f;
    [SerializeField]
    private float m_pauseMenuVolumeReductionDB = -10f;

    protected override void OnEnable()
    {
        base.OnEnable();

        if (Game.InstanceNoCreate == null || !Singleton<Game>.Instance.IsLoaded)
            return;

		if (Singleton<Game>.Instance.UIController.PreviousState == UIController.State.InGame)
        {
            m_pauseBackup = Chronos.Singleton<Timekeeper>.instance.Clock("Root").paused;
        }
		
		// Pausing comes after the capture above; capturing afterwards would always record true.
		Chronos.Singleton<Timekeeper>.instance.Clock("Root").paused = true;

        if (Singleton<Game>.Instance.UIController.PreviousState == UIController.State.InGame)
        {
            // The selection is cleared and Resume becomes the focus target when arriving from
            // gameplay. Arriving from Options focuses the Options button instead.
            EventSystem.current.SetSelectedGameObject( null );
            m_firstInteractable = m_resume;
        }
        else if (Singleton<Game>.Instance.UIController.PreviousState == UIController.State.Options && m_options.interactable)
        {
            EventSystem.current.SetSelectedGameObject( null );
            m_firstInteractable = m_options;
        }

        // The ramp restarts from zero every time the menu is enabled, including on return from
        // Options.
        m_pauseEffectFadeIn = PauseEffectFadeIn();
        StartCoroutine(m_pauseEffectFadeIn);
    }

    /// <summary>
    /// Each parameter moves linearly over 0.5 s: cutoff from 0 to its target, resonance from 1, and
    /// music from 0 dB. With the defaults at 0.25 s that gives cutoff 250, resonance 3 and -5 dB.
    /// The loop's last step stops short of 0.5 s, so the exact targets are set after it.
    /// </summary>
    IEnumerator PauseEffectFadeIn()
    {
        float timer = 0f;
        do
        {
            m_masterMixer.SetFloat("HighpassCutoff", timer / 0.5f * m_highPassCutoffTarget);
            m_masterMixer.SetFloat("HighpassResonance", 1f + (timer / 0.5f) * (m_highpassResonanceTarget - 1f));
            m_masterMixer.SetFloat("MusicVolumeOverride", (timer / 0.5f) * m_pauseMenuVolumeReductionDB);
            timer += Time.deltaTime;

            yield return null;
        } while (timer < 0.5f);

        m_masterMixer.SetFloat("HighpassCutoff", m_highPassCutoffTarget);
        m_masterMixer.SetFloat("HighpassResonance", m_highpassResonanceTarget);
        m_masterMixer.SetFloat("MusicVolumeOverride", m_pauseMenuVolumeReductionDB);
    }

    public void Options()
	{
		Singleton<Game>.Instance.UIController.SetState( UIController.State.Options );
	}

	public void ShowQuitPrompt()
	{
        Button selected = null;
        if (EventSystem.current.currentSelectedGameObject != null)
            selected = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
        // Records the focused button so it can be reselected when the prompt closes.
        if (selected != null && m_buttonOrder.Contains(selected))
            m_firstInteractable = selected;
        else
            m_firstInteractable = m_quit;
        Singleton<Game>.Instance.UIController.ShowPrompt( ScriptLocalization.Get( "Quit" ), ScriptLocalization.Get( "QuitQuestion" ), true, PromptCallback );
	}

    private void PromptCallback( bool result )
    {
        if (result)
        {
            // On confirm, a fade starts with OnFadeOutComplete as its callback. The focus
            // restoring below runs either way.
            Singleton<Game>.Instance.UIController.FadeTo(0.0f, 1f, 0.25f, OnFadeOutComplete, true );
        }

        if(m_firstInteractable == null)
        {
            m_firstInteractable = m_quit;
        }

        Button selected = null;
        if (EventSystem.current.currentSelectedGameObject != null)
            selected = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();

        if (selected == null || !m_buttonOrder.Contains(selected))
        {
            EventSystem.current.SetSelectedGameObject(m_firstInteractable.gameObject);
        }
    }

	private void OnFadeOutComplete()
	{
        MasterAudio.StopAllOfSound("Alarm");
        Singleton<Game>.Instance.ReleasePlayer(false);
        Singleton<Game>.Instance.LevelManager.UnloadStage();
        if (!Singleton<Game>.Instance.UIController.IsShowroomBuild)
        {
            // A PreviousActIndex of 0 goes to LevelSelect and any other value to DebugLevelSelect.
            // Showroom builds always go to the main menu.
            if (Singleton<Game>.Instance.LevelManager.PreviousActIndex == 0)
                Singleton<Game>.Instance.UIController.SetState(UIController.State.LevelSelect);
            else
                Singleton<Game>.Instance.UIController.SetState(UIController.State.DebugLevelSelect);
        }
        else
        {
            Singleton<Game>.Instance.UIController.SetState(UIController.State.MainMenu);
        }

		// Unpauses the clock unconditionally, ignoring m_pauseBackup, because the level has been
		// left.
		Chronos.Singleton<Timekeeper>.instance.Clock("Root").paused = false;
        StopHighPass();
    }

    private void StopHighPass()
    {
        // The coroutine is stopped first so that a ramp still running cannot rewrite the
        // parameters after they are cleared.
        StopCoroutine(m_pauseEffectFadeIn);
        m_masterMixer.ClearFloat("HighpassCutoff");
        m_masterMixer.ClearFloat("HighpassResonance");
        m_masterMixer.ClearFloat("MusicVolumeOverride");
    }

    public void Quit()
	{
		ShowQuitPrompt();
	}

    public void Back()
    {
        MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXCancel);
        // The player's input cache is cleared before control returns to gameplay.
        Singleton<Game>.Instance.Player.ClearInputCache();
        Singleton<Game>.Instance.UIController.SetState( UIController.State.InGame );
        Chronos.Singleton<Timekeeper>.instance.Clock("Root").paused = m_pauseBackup;
        StopHighPass();
    }

    /// <summary>
    /// Unlike the options screens, this skips base.OnCancel and calls only Back.
    /// </summary>
    public override void OnCancel()
    {
        Back();
    }

    void FixedUpdate()
    {
        PlayerAction pause = PlayerOptions.Instance.Bindings.pause;
        // IsPressed together with WasPressed catches only the step in which pause went down, so
        // one press resumes once. base.OnCancel runs here before Back.
        if (pause.IsPressed && pause.WasPressed)
        {
            base.OnCancel();
            Back();
        }
    }
}
