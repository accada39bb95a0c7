// Stand-in for the Unity engine: Rigidbody, colliders, joints and Physics queries; plain kinematics, no solver.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Only None and FreezeAll are named, but Integrate reads the flags by Unity's bit layout: 2, 4
	/// and 8 freeze position X, Y and Z, and 16, 32 and 64 freeze rotation, so FreezeAll is 126.
	/// </summary>
	[Flags]
	public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }
	public enum RigidbodyInterpolation { None, Interpolate }
	public enum ConfigurableJointMotion { Locked }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity, centerOfMass;
		/// <summary>
		/// Mass counts only in joint corrections here, and with no solver the iteration counts,
		/// centerOfMass and interpolation change nothing, unlike Unity.
		/// </summary>
		public float mass = 1f, drag, angularDrag = 0.05f;
		public int solverIterations = 6, solverVelocityIterations = 1;
		public bool isKinematic, useGravity = true, detectCollisions = true;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation;
		internal bool sleeping;
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
		/// <summary>
		/// Sets the transform at once, while Unity moves the body during the next physics update.
		/// </summary>
		public void MovePosition(Vector3 p) => transform.position = p;
		public void MoveRotation(Quaternion r) => transform.rotation = r;
		public void Sleep() { sleeping = true; velocity = angularVelocity = Vector3.zero; }
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		public Rigidbody attachedRigidbody => go.GetComponentInParent<Rigidbody>(true);
		// The collider's shape as a box in its transform's space (null: not a query shape).
		internal virtual bool LocalBox(out Vector3 center, out Vector3 size) { center = size = Vector3.zero; return false; }
		public Bounds bounds
		{
			get
			{
				// Shapes other than boxes give a zero-size box at the transform position here,
				// while Unity's bounds cover the real shape.
				if (!LocalBox(out Vector3 c, out Vector3 s)) return new Bounds(transform.position, Vector3.zero);
				Transform t = transform;
				Quaternion q = t.rotation; Vector3 ls = t.lossyScale;
				Vector3 h = new Vector3(Mathf.Abs(s.x * ls.x), Mathf.Abs(s.y * ls.y), Mathf.Abs(s.z * ls.z)) * 0.5f;
				Vector3 ax = q * Vector3.right, ay = q * Vector3.up, az = q * Vector3.forward;
				return new Bounds { center = t.TransformPoint(c), extents = new Vector3(
					Mathf.Abs(ax.x) * h.x + Mathf.Abs(ay.x) * h.y + Mathf.Abs(az.x) * h.z,
					Mathf.Abs(ax.y) * h.x + Mathf.Abs(ay.y) * h.y + Mathf.Abs(az.y) * h.z,
					Mathf.Abs(ax.z) * h.x + Mathf.Abs(ay.z) * h.y + Mathf.Abs(az.z) * h.z) };
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		internal override bool LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; return true; }
	}
	public struct JointSpring { public float spring, damper, targetPosition; }

	// Holds its values; the vehicle stand-in does the wheel work.
	public class WheelCollider : Collider
	{
		public float radius = 0.5f, suspensionDistance = 0.3f, sprungMass;
		public JointSpring suspensionSpring = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor, connectedAnchor;
		public bool autoConfigureConnectedAnchor = true;
		public float breakForce = float.PositiveInfinity;
		Rigidbody configuredFor;
		bool broken;

		internal void Configure()
		{
			if (autoConfigureConnectedAnchor && connectedBody && configuredFor != connectedBody) { connectedAnchor = connectedBody.transform.InverseTransformPoint(transform.TransformPoint(anchor)); configuredFor = connectedBody; }
		}

		// Keeps the connected body at the anchor (a rigid pull split by mass); breaks past breakForce.
		internal void Step(float dt)
		{
			Rigidbody a = go.GetComponent<Rigidbody>(), b = connectedBody;
			if (broken || a == null || !b || !b.gameObject.activeInHierarchy) return;
			if (a.isKinematic && b.isKinematic) return;
			Vector3 delta = transform.TransformPoint(anchor) - b.transform.TransformPoint(connectedAnchor);
			float wa = a.isKinematic ? 0f : b.isKinematic ? 1f : b.mass / (a.mass + b.mass), wb = 1f - wa;
			float reduced = a.isKinematic ? b.mass : b.isKinematic ? a.mass : a.mass * b.mass / (a.mass + b.mass);
			Vector3 dv = delta / dt;
			float force = dv.magnitude * reduced / dt;
			if (force > breakForce)
			{
				broken = true;
				go.SendMessage("OnJointBreak", force, SendMessageOptions.DontRequireReceiver);
				Destroy(this);
				return;
			}
			a.transform.position -= delta * wa; b.transform.position += delta * wb;
			a.velocity -= dv * wa; b.velocity += dv * wb;
		}
	}

	public class ConfigurableJoint : Joint
	{
		public ConfigurableJointMotion xMotion, yMotion, zMotion;
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
	}

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public Rigidbody rigidbody => collider.attachedRigidbody;
		public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~4;
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		/// <summary>
		/// Has no effect here, because queries read the transforms directly.
		/// </summary>
		public static bool autoSyncTransforms;
		static HashSet<long> contacts = new HashSet<long>();

		internal static void Reset() { gravity = new Vector3(0, -9.81f, 0); contacts.Clear(); }
		static long Key(Collider a, Collider b) { long x = a.GetInstanceID(), y = b.GetInstanceID(); return x < y ? x << 32 | y : y << 32 | x; }

		/// <summary>
		/// Only colliders that report a local box take part in queries and contacts, so in this
		/// stub only BoxCollider does, while Unity also tests spheres, capsules and meshes.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		static List<Collider> Colliders()
		{
			var l = new List<Collider>();
			foreach (GameObject g in EngineHost.Objects)
				if (!g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.components) if (c is Collider col && col.enabled && !(c is WheelCollider) && col.LocalBox(out _, out _)) l.Add(col);
			return l;
		}

		// Queries hit triggers too (Unity's default), except the engine's own ground check.
		static bool Accepts(Collider c, int mask, bool triggers) => ((mask >> c.gameObject.layer) & 1) != 0 && (triggers || !c.isTrigger);

		// Ray against the collider's box in its own space (a ray starting inside does not hit it).
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		internal static bool CastBox(Collider c, Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
		{
			hit = default;
			if (!c.LocalBox(out Vector3 center, out Vector3 size)) return false;
			Transform t = c.transform;
			dir = dir.normalized;
			Vector3 o = t.InverseTransformPoint(origin) - center, d = t.InverseTransformVector(dir), h = size * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = 0; float sign = 1;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1E-9f) { if (o[i] < -h[i] || o[i] > h[i]) return false; continue; }
				float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
				float s = -1;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				tmax = Mathf.Min(tmax, t2);
			}
			if (tmin > tmax || tmin < 0f || tmin > maxDistance) return false;
			Vector3 n = Vector3.zero; n[axis] = sign;
			hit = new RaycastHit { point = origin + dir * tmin, distance = tmin, normal = t.TransformDirection(n).normalized };
			return true;
		}

		// Within a physics step the collider list, bodies and world boxes are kept; a body's boxes are dropped when it moves.
		static List<Collider> stepCols;
		static Dictionary<Collider, Rigidbody> stepBody;
		static Dictionary<Collider, Bounds> stepBounds;
		static Dictionary<Rigidbody, List<Collider>> own;
		static Bounds B(Collider c) { if (!stepBounds.TryGetValue(c, out Bounds b)) stepBounds[c] = b = c.bounds; return b; }
		static void Moved(Rigidbody r, Vector3 shift, bool rotated)
		{
			if (!own.TryGetValue(r, out var l)) return;
			foreach (Collider c in l)
				if (rotated) stepBounds.Remove(c);
				else if (stepBounds.TryGetValue(c, out Bounds b)) { b.center += shift; stepBounds[c] = b; }
		}

		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		static bool SegmentHitsBox(Vector3 o, Vector3 d, float len, Bounds b)
		{
			float tmin = 0f, tmax = len; Vector3 mn = b.min, mx = b.max;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1E-9f) { if (o[i] < mn[i] || o[i] > mx[i]) return false; continue; }
				float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		static bool Cast(Vector3 origin, Vector3 dir, out RaycastHit hit, float maxDistance, int mask, bool triggers = true, Rigidbody exclude = null)
		{
			hit = default; bool any = false;
			Vector3 nd = dir.normalized;
			foreach (Collider c in stepCols ?? Colliders())
			{
				if (!Accepts(c, mask, triggers)) continue;
				if (stepCols != null)
				{
					if ((exclude != null && stepBody[c] == exclude) || !SegmentHitsBox(origin, nd, any ? hit.distance : maxDistance, B(c))) continue;
				}
				else if (exclude != null && c.attachedRigidbody == exclude) continue;
				if (CastBox(c, origin, dir, maxDistance, out RaycastHit h) && (!any || h.distance < hit.distance)) { hit = h; any = true; }
			}
			return any;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Cast(origin, direction, out hitInfo, maxDistance, layerMask);
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) => Cast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		/// <summary>
		/// Tests the distance to each collider's axis-aligned world box, not the shape itself, so
		/// near the corners of a rotated box it can report an overlap that Unity would not.
		/// </summary>
		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider c in Colliders()) if (Accepts(c, layerMask, true) && c.bounds.SqrDistance(position) <= radius * radius) return true;
			return false;
		}

		// One fixed step: bodies move, joints pull, new overlaps raise OnCollisionEnter.
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		internal static void Simulate(float dt)
		{
			var cols = Colliders();
			stepCols = cols; stepBody = new Dictionary<Collider, Rigidbody>(); stepBounds = new Dictionary<Collider, Bounds>(); own = new Dictionary<Rigidbody, List<Collider>>();
			foreach (Collider c in cols)
			{
				Rigidbody r = stepBody[c] = c.attachedRigidbody;
				if (r != null) { if (!own.TryGetValue(r, out var l)) own[r] = l = new List<Collider>(); l.Add(c); }
			}
			var bodies = new List<Rigidbody>(); var joints = new List<Joint>();
			foreach (GameObject g in EngineHost.Objects.ToArray())
				if (!g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.components) { if (c is Rigidbody r) bodies.Add(r); else if (c is Joint j) joints.Add(j); }
			try
			{
				foreach (Joint j in joints) j.Configure();
				foreach (Rigidbody r in bodies)
					if (!r.isKinematic && !r.sleeping)
					{
						Vector3 p0 = r.transform.position; Quaternion q0 = r.transform.rotation;
						Integrate(r, dt);
						Moved(r, r.transform.position - p0, !r.transform.rotation.Equals(q0));
					}
				foreach (Joint j in joints)
					if (!j.destroyed)
					{
						Rigidbody a = j.GetComponent<Rigidbody>(), b = j.connectedBody;
						j.Step(dt);
						if (a != null) Moved(a, Vector3.zero, true);
						if (b) Moved(b, Vector3.zero, true);
					}
				Contacts(cols);
			}
			finally { stepCols = null; stepBody = null; stepBounds = null; own = null; }
		}

		// Pairs are looked up from the colliders of moving bodies; triggers take no part.
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		static void Contacts(List<Collider> cols)
		{
			var now = new HashSet<long>();
			var events = new List<(Collider, Collider)>();
			Func<Collider, bool> moving = c => !c.isTrigger && stepBody[c] is Rigidbody r && !r.isKinematic && r.detectCollisions;
			foreach (Collider a in cols)
			{
				if (!moving(a)) continue;
				Rigidbody ra = stepBody[a];
				Bounds ba = B(a);
				foreach (Collider b in cols)
				{
					Rigidbody rb = stepBody[b];
					if (b.isTrigger || rb == ra || a.gameObject == b.gameObject || (rb != null && !rb.detectCollisions)) continue;
					if (moving(b) && b.GetInstanceID() < a.GetInstanceID()) continue;
					long k = Key(a, b);
					// Boxes must overlap by at least 0.005 on every axis to count, and this code
					// raises only OnCollisionEnter, while Unity also sends OnCollisionStay and
					// OnCollisionExit.
					if (!Overlap(ba, B(b), 0.005f)) continue;
					if (now.Add(k) && !contacts.Contains(k)) events.Add((a, b));
				}
			}
			contacts = now;
			foreach (var (a, b) in events) { Send(a, MakeCollision(a, b)); Send(b, MakeCollision(b, a)); }
		}

		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		static bool Overlap(Bounds a, Bounds b, float eps)
		{
			Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
			for (int i = 0; i < 3; i++) if (Mathf.Min(amax[i], bmax[i]) - Mathf.Max(amin[i], bmin[i]) < eps) return false;
			return true;
		}

		static Collision MakeCollision(Collider self, Collider other)
		{
			Rigidbody rs = stepBody[self], ro = stepBody[other];
			Vector3 rel = (rs != null ? rs.velocity : Vector3.zero) - (ro != null ? ro.velocity : Vector3.zero);
			return new Collision { collider = other, relativeVelocity = rel };
		}

		static void Send(Collider to, Collision arg)
		{
			if (to.destroyed || to.gameObject.destroyed) return;
			to.gameObject.SendMessage("OnCollisionEnter", arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = to.attachedRigidbody;
			if (r != null && r.gameObject != to.gameObject) r.gameObject.SendMessage("OnCollisionEnter", arg, SendMessageOptions.DontRequireReceiver);
		}

		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		static void Integrate(Rigidbody r, float dt)
		{
			RigidbodyConstraints k = r.constraints;
			Vector3 v = r.velocity, w = r.angularVelocity;
			if (r.useGravity) v += gravity * dt;
			v *= Mathf.Max(0f, 1f - r.drag * dt);
			w *= Mathf.Max(0f, 1f - r.angularDrag * dt);
			for (int i = 0; i < 3; i++)
			{
				if (((int)k & (2 << i)) != 0) v[i] = 0;
				if (((int)k & (16 << i)) != 0) w[i] = 0;
			}
			Transform t = r.transform;
			Vector3 pos = t.position, np = pos + v * dt;
			// Landing takes the place of collision response: a downward ray from 0.5 above the
			// body's lowest non-trigger collider finds the ground, then the body is set on it and
			// its downward speed cleared, while Unity resolves contacts with its solver.
			if (r.useGravity && ((int)k & 4) == 0)
			{
				float bottom = pos.y; bool any = false;
				if (own.TryGetValue(r, out var mine)) foreach (Collider c in mine) if (!c.isTrigger) { float y = B(c).min.y; bottom = any ? Mathf.Min(bottom, y) : y; any = true; }
				float off = pos.y - bottom, nb = np.y - off;
				Vector3 o = new Vector3(np.x, Mathf.Max(bottom, nb) + 0.5f, np.z);
				if (Cast(o, Vector3.down, out RaycastHit h, o.y - nb + 0.05f, DefaultRaycastLayers, false, r) && (h.point.y > nb || v.y <= 0f))
				{
					np.y = h.point.y + off;
					if (v.y < 0f) v.y = 0f;
				}
			}
			r.velocity = v; r.angularVelocity = w;
			if (!np.Equals(pos)) t.position = np;
			if (w.sqrMagnitude > 1E-10f) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * t.rotation;
		}
	}
}
