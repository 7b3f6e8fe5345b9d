using UnityEngine;
using UnityEngine.Events;
using Chronos;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(ImpactForceOverride))]
[RequireComponent(typeof(AreaClockReferrer))]
/// <summary>
/// Extend this class to make your own weapon behaviour.
/// Each weapon should be represented by an object that has this component along with an ImpactForceOverride component.
/// The weapon object should contain the weapon's mesh and any visual flourishes that come with using it.
/// </summary>
public abstract class WeaponBase : MonoBehaviour
{
    public enum WeaponBone
    {
        Root,
        LeftForearm,
        LeftHand,
        RightForearm,
        RightHand
    }

    public enum WeaponSwitchTrigger
    {
        Never,
        WithinRange,
        OutsideRange,
        AfterFiring,
        OwnerDamaged
    }

    [System.Serializable]
    public class WeaponSwitchInfo
    {
        [SerializeField]
        private WeaponSwitchTrigger m_trigger;
        [SerializeField]
        private float m_threshold = 1;
        [SerializeField]
        private WeaponBase m_switchTo;
        [SerializeField]
        private float m_switchbackCooldown = 1;
        [SerializeField]
        private bool m_overrideCooldown;

        public WeaponSwitchTrigger Trigger
        {
            get
            {
                return m_trigger;
            }
        }

        public float Threshold
        {
            get
            {
                return m_threshold;
            }
        }

        public WeaponBase SwitchTo
        {
            get
            {
                return m_switchTo;
            }
        }

        public float SwitchbackCooldown
        {
            get
            {
                return m_switchbackCooldown;
            }
        }

        public bool OverrideCooldown
        {
            get
            {
                return m_overrideCooldown;
            }
        }
    }

    [System.Serializable]
    public class SFXOptions
    {
        /// <summary>
        /// MasterAudio sound group to play when the weapon is attacked.
        /// </summary>
        [SoundGroup]
        public string m_attackSfx;
        /// <summary>
        /// MasterAudio sound group to play when the attack successfully hits a target.
        /// </summary>
        [SoundGroup]
        public string m_hitSfx;
        /// <summary>
        /// MasterAudio sound group to play when the attack misses.
        /// </summary>
        [SoundGroup]
        public string m_missSfx;
    }

    [System.Serializable]
    public class AnimatorOptions
    {
        /// <summary>
        /// Animator layer that determines how the animator will behave when using the weapon.
        /// </summary>
        public string m_layer;
        /// <summary>
        /// Amount of influence the weapon will have on animating the character. (0 = no influence, 1 = full influence)
        /// </summary>
        [Range(0f, 1f)]
        public float m_weight;
        /// <summary>
        /// The bone that the weapon attaches to when equipped.
        /// </summary>
        public WeaponBone m_attachBone;
        /// <summary>
        /// If false, the character will be animated with anim layers instead of IK.
        /// </summary>
        public bool m_useIK = true;
    }

    [System.Serializable]
    public class HitOptions
    {
        /// <summary>
        /// Amount of time to slow down time when landing a hit in the "Moment" clock.
        /// </summary>
        public float m_freezeFrame;
        /// <summary>
        /// Amount of time to slow down in the "Moment" clock when landing the final hit, in addition to the normal freezeFrame time.
        /// </summary>
        public float m_finalHitfreezeFrame;
        /// <summary>
        /// The amount of camera shake to perform when landing a hit.
        /// </summary>
        public RandomRange m_shakeAmount = new RandomRange(0,0);
        /// <summary>
        /// The amount of controller rumble to perform when landing a hit.
        /// </summary>
        public RandomRange m_rumbleAmount = new RandomRange(0,0);
        public float m_shakeTime = 0.1f;
        /// <summary>
        /// A prefab to spawn when hitting an enemy. Used to alert other nearby enemies remotely.
        /// </summary>
        public GameObject m_noisePrefab;
        /// <summary>
        /// An event to fire whenever the attack makes a hit.
        /// </summary>
        public UnityEvent m_onHit = new UnityEvent();
        /// <summary>
        /// An event to fire whenever the attack makes the last hit.
        /// </summary>
        public UnityEvent m_onFinalHit = new UnityEvent();
        public float m_cameraZoomDist;
        public float m_cameraZoomTime;
        [System.NonSerialized]
        public bool m_finalHitUsed;
    }

    [System.Serializable]
    public class AttackOptions
    {
        /// <summary>
        /// Amount of time it takes to perform an attack.
        /// </summary>
        public float m_attackTime;
        /// <summary>
        /// Amount of time after performing an attack before the next attack is ready.
        /// </summary>
        public float m_cooldownTime;
        /// <summary>
        /// If the weapon has an attack limit (ammo), this determines whether the attack finishes on hit or on start.
        /// If true, only subtracts attack counts when landing a hit.
        /// </summary>
        public bool m_countLimitOnHit;
        /// <summary>
        /// Amount of attacks before the weapon is empty.
        /// </summary>
        public int m_attackLimit = -1;
        public int m_damage;
        public bool m_hitOncePerAttack = true;
        /// <summary>
        /// The amount of times this weapon has been attacked with.
        /// </summary>
        [System.NonSerialized]
        public int m_attackCount;
        /// <summary>
        /// Just a multiplyer in case I need to modify damage quickly in-game.
        /// </summary>
        [System.NonSerialized]
        public float m_damageMultiplier = 1;
        /// <summary>
        /// A prefab to spawn whenever the weapon initially attacks. Used to alert nearby enemies remotely.
        /// </summary>
        public GameObject m_noisePrefab;
        /// <summary>
        /// The amount of camera shake to perform when attacking.
        /// </summary>
        public RandomRange m_shakeAmount = new RandomRange(0, 0);
        public float m_shakeTime = 0.1f;
        public float m_shakeRange = 0;
        [System.NonSerialized]
        public bool m_hitThisAttack;
        /// <summary>
        /// An event to fire whenever the weapon enters the idle state.
        /// </summary>
        public UnityEvent m_idle = new UnityEvent();
        /// <summary>
        /// An event to fire whenever the weapon attacks.
        /// </summary>
        public UnityEvent m_attacking = new UnityEvent();
        public float m_aimWarmUpSpeed = 2.5f;
        public float m_aimRotSpeed = 300;
        public float m_aimMinAngle = 20;
    }

    [System.Serializable]
    public class DropOptions
    {
        /// <summary>
        /// Whether or not the weapon can be dropped by the current weapon owner. Examples are for one-time-use weapons
        /// as well as weapons represented by animations instead of models.
        /// </summary>
        public bool m_canDrop = true;
        /// <summary>
        /// Physics material to apply to dropped weapon colliders. Used to determine bounciness and friction.
        /// </summary>
        public PhysicMaterial m_physicsMaterial;
        /// <summary>
        /// Whether or not the weapon is dropped once it is empty.
        /// </summary>
        public bool m_dropOnEmpty;
        /// <summary>
        /// Any colliders in the weapon object hierarchy that shouldn't be affected by the drop event.
        /// Examples would be trigger hitboxes attached to attacks with no use out of battle.
        /// </summary>
        public List<Collider> m_ignoreColliders;
    }

    [SerializeField]
    private string m_id;
    [SerializeField]
    private string m_name;
    [SerializeField]
    protected AttackOptions m_attacking;
    [SerializeField]
    protected HitOptions m_hitOptions;
    [SerializeField]
    protected AnimatorOptions m_animOptions;
    [SerializeField]
    protected SFXOptions m_sfxOptions;
    [SerializeField]
    protected DropOptions m_dropOptions;
    protected ImpactForceOverride m_impactOverride;
    /// <summary>
    /// Character that owns this weapon.
    /// </summary>
    protected WeaponHolder m_owner; 
    [SerializeField]
    protected WeaponSwitchInfo[] m_switchTriggers;
    
    public string Id
    {
        get
        {
            return m_id;
        }
    }

    public string Name
    {
        get
        {
            return m_name;
        }
    }

    /// <summary>
    /// Attack damage taking multiplier into account.
    /// </summary>
    public int Damage
    {
        get
        {
            return Mathf.FloorToInt(m_attacking.m_damage * m_attacking.m_damageMultiplier);
        }
    }

    public float DamageMultiplier
    {
        get
        {
            return m_attacking.m_damageMultiplier;
        }
        set
        {
            m_attacking.m_damageMultiplier = value;
        }
    }

    /// <summary>
    /// Amount of time it takes to perform an attack.
    /// </summary>
    public float AttackTime
    {
        get
        {
            return m_attacking.m_attackTime;
        }
    }

    /// <summary>
    /// Amount of time after performing an attack before the next attack is ready.
    /// </summary>
    public float AttackCooldown
    {
        get
        {
            return m_attacking.m_cooldownTime;
        }
    }

    /// <summary>
    /// The amount of times this weapon has been attacked with.
    /// </summary>
    public int AttackCount
    {
        get
        {
            return m_attacking.m_attackCount;
        }
        set
        {
            m_attacking.m_attackCount = value;
        }
    }

    /// <summary>
    /// Amount of attacks before the weapon is empty.
    /// </summary>
    public int AttackLimit
    {
        get
        {
            return m_attacking.m_attackLimit;
        }
    }

    /// <summary>
    /// Whether the weapon limit has been reached.
    /// </summary>
    public virtual bool IsEmpty
    {
        get
        {
            // A limit of 0 or below (default -1) means unlimited ammo, never empty.
            if (m_attacking.m_attackLimit <= 0)
            {
                return false;
            }
            else
            {
                return m_attacking.m_attackCount >= m_attacking.m_attackLimit;
            }
        }
    }

    /// <summary>
    /// Character that owns this weapon.
    /// </summary>
    public WeaponHolder Owner
    {
        get
        {
            return m_owner;
        }
    }

    /// <summary>
    /// Whether or not the weapon is on an enemy.
    /// </summary>
    public bool OwnerIsEnemy
    {
        get
        {
            if (m_owner == null)
            {
                return false;
            }
            else
            {
                return !m_owner.CompareTag("Player");
            }
        }
    }

    /// <summary>
    /// Whether or not the weapon is in a state in which it can be attacked with.
    /// </summary>
    public virtual bool CanAttack
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Whether or not the weapon can hit only one target per attack.
    /// </summary>
    public bool HitOncePerAttack
    {
        get
        {
            return m_attacking.m_hitOncePerAttack;
        }
    }

    /// <summary>
    /// Impact force settings applied to anything that gets hit with this weapon.
    /// </summary>
    public ImpactForceOverride ImpactOverride
    {
        get
        {
            return m_impactOverride;
        }
    }

    public bool IsFinalHit
    {
        get
        {
            // True only on the attack whose count equals the limit exactly, and only once, until
            // m_finalHitUsed is reset.
            return IsEmpty && (m_attacking.m_attackCount == m_attacking.m_attackLimit) && !m_hitOptions.m_finalHitUsed;
        }
    }

    public float FreezeFrame
    {
        get
        {
            if (IsFinalHit)
            {
                return m_hitOptions.m_finalHitfreezeFrame;
            }
            else
            {
                return m_hitOptions.m_freezeFrame;
            }
        }
    }

    /// <summary>
    /// MasterAudio sound group to play when the weapon is attacked.
    /// </summary>
    public string AttackSFX
    {
        get
        {
            return m_sfxOptions.m_attackSfx;
        }
    }

    /// <summary>
    /// MasterAudio sound group to play when the attack successfully hits a target.
    /// </summary>
    public string HitSFX
    {
        get
        {
            return m_sfxOptions.m_hitSfx;
        }
    }

    /// <summary>
    /// MasterAudio sound group to play when the attack misses.
    /// </summary>
    public string MissSFX
    {
        get
        {
            return m_sfxOptions.m_missSfx;
        }
    }

    /// <summary>
    /// Whether or not the weapon can be dropped by the current weapon owner.
    /// Examples are for one-time-use weapons as well as weapons represented by animations instead of models.
    /// </summary>
    public bool CanDrop
    {
        get
        {
            return m_dropOptions.m_canDrop;
        }
    }

    internal WeaponSwitchInfo[] SwitchTriggers
    {
        get
        {
            return m_switchTriggers;
        }
    }

    public float AimWarmUpSpeed
    {
        get
        {
            return m_attacking.m_aimWarmUpSpeed;
        }
    }

    public float AimRotSpeed
    {
        get
        {
            return m_attacking.m_aimRotSpeed;
        }
    }

    public float AimMinAngle
    {
        get
        {
            return m_attacking.m_aimMinAngle;
        }
    }

    public bool WantsIK
    {
        get
        {
            return m_animOptions.m_useIK;
        }
    }

    public void OnFastInstantiate()
    {
    }

    public void OnFastDestroy()
    {
        Rigidbody rb = gameObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // A Rigidbody added by Drop is removed when pooled, so a reused weapon starts without
            // physics.
            Destroy(rb);
        }
    }

    protected virtual void Awake()
    {
        m_impactOverride = GetComponent<ImpactForceOverride>();
    }

    public void SetOwner(WeaponHolder owner)
    {
        m_owner = owner;
    }

    /// <summary>
    /// Return to idle state.
    /// </summary>
    public void ToIdle()
    {
        m_attacking.m_idle.Invoke();
    }

    /// <summary>
    /// Begin an attack.
    /// </summary>
    public virtual void ToAttack()
    {
        m_attacking.m_hitThisAttack = false;
        m_attacking.m_attacking.Invoke();
        MasterAudio.PlaySound3DAtTransformAndForget(m_sfxOptions.m_attackSfx, transform);
        m_impactOverride.Direction = transform.forward;
        // Shake only happens within m_shakeRange and fades linearly with distance. For example, at
        // 3 units with a range of 4 the ratio is 0.25, giving a quarter of the shake.
        if (m_attacking.m_shakeAmount.Min > 0 && m_attacking.m_shakeRange > 0)
        {
            Vector3 diff = Game.Instance.Player.transform.position - transform.position;
            float distance = diff.magnitude;
            if (distance <= m_attacking.m_shakeRange)
            {
                float ratio = 1-(distance / m_attacking.m_shakeRange);
                Game.Instance.Camera.Shake(m_attacking.m_shakeAmount.Min*ratio, m_attacking.m_shakeAmount.Max*ratio, m_attacking.m_shakeTime, 0, true);
            }
        }
        if(m_attacking.m_noisePrefab != null)
        {
            SpawnNoise(m_attacking.m_noisePrefab);
        }
        // When counting on hit, NotifyHit increments the count instead, at most once per attack
        // because of m_hitThisAttack.
        if (!m_attacking.m_countLimitOnHit)
        {
            m_attacking.m_attackCount += 1;
        }
    }

    /// <summary>
    /// Reset attack count.
    /// </summary>
    public virtual void Reload()
    {
        m_attacking.m_attackCount = 0;
    }

    protected virtual void IncreaseAttackCount()
    {
        m_attacking.m_attackCount += 1;
    }

    protected void SpawnNoise(GameObject noisePrefab)
    {
        if(noisePrefab == null)
        {
            return;
        }
        GameObject noise = noisePrefab.FastInstantiate(transform.position, Quaternion.identity);
        // Requires an owner; NotifyHit only reaches this call with one, but an attack started
        // without an owner would fail here.
        noise.GetComponent<Noise>().Source = m_owner.gameObject;
        noise.transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform);
        GameObjectDestroyer god = noise.GetComponent<GameObjectDestroyer>();
        // The noise lives as long as one attack.
        god.Lifetime = m_attacking.m_attackTime;
        god.enabled = true;
    }

    /// <summary>
    /// Send a notification that the weapon has hit something.
    /// </summary>
    public virtual void NotifyHit(GameObject other, Collider otherCollider)
    {
        // Must run before IsFinalHit is checked, so the hit that spends the last ammo counts as
        // the final hit.
        if(m_attacking.m_countLimitOnHit && !m_attacking.m_hitThisAttack)
        {
            IncreaseAttackCount();
        }
        if(m_owner != null)
        {
            m_owner.NotifyHit(this, other);
            SpawnNoise(m_hitOptions.m_noisePrefab);
        }
        if (IsFinalHit)
        {
            m_hitOptions.m_finalHitUsed = true;
            m_hitOptions.m_onFinalHit.Invoke();
        }
        else
        {
            m_hitOptions.m_onHit.Invoke();
        }
        // Set last so that the increment above happens only for the first hit of this attack.
        m_attacking.m_hitThisAttack = true;
    }

    /// <summary>
    /// Cause a camera shake.
    /// </summary>
    public void HitShake()
    {
        Game.Instance.Camera.Shake(m_hitOptions.m_shakeAmount.Min, m_hitOptions.m_shakeAmount.Max, m_hitOptions.m_shakeTime, Random.Range(m_hitOptions.m_rumbleAmount.Min, m_hitOptions.m_rumbleAmount.Max), false);
    }

    public void EquipWeapon(WeaponHolder holder)
    {
        transform.SetParent(holder.WeaponBone(m_animOptions.m_attachBone), false);
        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;
        SetOwner(holder);
        ToIdle();
        Animator animator = holder.WeaponAnimator;
        if(animator != null)
        {
            int layerIndex = animator.GetLayerIndex(m_animOptions.m_layer);
            // A missing layer is reported only when a name was set, so an empty name silently
            // means no layer.
            if (layerIndex != -1)
            {
                animator.SetLayerWeight(layerIndex, m_animOptions.m_weight);
            }
            else if(layerIndex == -1 && m_animOptions.m_layer != string.Empty)
            {
                Debug.Log("Unable to find anim layer: "+m_animOptions.m_layer);
            }
        }
        Collider[] cols = GetComponentsInChildren<Collider>(true);
        foreach (Collider c in cols)
        {
            if (m_dropOptions.m_ignoreColliders.Contains(c))
            {
                continue;
            }
            // Death-layer colliders are swapped for the new owner's side, so the weapon's hitboxes
            // affect the opposing team: PlayerDeath becomes EnemyDeath for the player, and the
            // reverse for enemies.
            if (holder.CompareTag("Player"))
            {
                if (c.gameObject.layer == LayerMask.NameToLayer("PlayerDeath"))
                {
                    c.gameObject.layer = LayerMask.NameToLayer("EnemyDeath");
                }
            }
            else
            {
                if (c.gameObject.layer == LayerMask.NameToLayer("EnemyDeath"))
                {
                    c.gameObject.layer = LayerMask.NameToLayer("PlayerDeath");
                }
            }
        }
    }

    public void UnequipWeapon(WeaponHolder holder)
    {
        SetOwner(null);
        ToIdle();
        Animator animator = holder.WeaponAnimator;
        if (animator != null)
        {
            int layerIndex = animator.GetLayerIndex(m_animOptions.m_layer);
            if (layerIndex != -1)
            {
                animator.SetLayerWeight(layerIndex, 0);
            }
            else if (layerIndex == -1 && m_animOptions.m_layer != string.Empty)
            {
                Debug.Log("Unable to find anim layer: " + m_animOptions.m_layer);
            }
        }
    }

    /// <summary>
    /// Drop the weapon in the world.
    /// </summary>
    public void Drop()
    {
        if(m_owner != null)
        {
            // Unequipping clears m_owner, but the local reference to it is read first.
            UnequipWeapon(m_owner);
            // Weapons that cannot be dropped just detach their owner and stay where they are.
            if (!m_dropOptions.m_canDrop)
            {
                m_owner = null;
                return;
            }
            transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform);
            Rigidbody rb = GetComponent<Rigidbody>();
            if(rb == null)
            {
                rb = gameObject.AddComponent<Rigidbody>();
            }
            Collider[] colliders = GetComponentsInChildren<Collider>(true);
            Timeline timeline = GetComponent<Timeline>();
            if(colliders.Length > 0)
            {
                foreach(Collider c in colliders)
                {
                    if (m_dropOptions.m_ignoreColliders.Contains(c))
                    {
                        continue;
                    }
                    c.enabled = true;
                    c.sharedMaterial = m_dropOptions.m_physicsMaterial;
                }
            }
            rb.isKinematic = false;
            // A dropped weapon's physics then follows the "Enemies" clock rather than the owner's.
            timeline.globalClockKey = "Enemies";
            timeline.rigidbody.isKinematic = false;
        }
        m_owner = null;
    }
}
