/*
 * Draws a trail behind a moving object with a LineRenderer. The first vertex stays on the object,
 * while the other vertices ease towards target points. Those targets shift back one slot whenever
 * the newest two are further apart than one frame of travel. Both the easing step and the shift
 * threshold scale with the Timeline's rigidbody speed.
 */
using UnityEngine;
using Chronos;

[RequireComponent(typeof(LineRenderer))]
public class LineRendererHelper : MonoBehaviour
{
	private LineRenderer m_line;
	private Timeline m_timeline;

	[SerializeField]
	private int m_trailLength = 8;

	private Vector3[] m_trailPoints;
	private Vector3[] m_trailTargetPoints;
	private float m_trailTimer = 0;

	public void OnEnable()
	{
		m_line = gameObject.GetComponent<LineRenderer>();

		m_timeline = gameObject.GetComponent<Timeline>();

		if(m_line != null)
		{
			// The trail needs at least two points because Update reads index 1.
			m_line.SetVertexCount(m_trailLength);

			m_trailPoints = new Vector3[m_trailLength];
			m_trailTargetPoints = new Vector3[m_trailLength];

			for(int i = 0; i < m_trailPoints.Length; ++i)
			{
				m_trailPoints[i] = transform.position;
				m_trailTargetPoints[i] = transform.position;
			}

			m_line.SetPositions(m_trailPoints);
		}
	}

	private void Update()
	{
		if(m_line != null && m_timeline.timeScale != 0)
		{
			Vector3 line = transform.position;

			// The step each frame equals the distance the body covers in that frame; for example,
			// speed 10 and delta 0.02 give 0.2.
			float target = m_timeline.rigidbody.velocity.magnitude * m_timeline.deltaTime;

			for(int i = 0; i < m_trailPoints.Length; ++i)
			{
				m_trailPoints[i] = Vector3.MoveTowards(m_trailPoints[i], m_trailTargetPoints[i], target);

				if(i == 0)
				{
					m_line.SetPosition(i, line);
				}
				else
				{
					m_line.SetPosition(i, m_trailPoints[i]); 
				}
			}
		}

		if(m_line != null)
		{
			m_trailTargetPoints[0] = transform.position;

			Vector3 diff = (m_trailTargetPoints[1] - m_trailTargetPoints[0]); 

			if(diff.magnitude > m_timeline.rigidbody.velocity.magnitude * Time.deltaTime)
			{
				for(int i = m_trailPoints.Length-1; i >= 1; --i)
				{
					m_trailTargetPoints[i] = m_trailTargetPoints[i - 1];
				}
			}
		}
	}
}
