/*
 * Base class for damage sources, with no-op hooks, zero default damage, a hit point at the
 * target's bounds centre and a layer filter.
 */
using UnityEngine;

public abstract class Hazard : MonoBehaviour
{
    [SerializeField]
    private LayerMask m_noDamageLayers;

    public virtual int Damage
    {
        get
        {
            return 0;
        }
    }

    public virtual void Enable()
    {
    }
    public virtual void Disable()
    {
    }
    public virtual void Toggle()
    {
    }
    public virtual void NotifyHit(GameObject other, Collider recipientCollider, Collider dealerCollider)
    {
    }

    public virtual Vector3 GetHitPos(Collider toHit, Collider damageDealer)
    {
        return toHit.bounds.center;
    }

    public bool DamagesLayer(LayerMask layer)
    {
        // Treats the value as a layer index: layer 8 is excluded when bit 256 is set in the mask.
        if ((m_noDamageLayers & (1 << layer)) != 0)
        {
            return false;
        }
        return true;
    }
}
