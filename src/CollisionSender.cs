/*
 * Relays all twelve 3D and 2D trigger and collision callbacks this object receives to the
 * CollisionReceiver on another object. Each call is tagged Enter, Exit or Stay and passes this
 * object's own collider. Setup, called from Start or through the Receiver setter, finds that
 * receiver, and until it succeeds every callback is dropped. The 3D callbacks pass m_collider and
 * the 2D ones pass m_collider2d. Both are read once in Start, so either can be null when the
 * object lacks that kind of collider.
 */
using UnityEngine;


public class CollisionSender : MonoBehaviour
{
    [SerializeField]
    private GameObject m_receiver;
    /// <summary>
    /// Stays null when the receiver object has no CollisionReceiver, and every relay checks it
    /// before calling.
    /// </summary>
    private CollisionReceiver m_colReceiver;
    private Collider m_collider;
    private Collider2D m_collider2d;

    /// <summary>
    /// Assigning Receiver runs the full Setup, so the receiver component is looked up again.
    /// </summary>
    public GameObject Receiver { get { return m_receiver;} set { Setup(value); } }

    void Start()
    {        
        Setup(m_receiver);
        m_collider = gameObject.GetComponent<Collider>();
        m_collider2d = gameObject.GetComponent<Collider2D>();
    }

    /// <summary>
    /// Setup the collision sender, finding its collision receiver
    /// </summary>
    public void Setup(GameObject receiver)
    {
        m_receiver = receiver;
        // Precondition: receiver must not be null, because GetComponent is called on it at once.
        // After a failed lookup, m_receiver still keeps the new object.
        m_colReceiver = m_receiver.GetComponent<CollisionReceiver>();
        if (m_colReceiver == null)
        {
            Debug.LogError("Receiver must contain a CollisionReceiver component: " + receiver.name);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if(m_colReceiver != null)
        {
            m_colReceiver.OnTriggerReceived(CollisionAction.Enter, m_collider, other);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnTriggerReceived(CollisionAction.Exit, m_collider, other);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnTriggerReceived(CollisionAction.Stay, m_collider, other);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnTrigger2DReceived(CollisionAction.Enter, m_collider2d, other);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnTrigger2DReceived(CollisionAction.Exit, m_collider2d, other);
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnTrigger2DReceived(CollisionAction.Stay, m_collider2d, other);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnCollisionReceived(CollisionAction.Enter, m_collider, collision);
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnCollisionReceived(CollisionAction.Exit, m_collider, collision);
        }
    }

    void OnCollisionStay(Collision collision)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnCollisionReceived(CollisionAction.Stay, m_collider, collision);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnCollision2DReceived(CollisionAction.Enter, m_collider2d, collision);
        }
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnCollision2DReceived(CollisionAction.Exit, m_collider2d, collision);
        }
    }

    void OnCollisionStay2D(Collision2D collision)
    {
        if (m_colReceiver != null)
        {
            m_colReceiver.OnCollision2DReceived(CollisionAction.Stay, m_collider2d, collision);
        }
    }
}
