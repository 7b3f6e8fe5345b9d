/*
 * Draws a three-point LineRenderer from this object along its forward to the first hit on
 * m_laserRaycastMask within 100 units. LateUpdate measures the length from the position and
 * direction cached by the UpdateLaser coroutine. That coroutine then writes the start, midpoint
 * and end at the end of each frame. As a result, the length drawn is measured from the previous
 * frame's pose.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class LaserLine : MonoBehaviour
{
    [SerializeField] private LineRenderer m_line;
    [SerializeField] private LayerMask m_laserRaycastMask;
    [SerializeField] private bool m_ignoreYRot;

    private float m_distance;
    private Vector3 m_pos = Vector3.zero;
    private Vector3 m_forward = Vector3.zero;
    private Coroutine m_updateCoroutine;

    void Start()
    {
        if (m_line != null)
        {
            m_line.SetVertexCount(3);
            UpdateLaserLength();
        }
    }

    void OnEnable()
    {
        // Distance starts at zero, so all three points sit on the object until the first length
        // measurement.
        m_distance = 0.0f;
        m_pos = transform.position;
        m_forward = transform.forward.normalized;
        if (m_ignoreYRot)
        {
            // Dropping the y part keeps the beam level. A forward pointing straight up or down
            // flattens to a zero vector, which stays zero when normalized and collapses the line.
            m_forward.y = 0.0f;
            m_forward = m_forward.normalized;
        }
        m_line.SetPosition(0, m_pos);
        m_line.SetPosition(1, m_pos + (m_forward * m_distance * 0.5f));
        m_line.SetPosition(2, m_pos + (m_forward * m_distance));
        m_updateCoroutine = StartCoroutine(UpdateLaser());
    }

    void OnDisable()
    {
        UpdateLaserLength();
        StopUpdateLaser();
    }

    void OnDestroy()
    {
        StopUpdateLaser();
    }

    void StopUpdateLaser()
    {
        if (m_updateCoroutine != null)
        {
            StopCoroutine(m_updateCoroutine);
            m_updateCoroutine = null;
        }
    }

    void LateUpdate()
    {
        UpdateLaserLength();
    }

    IEnumerator UpdateLaser()
    {
        while (true)
        {
            m_pos = transform.position;
            m_forward = transform.forward.normalized;
            if (m_ignoreYRot)
            {
                m_forward.y = 0.0f;
                m_forward = m_forward.normalized;
            }
            m_line.SetPosition(0, m_pos);
            m_line.SetPosition(1, m_pos + (m_forward * m_distance * 0.5f));
            m_line.SetPosition(2, m_pos + (m_forward * m_distance));
            yield return new WaitForEndOfFrame();
        }
    }

    void UpdateLaserLength()
    {
        RaycastHit hit;
        if (Physics.Raycast(m_pos, m_forward, out hit, 100, m_laserRaycastMask))
        {
            m_distance = hit.distance;
        }
        else
        {
            // With no hit, the beam is drawn at its full 100-unit range.
            m_distance = 100.0f;
        }
    }
}
