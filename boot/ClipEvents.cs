// The engine's part of an animator clip's events: the stand-in Animator plays nothing, so this sends them by time.
using UnityEngine;

/// <summary>Sends each named message to its object once its time (seconds since enabled) has passed, as a clip's events would.</summary>
public class ClipEvents : MonoBehaviour
{
	public float[] m_times = new float[0];
	public string[] m_messages = new string[0];
	private float m_time;
	private int m_next;

	private void OnEnable()
	{
		m_time = 0f;
		m_next = 0;
	}

	private void Update()
	{
		m_time += Time.deltaTime;
		while (m_next < m_times.Length && m_time >= m_times[m_next]) SendMessage(m_messages[m_next++]);
	}
}
