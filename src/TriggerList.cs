/*
 * Steps through a list of UnityEvents, invoking one per Trigger call, whether called from code or
 * from a physics trigger entry. Without looping, the index stops past the end until Reset sets it
 * back to zero.
 */
using UnityEngine;
using DWORD = System.UInt32;

using System;
using System.Collections.Generic;

using UnityEngine.Events;


public class TriggerList : MonoBehaviour 
{
    [SerializeField]
    private bool m_loopList = false;

    /* trigger list */
    [SerializeField]
    private List<UnityEvent> m_triggerList = new List<UnityEvent>();

    private int m_triggerIdx = 0;

    /* colltest */
    [SerializeField]
    private bool m_doCollisionTest = true;

	
    public void Trigger()
    {
        if(m_triggerList.Count <= 0)
        {
            return;
        }

        if(m_triggerIdx >= m_triggerList.Count)
        {
            return;
        }

        m_triggerList[ m_triggerIdx ].Invoke();
        m_triggerIdx++;

        // With looping, a three-entry list fires entries 0, 1 and 2, then wraps to 0.
        if(m_triggerIdx >= m_triggerList.Count && m_loopList)
        {
            m_triggerIdx = 0;
        }
    }

    public void Reset()
    {
        m_triggerIdx = 0;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!m_doCollisionTest)
        {
            return;
        }

        this.Trigger();
    }
}
