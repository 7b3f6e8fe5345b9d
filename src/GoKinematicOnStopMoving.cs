/*
 * Watches the object's movement every frame. Once it has stayed nearly still for a second of its
 * parent Timeline's time, it makes the rigidbody kinematic. It then switches off itself, that
 * Timeline and, when present, the DontGoThroughThings and DestructibleBreakCheck components.
 */
using Chronos;
using UnityEngine;

// allows the object to be forced in place by collisions with the player etc.
public class GoKinematicOnStopMoving : MonoBehaviour 
{
    private Vector3 m_sleepCheckPos;
    private float m_sleepTimer;
    private Timeline m_timeline;

	void Start() 
    {
        m_sleepCheckPos = transform.position;
        m_timeline = GetComponentInParent<Timeline>();
	}
	
	void Update() 
    {
	    // A squared-distance threshold of 0.001 means a move of under about 0.0316 units since the
	    // last frame counts as still.
	    if( (m_sleepCheckPos - transform.position).sqrMagnitude < 0.001f )
        {
            // The timer is not reset when the object moves, so still frames from separate pauses
            // add up toward the one-second limit.
            m_sleepTimer += m_timeline.deltaTime;
            if( m_sleepTimer >= 1f )
            {
                // Kinematic is set both through the Chronos rigidbody wrapper and on its
                // underlying Rigidbody component.
                m_timeline.rigidbody.isKinematic = true;
                m_timeline.rigidbody.component.isKinematic = true;
                enabled = false;
                m_timeline.enabled = false;
                DontGoThroughThings dont = GetComponent<DontGoThroughThings>();
                if( dont != null )
                {
                    dont.enabled = false;
                }
                DestructibleBreakCheck breaker = GetComponent<DestructibleBreakCheck>();
                if( breaker != null )
                {
                    breaker.enabled = false;
                }
            }
        }
        // The position is stored after the check, so each comparison is between consecutive
        // frames.
        m_sleepCheckPos = transform.position;
	}
}
