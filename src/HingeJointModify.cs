/*
 * Drives a hinge joint's spring toward a target angle and switches the spring off once the joint
 * comes within m_accuracy of that target.
 */
using UnityEngine;

public class HingeJointModify : MonoBehaviour {
    [SerializeField] HingeJoint m_joint;
    [SerializeField] float m_accuracy = 0.05f;

    public void SpringToAngle(float pos)
    {
        if (m_joint == null) {
            return;
        }

        m_joint.useSpring = true;
        // The spring is a struct copy, so it has to be written back to the joint for the new
        // target to take effect.
        JointSpring s = m_joint.spring;
        s.targetPosition = pos;
        m_joint.spring = s;
    }

    void Update()
    {
        if (m_joint == null) {
            return;
        }
        if (!m_joint.useSpring) {
            return;
        }
        // Example: with a target of 90 and an accuracy of 0.05, an angle of 89.96 turns the spring
        // off.
        if (Mathf.Abs(m_joint.angle - m_joint.spring.targetPosition) <= m_accuracy) {
            m_joint.useSpring = false;
        }
    }
}
