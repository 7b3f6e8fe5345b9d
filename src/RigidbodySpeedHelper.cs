/*
 * Keeps a non-kinematic Chronos rigidbody moving at m_minSpeed or faster on every physics step,
 * along the direction of its last nonzero velocity. It does nothing when m_minSpeed is zero, when
 * the timeline is paused or was paused on the last step, or when the body is kinematic.
 */
using UnityEngine;
using Chronos;

[RequireComponent(typeof(Timeline))]
public class RigidbodySpeedHelper : MonoBehaviour
{
    [SerializeField] float m_minSpeed;

    Timeline m_timeline;
    Vector3 m_lastGoodVel;

    public Vector3 LastGoodVelocity { get { return m_lastGoodVel; } set { m_lastGoodVel = value; } }

    void Awake()
    {
        m_timeline = gameObject.GetComponent<Timeline>();
    }

    void FixedUpdate()
    {
        if (m_minSpeed == 0)
            return;

        if (m_timeline.timeScale == 0 || m_timeline.lastTimeScale == 0)
            return;

        if (m_timeline.rigidbody.isKinematic)
            return;

        // With a minimum of 5, a velocity of (1,0,0) and a last good velocity of (0,0,-8), the
        // velocity becomes (0,0,-5). If no nonzero velocity was ever recorded, the normalized
        // vector is zero and the body is stopped.
        if (m_timeline.rigidbody.velocity.magnitude < m_minSpeed)
            m_timeline.rigidbody.velocity = m_lastGoodVel.normalized * m_minSpeed;

        if (m_timeline.rigidbody.velocity != Vector3.zero)
            m_lastGoodVel = m_timeline.rigidbody.velocity;
    }
}
