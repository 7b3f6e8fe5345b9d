/*
 * A hazard that sets alight any Burnable it touches, through a trigger or a solid collision,
 * unless that object's layer is excluded. It also spawns a hit effect at its own position when
 * notified of a hit.
 */
using UnityEngine;
using Chronos;

[RequireComponent(typeof(Timeline))]
public class Fire : Hazard
{
    private Timeline m_timeline;
    private Collider m_collider;

    [SerializeField]
    private int m_damage = 1;

    public override int Damage
    {
        get
        {
            return 0;
        }
    }

    public override void NotifyHit(GameObject other, Collider recipientCollider, Collider dealerCollider)
    {
        Vector3 position = transform.position;
        HitEffectType self = gameObject.GetComponent<HitEffectType>();
        Singleton<HitEffectManager>.Instance.SpawnHitEffect(self, other.GetComponent<HitEffectType>(), position, transform.rotation);
    }

    public void OnCollisionEnter(Collision col)
    {
        OnTriggerEnter(col.collider);
    }

    public void OnTriggerEnter(Collider other)
    {
        // Searches the touched collider's object and its parents, so a child collider can ignite
        // the Burnable above it.
        Burnable burnable = other.GetComponentInParent<Burnable>();
        if ((burnable != null) && DamagesLayer((LayerMask)burnable.gameObject.layer))
        {
            burnable.Burn();
        }
    }

    void Awake()
    {
        m_timeline = gameObject.GetComponent<Timeline>();
    }
}
