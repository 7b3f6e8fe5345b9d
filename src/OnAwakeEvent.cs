/*
 * Invokes a UnityEvent in Awake, and when m_onlyInPlayMode is set, only if the application is
 * playing.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnAwakeEvent : MonoBehaviour
{
    [SerializeField] UnityEvent m_event;
    [SerializeField] bool m_onlyInPlayMode = true;

    void Awake()
    {
        if (m_event != null) {
            if (!m_onlyInPlayMode) {
                m_event.Invoke();
            } else if (Application.isPlaying) {
                m_event.Invoke();
            }
        }
    }
}
