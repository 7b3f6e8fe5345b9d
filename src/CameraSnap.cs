/*
 * Does the same job as a pan but cuts instead of panning: each leg fades from 0 to 1, snaps the
 * camera, then fades back from 1 to 0. The m_isReturning flag tells the shared FadeOutComplete and
 * FadeInComplete callbacks whether the current leg goes to this object or back to the player.
 * Between the legs a wait runs on the "Root" clock, and during it the camera may slowly pan toward
 * m_panWhileWaitingTarget.
 */
using UnityEngine;
using UnityEngine.Events;

public class CameraSnap : MonoBehaviour {

    [SerializeField] Transform m_panWhileWaitingTarget;

    bool m_isReturning = false;

    [SerializeField] bool m_returnToPlayer = true;

    /// <summary>
    /// Each fade time is split in half between the fade out and the fade in; for example, 0.5 gives
    /// 0.25 s each way.
    /// </summary>
    [SerializeField] float m_playerFadeInOutTime = 0.5f;
    [SerializeField] float m_targetFadeInOutTime = 0.5f;
    [SerializeField] float m_waitDelay = 2.0f;
    [SerializeField] bool m_pauseTime = true;
    [SerializeField] float m_panWhileWaitingTime = 10.0f;

    float m_waitTimer = 0.0f;

    [SerializeField]
    private UnityEvent m_onTargetReached = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onWaitComplete = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onPlayerReached = new UnityEvent();

    public void Trigger()
    {
        // Resetting the state lets Trigger restart the sequence even if an earlier run stopped
        // partway.
        m_isReturning = false;
        m_waitTimer = 0.0f;

        if (m_pauseTime) Chronos.Timekeeper.instance.Clock("Enemies").paused = true;

        if (m_playerFadeInOutTime > 0.0f)
        {
            // The player fade time covers leaving the player here and arriving back at the player;
            // the target fade time covers arriving at and leaving this object.
            Singleton<Game>.Instance.UIController.FadeTo(0.0f, 1.0f, m_playerFadeInOutTime * 0.5f, FadeOutComplete,false);
        }
        else
        {
            FadeOutComplete();
        }
        
    }
                       
    void FadeOutComplete()
    {
        float fadeTime = 0.0f;
        if(!m_isReturning)
        {
            fadeTime = m_targetFadeInOutTime;
            Singleton<Game>.Instance.Camera.SnapToTarget(transform.position);
            if(m_panWhileWaitingTarget != null)
            {
                // The callbacks are null, so this slow pan ends silently; SnapToPlayer cancels it
                // on the way back.
                Singleton<Game>.Instance.Camera.PanToTarget(m_panWhileWaitingTarget.position, m_panWhileWaitingTime,LeanTweenType.linear,null,null);
            }
        }
        else
        {
            fadeTime = m_playerFadeInOutTime;
            Singleton<Game>.Instance.Camera.SnapToPlayer();
        }

        // A zero fade time skips the fade and continues immediately.
        if (fadeTime > 0.0f)
        {
            Singleton<Game>.Instance.UIController.FadeTo(1.0f, 0.0f, fadeTime * 0.5f,FadeInComplete,false);
        }
        else
        {
            FadeInComplete();
        }
    }

    void FadeInComplete()
    {
        if(!m_isReturning)
        {
            m_onTargetReached.Invoke();

            m_waitTimer = m_waitDelay;
            if (m_waitTimer == 0.0f)
            {
                WaitComplete();
            } 
        }
        else
        {
            if (m_pauseTime) Chronos.Timekeeper.instance.Clock("Enemies").paused = false;

            m_onPlayerReached.Invoke();
        }
    }

    void Update()
    {
        if (m_waitTimer > 0.0f)
        {
            m_waitTimer -= Chronos.Timekeeper.instance.Clock("Root").deltaTime;
            if (m_waitTimer <= 0.0f)
            {
                WaitComplete();
            }
        }
    }

    void WaitComplete()
    {
        if (m_returnToPlayer)
        {
            m_isReturning = true;
            if (m_targetFadeInOutTime > 0.0f)
            {
                Singleton<Game>.Instance.UIController.FadeTo(0.0f, 1.0f, m_targetFadeInOutTime * 0.5f, FadeOutComplete, false);
            }
            else
            {
                FadeOutComplete();
            }            
        }
        else
        {
            if (m_pauseTime) Chronos.Timekeeper.instance.Clock("Enemies").paused = false;
        }

        m_onWaitComplete.Invoke();
    }

    /// <summary>
    /// Lets the return start early without waiting for the delay. The wait timer is cleared, so a
    /// pending WaitComplete does not fire later.
    /// </summary>
    public void ReturnToPlayer()
    {
        m_waitTimer = 0.0f;
        // Unlike WaitComplete, this returns even when m_returnToPlayer is false, and it does not
        // fire the wait-complete event.
        m_isReturning = true;
        if (m_targetFadeInOutTime > 0.0f)
        {
            Singleton<Game>.Instance.UIController.FadeTo(0.0f, 1.0f, m_targetFadeInOutTime * 0.5f, FadeOutComplete, false);
        }
        else
        {
            FadeOutComplete();
        }
    }
}
