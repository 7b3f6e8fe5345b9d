/*
 * Tracks which FastPool owns this object and whether it is in use. FastDestroy hands the object
 * back through that pool, so Pool must be set first.
 */
using UnityEngine;

public class PooledObject : MonoBehaviour {

    private FastPool m_pool;
    private bool m_inUse;

    public FastPool Pool
    {
        get { return m_pool; }
        set { m_pool = value; }
    }

    public bool InUse
    {
        get { return m_inUse; }
        set { m_inUse = value; }
    }

    public void FastDestroy()
    {
        m_pool.FastDestroy( gameObject );
    }
}
