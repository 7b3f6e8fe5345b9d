// Stand-in for the engine's joints (Joint, FixedJoint, HingeJoint, CharacterJoint, JointSpring) and Cloth: holders only.
namespace UnityEngine
{
	public class Joint : Component
	{
		[field: SerializeField] public Rigidbody connectedBody { get; set; }
		[field: SerializeField] public bool enableCollision { get; set; }
		[field: SerializeField] public bool enablePreprocessing { get; set; } = true;
	}

	public class FixedJoint : Joint { }

	public class CharacterJoint : Joint
	{
		[field: SerializeField] public float projectionDistance { get; } = 0.1f;
	}

	public struct JointSpring
	{
		public float targetPosition;
	}

	public class HingeJoint : Joint
	{
		[field: SerializeField] public JointSpring spring { get; set; }
		[field: SerializeField] public bool useSpring { get; set; }
		/// <summary>
		/// angle is always 0 here; Unity reports the hinge's current angle.
		/// </summary>
		public float angle => 0f;
	}

	public class Cloth : Component
	{
		[field: SerializeField] public CapsuleCollider[] capsuleColliders { get; set; } = new CapsuleCollider[0];
		public void ClearTransformMotion() { }
	}
}
