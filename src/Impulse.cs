/*
 * Applies one-shot randomized pushes or spins to a rigidbody. Each call picks a direction from a
 * min/max box, an offset point from a min/max box and a strength from the m_force range. The three
 * entry points build the direction differently: from the fixed recipient, relative to a sender
 * collider, or aimed at a collider passed in. When the target has a Chronos Timeline, the push
 * goes through the Timeline's rigidbody wrapper instead of the raw rigidbody. OnValidate folds the
 * obsolete boolean flags into the m_relativity choice.
 */
using UnityEngine;
using Chronos;
using HeavyDutyInspector;

/// <summary>
/// Impulse
/// is generally used for certain one-shot velocities
/// </summary>
public class Impulse : MonoBehaviour
{
    /// <summary>
    /// Picks the frame the direction is expressed in; each send method reads the values somewhat
    /// differently.
    /// </summary>
    enum RelativeForce
    {
        WORLD = 0,
        PARENT,
        SENDER,
        RECIPIENT,
        FORWARD
    }
    /// <summary>
    /// When set, SendImpulseWithSender takes its direction from an ImpactForceOverride on the
    /// sender if one is present.
    /// </summary>
    [SerializeField] bool m_useImpactForceOverride;
    [SerializeField, Tooltip("Rotate the impulse to match this.")] RelativeForce m_relativity;
    [Tooltip("Rotate the impulse according to the object rotation. Only have this OR sender rotation."), HideInInspector, System.Obsolete("Use RelativeForce drop down instead")]
    [SerializeField] bool m_relativeToParentRotation;
    [Tooltip("Rotate the impulse according to the sender's rotation. Only applies if using the WithSender function. Only have this OR parent rotation."), HideInInspector, System.Obsolete("Use RelativeForce drop down instead")]
    [SerializeField] bool m_relativeToSender;
    [Tooltip("An offset to the impulse position (in object-local space) with a minimum value of this will be applied")]
    [SerializeField] Vector3 m_offsetMin;
    [Tooltip("An offset to the impulse position (in object-local space) with a maximum value of this will be applied")]
    [SerializeField] Vector3 m_offsetMax;
    [SerializeField] Rigidbody m_sendTo;
    [SerializeField] bool m_torqueOnly;
    [SerializeField] bool m_hangingOnly;
    [Tooltip("The direction will be normalized then multiplied by this value"), MinMaxSliderAttribute(0, 50, true), SerializeField] Vector2 m_force = new Vector2(3, 5);
    [Tooltip("The direction will be a vector created from values randomized with these minimum values.\nThe resulting direction will be normalized then multiplied by Force."), HideConditional("m_useImpactForceOverride", false), SerializeField]
    Vector3 m_directionMin = Vector3.forward;
    [Tooltip("The direction will be a vector created from values randomized with these maximum values.\nThe resulting direction will be normalized then multiplied by Force."), HideConditional("m_useImpactForceOverride", false), SerializeField]
    Vector3 m_directionMax = Vector3.forward;

    /// <summary>
    /// Clears an obsolete flag that conflicts with the chosen relativity, then lets any flag still
    /// set override the enum, so older setups keep working.
    /// </summary>
    public void OnValidate()
    {
        if (m_relativity == RelativeForce.RECIPIENT) {
            m_relativeToParentRotation = false;
            m_relativeToSender = false;
        } else if (m_relativity == RelativeForce.PARENT) {
            m_relativeToParentRotation = false;
        } else if (m_relativity == RelativeForce.SENDER) {
            m_relativeToSender = false;
        }
        if (m_relativeToParentRotation) {
            m_relativity = RelativeForce.PARENT;
        } else if (m_relativeToSender) {
            m_relativity = RelativeForce.SENDER;
        }
    }
    public void SendImpulse()
    {
        if (m_sendTo == null) {
            Debug.LogError("Impulse from " + name + " has no recipient");
            return;
        }

        if (m_hangingOnly && !m_sendTo.gameObject.CompareTag("Hanging")) { //Only apply force if we're of the right tag
            return;
        }

        Vector3 dirToApply = new Vector3(Random.Range(m_directionMin.x, m_directionMax.x), Random.Range(m_directionMin.y, m_directionMax.y), Random.Range(m_directionMin.z, m_directionMax.z));//Remember, local space position (We assume we're sending impulse FROM the recipient.)
        // FORWARD rotates here too, so in this method it behaves like PARENT.
        if (m_relativeToParentRotation || m_relativity == RelativeForce.PARENT || m_relativity == RelativeForce.FORWARD) {
            dirToApply = transform.rotation * dirToApply;
        }

        // The offset is converted from the recipient's local space to a world position for
        // AddForceAtPosition.
        Vector3 offset = m_sendTo.transform.TransformPoint(new Vector3(Random.Range(m_offsetMin.x, m_offsetMax.x), Random.Range(m_offsetMin.y, m_offsetMax.y), Random.Range(m_offsetMin.z, m_offsetMax.z)));

        // The Timeline is looked up on the recipient itself, not on its parents.
        Timeline clock = m_sendTo.GetComponent<Timeline>();
        if (clock != null && clock.rigidbody != null) {
            if (m_torqueOnly) {
                // The torque axis is built from the direction as (z, y, -x): a direction of
                // (1,0,0) becomes the axis (0,0,-1).
                clock.rigidbody.AddTorque(new Vector3(dirToApply.normalized.z, dirToApply.normalized.y, -dirToApply.normalized.x) * Random.Range(m_force.x, m_force.y), ForceMode.Impulse);
            } else {
                clock.rigidbody.AddForceAtPosition(dirToApply.normalized * Random.Range(m_force.x, m_force.y), offset, ForceMode.Impulse);
            }
        } else {
            if (m_torqueOnly) {
                m_sendTo.AddTorque(new Vector3(dirToApply.normalized.z, dirToApply.normalized.y, -dirToApply.normalized.x) * Random.Range(m_force.x, m_force.y), ForceMode.Impulse);
            } else {
                m_sendTo.AddForceAtPosition(dirToApply.normalized * Random.Range(m_force.x, m_force.y), offset, ForceMode.Impulse);
            }
        }
    }

    /// <summary>
    /// Builds the direction from the sender: in SENDER mode it points from the closest point of the
    /// sender's bounds to the recipient.
    /// </summary>
    public void SendImpulseWithSender(Collider sender)
    {
        if (m_sendTo == null) {
            Debug.LogError("Impulse from " + name + " has no recipient");
            return;
        }

        if (m_hangingOnly && !m_sendTo.gameObject.CompareTag("Hanging")) { //Only apply force if we're of the right tag
            return;
        }

        Vector3 dirToApply;
        if (m_relativeToSender || m_relativity == RelativeForce.SENDER) {
            // Adds the local centerOfMass to the world position without rotating it.
            Vector3 recipientPosition = m_sendTo.transform.position + m_sendTo.centerOfMass;
            Vector3 point = sender.ClosestPointOnBounds(recipientPosition);
            Vector3 temp = recipientPosition - point;//The offset added at the end
            dirToApply = temp;
        } else if (m_relativity == RelativeForce.FORWARD) {
            dirToApply = transform.forward;
        } else {
            dirToApply = new Vector3(Random.Range(m_directionMin.x, m_directionMax.x), Random.Range(m_directionMin.y, m_directionMax.y), Random.Range(m_directionMin.z, m_directionMax.z));
            // In this method RECIPIENT also rotates by this object's rotation.
            if (m_relativeToParentRotation || m_relativity == RelativeForce.PARENT || m_relativity == RelativeForce.RECIPIENT) {
                dirToApply = transform.rotation * dirToApply;
            }
        }

        Vector3 offset = new Vector3(Random.Range(m_offsetMin.x, m_offsetMax.x), Random.Range(m_offsetMin.y, m_offsetMax.y), Random.Range(m_offsetMin.z, m_offsetMax.z));
        //This only really applies to sending our impulse to enemies, and creates better hit feelings.
        offset = m_sendTo.transform.TransformPoint(offset + m_sendTo.centerOfMass);

        // An override found on the sender replaces whatever direction was built above.
        if (m_useImpactForceOverride) { //Override the force to hard-set direction
            ImpactForceOverride impactForce = sender.GetComponent<ImpactForceOverride>();
            if (impactForce != null) {
                dirToApply = impactForce.Direction;
            }
        }

        Timeline clock = m_sendTo.GetComponent<Timeline>();
        if (clock != null && clock.rigidbody != null) {
            if (m_torqueOnly) {
                clock.rigidbody.AddTorque(new Vector3(dirToApply.normalized.z, dirToApply.normalized.y, -dirToApply.normalized.x) * Random.Range(m_force.x, m_force.y), ForceMode.Impulse);
            } else {
                clock.rigidbody.AddForceAtPosition(dirToApply.normalized * Random.Range(m_force.x, m_force.y), offset, ForceMode.Impulse);
            }
        } else {
            if (m_torqueOnly) {
                m_sendTo.AddTorque(new Vector3(dirToApply.normalized.z, dirToApply.normalized.y, -dirToApply.normalized.x) * Random.Range(m_force.x, m_force.y), ForceMode.Impulse);
            } else {
                m_sendTo.AddForceAtPosition(dirToApply.normalized * Random.Range(m_force.x, m_force.y), offset, ForceMode.Impulse);
            }
        }
    }

    /// <summary>
    /// Targets the rigidbody attached to the given collider; a collider without one gets nothing.
    /// </summary>
    public void SendImpulse(Collider toSpecific)
    {
        if (toSpecific == null) {
            Debug.LogError("Impulse from " + name + " has no recipient");
            return;
        }

        if (m_hangingOnly && !toSpecific.gameObject.CompareTag("Hanging")) { //Only apply force if we're of the right tag
            return;
        }

        if (toSpecific.attachedRigidbody != null) {
            Vector3 dirToApply = new Vector3(Random.Range(m_directionMin.x, m_directionMax.x), Random.Range(m_directionMin.y, m_directionMax.y), Random.Range(m_directionMin.z, m_directionMax.z));
            // The direction is normalized before rotation; RECIPIENT turns it from the collider's
            // local space into world space.
            if (m_relativeToParentRotation || m_relativity == RelativeForce.PARENT) {
                dirToApply = transform.rotation * dirToApply.normalized;
            } else if (m_relativity == RelativeForce.RECIPIENT) {
                // RECIPIENT turns the direction from the recipient's local space into world space.
                dirToApply = toSpecific.transform.TransformDirection(dirToApply.normalized);
            }

            Vector3 offset = toSpecific.attachedRigidbody.transform.TransformPoint(new Vector3(Random.Range(m_offsetMin.x, m_offsetMax.x), Random.Range(m_offsetMin.y, m_offsetMax.y), Random.Range(m_offsetMin.z, m_offsetMax.z)));

            // With a Timeline, torque uses ForceMode.Force with no axis swap, and the push sets
            // the velocity outright instead of adding to it.
            Timeline clock = toSpecific.GetComponent<Timeline>();
            if (clock != null && clock.rigidbody != null) {
                float force = Random.Range(m_force.x, m_force.y);
                if (m_torqueOnly) {
                    clock.rigidbody.AddTorque(dirToApply.normalized * force, ForceMode.Force);
                } else {
                    clock.rigidbody.velocity = dirToApply.normalized * force;
                }
            } else {
                if (m_torqueOnly) {
                    // Without a Timeline, both torque and push use VelocityChange, so the body's
                    // mass does not affect the result.
                    toSpecific.attachedRigidbody.AddTorque(new Vector3(dirToApply.normalized.z, dirToApply.normalized.y, -dirToApply.normalized.x) * Random.Range(m_force.x, m_force.y), ForceMode.VelocityChange);
                } else {
                    toSpecific.attachedRigidbody.AddForceAtPosition(dirToApply.normalized * Random.Range(m_force.x, m_force.y), offset, ForceMode.VelocityChange);
                }
            }


        }
    }
}
