/*
 * Runs inspector-assigned UnityEvents when Trigger or Untrigger is called, either directly or from
 * physics trigger entry and exit while collision testing is on. Each path keeps its own counter,
 * and the matching once-only flag lets only the first counted call through.
 */
using UnityEngine;
using DWORD = System.UInt32;

using System;

using UnityEngine.Events;

public class TriggerEvent : MonoBehaviour 
{
    [SerializeField]
    [HideInInspector]
    private int m_triggerCount = 0;

    [SerializeField]
    private bool m_triggerOnce = true;
    [SerializeField]
    private bool m_untriggerOnce = false;

    private int m_untriggerCount = 0;

    [SerializeField]
    private bool m_doCollisionTest = true;

    [SerializeField]
    private Destructible m_healthCheck = null;

    [SerializeField]
    private UnityEvent m_onTrigger = new UnityEvent();

    [SerializeField]
    private UnityEvent m_onUntrigger = new UnityEvent();

    public void Trigger()
    {
        if(m_triggerOnce && m_triggerCount > 0)
        {
            return;
        }

        // A call blocked here returns before counting, so it does not use up a once-only trigger
        // and can still fire later if Health rises above zero.
        if(m_healthCheck != null && m_healthCheck.Health <= 0)
        {
            return;
        }

        m_triggerCount++;
        m_onTrigger.Invoke();
    }

    public void Untrigger()
    {
        // Untrigger has no health check and does not need Trigger to have run first.
        if (m_untriggerOnce && m_untriggerCount > 0)
        {
            return;
        }

        m_untriggerCount++;
        m_onUntrigger.Invoke();
    }

    void OnTriggerEnter(Collider other)
    {
        if (!m_doCollisionTest)
        {
            return;
        }

        this.Trigger();
    }

    void OnTriggerExit(Collider other)
    {
        if (!m_doCollisionTest)
        {
            return;
        }

        this.Untrigger();
    }
}
