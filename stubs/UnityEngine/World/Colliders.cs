// Stand-in for the engine's UnityEngine.Collider family (world bounds from the transform and the shape, ignore lists) and Collider2D.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		static readonly List<Collider> s_all = new List<Collider>();
		HashSet<Collider> m_ignored;

		[field: SerializeField] public bool enabled { get; set; } = true;
		[field: SerializeField] public bool isTrigger { get; set; }
		[field: SerializeField] public PhysicMaterial sharedMaterial { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		public Bounds bounds => WorldBounds();

		public Collider()
		{
			s_all.Add(this);
			Physics.Hook();
		}

		internal static List<Collider> Snapshot()
		{
			s_all.RemoveAll(c => c == null);
			return new List<Collider>(s_all);
		}

		internal bool Live => this != null && enabled && gameObject != null && gameObject.activeInHierarchy && gameObject.scene.IsValid();

		internal void Ignore(Collider other, bool ignore)
		{
			if (ignore) (m_ignored ?? (m_ignored = new HashSet<Collider>())).Add(other);
			else m_ignored?.Remove(other);
		}

		internal bool Ignores(Collider other) => m_ignored != null && m_ignored.Contains(other);

		internal static Vector3 RotatedExtents(Quaternion q, Vector3 e)
		{
			if (q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f) return e;
			Vector3 x = q * new Vector3(e.x, 0f, 0f), y = q * new Vector3(0f, e.y, 0f), z = q * new Vector3(0f, 0f, e.z);
			return new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
		}

		// World AABB of a local box (center, size) under this transform.
		internal Bounds LocalBox(Vector3 center, Vector3 size)
		{
			Transform t = transform;
			Vector3 s = t.lossyScale;
			Vector3 e = RotatedExtents(t.rotation, Vector3.Scale(size * 0.5f, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))));
			return new Bounds(t.TransformPoint(center), e * 2f);
		}

		internal float MaxScale { get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }

		internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			return Vector3.Max(b.min, Vector3.Min(b.max, position));
		}
	}

	public class BoxCollider : Collider
	{
		[field: SerializeField] public Vector3 center { get; set; }
		[field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds WorldBounds() => LocalBox(center, size);
	}

	public class SphereCollider : Collider
	{
		/// <summary>
		/// center has no setter here; Unity's SphereCollider.center is settable.
		/// </summary>
		[field: SerializeField] public Vector3 center { get; }
		[field: SerializeField] public float radius { get; set; } = 0.5f;
		internal override Bounds WorldBounds()
		{
			float r = radius * MaxScale;
			return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
		}
	}

	public class CapsuleCollider : Collider
	{
		[field: SerializeField] public Vector3 center { get; set; }
		[field: SerializeField] public float radius { get; set; } = 0.5f;
		[field: SerializeField] public float height { get; set; } = 2f;
		[field: SerializeField] public int direction { get; set; } = 1;
		internal override Bounds WorldBounds()
		{
			float h = Mathf.Max(height * 0.5f - radius, 0f);
			Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			Vector3 a = transform.TransformPoint(center + axis * h), b = transform.TransformPoint(center - axis * h);
			float r = radius * MaxScale;
			var bounds = new Bounds(a, new Vector3(r, r, r) * 2f);
			bounds.Encapsulate(new Bounds(b, new Vector3(r, r, r) * 2f));
			return bounds;
		}
	}

	// A 2D collider: a unit box in the XY plane under its transform's position and scale (2D physics reads no z).
	public class Collider2D : Behaviour
	{
		static readonly List<Collider2D> s_all = new List<Collider2D>();

		[field: SerializeField] public bool isTrigger { get; set; }

		public Collider2D()
		{
			s_all.Add(this);
			Physics.Hook();
		}

		internal static List<Collider2D> Snapshot()
		{
			s_all.RemoveAll(c => c == null);
			return s_all.FindAll(c => c.Live);
		}

		internal bool Live => this != null && isActiveAndEnabled && gameObject.scene.IsValid();

		internal Bounds Box
		{
			// The box comes from position and scale alone, whatever the 2D shape; Unity uses each
			// shape's own size and offset.
			get { Vector3 p = transform.position, s = transform.lossyScale; return new Bounds(new Vector3(p.x, p.y, 0f), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0f)); }
		}
	}
}
