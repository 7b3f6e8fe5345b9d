/*
 * Serializable entry pairing two surface types with the reaction prefab to spawn when they meet;
 * HitEffectManager keeps a list of these and uses the first matching pair.
 */
using UnityEngine;
using System;

[System.Serializable]
public class HitEffect
{
    /// <summary>
    /// The public fields are what Unity serializes; the read-only properties below expose the same
    /// values.
    /// </summary>
    public HitEffectManager.SurfaceType m_typeA;

    public HitEffectManager.SurfaceType m_typeB;

    public GameObject m_reaction;

    public HitEffect(HitEffectManager.SurfaceType typeA, HitEffectManager.SurfaceType typeB, GameObject reaction)
    {
        m_typeA = typeA;
        m_typeB = typeB;
        m_reaction = reaction;
    }

    public HitEffectManager.SurfaceType TypeA { get { return m_typeA; } }
    public HitEffectManager.SurfaceType TypeB { get { return m_typeB; } }
    public GameObject Reaction { get { return m_reaction; } }
}
