/*
 * Watches the gap between a joint body and the body it is connected to. When the gap grows beyond
 * four times the joint's projection distance, it disables this object's DontGoThroughThings and
 * collider and saves whether each was enabled. When the gap shrinks back to the projection
 * distance or less, it restores them. Because the two limits differ, the state does not flicker at
 * a single distance: with a projection distance of 0.1 the parts are turned off past 0.4 and come
 * back only at 0.1 or closer.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterJoint))]
public class CharacterJointHelper : MonoBehaviour {
    CharacterJoint m_joint;
    Rigidbody m_rigidbody;
    bool m_oldGoThroughEnabled, m_oldColliderEnabled;
    /// <summary>
    /// True while parts are disabled; it keeps the saved states from being overwritten by a second
    /// disable.
    /// </summary>
    bool m_needsReset;

    void Awake()
    {
        m_joint = gameObject.GetComponent<CharacterJoint>();
        m_rigidbody = gameObject.GetComponent<Rigidbody>();
        m_needsReset = false;
    }

    void FixedUpdate()
    {
        Vector3 diff = m_joint.connectedBody.position - m_rigidbody.position;
        float dist = diff.magnitude;

        if (dist > m_joint.projectionDistance * 4f && !m_needsReset) {
            DontGoThroughThings goThroughThings = gameObject.GetComponent<DontGoThroughThings>();
            if (goThroughThings != null) {
                m_oldGoThroughEnabled = goThroughThings.enabled;
                goThroughThings.enabled = false;
            }
            Collider collider = gameObject.GetComponent<Collider>();
            if(collider != null) {
                m_oldColliderEnabled = collider.enabled;
                collider.enabled = false;
            }
            m_needsReset = true;
        } else if (dist <= m_joint.projectionDistance && m_needsReset) {
            DontGoThroughThings goThroughThings = gameObject.GetComponent<DontGoThroughThings>();
            if (goThroughThings != null) {
                goThroughThings.enabled = m_oldGoThroughEnabled;
            }
            Collider collider = gameObject.GetComponent<Collider>();
            if (collider != null) {
                collider.enabled = m_oldColliderEnabled;
            }
            m_needsReset = false;
        }
    }
}
