/*
 * Exposes parameterless methods that forward serialized settings to the game HUD, showing or
 * hiding an image overlay or a countdown timer overlay on a target. When the HUD calls back that
 * the timer has finished, OnTimerComplete relays this through the m_timerComplete UnityEvent, so
 * listeners set in the inspector can react.
 */
using UnityEngine;

public class HUDHelper : MonoBehaviour {

    [SerializeField]
    private Transform m_target;

    [SerializeField]
    private Sprite m_sprite;

    [SerializeField]
    private float m_timerStartValue;

    [SerializeField]
    private float m_timerEndValue;

    [SerializeField]
    private bool m_clampToScreen;

    /// <summary>
    /// Names the clock the HUD timer is given, "Root" unless changed in the inspector.
    /// </summary>
    [SerializeField]
    private string globalClockKey = "Root";

    [SerializeField]
    private UnityEngine.Events.UnityEvent m_timerComplete = new UnityEngine.Events.UnityEvent();

    public void ShowImageOverlay() {
        Singleton<Game>.Instance.UIController.HUD.ShowImageOverlay(m_target, m_sprite);
    }

    public void HideImageOverlay() {
        Singleton<Game>.Instance.UIController.HUD.HideImageOverlay();
    }

    public void ShowTimerOverlay() {
        // The timer runs from m_timerStartValue to m_timerEndValue on the clock named by
        // globalClockKey, with OnTimerComplete passed as the completion callback.
        Singleton<Game>.Instance.UIController.HUD.ShowTimerOverlay(m_target, 
                                                                    m_timerStartValue, 
                                                                    m_timerEndValue, 
                                                                    m_clampToScreen, 
                                                                    globalClockKey, 
                                                                    OnTimerComplete);
    }

    public void HideTimerOverlay() {
        Singleton<Game>.Instance.UIController.HUD.HideTimerOverlay();
    }

    void OnTimerComplete() {
        m_timerComplete.Invoke();
    }
}
