/*
 * Explosion volume that pushes touching rigidbodies outward with an impulse. On its first contact
 * after being enabled or taken from the pool, it also shakes the camera and fires its explode
 * event. Objects with an ExplosiveForceIgnore use that component's scale for the push, and objects
 * tagged Enemy or Player get none. Solid collisions go through the same trigger handler. Other
 * code reads damage, radius and force through the public accessors.
 */
using UnityEngine;
using Chronos;

public class ExplosionOnTouch : MonoBehaviour , IFastPoolItem
{
	[SerializeField]private float m_impulseForce = 3.0f;
	[SerializeField][Tooltip("Adjustment to the apparent position of the explosion to make it seem to lift objects.")]
	private float m_liftModifier;
	[SerializeField][Tooltip("Damage done to objects touching this explosion.")]
	private int m_damage = 20;
	[SerializeField][Tooltip("Damage is only applied to objects on these layers")]
	private LayerMask m_damageLayers = Physics.AllLayers;
	
	[SerializeField]private RandomRange m_shakeAmount = new RandomRange(0.05f, 0.075f);
	[SerializeField]private RandomRange m_rumbleAmount = new RandomRange(0.1f, 0.2f);
	[SerializeField]private float m_shakeTime = 0.1f;
	[SerializeField]private float m_playerSafeScale = 1.45f;
	
	[SerializeField]private UnityEngine.Events.UnityEvent m_onExplode = new UnityEngine.Events.UnityEvent();
	
	private bool m_hasExploded;
	private CapsuleCollider m_capsule;
	private SphereCollider m_sphere;
	
	
	public LayerMask AffectedLayers
	{
		get
		{
			return m_damageLayers;
		}
	}
	/// <summary>
	/// The argument is ANDed straight against the mask bits, so the damage is returned only when
	/// they share a set bit, and 0 otherwise.
	/// </summary>
	public int GetDamage(int receivingLayer)
	{
		if ((m_damageLayers.value & receivingLayer) != 0)
		{
			return m_damage;
		}
		return 0;
	}
	public float ImpulseForce
	{
		get
		{
			return m_impulseForce;
		}
	}
	public float PlayerSafeScale
	{
		get
		{
			return m_playerSafeScale;
		}
	}
	/// <summary>
	/// Uses the sphere radius first, then the capsule radius, and returns 0 when OnCloned found
	/// neither collider.
	/// </summary>
	public float Radius
	{
		get
		{
			if (m_sphere != null)
			{
				return m_sphere.radius;
			}
			if (m_capsule != null)
			{
				return m_capsule.radius;
			}
			return 0;
		}
	}
	private void OnEnable()
	{
		m_hasExploded = false;
	}
	private void OnDisable()
	{
		
	}
	private void OnTriggerEnter(Collider other)
	{
		float forceScale = 1.0f;
		ExplosiveForceIgnore ignore = other.GetComponent<ExplosiveForceIgnore>();
		if (ignore != null)
		{
			forceScale = ignore.m_forceScale;
		}
		else if (other.CompareTag("Enemy"))
		{
			forceScale = 0.0f;
		}
		else if (other.CompareTag("Player"))
		{
			forceScale = 0.0f;
		}
		
		// A zero scale skips the push. The sphere is checked before the capsule, the force centre
		// is moved by that collider's centre, and its radius sets the falloff distance.
		if (forceScale != 0.0f && other.attachedRigidbody != null)
		{
			SphereCollider sphere = GetComponent<SphereCollider>();
			CapsuleCollider capsule = GetComponent<CapsuleCollider>();
			if (sphere != null)
			{
				Timeline timeline = other.GetComponent<Timeline>();
				if (timeline != null && timeline.rigidbody != null && timeline.rigidbody.component != null)
				{
					// When the other object has a Chronos Timeline, the force goes through its
					// time-scaled rigidbody wrapper instead of the raw Rigidbody.
					timeline.rigidbody.AddExplosionForce(m_impulseForce * forceScale, transform.position + sphere.center, sphere.radius, m_liftModifier, ForceMode.Impulse);
				}
				else
				{
					other.attachedRigidbody.AddExplosionForce(m_impulseForce * forceScale, transform.position + sphere.center, sphere.radius, m_liftModifier, ForceMode.Impulse);
				}
			}
			else if (capsule != null)
			{
				Timeline timeline = other.GetComponent<Timeline>();
				if (timeline != null)
				{
					timeline.rigidbody.AddExplosionForce(m_impulseForce* forceScale, transform.position + capsule.center, capsule.radius, m_liftModifier, ForceMode.Impulse);
				}
				else
				{
					other.attachedRigidbody.AddExplosionForce(m_impulseForce* forceScale, transform.position + capsule.center, capsule.radius, m_liftModifier, ForceMode.Impulse);
				}
			}
		}
		// The shake and the event happen once per activation, because OnEnable and
		// OnFastInstantiate reset m_hasExploded.
		if (!m_hasExploded)
		{
			Game.Instance.Camera.Shake(m_shakeAmount.Min, m_shakeAmount.Max, m_shakeTime, Random.Range(m_rumbleAmount.Min, m_rumbleAmount.Max), false);
			m_hasExploded = true;
			m_onExplode.Invoke();
		}
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		OnTriggerEnter(collision.collider);
	}
	
	public void OnCloned()
	{
		m_sphere = GetComponent<SphereCollider>();
		m_capsule = GetComponent<CapsuleCollider>();
	}
	public void OnFastInstantiate()
	{
		m_hasExploded = false;
	}
	public void OnFastDestroy()
	{
		
	}
}
