/*
 * Keeps a list of timelines referred to this object. On adding one, it has every area clock of
 * this object's own Timeline capture it. Removing only drops the timeline from the list and does
 * not notify the area clocks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Chronos;
using UnityEngine;

[RequireComponent( typeof( Timeline ) )]
public class AreaClockReferrer : MonoBehaviour
{
    private Timeline            m_timeline;
    private List<Timeline>      m_referredTimelines = new List<Timeline>();

    private void Awake()
    {
        m_timeline = GetComponent<Timeline>();
    }

    public ReadOnlyCollection<Timeline> Timelines
    {
        get { return m_referredTimelines.AsReadOnly(); }
    }

    public void AddTimeline( Timeline toAdd )
    {
        // Uses m_timeline, which Awake assigns, so AddTimeline must not be called before this
        // component has awoken.
        for( int i = 0; i < m_timeline.areaClocks.Count; i++ )
        {
            m_timeline.areaClocks[i].Capture( toAdd );
        }

        m_referredTimelines.Add( toAdd );
    }

    public void RemoveTimeline( Timeline toRemove )
    {
        m_referredTimelines.Remove( toRemove );
    }
}
