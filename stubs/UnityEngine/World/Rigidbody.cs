// Stand-in for the engine's UnityEngine.Rigidbody (velocity integration each fixed step, forces, no gravity; Physics stops it at solid colliders).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Torque here is divided by mass, as force is, whereas Unity turns torque into angular
	/// velocity through the body's inertia tensor.
	/// </summary>
	public class Rigidbody : Component
	{
		static readonly List<Rigidbody> s_all = new List<Rigidbody>();
		bool m_sleeping, m_movePos;
		Vector3 m_targetPos;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		[field: SerializeField] public float mass { get; set; } = 1f;
		[field: SerializeField] public float drag { get; set; }
		[field: SerializeField] public float angularDrag { get; set; } = 0.05f;
		[field: SerializeField] public bool isKinematic { get; set; }
		[field: SerializeField] public bool useGravity { get; set; } = true;
		[field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }
		[field: SerializeField] public CollisionDetectionMode collisionDetectionMode { get; set; }
		[field: SerializeField] public bool detectCollisions { get; set; } = true;
		[field: SerializeField] public float maxAngularVelocity { get; set; } = 7f;
		/// <summary>
		/// centerOfMass starts at zero, the transform's origin, and changes only when set, whereas
		/// Unity works it out from the attached colliders unless a script sets it;
		/// worldCenterOfMass and the torque and explosion methods inherit that.
		/// </summary>
		[field: SerializeField] public Vector3 centerOfMass { get; set; }
		public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

		public Rigidbody()
		{
			s_all.Add(this);
			Physics.Hook();
		}

		internal static List<Rigidbody> Snapshot()
		{
			s_all.RemoveAll(r => r == null);
			return new List<Rigidbody>(s_all);
		}

		internal void Step(float dt)
		{
			if (!gameObject.activeInHierarchy || !gameObject.scene.IsValid()) return;
			if (m_movePos) { m_movePos = false; transform.position = m_targetPos; }
			if (isKinematic || m_sleeping) return;
			velocity *= Mathf.Clamp01(1f - drag * dt);
			Vector3 w = angularVelocity * Mathf.Clamp01(1f - angularDrag * dt);
			angularVelocity = w.magnitude > maxAngularVelocity ? w.normalized * maxAngularVelocity : w;
			transform.position += velocity * dt;
			float a = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
			if (a > 0f) transform.rotation = Quaternion.AngleAxis(a, angularVelocity.normalized) * transform.rotation;
		}

		static Vector3 Change(Vector3 v, ForceMode mode, float m)
		{
			switch (mode)
			{
				case ForceMode.Force: return v * (Time.fixedDeltaTime / m);
				case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
				case ForceMode.Impulse: return v / m;
				default: return v;
			}
		}

		float Mass => mass > 0f ? mass : 1f;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			m_sleeping = false;
			velocity += Change(force, mode, Mass);
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			m_sleeping = false;
			angularVelocity += Change(torque, mode, Mass);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 d = worldCenterOfMass - (explosionPosition - new Vector3(0f, upwardsModifier, 0f));
			float dist = (worldCenterOfMass - explosionPosition).magnitude;
			if (explosionRadius > 0f && dist > explosionRadius) return;
			float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
			AddForce((d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up) * explosionForce * scale, mode);
		}

		public void MovePosition(Vector3 position) { m_targetPos = position; m_movePos = true; }
		public void Sleep() { m_sleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
		public void WakeUp() => m_sleeping = false;
		public bool IsSleeping() => m_sleeping || (!isKinematic && velocity.sqrMagnitude < 0.005f && angularVelocity.sqrMagnitude < 0.005f);
	}
}
