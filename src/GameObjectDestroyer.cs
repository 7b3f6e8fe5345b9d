/*
 * Counts down a lifetime each frame, using the object's Chronos Timeline if it has one and Unity's
 * frame time otherwise. At zero it fires m_onDestroy and then removes the object. Pooled objects
 * go back through their pool's FastDestroy, and other objects are destroyed. OnFastInstantiate
 * rewinds the timer so a reused instance gets its full lifetime.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectDestroyer : MonoBehaviour, IFastPoolItem
{
    [SerializeField]
    private float m_time;
    private float m_timer;

    private PooledObject m_pooled;
    private Chronos.Timeline m_timeline;

    [SerializeField]
    private UnityEvent m_onDestroy = new UnityEvent();

    public float Lifetime
    {
        get
        {
            return m_time;
        }
        set
        {
            // Setting the lifetime also restarts the countdown.
            m_time = m_timer = value;
        }
    }

    private void Awake()
    {
        CacheComponents();

        m_timer = m_time;
    }

    private void CacheComponents()
    {
        if(m_timeline == null)
        {
            m_timeline = gameObject.GetComponent<Chronos.Timeline>();
        }

        if(m_pooled == null)
        {
            m_pooled = GetComponent<PooledObject>();
        }
    }

    public void OnCloned()
    {
        CacheComponents();
    }

    private void Update ()
    {
        if (m_timeline != null)
        {
            m_timer -= m_timeline.deltaTime;
        }
        else
        {
            m_timer -= Time.deltaTime;
        }

        if(m_timer <= 0)
        {
            m_onDestroy.Invoke();

            if (m_pooled != null)
            {
                // Logs an error naming the object when its pool reference is empty.
                if(m_pooled.Pool == null)
                {
                    Debug.LogError("Pool Missing from: " + gameObject.name);
                }

                m_pooled.Pool.FastDestroy(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public void OnFastInstantiate()
    {
        m_timer = m_time;
    }
    
    public void OnFastDestroy()
    {

    }
}
