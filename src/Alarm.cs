/*
 * Lets the player toggle the current level's alarm by standing in a trigger volume and holding
 * interact for a set time. Trigger contacts with player-tagged colliders are counted between
 * physics steps. Update turns that count into a HUD hold prompt and a timer on the Chronos "Root"
 * clock. A full hold calls Trigger, which sounds or stops the level alarm and fires the matching
 * serialized event.
 */
using UnityEngine;
using UnityEngine.Events;
using Chronos;
using DarkTonic.MasterAudio;

public class Alarm : MonoBehaviour
{
    [SoundGroup]
    [SerializeField]
    private string m_alarmSFX;

    public string AlarmSFX
    {
        get
        {
            return m_alarmSFX;
        }
    }

    [SerializeField]
    private Color m_alarmColour;

    [SerializeField]
    private UnityEvent m_trigger = new UnityEvent();
    [SerializeField]
    private UnityEvent m_untrigger = new UnityEvent();

    /// <summary>
    /// True while the alarm is sounding or if it has never sounded; false only once it has sounded
    /// and then stopped, so a stopped alarm cannot be restarted.
    /// </summary>
    public bool CanTrigger
    {
        get
        {
            if (!Singleton<Game>.Instance.LevelManager.CurrentLevel.IsAlarmSounding && !Singleton<Game>.Instance.LevelManager.CurrentLevel.HasAlarmSounded)
            {
                return true;
            }
            else if (Singleton<Game>.Instance.LevelManager.CurrentLevel.IsAlarmSounding)
            {
                return true;
            }
            return false;
        }
    }

    public void Trigger()
    {
        if (!CanTrigger)
        {
            return;
        }

        // Acts as a toggle: the trigger event fires before the alarm starts, and the untrigger
        // event fires before it stops.
        if (!Singleton<Game>.Instance.LevelManager.CurrentLevel.IsAlarmSounding)
        {
            m_trigger.Invoke();
            Singleton<Game>.Instance.LevelManager.CurrentLevel.SoundAlarm(AlarmSFX);
        }
        else
        {
            m_untrigger.Invoke();
            Singleton<Game>.Instance.LevelManager.CurrentLevel.StopAlarm();
        }
    }

    [SerializeField]
    private UnityEvent m_onDestroy = new UnityEvent();
    private void OnDestroy()
    {
        m_onDestroy.Invoke();
    }

    [SerializeField]
    private float m_interactionTime = 3.0f;

    int m_collisions = 0;
    bool m_playerOnTarget = false;
    private float m_interactTimer;

    void Update()
    {
        bool lastTarget = m_playerOnTarget;
        m_playerOnTarget = m_collisions > 0;
        // Hides the prompt once the alarm can no longer be used, even while the player stays in
        // range.
        if (m_playerOnTarget && !CanTrigger)
        {
            m_playerOnTarget = false;
            Singleton<Game>.Instance.UIController.HUD.HideHoldInteract();
        }
        if (m_playerOnTarget != lastTarget)
        {
            if (m_playerOnTarget)
            {
                Singleton<Game>.Instance.UIController.HUD.ShowHoldInteract();
                m_interactTimer = 0.0f;
                Singleton<Game>.Instance.UIController.HUD.SetHoldInteract(m_interactTimer / m_interactionTime, "computerInteracting");
            }
            else
            {
                Singleton<Game>.Instance.UIController.HUD.HideHoldInteract();
            }
        }

        // With an interaction time of 3 and a frame step of 0.5, six held frames fill the bar in
        // steps of about 0.17 before Trigger runs and the timer resets.
        if (m_playerOnTarget && Singleton<Game>.Instance.Player.InputInteractDown())
        {
            m_interactTimer += Chronos.Singleton<Timekeeper>.instance.Clock("Root").deltaTime;
            Singleton<Game>.Instance.UIController.HUD.SetHoldInteract(m_interactTimer / m_interactionTime, "computerInteracting");

            if (m_interactTimer >= m_interactionTime)
            {
                m_interactTimer = 0.0f;
                Trigger();
                Singleton<Game>.Instance.UIController.HUD.HideHoldInteract();
            }
        }
        else if (m_interactTimer != 0.0f)
        {
            // Letting go or leaving range drops partial progress, so the hold must start over.
            m_interactTimer = 0.0f;
            Singleton<Game>.Instance.UIController.HUD.SetHoldInteract(m_interactTimer / m_interactionTime, "computerInteracting");
        }
    }
    void FixedUpdate()
    {
        // Cleared before each physics step so the enter and stay callbacks that follow rebuild the
        // count; Update then reads the latest step's value.
        m_collisions = 0;
    }
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            ++m_collisions;
        }
    }
    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            ++m_collisions;
        }
    }
}
