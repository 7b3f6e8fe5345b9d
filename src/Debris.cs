/*
 * Tracks the speed of a physics prop and turns it into damage, camera shake and hit events.
 * FixedUpdate caches the velocity each physics step, and every speed-based value (Speed,
 * DamageScale, Damage) is read from that cached value. Hits come from wall or floor collisions,
 * which call NotifyHit, and from weapon triggers, which push the body with AddForce. NotifyHit
 * sets m_hasHit and AddForce clears it, and CanDamage reads that flag. When settling is enabled, a
 * body that falls asleep is moved to the NoCharacterInteraction layer. It can also be frozen for
 * good.
 */
using Chronos;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

public class Debris : MonoBehaviour
{
  /// <summary>
  /// The speed band that maps onto a damage scale of 0 to 1. At or below Min the scale is 0, and at
  /// or above Max it is 1.
  /// </summary>
  [UnityEngine.SerializeField]
  private RandomRange m_speedRequired = new RandomRange(5f, 16f);
  [UnityEngine.SerializeField]
  private RandomRange m_damageRange = new RandomRange(5f, 15.075f);
  [UnityEngine.SerializeField]
  private RandomRange m_shakeAmount = new RandomRange(0.0f, 0.075f);
  [UnityEngine.SerializeField]
  private RandomRange m_rumbleAmount = new RandomRange(0.1f, 0.2f);
  [UnityEngine.SerializeField]
  private bool m_hitOnce = true;
  [UnityEngine.SerializeField]
  private bool m_hitWalls;
  [UnityEngine.SerializeField]
  private bool m_hitFloors;
  /// <summary>
  /// Set by NotifyHit and cleared by AddForce. It only matters when m_hitOnce is true.
  /// </summary>
  private bool m_hasHit;
  [UnityEngine.SerializeField]
  private float m_forceScale = 1f;
  [UnityEngine.SerializeField]
  private Rigidbody m_rigidbody;
  [UnityEngine.SerializeField]
  private Collider m_mainCollider;
  [UnityEngine.SerializeField]
  private LayerMask m_destructibleLayers;
  [UnityEngine.SerializeField]
  private bool m_settleDebris;
  [UnityEngine.SerializeField]
  private bool m_settlePermanent;
  [UnityEngine.SerializeField]
  private float m_settleSpeed = 0.2f;
  [UnityEngine.SerializeField]
  private Debris.PassColliderEvent m_onHitColAtSpeed = new Debris.PassColliderEvent();
  [UnityEngine.SerializeField]
  private UnityEngine.Events.UnityEvent m_onHitAtSpeed = new UnityEngine.Events.UnityEvent();
  [UnityEngine.SerializeField]
  private UnityEngine.Events.UnityEvent m_onHit = new UnityEngine.Events.UnityEvent();
  [UnityEngine.SerializeField]
  private UnityEngine.Events.UnityEvent m_onSettle = new UnityEngine.Events.UnityEvent();
  private ImpactForceOverride m_impactOverride;
  private Chronos.Timeline m_timeline;
  private GameObject m_owner;
  /// <summary>
  /// Cached in FixedUpdate, so between physics steps it still holds the last sampled velocity.
  /// </summary>
  private Vector3 m_velocity = Vector3.zero;

  public ImpactForceOverride ImpactOverride
  {
    get
    {
      return this.m_impactOverride;
    }
    set
    {
      this.m_impactOverride = value;
    }
  }

  public Rigidbody Rigidbody
  {
    get
    {
      return this.m_rigidbody;
    }
    set
    {
      this.m_rigidbody = value;
    }
  }

  public Collider MainCollider
  {
    get
    {
      return this.m_mainCollider;
    }
  }

  public Timeline Timeline
  {
    get
    {
      return this.m_timeline;
    }
    set
    {
      this.m_timeline = value;
    }
  }

  public LayerMask DestructibleLayers
  {
    get
    {
      return this.m_destructibleLayers;
    }
  }

  public GameObject Owner
  {
    get
    {
      return this.m_owner;
    }
    set
    {
      this.m_owner = value;
    }
  }

  public Vector3 Velocity
  {
    get
    {
      return this.m_velocity;
    }
  }

  public float Speed
  {
    get
    {
      return this.Velocity.magnitude;
    }
  }

  public float DamageScale
  {
    get
    {
      // InverseLerp clamps its result to the range 0 to 1. With the default band of 5 to 16, a
      // speed of 10.5 gives (10.5 - 5) / 11 = 0.5.
      return Mathf.InverseLerp(this.m_speedRequired.Min, this.m_speedRequired.Max, this.Speed);
    }
  }

  public float Damage
  {
    get
    {
      // Any speed at or below the band's Min deals no damage. Otherwise, a scale of 0.5 with the
      // default range gives Lerp(5, 15.075, 0.5) = 10.0375.
      if (this.DamageScale <= 0.0)
        return 0.0f;
      return Mathf.Lerp(this.m_damageRange.Min, this.m_damageRange.Max, this.DamageScale);
    }
  }

  public bool CanDamage
  {
    get
    {
      // When m_hitOnce is false this is always true. Otherwise it is true only until NotifyHit
      // runs, and it becomes true again after AddForce.
      if (!this.m_hitOnce)
        return true;
      return !this.m_hasHit;
    }
  }

  public bool SettleDebris
  {
    get
    {
      return this.m_settleDebris;
    }
    set
    {
      this.m_settleDebris = value;
    }
  }

  public bool SettleDebrisPermanent
  {
    get
    {
      return this.m_settlePermanent;
    }
    set
    {
      this.m_settlePermanent = value;
    }
  }

  public float SettleSpeed
  {
    get
    {
      return this.m_settleSpeed;
    }
    set
    {
      this.m_settleSpeed = value;
    }
  }

  private void Awake()
  {
    this.m_timeline = gameObject.GetComponent<Chronos.Timeline>();
    this.m_impactOverride = GetComponent<ImpactForceOverride>();
    if (this.m_rigidbody == null)
      this.m_rigidbody = GetComponent<Rigidbody>();
    if (this.m_mainCollider != null)
      return;
    this.m_mainCollider = GetComponent<Collider>();
  }

  public void FixedUpdate()
  {
    // The velocity comes from the Timeline's rigidbody wrapper when it wraps a component, and from
    // the raw Rigidbody otherwise.
    if (this.m_timeline != null && this.m_timeline.rigidbody.component != null)
      this.m_velocity = this.m_timeline.rigidbody.velocity;
    else
      this.m_velocity = this.m_rigidbody.velocity;
    // Passes the velocity to an ImpactForceOverride on the same object, when there is one.
    if (this.m_impactOverride != null)
      this.m_impactOverride.Direction = this.m_velocity;
    // Settling needs all of these: settling is enabled, the body is asleep, the object is not
    // already on the settled layer, a Timeline exists, and its timeScale is exactly 1. The layer
    // check is why m_onSettle fires only once per settle.
    if (!this.m_settleDebris || !this.m_rigidbody.IsSleeping() || (gameObject.layer == LayerMask.NameToLayer("NoCharacterInteraction") || this.m_timeline == null) || this.m_timeline.timeScale != 1.0)
      return;
    this.m_onSettle.Invoke();
    gameObject.layer = LayerMask.NameToLayer("NoCharacterInteraction");
    if (!this.m_settlePermanent || this.m_rigidbody == null)
      return;
    // Permanent settling freezes both the raw body and the Timeline body. It then turns off every
    // child collider and the shadows of every child renderer.
    this.m_rigidbody.isKinematic = true;
    this.m_timeline.rigidbody.isKinematic = true;
    Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
    for (int index = 0; index < colliders.Length; ++index)
      colliders[index].enabled = false;
    Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
    for (int index = 0; index < renderers.Length; ++index)
      renderers[index].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
  }

  public void NotifyHit(GameObject other, Collider otherCollider)
  {
    float damageScale = this.DamageScale;
    // Shake and rumble scale with the same DamageScale. A hit below the speed band uses each
    // range's Min.
    float magnitude = Mathf.Lerp(this.m_shakeAmount.Min, this.m_shakeAmount.Max, damageScale);
    float rumbleAmount = Mathf.Lerp(this.m_rumbleAmount.Min, this.m_rumbleAmount.Max, damageScale);
    // The camera only shakes when the hit is above the speed band and the lerped magnitude is
    // positive.
    if (damageScale > 0.0 && magnitude > 0.0)
      Singleton<Game>.Instance.Camera.Shake(magnitude * 0.5f, magnitude, 0.1f, rumbleAmount, false);
    if (this.DamageScale > 0.0)
    {
      if (this.m_mainCollider != null)
      {
        // The hit effect sits at the point on this object's bounds closest to the other object. It
        // faces against the direction of travel.
        Vector3 hit = this.m_mainCollider.ClosestPointOnBounds(other.transform.position);
        Singleton<HitEffectManager>.Instance.SpawnHitEffect(gameObject.GetComponent<HitEffectType>(), other.gameObject.GetComponent<HitEffectType>(), hit, Quaternion.LookRotation(-this.Velocity));
      }
      this.m_onHitAtSpeed.Invoke();
      this.m_onHitColAtSpeed.Invoke(otherCollider);
    }
    // m_onHit fires and m_hasHit is set on every hit, even one too slow to count as a speed hit.
    this.m_onHit.Invoke();
    this.m_hasHit = true;
  }

  private void OnTriggerEnter(Collider other)
  {
    Vector3 direction = Vector3.zero;
    float damage = 0.0f;
    bool hitByWeapon = false;
    // A bullet is only told about the hit, and a flame bullet also ignites any Burnable on this
    // object. hitByWeapon stays false, so bullets never push the body here.
    if (other.CompareTag("Bullet"))
    {
      Bullet bullet = other.gameObject.GetComponent<Bullet>();
      if (bullet != null)
      {
        bullet.NotifyHit(gameObject, this.m_mainCollider);
        if (bullet.IsFlame) {
            Burnable comp = GetComponent<Burnable>();
            if (comp != null) {
                comp.Burn();
            }
        }
      }
    }
    else if (other.CompareTag("Weapon"))
    {
      WeaponBase weapon = other.gameObject.GetComponent<WeaponBase>();
      // The WeaponBase can sit on the collider's own object or on its parent.
      if (weapon == null && other.transform.parent != null)
        weapon = other.transform.parent.gameObject.GetComponent<WeaponBase>();
      if (weapon != null)
      {
        hitByWeapon = true;
        weapon.NotifyHit(gameObject, this.m_mainCollider);
      }
    }
    if (!hitByWeapon)
      return;
    ImpactForceOverride impactForce = other.GetComponent<ImpactForceOverride>();
    Vector3 impactPos = this.m_mainCollider.ClosestPointOnBounds(other.bounds.center);
    // An ImpactForceOverride on the weapon's collider supplies both the direction and the power.
    // Without one, the push goes from the impact point toward this collider's center with a force
    // of 1.
    if (impactForce != null)
    {
      direction = impactForce.Direction;
      damage = impactForce.Power;
    }
    else if (direction == Vector3.zero)
    {
        if (damage == 0.0f)
        {
        direction = this.m_mainCollider.bounds.center - impactPos;
        damage = 1f;
      }
    }
    // A zero direction or zero power from an override means no force is applied.
    if (direction == Vector3.zero || damage == 0.0)
      return;
    this.AddForce(impactPos, direction, damage);
  }

  private void OnCollisionEnter(Collision collision)
  {
    // The bit for the other object's layer is tested against the named layer's mask. For example,
    // layer 8 gives 1 << 8 = 256, which is non-zero only if the mask includes 256.
    if (this.m_hitWalls && ((1 << collision.gameObject.layer & LayerMask.GetMask("Walls")) != 0))
      this.NotifyHit(collision.gameObject, collision.collider);
    if (!this.m_hitFloors || (1 << collision.gameObject.layer & LayerMask.GetMask("Floor")) == 0)
      return;
    this.NotifyHit(collision.gameObject, collision.collider);
  }

  public void AddForce(Vector3 impactPos, Vector3 direction, float force)
  {
    // Clearing m_hasHit lets a body that has been pushed count as able to damage again.
    this.m_hasHit = false;
    if (this.m_mainCollider == null)
      return;
    // The direction is normalized, so only force and m_forceScale set the size. For example, (3,
    // 0, 4) with force 2 and scale 1 becomes an impulse of (1.2, 0, 1.6).
    direction = direction.normalized * force * this.m_forceScale;
    if (this.m_timeline != null)
      this.m_timeline.rigidbody.AddForce(direction, ForceMode.Impulse);
    else
      this.m_rigidbody.AddForce(direction, ForceMode.Impulse);
    // This writes the velocity cached at the last FixedUpdate, not the velocity after this
    // impulse.
    if (this.m_impactOverride != null)
      this.m_impactOverride.Direction = this.Velocity;
  }

  /// <summary>
  /// Marked Serializable so the Collider-typed UnityEvent can be set up in the inspector.
  /// </summary>
  [Serializable]
  public class PassColliderEvent : UnityEvent<Collider>
  {
  }
}
