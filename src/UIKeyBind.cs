/*
 * Drives one options-screen row that shows and rebinds the input for a single
 * PlayerOptions.Action, using InControl's listen-for-binding API. OnEnable hands the action to up
 * to four ControllerButton displays, and Update refreshes them every frame, sizing keyboard icons
 * and toggling the separating commas. StartBind opens the input prompt, arms a five-second
 * auto-close timer and starts listening. It either replaces a fixed binding slot or adds a new
 * binding. InControl then calls BindingAllowed through OnBindingFound to filter candidates, and
 * OnBindingAdded trims extra bindings, re-saves them and notifies the options UI; m_replaceBinding
 * and m_promptAutoCloseTimer carry state between these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class UIKeyBind : MonoBehaviour
{
    /// <summary>
    /// Preferred layout width for icons that PlayerOptions reports as wide, exactly twice the
    /// normal 52.
    /// </summary>
    private const float s_keyWidthOffsetForWide = 104.0f;
    private const float s_keyWidthOriginalSize = 52.0f;
    /// <summary>
    /// Because BindingAllowed resets the timer to this value for every candidate it sees, the
    /// prompt closes only after five seconds without any input being offered.
    /// </summary>
    private const float s_promptAutoCloseSeconds = 5.0f;
    /// <summary>
    /// OnBindingAdded trims only when the count exceeds this, so adding a fourth binding in add
    /// mode removes an older one.
    /// </summary>
    private const int s_maxNumberOfBindings = 3;

    public PlayerOptions.Action Action { get { return m_action; } }

    private void OnEnable()
    {
        // Before the game has loaded, the buttons are left without an action, but Update still
        // calls SetBindings each frame.
        if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded)
            return;

        if (m_key1 != null)
            m_key1.Action = Action;
        if (m_key2 != null)
            m_key2.Action = Action;
        if (m_controller1 != null)
            m_controller1.Action = Action;
        if (m_controller2 != null)
            m_controller2.Action = Action;

        SetBindings();
    }

    private void Update()
    {
        // Good time to set the bindings
        SetBindings();

        // The countdown only runs for an action that PlayerOptions can resolve.
        PlayerAction action = PlayerOptions.Instance.GetPlayerAction(m_action);
        if (action == null)
            return;

        // The timer only counts down while InControl is still listening. If listening ended some
        // other way, the leftover value stays until the next StartBind resets it.
        if (m_promptAutoCloseTimer > 0.0f && action.IsListeningForBinding == true)
        {
            m_promptAutoCloseTimer -= Time.deltaTime;

            if (m_promptAutoCloseTimer <= 0.0f)
            {
                // Listening is stopped before the prompt is hidden, so a late input is not taken
                // after the prompt is gone.
                action.StopListeningForBinding();

                Game.Instance.UIController.OptionsInput.HideInputPrompt();
            }
        }
    }

    public void SetBindings()
    {
        if (m_key1 != null)
            m_key1.OnBindingsChanged();
        if (m_key2 != null)
            m_key2.OnBindingsChanged();
        if (m_controller1 != null)
            m_controller1.OnBindingsChanged();
        if (m_controller2 != null)
            m_controller2.OnBindingsChanged();

        // Sizing reads the sprite after OnBindingsChanged, so the width matches the icon that was
        // just assigned.
        if (m_key1 != null)
        {
            if (PlayerOptions.Instance.IsKeyboardIconWide(m_key1.Image.sprite) == true)
                m_key1.Image.GetComponent<LayoutElement>().preferredWidth = s_keyWidthOffsetForWide;
            else
                m_key1.Image.GetComponent<LayoutElement>().preferredWidth = s_keyWidthOriginalSize;
        }
        if (m_key2 != null)
        {
            if (PlayerOptions.Instance.IsKeyboardIconWide(m_key2.Image.sprite) == true)
                m_key2.Image.GetComponent<LayoutElement>().preferredWidth = s_keyWidthOffsetForWide;
            else
                m_key2.Image.GetComponent<LayoutElement>().preferredWidth = s_keyWidthOriginalSize;
        }

        // A comma is shown only when a second binding has an icon to separate from the first.
        if (m_keyComma != null)
            m_keyComma.enabled = (m_key2.Image.sprite != null);
        if (m_controllerComma != null)
            m_controllerComma.enabled = (m_controller2.Image.sprite != null);
    }

    public void StartBind()
    {
        PlayerAction action = PlayerOptions.Instance.GetPlayerAction(m_action);
        if (action == null)
            return;

        // The timer is set together with the prompt so that Update can close the prompt if nothing
        // is pressed.
        Game.Instance.UIController.OptionsInput.ShowInputPrompt(m_action);
        m_promptAutoCloseTimer = s_promptAutoCloseSeconds;

        BindingListenOptions listenOptions = new BindingListenOptions();
        listenOptions.OnBindingFound = OnBindingFound;
        listenOptions.OnBindingAdded = OnBindingAdded;
        listenOptions.OnBindingRejected = OnBindingRejected;
        listenOptions.IncludeModifiersAsFirstClassKeys = true;
        listenOptions.AllowDuplicateBindingsPerSet = true;

        // Direction actions never accept mouse buttons and always overwrite Bindings[1], so they
        // must already hold at least two bindings.
        if (m_action == PlayerOptions.Action.Left || m_action == PlayerOptions.Action.Right || m_action == PlayerOptions.Action.Up || m_action == PlayerOptions.Action.Down)
        {
            listenOptions.IncludeMouseButtons = false;
            listenOptions.IncludeControllers = true;
            action.ListenOptions = listenOptions;
            // This is kept so OnBindingAdded can report the overwritten binding to the options UI
            // and skip trimming.
            m_replaceBinding = action.Bindings[1];
            action.ListenForBindingReplacing(action.Bindings[1]);
        }
        else if (m_action == PlayerOptions.Action.Peek)
        {
            listenOptions.IncludeControllers = true;
            listenOptions.IncludeMouseButtons = true;
            action.ListenOptions = listenOptions;
            // Peek overwrites its first binding instead of the second.
            m_replaceBinding = action.Bindings[0];
            action.ListenForBindingReplacing(action.Bindings[0]);
        }
        else
        {
            listenOptions.IncludeMouseButtons = true;
            listenOptions.IncludeControllers = true;
            action.ListenOptions = listenOptions;
            // Null marks add mode, and in that mode OnBindingAdded may remove an old binding to
            // stay within the limit.
            m_replaceBinding = null;
            action.ListenForBinding();
        }
    }

    private bool OnBindingFound(PlayerAction action, BindingSource source)
    {
        // Passing true lets each candidate restart the timer, and a candidate flagged as existing
        // closes the prompt.
        return BindingAllowed(action, source, true);
    }

    /// <summary>
    /// The method returns whether the source may be bound. The separate "exists" flag only decides,
    /// when controlPrompt is true, whether to close the prompt. For example, Escape gives allow
    /// false and exists true, so the prompt closes with nothing bound. An arrow key gives allow
    /// false and exists false, so listening goes on.
    /// </summary>
    public bool BindingAllowed(PlayerAction action, BindingSource source, bool controlPrompt = false)
    {
        if (controlPrompt == true) { m_promptAutoCloseTimer = s_promptAutoCloseSeconds; }

        bool allow = false;
        bool exists = false;

        if (source.BindingSourceType == BindingSourceType.KeyBindingSource)
        {
            KeyBindingSource keyBindingSource = source as KeyBindingSource;
            // Only the first key of the key combination is checked.
            switch (keyBindingSource.Control.Get(0))
            {
                case Key.LeftArrow: allow = false; break;
                case Key.RightArrow: allow = false; break;
                case Key.UpArrow: allow = false; break;
                case Key.DownArrow: allow = false; break;
                case Key.Escape: allow = false; exists = true; break;
                case Key.Backspace: allow = false; exists = true; break;
                case Key.Return: allow = false; exists = true; break;
                default: allow = true; break;
            }
        }
        else if (source.BindingSourceType == BindingSourceType.MouseBindingSource)
        {
            MouseBindingSource mouseBindingSource = source as MouseBindingSource;
            switch (mouseBindingSource.Control)
            {
                case Mouse.LeftButton: allow = true; break;
                case Mouse.RightButton: allow = true; break;
                case Mouse.MiddleButton: allow = true; break;
                default: allow = false; break;
            }

            // This repeats the direction rule from StartBind, which matters when the method is
            // called with controlPrompt false.
            if (m_action == PlayerOptions.Action.Left || m_action == PlayerOptions.Action.Right || m_action == PlayerOptions.Action.Up || m_action == PlayerOptions.Action.Down)
                allow = false;
        }
        else if (source.BindingSourceType == BindingSourceType.DeviceBindingSource)
        {
            DeviceBindingSource deviceBindingSource = source as DeviceBindingSource;
            switch (deviceBindingSource.Control)
            {
                case InputControlType.Action1: allow = true; break;
                case InputControlType.Action2: allow = true; break;
                case InputControlType.Action3: allow = true; break;
                case InputControlType.Action4: allow = true; break;
                case InputControlType.LeftBumper: allow = true; break;
                case InputControlType.LeftTrigger: allow = true; break;
                case InputControlType.LeftStickButton: allow = true; break;
                case InputControlType.RightBumper: allow = true; break;
                case InputControlType.RightTrigger: allow = true; break;
                case InputControlType.RightStickButton: allow = true; break;
                default: allow = false; break;
            }

            // Controller inputs are refused for the directions and Peek and are flagged as
            // existing. During their prompt, a pad button therefore just closes it.
            if (action == PlayerOptions.Instance.GetPlayerAction(PlayerOptions.Action.Up) || action == PlayerOptions.Instance.GetPlayerAction(PlayerOptions.Action.Down) ||
                action == PlayerOptions.Instance.GetPlayerAction(PlayerOptions.Action.Left) || action == PlayerOptions.Instance.GetPlayerAction(PlayerOptions.Action.Right) ||
                action == PlayerOptions.Instance.GetPlayerAction(PlayerOptions.Action.Peek))
            {
                allow = false;
                exists = true;
            }
        }

        // Hack to say we should just close the prompt box, because we're already in use
        if (action.Bindings.Contains(source) == true)
            exists = true;

        // We existed and we're prompting, so succeed and close out the replace prompt
        if (exists == true && controlPrompt == true)
        {
            // Hiding the prompt and stopping listening here stops the search without adding a
            // binding.
            Game.Instance.UIController.OptionsInput.HideInputPrompt();
            action.StopListeningForBinding();
        }

        return allow;
    }

    private void OnBindingRejected(PlayerAction action, BindingSource binding, BindingSourceRejectionType rejection)
    {
        // Every rejection closes the prompt, whatever the rejection type.
        Game.Instance.UIController.OptionsInput.HideInputPrompt();
    }

    private void OnBindingAdded(PlayerAction action, BindingSource source)
    {
        Game.Instance.UIController.OptionsInput.HideInputPrompt();

        // Unbind a binding of the same type
        BindingSource bindingToRemove = null;
        // Trimming only happens in add mode. The first binding in Bindings order of the same kind
        // as the new source (device or non-device) is dropped, never the new source itself.
        // Example: with two keys and a pad button, adding a key removes the earlier key.
        if (action.Bindings.Count > s_maxNumberOfBindings && m_replaceBinding == null)
        {
            if (source.BindingSourceType == BindingSourceType.DeviceBindingSource)
            {
                foreach (BindingSource binding in action.Bindings)
                {
                    if (binding.BindingSourceType == BindingSourceType.DeviceBindingSource && binding != source)
                    {
                        bindingToRemove = binding;
                        action.RemoveBinding(binding);
                        // The loop breaks right after RemoveBinding, so iteration does not
                        // continue over the changed collection.
                        break;
                    }
                }
            }
            else
            {
                foreach (BindingSource binding in action.Bindings)
                {
                    if (binding.BindingSourceType != BindingSourceType.DeviceBindingSource && binding != source)
                    {
                        bindingToRemove = binding;
                        action.RemoveBinding(binding);
                        break;
                    }
                }
            }
        }

        // If we've been replacing something, set the binding to replace
        if (m_replaceBinding != null)
            bindingToRemove = m_replaceBinding;

        // Listening stops before the save and reload, so the reloaded bindings are not changed by
        // further input.
        action.StopListeningForBinding();

        // Re-save the bindings
        PlayerOptions.Instance.Bindings.Load(PlayerOptions.Instance.Bindings.Save());

        // Binding modified, update UI
        SetBindings();

        // Update the bindings
        Game.Instance.UIController.OptionsInput.ReplaceBinding(source, bindingToRemove, action);
        // Subscribers are told about the change only after the bindings have been re-saved and the
        // UI has been refreshed.
        PlayerOptions.Instance.BindingsUpdated();
    }

    [System.Serializable]
    public class KeySprites
    {
        public Sprite m_keyBacking;
        public Sprite m_keyLargeBacking;
        public Sprite m_mouseLeft;
        public Sprite m_mouseRight;
        public Sprite m_mouseMiddle;
    }

    /// <summary>
    /// Selects which PlayerAction this row shows and rebinds.
    /// </summary>
    [SerializeField] private PlayerOptions.Action m_action;
    /// <summary>
    /// The key1 and key2 displays show keyboard or mouse bindings, and the controller1 and
    /// controller2 displays show pad bindings; any of them may be left unassigned.
    /// </summary>
    [SerializeField] private ControllerButton m_key1;
    [SerializeField] private Text             m_keyComma;
    [SerializeField] private ControllerButton m_key2;
    [SerializeField] private ControllerButton m_controller1;
    [SerializeField] private Text             m_controllerComma;
    [SerializeField] private ControllerButton m_controller2;
    [SerializeField] private KeySprites       m_keySprites;

    /// <summary>
    /// Null in add mode; otherwise the binding being overwritten.
    /// </summary>
    private BindingSource m_replaceBinding;
    /// <summary>
    /// Seconds left before Update cancels listening; a value of zero or less means no countdown is
    /// running.
    /// </summary>
    private float m_promptAutoCloseTimer;
}
