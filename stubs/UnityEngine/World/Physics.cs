// Stand-in for the engine's UnityEngine.Physics (AABB queries, fixed-step body motion, solid contacts, trigger and collision messages) and its small physics types.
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
		public Collider thisCollider { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
		public Vector3 relativeVelocity { get; internal set; }
		public GameObject gameObject => collider != null ? collider.gameObject : null;
	}

	/// <summary>
	/// Empty here, so no 2D collision messages are sent; only 2D trigger messages exist.
	/// </summary>
	public class Collision2D { }

	public class PhysicMaterial : Object { }

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = -1;
		/// <summary>
		/// Read-only here; Unity lets scripts set queriesHitTriggers.
		/// </summary>
		public static bool queriesHitTriggers { get; } = true;

		static readonly int[] s_ignoreLayers = new int[32];
		static readonly Dictionary<long, Component[]> s_pairs = new Dictionary<long, Component[]>();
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

		/// <summary>
		/// Casts test colliders' world bounding boxes, not their shapes, and a sphere cast widens
		/// each box by radius on every axis, so corners reach farther than a true sphere sweep.
		/// </summary>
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
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		/// <summary>
		/// Hits come back sorted by distance here; Unity does not order RaycastAll results.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Cast(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			First(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
		public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(Cast(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction), results);

		/// <summary>
		/// Overlaps likewise test each collider's world bounding box rather than its shape.
		/// </summary>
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

		/// <summary>
		/// The query box is the axis-aligned box around the rotated one, so it reaches farther than
		/// Unity's oriented test.
		/// </summary>
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 e = Collider.RotatedExtents(orientation, halfExtents), min = center - e, max = center + e;
			return Overlap((mn, mx) => mn.x <= max.x && mx.x >= min.x && mn.y <= max.y && mx.y >= min.y && mn.z <= max.z && mx.z >= min.z,
				layerMask, queryTriggerInteraction).ToArray();
		}

		// ---- fixed step: bodies move and stop at solid colliders, then trigger and contact pairs are updated ----

		// Two solid colliders this near touch: a body stops this far short of what it meets, and stays in contact.
		const float ContactOffset = 0.01f, Skin = ContactOffset / 2f;
		static readonly Dictionary<long, Component[]> s_contacts = new Dictionary<long, Component[]>(), s_pairs2D = new Dictionary<long, Component[]>();
		static readonly Dictionary<Rigidbody, Vector3> s_velocities = new Dictionary<Rigidbody, Vector3>();

		static void Step()
		{
			s_velocities.Clear();
			foreach (var rb in Rigidbody.Snapshot())
			{
				if (rb == null) continue;
				Vector3 from = rb.transform.position;
				s_velocities[rb] = rb.velocity;
				rb.Step(Time.fixedDeltaTime);
				if (!rb.isKinematic) Stop(rb, from);
			}
			PairStep();
		}

		static bool Ignored(Collider a, Collider b) => GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || a.Ignores(b);

		// The body's solid colliders swept from where they were along this step's move: it stops short of the first solid
		// collider of no body or a kinematic one that they meet and were not already touching, its velocity into it gone.
		// Two moving bodies trade no momentum: they pass through each other, with their collision messages.
		static void Stop(Rigidbody rb, Vector3 from)
		{
			Vector3 d = rb.transform.position - from;
			float first = d.magnitude;
			if (first < 1e-6f) return;
			Vector3 dir = d / first, normal = Vector3.zero;
			var all = Collider.Snapshot();
			foreach (var c in all)
			{
				if (c.isTrigger || !Active(c, out Rigidbody body) || body != rb) continue;
				Bounds b = c.bounds;
				b.center -= d;
				foreach (var o in all)
				{
					if (o.isTrigger || !Active(o, out Rigidbody other) || other == rb || Dynamic(other) || Ignored(c, o)) continue;
					Bounds ob = o.bounds;
					if (!ob.Intersects(b) && RayBox(b.center, dir, ob.min - b.extents, ob.max + b.extents, out float t, out Vector3 n) && t < first) { first = t; normal = n; }
				}
			}
			if (normal == Vector3.zero) return;
			rb.transform.position = from + dir * Mathf.Max(first - Skin, 0f);
			// Only the velocity into the surface is removed: sharedMaterial is never read, so
			// there is no bounce or friction as Unity would apply.
			rb.velocity -= normal * Mathf.Min(Vector3.Dot(rb.velocity, normal), 0f);
		}

		static bool Active(Collider c, out Rigidbody rb)
		{
			rb = null;
			if (!c.Live) return false;
			rb = c.attachedRigidbody;
			return rb == null || rb.detectCollisions;
		}

		static bool Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic;

		static void Pair(Dictionary<long, Component[]> pairs, Component a, Component b)
		{
			int ia = a.GetInstanceID(), ib = b.GetInstanceID();
			pairs[ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia] = ia < ib ? new[] { a, b } : new[] { b, a };
		}

		// Trigger pairs need a body on one side, contacts (two solid colliders) a body that is not kinematic.
		static void PairStep()
		{
			var cols = new List<Collider>();
			var bodies = new List<Rigidbody>();
			var boxes = new List<Bounds>();
			foreach (var c in Collider.Snapshot())
				if (Active(c, out Rigidbody rb)) { cols.Add(c); bodies.Add(rb); boxes.Add(c.bounds); }
			var now = new Dictionary<long, Component[]>();
			var contacts = new Dictionary<long, Component[]>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Collider a = cols[i], b = cols[j];
					bool trigger = a.isTrigger || b.isTrigger;
					if (bodies[i] == bodies[j] || (trigger ? bodies[i] == null && bodies[j] == null : !Dynamic(bodies[i]) && !Dynamic(bodies[j]))) continue;
					Bounds box = boxes[i];
					if (!trigger) box.Expand(ContactOffset * 2f);
					if (!Ignored(a, b) && box.Intersects(boxes[j])) Pair(trigger ? now : contacts, a, b);
				}
			Update(s_pairs, now, "OnTrigger", "", (self, other, touching) => other);
			Update(s_contacts, contacts, "OnCollision", "", (self, other, touching) => Hit((Collider)self, (Collider)other, touching));
			var flat = Collider2D.Snapshot();
			var now2D = new Dictionary<long, Component[]>();
			// 2D pairs need no Rigidbody2D and ignore layers; Unity reports a 2D trigger only with
			// a Rigidbody2D on one side and honours the layer matrix.
			for (int i = 0; i < flat.Count; i++)
				for (int j = i + 1; j < flat.Count; j++)
					if ((flat[i].isTrigger || flat[j].isTrigger) && flat[i].Box.Intersects(flat[j].Box)) Pair(now2D, flat[i], flat[j]);
			Update(s_pairs2D, now2D, "OnTrigger", "2D", (self, other, touching) => other);
		}

		// Enter for the new pairs, Stay for the kept ones, Exit for the ended ones whose colliders are still there.
		static void Update(Dictionary<long, Component[]> pairs, Dictionary<long, Component[]> now, string kind, string suffix, Func<Component, Component, bool, object> value)
		{
			var old = new Dictionary<long, Component[]>(pairs);
			pairs.Clear();
			foreach (var kv in now) pairs[kv.Key] = kv.Value;
			foreach (var kv in now)
				Send(kv.Value[0], kv.Value[1], kind + (old.ContainsKey(kv.Key) ? "Stay" : "Enter") + suffix, value, true);
			foreach (var kv in old)
				if (!now.ContainsKey(kv.Key) && Live(kv.Value[0]) && Live(kv.Value[1]))
					Send(kv.Value[0], kv.Value[1], kind + "Exit" + suffix, value, false);
		}

		static bool Live(Component c) => c is Collider col ? Active(col, out _) : c != null && ((Collider2D)c).Live;

		static Vector3 Velocity(Collider c)
		{
			Rigidbody rb = c.attachedRigidbody;
			return rb == null ? Vector3.zero : s_velocities.TryGetValue(rb, out Vector3 v) ? v : rb.velocity;
		}

		// What self's side is told of a contact: the other collider, the bodies' velocities before the step, and (while
		// touching) one contact point, in the middle of the boxes' overlap.
		static Collision Hit(Collider self, Collider other, bool touching)
		{
			var hit = new Collision { collider = other, relativeVelocity = Velocity(other) - Velocity(self) };
			if (!touching) return hit;
			Bounds a = self.bounds, b = other.bounds;
			Vector3 min = Vector3.Max(a.min, b.min), max = Vector3.Min(a.max, b.max);
			hit.contacts = new[] { new ContactPoint { point = (min + max) * 0.5f, thisCollider = self } };
			return hit;
		}

		static void Send(Component a, Component b, string message, Func<Component, Component, bool, object> value, bool touching)
		{
			Notify(a, b, message, value(a, b, touching));
			Notify(b, a, message, value(b, a, touching));
		}

		static void Notify(Component self, Component other, string message, object value)
		{
			if (self == null || other == null) return;
			Rigidbody rb = (self as Collider)?.attachedRigidbody;
			self.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
			if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
		}
	}
}
