/*
 * Each physics step, this component measures how far its rigidbody moved since the previous step,
 * or uses the set velocity instead, and casts a ray from the old position along that step. The ray
 * is lengthened by extrapolateScale, and every Destructible it hits gets PreCollisionTest with
 * this collider, nearest first. previousPosition is reset on enable and on pool reuse, so a
 * teleport is not treated as movement.
 */
using UnityEngine;

public class DestructibleBreakCheck : MonoBehaviour, IFastPoolItem
{
    private float minimumExtent;
    private float partialExtent;
    private float sqrMinimumExtent;
    private Vector3 previousPosition;

    [SerializeField]
    public Rigidbody myRigidbody;
    [SerializeField]
    private Collider myCollider;

    private Chronos.Timeline myTimeline;

    public LayerMask layerMask = -1;
    public float extrapolateScale = 4;
    public Vector3 velocity = Vector3.zero;
    public bool overrideVelocity;
    private Vector3 lastMovementStep = Vector3.zero;
    /// <summary>
    /// Holds at most 8 hits per step, so any further hits are dropped.
    /// </summary>
    private RaycastHit[] m_obstacles = new RaycastHit[8];

    public LayerMask LayerMask {
        get { return layerMask; }
        set { layerMask = value; }
    }

    void Awake() {
        OnCloned();
    }

    public void OnCloned() {
        CacheComponents();
        minimumExtent = Mathf.Min(myCollider.bounds.extents.x, myCollider.bounds.extents.z);
        sqrMinimumExtent = minimumExtent * minimumExtent;
    }

    void CacheComponents() {
        if (myRigidbody == null) {
            myRigidbody = GetComponent<Rigidbody>();
        }

        if (myTimeline == null) {
            myTimeline = GetComponent<Chronos.Timeline>();
        }

        if (myCollider == null) {
            myCollider = GetComponent<Collider>();
        }
    }
    public void OnEnable() {
        previousPosition = myRigidbody.position;
    }

    public void OnFastInstantiate() {
        previousPosition = myRigidbody.position;
    }

    public void OnFastDestroy() {

    }

    void OnDrawGizmos()
    {
        float debugLength = lastMovementStep.magnitude;
        debugLength *= extrapolateScale;
        Gizmos.color = Color.green;
        // Draws the same lengthened ray that the last FixedUpdate cast.
        Gizmos.DrawRay(previousPosition, lastMovementStep.normalized * debugLength);
    }
    public void FixedUpdate()
    {

        Vector3 movementStep = myRigidbody.position - previousPosition;
        float sqrMagnitude = movementStep.sqrMagnitude;
        if (overrideVelocity) {
            // For example, a velocity of (0,0,10) with a fixedDeltaTime of 0.02 gives a step of
            // 0.2.
            movementStep = velocity * Time.fixedDeltaTime;
        }
        float debugLength = movementStep.magnitude;
        // For example, a step of 0.2 times a scale of 4 gives a ray of 0.8, which looks about four
        // steps ahead.
        debugLength *= extrapolateScale;
        int contacts = Physics.RaycastNonAlloc(previousPosition, movementStep, m_obstacles, debugLength, layerMask);
        if (contacts > 0) {
            // Sort items by distance

            Player.QuicksortRaycastHit(m_obstacles, 0, contacts - 1);
            for (int i = 0; i < contacts; i++) {
                RaycastHit hit = m_obstacles[i];
                Destructible destructible = hit.collider.gameObject.GetComponent<Destructible>();

                if (destructible == null) {
                    continue;
                }

                destructible.PreCollisionTest(myCollider);
            }
        }
        lastMovementStep = movementStep;
        // Stored after the tests so that the next step measures from this position.
        previousPosition = myRigidbody.position;
    }
}
