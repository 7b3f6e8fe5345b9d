// Stand-in for Final IK (namespaces RootMotion, RootMotion.FinalIK): plain components that hold their solver settings and bone references; only the aim is solved, by turning the aim transform itself.
using System.Collections.Generic;
using UnityEngine;

namespace RootMotion
{
	[System.Serializable]
	public class BipedReferences
	{
		public Transform pelvis, leftThigh, leftCalf, rightThigh, rightCalf, head;
		public Transform leftUpperArm, leftForearm, leftHand, rightUpperArm, rightForearm, rightHand;
		public Transform[] spine = new Transform[0];
	}
}

namespace RootMotion.FinalIK
{
	public enum FullBodyBipedEffector { Body, LeftShoulder, RightShoulder, LeftThigh, RightThigh, LeftHand, RightHand, LeftFoot, RightFoot }

	[System.Serializable]
	public class IKSolver
	{
		public float IKPositionWeight = 1f;
		public virtual void Update() { }
	}

	[System.Serializable]
	public class IKSolverAim : IKSolver
	{
		public Transform transform;
		public Transform target;
		public Vector3 axis = Vector3.forward;
		public int maxIterations = 4;
		Transform m_posed;
		Quaternion m_animated;

		// From the pose the animation gives (the transform's local rotation when it was first solved), turns the transform so that its axis points at the target, by the weight.
		public override void Update()
		{
			if (transform == null || target == null) return;
			if (m_posed != transform) { m_posed = transform; m_animated = transform.localRotation; }
			transform.localRotation = m_animated;
			Vector3 aim = (transform.rotation * axis).normalized;
			Vector3 to = Vector3.Lerp(aim, (target.position - transform.position).normalized, IKPositionWeight);
			transform.rotation = Quaternion.FromToRotation(aim, to) * transform.rotation;
		}
	}

	[System.Serializable]
	public class IKSolverFullBodyBiped : IKSolver
	{
		public int iterations = 4;
	}

	public class AimIK : MonoBehaviour
	{
		public IKSolverAim solver = new IKSolverAim();

		// The IK solves after the scripts' Update.
		void LateUpdate() { solver.Update(); }
	}

	public class FullBodyBipedIK : MonoBehaviour
	{
		public BipedReferences references = new BipedReferences();
		public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
	}

	public class HitReaction : MonoBehaviour
	{
		public void Hit(Collider collider, Vector3 force, Vector3 point, bool isDead) { }
	}

	public class Recoil : MonoBehaviour
	{
		public void Fire(float magnitude) { }
	}

	public class InteractionObject : MonoBehaviour
	{
	}

	public class InteractionSystem : MonoBehaviour
	{
		// No animation plays here, so an interaction is over as soon as it starts.
		public bool inInteraction { get { return false; } }

		public bool StartInteraction(FullBodyBipedEffector effectorType, InteractionObject interactionObject, bool interrupt)
		{
			return enabled && interactionObject != null;
		}
	}

	public class RagdollUtility : MonoBehaviour
	{
		public delegate void WakeUpComplete();
		public event WakeUpComplete m_wakeupComplete;

		public class Rigidbone
		{
			public Rigidbody r;
			public Chronos.Timeline timeline;

			public Rigidbone(Rigidbody r)
			{
				this.r = r;
				timeline = r.GetComponent<Chronos.Timeline>();
			}
		}

		Rigidbone[] m_bones;

		// 0 while animated, 1 while a ragdoll.
		public float RagdollWeight { get; private set; }

		// The rigidbodies below this object (its own body excluded), found on first use.
		public Rigidbone[] Rigidbones
		{
			get
			{
				if (m_bones == null)
				{
					var bones = new List<Rigidbone>();
					foreach (Rigidbody r in GetComponentsInChildren<Rigidbody>())
						if (r.gameObject != gameObject) bones.Add(new Rigidbone(r));
					m_bones = bones.ToArray();
				}
				return m_bones;
			}
		}

		// Switches the bones to physics and reports the wake-up at once (there is no blend to wait for).
		public void EnableRagdoll()
		{
			foreach (Rigidbone bone in Rigidbones) bone.r.isKinematic = false;
			RagdollWeight = 1f;
			m_wakeupComplete?.Invoke();
		}

		public void ResetRagdollVelocities()
		{
			foreach (Rigidbone bone in Rigidbones)
			{
				bone.r.velocity = Vector3.zero;
				bone.r.angularVelocity = Vector3.zero;
			}
		}
	}
}
