/*
 * Exposes a serialized particle system array as a read-only wrapper, so callers can read entries
 * but not replace them.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;

public class ParticleChildren : MonoBehaviour 
{
    [SerializeField]
    private ParticleSystem[] m_particles;

    public ReadOnlyCollection<ParticleSystem> Particles
    {
        get { return System.Array.AsReadOnly( m_particles ); }
    }
}
