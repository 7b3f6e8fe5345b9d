using UnityEngine;
using RootMotion.FinalIK;

/// <summary>
/// A part worn by an enemy's model (helmet, shield, backpack), fixed to one bone. It can fall off
/// when the enemy is hit or killed, when its corpse hits a wall hard, and always when it explodes.
/// </summary>
public class ModelAccessory : MonoBehaviour
{
	public enum Bone { Pelvis, Spine, Head, LeftHand, RightHand, LeftForearm, RightForearm }

	[SerializeField]
	private Bone m_bone = Bone.Head;
	[SerializeField]
	private bool m_detachOnHit = false;
	[SerializeField]
	private bool m_detachOnKilled = true;
	[SerializeField, Tooltip("Corpse speed against a wall that knocks the accessory off.")]
	private float m_wallDetachSpeed = 8f;
	[SerializeField]
	private float m_forceScale = 1f;
	[SerializeField]
	private float m_explodeForce = 5f;

	private bool m_detached;

	public bool IsDetached { get { return m_detached; } }

	/// <summary>
	/// Fixes the accessory to its bone with the pose the prefab holds relative to that bone; with
	/// no IK rig it goes on the enemy itself.
	/// </summary>
	public void SetUp(Enemy enemy, FullBodyBipedIK ik, Vector3 localPosition, Quaternion localRotation, Vector3 localScale)
	{
		Transform bone = ik != null ? BoneOf(ik.references) : null;
		transform.SetParent(bone != null ? bone : enemy.transform, false);
		transform.localPosition = localPosition;
		transform.localRotation = localRotation;
		transform.localScale = localScale;
		m_detached = false;
		SetLoose(false);
	}

	private Transform BoneOf(RootMotion.BipedReferences refs)
	{
		switch (m_bone)
		{
			case Bone.Pelvis: return refs.pelvis;
			case Bone.Spine: return refs.spine.Length > 0 ? refs.spine[refs.spine.Length - 1] : refs.pelvis;
			case Bone.LeftHand: return refs.leftHand;
			case Bone.RightHand: return refs.rightHand;
			case Bone.LeftForearm: return refs.leftForearm;
			case Bone.RightForearm: return refs.rightForearm;
			default: return refs.head;
		}
	}

	public void Hit(Vector3 force, Vector3 hitPos)
	{
		if (m_detachOnHit)
		{
			Detach(force, hitPos);
		}
	}

	public void Killed(Vector3 force, Vector3 hitPos)
	{
		if (m_detachOnKilled)
		{
			Detach(force, hitPos);
		}
	}

	public void Explode()
	{
		Detach(Random.onUnitSphere * m_explodeForce, transform.position);
	}

	public void CorpseHitWall(float speed)
	{
		if (speed >= m_wallDetachSpeed)
		{
			Detach(Vector3.zero, transform.position);
		}
	}

	/// <summary>
	/// Leaves the bone for the level (so it goes with the level) and falls as a rigidbody pushed by
	/// the force at the given point.
	/// </summary>
	private void Detach(Vector3 force, Vector3 position)
	{
		if (m_detached)
		{
			return;
		}
		m_detached = true;
		var game = Singleton<Game>.InstanceNoCreate;
		Transform level = (game != null && game.LevelManager != null && game.LevelManager.CurrentLevel != null) ? game.LevelManager.CurrentLevel.transform : null;
		transform.SetParent(level, true);
		SetLoose(true);
		Rigidbody body = GetComponent<Rigidbody>();
		if (body == null)
		{
			body = gameObject.AddComponent<Rigidbody>();
		}
		body.AddForceAtPosition(force * m_forceScale, position, ForceMode.Impulse);
	}

	private void SetLoose(bool loose)
	{
		Rigidbody body = GetComponent<Rigidbody>();
		if (body != null)
		{
			body.isKinematic = !loose;
		}
	}
}
