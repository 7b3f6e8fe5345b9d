/*
 * Reads input through the PlayerOptions bindings and turns it into world-space direction vectors
 * and press tests. Every reader checks IsInGame first, so menus, prompts, an active ragdoll and
 * auto-move all silence input. While burning, the direction readers return m_death.m_burningInput.
 * Keyboard move and look are smoothed with state kept in PlayerInput between calls. The buffered
 * attack flags are set and cleared by AttackCheck, and InputAttackPressed reports a buffered
 * primary attack as a press.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using InControl;

public partial class Player
{
    [System.Serializable]
    class PlayerInput
    {
        [System.NonSerialized]
        public Vector3 m_oldLookVector;
        [System.NonSerialized]
        public Vector3 m_oldMoveVector;
        [System.NonSerialized]
        public Vector3 m_lookSmoothVel;
        [System.NonSerialized]
        public float m_lookSmoothSpeed;
        public float m_keyboardSmoothTime = 0.05f;
        public float m_keyboardSmoothSpeed = 500000;
        /// <summary>
        /// Scales the mouse peek offset, together with an extra factor of 0.01.
        /// </summary>
        public float m_mousePeekSensitivity = 0.3f;
        [System.NonSerialized]
        public bool m_pauseDisabled;
    }
    [SerializeField] PlayerInput m_input = new PlayerInput();

    bool m_cachedAttack;
    bool m_cachedSecondaryAttack;

    public void DisablePauseScreen()
    {
        m_input.m_pauseDisabled = true;
    }

    public void ClearInputCache()
    {      
        m_cachedAttack = false;
        m_cachedSecondaryAttack = false;
        m_cachedShift = false;
    }

    /// <summary>
    /// Removing the handler before adding it keeps it registered only once if set-up runs again.
    /// </summary>
    void SetUpInput()
    {
        //NOTE: All particle systems need to be prewarmed.
        ParticleSystem[] systems = m_shifting.m_shiftCursor.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in systems)
        {
            ps.Play();
        }

        m_input.m_pauseDisabled = false;

        Singleton<PlayerOptions>.Instance.OnControllerModeChanged -= OnControllerModeChanged;
        Singleton<PlayerOptions>.Instance.OnControllerModeChanged += OnControllerModeChanged;
    }

    /// <summary>
    /// True only with a level loaded and the UI in InGame or Results, and only when no debug panel,
    /// prompt, free camera, ragdoll, auto-move or input-blocking dialog is active.
    /// </summary>
    bool IsInGame
    {
        get
        {
            if (Singleton<Game>.Instance.IsDebugAllowed && SRDebug.Instance.IsDebugPanelVisible)
                return false;

            if (Singleton<Game>.Instance.UIController.PromptActive)
                return false;

            if (Singleton<Game>.Instance.Camera.IsFollowing == false)
                return false;

            if (m_death.m_ragdoll.RagdollWeight > 0.0f)
                return false;

            if (m_autoMove)
                return false;

            if (Singleton<Game>.Instance.UIController.DialogActive == true && Singleton<Game>.Instance.UIController.Dialog.BlockingInput)
                return false;

            if (Singleton<Game>.Instance.LevelManager.CurrentLevel != null && Singleton<Game>.Instance.UIController.CurrentState == UIController.State.Results)
                return true;

            if (Singleton<Game>.Instance.LevelManager.CurrentLevel != null && Singleton<Game>.Instance.UIController.CurrentState == UIController.State.InGame)
                return true;

            return false;
        }
    }

    /// <summary>
    /// True when pause was just pressed, unless the UI is already in Results, Credits, Pause or an
    /// options screen, the debug panel is open, or pausing was disabled.
    /// </summary>
    bool InputPaused()
    {
        const bool k_JustPressed = true;

        if (Singleton<Game>.Instance.UIController.CurrentState == UIController.State.Results)
            return false;

        if (Singleton<Game>.Instance.UIController.CurrentState == UIController.State.Credits)
            return false;

        if (Singleton<Game>.Instance.UIController.CurrentState == UIController.State.Pause)
            return false;

        if (Singleton<Game>.Instance.IsDebugAllowed && SRDebug.Instance.IsDebugPanelVisible)
            return false;

        if (Singleton<Game>.Instance.UIController.CurrentState == UIController.State.Options ||
         Singleton<Game>.Instance.UIController.CurrentState == UIController.State.OptionsAudio ||
         Singleton<Game>.Instance.UIController.CurrentState == UIController.State.OptionsInput ||
         Singleton<Game>.Instance.UIController.CurrentState == UIController.State.OptionsGraphics ||
         Singleton<Game>.Instance.UIController.CurrentState == UIController.State.OptionsLanguage)
            return false;

        if (m_input.m_pauseDisabled)
            return false;

        PlayerAction pauseAction = Singleton<PlayerOptions>.Instance.Bindings.pause;

        return pauseAction.IsPressed && pauseAction.WasPressed == k_JustPressed;
    }

    /// <summary>
    /// False while dashing. True while burning whatever the stick says. Otherwise true when the
    /// lookAxis binding is past the deadzone.
    /// </summary>
    bool InputCanMove
    {
        get
        {
            if (IsInGame == false)
                return false;

            if (m_isAttackDashing)
                return false;

            if (m_death.m_burn.IsAlight)
                return true;

            PlayerTwoAxisAction lookAction = Singleton<PlayerOptions>.Instance.Bindings.lookAxis;

            return lookAction.Vector.magnitude > Singleton<PlayerOptions>.Instance.Deadzone;
        }
    }

    /// <summary>
    /// Returns zero unless the Root clock's time scale is exactly 1. Controller mode returns the
    /// raw axis. The keyboard path smooths the stored vector toward the axis and returns it
    /// normalized, so any input other than zero has length 1.
    /// </summary>
    public Vector3 InputMoveVector()
    {
        if (IsInGame == false)
            return Vector3.zero;

        if (Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").timeScale == 1.0f)
        {
            if (m_death.m_burn.IsAlight)
            {
                return m_death.m_burningInput;
            }

            if (Singleton<PlayerOptions>.Instance.ControllerModeActive)
            {
                PlayerTwoAxisAction moveAction = Singleton<PlayerOptions>.Instance.Bindings.lookAxis;
                return new Vector3(moveAction.X, 0.0f, moveAction.Y);
            }

            PlayerTwoAxisAction keyboardAction = Singleton<PlayerOptions>.Instance.Bindings.lookAxis;
            Vector3 moveVector = new Vector3(keyboardAction.X, 0.0f, keyboardAction.Y);
            if (m_input.m_keyboardSmoothTime != 0.0f)
            {
                m_input.m_oldMoveVector = Vector3.SmoothDamp(m_input.m_oldMoveVector, moveVector, ref m_input.m_lookSmoothVel, m_input.m_keyboardSmoothTime, m_input.m_keyboardSmoothSpeed * Time.fixedDeltaTime);
            }
            else
            {
                m_input.m_oldMoveVector = moveVector;
            }

            return m_input.m_oldMoveVector.normalized;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Offset of the mouse from the screen centre in pixels. lenSq holds the plain length, so
    /// anything farther than 1 pixel is normalized; for example, 300 pixels to the right gives
    /// (1,0).
    /// </summary>
    Vector2 MouseInputVector()
    {
        Vector3 screenCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f);
        Vector3 mouseVector = Input.mousePosition - screenCenter;

        Vector2 mouseInput;
        float lenSq = mouseVector.magnitude;
        if (lenSq > 1)
        {
            mouseInput = mouseVector.normalized;
        }
        else if (lenSq >= Singleton<PlayerOptions>.Instance.Deadzone)
        {
            mouseInput = mouseVector;
        }
        else
        {
            mouseInput = Vector2.zero;
        }

        return mouseInput;
    }

    /// <summary>
    /// The keyboard path smooths an angle rather than a vector, then returns the unit vector for
    /// that angle. No input returns zero and keeps the stored look.
    /// </summary>
    Vector3 InputLookVector()
    {
        if (m_autoMove)
        {
            return m_autoMoveDir.normalized;
        }

        if (IsInGame == false)
            return Vector3.zero;

        if (Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").timeScale == 1.0f)
        {
            if (m_death.m_burn.IsAlight)
            {
                return m_death.m_burningInput;
            }

            if (Singleton<PlayerOptions>.Instance.ControllerModeActive)
            {
                PlayerTwoAxisAction lookAction = Singleton<PlayerOptions>.Instance.Bindings.lookAxis;
                return new Vector3(lookAction.X, 0.0f, lookAction.Y);
            }

            PlayerTwoAxisAction keyboardAction = Singleton<PlayerOptions>.Instance.Bindings.lookAxis;
            if (keyboardAction.X == 0.0f && keyboardAction.Y == 0.0f)
            {
                return Vector3.zero;
            }

            // For example, a stored look of (0,0,1) is 0°. Input to the right, (1,0), asks for
            // 90°, and with smoothing each call moves part of the way there.
            float currentAngle = Mathf.Rad2Deg * Mathf.Atan2(m_input.m_oldLookVector.x, m_input.m_oldLookVector.z);
            float desiredAngle = Mathf.Rad2Deg * Mathf.Atan2(keyboardAction.X, keyboardAction.Y);

            if (m_input.m_keyboardSmoothTime != 0.0f)
            {
                currentAngle = Mathf.SmoothDampAngle(currentAngle, desiredAngle, ref m_input.m_lookSmoothSpeed, m_input.m_keyboardSmoothTime, m_input.m_keyboardSmoothSpeed * Time.fixedDeltaTime);
            }
            else
            {
                currentAngle = desiredAngle;
            }

            m_input.m_oldLookVector = new Vector3(Mathf.Sin(currentAngle * Mathf.Deg2Rad), 0.0f, Mathf.Cos(currentAngle * Mathf.Deg2Rad));

            return m_input.m_oldLookVector;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Controller mode, or mouse mode turned off, uses the current flat facing. Mouse mode uses the
    /// direction from the screen centre to the cursor.
    /// </summary>
    Vector3 InputAttackVector()
    {
        if (IsInGame == false)
            return Vector3.zero;

        if (m_death.m_burn.IsAlight)
        {
            return m_death.m_burningInput;
        }

        PlayerOptions options = Singleton<PlayerOptions>.Instance;

        if (options.ControllerModeActive || !options.MouseModeEnabled)
        {
            return new Vector3(gameObject.transform.forward.x, 0.0f, gameObject.transform.forward.z);
        }
        return InputShiftVector();
    }

    /// <summary>
    /// Gives the stick when it is past the deadzone and zero otherwise. A zero vector makes
    /// FindClosestTarget skip its direction preference.
    /// </summary>
    Vector3 InputAttackTargetVector()
    {
        if (IsInGame == false)
            return Vector3.zero;

        if (m_death.m_burn.IsAlight)
        {
            return m_death.m_burningInput;
        }

        PlayerOptions options = Singleton<PlayerOptions>.Instance;

        if (options.ControllerModeActive || !options.MouseModeEnabled)
        {
            PlayerTwoAxisAction lookAction = Singleton<PlayerOptions>.Instance.Bindings.lookAxis;
            Vector3 targetDir = new Vector3(lookAction.X, 0.0f, lookAction.Y);
            if (targetDir.magnitude > Singleton<PlayerOptions>.Instance.Deadzone)
            {
                return targetDir;
            }

            return Vector3.zero;
        }
        return InputShiftVector();
    }

    /// <summary>
    /// Direction for aiming the shift cursor. Auto-move returns its direction even outside
    /// IsInGame, and any Root time scale other than 1 returns zero.
    /// </summary>
    Vector3 InputShiftVector()
    {
        if (m_autoMove)
        {
            return m_autoMoveDir.normalized;
        }

        if (IsInGame == false)
            return Vector3.zero;

        if (Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").timeScale == 1.0f)
        {
            if (m_death.m_burn.IsAlight)
            {
                return m_death.m_burningInput;
            }

            PlayerOptions options = Singleton<PlayerOptions>.Instance;

            if (options.ControllerModeActive || !options.MouseModeEnabled)
            {
                PlayerTwoAxisAction lookAction = Singleton<PlayerOptions>.Instance.Bindings.lookAxis;
                return new Vector3(lookAction.X, 0.0f, lookAction.Y);
            }

            Vector2 mouseInput = MouseInputVector();
            return new Vector3(mouseInput.x, 0.0f, mouseInput.y);
        }

        return Vector3.zero;
    }

    bool InputShiftPressed()
    {
        const bool k_JustPressed = true;

        if (IsInGame == false)
            return false;

        if (m_death.m_burn.IsAlight)
            return false;

        PlayerAction shiftAction = Singleton<PlayerOptions>.Instance.Bindings.shift;
        return shiftAction.IsPressed && shiftAction.WasPressed == k_JustPressed;
    }

    /// <summary>
    /// Controller mode reads the active device's right stick directly. Otherwise the peek button
    /// decides.
    /// </summary>
    bool InputCanPeek()
    {
        if (IsInGame == false)
            return false;

        PlayerOptions options = Singleton<PlayerOptions>.Instance;
        if (options.ControllerModeActive)
        {
            return InputManager.ActiveDevice.RightStick.Vector.magnitude > options.Deadzone;
        }

        return options.Bindings.peek.IsPressed;
    }

    /// <summary>
    /// In mouse mode, returns the mouse offset from the shift cursor's screen point, scaled by
    /// sensitivity × 0.01 and capped at length 1. For example, 200 pixels at 0.3 gives 0.6, while
    /// 500 pixels gives 1.5 and is cut to 1. LookOffset multiplies the result by m_lookMaxDist.
    /// </summary>
    Vector3 InputPeekVector()
    {
        if (IsInGame == false)
            return Vector3.zero;

        PlayerOptions options = Singleton<PlayerOptions>.Instance;
        if (options.ControllerModeActive)
        {
            PlayerTwoAxisAction lookAction = Singleton<PlayerOptions>.Instance.Bindings.peekAxis;
            return new Vector3(lookAction.X, 0.0f, lookAction.Y);
        }
        else
        {
            if (!options.MouseModeEnabled)
            {
                return InputAttackVector();
            }

            Vector2 mouseInput;
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(m_shifting.m_shiftCursorPos);
            Vector3 mouseVector = Input.mousePosition - screenPoint;

            mouseVector *= m_input.m_mousePeekSensitivity * 0.01f;

            if (mouseVector.magnitude > 1.0f)
            {
                mouseInput = mouseVector.normalized;
            }
            else
            {
                mouseInput = mouseVector;
            }
            return new Vector3(mouseInput.x, 0.0f, mouseInput.y);
        }
    }

    /// <summary>
    /// A buffered primary attack counts as a press every call until AttackCheck clears it.
    /// </summary>
    bool InputAttackPressed()
    {
        const bool k_JustPressed = true;

        if (IsInGame == false)
            return false;

        if (m_death.m_burn.IsAlight)
            return false;

        if(m_cachedAttack)
        {
            return true;
        }

        PlayerAction attackAction = Singleton<PlayerOptions>.Instance.Bindings.attack;
        return attackAction.IsPressed && attackAction.WasPressed == k_JustPressed;
    }

    bool InputSecondaryAttackPressed()
    {
        return false;
    }

    public bool InputTauntPressed()
    {
        return false;
    }

    public bool InputGrabPressed()
    {
        const bool k_JustPressed = true;

        if (IsInGame == false)
            return false;

        PlayerAction grabAction = Singleton<PlayerOptions>.Instance.Bindings.interact;
        return grabAction.IsPressed && grabAction.WasPressed == k_JustPressed;
    }

    /// <summary>
    /// Reports the interact button while held, not only on the frame it is pressed.
    /// </summary>
    public bool InputInteractDown()
    {
        const bool k_JustPressed = true;

        if (IsInGame == false)
            return false;

        PlayerAction grabAction = Singleton<PlayerOptions>.Instance.Bindings.interact;
        return grabAction.IsPressed == k_JustPressed;
    }

    /// <summary>
    /// Restarts every particle system on the shift cursor when the controller mode changes.
    /// </summary>
    void OnControllerModeChanged()
    {
        if (m_shifting.m_shiftCursor == null)
            return;

        //This makes sure particles are prewarmed, makes it look cooler when re-activating input mode :o
        ParticleSystem[] systems = m_shifting.m_shiftCursor.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < systems.Length; ++i)
        {
            ParticleSystem ps = systems[i];
            ps.Play();
        }
    }
}
