/*
 * Holds a fixed impact power and a settable direction. ForceVector scales the normalized direction
 * by that power, so a zero direction gives a zero force.
 */
using UnityEngine;

public class ImpactForceOverride : MonoBehaviour 
{
    [SerializeField]
    private float       m_power;

    public Vector3 Direction { get; internal set; }

    public float Power
    {
        get { return m_power; }
    }

    public Vector3 ForceVector
    {
        get{ return Direction.normalized * m_power; }
    }
}
