/*
 * Bundles a set of primary and secondary weapons with their meshes, animator layer, drop settings
 * and owner events, and moves the whole set between a WeaponHolder and the level. EquipWeaponGroup
 * parents the group to the holder, weights the animator layer, hangs each mesh on a holder bone,
 * picks the Chronos clock for child timelines and equips every weapon. Drop first unequips, then
 * either returns the meshes to the group and yields null, or moves the group into the current
 * level and turns each mesh into a physics object through DropMesh, with an optional pickup and
 * throw. Primary-weapon queries read only the first primary entry.
 */
using UnityEngine;
using UnityEngine.Events;
using Chronos;
using System.Collections.Generic;
using System.Collections.ObjectModel;

[SelectionBase]
public class WeaponGroup : MonoBehaviour
{
	#region Public
	public ReadOnlyCollection<WeaponBase> PrimaryWeapons { get { return m_primaryWeapons.AsReadOnly(); } }
	public ReadOnlyCollection<WeaponBase> SecondaryWeapons { get { return m_secondaryWeapons.AsReadOnly(); } }


	public string DisplayName { get { return m_displayName; } }

	/// <summary>
	/// A group with no primary weapons reports false here, so it never counts as empty for the
	/// delete-if-empty rules below.
	/// </summary>
	public bool PrimaryIsEmpty {  get {
			if (m_primaryWeapons.Count <= 0)
				return false;

			return m_primaryWeapons[0].IsEmpty;
		}
	}

	/// <summary>
	/// Reads and writes the first primary weapon's count; with no primaries the getter gives 0 and
	/// the setter does nothing.
	/// </summary>
	public int PrimaryAttackCount {
		get {
			if (m_primaryWeapons.Count <= 0)
				return 0;

			return m_primaryWeapons[0].AttackCount;
		}

		set {
			if (m_primaryWeapons.Count <= 0)
				return;

			m_primaryWeapons[0].AttackCount = value;
		}
	}

	public int PrimaryAttackLimit {
		get {
			if (m_primaryWeapons.Count <= 0)
				return 0;

			return m_primaryWeapons[0].AttackLimit;
		}
	}

	public bool CanDrop { get { return m_dropOptions.m_canDrop; } }
	public WeaponPickup PickupPrefab { get { return m_dropOptions.m_pickupPrefab; } }
	/// <summary>
	/// Drop itself never reads m_deleteGroup, so this is the only place that flag takes effect.
	/// Example: m_deleteGroup false, m_deleteIfEmpty true and an empty first primary gives true;
	/// with a non-empty primary it gives false.
	/// </summary>
	public bool DropThenDeleteGroup {
		get {
			if (m_dropOptions.m_deleteGroup)
				return true;

			if (m_dropOptions.m_deleteIfEmpty && PrimaryIsEmpty)
				return true;

			return false;
		}
	}

	public GameObject Mesh {  get { return m_drawOptions.m_mesh; } }
	#endregion

	#region Unity Events

	public void OnLevelLoaded()
	{

	}

	#endregion

	public void EquipWeaponGroup(WeaponHolder holder)
	{
		// Passing false keeps the group's local values, and the next two lines zero them so the
		// group sits exactly on the holder's origin.
		transform.SetParent(holder.transform, false);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;

		Animator anim = holder.WeaponAnimator;
		if (anim != null)
		{
			// GetLayerIndex gives -1 for an unknown name; an empty layer name is skipped without
			// logging.
			int animLayer = anim.GetLayerIndex(m_animOptions.m_layer);
			if (animLayer != -1)
			{
				anim.SetLayerWeight(animLayer, m_animOptions.m_weight);
			}
			else if (animLayer == -1 && m_animOptions.m_layer != string.Empty)
			{
				Debug.Log("Unable to find anim layer: " + m_animOptions.m_layer);
			}
		}

		if(m_drawOptions.m_mesh != null)
		{
			// Each mesh goes under the bone chosen in its DrawOptions, keeping its own local
			// offset from that bone.
			m_drawOptions.m_mesh.transform.SetParent(holder.WeaponBone(m_drawOptions.m_attachBone), false);
		}

		foreach(DrawOptions opt in m_extraDrawOptions)
		{
			if(opt.m_mesh != null)
				opt.m_mesh.transform.SetParent(holder.WeaponBone(opt.m_attachBone), false);
		}

		// Timelines in a player's group follow the "Player" global clock, all others the "Enemies"
		// clock, so time effects can act on each side separately.
		Timeline[] timelines = gameObject.GetComponentsInChildren<Timeline>();
		foreach(Timeline time in timelines)
		{
			if (holder != null && holder.CompareTag("Player"))
			{
				time.globalClockKey = "Player";
			}
			else
			{
				time.globalClockKey = "Enemies";
			}
		}

		foreach (WeaponBase weapon in m_primaryWeapons)
		{
			weapon.EquipWeapon(holder);
		}

		foreach(WeaponBase weapon in m_secondaryWeapons)
		{
			weapon.EquipWeapon(holder);
		}

		// Fired after every weapon has been equipped.
		m_ownerOptions.m_onHasOwner.Invoke();
	}

	public void UnequipWeaponGroup(WeaponHolder holder)
	{
		Animator anim = holder.WeaponAnimator;
		if (anim != null)
		{
			int animLayer = anim.GetLayerIndex(m_animOptions.m_layer);
			if (animLayer != -1)
			{
				// The layer weight is zeroed on unequip rather than restored to any earlier value.
				anim.SetLayerWeight(animLayer, 0f);
			}
			else if (animLayer == -1 && m_animOptions.m_layer != string.Empty)
			{
				Debug.Log("Unable to find anim layer: " + m_animOptions.m_layer);
			}
		}

		foreach (WeaponBase weapon in m_primaryWeapons)
		{
			weapon.UnequipWeapon(holder);
			// Weapons are put back under the group, but meshes stay on the holder's bones until
			// Drop moves them.
			weapon.transform.SetParent(transform);
		}

		foreach(WeaponBase weapon in m_secondaryWeapons)
		{
			weapon.UnequipWeapon(holder);
			weapon.transform.SetParent(transform);
		}

		m_ownerOptions.m_onNoOwner.Invoke();
	}

	public GameObject Drop(WeaponHolder holder, bool callOnThrow = true)
	{
		// Drops with no extra position or rotation offset.
		return Drop(holder, Vector3.zero, Quaternion.identity, callOnThrow);
	}

	public GameObject Drop(WeaponHolder holder, Vector3 posOffset, Quaternion rotOffset, bool callOnThrow = true)
	{
		if(holder != null)
		{
			// Unequipping first puts the weapons back under the group before anything is detached;
			// with a null holder this step and its owner event are skipped.
			UnequipWeaponGroup(holder);
		}

		if(m_dropOptions.m_canDrop && PrimaryIsEmpty)
		{
			// Fired whenever a droppable group is empty, even if the group is then kept hidden
			// instead of dropped.
			m_dropOptions.m_onDropEmpty.Invoke();
		}

		// Undroppable groups, and empty groups set to delete, keep their meshes under the group at
		// their current world pose and return null instead of a dropped object.
		if(m_dropOptions.m_canDrop == false || (m_dropOptions.m_deleteIfEmpty && PrimaryIsEmpty))
		{
			if (m_drawOptions.m_mesh != null)
				m_drawOptions.m_mesh.transform.SetParent(transform, true);

			foreach (DrawOptions opt in m_extraDrawOptions)
			{
				if (opt.m_mesh != null)
					opt.m_mesh.transform.SetParent(transform, true);
			}

			return null;
		}

		// Fired here as well, so a drop with a null holder still reports that the group has no
		// owner.
		m_ownerOptions.m_onNoOwner.Invoke();

		transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform);

		// Only the main mesh's result is returned; extra meshes are dropped the same way but their
		// results are discarded. A null result means the main mesh was missing or had no
		// colliders.
		GameObject dropped = null;
		if (m_drawOptions.m_mesh != null)
			dropped = DropMesh(m_drawOptions.m_mesh, holder, posOffset, rotOffset, callOnThrow);

		foreach (DrawOptions opt in m_extraDrawOptions)
		{
			if (opt.m_mesh != null)
				DropMesh(opt.m_mesh, holder, posOffset, rotOffset, callOnThrow);
		}

		return dropped;
	}

	/// <summary>
	/// Turns one mesh into a loose physics object in the current level, adding any missing
	/// Rigidbody, Timeline and helper components, setting kinematic state, collider materials, an
	/// optional pickup and an optional throw. Returns null and leaves the mesh where it is if it
	/// has no colliders in its hierarchy.
	/// </summary>
	private GameObject DropMesh(GameObject mesh, WeaponHolder holder, Vector3 posOffset, Quaternion rotOffset, bool callOnThrow = true)
	{
		GameObject dropped = mesh;

		Collider[] colliders = dropped.GetComponentsInChildren<Collider>();
		if (colliders.Length <= 0)
			return null;

		dropped.transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform, true);
		// The offset is added in world space, and the rotation offset is added per Euler component
		// rather than composed as a quaternion.
		dropped.transform.position = posOffset + dropped.transform.position;
		dropped.transform.eulerAngles = rotOffset.eulerAngles + dropped.transform.eulerAngles;

		Rigidbody body = dropped.GetComponent<Rigidbody>();
		if (body == null)
		{
			// Only a newly added body gets continuous collision and interpolation; an existing
			// body keeps its own settings.
			body = dropped.AddComponent<Rigidbody>();

			body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			body.interpolation = RigidbodyInterpolation.Interpolate;
		}

		Timeline time = dropped.GetComponent<Timeline>();
		if (time == null)
		{
			time = dropped.AddComponent<Timeline>();
			time.mode = TimelineMode.Global;
			time.rewindable = false;

			// Called after adding so the timeline's rigidbody wrapper, used below through
			// time.rigidbody, covers this mesh.
			time.CacheComponents();
		}
		time.enabled = true;

		DontGoThroughThings go = dropped.GetComponent<DontGoThroughThings>();
		if(go == null)
		{
			go = dropped.AddComponent<DontGoThroughThings>();
			// The layer mask is set only on a new component; an existing one keeps its mask, but
			// its rigidbody reference is always refreshed.
			go.layerMask = m_dropOptions.m_dontGoThroughLayer;
		}
		go.enabled = true;
		go.myRigidbody = body;

		// The destructible check is added and enabled only when the mesh leaves a holder.
		if(holder != null)
		{
			DestructibleBreakCheck destructChecker = dropped.GetComponent<DestructibleBreakCheck>();
			if(destructChecker == null)
			{
				destructChecker = dropped.AddComponent<DestructibleBreakCheck>();
				destructChecker.layerMask = m_dropOptions.m_destructibleBreakCheckLayer;
			}
			destructChecker.enabled = true;

			destructChecker.myRigidbody = body;
		}

		GoKinematicOnStopMoving goKin = dropped.GetComponent<GoKinematicOnStopMoving>();
		if(goKin != null)
		{
			goKin.enabled = true;
		}

		if (holder != null && holder.CompareTag("Player"))
		{
			time.globalClockKey = "Player";
		}
		else
		{
			time.globalClockKey = "Enemies";
		}

		// Both the body and the timeline's rigidbody wrapper get the same kinematic state so they
		// stay in agreement. NotWhenThrown leaves the body dynamic only when callOnThrow is true;
		// Never and any unlisted value leave it dynamic.
		switch(m_dropOptions.m_kinematicOnDrop)
		{
		case DropKinematicOption.Always:
			{
				body.isKinematic = true;
				time.rigidbody.isKinematic = true;
				break;
			}
		case DropKinematicOption.NotWhenThrown:
			{
				if (callOnThrow == true)
				{
					body.isKinematic = false;
					time.rigidbody.isKinematic = false;
				}
				else
				{
					body.isKinematic = true;
					time.rigidbody.isKinematic = true;
				}

				break;
			}
		case DropKinematicOption.Never:
		default:
			{
				body.isKinematic = false;
				time.rigidbody.isKinematic = false;
				break;
			}
		}

		if(colliders.Length > 0)
		{
			foreach(Collider col in colliders)
			{
				// Colliders on objects holding a FraggedChild are left untouched; every other
				// collider is enabled and given the drop physics material.
				if (col.gameObject.GetComponent<FraggedChild>() != null)
					continue;

				col.enabled = true;
				col.sharedMaterial = m_dropOptions.m_physicsMaterial;
			}
		}

		if(m_dropOptions.m_pickupPrefab != null)
		{
			WeaponPickup dropedPickup = Utils.CreateFromPrefab<WeaponPickup>(m_dropOptions.m_pickupPrefab, string.Empty);

			dropedPickup.transform.SetParent(dropped.transform, false);
			dropedPickup.transform.localPosition = Vector3.zero;
			dropedPickup.transform.localRotation = Quaternion.identity;

			dropedPickup.LinkedGameObject = dropped;
			// The pickup carries the first primary weapon's attack count, so the remaining uses
			// stay with the dropped object; it starts hidden.
			dropedPickup.AttackCountOverride = PrimaryAttackCount;

			dropedPickup.IsVisible = false;
		}

		bool canThrow = true;
		// A dead player's drop is never thrown; it only falls or rests by the kinematic rule
		// above.
		if (holder != null && holder.CompareTag("Player") && Game.Instance.Player.IsDead)
			canThrow = false;

		if (m_dropOptions.m_throwOnDrop && canThrow)
		{
			ImpactForceOverride overrider = dropped.GetComponent<ImpactForceOverride>();
			if(overrider == null)
			{
				overrider = dropped.AddComponent<ImpactForceOverride>();
			}

			Debris debris = dropped.GetComponent<Debris>();
			if(debris == null)
			{
				debris = dropped.AddComponent<Debris>();
			}
			debris.Rigidbody = body;
			// The mass is written through debris.Rigidbody, which is the same body assigned on the
			// line before.
			debris.Rigidbody.mass = m_dropOptions.m_dropMass;
			debris.ImpactOverride = overrider;
			debris.Timeline = time;
			dropped.tag = "Debris";

			// Layer and debris owner follow who dropped it: no holder with the flag set gives the
			// Default layer and disabled debris; a player holder gives the EnemyDeath layer with
			// the player as owner; any other holder gives PlayerDeath with that holder as owner.
			// No holder with the flag cleared leaves layer and debris state unchanged.
			if(holder == null && m_dropOptions.m_setLayerIfNoOwner)
			{
				dropped.layer = LayerMask.NameToLayer("Default");
				debris.Owner = null;
				debris.enabled = false;
			}
			else if (holder != null && holder.CompareTag("Player"))
			{
				dropped.layer = LayerMask.NameToLayer("EnemyDeath");
				debris.Owner = Game.Instance.Player.gameObject;
				debris.enabled = true;
			}
			else if (holder != null)
			{
				dropped.layer = LayerMask.NameToLayer("PlayerDeath");
				debris.Owner = holder.gameObject;
				debris.enabled = true;
			}
			// The debris' main collider is moved to the same layer as the dropped object.
			debris.MainCollider.gameObject.layer = dropped.layer;

			if(holder != null)
			{
				// The component's own gravity is turned off and gravity is set on the timeline
				// wrapper instead, taken from m_throwHasGravity, before the holder launches the
				// body.
				time.rigidbody.component.useGravity = false;
				time.rigidbody.useGravity = m_dropOptions.m_throwHasGravity;

				WeaponHolder.ThrowOptions throwOpt = new WeaponHolder.ThrowOptions();
				throwOpt.body = time.rigidbody;
				throwOpt.speed = m_dropOptions.m_throwSpeed;
				throwOpt.setThrowAngle = m_dropOptions.m_overrideThrowRot;
				throwOpt.throwAngleMod = m_dropOptions.m_throwRotModifier;
				throwOpt.throwSpin = m_dropOptions.m_throwSpinSpeed;
				throwOpt.reposition = m_dropOptions.m_allowReposition;
				throwOpt.ignoreWallColliders = m_dropOptions.m_ignoreWallColliders;
				holder.WeaponThrow(throwOpt);
			}

			// onThrow fires only for a throw that actually happened and only when callOnThrow is
			// true.
			if (callOnThrow)
			{
				m_dropOptions.m_onThrow.Invoke();
			}
		}

		return dropped;
	}

	#region Internal
	/// <summary>
	/// Pairs a mesh with the holder bone it is attached to while equipped.
	/// </summary>
	[System.Serializable]
	public class DrawOptions
	{
		public GameObject m_mesh;
		public WeaponBase.WeaponBone m_attachBone;
	}

	[System.Serializable]
	public class AnimatorOptions
	{
		public string	m_layer;
		/// <summary>
		/// Layer weight applied on equip; unequip always sets it to 0.
		/// </summary>
		[Range(0.0f, 1.0f)]public float m_weight;
		public WeaponBase.WeaponBone m_attachBone;
		public bool m_useIK = true;
	}

	/// <summary>
	/// Inspector settings read by Drop, DropMesh and DropThenDeleteGroup.
	/// </summary>
	[System.Serializable]
	public class DropOptions
	{
		public bool m_canDrop = true;
		/// <summary>
		/// Read only by DropThenDeleteGroup.
		/// </summary>
		public bool m_deleteGroup = true;
		public bool m_deleteIfEmpty = true;
		public bool m_throwOnDrop;
		public float m_throwSpeed = 10f;
		public bool m_throwHasGravity = true;
		public float m_dropMass = 1f;
		public DropKinematicOption m_kinematicOnDrop;
		public Vector3 m_throwRotModifier = Vector3.zero;
		public bool m_overrideThrowRot;
		public float m_throwSpinSpeed;
		public bool m_setLayerIfNoOwner = true;
		public PhysicMaterial m_physicsMaterial;
		public WeaponPickup m_pickupPrefab;
		public LayerMask m_dontGoThroughLayer;
		public LayerMask m_destructibleBreakCheckLayer;
		public bool m_allowReposition;
		public Collider[] m_ignoreWallColliders;

		
		public UnityEvent m_onDropEmpty = new UnityEvent();
		public UnityEvent m_onThrow = new UnityEvent();
	}

	/// <summary>
	/// Events fired when the group gains or loses an owner.
	/// </summary>
	[System.Serializable]
	public class OwnerOptions
	{
		public UnityEvent m_onHasOwner = new UnityEvent();
		public UnityEvent m_onNoOwner = new UnityEvent();
	}

	#region Private
	[SerializeField]
	private DrawOptions		m_drawOptions;
	[SerializeField]
	private DrawOptions[]	m_extraDrawOptions;
	[SerializeField]
	protected AnimatorOptions	m_animOptions;
	[SerializeField]
	private DropOptions		m_dropOptions;
	[SerializeField]
	private OwnerOptions	m_ownerOptions;
	/// <summary>
	/// Values serialized under the name m_weaponName are still loaded into this field.
	/// </summary>
	[DialogKey]
	[UnityEngine.Serialization.FormerlySerializedAs("m_weaponName")]
	[SerializeField]
	private string			m_displayName;
	/// <summary>
	/// Index 0 is the weapon that PrimaryIsEmpty, PrimaryAttackCount and PrimaryAttackLimit read.
	/// </summary>
	[SerializeField]
	private List<WeaponBase> m_primaryWeapons;
	[SerializeField]
	private List<WeaponBase> m_secondaryWeapons;

	#endregion
	#endregion

	/// <summary>
	/// Never is the first member, so it is the value a new DropOptions starts with.
	/// </summary>
	public enum DropKinematicOption
	{
		Never,
		Always,
		NotWhenThrown,
	}

}
