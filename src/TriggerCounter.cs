/*
 * Invokes m_countReached once Trigger calls bring the count to m_countNeeded; Untrigger can lower
 * the count, and Reset, also run at Start, zeroes it and re-arms the event.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerCounter : MonoBehaviour
{
	[SerializeField]
	private int                 m_countNeeded;
	[SerializeField]
	private bool                m_triggerOnce = true;
	[SerializeField]
	private bool                m_clampCount = true;
	[SerializeField]
	private bool                m_untriggerDecreases = true;
	[SerializeField]
	private UnityEvent          m_countReached = new UnityEvent();

	private int                 m_count;
	private bool                m_triggered;

	private void Start()
	{
		Reset();
	}

	public void Reset()
	{
		m_count = 0;
		m_triggered = false;
	}

	public void Trigger()
	{
		++m_count;
		// Clamping caps the count at the target, so with m_countNeeded 3, five Triggers leave 3
		// and one Untrigger drops it to 2.
		if(m_clampCount)
			m_count = Mathf.Clamp(m_count,0,m_countNeeded);
		if(m_count >= m_countNeeded)
		{
			// Untrigger never clears m_triggered, so reaching the target again fires nothing until
			// Reset.
			if(m_triggerOnce && m_triggered)
				return;
			m_countReached.Invoke();
			m_triggered = true;
		}
	}

	public void Untrigger()
	{
		if(m_untriggerDecreases)
		{
			--m_count;
			if(m_clampCount)
				m_count = Mathf.Clamp(m_count,0,m_countNeeded);
		}
	}
}
