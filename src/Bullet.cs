using UnityEngine;
using UnityEngine.Events;
using Chronos;

/// <summary>
/// A fired projectile. It flies on its rigidbody for m_life seconds (never slower than the speed it
/// was launched at), optionally turning toward the player, and goes back to its pool when it times
/// out or, with m_dieOnHit, when whatever it hits calls NotifyHit. Hit objects read m_damage.
/// </summary>
[RequireComponent(typeof(ImpactForceOverride))]
public class Bullet : MonoBehaviour, IFastPoolItem
{
	public int m_damage = 1;

	[SerializeField]
	protected float m_life = 3f;
	[SerializeField]
	protected bool m_dieOnHit = true;
	[SerializeField]
	private bool m_isFlame = false;
	[SerializeField, Tooltip("Whether this bullet near the player can trigger slow motion.")]
	private bool m_shiftCausesSlowmo = true;
	[SerializeField]
	protected bool m_selfDestructOnTouch = true;
	[SerializeField, Tooltip("Layers that end the bullet on touch.")]
	protected LayerMask m_selfDestructLayers;
	[SerializeField, Tooltip("Degrees per second it turns toward the player; 0 flies straight.")]
	protected float m_heatSeekingTurnRate = 0f;
	[SerializeField, Tooltip("Seconds of flight before it starts to seek.")]
	protected float m_heatSeekingDelay = 0f;
	[SerializeField]
	protected LineRenderer m_line;
	[SerializeField]
	protected UnityEvent m_onImpact = new UnityEvent();
	[SerializeField]
	protected UnityEvent m_onTimeout = new UnityEvent();

	protected Timeline m_timeline;
	protected PooledObject m_pooled;
	protected MetaDataPasser m_metaDataPasser;
	protected float m_timer;
	protected float m_heatSeekingTimer;
	protected bool m_dead;

	private ImpactForceOverride m_impactOverride;
	private DeathEffectType m_deathEffect;
	private bool m_activatedSlowmo;
	private bool m_cached;

	/// <summary>
	/// The object that fired it; it is not hurt by its own bullets.
	/// </summary>
	public GameObject Owner { get; set; }
	public Vector3 LastGoodVelocity { get; set; }
	public float MinSpeed { get; set; }

	public bool CanDamage { get { return !m_dead; } }
	public bool IsFlame { get { return m_isFlame; } }
	/// <summary>
	/// False once it has triggered slow motion, so it does so once per flight.
	/// </summary>
	public bool ShiftCausesSlowmo { get { return m_shiftCausesSlowmo && !m_activatedSlowmo; } }
	public ImpactForceOverride ImpactOverride { get { Cache(); return m_impactOverride; } }
	public DeathEffectType DeathEffect { get { Cache(); return m_deathEffect; } }

	public void ActivatedSlowmo()
	{
		m_activatedSlowmo = true;
	}

	private void Cache()
	{
		if (m_cached)
		{
			return;
		}
		m_cached = true;
		m_timeline = GetComponent<Timeline>();
		m_pooled = GetComponent<PooledObject>();
		m_metaDataPasser = GetComponent<MetaDataPasser>();
		m_impactOverride = GetComponent<ImpactForceOverride>();
		m_deathEffect = GetComponent<DeathEffectType>();
	}

	private void Awake()
	{
		Cache();
		m_timer = m_life;
	}

	public virtual void OnCloned()
	{
		Cache();
	}

	public virtual void OnFastInstantiate()
	{
		Cache();
		m_timer = m_life;
		m_heatSeekingTimer = 0f;
		m_dead = false;
		m_activatedSlowmo = false;
		Owner = null;
		LastGoodVelocity = Vector3.zero;
		MinSpeed = 0f;
	}

	public virtual void OnFastDestroy()
	{
		m_dead = true;
	}

	private float DeltaTime { get { return m_timeline != null ? m_timeline.deltaTime : Time.deltaTime; } }

	/// <summary>
	/// Back to the pool, or destroyed when it was not pooled.
	/// </summary>
	protected void Remove()
	{
		m_dead = true;
		if (m_pooled != null && m_pooled.Pool != null)
		{
			m_pooled.FastDestroy();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public virtual void Update()
	{
		m_heatSeekingTimer += DeltaTime;
		m_timer -= DeltaTime;
		// No timeout while a level loads.
		var game = Singleton<Game>.InstanceNoCreate;
		if (m_timer <= 0f && (game == null || game.LevelManager == null || !game.LevelManager.IsLoadingLevel))
		{
			m_onTimeout.Invoke();
			Remove();
			return;
		}
		if (m_metaDataPasser != null)
		{
			m_metaDataPasser.MetaData = m_timer;
		}
	}

	private void FixedUpdate()
	{
		if (m_dead || m_timeline == null || m_timeline.rigidbody == null || m_timeline.rigidbody.component == null)
		{
			return;
		}
		Vector3 velocity = m_timeline.rigidbody.velocity;
		var game = Singleton<Game>.InstanceNoCreate;
		if (m_heatSeekingTurnRate > 0f && m_heatSeekingTimer >= m_heatSeekingDelay && game != null && game.Player != null)
		{
			Vector3 toPlayer = game.Player.transform.position - transform.position;
			toPlayer.y = 0f;
			velocity = Vector3.RotateTowards(velocity, toPlayer.normalized * velocity.magnitude, m_heatSeekingTurnRate * Mathf.Deg2Rad * m_timeline.fixedDeltaTime, 0f);
		}
		if (velocity.magnitude < MinSpeed)
		{
			Vector3 dir = velocity.sqrMagnitude > 0f ? velocity : LastGoodVelocity;
			velocity = dir.normalized * MinSpeed;
		}
		m_timeline.rigidbody.velocity = velocity;
		if (velocity.sqrMagnitude > 0f)
		{
			LastGoodVelocity = velocity;
			ImpactOverride.Direction = velocity;
		}
	}

	public virtual void OnTriggerEnter(Collider other)
	{
		if (m_selfDestructOnTouch && ((int)m_selfDestructLayers & (1 << other.gameObject.layer)) != 0)
		{
			NotifyHit(other.gameObject, other);
		}
	}

	/// <summary>
	/// Told by what it hit. Raises the impact event and, with m_dieOnHit, ends the bullet.
	/// </summary>
	public virtual void NotifyHit(GameObject other, Collider otherCollider)
	{
		if (m_dead)
		{
			return;
		}
		m_onImpact.Invoke();
		if (m_dieOnHit)
		{
			Remove();
		}
	}
}
