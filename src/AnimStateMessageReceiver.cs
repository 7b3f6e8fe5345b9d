/*
 * Maps message strings to UnityEvents wired in the inspector. Awake indexes the serialized list by
 * message, and ReceiveMessage invokes the event whose message matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AnimStateMessageReceiver : MonoBehaviour
{
    [System.Serializable]
    public class AnimMessageEvent
    {
        public string m_message;
        public UnityEvent m_event = new UnityEvent();
    }
    [SerializeField] private AnimMessageEvent[] m_events;
    private Dictionary<string, AnimMessageEvent> m_eventList = new Dictionary<string, AnimMessageEvent>();

    void Awake()
    {
        foreach (AnimMessageEvent e in m_events)
        {
            // Dictionary.Add throws on a repeated key, so each m_message in the list must be
            // unique.
            m_eventList.Add(e.m_message, e);
        }
    }

    public void ReceiveMessage(string msg)
    {
        // A message with no entry is ignored rather than treated as an error.
        if (m_eventList.ContainsKey(msg))
        {
            m_eventList[msg].m_event.Invoke();
        }
    }
}
