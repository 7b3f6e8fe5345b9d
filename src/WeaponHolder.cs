/*
 * Abstract contract for anything that carries a weapon group: its timeline, hit notification, last
 * used weapon, animator, bones and how it throws a dropped weapon.
 */
using UnityEngine;
using Chronos;

public abstract class WeaponHolder : MonoBehaviour
{
	/// <summary>
	/// Filled from a group's drop settings in WeaponGroup.DropMesh and passed to WeaponThrow.
	/// </summary>
	public class ThrowOptions
	{
		public RigidbodyTimeline3D		body;
		public float					speed;
		public bool						setThrowAngle;
		public Vector3					throwAngleMod;
		public float					throwSpin;

		public bool						reposition;
		public Collider[]				ignoreWallColliders;
	}

	public abstract Timeline TimeLine { get; }
	public abstract void NotifyHit(WeaponBase weapon, GameObject struck);



	public abstract WeaponBase LastActiveWeapon { get; }
	public abstract Animator WeaponAnimator { get; }
	public abstract Transform WeaponBone(WeaponBase.WeaponBone bone);
	public abstract void WeaponThrow(ThrowOptions throwOptions);
}
