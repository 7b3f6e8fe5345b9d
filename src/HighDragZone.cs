/*
 * Slows any body that stays inside this trigger by scaling its velocity on each axis every physics
 * step. Only bodies whose rigidbody object has a Chronos Timeline are affected, and gravity is
 * turned on for them. With the default 0.8 on x, horizontal speed drops to 0.8 × 0.8 × 0.8 = 0.512
 * of its value after three steps. OnTriggerReceived passes forwarded Stay events to the same
 * handler.
 */
using UnityEngine;
using Chronos;

//Simulate HighDrag Zone
public class HighDragZone : MonoBehaviour, CollisionReceiver
{
    /// <summary>
    /// Each value is a multiplier applied per step, so 1 leaves that axis unchanged and 0 stops it
    /// at once.
    /// </summary>
    [SerializeField, Range(0, 1)] float m_xDragValue = 0.8f;
    [SerializeField, Range(0, 1)] float m_yDragValue = 1;
    [SerializeField, Range(0, 1)] float m_zDragValue = 0.8f;
     

    void OnTriggerStay(Collider other)
    {
        Rigidbody other_RB = other.attachedRigidbody;
        if (other_RB != null) {
            Timeline clock = other_RB.GetComponent<Timeline>();
            if (clock != null) {

                clock.rigidbody.useGravity = true;
                Vector3 updatedVel = clock.rigidbody.velocity;
                updatedVel.x *= m_xDragValue;
                updatedVel.y *= m_yDragValue;
                updatedVel.z *= m_zDragValue;

                clock.rigidbody.velocity = updatedVel;
            }
        }
    }

    /// <summary>
    /// Only Stay actions do anything; the other receiver methods are left empty.
    /// </summary>
    public void OnTriggerReceived(CollisionAction action, Collider collider, Collider other)
    {
        if (action == CollisionAction.Stay) {
            OnTriggerStay(other);
        }
    }

    public void OnTrigger2DReceived(CollisionAction action, Collider2D collider, Collider2D other) { }
    public void OnCollisionReceived(CollisionAction action, Collider collider, Collision collision) { }
    public void OnCollision2DReceived(CollisionAction action, Collider2D collider, Collision2D collision) { }
}
