/*
 * Runs a set of mission checks, either each frame or when Check is called, and invokes an event
 * once when every check passes. Awake must initialize each check before any evaluation. After
 * firing, the component disables itself and ignores later calls.
 */
using UnityEngine;
using UnityEngine.Events;

public class MissionCheckTrigger : MonoBehaviour {

	[SerializeField] Mission.MissionCheck[] m_checks = new Mission.MissionCheck[1];
	[SerializeField] bool m_checkEveryFrame = true;

	[SerializeField] UnityEvent m_onChecksPassed;

	bool m_triggered;

	void Awake() {
		for (int i = 0; i < m_checks.Length; i++) {
			m_checks[i].Init();
		}
	}

	void Update() {
		if (m_checkEveryFrame) {
			Check();
		}
	}

	public void Check() {
		if (!m_triggered) {
			// Every check is updated before any Passed is read. An empty array leaves passed true
			// and fires on the first call.
			for (int i = 0; i < m_checks.Length; i++) {
				m_checks[i].Check();
			}

			bool passed = true;
			for (int i = 0; i < m_checks.Length; i++) {
				if (!m_checks[i].Passed) {
					passed = false;
					break;
				}
			}

			if (passed) {
				m_triggered = true;
				m_onChecksPassed.Invoke();
				// No need for further checks
				enabled = false;
			}
		}
	}

	public void StartMission(string id) {
		MissionManager.Instance.SetMission(id, true);
	}
}
