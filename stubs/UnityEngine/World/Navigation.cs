// Stand-in for the engine's navigation (NavMesh answers as one open plane; agents walk straight to their destination). Namespace UnityEngine, as the game's engine version has it.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
	}

	public class NavMeshPath
	{
		internal Vector3[] m_corners = new Vector3[0];
		public Vector3[] corners => (Vector3[])m_corners.Clone();
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
		internal void Straight(Vector3 from, Vector3 to) { m_corners = new[] { from, to }; status = NavMeshPathStatus.PathComplete; }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		/// <summary>
		/// Any point counts as on the mesh here, with maxDistance and areaMask ignored; Unity
		/// searches the baked mesh.
		/// </summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition };
			return true;
		}

		/// <summary>
		/// The path is always one straight, complete segment here.
		/// </summary>
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.Straight(sourcePosition, targetPosition);
			return true;
		}
	}

	public class NavMeshAgent : Behaviour
	{
		static readonly List<NavMeshAgent> s_all = new List<NavMeshAgent>();
		static bool s_hooked;
		Vector3 m_destination;

		[field: SerializeField] public float speed { get; set; } = 3.5f;
		[field: SerializeField] public float angularSpeed { get; set; } = 120f;
		[field: SerializeField] public float acceleration { get; set; } = 8f;
		[field: SerializeField] public float stoppingDistance { get; }
		[field: SerializeField] public float radius { get; } = 0.5f;
		[field: SerializeField] public bool updateRotation { get; set; } = true;
		[field: SerializeField] public int areaMask { get; } = NavMesh.AllAreas;
		[field: SerializeField] public int avoidancePriority { get; set; } = 50;
		public bool hasPath { get; private set; }
		/// <summary>
		/// Never pending here; Unity reports true while a path is computed.
		/// </summary>
		public bool pathPending => false;
		public bool isStopped { get; set; }
		public Vector3 velocity { get; set; }
		public Vector3 desiredVelocity { get; private set; }

		public Vector3 destination { get => m_destination; set => SetDestination(value); }

		public NavMeshAgent()
		{
			s_all.Add(this);
			if (s_hooked) return;
			s_hooked = true;
			Engine.FrameStarted += StepAll;
		}

		public bool SetDestination(Vector3 target)
		{
			m_destination = target;
			hasPath = true;
			return true;
		}

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);

		public void ResetPath() { hasPath = false; velocity = desiredVelocity = Vector3.zero; }
		public void Stop() { isStopped = true; velocity = Vector3.zero; }
		public void Resume() => isStopped = false;
		public bool Warp(Vector3 newPosition) { transform.position = newPosition; velocity = Vector3.zero; return true; }

		static void StepAll()
		{
			s_all.RemoveAll(a => a == null);
			foreach (var a in s_all.ToArray()) if (a != null && a.isActiveAndEnabled && a.gameObject.scene.IsValid()) a.Step(Time.deltaTime);
		}

		/// <summary>
		/// Movement is straight at full speed, with no acceleration, turning rate or avoidance,
		/// unlike Unity's agent.
		/// </summary>
		void Step(float dt)
		{
			velocity = desiredVelocity = Vector3.zero;
			if (!hasPath) return;
			Vector3 to = m_destination - transform.position;
			float d = to.magnitude;
			if (d <= Mathf.Max(stoppingDistance, 1e-4f)) return;
			Vector3 dir = to / d;
			desiredVelocity = dir * speed;
			if (isStopped) return;
			float step = Mathf.Min(speed * dt, d - stoppingDistance);
			velocity = desiredVelocity;
			transform.position += dir * step;
			if (updateRotation && (dir.x != 0f || dir.z != 0f)) transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, 0f, dir.z));
		}
	}
}
