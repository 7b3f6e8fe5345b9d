/*
 * Spins the object about its own up axis at m_speed degrees per second after m_delay seconds have
 * passed. It uses the object's own Timeline when it has one, and the Root clock otherwise.
 */
using UnityEngine;
using Chronos;

public class Spinner : MonoBehaviour, ICopyable<Spinner>
{
    [SerializeField] float m_speed;
    [SerializeField] float m_delay;
    float m_timer;
    Timeline m_timeLine;

    void Start() {
        m_timeLine = GetComponent<Timeline>();
        m_timer = 0;
    }

    public void Copy(Spinner toCopy)
    {
        // Only the speed is copied; the delay and timer stay as they are.
        m_speed = toCopy.m_speed;
    }

    void Update ()
    {
        float delta = Timekeeper.instance.Clock("Root").deltaTime;
        if (m_timeLine != null) {
            delta = m_timeLine.deltaTime; //Are we using chronos to slow it?
        }
        // The timer runs on the same delta that drives the spin, so slowing the Timeline also
        // lengthens the delay.
        m_timer += delta;
        if(m_timer < m_delay) {
            return;
        }
        // Multiplying on the right turns the object about its local up axis rather than the world
        // axis.
        transform.rotation = transform.rotation * Quaternion.AngleAxis(m_speed * delta, Vector3.up);
    }
}
