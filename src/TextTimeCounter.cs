/*
 * Shows a time in seconds as formatted text and animates it toward a target. SetValue jumps
 * straight to a value. SetTarget starts a count whose length grows with the distance to cover.
 * Update then moves between the fixed start m_current and m_target each frame, raising m_onChange
 * when the text changes and m_onReachedTarget when the count ends. StartCount, StopCount and Reset
 * gate that animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextTimeCounter : MonoBehaviour, UnityEngine.EventSystems.IEventSystemHandler
{
	[SerializeField] private bool m_countActive = true;
	[SerializeField] private Text m_text;

	[SerializeField] private float m_timePerUnit;
	[SerializeField] private float m_minTime;
	[SerializeField] private float m_maxTime;
	/// <summary>
	/// The formats take minutes, seconds and milliseconds in that order; m_hourFormat takes hours
	/// before them.
	/// </summary>
	[SerializeField] private string m_format = "{0:00}:{1:00}.{2:00}";
	[SerializeField] private string m_hourFormat = "{0:00}:{1:00}:{2:00}.{3:00}";
	[SerializeField] private bool m_forceHours;
	[SerializeField] private UnityEngine.Events.UnityEvent m_onChange = new UnityEngine.Events.UnityEvent();
	[SerializeField] private UnityEngine.Events.UnityEvent m_onReachedTarget = new UnityEngine.Events.UnityEvent();

	private float m_timer;
	private float m_time;

	/// <summary>
	/// Start point of the running count. It only moves to m_target when the count finishes, so the
	/// lerp start stays fixed for the whole count.
	/// </summary>
	private float m_current;
	private float m_target;
	private float m_shownValue;

	private Chronos.Timeline m_timeline;

	public bool CountActive
	{
		get { return m_countActive; }
	}

	public Text Text
	{
		get { return m_text; }
	}

	void Awake()
	{
		m_timer = 0.0f;
		m_time = 0.0f;
		m_timeline = gameObject.GetComponent<Chronos.Timeline>();
	}

	/// <summary>
	/// Start, target and shown value are set together, so Update sees no difference and no count
	/// runs until SetTarget is called.
	/// </summary>
	public void SetValue(float value)
	{
		m_current = value;
		m_target = value;
		m_shownValue = value;

		System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(m_current);

		if (timeSpan.Hours > 0 || m_forceHours)
		{
			m_text.text = string.Format(m_hourFormat, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);       
		}
		else
		{
			m_text.text = string.Format(m_format, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
		}

		m_text.SetAllDirty();
	}

	public void SetTarget(float target)
	{
		m_target = target;

        float dif = Mathf.Abs(m_target - m_current);
        // The duration scales with distance and is then clamped. At 0.1 seconds per unit, going
        // from 0 to 30 gives 3 seconds, which is cut to 2 if m_maxTime is 2.
        m_time = dif * m_timePerUnit;
        m_time = Mathf.Clamp(m_time, m_minTime, m_maxTime);
        m_timer = 0.0f;
	}

	public float GetValue()
	{
		return m_shownValue;
	}

	public float GetTarget()
	{
		return m_target;
	}

	void Update()
	{
		if (!m_countActive)
		{
			return;
		}

		if (m_current != m_target)
		{
			// A Timeline on the same object supplies the frame time in place of Time.deltaTime.
			if (m_timeline != null)
			{
				m_timer += m_timeline.deltaTime;
			}
			else
			{
				m_timer += Time.deltaTime;
			}

			// Mathf.Lerp clamps its factor to 0..1, so a timer that has run past m_time lands
			// exactly on the target.
			float val = Mathf.Lerp(m_current, m_target, m_timer / m_time);
			m_shownValue = val;

			System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(val);

			string newTime = string.Empty;
			if (timeSpan.Hours > 0 || m_forceHours)
			{
				newTime = string.Format(m_hourFormat, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);       
			}
			else
			{
				newTime = string.Format(m_format, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
			}

			if (m_text.text != newTime)
			{
				m_text.text = newTime;				
				m_onChange.Invoke();
			}

			// Setting m_current to the target ends the branch above, so m_onReachedTarget fires
			// once per count.
			if (m_timer >= m_time)
			{
				m_current = m_target;
				m_onReachedTarget.Invoke();
			}
		}
	}

	public void StartCount()
	{
		m_countActive = true;
	}

	public void StopCount()
	{
		m_countActive = false;
	}

    public void Reset()
    {
        m_timer = 0.0f;
        m_time = 0.0f;
        m_countActive = false;
    }
}
