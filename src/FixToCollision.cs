/*
 * Makes this object follow an assigned collider every frame. Its position moves to the centre of
 * the collider's bounds, and its scale and rotation can optionally copy the collider's transform.
 * If a Rigidbody is present, the Rigidbody is set first and the transform is then matched to it.
 * Nothing happens while no collider is assigned.
 */
using UnityEngine;

public class FixToCollision : MonoBehaviour, IFastPoolItem
{
	[SerializeField]
	private Collider m_collider;
    private Rigidbody m_rb;
    

	[SerializeField]
	private bool m_matchPosition = true;
    [SerializeField]
    private bool m_matchScale = false;
    [SerializeField]
    private bool m_matchRotation = false;

    private bool m_componentsCached = false;

	public Collider Collider
	{
		get
		{
			return m_collider;
		}
		set
		{
			m_collider = value;
		}
	}
	
	void Awake()
	{
        CacheComponents();
	}	
	
	void Update()
	{
		if(m_collider == null)
		{
			return;
		}
		
		if(m_matchPosition)
		{
            if (m_rb != null)
            {
                m_rb.position = m_collider.bounds.center;
                transform.position = m_rb.position;
            }
            else
            {
                transform.position = m_collider.bounds.center;
            }
		}

        if (m_matchScale)
        {
            transform.localScale = m_collider.gameObject.transform.localScale;
        }
		
		if(m_matchRotation)
		{
            if (m_rb != null)
            {
                m_rb.rotation = m_collider.transform.rotation;
                transform.rotation = m_rb.rotation;
            }
            else
            {
                // Without a Rigidbody, this branch copies the local rotation rather than the world
                // rotation.
                transform.localRotation = m_collider.gameObject.transform.localRotation;
            }
		}
    }

    public void OnCloned()
    {
        CacheComponents();
    }

    private void CacheComponents()
    {
        // The flag limits the Rigidbody lookup to one call, whether it comes from Awake or from
        // OnCloned.
        if(!m_componentsCached)
        {
            if (m_rb == null)
            {
                m_rb = GetComponent<Rigidbody>();
            }

            m_componentsCached = true;
        }
    }

    public void OnFastInstantiate()
    {

    }
    
    public void OnFastDestroy()
    {

    }
}
