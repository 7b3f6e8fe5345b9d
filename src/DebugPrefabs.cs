/*
 * Drives the SRDebug panel and its six pinned-option slots from controller input, and also holds
 * inspector references to weapon groups and explosion prefabs. Each FixedUpdate does nothing
 * unless a Game exists, is loaded and allows debug. It then takes exactly one of four branches. It
 * toggles the panel when the debug-menu input fires. It navigates the options tab while the panel
 * is open. Outside a level, it hides the slot icons. Inside a level, it labels each slot with its
 * binding and toggles that pin when the binding fires. GetImageHelper lazily builds the icon
 * object that the last two branches use.
 */
using InControl;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugPrefabs : Singleton<DebugPrefabs>
{
    [SerializeField]
    private UIHelpers m_uiHelpers;

    /// <summary>
    /// Asks PlayerOptions whether the debug pin with the given index was toggled, for any of the
    /// six indices.
    /// </summary>
    private bool InputDebugButton0Toggle(int idx)
    {
        return PlayerOptions.Instance.DebugPinToggled(idx);
    }

    public void FixedUpdate()
    {
        // InstanceNoCreate is checked before Instance is read.
        if ((Singleton<Game>.InstanceNoCreate == null || !Singleton<Game>.Instance.IsLoaded) || !Singleton<Game>.Instance.IsDebugAllowed)
        {
            return;
        }
        if (Singleton<PlayerOptions>.Instance.DebugMenuToggled())
        {
            if (!SRDebug.Instance.IsDebugPanelVisible)
            {
                SRDebug.Instance.ShowDebugPanel(false);
            }
            else
            {
                // The SRDebug state is saved before the panel is hidden.
                SRDebug.Save();
                SRDebug.Instance.HideDebugPanel();
            }
        }
        else if (SRDebug.Instance.IsDebugPanelVisible)
        {
            InputDevice activeDevice = InputManager.ActiveDevice;
            if (SRDebug.OptionsTabController != null)
            {
                // While the panel is open, selection mode is re-enabled every tick. If nothing is
                // selected, which is reported as -1, the first option is selected.
                SRDebug.OptionsTabController.SetSelectionModeEnabled(true);
                if (SRDebug.OptionsTabController.SelectedOption() == -1)
                {
                    SRDebug.OptionsTabController.SelectFirstOption();
                }
                // IsPressed together with HasChanged matches only the step where Action1 goes
                // down, so holding the button toggles the pin once.
                if (activeDevice.Action1.IsPressed && activeDevice.Action1.HasChanged)
                {
                    SRDebug.OptionsTabController.ToggleOptionPinned();
                }
            }
        }
        else if ((Singleton<Game>.Instance.LevelManager != null) && (Singleton<Game>.Instance.LevelManager.CurrentLevel == null))
        {
            // Six slots, one per debugPin binding 0 to 5. When no level is loaded, each existing
            // slot is made non-interactable and its icon is cleared and hidden. Slots that are
            // missing are skipped.
            for (int j = 0; j < 6; j++)
            {
                GameObject obj3 = SRDebug.PinnedUI.GetPinnedOptionUI(j) as GameObject;
                if (obj3 != null)
                {
                    Selectable component = obj3.GetComponent<Selectable>();
                    if (component != null)
                    {
                        component.interactable = false;
                    }
                    // GetImageHelper creates the icon object if it is absent, so even this hiding
                    // branch can build one.
                    Image image = this.GetImageHelper(j);
                    image.sprite = null;
                    image.enabled = false;
                }
            }
        }
        else
        {
            for (int i = 0; i < 6; i++)
            {
                GameObject obj2 = SRDebug.PinnedUI.GetPinnedOptionUI(i) as GameObject;
                if (obj2 != null)
                {
                    Selectable selectable = obj2.GetComponent<Selectable>();
                    if (selectable != null)
                    {
                        // Slots in a level are also non-interactable. They toggle only through the
                        // check against InputDebugButton0Toggle further down.
                        selectable.interactable = false;
                    }

                    // If GetActionIcon assigns nothing, the icon stays null and the label stays
                    // empty.
                    string actionIconGamepad = string.Empty;
                    Sprite sprite = null;
                    // Slot i reads the icon and gamepad label of binding debugPin i.
                    switch (i)
                    {
                        case 0:
                            PlayerOptions.Instance.GetActionIcon(PlayerOptions.Instance.Bindings.debugPin0, out sprite, out actionIconGamepad, PlayerOptions.InputType.Any, true);
                            break;

                        case 1:
                            PlayerOptions.Instance.GetActionIcon(PlayerOptions.Instance.Bindings.debugPin1, out sprite, out actionIconGamepad, PlayerOptions.InputType.Any, true);
                            break;

                        case 2:
                            PlayerOptions.Instance.GetActionIcon(PlayerOptions.Instance.Bindings.debugPin2, out sprite, out actionIconGamepad, PlayerOptions.InputType.Any, true);
                            break;

                        case 3:
                            PlayerOptions.Instance.GetActionIcon(PlayerOptions.Instance.Bindings.debugPin3, out sprite, out actionIconGamepad, PlayerOptions.InputType.Any, true);
                            break;

                        case 4:
                            PlayerOptions.Instance.GetActionIcon(PlayerOptions.Instance.Bindings.debugPin4, out sprite, out actionIconGamepad, PlayerOptions.InputType.Any, true);
                            break;

                        case 5:
                            PlayerOptions.Instance.GetActionIcon(PlayerOptions.Instance.Bindings.debugPin5, out sprite, out actionIconGamepad, PlayerOptions.InputType.Any, true);
                            break;
                    }

                    Image imageHelper = this.GetImageHelper(i);
                    imageHelper.sprite = sprite;
                    imageHelper.enabled = true;

                    // This relies on the helper's first child holding a Text, which is how
                    // GetImageHelper builds it.
                    Text text2 = imageHelper.transform.GetChild(0).GetComponent<Text>();
                    text2.text = actionIconGamepad;

                    if (this.InputDebugButton0Toggle(i))
                    {
                        // The binding input state is cleared before the pinned option is toggled.
                        PlayerOptions.Instance.Bindings.ClearInputState();
                        SRDebug.PinnedUI.TogglePinnedOption(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps slot indices to controller sprites: 0 L2, 1 R2, 2 L1, 3 R1, 4 L3, 5 R3. Any other index
    /// gives null.
    /// </summary>
    private Sprite GetSprite(int idx)
    {
        switch (idx)
        {
            case 0:
                return this.m_uiHelpers.L2;

            case 1:
                return this.m_uiHelpers.R2;

            case 2:
                return this.m_uiHelpers.L1;

            case 3:
                return this.m_uiHelpers.R1;

            case 4:
                return this.m_uiHelpers.L3;

            case 5:
                return this.m_uiHelpers.R3;
        }
        return null;
    }

    /// <summary>
    /// Finds the child named InputHelper under the slot's pinned UI, or builds it on first use.
    /// Later calls find it by name. Returns null only when the slot has no UI object.
    /// </summary>
    private Image GetImageHelper(int idx)
    {
        GameObject obj2 = SRDebug.PinnedUI.GetPinnedOptionUI(idx) as GameObject;
        if (obj2 == null)
        {
            return null;
        }
        GameObject gameObject = null;
        if (obj2.transform.FindChild("InputHelper") != null)
        {
            gameObject = obj2.transform.FindChild("InputHelper").gameObject;
        }
        else
        {
            gameObject = new GameObject();
            gameObject.name = "InputHelper";
            gameObject.transform.SetParent(obj2.transform);
            LayoutElement element = gameObject.AddComponent<LayoutElement>();
            // ignoreLayout keeps any layout group on the slot from placing the icon.
            element.ignoreLayout = true;
            Image component = gameObject.AddComponent<Image>();
            // The icon is 32x32 and anchored to the top center of the slot, and its local position
            // puts it 24 units up.
            component.rectTransform.anchorMin = new Vector2(0.5f, 1f);
            component.rectTransform.anchorMax = new Vector2(0.5f, 1f);
            component.rectTransform.anchoredPosition = new Vector2(0f, 0f);
            component.rectTransform.sizeDelta = new Vector2(32f, 32f);
            component.transform.localPosition = new Vector3(0f, 24f, 0f);

            GameObject textHolder = new GameObject();
            textHolder.name = "Text";
            textHolder.transform.SetParent(gameObject.transform);
            // The label is black, centered, uses the built-in Arial font, and matches the icon's
            // 32x32 size.
            Text iconText = textHolder.AddComponent<Text>();
            iconText.color = Color.black;
            iconText.alignment = TextAnchor.MiddleCenter;
            iconText.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
            iconText.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            iconText.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            iconText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
            iconText.rectTransform.sizeDelta = new Vector2(32f, 32f);
            iconText.transform.localPosition = new Vector3(0f, 0f, 0f);
        }
        return gameObject.GetComponent<Image>();
    }

    public WeaponGroup m_staffWeapon;
    public WeaponGroup m_metalStaffWeapon;
    public WeaponGroup m_tridentWeapon;
    public WeaponGroup m_mineWeapon;
    public WeaponGroup m_fireExtinguisherWeapon;
    public WeaponGroup m_oarWeapon;
    public WeaponGroup m_sodaCanWeapon;
    public WeaponGroup m_statueHeadWeapon;
    public WeaponGroup m_vaseSmallWeapon;
    public WeaponGroup m_statueArmWeapon;
    public WeaponGroup m_broomWeapon;
    public GameObject m_explosionCollision;
    public GameObject m_explosionParticle;

    [Serializable]
    public class UIHelpers
    {
        public Sprite L1;
        public Sprite L2;
        public Sprite L3;
        public Sprite R1;
        public Sprite R2;
        public Sprite R3;
    }
}
