using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a whole number as text and, when given a target, counts the shown value toward it over a
/// duration scaled by the distance. The count sibling of TextTimeCounter.
/// </summary>
public class TextCounter : MonoBehaviour
{
	[SerializeField] private bool m_countActive = true;
	[SerializeField] private Text m_text;

	[SerializeField] private float m_timePerUnit = 0.1f;
	[SerializeField] private float m_minTime;
	[SerializeField] private float m_maxTime = 1f;
	[SerializeField] private string m_format = "{0}";
	[SerializeField] private UnityEngine.Events.UnityEvent m_onChange = new UnityEngine.Events.UnityEvent();
	[SerializeField] private UnityEngine.Events.UnityEvent m_onReachedTarget = new UnityEngine.Events.UnityEvent();

	private float m_timer;
	private float m_time;

	private int m_current;
	private int m_target;
	private int m_shown;

	public bool CountActive { get { return m_countActive; } }

	public Text Text { get { return m_text; } }

	/// <summary>
	/// Shows value at once and makes it the target too, so nothing counts until SetTarget.
	/// </summary>
	public void SetValue(int value)
	{
		m_current = m_target = value;
		Show(value);
	}

	public void SetTarget(int target)
	{
		m_target = target;
		m_time = Mathf.Clamp(Mathf.Abs(m_target - m_current) * m_timePerUnit, m_minTime, m_maxTime);
		m_timer = 0f;
	}

	public int GetValue()
	{
		return m_shown;
	}

	public int GetTarget()
	{
		return m_target;
	}

	void Update()
	{
		if (!m_countActive || m_current == m_target)
		{
			return;
		}

		m_timer += Time.deltaTime;
		float t = m_time > 0f ? m_timer / m_time : 1f;
		int value = Mathf.RoundToInt(Mathf.Lerp(m_current, m_target, t));

		// The change event fires only when the shown number really changes.
		if (value != m_shown)
		{
			Show(value);
			m_onChange.Invoke();
		}

		// Reaching the target ends the count, so the reached event fires once per target.
		if (t >= 1f)
		{
			m_current = m_target;
			m_onReachedTarget.Invoke();
		}
	}

	private void Show(int value)
	{
		m_shown = value;
		m_text.text = string.Format(m_format, value);
		m_text.SetAllDirty();
	}

	public void StartCount()
	{
		m_countActive = true;
	}

	public void StopCount()
	{
		m_countActive = false;
	}
}
