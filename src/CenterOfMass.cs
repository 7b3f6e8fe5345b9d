/*
 * Sets the rigidbody's centre of mass to a local-space point on Start, and draws that point as a
 * red sphere when the object is selected.
 */
using UnityEngine;

public class CenterOfMass : MonoBehaviour {

    [SerializeField] Vector3 m_position;

    void Start()
    {
        gameObject.GetComponent<Rigidbody>().centerOfMass = m_position;
    }

    //Red Sphere to show the RigidBody CenterOfMass.
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Using the object's matrix lets m_position be drawn in local space, matching how
        // centerOfMass is given.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawSphere(m_position, 0.1f);
    }
}
