// Stand-in for the engine's UnityEngine.Physics (AABB queries, fixed-step body motion and trigger messages) and its small physics types.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
		public Transform transform { get { var r = rigidbody; return r != null ? r.transform : collider != null ? collider.transform : null; } }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
		public Vector3 relativeVelocity { get; internal set; }
		public GameObject gameObject => collider != null ? collider.gameObject : null;
	}

	public class Collision2D { }

	public class PhysicMaterial : Object { }

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = -1;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		static readonly int[] s_ignoreLayers = new int[32];
		static readonly Dictionary<long, Collider[]> s_pairs = new Dictionary<long, Collider[]>();
		static bool s_hooked;

		internal static void Hook()
		{
			if (s_hooked) return;
			s_hooked = true;
			Engine.FixedStepped += Step;
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;
			if (ignore) { s_ignoreLayers[layer1] |= 1 << layer2; s_ignoreLayers[layer2] |= 1 << layer1; }
			else { s_ignoreLayers[layer1] &= ~(1 << layer2); s_ignoreLayers[layer2] &= ~(1 << layer1); }
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) =>
			layer1 >= 0 && layer1 < 32 && layer2 >= 0 && layer2 < 32 && (s_ignoreLayers[layer1] & (1 << layer2)) != 0;

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (collider1 == null || collider2 == null) return;
			collider1.Ignore(collider2, ignore);
			collider2.Ignore(collider1, ignore);
		}

		// ---- queries ----

		static bool Hits(Collider c, int mask, QueryTriggerInteraction q) =>
			c.Live && (mask & (1 << c.gameObject.layer)) != 0 &&
			(!c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers));

		static float C(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

		// Slab test of a ray (unit dir) against a box; a ray starting inside does not hit it.
		static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 n)
		{
			float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
			t = 0f; n = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float oi = C(o, i), di = C(d, i), lo = C(min, i), hi = C(max, i);
				if (Mathf.Abs(di) < 1e-8f) { if (oi < lo || oi > hi) return false; continue; }
				float a = (lo - oi) / di, b = (hi - oi) / di;
				if (a > b) { float s = a; a = b; b = s; }
				if (a > t0)
				{
					t0 = a;
					n = i == 0 ? new Vector3(-Mathf.Sign(di), 0f, 0f) : i == 1 ? new Vector3(0f, -Mathf.Sign(di), 0f) : new Vector3(0f, 0f, -Mathf.Sign(di));
				}
				if (b < t1) t1 = b;
				if (t0 > t1) return false;
			}
			if (t0 < 0f) return false;
			t = t0;
			return true;
		}

		static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max) => Vector3.Max(min, Vector3.Min(max, p));

		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q)
		{
			var list = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f) return list;
			Vector3 d = direction.normalized, r = new Vector3(radius, radius, radius);
			foreach (var c in Collider.Snapshot())
			{
				if (!Hits(c, mask, q)) continue;
				Bounds b = c.bounds;
				Vector3 min = b.min, max = b.max;
				if (!RayBox(origin, d, min - r, max + r, out float t, out Vector3 n) || t > maxDistance) continue;
				Vector3 p = origin + d * t;
				list.Add(new RaycastHit { point = radius > 0f ? Clamp(p, min, max) : p, normal = n, distance = t, collider = c });
			}
			list.Sort((a, b) => a.distance.CompareTo(b.distance));
			return list;
		}

		static bool First(List<RaycastHit> l, out RaycastHit hit)
		{
			hit = l.Count > 0 ? l[0] : default(RaycastHit);
			return l.Count > 0;
		}

		static int Fill<T>(List<T> l, T[] results)
		{
			int n = Math.Min(l.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = l[i];
			return n;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			First(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Cast(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			First(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
		public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(Cast(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction), results);

		static List<Collider> Overlap(Func<Vector3, Vector3, bool> test, int mask, QueryTriggerInteraction q)
		{
			var list = new List<Collider>();
			foreach (var c in Collider.Snapshot())
				if (Hits(c, mask, q)) { Bounds b = c.bounds; if (test(b.min, b.max)) list.Add(c); }
			return list;
		}

		static bool SphereBox(Vector3 p, float r, Vector3 min, Vector3 max) => (Clamp(p, min, max) - p).sqrMagnitude <= r * r;

		static bool CapsuleBox(Vector3 a, Vector3 b, float r, Vector3 min, Vector3 max)
		{
			// Alternating projections between the segment and the box converge to their closest points.
			Vector3 ab = b - a, p = (a + b) * 0.5f;
			float len = ab.sqrMagnitude;
			for (int i = 0; i < 8; i++)
			{
				Vector3 q = Clamp(p, min, max);
				p = len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(q - a, ab) / len);
			}
			return SphereBox(p, r, min, max);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Overlap((mn, mx) => SphereBox(position, radius, mn, mx), layerMask, queryTriggerInteraction).ToArray();
		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(Overlap((mn, mx) => SphereBox(position, radius, mn, mx), layerMask, queryTriggerInteraction), results);
		public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(Overlap((mn, mx) => CapsuleBox(point0, point1, radius, mn, mx), layerMask, queryTriggerInteraction), results);

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 e = Collider.RotatedExtents(orientation, halfExtents), min = center - e, max = center + e;
			return Overlap((mn, mx) => mn.x <= max.x && mx.x >= min.x && mn.y <= max.y && mx.y >= min.y && mn.z <= max.z && mx.z >= min.z,
				layerMask, queryTriggerInteraction).ToArray();
		}

		// ---- fixed step: bodies move, then trigger pairs are updated ----

		static void Step()
		{
			foreach (var rb in Rigidbody.Snapshot()) if (rb != null) rb.Step(Time.fixedDeltaTime);
			TriggerStep();
		}

		static bool Active(Collider c, out Rigidbody rb)
		{
			rb = null;
			if (!c.Live) return false;
			rb = c.attachedRigidbody;
			return rb == null || rb.detectCollisions;
		}

		static void TriggerStep()
		{
			var cols = new List<Collider>();
			var bodies = new List<Rigidbody>();
			var boxes = new List<Bounds>();
			foreach (var c in Collider.Snapshot())
				if (Active(c, out Rigidbody rb)) { cols.Add(c); bodies.Add(rb); boxes.Add(c.bounds); }
			var now = new Dictionary<long, Collider[]>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Collider a = cols[i], b = cols[j];
					if (!(a.isTrigger || b.isTrigger) || (bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j]) continue;
					if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || a.Ignores(b) || !boxes[i].Intersects(boxes[j])) continue;
					int ia = a.GetInstanceID(), ib = b.GetInstanceID();
					now[ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia] = ia < ib ? new[] { a, b } : new[] { b, a };
				}
			var old = new Dictionary<long, Collider[]>(s_pairs);
			s_pairs.Clear();
			foreach (var kv in now) s_pairs[kv.Key] = kv.Value;
			foreach (var kv in now)
				Send(kv.Value[0], kv.Value[1], old.ContainsKey(kv.Key) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (var kv in old)
				if (!now.ContainsKey(kv.Key) && Active(kv.Value[0], out _) && Active(kv.Value[1], out _))
					Send(kv.Value[0], kv.Value[1], "OnTriggerExit");
		}

		static void Send(Collider a, Collider b, string message)
		{
			Notify(a, b, message);
			Notify(b, a, message);
		}

		static void Notify(Collider self, Collider other, string message)
		{
			if (self == null || other == null) return;
			Rigidbody rb = self.attachedRigidbody;
			self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}
	}
}
