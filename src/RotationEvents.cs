using UnityEngine;

public class RotationEvents : MonoBehaviour
{
	[SerializeField] RotationEvent[] m_rotationEvents;

	[System.Serializable]
	public class RotationEvent
	{
		public float m_yRot;
		public UnityEngine.Events.UnityEvent m_event = new UnityEngine.Events.UnityEvent();
	}

	void Start()
	{
		CheckRotation();
	}

	void CheckRotation()
	{
		// eulerAngles.y is rounded to whole degrees, so m_yRot must be a whole number to match,
		// e.g. 89.7 becomes 90.
		float yRot = this.transform.eulerAngles.y % 360;
		yRot = Mathf.Round(yRot) % 360;
		if(yRot < 0)
			yRot = 360 - yRot;

		// Runs only from Start, and every entry that matches fires.
		foreach(RotationEvent rotEvent in m_rotationEvents)
		{
			if(rotEvent.m_yRot == yRot)
				rotEvent.m_event.Invoke();
		}
	}
}
