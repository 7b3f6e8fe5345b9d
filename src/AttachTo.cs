/*
 * Sticks one object to another when its sticky trigger overlaps a collider on one of the chosen
 * layers. OnTriggerEnter checks the layer mask and calls Attach. Attach makes the stuck rigidbody
 * kinematic and stops its collisions, going through a Chronos Timeline when one is found in the
 * parents. When snapping is on, it either pins the object to an enemy's pelvis capsule or moves it
 * to a surface point found by a raycast. FixedUpdate records the rigidbody's velocity each physics
 * step, and Attach uses that value to work out which way the object was moving.
 */
using UnityEngine;
using Chronos;
using UnityEngine.Events;

//On Via Trigger Collisions with stickyTriggerCollider, sets ToStickRigidbody to kinematic
public class AttachTo : MonoBehaviour
{
    [SerializeField] LayerMask m_stickToLayers;
    [SerializeField] bool m_snapToCenter = true;
    [SerializeField] Collider m_toStickCollider;
    [SerializeField] Rigidbody m_toStickRigidbody;
    [SerializeField] Collider m_stickyTriggerCollider;
    /// <summary>
    /// Once set, Attach returns at its first check, so an object sticks to one collider at most.
    /// </summary>
    Collider m_stuckToCollider;
    Collider m_lastStuckToCollider;
    [SerializeField]
    bool m_enemyStickToPelvis;

    /// <summary>
    /// Velocity from the latest FixedUpdate, so Attach sees how the object was moving before
    /// contact.
    /// </summary>
    Vector3 m_lastVelocity;

    [SerializeField] UnityEvent m_onAttach = new UnityEvent();

    public bool EnemyStickToPelvis {
        get { return m_enemyStickToPelvis; }
    }

	void Start ()
    {
        m_stuckToCollider = null;
        m_lastStuckToCollider = null;
    }

    void Attach(Collider col)
    {
        if (m_stuckToCollider != null) { //Already stuck, don't do this again
            return;
        }

        if (!col.enabled || col.isTrigger) {
            return;
        }

        if (col == m_lastStuckToCollider && m_lastStuckToCollider != null) { //Just stuck from this collider, don't do this again
            return;
        }

        // The layer test turns the collider's layer number into a bit: layer 8 gives 1 << 8 = 256,
        // and that bit must be set in the mask.
        if ((m_stickToLayers.value & (1 << col.gameObject.layer)) == 0) { //Not a collider we want to stick to, don't stick
            return;
        }

        // Falls back to the rigidbody on the sticking collider's object; without one nothing is
        // attached and an error is logged.
        if (m_toStickRigidbody == null) {
            m_toStickRigidbody = m_toStickCollider.GetComponent<Rigidbody>();
        }

        if (m_toStickRigidbody == null) {
            Debug.LogError("No rigidbody on ToStick in AttachTo: " + name);
            return;
        }
        // When a Timeline is found, kinematic and collision settings go through its rigidbody
        // wrapper instead of the raw rigidbody.
        Timeline clock = m_toStickCollider.GetComponentInParent<Timeline>();
        if (clock != null) {
            clock.rigidbody.isKinematic = true;
            clock.rigidbody.component.detectCollisions = false;
        } else {
            m_toStickRigidbody.isKinematic = true;
            m_toStickRigidbody.detectCollisions = false;
        }
        if (m_snapToCenter) {
            Vector3 positionAdjust = m_stickyTriggerCollider.bounds.center;

            // The pelvis path applies only to colliders tagged Enemy and expects an Enemy parent
            // whose pelvis bone has a CapsuleCollider.
            if (m_enemyStickToPelvis && col.CompareTag("Enemy")) {
                if(m_toStickRigidbody.gameObject.name == "Mine") //hardcoded but who cares lol
                {
                    Singleton<StatsManager>.Instance.GetStat("MineStickToEnemy").IncreaseStat(1);
                }
                Enemy enemy = col.GetComponentInParent<Enemy>();
                CapsuleCollider colBounds = enemy.PelvisBone.GetComponent<CapsuleCollider>();
                Vector3 colCenter = colBounds.bounds.center;
                positionAdjust.y = colCenter.y;

                // Offset of one capsule radius along the pelvis bone's up axis, so the object sits
                // on the capsule's surface.
                Vector3 pullPosToPelvis = colBounds.transform.up * colBounds.radius;
                Vector3 toStickRotation = Vector3.zero;

                // Parenting to the bone makes the object follow the pelvis as it animates.
                m_toStickRigidbody.transform.SetParent(colBounds.transform);

                Plane planeUp = new Plane(colBounds.transform.up, colCenter);
                Vector3 wrappedVelocity = colCenter - new Vector3(m_lastVelocity.x,0,m_lastVelocity.z);
                // If the test point is on the side the bone's up axis faces, the object goes on
                // that side with no flip; otherwise it goes on the opposite side, turned 180
                // degrees about x.
                if (planeUp.GetSide(wrappedVelocity)) {
                    m_toStickRigidbody.transform.position = colCenter + pullPosToPelvis;
                    toStickRotation.x = 0;
                } else {
                    m_toStickRigidbody.transform.position = colCenter - pullPosToPelvis;
                    toStickRotation.x = 180;
                }
                m_toStickRigidbody.transform.localRotation = Quaternion.Euler(toStickRotation);
            } else {
                // The ray starts where the trigger centre would have been one velocity step back
                // and aims at the nearest point on the touched collider's bounds.
                Vector3 point = col.ClosestPointOnBounds(positionAdjust);
                Vector3 rayStart = positionAdjust - m_lastVelocity;
                Ray ray = new Ray(rayStart, point - rayStart);
                float rayLength = clock != null ? clock.rigidbody.velocity.sqrMagnitude : m_toStickRigidbody.velocity.sqrMagnitude;
                RaycastHit[] hits = Physics.RaycastAll(ray, rayLength, m_stickToLayers);
                // Only a hit on the touched collider moves the object, which gets the hit point
                // and has its up axis turned toward the surface normal; with no such hit it stays
                // where it is.
                if (hits.Length > 0) {
                    for (int i = 0; i < hits.Length; ++i) {
                        if (hits[i].collider == col) {
                            m_toStickRigidbody.transform.rotation = Quaternion.LookRotation(Vector3.up, hits[i].normal);
                            m_toStickRigidbody.transform.position = hits[i].point;
                            break;
                        }
                    }
                }
            }
        }

        // Setting m_stuckToCollider after this makes any later Attach call return at once.
        m_toStickCollider.enabled = false; //Turn off collider (so it doesn't trigger twice later)
        m_stuckToCollider = col;
        m_onAttach.Invoke();

        // The helpers on the stuck body are switched off, so they no longer act on an object that
        // now sits still.
        DontGoThroughThings dGgThings = m_toStickRigidbody.GetComponent<DontGoThroughThings>();
        if (dGgThings != null) {
            dGgThings.enabled = false;
        }

        DestructibleBreakCheck dBreakCheck = m_toStickRigidbody.GetComponent<DestructibleBreakCheck>();
        if (dBreakCheck != null) {
            dBreakCheck.enabled = false;
        }
    }

    public void OnTriggerEnter(Collider touched) {
        // Repeats the layer test so colliders on other layers never reach Attach.
        if(((1 << touched.gameObject.layer) & m_stickToLayers) != 0)
            Attach(touched);
    }

    void FixedUpdate ()
    {
        // Looks the rigidbody up lazily when it was not assigned, so velocity can still be
        // recorded.
        if (m_toStickRigidbody == null && m_toStickCollider != null) {
            m_toStickRigidbody = m_toStickCollider.GetComponent<Rigidbody>();
        }
        if (m_toStickRigidbody != null) {
            m_lastVelocity = m_toStickRigidbody.velocity;
        }
    }
}
