/*
 * Fires two UnityEvents, one bare and one carrying the other collider, when one chosen contact
 * phase (Enter, Exit or Stay) happens on this object. m_isTrigger decides whether trigger or
 * solid-collision callbacks count. Each callback checks phase and mode, then hands off to
 * CollisionResponse or TriggerResponse. These filter by layer mask, ignore list and listed
 * colliders, and solid hits are also filtered by impact speed. m_usePhysicsIgnore decides whether
 * the ignore list is enforced by the physics engine from Awake or by a lookup in each response.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using HeavyDutyInspector;

public class CollisionTrigger : MonoBehaviour
{
    [SerializeField, Tooltip("Will only trigger when colliding with this mask.")]
    private LayerMask m_applicableLayers;

    [SerializeField, Tooltip("Will only trigger when colliding these sub-colliders of this object. Leave empty to use all sub-colliders.")]
    private Collider[] m_applicableColliders;

    [System.Serializable]
    public class CollisionEvent : UnityEvent<Collider> { }

    [SerializeField] private List<Collider> m_ignoreColliders;
    [SerializeField] private CollisionAction m_action;
    [SerializeField] private bool m_isTrigger;

    [SerializeField]
    private bool m_usePhysicsIgnore;

    /// <summary>
    /// Compared against the squared relative speed, so a value of 4 needs a speed of at least 2,
    /// and 0 lets every solid hit through.
    /// </summary>
    [SerializeField, HideConditional("m_isTrigger", false)] private float m_impactVelocitySquareToTrigger;
    [SerializeField]
    private UnityEvent m_event = new UnityEvent();
    [SerializeField]
    private CollisionEvent m_eventWithSender = new CollisionEvent();


    private void Awake()
    {
        if (m_usePhysicsIgnore)
        {
            // Only the first Collider found on this object takes part in the ignore pairs.
            var col = gameObject.GetComponent<Collider>();
            foreach (var c in m_ignoreColliders)
            {
                Physics.IgnoreCollision(col, c);
            }
        }
    }

    private void CollisionResponse(Collision col)
    {
        // contacts[0] is read below only when there are contacts. A collision with no contacts
        // passes only when no sub-colliders are listed.
        if ((m_applicableLayers.value & (1 << col.gameObject.layer)) != 0)
        {
            // With physics ignore on, ignored pairs never collide and so never reach this point;
            // the list lookup is needed only in the other mode.
            if (!m_usePhysicsIgnore && m_ignoreColliders.Contains(col.collider))
            {
                return;
            }
            // thisCollider of the first contact is the collider on this object's side, so a body
            // made of several colliders can react only to hits on the chosen parts.
            if (m_applicableColliders.Length == 0 || (col.contacts.Length > 0 && System.Array.FindIndex(m_applicableColliders, c => c == col.contacts[0].thisCollider) >= 0))
            {
                if(m_impactVelocitySquareToTrigger <= col.relativeVelocity.sqrMagnitude)
                {
                    m_event.Invoke();
                    m_eventWithSender.Invoke(col.collider);
                }
            }
        }
    }

    private void TriggerResponse(Collider other)
    {
        // The other object's layer must have its bit set in the mask. For example, layer 8 passes
        // only when bit 1 << 8 (256) is set.
        if ((m_applicableLayers.value & (1 << other.gameObject.layer)) != 0)
        {
            if (!m_usePhysicsIgnore && m_ignoreColliders.Contains(other))
            {
                return;
            }
            // Here the listed colliders are compared with the other object's collider, not with
            // one of this object's.
            if (m_applicableColliders.Length == 0 || System.Array.FindIndex(m_applicableColliders, c => c == other) >= 0)
            {
                m_event.Invoke();
                m_eventWithSender.Invoke(other);
            }
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        if (m_action == CollisionAction.Enter && !m_isTrigger)
        {
            CollisionResponse(col);
        }
    }

    public void OnCollisionExit(Collision collision)
    {
        if (m_action == CollisionAction.Exit && !m_isTrigger)
        {
            CollisionResponse(collision);
        }
    }

    public void OnCollisionStay(Collision collision)
    {
        if (m_action == CollisionAction.Stay && !m_isTrigger)
        {
            CollisionResponse(collision);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (m_action == CollisionAction.Enter && m_isTrigger)
        {
            TriggerResponse(other);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (m_action == CollisionAction.Exit && m_isTrigger)
        {
            TriggerResponse(other);
        }
    }

    public void OnTriggerStay(Collider other)
    {
        if (m_action == CollisionAction.Stay && m_isTrigger)
        {
            TriggerResponse(other);
        }
    }

    /// <summary>
    /// Re-enables collision for each stored pair before emptying the list. Clearing first would
    /// leave those pairs ignored with no record of them.
    /// </summary>
    public void ClearIgnores()
    {
        if (m_usePhysicsIgnore)
        {
            var col = gameObject.GetComponent<Collider>();
            foreach (var c in m_ignoreColliders)
            {
                Physics.IgnoreCollision(col, c, false);
            }
        }
        m_ignoreColliders.Clear();
    }
}
