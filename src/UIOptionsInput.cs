/*
 * Input settings screen that loads deadzone, vibration and mouse mode from PlayerOptions on
 * enable, writes deadzone and vibration back as their controls change, and saves on Back. It holds
 * one UIKeyBind row per action. ReplaceBinding takes a binding away from another action when a row
 * claims it. ShowInputPrompt and InputPromptCallback manage focus around the UIController prompt
 * shown while waiting for a key press.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using InControl;
using DarkTonic.MasterAudio;

public class UIOptionsInput : UIBaseMenu
{
	[SerializeField]
	private UIKeyBind[] m_keys = null;
	[SerializeField]
	private Slider m_deadzoneSlider = null;
    [SerializeField]
    private Toggle m_vibrateToggle = null;
    [SerializeField]
    private Toggle m_mouseToggle = null;

    [SerializeField]
    private GameObject m_menuBacking;
    [SerializeField]
    private GameObject m_pauseBacking;

    private float m_inputRefreshTimer;
    protected override void OnEnable()
    {
        base.OnEnable();

        if (Game.InstanceNoCreate == null || !Singleton<Game>.Instance.IsLoaded)
            return;

        PlayerOptions options = PlayerOptions.Instance;

        // Controls are set from the stored options each time the screen opens.
        m_deadzoneSlider.value = options.Deadzone;
        m_vibrateToggle.isOn = options.Vibrate;
        m_mouseToggle.isOn = options.MouseModeEnabled;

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
    }
    void OnDisable()
    {
    }

    protected override void OnLoadComplete()
    {
        base.OnLoadComplete();
    }

    protected override void Update()
    {
		base.Update();
    }

    public void SetAllKeys()
    {
        // Refreshes the display of every key row from its current bindings.
        foreach (UIKeyBind bind in m_keys)
            bind.SetBindings();
    }

	/// <summary>
	/// Finds the first action, other than ignoreAction, that already holds binding. It removes
	/// binding and gives that action targetBinding instead, if the row allows it. If a caller
	/// passes the rebound action's old binding as targetBinding, the two actions in effect swap
	/// keys.
	/// </summary>
	public void ReplaceBinding( BindingSource binding, BindingSource targetBinding, PlayerAction ignoreAction = null )
	{
        if (binding == null || targetBinding == null)
            return;

		foreach ( UIKeyBind bind in m_keys )
		{
			// Rows whose action cannot be resolved are skipped.
			PlayerAction action = PlayerOptions.Instance.GetPlayerAction(bind.Action);
			if (action == null)
				continue;

			// Skipping ignoreAction keeps the action that just received the binding from losing it
			// again.
			if (action == ignoreAction)
				continue;

			if (action.Bindings.Contains( binding ))
			{
				action.FindAndRemoveBinding( binding );
				if (bind.BindingAllowed(action, targetBinding, false))
					action.AddBinding( targetBinding );

                // Re-serializes and reloads the whole binding set after the edit, then refreshes
                // only the affected row. The break means at most one other action is changed.
                PlayerOptions.Instance.Bindings.Load(PlayerOptions.Instance.Bindings.Save());
                bind.SetBindings();

                break;
            }
		}
    }

    public void ResetControls()
    {
        // After the reset only the deadzone slider and vibrate toggle are refreshed. The key rows
        // and the mouse toggle are not refreshed here.
        PlayerOptions.Instance.ResetToDefault();

        m_deadzoneSlider.value = PlayerOptions.Instance.Deadzone;
        m_vibrateToggle.isOn = PlayerOptions.Instance.Vibrate;
    }
	
	public void DeadzoneChanged( float deadzone )
	{
        PlayerOptions.Instance.Deadzone = deadzone;
    }
    
    public void VibrateChanged( bool vibrate )
    {
        PlayerOptions.Instance.Vibrate = vibrate;

        if (vibrate)
        {
            // Gives a full-strength rumble as feedback. Invoke calls StopVibrate by name after
            // 0.33 s, so renaming that method breaks the stop.
            InputManager.ActiveDevice.Vibrate(1f);
            Invoke("StopVibrate", 0.33f);
        }
        else
        {
            // Turning vibration off also stops any rumble already running.
            InputManager.ActiveDevice.StopVibration();
        }
    }
    private void StopVibrate()
    {
        InputManager.ActiveDevice.StopVibration();
    }

    public void Back()
    {
        MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXCancel);
        SaveManager.Save();
        Singleton<Game>.Instance.UIController.SetState( UIController.State.Options );
    }

    public override void OnCancel()
    {
        base.OnCancel();
        Back();
    }

    public void ShowInputPrompt( PlayerOptions.Action action )
    {
        Selectable actionButton = null;
        foreach(UIKeyBind bind in m_keys)
        {
            // If several rows share the action, the last match becomes actionButton.
            if (bind.Action == action)
            {
                actionButton = bind.gameObject.GetComponent<Button>();
            }
        }

        Button selected = null;
        if (EventSystem.current.currentSelectedGameObject != null)
            selected = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
        // Focus goes back to the button selected now if it belongs to this menu's m_buttonOrder;
        // otherwise it goes to the row being rebound.
        if (selected != null && m_buttonOrder.Contains(selected))
            m_firstInteractable = selected;
        else
            m_firstInteractable = actionButton;

        // The prompt text is built from the enum name and is not localized. Its callback restores
        // focus when the prompt closes.
        Singleton<Game>.Instance.UIController.ShowPrompt("Press Input for " + action.ToString(), string.Empty, false, InputPromptCallback);
    }
    public void HideInputPrompt()
    {
        Singleton<Game>.Instance.UIController.HidePrompt(0.0f);
    }
    private void InputPromptCallback( bool result )
    {
        // Falls back to the first key row if no focus target was recorded.
        if(m_firstInteractable == null)
        {
            m_firstInteractable = m_keys[0].gameObject.GetComponent<Button>();
        }
        Button selected = null;

        if (EventSystem.current.currentSelectedGameObject != null)
            selected = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
        // Focus is restored only if nothing is selected or the selection lies outside this menu,
        // so a valid selection is kept.
        if (selected == null || !m_buttonOrder.Contains(selected))
        {
            EventSystem.current.SetSelectedGameObject(m_firstInteractable.gameObject);
            m_firstInteractable.Select();
        }
    }
}
