/*
 * Spawns a weapon from a WeaponGroup prefab at this object's position, with an optional randomized
 * launch velocity and spawn particle, and by default destroys itself afterwards. Start spawns
 * once, unless the serialized initialised flag is already set. Spawn rolls the spawn chance,
 * creates the group, calls Drop on it, and then sets up the dropped object's rigidbody,
 * DontGoThroughThings and DependOn components. Meanwhile Update emits a shine particle on a
 * repeating timer driven by the Root clock, and releases it once the pickup sinks below a set
 * height. OnDestroy removes the linked object and the shine, and OnDrawGizmos previews the weapon
 * mesh in the editor.
 */
using UnityEngine;
using Chronos;

public class WeaponPickup : MonoBehaviour
{
	[SerializeField] private WeaponGroup m_prefab;
	[SerializeField] private MeshRenderer m_visuals;
	[SerializeField] private bool m_overrideRotation;
	[SerializeField] private bool m_overridePosition;
	[SerializeField] private bool m_spawnWithSpeed;

	[SerializeField] int m_attackCountOverride = -1;
	[SerializeField] bool m_spawnOnStart = true;
	[SerializeField] bool m_destroyAfterSpawn = true;
	[SerializeField] [Range(0, 1)] private float m_spawnChance = 1f;

	[SerializeField]
	private RandomRange m_speed = new RandomRange(0, 0);
	[SerializeField]
	private RandomRange m_speedRandomAngle = new RandomRange(0, 0);

	/// <summary>
	/// Serialized, so a pickup already saved as initialised skips the spawn in Start; it is set
	/// after the first Start whether or not m_spawnOnStart is true.
	/// </summary>
	[HideInInspector] [SerializeField] bool m_initialised;
	[SerializeField] GameObject m_linkedGameObject;

	//パーティクル
	private float m_shineTimer;
	/// <summary>
	/// Seconds between shines, measured on the Root clock.
	/// </summary>
	private float m_shineTimeDelay = 8.0f;

	[SerializeField] GameObject m_spawnParticlePrefab;
	[SerializeField] GameObject m_shineParticlePrefab;
	/// <summary>
	/// Holds only the most recent shine particle; it is released in Update once the pickup falls to
	/// y &lt;= -0.33, and in OnDestroy.
	/// </summary>
	GameObject m_shineParticle;

	/// <summary>
	/// Reads false when there is no renderer; a set with no renderer does nothing.
	/// </summary>
	public bool IsVisible
	{
		get
		{
			if (m_visuals == null)
			{
				return false;
			}
			return m_visuals.enabled;
		}

		set
		{
			if (m_visuals != null)
			{
				m_visuals.enabled = value;
			}
		}
	}

	public WeaponGroup WeaponGroupPrefab
	{
		get { return m_prefab; }
		set { m_prefab = value; }
	}

	public GameObject LinkedGameObject
	{
		set { m_linkedGameObject = value; }
		get { return m_linkedGameObject; }
	}

	public int AttackCountOverride
	{
		get { return m_attackCountOverride; }
		set { m_attackCountOverride = value; }
	}

	public void Start()
	{
		if (!m_initialised)
		{
			if (m_spawnOnStart)
			{
				Spawn();
			}

			m_initialised = true;
		}

		// The first shine comes at a random point between 0 and 8 seconds, so pickups placed
		// together do not shine in step.
		m_shineTimer = UnityEngine.Random.Range(0, m_shineTimeDelay);
	}


	private void Update()
	{
		if (m_visuals == null)
		{
			return;
		}


		// Uses deltaTime from the Chronos clock named Root, so shines slow, pause or speed up with
		// that clock.
		m_shineTimer -= Chronos.Timekeeper.instance.Clock("Root").deltaTime;
		if (m_shineTimer <= 0)
		{
			// While y is 0 or below, the timer stays expired, so a shine fires on the first frame
			// the pickup rises above 0.
			if (this.transform.position.y > 0)
			{
				if (m_shineParticlePrefab != null)
				{
					m_shineParticle = this.SpawnParticle(null, m_shineParticlePrefab, m_visuals.transform.position,
						m_visuals.transform.rotation);
				}

				m_shineTimer = m_shineTimeDelay;
			}
		}


		// A pooled shine goes back to its pool only if it is still in use; either way the field is
		// cleared, so this runs once per shine.
		if (this.transform.position.y <= -0.33f)
		{
			if (m_shineParticle != null)
			{
				if (m_shineParticle.GetComponent<PooledObject>() != null)
				{
					if (m_shineParticle.GetComponent<PooledObject>().InUse)
					{
						m_shineParticle.GetComponent<PooledObject>().Pool.FastDestroy(m_shineParticle);
					}
				}
				else
				{
					GameObject.Destroy(m_shineParticle);
				}

				m_shineParticle = null;
			}
		}
	}

	/// <summary>
	/// With m_spawnWithSpeed off the weapon drops with zero velocity. Otherwise the direction
	/// starts as the pickup's local down, gets a random sideways offset, and is scaled by the
	/// random speed. For example, down (0,-1,0) with offset 0.2 and speed 5 gives (1,-5,0). The
	/// vector is not renormalized after the offset, so its length grows with the offset.
	/// </summary>
	public void Spawn()
	{
		var speed = Vector3.zero;

		if (m_spawnWithSpeed)
		{
			m_speed.Randomize();
			m_speedRandomAngle.Randomize();
			speed = -this.transform.up.normalized;

			// The offset goes on whichever horizontal axis has the smaller share of the down
			// direction; on a tie, such as (0,-1,0), it goes on x.
			if (Mathf.Abs(speed.x) > Mathf.Abs(speed.z))
			{
				speed.z += m_speedRandomAngle.Value;
			}
			else
			{
				speed.x += m_speedRandomAngle.Value;
			}

			speed *= m_speed.Value;
		}

		this.Spawn(speed);
	}

	public void Spawn(Vector3 vel)
	{
		// Random.Range over floats can return 1, so a chance of 1 always passes. With a chance of
		// 0.3, a roll of 0.5 skips the spawn.
		if (m_spawnChance < UnityEngine.Random.Range(0f, 1f))
		{
			return;
		}
		
		// These early returns also skip m_destroyAfterSpawn, so the pickup stays in place when the
		// roll fails, an object is already linked, or the prefab or its PickupPrefab is missing.
		if (LinkedGameObject)
		{
			return;
		}

		if (m_prefab == null)
		{
			return;
		}
		if (m_prefab.PickupPrefab == null)
		{
			return;
		}

		var group = Utils.CreateFromPrefab<WeaponGroup>(m_prefab, m_prefab.name);

		if (group != null)
		{
			var pos = this.transform.position;
			var rot = this.transform.rotation;

			// Drop is given the pickup's position and rotation; the override flags below then set
			// them again on the dropped object itself.
			var g = group.Drop(null, pos, rot, false);

			if (g != null)
			{
				if (m_overrideRotation)
				{
					g.transform.eulerAngles	= rot.eulerAngles;
				}

				if (m_overridePosition)
				{
					g.transform.position	= this.transform.position;
				}

				Rigidbody rigidbody			= g.GetComponent<Rigidbody>();
				if (rigidbody != null)
				{
					rigidbody.velocity		= vel;
				}

				DontGoThroughThings dontGoThroughThings = g.GetComponent<DontGoThroughThings>();
					
				if (dontGoThroughThings != null)
				{
					dontGoThroughThings.Reset();
				}

				// The dropped object takes the pickup's DependOn dependencies only when both
				// objects have the component.
				DependOn dependOn				= g.GetComponent<DependOn>();
				if(dependOn != null)
				{
					DependOn dependOnParent		= GetComponent<DependOn>();
					
					if(dependOnParent != null)
					{
						dependOn.Dependencies	= dependOnParent.Dependencies;
					}
				}
			}

			if (m_spawnParticlePrefab != null)
			{
				// g may be null here; SpawnParticle then keeps pos instead of centring on a
				// collider.
				SpawnParticle(g, m_spawnParticlePrefab, pos, rot);
			}

			// Removes the group instance created above, leaving only what Drop returned.
			if (group.DropThenDeleteGroup)
			{
				Destroy(group.gameObject);
			}
		}

		if (m_destroyAfterSpawn)
		{
			UnityEngine.Object.Destroy(this.gameObject);
		}
	}


	//destroy linked object if destroyed
	public void OnDestroy()
	{
		// Releases the shine the same way Update does: returned to its pool if in use, otherwise
		// destroyed.
		if (m_linkedGameObject != null)
		{
			GameObject.Destroy(m_linkedGameObject);
		}

		if (m_shineParticle != null)
		{
			PooledObject pooledObject = m_shineParticle.GetComponent<PooledObject>();
			
			if (pooledObject != null)
			{
				if (pooledObject.InUse)
				{
					pooledObject.Pool.FastDestroy(m_shineParticle);
				}
			}
			else
			{
				GameObject.Destroy(m_shineParticle);
			}
			m_shineParticle = null;
		}
	}

	void OnDrawGizmos()
	{
		// Edit mode only: draws the prefab's mesh in red where Spawn would place the weapon.
		if (Application.isPlaying) { return; }

		if (m_prefab == null) { return; }
		if (m_prefab.Mesh == null) { return; }

		// Looks for the MeshFilter on the Mesh object first, then on its children.
		var mf		= m_prefab.Mesh.GetComponent<MeshFilter>();

		if (mf == null)
		{
			mf	= m_prefab.Mesh.GetComponentInChildren<MeshFilter>();
		}

		if (mf == null) { return; }

		var mesh	= mf.sharedMesh;

		if (mesh == null) { return; }

		Gizmos.color = Color.red;
		// Drawing in the pickup's local space makes identity rotation and zero position below
		// match the overrides, which place the dropped object at the pickup's own rotation and
		// position.
		Gizmos.matrix = this.transform.localToWorldMatrix;

		var pos		= m_prefab.Mesh.transform.localPosition;
		var rot		= m_prefab.Mesh.transform.localRotation;

		if (m_overrideRotation)
		{
			rot		= Quaternion.identity;
		}

		if (m_overridePosition)
		{
			pos		= Vector3.zero;
		}

		Gizmos.DrawMesh(mesh, pos, rot);
	}

	#region Particles

	/// <summary>
	/// Creates a particle at pos and rot, or at the centre of the target's collider bounds when the
	/// target has one, and parents it to the current level. It restarts the particle system and, if
	/// present, points its FixToCollision at that collider. It returns the new object, which Update
	/// keeps as m_shineParticle.
	/// </summary>
	GameObject SpawnParticle(GameObject target, GameObject particlePrefab, Vector3 pos, Quaternion rot)
	{
		GameObject newParticle = null;

		Collider targetCollider = null;
		if (target != null)
		{
			targetCollider = target.GetComponent<Collider>();
		}

		if (targetCollider != null)
		{
			pos	= targetCollider.bounds.center;
		}

		ParticleSystem particle = null;

		// Prefabs with a PooledObject come from FastInstantiate and others from Instantiate; both
		// are parented to the current level with their world position kept.
		if (particlePrefab.GetComponent<PooledObject>() != null)
		{
			newParticle	= particlePrefab.gameObject.FastInstantiate(pos, rot, null);
			newParticle.transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform, true);
			particle	= newParticle.GetComponent<ParticleSystem>();
		}
		else
		{
			newParticle			= Instantiate(particlePrefab, pos, rot) as GameObject;
			newParticle.transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform, true);
			particle			= newParticle.GetComponent<ParticleSystem>();
		}

		if (particle != null)
		{
			// Stop followed by Play restarts the system from its start, including on a reused
			// pooled instance.
			particle.Stop();
			particle.Play();

			var fixToCollision	= particle.GetComponent<FixToCollision>();
			if (fixToCollision != null)
			{
				if (targetCollider != null)
				{
					// FixToCollision is only set when a target collider was found, so shines
					// spawned with a null target leave it untouched.
					fixToCollision.Collider = targetCollider;
				}
			}
		}

		return newParticle;
	}
	#endregion
}
