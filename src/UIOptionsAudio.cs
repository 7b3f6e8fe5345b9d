/*
 * Audio settings screen that binds three sliders to MasterAudio. The SFX slider drives both the
 * "SFX" and "UI" buses, the music slider drives the playlist master volume, and the voice slider
 * drives the "EnemyVO" bus. While a slider moves, a test sound plays for SFX and voice. Per-slider
 * countdown timers, ticked in Update, limit each test sound to once per m_testDelayTime. Back
 * saves and returns to the Options state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

public class UIOptionsAudio : UIBaseMenu
{
	[SerializeField]
	private Slider m_sfxVolume = null;
    [SerializeField]
    [SoundGroupAttribute]
    private string m_sfxTest = null;
    /// <summary>
    /// Holds the last played SFX test sound so that reopening the screen can stop it.
    /// </summary>
    private SoundGroupVariation m_sfxVariation = null;
	[SerializeField]
	private Slider m_musicVolume = null;
	[SerializeField]
	private Slider m_voVolume = null;
    [SoundGroupAttribute]
    [SerializeField]
	private string m_voTest;
    private SoundGroupVariation m_voVariation = null;

    /// <summary>
    /// A test sound may play only while its timer is at or below zero. Playing one sets the timer
    /// to m_testDelayTime, and Update counts it down.
    /// </summary>
    private float m_sfxDelayTimer = 0f;
    private float m_voDelayTimer = 0f;

    [SerializeField]
    private GameObject m_menuBacking;
    [SerializeField]
    private GameObject m_pauseBacking;

    [SerializeField]
    private float m_testDelayTime = 0.25f;

    protected override void OnEnable()
    {
        base.OnEnable();

        if (Game.InstanceNoCreate == null || !Singleton<Game>.Instance.IsLoaded)
            return;

        // The sliders start from the current bus and playlist volumes, so the screen reflects the
        // settings already in effect.
        m_sfxVolume.value = MasterAudio.GrabBusByName( "SFX" ).volume;
        m_musicVolume.value = MasterAudio.PlaylistMasterVolume;
        m_voVolume.value = MasterAudio.GrabBusByName( "EnemyVO" ).volume;

        // Stops any test sounds left over from the previous time the screen was open.
        if (m_sfxVariation != null)
            m_sfxVariation.Stop(false);
        if (m_voVariation != null)
            m_voVariation.Stop(false);

        // Clearing the timers lets the first adjustment play its sample at once.
        m_sfxDelayTimer = 0f;
        m_voDelayTimer = 0f;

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

    protected override void Update()
    {
        base.Update();

        if (m_sfxDelayTimer > 0f)
            m_sfxDelayTimer -= Time.deltaTime;

        if (m_voDelayTimer > 0f)
            m_voDelayTimer -= Time.deltaTime;
    }
    
    public void SFXChanged( float volume )
    {
        MasterAudio.GrabBusByName( "SFX" ).volume = volume;
        // There is no separate UI slider; the UI bus always follows the SFX volume.
        MasterAudio.GrabBusByName("UI").volume = volume;

        // With the default 0.25 s delay, dragging the slider continuously plays the SFX test sound
        // about four times a second.
        if (m_sfxDelayTimer <= 0f)
        {
            PlaySoundResult result = MasterAudio.PlaySound(m_sfxTest);
            if (result != null)
            {
                m_sfxVariation = result.ActingVariation;
            }

            m_sfxDelayTimer = m_testDelayTime;
        }
    }
    
    public void MusicChanged( float volume )
    {
        MasterAudio.PlaylistMasterVolume = volume;
    }
    
    public void VOChanged( float volume )
    {
        MasterAudio.GrabBusByName( "EnemyVO" ).volume = volume;

        if (m_voDelayTimer <= 0f)
        {
            // Voice stops its previous sample before starting another, so test lines never
            // overlap. SFX samples are allowed to overlap.
            if (m_voVariation != null && m_voVariation.IsPlaying)
                m_voVariation.Stop(false);
            PlaySoundResult result = MasterAudio.PlaySound(m_voTest);
            if (result != null)
            {
                m_voVariation = result.ActingVariation;
            }

            m_voDelayTimer = m_testDelayTime;
        }
    }
    
    public void Back()
    {
        MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXCancel);
        // Saves before leaving so the changed volumes persist.
        SaveManager.Save();
        Singleton<Game>.Instance.UIController.SetState( UIController.State.Options );
    }

    public override void OnCancel()
    {
        base.OnCancel();
        Back();
    }
}
