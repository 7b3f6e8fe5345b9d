/*
 * A hazard with an on/off flag and UnityEvents for enabling, disabling and being triggered. A
 * CollisionSender can relay contacts here, and only a trigger Enter fires m_onTriggered. NotifyHit
 * spawns a hit effect at the position from the inherited GetHitPos, pairing this object's
 * HitEffectType with the other object's.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimpleHazard : Hazard, CollisionReceiver
{
    /// <summary>
    /// Starts false, so the first Toggle calls Enable.
    /// </summary>
    private bool m_enabled;

    [SerializeField]
    private int m_damage = 100;
    public override int Damage { get { return m_damage; } }

    [SerializeField]
    private LayerMask m_collisionMask = (1 << 4);

    [SerializeField]
    private UnityEvent m_onTriggered = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onEnabled = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onDisabled = new UnityEvent();

    public override void Enable()
    {
        // Listeners run before the flag changes, so code they call that reaches Toggle still sees
        // the old state.
        m_onEnabled.Invoke();
        m_enabled = true;
    }

    public override void Disable()
    {
        m_onDisabled.Invoke();
        m_enabled = false;
    }

    public override void Toggle()
    {
        if (!m_enabled) { Enable(); }
        else { Disable(); }
    }

    /// <summary>
    /// Exit and Stay phases are ignored, as are all 2D and solid-collision reports.
    /// </summary>
    public void OnTriggerReceived(CollisionAction action, Collider collider, Collider other)
    {
        if (action == CollisionAction.Enter)
        {
            m_onTriggered.Invoke();
        }
    }

    public void OnTrigger2DReceived(CollisionAction action, Collider2D collider, Collider2D other)
    {

    }

    public void OnCollisionReceived(CollisionAction action, Collider collider, Collision collision)
    {

    }

    public void OnCollision2DReceived(CollisionAction action, Collider2D collider, Collision2D collision)
    {

    }

    public override void NotifyHit(GameObject other, Collider recipientCollider, Collider damageCollider)
    {
        Vector3 hitPos = GetHitPos(recipientCollider, damageCollider);

        // Hit effects are always spawned with no rotation.
        Quaternion hitRot = Quaternion.identity;
        HitEffectType hitEffectType = gameObject.GetComponent<HitEffectType>();
        HitEffectManager effects = Singleton<HitEffectManager>.Instance;
        effects.SpawnHitEffect(hitEffectType, other.GetComponent<HitEffectType>(), hitPos, hitRot);
        if (recipientCollider.CompareTag("Player"))
        {
            if (!Singleton<Game>.Instance.Player.CanHitPlayer(recipientCollider)) { return; }
        }
    }
}
