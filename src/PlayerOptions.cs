/*
 * Singleton that owns the player's InControl action set, its input preferences and its saved audio
 * levels, and that decides on each physics step whether a controller or mouse and keyboard is in
 * use. FixedUpdate reads key, mouse and device input to set the controller flag, hides or shows
 * the cursor and raises OnControllerModeChanged. GetActionIcon then uses that flag and the
 * mouse-mode flag to pick which binding supplies an on-screen prompt. Prompt sprites come from
 * arrays loaded in Awake, and Xbox or PlayStation art follows the active device unless
 * OverrideButtonGraphics has fixed it. Save and Load handle an input block and a sound block in a
 * JSON object.
 */
using System;
using UnityEngine;
using InControl;

public class PlayerOptions : Singleton<PlayerOptions>, Savable
{

    /// <summary>
    /// Filter for GetActionIcon. Any follows the current controller flag, and NotController means
    /// keyboard, plus mouse when mouse mode is on or the input options screen is showing.
    /// </summary>
    public enum InputType
    {
        Any,
        Controller,
        NotController,
        Keyboard,
        Mouse
    };

    /// <summary>
    /// Logical actions that GetPlayerAction resolves to fields of the binding set.
    /// </summary>
    public enum Action
    {
        Up,
        Down,
        Left,
        Right,
        Shift,
        Attack,
        Interact,
        Taunt,
        Peek,
        Submit,
        Cancel
    };

    /// <summary>
    /// Most values copy InControl's InputControlType numbers, so a device binding's Control can be
    /// cast straight to Button in GetActionIcon.
    /// </summary>
    public enum Button
    {
        Action1 = (int)InputControlType.Action1,
        Action2 = (int)InputControlType.Action2,
        Action3 = (int)InputControlType.Action3,
        Action4 = (int)InputControlType.Action4,
        DPadLeft = (int)InputControlType.DPadLeft,
        DPadRight = (int)InputControlType.DPadRight,
        DPadUp = (int)InputControlType.DPadUp,
        DPadDown = (int)InputControlType.DPadDown,
        LeftTrigger = (int)InputControlType.LeftTrigger,
        LeftBumper = (int)InputControlType.LeftBumper,
        LeftStickButton = (int)InputControlType.LeftStickButton,
        RightTrigger = (int)InputControlType.RightTrigger,
        RightBumper = (int)InputControlType.RightBumper,
        RightStickButton = (int)InputControlType.RightStickButton,

        LeftStickUp = (int)InputControlType.LeftStickUp,
        LeftStickDown = (int)InputControlType.LeftStickDown,
        LeftStickLeft = (int)InputControlType.LeftStickLeft,
        LeftStickRight = (int)InputControlType.LeftStickRight,

        RightStickUp = (int)InputControlType.RightStickUp,
        RightStickDown = (int)InputControlType.RightStickDown,
        RightStickLeft = (int)InputControlType.RightStickLeft,
        RightStickRight = (int)InputControlType.RightStickRight,

        /// <summary>
        /// Whole-stick entries are built as offsets from None rather than copied from InControl;
        /// GetButtonIcon has a slot for each, and the Peek controller prompt uses RightStick.
        /// </summary>
        RightStick = (int)InputControlType.None + 401,
        LeftStick = (int)InputControlType.None + 400
    };


    /// <summary>
    /// InControl action set holding every bindable action; the constructor gives each action its
    /// default keys, mouse buttons and controller inputs, and the set's Reset and Load replace the
    /// current bindings.
    /// </summary>
    [Serializable]
    public class PlayerControlBindings : PlayerActionSet
    {
        public PlayerAction lookLeft;
        public PlayerAction lookRight;
        public PlayerAction lookUp;
        public PlayerAction lookDown;

        public PlayerAction peekLeft;
        public PlayerAction peekRight;
        public PlayerAction peekUp;
        public PlayerAction peekDown;

        public PlayerAction shift;
        public PlayerAction attack;
        public PlayerAction interact;
        public PlayerAction peek;

        public PlayerAction submit;
        public PlayerAction cancel;
        public PlayerTwoAxisAction lookAxis;
        public PlayerTwoAxisAction peekAxis;
        public PlayerAction pause;

        /// <summary>
        /// The debug combos are two-axis actions; the Toggled methods treat a vector of (-1,-1) as
        /// the combo being held.
        /// </summary>
        public PlayerTwoAxisAction debugMenu;
        public PlayerTwoAxisAction debugLevelSelect;
        public PlayerTwoAxisAction debugActSelect;
        public PlayerAction debugPin0;
        public PlayerAction debugPin1;
        public PlayerAction debugPin2;
        public PlayerAction debugPin3;
        public PlayerAction debugPin4;
        public PlayerAction debugPin5;

        public PlayerControlBindings()
        {
            // Each look direction takes an arrow key, a WASD letter, the left stick and the d-pad.
            lookLeft = CreatePlayerAction("Look Left");
            lookLeft.AddDefaultBinding(Key.LeftArrow);
            lookLeft.AddDefaultBinding(Key.A);
            lookLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
            lookLeft.AddDefaultBinding(InputControlType.DPadLeft);

            lookRight = CreatePlayerAction("Look Right");
            lookRight.AddDefaultBinding(Key.RightArrow);
            lookRight.AddDefaultBinding(Key.D);
            lookRight.AddDefaultBinding(InputControlType.LeftStickRight);
            lookRight.AddDefaultBinding(InputControlType.DPadRight);

            lookUp = CreatePlayerAction("Look Up");
            lookUp.AddDefaultBinding(Key.UpArrow);
            lookUp.AddDefaultBinding(Key.W);
            lookUp.AddDefaultBinding(InputControlType.LeftStickUp);
            lookUp.AddDefaultBinding(InputControlType.DPadUp);


            lookDown = CreatePlayerAction("LookDown");
            lookDown.AddDefaultBinding(Key.DownArrow);
            lookDown.AddDefaultBinding(Key.S);
            lookDown.AddDefaultBinding(InputControlType.LeftStickDown);
            lookDown.AddDefaultBinding(InputControlType.DPadDown);

            // CreateTwoAxisPlayerAction takes negative X, positive X, negative Y and positive Y in
            // that order, so down is passed before up.
            lookAxis = CreateTwoAxisPlayerAction(lookLeft, lookRight, lookDown, lookUp);
    
            // Peek directions have right-stick defaults only, so the peek axis has no keyboard
            // default.
            peekLeft = CreatePlayerAction("Peek Left");
            peekLeft.AddDefaultBinding(InputControlType.RightStickLeft);

            peekRight = CreatePlayerAction("Peek Right");
            peekRight.AddDefaultBinding(InputControlType.RightStickRight);

            peekUp = CreatePlayerAction("Peek Up");
            peekUp.AddDefaultBinding(InputControlType.RightStickUp);


            peekDown = CreatePlayerAction("PeekDown");
            peekDown.AddDefaultBinding(InputControlType.RightStickDown);

            peekAxis = CreateTwoAxisPlayerAction(peekLeft, peekRight, peekDown, peekUp);

            shift = CreatePlayerAction("Shift");
            shift.AddDefaultBinding(Key.Space);
            shift.AddDefaultBinding(Mouse.RightButton);
            shift.AddDefaultBinding(InputControlType.Action1);
            shift.AddDefaultBinding(InputControlType.RightBumper);

            attack = CreatePlayerAction("Attack");
            attack.AddDefaultBinding(Mouse.LeftButton);
            // Attack's keyboard default is Command in the macOS editor and player, and Control on
            // other platforms.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                attack.AddDefaultBinding(Key.Command);
            }
            else
            {
                attack.AddDefaultBinding(Key.Control);
            }
            attack.AddDefaultBinding(InputControlType.Action3);
            attack.AddDefaultBinding(InputControlType.LeftBumper);

            interact = CreatePlayerAction("Interact");
            interact.AddDefaultBinding(Key.E);
            interact.AddDefaultBinding(Mouse.MiddleButton);
            interact.AddDefaultBinding(InputControlType.Action2);

            // Peek has a keyboard default only; its controller prompt comes from the right-stick
            // special case in GetActionIcon.
            peek = CreatePlayerAction("Peek");
            peek.AddDefaultBinding(Key.Shift);

            submit = CreatePlayerAction("Submit");
            submit.AddDefaultBinding(Mouse.LeftButton);
            submit.AddDefaultBinding(Key.Return);
            submit.AddDefaultBinding(Key.Space);
            submit.AddDefaultBinding(InputControlType.Action1);


            cancel = CreatePlayerAction("Cancel");
            cancel.AddDefaultBinding(Key.Backspace);
            cancel.AddDefaultBinding(Key.Escape);
            cancel.AddDefaultBinding(InputControlType.Action2);

            // Escape is a default for both Cancel and Pause, so one press registers on both
            // actions.
            pause = CreatePlayerAction("Pause");
            pause.AddDefaultBinding(Key.Escape);
            pause.AddDefaultBinding(InputControlType.Options);
            pause.AddDefaultBinding(InputControlType.Start);

            // Each combo uses step1 as negative X, step2 as negative Y and the unbound step3 for
            // both positive sides. The vector therefore reaches (-1,-1) only with step1 and step2
            // held together, for example Left Shift with Right Shift, or both bumpers.
            PlayerAction debugMenuStep1Action = CreatePlayerAction("debugMenuStep1");
            debugMenuStep1Action.AddDefaultBinding(Key.LeftShift);
            debugMenuStep1Action.AddDefaultBinding(InputControlType.LeftBumper);

            PlayerAction debugMenuStep2Action = CreatePlayerAction("debugMenuStep2");
            debugMenuStep2Action.AddDefaultBinding(Key.RightShift);
            debugMenuStep2Action.AddDefaultBinding(InputControlType.RightBumper);

            PlayerAction debugMenuStep3Action = CreatePlayerAction("debugMenuStep3");

            debugMenu = CreateTwoAxisPlayerAction(debugMenuStep1Action, debugMenuStep3Action, debugMenuStep2Action, debugMenuStep3Action);

            PlayerAction debugLevelSelectStep1Action = CreatePlayerAction("DebugLevelSelectStep1");
            debugLevelSelectStep1Action.AddDefaultBinding(Key.LeftCommand);
            debugLevelSelectStep1Action.AddDefaultBinding(Key.LeftControl);
            debugLevelSelectStep1Action.AddDefaultBinding(InputControlType.LeftStickButton);

            PlayerAction debugLevelSelectStep2Action = CreatePlayerAction("DebugLevelSelectStep2");
            debugLevelSelectStep2Action.AddDefaultBinding(Key.RightCommand);
            debugLevelSelectStep2Action.AddDefaultBinding(Key.RightControl);
            debugLevelSelectStep2Action.AddDefaultBinding(InputControlType.RightStickButton);

            PlayerAction debugLevelSelectStep3Action = CreatePlayerAction("DebugLevelSelectStep3");

            debugLevelSelect = CreateTwoAxisPlayerAction(debugLevelSelectStep1Action, debugLevelSelectStep3Action, debugLevelSelectStep2Action, debugLevelSelectStep3Action);

            PlayerAction debugActSelectStep1Action = CreatePlayerAction("debugActSelectStep1");
            debugActSelectStep1Action.AddDefaultBinding(Key.LeftAlt);
            debugActSelectStep1Action.AddDefaultBinding(InputControlType.LeftTrigger);

            PlayerAction debugActSelectStep2Action = CreatePlayerAction("debugActSelectStep2");
            debugActSelectStep2Action.AddDefaultBinding(Key.RightAlt);
            debugActSelectStep2Action.AddDefaultBinding(InputControlType.RightTrigger);

            PlayerAction debugActSelectStep3Action = CreatePlayerAction("debugActSelectStep3");

            debugActSelect = CreateTwoAxisPlayerAction(debugActSelectStep1Action, debugActSelectStep3Action, debugActSelectStep2Action, debugActSelectStep3Action);

            // Pins 0 to 5 take number keys 1 to 6 and the triggers, bumpers and stick clicks;
            // DebugPinToggled reads them by index.
            debugPin0 = CreatePlayerAction("DebugPin0");
            debugPin0.AddDefaultBinding(Key.Key1);
            debugPin0.AddDefaultBinding(InputControlType.LeftTrigger);

            debugPin1 = CreatePlayerAction("DebugPin1");
            debugPin1.AddDefaultBinding(Key.Key2);
            debugPin1.AddDefaultBinding(InputControlType.RightTrigger);

            debugPin2 = CreatePlayerAction("DebugPin2");
            debugPin2.AddDefaultBinding(Key.Key3);
            debugPin2.AddDefaultBinding(InputControlType.LeftBumper);

            debugPin3 = CreatePlayerAction("DebugPin3");
            debugPin3.AddDefaultBinding(Key.Key4);
            debugPin3.AddDefaultBinding(InputControlType.RightBumper);

            debugPin4 = CreatePlayerAction("DebugPin4");
            debugPin4.AddDefaultBinding(Key.Key5);
            debugPin4.AddDefaultBinding(InputControlType.LeftStickButton);

            debugPin5 = CreatePlayerAction("DebugPin5");
            debugPin5.AddDefaultBinding(Key.Key6);
            debugPin5.AddDefaultBinding(InputControlType.RightStickButton);
        }
    }

    /// <summary>
    /// Sets the prompt art and latches it, so OnActiveDeviceChanged stops switching it afterwards;
    /// the property setter also raises OnBindingsChanged.
    /// </summary>
    internal void OverrideButtonGraphics(bool useXbox)
    {
        UseXboxButtonGraphics = useXbox;
        m_buttonGraphicsOverridden = true;
    }

    /// <summary>
    /// True while the latest deciding input came from a controller; FixedUpdate recomputes it and
    /// GetActionIcon reads it.
    /// </summary>
    private bool m_controllerActive = false;
    /// <summary>
    /// Mouse position sampled at the end of each step spent outside controller mode; moving more
    /// than 32 pixels from it counts as mouse use.
    /// </summary>
    private Vector3 m_oldMousePos;
    /// <summary>
    /// Turned on by mouse motion or clicks during gameplay and turned off after more than 3 s
    /// without mouse use; while on, icon lookup also considers mouse bindings.
    /// </summary>
    private bool m_mouseModeEnabled;
    /// <summary>
    /// Records that a mouse-mode preference was chosen or loaded, so that Save writes mouseMode
    /// only in that case.
    /// </summary>
    private bool m_mouseModeSet = false;

    private bool m_buttonGraphicsOverridden = false;

    /// <summary>
    /// Seconds since the last mouse movement or click; it advances only while mouse detection is
    /// allowed.
    /// </summary>
    private float m_lastMouseTimer = 0f;

    //Input vars
    PlayerControlBindings m_bindings = new PlayerControlBindings();

    /// <summary>
    /// These defaults match the values that ResetToDefault restores.
    /// </summary>
    private bool m_vibrate = true;
    private float m_deadzone = 0.2f;
    private bool m_mouseModeSelected = true;

    public PlayerControlBindings Bindings
    {
        get { return m_bindings; }
    }

    public float Deadzone
    {
        get { return m_deadzone; }
        set
        {
            m_deadzone = value;
        }
    }

    public bool Vibrate
    {
        get { return m_vibrate; }
        set
        {
            m_vibrate = value;
        }
    }


    /// <summary>
    /// The setter also marks the preference as set, which makes Save write it; Load assigns through
    /// this setter.
    /// </summary>
    public bool MouseModeSelected
    {
        get { return m_mouseModeSelected; }
        set
        {
            m_mouseModeSelected = value;
            m_mouseModeSet = true;
        }
    }

    public bool MouseModeEnabled
    {
        get { return m_mouseModeEnabled; }
        set
        {
            m_mouseModeEnabled = value;
        }
    }

    public bool ControllerModeActive
    {
        get { return m_controllerActive; }
    }


    public delegate void ControllerModeChanged();

    /// <summary>
    /// Raised from FixedUpdate only when the controller flag flips, after the cursor has already
    /// been hidden or shown.
    /// </summary>
    public event ControllerModeChanged OnControllerModeChanged;

    private bool m_xboxButtonGraphics = true;

    /// <summary>
    /// The private setter raises OnBindingsChanged on every assignment, even when the value is
    /// unchanged, so OnActiveDeviceChanged can raise it twice in one call.
    /// </summary>
    public bool UseXboxButtonGraphics
    {
        get { return m_xboxButtonGraphics; }
        private set
        {
            m_xboxButtonGraphics = value;

            if(OnBindingsChanged != null)
            {
                OnBindingsChanged();
            }
        }
    }

    public bool MouseModeSet
    {
        get { return m_mouseModeSet; }
        set
        {
            m_mouseModeSet = value;
        }
    }

    public delegate void BindingsChanged();
    public event BindingsChanged OnBindingsChanged;

    /// <summary>
    /// Lets outside code announce a rebind so that icon listeners refresh; the null check skips the
    /// call when there are no subscribers.
    /// </summary>
    public void BindingsUpdated()
    {
        if (OnBindingsChanged != null)
        {
            OnBindingsChanged();
        }
    }


    /// <summary>
    /// Restores default bindings, vibration and deadzone, leaves mouse mode and audio settings as
    /// they are, and raises no event.
    /// </summary>
    public void ResetToDefault()
    {
        m_bindings.Reset();
        m_vibrate = true;
        m_deadzone = 0.2f;
    }


    /// <summary>
    /// Maps a logical action to its binding; an action with no case returns null, which
    /// GetActionIcon treats as no icon.
    /// </summary>
    public PlayerAction GetPlayerAction(Action action)
    {
        switch (action)
        {
            case Action.Up:
                return m_bindings.lookUp;
            case Action.Down:
                return m_bindings.lookDown;
            case Action.Left:
                return m_bindings.lookLeft;
            case Action.Right:
                return m_bindings.lookRight;
            case Action.Shift:
                return m_bindings.shift;
            case Action.Attack:
                return m_bindings.attack;
            case Action.Interact:
                return m_bindings.interact;
            case Action.Peek:
                return m_bindings.peek;
            case Action.Submit:
                return m_bindings.submit;
            case Action.Cancel:
                return m_bindings.cancel;
            default:
                break;
        }
        return null;
    }



    //Icon Vars
    private Sprite[] m_xboxButtonSprites;
    /// <summary>
    /// GetButtonIcon picks one of these two arrays by UseXboxButtonGraphics and reads the same
    /// fixed slots from either, so both need the same layout.
    /// </summary>
    private Sprite[] m_ps4ButtonSprites;

    /// <summary>
    /// In the keyboard array, slot 0 serves letters, digits, F keys and arrows, and slot 1 serves
    /// every other key and counts as wide; GetMouseIcon reads slots 0 to 2 of the mouse array.
    /// </summary>
    private Sprite[] m_keyboardSprites;
    private Sprite[] m_mouseSprites;

    /// <summary>
    /// Starts in keyboard/mouse mode with the cursor visible but confined to the window, loads the
    /// icon sprites and subscribes to device changes.
    /// </summary>
    void Awake()
    {
        m_controllerActive = false;

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.Confined;

        // Each array holds the sprites in the named Resources folder, and the icon methods read
        // fixed slots, so the controller folders need at least 35 sprites, the keyboard folder 2
        // and the mouse folder 3.
        m_xboxButtonSprites = Resources.LoadAll<Sprite>("xbox icons");

        m_ps4ButtonSprites = Resources.LoadAll<Sprite>("ps4 icons");

        m_keyboardSprites = Resources.LoadAll<Sprite>("keyboard icons");
        m_mouseSprites = Resources.LoadAll<Sprite>("mouse icons");


        InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;

    }


    /// <summary>
    /// Defaults to Xbox art and switches to PlayStation art only when a native device's profile
    /// name contains "PlayStation" in any letter case, so non-native and null devices keep Xbox
    /// art. Nothing here runs once OverrideButtonGraphics has been called.
    /// </summary>
    void OnActiveDeviceChanged(InputDevice inputDevice)
    {
        if (m_buttonGraphicsOverridden)
        {
            return;
        }

        UseXboxButtonGraphics = true;

        if (inputDevice != null)
        {
            NativeInputDevice nativeInputDevice = inputDevice as NativeInputDevice;

            if (nativeInputDevice != null)
            {
                if (nativeInputDevice.profile.Name.IndexOf("PlayStation", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    UseXboxButtonGraphics = false;
                }
                    else
                {
                    UseXboxButtonGraphics = true;
                }
            }
        }
    }

    /// <summary>
    /// Runs input-mode detection on each physics step once the game is loaded. A key press during
    /// gameplay means keyboard/mouse mode, but while mouse detection is off it switches to
    /// controller mode, so keyboard navigation in menus hides the cursor.
    /// </summary>
    void FixedUpdate()
    {
        if (Singleton<Game>.InstanceNoCreate == null || !Singleton<Game>.Instance.IsLoaded)
        {
            return;
        }

        // Kept so that the end of the step can detect a flip and raise the event only on change.
        bool oldControllerActve = m_controllerActive;

        bool allowMouseDetection = true;

        // A keyboard key leans toward keyboard/mouse mode; checks later in the same step can
        // override this.
        if (InputManager.AnyKeyIsPressed)
        {
            m_controllerActive = false;
         

        }

        // Mouse detection is off when no level is loaded, in any UI state other than InGame, and
        // while the debug panel is visible.
        if (Singleton<Game>.InstanceNoCreate != null &&
        Singleton<Game>.Instance.LevelManager != null &&
        Singleton<Game>.Instance.LevelManager.CurrentLevel == null)
        {
            allowMouseDetection = false;
        }

        if (Singleton<Game>.InstanceNoCreate != null &&
            Singleton<Game>.Instance.UIController != null &&
            Singleton<Game>.Instance.UIController.CurrentState != UIController.State.InGame)
        {
            allowMouseDetection = false;
        }

        if (Singleton<Game>.InstanceNoCreate != null &&
            Singleton<Game>.Instance.IsDebugAllowed &&
            SRDebug.Instance.IsDebugPanelVisible)
        {
            allowMouseDetection = false;
        }



        // Outside gameplay a key press counts as controller-style input.
        if (!allowMouseDetection && InputManager.AnyKeyIsPressed)
        {
            m_controllerActive = true;

        }


        // Any stick value above zero, a pressed d-pad or any button on the active device wins over
        // a key press in the same step, because these checks run later.
        InputDevice device = InputManager.ActiveDevice;

        if (device != null)
        {
            if (device.LeftStick.Vector.magnitude > 0)
                m_controllerActive = true;

            if (device.RightStick.Vector.magnitude > 0)
                m_controllerActive = true;

            if (device.DPad.IsPressed)
                m_controllerActive = true;


            if (device.AnyButton.IsPressed)
                m_controllerActive = true;

        }


        // The timer advances only during gameplay, so time spent in menus does not count toward
        // the 3 s hide delay.
        if (allowMouseDetection)
        {
            m_lastMouseTimer += Time.fixedDeltaTime;
        }

        // Moving more than 32 pixels from the last sample, for example from (100,100) to
        // (120,130), a distance of about 36, returns to keyboard/mouse mode and restarts the
        // timer; mouse mode itself turns on only during gameplay.
        if ((Input.mousePosition - m_oldMousePos).magnitude > 32f)
        {
            m_controllerActive = false;

            m_lastMouseTimer = 0f;


            if (allowMouseDetection)
            {
                m_mouseModeEnabled = true;
            }
            
        }

        // A click on any of the three mouse buttons has the same effect as mouse movement.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
        {
            m_controllerActive = false;

            m_lastMouseTimer = 0f;

            if (allowMouseDetection)
            {
                m_mouseModeEnabled = true;
            }
        }

        // After more than 3 s without mouse use in gameplay, the cursor hides, which takes about
        // 150 steps with a 0.02 s fixed step; within that window, a hidden cursor reappears if
        // mouse mode is on.
        if (!m_controllerActive && allowMouseDetection)
        {
            if (m_lastMouseTimer > 3f)
            {
                m_mouseModeEnabled = false;

                if (Cursor.visible && allowMouseDetection)
                {
                    DisableMouseCursor();
                }
            }
            else if (!Cursor.visible && allowMouseDetection && m_mouseModeEnabled)
        {
                EnableMouseCursor();
            }
        }



        // Flip handling runs after the timer logic, so the cursor already matches the new mode
        // before listeners are notified.
        if (m_controllerActive != oldControllerActve)
        {
            if (m_controllerActive)
            {
                DisableMouseCursor();
            }
            else
            {
                EnableMouseCursor();
            }


            if (OnControllerModeChanged != null)
            {
                OnControllerModeChanged();
            }
        }

        // The reference position stays frozen in controller mode, so the 32-pixel test measures
        // from where the mouse was when the controller took over.
        if (m_controllerActive == false)
        {
            m_oldMousePos = Input.mousePosition;
        }
    }

    /// <summary>
    /// Also stops the UI input module from taking mouse input, when the UI controller's object has
    /// one, and hides the cursor in either case; it needs the game singleton's UIController to
    /// exist.
    /// </summary>
    private static void DisableMouseCursor()
    {
        InControlInputModule inputModule = Singleton<Game>.Instance.UIController.gameObject.GetComponent<InControlInputModule>();

        if (inputModule != null)
        {
            inputModule.DisableMouse();
        }

        Cursor.visible = false;
    }

    /// <summary>
    /// Counterpart of DisableMouseCursor: it turns mouse input back on for the UI module if present
    /// and shows the cursor.
    /// </summary>
    private static void EnableMouseCursor()
    {
        InControlInputModule inputModule = Singleton<Game>.Instance.UIController.gameObject.GetComponent<InControlInputModule>();

        if (inputModule != null)
        {
            inputModule.EnableMouse();
        }

        Cursor.visible = true;
    }

    /// <summary>
    /// Writes input settings under "input" and bus volumes under "sound"; mouseMode is written only
    /// after a preference has been set, so Load otherwise keeps the default.
    /// </summary>
    public void Save(ref JSONObject data)
    {
        JSONObject inputData = new JSONObject();
        inputData.AddField("bindings", Bindings.Save());
   
        inputData.AddField("deadzone", Deadzone);
        inputData.AddField("vibrate", Vibrate);

        if(MouseModeSet)
        {
            inputData.AddField("mouseMode", MouseModeSelected);
        }
        
        data.AddField("input", inputData);




        JSONObject soundData = new JSONObject();

        // The UI bus has no entry of its own; Load copies the saved SFX volume onto both the SFX
        // and UI buses.
        soundData.AddField("sfx", DarkTonic.MasterAudio.MasterAudio.GrabBusByName("SFX").volume);

        soundData.AddField("music", DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume);

        soundData.AddField("vo", DarkTonic.MasterAudio.MasterAudio.GrabBusByName("EnemyVO").volume);


        data.AddField("sound", soundData);
    }

    /// <summary>
    /// Every field is optional, and a missing field keeps its current value; bindings are restored
    /// from the string form that Bindings.Save produced.
    /// </summary>
    public void Load(JSONObject data)
    {
        if (data.HasField("input"))
        {
            var inputData = data.GetField("input");
            if (inputData.HasField("bindings"))
            {
                Bindings.Load(inputData.GetField("bindings").AsString);
            }

          

            if (inputData.HasField("deadzone"))
            {
                Deadzone = inputData.GetField("deadzone").AsFloat;
            }

            if (inputData.HasField("vibrate"))
            {
                Vibrate = inputData.GetField("vibrate").AsBool;
            }

            if (inputData.HasField("mouseMode"))
            {
                MouseModeSelected = inputData.GetField("mouseMode").AsBool;
            }
        }
        else
        {
            
        }

        if (data.HasField("sound"))
        {
            var soundData = data.GetField("sound");
            if (soundData.HasField("sfx"))
            {
                // The chained assignment gives UI and SFX the same volume, so a saved sfx of 0.8
                // sets both buses to 0.8.
                DarkTonic.MasterAudio.MasterAudio.GrabBusByName("UI").volume = DarkTonic.MasterAudio.MasterAudio.GrabBusByName("SFX").volume = soundData.GetField("sfx").AsFloat;
            }

            if(soundData.HasField("music"))
            {
                DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = soundData.GetField("music").AsFloat;
            }

            if(soundData.HasField("vo"))
            {
               DarkTonic.MasterAudio.MasterAudio.GrabBusByName("EnemyVO").volume = soundData.GetField("vo").AsFloat;
            }
        }
    }

    /// <summary>
    /// Only the bindings return to defaults before saving; deadzone, vibration, mouse mode and
    /// volumes are written at their current values.
    /// </summary>
    public void ResetSave(ref JSONObject data)
    {
        Bindings.Reset();
        Save(ref data);
    }

    /// <summary>
    /// Fixed id this object reports through the Savable interface.
    /// </summary>
    public string SaveId()
    {
        return "PlayerOptions";
    }



    /// <summary>
    /// The outputs start as null and empty, so an unmapped action yields no sprite and no text.
    /// </summary>
    public void GetActionIcon(Action action, out Sprite sprite, out string str, InputType inputType = InputType.Any, bool primary = true)
    {
        sprite = null;

        str = string.Empty;


        PlayerAction playerAction = GetPlayerAction(action);

        if (playerAction == null) return;



        GetActionIcon(playerAction, out sprite, out str, inputType, primary);
        return;
    }

        /// <summary>
        /// First decides which binding kinds may supply the icon, then scans the action's bindings
        /// in order and returns the first allowed one. When primary is false, the first allowed
        /// binding is skipped and the next allowed binding of any allowed kind is used; if nothing
        /// matches, the sprite stays null and the text empty.
        /// </summary>
        public void GetActionIcon(PlayerAction playerAction, out Sprite sprite, out string str, InputType inputType = InputType.Any, bool primary = true)
    {
        sprite = null;

        str = string.Empty;

        bool checkController = false;
        bool checkKeyboard = false;
        bool checkMouse = false;


        // Any follows the current mode: controller bindings only, or keyboard bindings plus mouse
        // bindings when mouse mode is on or the input options screen is showing.
        if (inputType == InputType.Any)
        {
            if (m_controllerActive)
            {
                checkController = true;
            }
            else
            {
                checkKeyboard = true;

                if (m_mouseModeEnabled || Singleton<Game>.Instance.UIController.CurrentState == UIController.State.OptionsInput)
                {
                    checkMouse = true;
                }
            }
        }
        else if (inputType == InputType.Controller)
        {
            checkController = true;
        }
        else if (inputType == InputType.NotController)
        {
            checkKeyboard = true;

            if (m_mouseModeEnabled || Singleton<Game>.Instance.UIController.CurrentState == UIController.State.OptionsInput)
            {
                checkMouse = true;
            }
        }
        else if (inputType == InputType.Keyboard)
        {
            checkKeyboard = true;
        }
        else if (inputType == InputType.Mouse)
        {
            checkMouse = true;
        }

        // On controller, Peek shows the whole right stick, because the Peek action has no
        // controller binding and the right stick drives peekAxis.
        if (playerAction == Bindings.peek && checkController)
        {
            // Special case for this one
            sprite = GetButtonIcon(Button.RightStick);
            
            str = string.Empty;
            return;
        }

        // Latches after the first allowed binding has been passed over: with controller bindings
        // only and bindings Action3 then LeftBumper, primary false skips Action3 and returns
        // LeftBumper.
        bool modeChecked = false;

        foreach (BindingSource b in playerAction.Bindings)
        {
            if (checkController && b.BindingSourceType == BindingSourceType.DeviceBindingSource)
            {
                if (primary || modeChecked)
                {
                    DeviceBindingSource deviceBindingSource = b as DeviceBindingSource;
        


                    // The device control casts straight to Button because Button copies
                    // InputControlType numbers; a control without a case in GetButtonIcon still
                    // ends the scan, with a null sprite.
                    sprite = GetButtonIcon((Button)deviceBindingSource.Control);
                    
                   
                    str = string.Empty;
                    return;
                }
                else
                {
                    modeChecked = true;
                }
            }
            else if (checkMouse && b.BindingSourceType == BindingSourceType.MouseBindingSource)
            {
                if (primary || modeChecked)
                {
                    MouseBindingSource mouseBindingSource = b as MouseBindingSource;
        


                    sprite = GetMouseIcon(mouseBindingSource.Control);
                  
                    str = string.Empty;
                    return;
                }
                else
                {
                    modeChecked = true;
                }
            }
            else if (checkKeyboard && b.BindingSourceType == BindingSourceType.KeyBindingSource)
            {

                if (primary || modeChecked)
                {
                    KeyBindingSource keyBindingSource = b as KeyBindingSource;
        


                    // Get(0) takes the first key of the key combination, and the binding's display
                    // name becomes the text, with arrow keys replaced by glyphs.
                    GetKeyboardIcon(keyBindingSource.Control.Get(0), keyBindingSource.Name, out sprite, out str);
                    return;
                }
                else
                {
                    modeChecked = true;
                }
            }
        }


        return;
    }


    /// <summary>
    /// Uses the Xbox or PlayStation array according to the current setting and returns one fixed
    /// slot per button; a button with no case returns null.
    /// </summary>
    public Sprite GetButtonIcon(Button button)
    {
        Sprite[] arr = m_xboxButtonSprites;
        if (!UseXboxButtonGraphics)
        {
            arr = m_ps4ButtonSprites;
        }

        switch (button)
        {
            case Button.LeftStickUp:
                return arr[30];
            case Button.LeftStickDown:
                return arr[27];
            case Button.LeftStickLeft:
                return arr[28];
            case Button.LeftStickRight:
                return arr[29];
            case Button.LeftStick:
                return arr[31];
            case Button.RightStickUp:
                return arr[22];
            case Button.RightStickDown:
                return arr[19];
            case Button.RightStickLeft:
                return arr[20];
            case Button.RightStickRight:
                return arr[21];
            case Button.RightStick:
                return arr[23];
            case Button.Action1:
                return arr[2];
            case Button.Action2:
                return arr[3];
            case Button.Action3:
                return arr[4];
            case Button.Action4:
                return arr[5];
            case Button.DPadLeft:
                return arr[12];
            case Button.DPadRight:
                return arr[13];
            case Button.DPadUp:
                return arr[14];
            case Button.DPadDown:
                return arr[11];

            case Button.LeftTrigger:
                return arr[6];
            case Button.LeftBumper:
                return arr[8];
            case Button.LeftStickButton:
                return arr[26];

            case Button.RightTrigger:
                return arr[7];
            case Button.RightBumper:
                return arr[9];
            case Button.RightStickButton:
                return arr[34];
        }
        return null;
    }

    /// <summary>
    /// Left, middle and right buttons read slots 0, 1 and 2; any other mouse input returns null.
    /// </summary>
    public Sprite GetMouseIcon(Mouse mouse)
    {
        if(mouse == Mouse.LeftButton)
        {
            return m_mouseSprites[0];
        }
        if (mouse == Mouse.RightButton)
        {
            return m_mouseSprites[2];
        }
        if (mouse == Mouse.MiddleButton)
        {
            return m_mouseSprites[1];
        }


        return null;
    }

    /// <summary>
    /// Sprite choice relies on contiguous ranges of the Key enum: letters, F1 to F12, digits 1 to 9
    /// and the arrow block use slot 0, and every other key uses slot 1. For example, Key.W lies
    /// between A and Z, so it gets slot 0 with its binding name as the text.
    /// </summary>
    public void GetKeyboardIcon(Key key, string keyName, out Sprite sprite, out string str)
    {
        if (key >= Key.A && key <= Key.Z)
        {
            sprite = m_keyboardSprites[0];
        }
        else if (key >= Key.F1 && key <= Key.F12)
        {
            sprite = m_keyboardSprites[0];
        }
        else if (key >= Key.Key1 && key <= Key.Key9)
        {
            sprite = m_keyboardSprites[0];
        }
        else if (key >= Key.LeftArrow && key <= Key.DownArrow)
        {
            sprite = m_keyboardSprites[0];
        }
        else
        {
            sprite = m_keyboardSprites[1];
        }

        // Arrow keys show a triangle glyph instead of the binding name; every other key passes
        // keyName through unchanged.
        if (key == Key.UpArrow)
        {
            keyName = "▲";
        }
        else if (key == Key.DownArrow)
        {
            keyName = "▼";
        }
        else if (key == Key.LeftArrow)
        {
            keyName = "◄";
        }
        else if(key == Key.RightArrow)
        {
            keyName = "►";
        }


        str = keyName;
    }

    /// <summary>
    /// Wide means the slot-1 sprite, which GetKeyboardIcon gives to any key outside its ranges.
    /// </summary>
    public bool IsKeyboardIconWide(Sprite sprite)
    {
        if (sprite == m_keyboardSprites[1])
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when shift, attack, interact, submit, cancel or pause went down in this update, since
    /// WasPressed limits each check to the press itself; look and peek directions are not checked.
    /// </summary>
    public bool AnyActionToggled()
    {
        bool returnVal = false;

        if (m_bindings.shift.IsPressed && m_bindings.shift.WasPressed)
            returnVal = true;

        if (m_bindings.attack.IsPressed && m_bindings.attack.WasPressed)
            returnVal = true;

        if (m_bindings.interact.IsPressed && m_bindings.interact.WasPressed)
            returnVal = true;


        if (m_bindings.submit.IsPressed && m_bindings.submit.WasPressed)
            returnVal = true;

        if (m_bindings.cancel.IsPressed && m_bindings.cancel.WasPressed)
            returnVal = true;

        if (m_bindings.pause.IsPressed && m_bindings.pause.WasPressed)
            returnVal = true;

        return returnVal;

    }


    /// <summary>
    /// Returns false whenever debugging is not allowed. Otherwise it is true only in the update
    /// where the vector becomes (-1,-1), which requires step1 and step2 held together, with
    /// HasChanged limiting it to that change.
    /// </summary>
    public bool DebugMenuToggled()
    {
        if(Singleton<Game>.Instance.IsDebugAllowed == false)
        {
            return false;
        }


        if (m_bindings.debugMenu.Vector == new Vector2(-1, -1) && m_bindings.debugMenu.HasChanged)
            return true;

        return false;
    }


    /// <summary>
    /// Same combo check as DebugMenuToggled, using Left and Right Control or Command, or both stick
    /// clicks.
    /// </summary>
    public bool DebugLevelSelectToggled()
    {
        if (Singleton<Game>.Instance.IsDebugAllowed == false)
        {
            return false;
        }


        if (m_bindings.debugLevelSelect.Vector == new Vector2(-1, -1) && m_bindings.debugLevelSelect.HasChanged)
            return true;

        return false;
    }


    /// <summary>
    /// Same combo check, using Left and Right Alt, or both triggers.
    /// </summary>
    public bool DebugActSelectToggled()
    {
        if (Singleton<Game>.Instance.IsDebugAllowed == false)
        {
            return false;
        }


        if (m_bindings.debugActSelect.Vector == new Vector2(-1, -1) && m_bindings.debugActSelect.HasChanged)
            return true;

        return false;
    }

    /// <summary>
    /// Indices 0 to 5 pick a pin and report a fresh press; any other index, or disallowed
    /// debugging, returns false.
    /// </summary>
    public bool DebugPinToggled(int idx)
    {
        bool returnVal = true;

        if (Singleton<Game>.Instance.IsDebugAllowed == false)
        {
            return false;
        }

        switch (idx)
        {
            case 0:

                return m_bindings.debugPin0.IsPressed && m_bindings.debugPin0.WasPressed == returnVal;
            case 1:
                return m_bindings.debugPin1.IsPressed && m_bindings.debugPin1.WasPressed == returnVal;
            case 2:
                return m_bindings.debugPin2.IsPressed && m_bindings.debugPin2.WasPressed == returnVal;
            case 3:
                return m_bindings.debugPin3.IsPressed && m_bindings.debugPin3.WasPressed == returnVal;
            case 4:
                return m_bindings.debugPin4.IsPressed && m_bindings.debugPin4.WasPressed == returnVal;
            case 5:
                return m_bindings.debugPin5.IsPressed && m_bindings.debugPin5.WasPressed == returnVal;
            default:
                returnVal = false;
                break;
        }

        return returnVal;
    }
}
