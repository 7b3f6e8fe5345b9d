/*
 * Graphics settings screen that fills UIOptionButton pickers with Unity's quality level names and
 * the supported screen resolutions, and shows fullscreen as an inverted windowed toggle. Choices
 * take effect only when Apply is called. Back leaves without applying or saving.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class UIOptionsGraphics : UIBaseMenu
{
	[SerializeField]
	private UIOptionButton m_quality = null;
	[SerializeField]
	private UIOptionButton m_resolution = null;
	[SerializeField]
	private Toggle m_windowed = null;

    [SerializeField]
    private GameObject m_menuBacking;
    [SerializeField]
    private GameObject m_pauseBacking;

    protected override void OnEnable()
    {
        base.OnEnable();
        if (Game.InstanceNoCreate == null || !Singleton<Game>.Instance.IsLoaded)
            return;

        // The Options setter resets the picker to 0; the next line then selects the active level.
        // Each quality name's index is its quality level.
        m_quality.Options = QualitySettings.names;
        m_quality.CurrentIdx = QualitySettings.GetQualityLevel();

        // Matching compares the whole Resolution string, including refresh rate. If nothing
        // matches, resIdx stays -1, which the CurrentIdx setter ignores, so the picker stays on
        // entry 0.
        int resIdx = -1;
        System.Collections.Generic.List<string> resolutions = new System.Collections.Generic.List<string>();
        for (int ii = 0; ii < Screen.resolutions.Length; ++ii)
        {
            if (Screen.resolutions[ii].ToString() == Screen.currentResolution.ToString())
                resIdx = ii;
            // Labels show only width x height, so entries that differ only in refresh rate look
            // the same.
            resolutions.Add( Screen.resolutions[ii].width + "x" + Screen.resolutions[ii].height );
        }
        m_resolution.Options = resolutions.ToArray();
        m_resolution.CurrentIdx = resIdx;

        m_windowed.isOn = !Screen.fullScreen;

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

    public void Apply()
    {
        QualitySettings.SetQualityLevel( m_quality.CurrentIdx, true );

        // Starts from the current resolution, so an index outside the list keeps the current
        // resolution. The loop picks the entry at the picker's index.
        Resolution res = Screen.currentResolution;
        for (int ii = 0; ii < Screen.resolutions.Length; ++ii)
        {
            if (m_resolution.CurrentIdx == ii)
            {
                res = Screen.resolutions[ii];
                break;
            }
        }
        // The windowed toggle is inverted to form the fullscreen flag.
        Screen.SetResolution( res.width, res.height, !m_windowed.isOn );
    }
    
    public void Back()
    {
        MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXCancel);
        Singleton<Game>.Instance.UIController.SetState( UIController.State.Options );
    }
    
    public override void OnCancel()
    {
        base.OnCancel();
        Back();
    }
}
