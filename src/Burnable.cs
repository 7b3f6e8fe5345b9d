/*
 * Sets an object on fire once and puts it out after a fixed burn time. Burn spawns a fire effect,
 * which is pooled when the prefab carries a PooledObject. It points any mesh-shaped particle
 * emitters at this object's renderers, parents the effect here and adds a trigger box matching the
 * collider's bounds. Update then advances a burn timer until Extinguish fires the extinguished
 * event and destroys the effect.
 */
using UnityEngine;
using UnityEngine.Events;
using Chronos;

public class Burnable : MonoBehaviour
{
    [SerializeField]
    private Fire m_fireParticle;
    [SerializeField]
    private float m_burnDeathDelay = 1.0f;

    public float BurnDeathDelay
    {
        get
        {
            return m_burnDeathDelay;
        }
    }
    /// <summary>
    /// Extra burn time after the death delay; the fire goes out when the timer reaches both
    /// together, e.g. 1 + 0.5 = 1.5 seconds.
    /// </summary>
    [SerializeField]
    private float m_burnAfterDeath;
    [SerializeField]
    private MeshRenderer m_meshRenderer;

    public MeshRenderer MeshRenderer
    {
        get
        {
            return m_meshRenderer;
        }
        set
        {
            m_meshRenderer = value;
        }
    }

    [SerializeField]
    private SkinnedMeshRenderer m_skinnedMeshRenderer;

    public SkinnedMeshRenderer SkinnedMeshRenderer
    {
        get
        {
            return m_skinnedMeshRenderer;
        }
        set
        {
            m_skinnedMeshRenderer = value;
        }
    }
    [SerializeField]
    private Collider m_collider;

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

    private GameObject m_fire;

    private bool m_burning;
    public bool IsAlight
    {
        get
        {
            return m_burning;
        }
    }

    private float m_burnTimer;

    [SerializeField]
    private UnityEvent m_onExtinguished = new UnityEvent();

    void Awake()
    {
        if (m_collider == null)
        {
            m_collider = GetComponent<Collider>();
        }
        // Starts disabled so Update does not run until Burn enables it.
        enabled = false;
    }

    void Update()
    {
        if (m_burning)
        {
            // Uses the first Timeline found on this object or a parent so burning follows that
            // time scale, falling back to Unity's frame time.
            Timeline parentTimeline = GetComponentInParent<Timeline>();
            if (parentTimeline != null)
            {
                m_burnTimer += parentTimeline.deltaTime;
            }
            else
            {
                m_burnTimer += Time.deltaTime;
            }

            if (m_burnTimer >= m_burnDeathDelay + m_burnAfterDeath)
            {
                Extinguish();
            }
        }
    }

    public void Burn()
    {
        // A second call while already burning does nothing, so the timer is not reset.
        if (m_burning)
        {
            return;
        }
        enabled = true;
        m_burning = true;
        m_burnTimer = 0.0f;
        // The fire spawns at the collider's centre, or at this object's position if there is no
        // collider.
        Vector3 firePosition = m_collider != null ? m_collider.bounds.center : transform.position;
        if (m_fireParticle.GetComponent<PooledObject>() != null)
        {
            m_fire = m_fireParticle.gameObject.FastInstantiate(firePosition, transform.rotation);
        }
        else
        {
            Debug.LogWarning("Fire particle for burnable \"" + name + "\" was not pooled!");
            m_fire = Instantiate(m_fireParticle.gameObject, firePosition, transform.rotation);
        }
        m_fire.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
        ParticleSystem[] particles = m_fire.GetComponentsInChildren<ParticleSystem>();
        foreach (var particle in particles)
        {
            // Emitters shaped by a mesh or skinned mesh renderer take this object's renderer so
            // flames come from its surface; other shapes are left alone.
            if (particle.shape.shapeType == ParticleSystemShapeType.MeshRenderer)
            {
                ParticleSystem.ShapeModule shape = particle.shape;
                shape.meshRenderer = m_meshRenderer;
            }
            else if (particle.shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
            {
                ParticleSystem.ShapeModule shape = particle.shape;
                shape.skinnedMeshRenderer = m_skinnedMeshRenderer;
            }
        }
        // Keeps the world position given at spawn while making the fire follow this object.
        m_fire.transform.SetParent(transform, true);

        if (m_collider != null)
        {
            // The trigger box takes the collider's world size, with its centre set to the bounds'
            // offset from this object's position.
            BoxCollider fireCollider = m_fire.AddComponent<BoxCollider>();
            fireCollider.center = m_collider.bounds.center - transform.position;
            fireCollider.size = m_collider.bounds.size;
            fireCollider.isTrigger = true;
            fireCollider.enabled = true;
        }
    }

    public void Extinguish()
    {
        // The component stays enabled after this, but Update does nothing until Burn runs again.
        m_burning = false;

        if (m_onExtinguished != null)
        {
            m_onExtinguished.Invoke();
        }

        if (m_fire != null)
        {
            Destroy(m_fire.gameObject);
        }
    }
}
