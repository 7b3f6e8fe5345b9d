using UnityEngine;


/// <summary>
/// Checks each physics step for a fast body that moved far enough to skip a collider, and raycasts
/// along that step to catch what it passed through.
/// </summary>
public class DontGoThroughThings : MonoBehaviour, IFastPoolItem
{
	public bool sendTriggerMessage = false;
	
	public LayerMask layerMask = -1; //make sure we aren't in this layer 
	public float skinWidth = 0.1f; //probably doesn't need to be changed 
	public bool repositionAllowed = true;
	
	private float minimumExtent;
	private float partialExtent;
	private float sqrMinimumExtent;
	private Vector3 previousPosition;
	[SerializeField]
	public Rigidbody myRigidbody;
    [SerializeField]
    public Collider mainCollider;

	private Chronos.Timeline myTimeline;

	public LayerMask LayerMask
	{
		get
		{
			return layerMask;
		}
		set
		{
			layerMask = value;
		}
	}
	
	RaycastHit[] m_obstacles = new RaycastHit[8];


	public void Awake()
	{
		CacheComponents();
	}

	public void OnCloned()
	{
		CacheComponents();

		// The threshold is the smaller horizontal half-extent of the collider; bounds are only
		// valid once the collider exists, so this is computed on clone rather than in Awake.
		minimumExtent = Mathf.Min (mainCollider.bounds.extents.x, mainCollider.bounds.extents.z);
		// With skinWidth 0.1 and an extent of 0.5, partialExtent is 0.45.
		partialExtent = minimumExtent * (1.0f - skinWidth);
		// Squared so FixedUpdate can compare sqrMagnitude and skip the square root on short steps.
		sqrMinimumExtent = minimumExtent * minimumExtent;
	}

	private void CacheComponents()
	{
		if (myRigidbody == null)
		{
			myRigidbody = GetComponent<Rigidbody> ();
		}

		if(myTimeline == null)
		{
			myTimeline = GetComponent<Chronos.Timeline> ();
		}

        if (mainCollider == null)
        {
            mainCollider = GetComponent<Collider>();
        }
	}

	public void Reset()
	{
		//we should reset through here whenever we are instantiating it 
		previousPosition = myRigidbody.position;
	}

	public void OnEnable()
	{
		//we should reset through here whenever we are instantiating it 
		previousPosition = myRigidbody.position;
	}

    public void OnFastInstantiate()
    {
        //we should reset through here whenever we are instantiating it 
        previousPosition = myRigidbody.position;
    }
    
	public void OnFastDestroy()
	{

	}

	public void FixedUpdate ()
	{
		// previousPosition must be refreshed on enable and pooled instantiate, or the first step
		// measures from a stale spot and raycasts across the level.
		Vector3 movementThisStep = myRigidbody.position - previousPosition;
		float movementSqrMagnitude = movementThisStep.sqrMagnitude;

		//start the raycast only where the entity will move when it sees a collider
		if (movementSqrMagnitude > sqrMinimumExtent) {
			float movementMagnitude = movementThisStep.magnitude;
			// The ray length is exactly this step's movement, and the buffer holds at most 8 hits;
			// further hits are dropped.
			int hits = Physics.RaycastNonAlloc(previousPosition, movementThisStep, m_obstacles, movementMagnitude, layerMask);
			if(hits > 0) {
				// Hits are sorted so they are handled in order along the path.
				Player.QuicksortRaycastHit(m_obstacles, 0, hits - 1);
				bool repositioned = false;

				for(int i = 0; i < hits; i++) {
					RaycastHit h = m_obstacles[i];
					
					// A player hit that the player ignores ends the check for this step, so
					// nothing beyond the player is processed either.
					if(h.collider.gameObject.CompareTag("Player") && !Singleton<Game>.Instance.Player.CanHitPlayer(h.collider)){
						previousPosition = myRigidbody.position;
						return;
					}
					
					if (repositionAllowed && !repositioned) {
						Vector3 stopPoint = h.point - (movementThisStep / movementMagnitude) * partialExtent;
						myRigidbody.MovePosition(stopPoint);
						transform.position = stopPoint;
						repositioned = true;
					}
					
					if(h.collider.isTrigger || mainCollider.isTrigger)
					{
						// Trigger messages go both ways, because either collider may carry the
						// trigger flag.
						mainCollider.gameObject.SendMessage("OnTriggerEnter", h.collider, SendMessageOptions.DontRequireReceiver);
						h.collider.gameObject.SendMessage("OnTriggerEnter",mainCollider, SendMessageOptions.DontRequireReceiver);
					}
					
					//The object must have been destroyed, so return immediately
					if(!h.collider.gameObject.activeInHierarchy || !gameObject.activeInHierarchy){
						previousPosition = myRigidbody.position;
						return;
					}
				}
			}
		}

		previousPosition = myRigidbody.position; 
	}
}
