/*
 * Tags an object with the surface type HitEffectManager uses to pick hit effects; Default when
 * never set.
 */
using UnityEngine;

public class HitEffectType : MonoBehaviour
{
    [SerializeField] HitEffectManager.SurfaceType m_surfaceType;

    public HitEffectManager.SurfaceType SurfaceType
    {
        get { return m_surfaceType; }
        set { m_surfaceType = value; }
    }
}
