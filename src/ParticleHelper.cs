using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleHelper : MonoBehaviour
{
    [SerializeField] float m_stopDelay;
    bool m_cancelStop;
    bool m_stopQueued;

    ParticleSystem m_particle;

    void Awake ()
    {
        m_particle = gameObject.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Setting the cancel flag makes any stop already queued by Stop do nothing when it fires.
    /// </summary>
    public void Play() {
        m_cancelStop = true;
        m_particle.Play();
    }

    /// <summary>
    /// Only one delayed stop can be pending; further calls only lift a cancel set by Play since,
    /// so their delay is not used.
    /// </summary>
    public void Stop(float delay)
    {
        m_cancelStop = false;
        if (!m_stopQueued) {
            m_stopQueued = true;
            Invoke("StopInternal", delay);
        }
    }

    /// <summary>
    /// Stops and clears live particles at once, regardless of any queued stop.
    /// </summary>
    public void ForceStop()
    {
        m_particle.Stop();
        m_particle.Clear();
    }

    void StopInternal() {
        m_stopQueued = false;
        if (m_cancelStop) {
            return;
        }
        m_particle.Stop();
    }
}
