/*
 * Runs a scripted camera pan to this object and, optionally, back to the player. Trigger can pause
 * the "Enemies" clock and starts the pan. On arrival, TargetReached fires its event and starts a
 * wait counted on the "Root" clock. WaitComplete then pans back, or unpauses if no return is
 * wanted. PlayerReached unpauses and fires the final event.
 */
using UnityEngine;
using UnityEngine.Events;

public class CameraPan : MonoBehaviour {


    [SerializeField] bool m_panToTarget = true;
    [SerializeField] float m_panTime = 2.0f;

    [SerializeField] bool m_returnToPlayer = true;
    [SerializeField] float m_returnDelay = 1.0f;
    float m_waitTimer = 0.0f;

    [SerializeField] bool m_pauseTime = true;

    [SerializeField] LeanTweenType m_tweenType = LeanTweenType.easeInOutQuart;

    [SerializeField] private UnityEvent m_onTargetReached = new UnityEvent();
    [SerializeField] private UnityEvent m_onWaitComplete = new UnityEvent();
    [SerializeField] private UnityEvent m_onPlayerReached = new UnityEvent();

    public void Trigger()
    {
        if(m_pauseTime) Chronos.Timekeeper.instance.Clock("Enemies").paused = true;

        // Without a target pan the camera goes straight to the player, and there is no wait.
        if (m_panToTarget)
        {
            Singleton<Game>.Instance.Camera.PanToTarget(transform.position, m_panTime,m_tweenType, TargetReached, PlayerReached);
        }
        else
        {
            Singleton<Game>.Instance.Camera.PanToPlayer(m_panTime, PlayerReached);
        }
    }

    void TargetReached()
    {
        m_onTargetReached.Invoke();

        m_waitTimer = m_returnDelay;
        // A zero delay completes the wait at once instead of waiting for Update to count it down.
        if(m_waitTimer == 0.0f )
        {
            WaitComplete();            
        }
    }

    void PlayerReached()
    {
        if(m_pauseTime)Chronos.Timekeeper.instance.Clock("Enemies").paused = false;

        m_onPlayerReached.Invoke();
    }

    void Update()
    {
        if(m_waitTimer > 0.0f)
        {
            // The countdown uses the Root clock, so it still advances while the Enemies clock is
            // paused.
            m_waitTimer -= Chronos.Timekeeper.instance.Clock("Root").deltaTime;
            if( m_waitTimer <= 0.0f )
            {
                WaitComplete();                
            }
        }
    }

    void WaitComplete()
    {
        if(m_returnToPlayer)
        {
            Singleton<Game>.Instance.Camera.PanToPlayer(m_panTime, PlayerReached);
        }
        else if(m_pauseTime)
        {
            Chronos.Timekeeper.instance.Clock("Enemies").paused = false;
        }

        m_onWaitComplete.Invoke();
    }
}
