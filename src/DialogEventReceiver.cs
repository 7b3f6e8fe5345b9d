using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Hears the event messages that dialog lines send (UIDialog.SendEvents) and runs the matching
/// inspector events.
/// </summary>
public class DialogEventReceiver : MonoBehaviour
{
	[System.Serializable]
	public class DialogEvent
	{
		public string m_message;
		public UnityEvent m_event = new UnityEvent();
	}

	[SerializeField] private DialogEvent[] m_events = new DialogEvent[0];

	public void ReceiveMessage(string msg)
	{
		// Lines without a message send null or empty, which never matches.
		if (string.IsNullOrEmpty(msg))
		{
			return;
		}

		foreach (DialogEvent e in m_events)
		{
			if (e.m_message == msg)
			{
				e.m_event.Invoke();
			}
		}
	}
}
