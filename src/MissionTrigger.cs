/*
 * Trigger compares the manager's active mission with the configured id and invokes either a passed
 * or a failed event.
 */
using UnityEngine;
using UnityEngine.Events;

public class MissionTrigger : MonoBehaviour {
	
	[SerializeField] string m_missionId;

	[SerializeField] bool m_isActive = true;

	[SerializeField] UnityEvent m_onPassed = new UnityEvent();
	[SerializeField] UnityEvent m_onFailed = new UnityEvent();

	public void Trigger() {
		if (m_isActive) {
			if (MissionManager.Instance.ActiveMissionId == m_missionId) {
				m_onPassed.Invoke();
			} else {
				m_onFailed.Invoke();
			}
		} else {
			// While inactive, the outcome is inverted: passing means this mission is not the
			// active one.
			if (MissionManager.Instance.ActiveMissionId != m_missionId) {
				m_onPassed.Invoke();
			} else {
				m_onFailed.Invoke();
			}
		}
	}
}
