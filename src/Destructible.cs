/*
 * Keeps the health of a breakable object and turns trigger and collision contacts into damage,
 * based on the other collider's tag and on several layer masks. Incoming contacts, whether from
 * Unity callbacks or the CollisionReceiver methods, all go through OnTriggerEnter, which works out
 * the damage and calls TakeDamage. TakeDamage lowers m_health, steps through the staged damage
 * meshes, and on a lethal hit starts one dying coroutine that ends in DestroyInternal, which
 * either hands the object to the fragment controller or destroys the GameObject. PreCollisionTest
 * repeats the damage calculation without side effects and briefly turns the main collider into a
 * trigger when a contact would be lethal. Start must run first, because it sets the initial
 * health, the current damage stage, the start colours and the fragment start mesh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class Destructible : MonoBehaviour, CollisionReceiver, IRestOnLevelLeave
{
	/// <summary>
	/// Unity's inspector cannot serialize a generic UnityEvent&lt;T&gt; directly, so each one needs
	/// a concrete subclass.
	/// </summary>
	[Serializable]
	public class CollisionEvent : UnityEvent<Collider> {}
	[Serializable]
	public class AddForceEvent : UnityEvent<Vector3> {}
	
	/// <summary>
	/// One visual stage of damage. Stages are walked in array order, so they should be sorted by
	/// falling threshold. For example, thresholds [20, 0] with 32 health show stage 0 until health
	/// drops to 20 or below. The last entry also serves as the fragment controller's start mesh.
	/// </summary>
	[Serializable]
	public class DamageMesh
	{
		[Tooltip("Mesh to display for a given damage level.")]
		public MeshRenderer mesh;
		[Tooltip("Display this mesh while the object has more than this amount of health.")]
		public int damageThreshold;
		public UnityEvent m_stateEnter = new UnityEvent();
	}
	
	/// <summary>
	/// Serialized together with m_initialised, so a saved health value survives and Start only
	/// resets it to m_maxHealth the first time.
	/// </summary>
	[HideInInspector, SerializeField]
	private int m_health = 0;
	[SerializeField]
	private int m_maxHealth = 32;

	// Scoring
	[SerializeField]
	private int m_damageScore = 10;
	
	public int Health { get { return m_health; } }
	[HideInInspector, SerializeField]
	private bool m_initialised;
	/// <summary>
	/// Holds one colour per shared material, captured in Start. TakeDamage indexes it by material
	/// index, so the renderer's material count must not change afterwards.
	/// </summary>
	private Color[] m_startColor;
	[SerializeField]
	private bool m_flameRetardant = true;
	[SerializeField]
	private bool m_colourize;
	[SerializeField]
	private LayerMask m_ignoreLayers;
	[SerializeField]
	private Collider m_mainCollider;
	[SerializeField]
	private Color m_targetColor = Color.red;
	[SerializeField]
	private float m_teleportExplosionForce = 5;
	[SerializeField]
	private float m_teleportExplosionLift = 0.1f;
	[SerializeField]
	private float m_walkThroughExplosionForce = 5;
	[SerializeField]
	private float m_walkThroughExplosionLift = 0.1f;
	[SerializeField]
	private LayerMask m_noDamageLayers = 0;
	[SerializeField]
	private UnityEvent m_onDestroy = new UnityEvent();
	[SerializeField]
	private UnityEvent m_onBulletHit = new UnityEvent();
	[SerializeField]
	private CollisionEvent m_onHitWithSender = new CollisionEvent();
	[SerializeField]
	private UnityEvent m_onFrag = new UnityEvent();
	[SerializeField, FormerlySerializedAs("m_addForce")]
	private AddForceEvent m_onDestroyWithForce = new AddForceEvent();
	[SerializeField]
	private bool m_canBreak = true;
	[SerializeField]
	private float m_rootForceScale = 1;
	/// <summary>
	/// DestroyInternal can run more than once (from Explosion and again from the dying coroutine).
	/// This counter makes the destroy events fire only on the first run, while the damage stat
	/// still rises on every run.
	/// </summary>
	private int m_onDestroyCalledCount;
	private MeshRenderer m_meshRenderer;
	/// <summary>
	/// Non-null from the moment a lethal hit starts the dying coroutine. The coroutine never clears
	/// it, so later lethal hits cannot start a second death unless UnDie or StopDying reset it.
	/// </summary>
	private IEnumerator m_dyingHandle;
	private IEnumerator m_takeDamageHandle;
	/// <summary>
	/// Points to the pending trigger-restore coroutine, so a repeated lethal pre-check can stop it
	/// and restart the 0.2 second window.
	/// </summary>
	private IEnumerator m_preCollisionHandle;
	[SerializeField]
	private DamageMesh[] m_damageMeshes;
	/// <summary>
	/// Its Current is the stage being shown. It becomes null once every stage is passed, or when
	/// the object starts out dead.
	/// </summary>
	private IEnumerator<DamageMesh> m_currentDamageMesh;
	public ReadOnlyCollection<DamageMesh> DamageMeshes { get { return Array.AsReadOnly(m_damageMeshes); } }
	[SerializeField]
	private FraggedController m_fragmentable;
	[SerializeField, Tooltip("Will only trigger when colliding with this mask.")]
	private LayerMask m_maxDamageLayers;
	[SerializeField]
	private RandomRange m_teleportShake = new RandomRange(0, 0.075f);
	[SerializeField]
	private RandomRange m_teleportRumble = new RandomRange(0.1f, 0.2f);
	[SerializeField]
	private LayerMask m_dontFragLayers;
	[SerializeField]
	private bool m_dontFragIgnoreDebris;
	/// <summary>
	/// Recomputed from the killing source on each lethal hit in TakeDamage, and read later by
	/// DestroyInternal.
	/// </summary>
	private bool m_dontFrag;
	[SerializeField]
	private bool m_noDamageFromDebris;
	[SerializeField]
	private float m_deathDelay;
	[SerializeField]
	private bool m_dontDestroy;
	[SerializeField]
	private bool m_addForceToRoot;
	
	public LayerMask MaxDamageLayers { get { return m_maxDamageLayers; } }
	public bool DontDestroy { get { return m_dontDestroy; } set { m_dontDestroy = value; } }
	public Collider Collider { get { return m_mainCollider; } set { m_mainCollider = value; } }
	
	private void Awake()
	{
		// Falls back to the collider on the same GameObject. Almost every method dereferences
		// m_mainCollider.
		if(m_mainCollider == null)
		{
			m_mainCollider = GetComponent<Collider>();
		}
	}
	
	private void Start()
	{
		// Saved state with m_initialised already true keeps its saved health.
		if(!m_initialised)
		{
			m_health = m_maxHealth;
			m_initialised = true;
		}
		
		if(m_mainCollider.attachedRigidbody != null)
		{
			// Bodies moving slower than 1 unit per second are put to sleep at start.
			if(m_mainCollider.attachedRigidbody.velocity.magnitude < 1)
			{
				m_mainCollider.attachedRigidbody.Sleep();
			}
		}
		
		if(m_damageMeshes != null && m_damageMeshes.Length > 0)
		{
			// When alive, or when kept after death, only the first stage is shown. If the starting
			// health is already below its threshold, CorrectDamageMesh advances the stage. For
			// example, a saved health of 15 with thresholds [20, 0] ends on stage 1.
			if(m_health > 0 || m_dontDestroy)
			{
				for(var i = 1; i < m_damageMeshes.Length; i++)
				{
					m_damageMeshes[i].mesh.gameObject.SetActive(false);
				}
				m_currentDamageMesh = ((IEnumerable<DamageMesh>)m_damageMeshes).GetEnumerator();
				m_currentDamageMesh.MoveNext();
				m_meshRenderer = m_currentDamageMesh.Current.mesh;
				m_meshRenderer.gameObject.SetActive(true);
				if(m_health < m_currentDamageMesh.Current.damageThreshold)
				{
					CorrectDamageMesh();
				}
				// CorrectDamageMesh nulls the enumerator when it runs past the last stage.
				if(m_currentDamageMesh != null)
				{
					m_currentDamageMesh.Current.m_stateEnter.Invoke();
				}
			}
			else
			{
				// A dead, destroyable object shows none of its stages.
				for(var i = 0; i < m_damageMeshes.Length; i++)
				{
					m_damageMeshes[i].mesh.gameObject.SetActive(false);
				}
				m_currentDamageMesh = null;
				m_meshRenderer = null;
			}
		}
		else
		{
			m_meshRenderer = GetComponent<MeshRenderer>();
		}
		if(m_colourize && m_meshRenderer != null)
		{
			// Copies colours from shared materials so TakeDamage has the undamaged colour to blend
			// back from.
			m_startColor = new Color[m_meshRenderer.sharedMaterials.Length];
			for(var i = 0; i < m_meshRenderer.sharedMaterials.Length; i++)
			{
				m_startColor[i] = m_meshRenderer.sharedMaterials[i].color;
			}
		}

		if(m_fragmentable != null)
		{
			// The fragment controller starts from the last stage's transform and stays disabled
			// until DestroyInternal enables it. This requires at least one damage mesh whenever a
			// fragment controller is assigned.
			m_fragmentable.startMesh = m_damageMeshes[m_damageMeshes.Length - 1].mesh.transform;
			m_fragmentable.enabled = false;
		}
	}

	/// <summary>
	/// Predicts the damage of an upcoming contact the same way OnTriggerEnter does, but fires no
	/// events and sends no hit notices. If the contact would bring health to zero or below, the
	/// main collider becomes a trigger for 0.2 seconds.
	/// </summary>
	public void PreCollisionTest(Collider other)
	{
		if(!m_canBreak)
		{
			return;
		}
		
		if(m_health <= 0 && !m_dontDestroy)
		{
			return;
		}

		int damage = 0;
		// Each layer test checks the other object's bit in a mask. For example, layer 8 is bit
		// value 256.
		if((m_ignoreLayers & (1 << other.gameObject.layer)) != 0)
		{
			return;
		}
		// A no-damage layer skips every damage source here, including max-damage layers.
		if((m_noDamageLayers & (1 << other.gameObject.layer)) == 0)
		{
			if(other.CompareTag("Bullet"))
			{
				var bullet = other.gameObject.GetComponent<Bullet>();
				if(bullet != null)
				{
					if(m_flameRetardant)
					{
						if(!bullet.IsFlame)
						{
							damage = bullet.m_damage;
						}
					}
					else
					{
						damage = bullet.m_damage;
					}
				}
			}
			else if(other.CompareTag("Debris"))
			{
				var debris = other.GetComponent<Debris>();
				if(debris != null && debris.CanDamage)
				{
					if((debris.DestructibleLayers.value & (1 << gameObject.layer)) != 0 && !m_noDamageFromDebris)
					{
						damage = Mathf.CeilToInt(debris.Damage);
					}
				}
			}
			else if(other.CompareTag("Weapon"))
			{
				var weapon = other.gameObject.GetComponent<WeaponBase>();
				if(weapon == null && other.transform.parent != null)
				{
					weapon = other.transform.parent.gameObject.GetComponent<WeaponBase>();
				}
				if(weapon != null)
				{
					damage = weapon.Damage;
				}
			}
			else if(other.tag == "Explosion")
			{
				var explosion = other.GetComponent<ExplosionOnTouch>();
				var closestPoint = m_mainCollider.ClosestPointOnBounds(other.transform.position);
				var distance = (other.transform.position - closestPoint).magnitude;
				var complement = 1.0f - distance/explosion.Radius;
				damage = Mathf.RoundToInt(explosion.GetDamage(gameObject.layer) * complement);
			}
			else if(other.CompareTag("Shockwave"))
			{
				var shockwave = other.GetComponentInParent<Shockwave>();
				damage = shockwave.Damage;
			}
			else if(other.CompareTag("Hazard"))
			{
				var hazard = other.GetComponent<Hazard>();
				if(hazard == null && other.transform.parent != null)
				{
					hazard = other.transform.parent.gameObject.GetComponent<Hazard>();
				}
				if(hazard != null && hazard.DamagesLayer(gameObject.layer))
				{
					damage = hazard.Damage;
				}
			}
			else if(other.CompareTag("Enemy"))
			{
				if(other.gameObject.layer == LayerMask.NameToLayer("DeadEnemy"))
				{
					var enemy = other.GetComponentInParent<Enemy>();
					if(enemy != null && !enemy.RagdollHasHitWall(gameObject) && enemy.RagdolCanHitWall)
					{
						damage = Mathf.FloorToInt(enemy.RagdollWallDamage);
					}
				}
			}
			// A max-damage layer replaces the computed damage with the current health, so the hit
			// is always lethal.
			if((m_maxDamageLayers.value & (1 << other.gameObject.layer)) != 0)
			{
				damage = m_health;
			}
		}
		// When zero damage meets zero health on a kept object, 0 - 0 <= 0 holds, so the trigger
		// window still opens.
		if(m_health - damage <= 0)
		{
			if(m_health > 0 || m_dontDestroy)
			{
				// Stopping the old coroutine keeps an earlier timer from turning the trigger off
				// before the new window ends.
				if(m_preCollisionHandle != null)
				{
					StopCoroutine(m_preCollisionHandle);
				}
				m_mainCollider.isTrigger = true;
				m_preCollisionHandle = PreCollisionComplete(0.2f);
				StartCoroutine(m_preCollisionHandle);
			}
		}
	}

	/// <summary>
	/// Waits, then returns the collider to solid and clears the handle so the next lethal pre-check
	/// starts fresh.
	/// </summary>
	private IEnumerator PreCollisionComplete(float time)
	{
		yield return new WaitForSeconds(time);
		m_mainCollider.isTrigger = false;
		m_preCollisionHandle = null;
	}

	private void OnDrawGizmos()
	{
		if(m_mainCollider != null && m_mainCollider.enabled)
		{
			// Draws a red sphere while the main collider is a trigger, which makes the
			// pre-collision window visible in the editor.
			if(m_mainCollider.isTrigger)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(m_mainCollider.bounds.center, 0.25f);
			}
		}
	}

	/// <summary>
	/// Damage, death effect, push direction and impulse are chosen from the other collider's tag.
	/// Tags not listed here return early with no effect.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		if(m_health <= 0 && !m_dontDestroy)
		{
			return;
		}
		int damage = 0;
		
		var damageDirVec = Vector3.zero;
		var impulse = 0f;
		DeathEffectType deathEffect = null;
		
		if((m_ignoreLayers & (1 << other.gameObject.layer)) == 0)
		{
			if(other.CompareTag("Bullet"))
			{
				var bullet = other.gameObject.GetComponent<Bullet>();
				if(bullet != null)
				{
					// A flame bullet against a flame-retardant object fires no events and deals no
					// damage, but the bullet is still notified and its death effect is kept.
					if(m_flameRetardant)
					{
						if(!bullet.IsFlame)
						{
							m_onBulletHit.Invoke();
							m_onHitWithSender.Invoke(other);
							damage = bullet.m_damage;
						}
					}
					else
					{
						m_onBulletHit.Invoke();
						m_onHitWithSender.Invoke(other);
						damage = bullet.m_damage;
					}
					bullet.NotifyHit(gameObject, m_mainCollider);
					
					deathEffect = bullet.DeathEffect;
				}
				else
				{
					Debug.Log("Something tagged as bullet wasn't a bullet!");
				}
			}
			else if(other.CompareTag("Debris"))
			{
				var debris = other.GetComponent<Debris>();
				if(debris != null && debris.enabled && debris.CanDamage)
				{
					if((debris.DestructibleLayers.value & (1 << gameObject.layer)) != 0)
					{
						if(!m_noDamageFromDebris)
						{
							damage = Mathf.CeilToInt(debris.Damage);
						}
						debris.NotifyHit(gameObject, m_mainCollider);
						
						deathEffect = debris.GetComponent<DeathEffectType>();
					}
				}
			}
			else if(other.CompareTag("Weapon"))
			{
				m_onBulletHit.Invoke();
				m_onHitWithSender.Invoke(other);
				
				var weapon = other.gameObject.GetComponent<WeaponBase>();
				if(weapon == null && other.transform.parent != null)
				{
					weapon = other.transform.parent.gameObject.GetComponent<WeaponBase>();
				}
				if(weapon != null)
				{
					damage = weapon.Damage;
					weapon.NotifyHit(gameObject, m_mainCollider);
					
					deathEffect = weapon.GetComponent<DeathEffectType>();
				}
			}
			else if(other.CompareTag("Explosion"))
			{
				// Damage falls off linearly from the explosion. For example, with radius 4 and a
				// closest point 1 away, the complement is 0.75, so 20 base damage becomes 15.
				// Beyond the radius the result is negative, and TakeDamage ignores any damage that
				// is not positive.
				var explosion = other.GetComponent<ExplosionOnTouch>();
				var closestPoint = m_mainCollider.ClosestPointOnBounds(other.transform.position);
				var distance = (other.transform.position - closestPoint).magnitude;
				var complement = 1.0f - distance/explosion.Radius;
				damage = Mathf.RoundToInt(explosion.GetDamage(gameObject.layer) * complement);
				
				deathEffect = explosion.GetComponent<DeathEffectType>();
				
				damageDirVec = closestPoint - other.transform.position;
				impulse = explosion.ImpulseForce;
			}
			else if(other.CompareTag("Shockwave"))
			{
				var shockwave = other.GetComponentInParent<Shockwave>();
				damage = shockwave.Damage;
				// The shockwave's force at the object's centre gives both the push direction and,
				// through its length, the impulse.
				damageDirVec = shockwave.ForceAt(m_mainCollider.bounds.center);
				impulse = damageDirVec.magnitude;
				
				deathEffect = shockwave.GetComponent<DeathEffectType>();
			}
			else if(other.CompareTag("Hazard"))
			{
				var hazard = other.GetComponentInParent<Hazard>();
				if(hazard != null)
				{
					deathEffect = hazard.GetComponent<DeathEffectType>();
					
					if(hazard.DamagesLayer(gameObject.layer))
					{
						damage = hazard.Damage;
					}

					hazard.NotifyHit(gameObject, m_mainCollider, other);
				}


				
			}
			else if(other.CompareTag("Enemy") && other.gameObject.layer == LayerMask.NameToLayer("DeadEnemy"))
			{
				var enemy = other.GetComponentInParent<Enemy>();
				if(enemy != null && !enemy.RagdollHasHitWall(gameObject) && enemy.RagdolCanHitWall)
				{
					damage = Mathf.FloorToInt(enemy.RagdollWallDamage);
					enemy.RagdollHitWall(gameObject);
				}
				
				if(m_health - damage <= 0)
				{
					enemy.RagdollWallDamageScale *= .25f;
				}

				damageDirVec = enemy.RagdollVelocity.normalized;
				impulse = enemy.RagdollWallFragmentForce;
			}
			else
			{
				return;
			}
			// Trigger damage zone
			if((m_maxDamageLayers.value & (1 << other.gameObject.layer)) != 0)
			{
				damage = m_health;
			}
			else if((m_noDamageLayers.value & (1 << other.gameObject.layer)) != 0)
			{
				damage = 0;
			}
			
			// A lethal hit that carries a Burn effect on a burnable object sets it alight and
			// delays death by the burn time instead of the normal death delay.
			if(m_health > 0 && m_health - damage <= 0 && deathEffect != null && deathEffect.DeathType == DeathEffectType.DeathEffect.Burn && CanBurn())
			{
				var burnable = gameObject.GetComponent<Burnable>();
				if(burnable != null)
				{
					burnable.Burn();
					TakeDamage(other, damage, damageDirVec, impulse, burnable.BurnDeathDelay);
					return;
				}
			}
			
			// A kept object at zero health gets past the first check, so events and hit notices
			// still fire, but it takes no further damage.
			if(m_health > 0)
			{
				TakeDamage(other, damage, damageDirVec, impulse);
			}
		}
	}
	
	/// <summary>
	/// Kills by dealing the full current health, with the burn delay. Nothing happens without a
	/// Burnable.
	/// </summary>
	public void Burn()
	{
		if(m_health <= 0)
		{
			return;
		}

		var burnable = gameObject.GetComponent<Burnable>();
		if(burnable != null)
		{
			burnable.Burn();
			TakeDamage(m_mainCollider, m_health, Vector3.zero, 0, burnable.BurnDeathDelay);
		}
	}

	public void TakeMaxDamageDelayed(Collider damageSource, Vector3 offset, float delay, DeathEffectType.DeathEffect deathEffect = DeathEffectType.DeathEffect.Default)
	{
		StartCoroutine(TakeMaxDamageDelayedInternal(damageSource, offset, delay, deathEffect));
	}
	
	/// <summary>
	/// The burn path waits for the burn delay. Other effects explode at once at the source position
	/// plus the offset, with radius 3. In both cases the remaining health is dealt afterwards, and
	/// that passes a zero delay, so m_deathDelay applies.
	/// </summary>
	private IEnumerator TakeMaxDamageDelayedInternal(Collider damageSource, Vector3 offset, float delay, DeathEffectType.DeathEffect deathEffect)
	{
		yield return new WaitForSeconds(delay);
		if(deathEffect == DeathEffectType.DeathEffect.Burn)
		{
			var burnable = gameObject.GetComponent<Burnable>();
			if(burnable != null)
			{
				burnable.Burn();
				yield return new WaitForSeconds(burnable.BurnDeathDelay);
			}
		}
		else
		{
			Explosion(damageSource.transform.position+offset, 3, m_walkThroughExplosionForce, m_walkThroughExplosionLift);
		}
		TakeDamage(damageSource, m_health);
	}
	
	/// <summary>
	/// Only objects that are not flame-retardant and have a Burnable can burn.
	/// </summary>
	public bool CanBurn()
	{
		return !m_flameRetardant && gameObject.GetComponent<Burnable>() != null;
	}
	
	public void TakeMaxDamage(Collider damageSource)
	{
		// With no death delay the explosion and the kill happen now. Otherwise both wait, through
		// the delayed path, using the default effect.
		if(m_deathDelay == 0)
		{
			Explosion(damageSource.transform.position, 3, m_walkThroughExplosionForce, m_walkThroughExplosionLift);
			TakeDamage(damageSource, m_health);
		}
		else
		{
			TakeMaxDamageDelayed(damageSource, Vector3.zero, m_deathDelay);
		}
	}

	/// <summary>
	/// Zero direction and force make TakeDamage push from the impact point toward the centre with
	/// force 1. A zero delay makes it use m_deathDelay.
	/// </summary>
	public void TakeDamage(Collider damageSource, int damage)
	{
		TakeDamage(damageSource, damage, Vector3.zero, 0, 0);
	}

	/// <summary>
	/// Advances through the stages while health is at or below the current threshold, hiding each
	/// one it passes. For example, thresholds [20, 10, 0] with health falling to 5 end on the
	/// threshold-0 stage. At 0 health that stage is passed as well and the enumerator becomes null.
	/// Kept objects still show their last stage.
	/// </summary>
	private void CorrectDamageMesh()
	{
		while(m_currentDamageMesh != null && m_health <= m_currentDamageMesh.Current.damageThreshold)
		{
			if (!m_dontDestroy)
			{
				m_meshRenderer.gameObject.SetActive(false);
			}
			if(m_currentDamageMesh.MoveNext())
			{
				if (m_currentDamageMesh != null)
				{
					var oldMeshRenderer = m_meshRenderer;
					m_meshRenderer = m_currentDamageMesh.Current.mesh;
					m_meshRenderer.gameObject.SetActive(true);
					// For objects with a threshold of zero or below, deactivate immediately.
					if (m_dontDestroy || (m_health <= 0 && m_currentDamageMesh.Current.damageThreshold <= 0))
					{
						oldMeshRenderer.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				m_currentDamageMesh = null;
				break;
			}
		}
	}
	
	public void TakeDamage(Collider damageSource, int damage, Vector3 direction, float force, float delay = 0)
	{
		// A disabled component takes no damage at all.
		if(!enabled)
		{
			return;
		}

		if(damage > 0)
		{
			m_health -= damage;
			var old = m_meshRenderer;
			CorrectDamageMesh();
			// The state-enter event fires only when the stage changed and the object is still
			// alive.
			if(m_meshRenderer != old && m_health > 0)
			{
				m_currentDamageMesh.Current.m_stateEnter.Invoke();
			}
		}
		// A lethal hit starts death only once, because the handle stays set.
		if(m_health <= 0 && m_dyingHandle == null)
		{
			// An ImpactForceOverride on the source replaces any given direction and force.
			var impactOverride = damageSource.GetComponent<ImpactForceOverride>();
			var impactPos = m_mainCollider.ClosestPointOnBounds(damageSource.bounds.center);
			
			if(impactOverride != null)
			{
				direction = impactOverride.Direction;
				force = impactOverride.Power;
			}
			else if(direction == Vector3.zero && force == 0)
			{
				direction = m_mainCollider.bounds.center - impactPos;
				force = 1;
			}
			m_dontFrag = false;
			// Sources on no-frag layers remove the object without breaking it into fragments. With
			// m_dontFragIgnoreDebris set, debris fragments it anyway.
			if((m_dontFragLayers.value & (1 << damageSource.gameObject.layer)) != 0)
			{
				m_dontFrag = true;
			}
			if(m_dontFragIgnoreDebris && damageSource.CompareTag("Debris"))
			{
				m_dontFrag = false;
			}
			// A zero delay means "use the default", so a caller cannot skip m_deathDelay by
			// passing 0.
			if(delay == 0)
			{
				delay = m_deathDelay;
			}
			m_dyingHandle = CoDestroyInternal(impactPos, direction, force, delay);
			StartCoroutine(m_dyingHandle);
		}
		if(m_colourize && m_meshRenderer != null)
		{
			for(var i = 0; i < m_meshRenderer.materials.Length; i++)
			{
				// The colour blends from the target colour toward the start colour by the fraction
				// of health left. For example, 8/32 gives 0.25, which is 75% target colour.
				// Color.Lerp clamps negative health to the full target. Reading the materials
				// property gives this renderer its own material copies.
				var lerpedColor = Color.Lerp(m_targetColor, m_startColor[i], (float)m_health/m_maxHealth);
				m_meshRenderer.materials[i].color = lerpedColor;
			}
		}
	}

	/// <summary>
	/// Breaks the object apart, then sets health to zero directly, without going through
	/// TakeDamage. No dying coroutine, stage change or colour update follows. Camera shake happens
	/// only when the shake minimum is positive.
	/// </summary>
	internal void TeleportExplosion(Vector3 position, float radius)
	{
		Explosion(position, radius, m_teleportExplosionForce, m_teleportExplosionLift);
		m_health = 0;
		if(m_teleportShake.Min > 0)
		{
			Singleton<Game>.Instance.Camera.Shake(m_teleportShake.Min, m_teleportShake.Max, 0.1f, UnityEngine.Random.Range(m_teleportRumble.Min, m_teleportRumble.Max), false);
		}
	}

	/// <summary>
	/// Acts only on living objects. It destroys the object at once at its own position, pointing up
	/// with zero force, then pushes the fragments. Health is left unchanged.
	/// </summary>
	internal void Explosion(Vector3 position, float radius, float force, float lift)
	{
		if(m_health > 0)
		{
			DestroyInternal(transform.position, Vector3.up, 0);
			if(m_fragmentable != null)
			{
				m_fragmentable.ApplyExplosionToFrags(position, radius, force, lift);
			}
		}
	}
	
	private void DestroyInternal(Vector3 impactPos, Vector3 direction, float force)
	{
		// The collision centre is updated before FragAll uses it.
		if(m_fragmentable != null)
		{
			m_fragmentable.UpdateCollisionCenter();
		}
		if(m_onDestroyCalledCount == 0)
		{
			m_onDestroy.Invoke();
		}
		if (!m_dontDestroy && m_meshRenderer != null)
		{
			m_meshRenderer.gameObject.SetActive(false);
		}
		// With a no-frag source, or no fragment controller, the GameObject is destroyed unless
		// m_dontDestroy is set.
		if(m_fragmentable != null && !m_dontFrag)
		{
			m_fragmentable.enabled = true;
			m_fragmentable.FragAll(impactPos, direction, force);
			m_onFrag.Invoke();
		}
		else if (!m_dontDestroy)
		{
			Destroy(gameObject);
		}

		if(m_addForceToRoot)
		{
			AddForce(impactPos, direction, force);
		}
		if(m_onDestroyCalledCount == 0)
		{
			m_onDestroyWithForce.Invoke(direction * force);
		}
		// The stat rises on every call, unlike the events above.
		Singleton<StatsManager>.Instance.GetStat("LevelDamage").IncreaseStat( m_damageScore );
		m_onDestroyCalledCount++;
	}
	
	private IEnumerator CoDestroyInternal(Vector3 impactPos, Vector3 direction, float force, float delay)
	{
		yield return new WaitForSeconds(delay);
		DestroyInternal(impactPos, direction, force);
	}

	private void OnCollisionEnter(Collision collision)
	{
		OnTriggerEnter(collision.collider);
	}
	
	/// <summary>
	/// A zero direction does nothing. The body is first moved by a quarter of the raw direction,
	/// even when kinematic, so longer directions move it further: a length of 2 moves it 0.5. Only
	/// non-kinematic bodies also get an impulse.
	/// </summary>
	public void AddForce(Vector3 impactPos, Vector3 direction, float force)
	{
		if(direction.magnitude <= 0)
		{
			return;
		}
		
		var rigidBody = gameObject.GetComponent<Rigidbody>();
		if(rigidBody != null)
		{
			rigidBody.MovePosition(rigidBody.transform.position + direction*0.25f);
		}
		if(rigidBody != null && m_mainCollider != null && !rigidBody.isKinematic)
		{
			direction = direction.normalized * force * m_rootForceScale;
			rigidBody.AddForce(direction, ForceMode.Impulse);
		}
	}

	/// <summary>
	/// Clears the handle without stopping the coroutine, so a pending death still happens, but a
	/// later lethal hit can start another.
	/// </summary>
	public void UnDie()
	{
		m_dyingHandle = null;
	}
	
	public void StopDying()
	{
		if(m_dyingHandle != null)
		{
			StopCoroutine(m_dyingHandle);
			m_dyingHandle = null;
		}
	}
	
	public void SetToRest()
	{
		if(m_fragmentable != null)
		{
			m_fragmentable.SetToRest();
		}
	}

	/// <summary>
	/// Predicts whether a weapon hit would kill. A no-damage layer wins over a max-damage layer,
	/// which is the reverse of OnTriggerEnter. Health 10 against damage 10 gives true.
	/// </summary>
	internal bool WillDieFromDamage(WeaponBase weapon)
	{
		if((m_noDamageLayers.value & (1 << weapon.gameObject.layer)) != 0)
		{
			return false;
		}
		if((MaxDamageLayers.value & (1 << weapon.gameObject.layer)) != 0)
		{
			return true;
		}
		if(DontDestroy)
		{
			return false;
		}
		if(Health <= weapon.Damage)
		{
			return true;
		}
		return false;
	}

    public void OnTriggerReceived(CollisionAction action, Collider collider, Collider other)
    {
		// Only Enter is forwarded, using the foreign collider. Stay and Exit are ignored.
		switch(action)
		{
		case CollisionAction.Enter: OnTriggerEnter(other); break;
		}
    }

    public void OnTrigger2DReceived(CollisionAction action, Collider2D collider, Collider2D other)
    {
    }

    public void OnCollisionReceived(CollisionAction action, Collider collider, Collision collision)
    {
		// Only collision Enter is handled, through the same path as trigger contacts.
		switch(action)
		{
		case CollisionAction.Enter: OnCollisionEnter(collision); break;
		}
    }

    public void OnCollision2DReceived(CollisionAction action, Collider2D collider, Collision2D collision)
    {
    }
}
