/*
 * While enabled, listens for mission completions and invokes its own event when the manager's
 * active mission matches the configured id.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnMissionComplete : MonoBehaviour {
	[SerializeField] MissionID m_missionId;
	[SerializeField] UnityEvent m_onComplete = new UnityEvent();
	
	void OnEnable() {
		// If no manager exists at enable time, nothing subscribes, so later completions are not
		// heard here.
		if (MissionManager.InstanceNoCreate != null) {
			MissionManager.InstanceNoCreate.OnMissionComplete += MissionCompleted;
		}
	}

	void OnDisable() {
		if (MissionManager.InstanceNoCreate != null) {
			MissionManager.InstanceNoCreate.OnMissionComplete -= MissionCompleted;
		}
	}

	void MissionCompleted(Mission mission) {
		// Matches on the manager's active id, with the serialized MissionID converted to string.
		bool matchesId = MissionManager.Instance.ActiveMissionId == (string)m_missionId;
		if (matchesId) {
			m_onComplete.Invoke();
		}
	}

	public void StartMission(string id) {
		MissionManager.Instance.SetMission(id, true);
	}
}
