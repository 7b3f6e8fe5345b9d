/*
 * Shows the equipped weapon's localized name and plays the panel's in or out transition on the
 * Animator fetched from the same object in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDWeaponDisplay : MonoBehaviour {

    [SerializeField]
    private Text m_weaponName;

    private Animator m_anim;

    void Awake() {
        m_anim = GetComponent<Animator>();
    }

    internal void SetWeaponDurability(WeaponGroup weapon)
    {
    }

    internal void Show(WeaponGroup weaponEquipped)
    {
        // DisplayName is used as a localization term for I2 Localization, and the localized result
        // is what appears.
        m_weaponName.text = I2.Loc.ScriptLocalization.Get(weaponEquipped.DisplayName);

        m_anim.Play("weaponPanelTransitionIn", 0);

        SetWeaponDurability(weaponEquipped);
    }

    internal void Hide()
    {
        m_anim.Play("weaponPanelTransitionOut", 0);
    }
}
