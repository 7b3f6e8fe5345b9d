using Chronos;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Base for spawners of prefab type T; subclasses must override GetGameObjectPrefab, as Awake reads
/// components from its result.
/// </summary>
public abstract class BaseSpawner<T> : MonoBehaviour
{
	[SerializeField]
	protected T	m_prefab; // Paper prefab

	// Spawn properties
	[SerializeField]
	protected bool m_setVelocity; // Attempts to set velocity on componenet rigidbody
	[SerializeField]
    protected float m_yRotationOffset;
	[SerializeField]
	protected float m_yRotationOffsetMax;
    [SerializeField]
    protected Collider m_useColliderCentre; // Uses the collider that 'I' am in as the 'center'
    [SerializeField]
    protected bool m_autoSpawn;
	[SerializeField]
	protected float m_spawnDelay; // How long to wait until spawning again
	/// <summary>
	/// Counts down per frame; spawning happens only when it reaches zero or below.
	/// </summary>
	protected float m_spawnDelayTimer; // Current countdown for spawn delay

    [SerializeField]
    protected bool m_spawnCountInfinity;
	/// <summary>
	/// -1 means spawn without end; 0 means nothing is pending.
	/// </summary>
	protected int m_spawnCountNeeded; // Number of times to spawn this prefab
	protected int m_spawnCountCurrent; // How many times has this prefab spawned?

	[SerializeField]
	protected RandomRange m_xOffset; // World space (from transform)
	[SerializeField]
	protected RandomRange m_yOffset;
	[SerializeField]
	protected RandomRange m_zOffset;

	// General velocity assumptions to be made
	protected Vector3 m_velocity = Vector3.zero;
	protected Vector3 m_lastVel; // The velocity last used to launch an object
	[SerializeField]
	protected float m_startSpeed = 25.0f;
	[SerializeField]
	protected RandomRange m_speedScale = new RandomRange(1, 1);
	[SerializeField]
	protected bool m_noYVelocity; // for Y-axis kinematics only

	[SerializeField]
	protected bool m_useParentRotation = true;

	// Number of times to spawn gameobject
	[SerializeField]
	protected RandomRange m_spawnCount = new RandomRange(1, 1);

    [SerializeField]
    private UnityEvent m_onSpawn;

    private Timeline m_timeline;

	// Shared between the two prefabs we spawn
	private PooledObject m_prefabPooled;
	private Rigidbody m_prefabRB;
	private Timeline m_prefabTimeline;

	public bool AutoSpawn
	{
		get { return m_autoSpawn; }
		set { m_autoSpawn = value; }
	}

	public T Prefab
	{
		get { return m_prefab; }
		set { m_prefab = value; }
	}

	protected virtual void Awake()
    {
        // Get local timeline for spawn delay
        m_timeline = gameObject.GetComponent<Timeline>();

        m_spawnDelayTimer = m_spawnDelay;
		m_spawnCountCurrent = 0;
		m_spawnCountNeeded = 0;

		// Auto spawners queue their first batch at load; others wait for Spawn or SpawnAndReturn.
		if (m_autoSpawn)
			m_spawnCountNeeded = GetSpawnCount();

        // Get prefabs for later use
        GameObject prefabGO = GetGameObjectPrefab();
        // Components are read once from the prefab so spawning checks pooling, rigidbody and
        // timeline without extra lookups.
        m_prefabPooled = prefabGO.GetComponent<PooledObject>();
        m_prefabRB = prefabGO.GetComponent<Rigidbody>();
        m_prefabTimeline = prefabGO.GetComponent<Timeline>();
    }

	// casts spawn count to an int
	// will also set spawn count to infinity when value is -1 to allow it to spawn without an end
	// check for infinity using SpawnUpdate to authorize never ending spawns
	private int GetSpawnCount()
	{
		if (m_spawnCountInfinity)
			return -1;

		m_spawnCount.Randomize();
		// Fractional counts floor and never go below 1, e.g. a value of 0.4 still spawns once.
		return Mathf.Max(1, Mathf.FloorToInt(m_spawnCount.Value));
	}

    private void Update()
    {
		SpawnUpdate();
	}

	public List<T> SpawnUpdate()
	{
        List<T> objList = null;

		// Several objects may spawn in one frame only when the delay is zero or less, since the
		// timer resets to m_spawnDelay after each spawn.
		while (m_spawnCountCurrent < m_spawnCountNeeded || m_spawnCountNeeded == -1) // -1 = infinity
		{
            // Check timeline then delta time
            if(m_timeline != null)
                m_spawnDelayTimer -= m_timeline.deltaTime;
            else
                m_spawnDelayTimer -= Time.deltaTime;

			if(m_spawnDelayTimer <= 0)
			{
				if (objList == null)
					objList = new List<T>();

				// Get paper prefab
				var obj = Spawn(GetGameObjectPrefab());
				// A null spawn (no level loaded) stops this frame's loop; the count is not
				// advanced so it retries next frame.
				if (obj == null)
					break;
				objList.Add(obj.GetComponent<T>());

				// Reset spawn delay
				m_spawnDelayTimer = m_spawnDelay;

				// Endless spawning with no delay spawns once per frame
				if (m_spawnCountNeeded == -1 && m_spawnDelayTimer <= 0)
					break;
			}
			else
			{
				break;
			}
		}

		// Null when nothing spawned this call, not an empty list.
		return objList;
	}

	// Enables spawning of gameobjects
	public void Spawn()
	{
		// Zero velocity makes Spawn fall back to forward times start speed for rigidbody prefabs
		// with m_setVelocity.
		m_velocity = Vector3.zero;
		SpawnAndReturn(); // don't need to pass back spawned object and component
	}

	// Enables velocity spawning of gameobject
	public void Spawn(Vector3 vel)
	{
		m_velocity = vel;
		SpawnAndReturn();
	}

	public List<T> SpawnAndReturn()
	{
		// Restarts the batch, discarding any spawns still pending from an earlier batch.
		m_spawnCountNeeded = GetSpawnCount();
		m_spawnCountCurrent = 0;

		// An infinite count (-1) returns null here; spawning then continues from Update.
		if (m_spawnCountNeeded > 0)
        {
			return SpawnUpdate();
        }

		return null;
	}

	public virtual GameObject GetGameObjectPrefab()
	{
		// PROBLEM: Using GetComponent at runtime is a problem & will creat garbage!
		return null;
	}

	/// <summary>
	/// Overload this function to handle code you would want to run on the spawned object
	/// </summary>
	/// <param name="spawned">Item we spawned and had returned from our Spawn function, aka 'Instantiate'-d</param>
	public virtual void OnSpawned(GameObject spawned)
	{
		// PROBLEM: Cannot use generic functions to set targets, as targets are version specific to projects
	}

	protected GameObject Spawn(GameObject prefab)
    {
		// Don't allow spawning before level is spawned!
		if (Singleton<Game>.Instance.LevelManager.CurrentLevel == null)
			return null;

		// Get our rotation
		Quaternion rot = prefab.transform.rotation;

		// If needed use parent obj
		if (m_useParentRotation)
		{
			// Random yaw between the two offsets on top of this spawner's rotation; otherwise the
			// prefab's own rotation is used.
			rot = this.transform.rotation * Quaternion.AngleAxis(Random.Range(m_yRotationOffset, m_yRotationOffsetMax), Vector3.up);
		}

		// Resultant gameobject
		GameObject spawned = null;

		// Create offsets
		m_xOffset.Randomize();
		m_yOffset.Randomize();
		m_zOffset.Randomize();
		Vector3 spawnOffset = Vector3.zero;
		spawnOffset.x += m_xOffset.Value;
		spawnOffset.y += m_yOffset.Value;
		spawnOffset.z += m_zOffset.Value;

		// Local space offset of spawn point
		Vector3 transformedPos;

		// Apply collider
		if (m_useColliderCentre != null)
		{
			// Offsets are rotated and scaled by this transform but centred on the collider bounds
			// instead of this position.
			transformedPos = m_useColliderCentre.bounds.center + this.transform.TransformVector(spawnOffset);
		}
		else
		{
			// Get Position in 3D World space
			transformedPos = this.transform.position + this.transform.TransformVector(spawnOffset);
		}

		// Decide Speedscale
		m_speedScale.Randomize();

		if (m_prefabPooled != null) // Pooled and timeline?
		{
			// Pooled prefabs are placed without a parent, then reparented under the current level.
			spawned = prefab.gameObject.FastInstantiate(transformedPos, rot, null);
			spawned.transform.parent = Singleton<Game>.Instance.LevelManager.CurrentLevel.transform; // have to set parent after
		}
		else
		{
			spawned = GameObject.Instantiate(prefab, transformedPos, rot, Singleton<Game>.Instance.LevelManager.CurrentLevel.transform) as GameObject;
		}

		// Apply rigidbody velocity
		if (spawned != null)
		{
			// Only applies velocity to rigidbodies if prefab has them
			if (m_setVelocity || (m_velocity != Vector3.zero && m_prefabRB != null))
			{
				var rb = spawned.GetComponent<Rigidbody>();

				// Allows paper rigidbody properties
				if (rb != null)
				{
					// Decide the velocity to user in GD
					// Transform local velocity into world velocity
					Vector3 inputVel = m_velocity;
					if (inputVel == Vector3.zero)
						inputVel = spawned.transform.forward.normalized * m_startSpeed * m_speedScale.Value;

					// for Y-axis kinematics only
					if (m_noYVelocity)
						inputVel.y = 0;

					// Override velocity and rigidbody position
					rb.MovePosition(transformedPos);
					// Timeline rigidbodies keep their own velocity copy, so both it and the
					// physics body are set, and drag is copied back from the prefab.
					if (m_prefabTimeline != null) // Has timeline
					{
						var timeline = spawned.GetComponent<Timeline>();
						timeline.Restart();
						rb.velocity = inputVel;
						timeline.rigidbody.velocity = inputVel;
						// had to add the next two lines because we're not using the setter setFriction
						// on fixedupdatetimeline so we need to set same data as the original prefab...
						Rigidbody prefabrb = prefab.GetComponent<Rigidbody>();
						rb.angularDrag = prefabrb.angularDrag;
						rb.drag = prefabrb.drag;
						timeline.rigidbody.ReZero();
					}
					else
					{
						rb.velocity = inputVel;
					}
					m_lastVel = inputVel;
				}
			}

			// Run our postprocess on this spawned object
			OnSpawned(spawned);
            if(m_onSpawn != null)
                m_onSpawn.Invoke();

			// Increment our spawn counter
			m_spawnCountCurrent++; // does not take into account pooled objects that don't spawn in
		}

		return spawned;
	}
}
