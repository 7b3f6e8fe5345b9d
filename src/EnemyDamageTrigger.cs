using UnityEngine;
using UnityEngine.Events;

public class EnemyDamageTrigger : MonoBehaviour
{
	[SerializeField]
	private Enemy m_enemy;

	[SerializeField]
	[Tooltip("Trigger when this amount of health or less is remaining.")]
	private int m_damageTrigger;

	[SerializeField]
	private bool m_triggerOnceOnly = true;

	[SerializeField]
	private UnityEvent m_event;

	private bool m_triggered = false;

	void Start()
	{
		m_enemy.OnDamaged += OnDamage;
	}

	/// <summary>
	/// Fires when remaining health is at or below the threshold; a trigger of 2 fires at 2, 1 or 0
	/// health.
	/// </summary>
	public void OnDamage(int healthRemaining)
	{
		// m_triggered is set after firing only when m_triggerOnceOnly is enabled, so the event
		// fires at most once in that case.
		if (!m_triggered && m_damageTrigger >= healthRemaining)
		{
			m_event.Invoke();
			m_triggered = m_triggerOnceOnly;
		}
	}
}
