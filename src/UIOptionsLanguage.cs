/*
 * Language selection screen. Each language button makes its language current in I2 Localization if
 * the localization data contains it; otherwise the button does nothing. Backing panels follow the
 * same rule as the other options screens, and Back saves before returning to the Options menu.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DarkTonic.MasterAudio;

public class UIOptionsLanguage : UIBaseMenu
{
    [SerializeField]
    private GameObject m_menuBacking;
    [SerializeField]
    private GameObject m_pauseBacking;

    protected override void OnEnable()
    {
        base.OnEnable();

        if (Game.InstanceNoCreate == null || !Singleton<Game>.Instance.IsLoaded)
            return;

        // With no current level the screen was opened from the main menu, so both backings stay
        // hidden. From pause, only the pause backing shows.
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

    public void English()
    {
        // The HasLanguage check means a language missing from the data leaves the current language
        // as it was. The other four language methods follow the same pattern.
        if (I2.Loc.LocalizationManager.HasLanguage( "English", true, true ))
        {
            I2.Loc.LocalizationManager.CurrentLanguage = "English";
        }
    }

    public void French()
    {
        if (I2.Loc.LocalizationManager.HasLanguage( "French", true, true ))
        {
            I2.Loc.LocalizationManager.CurrentLanguage = "French";
        }
    }

    public void Italian()
    {
        if (I2.Loc.LocalizationManager.HasLanguage( "Italian", true, true ))
        {
            I2.Loc.LocalizationManager.CurrentLanguage = "Italian";
        }
    }

    public void German()
    {
        if (I2.Loc.LocalizationManager.HasLanguage( "German", true, true ))
        {
            I2.Loc.LocalizationManager.CurrentLanguage = "German";
        }
    }

    public void Spanish()
    {
        if (I2.Loc.LocalizationManager.HasLanguage( "Spanish", true, true ))
        {
            I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";
        }
    }

    public void Back()
    {
        MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXCancel);
        // Saves before switching state, as the audio and input screens do.
        SaveManager.Save();
        Singleton<Game>.Instance.UIController.SetState( UIController.State.Options );
    }

    public override void OnCancel()
    {
        base.OnCancel();
        Back();
    }
}
