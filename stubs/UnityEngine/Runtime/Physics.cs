// Stand-in for the Unity engine: colliders and the physics queries the scripts make (a sphere swept against the colliders' shapes).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public enum QueryTriggerInteraction { UseGlobal = 0, Collide = 2 }

	// A plain Collider (Unity adds only its subclasses) stands for a unit box at its transform's position.
	public class Collider : Component {
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		internal virtual Bounds ShapeBounds() { return new Bounds(transform.position, Vector3.one); }

		// The point of the shape nearest to position (position itself when it is inside).
		public virtual Vector3 ClosestPoint(Vector3 position) { return ShapeBounds().ClosestPoint(position); }
	}

	// Its world bounds are the box (center, size) carried through the transform.
	public class BoxCollider : Collider {
		[SerializeField] Vector3 m_Center = Vector3.zero;
		[SerializeField] Vector3 m_Size = Vector3.one;

		internal override Bounds ShapeBounds() {
			Transform t = transform;
			Vector3 half = m_Size * 0.5f;
			var result = new Bounds(t.TransformPoint(m_Center), Vector3.zero);
			for (int i = 0; i < 8; i++) {
				var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
				result.Encapsulate(t.TransformPoint(m_Center + corner));
			}
			return result;
		}
	}

	public struct RaycastHit {
		Collider m_Collider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return m_Collider; } internal set { m_Collider = value; } }
	}

	public struct PhysicsScene : IEquatable<PhysicsScene> {
		readonly int m_Handle;
		internal PhysicsScene(int handle) { m_Handle = handle; }

		public bool IsValid() { return m_Handle != 0; }

		// Holds nothing when no enabled collider sits on an active object in a loaded scene.
		public bool IsEmpty() { return IsValid() && Physics.ActiveColliders().Count == 0; }

		public bool Equals(PhysicsScene other) { return m_Handle == other.m_Handle; }
		public override bool Equals(object other) { return other is PhysicsScene && Equals((PhysicsScene)other); }
		public override int GetHashCode() { return m_Handle; }
		public static bool operator ==(PhysicsScene lhs, PhysicsScene rhs) { return lhs.m_Handle == rhs.m_Handle; }
		public static bool operator !=(PhysicsScene lhs, PhysicsScene rhs) { return lhs.m_Handle != rhs.m_Handle; }
		public override string ToString() { return "(" + m_Handle + ")"; }
	}

	public static class PhysicsSceneExtensions {
		// Every scene loaded without its own physics shares the default physics scene, as in Unity.
		public static PhysicsScene GetPhysicsScene(this Scene scene) {
			if (!scene.IsValid()) throw new ArgumentException("Cannot get physics scene; Unity scene is invalid.", nameof(scene));
			return Physics.defaultPhysicsScene;
		}
	}

	public static class Physics {
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static bool autoSimulation { get; set; } = true;
		public static bool queriesHitTriggers { get; set; } = true;
		public static PhysicsScene defaultPhysicsScene { get { return new PhysicsScene(1); } }

		// Sweeps a sphere of the radius from origin along direction; a collider the sphere already touches at the start
		// is hit at distance 0 with point zero and normal against the sweep, as in Unity. The hits are not sorted.
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
				int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
			var hits = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits.ToArray();
			Vector3 dir = direction.normalized;
			bool hitTriggers = queryTriggerInteraction == QueryTriggerInteraction.Collide ||
				(queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			foreach (Collider collider in ActiveColliders()) {
				if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
				if (collider.isTrigger && !hitTriggers) continue;
				RaycastHit hit;
				if (Sweep(collider, origin, radius, dir, maxDistance, out hit)) hits.Add(hit);
			}
			return hits.ToArray();
		}

		internal static List<Collider> ActiveColliders() {
			var result = new List<Collider>();
			foreach (Collider collider in Object.FindObjectsOfType<Collider>()) {
				if (collider.enabled && collider.gameObject.activeInHierarchy && collider.gameObject.scene.isLoaded)
					result.Add(collider);
			}
			return result;
		}

		// The distance from a point to a convex shape is convex along a line, so the nearest approach is found by
		// ternary search and the first contact (distance == radius) before it by bisection.
		static bool Sweep(Collider collider, Vector3 origin, float radius, Vector3 dir, float maxDistance, out RaycastHit hit) {
			hit = default(RaycastHit);
			Func<double, double> gap = t => {
				Vector3 p = origin + dir * (float)t;
				return (p - collider.ClosestPoint(p)).magnitude;
			};
			if (gap(0) <= radius) {
				hit.collider = collider;
				hit.point = Vector3.zero;
				hit.normal = -dir;
				hit.distance = 0f;
				return true;
			}
			Bounds b = collider.ShapeBounds();
			double reach = Vector3.Dot(b.center - origin, dir) + b.extents.magnitude + radius;
			double far = Math.Min(maxDistance, Math.Max(0.0, reach));
			double lo = 0.0, hi = far;
			for (int i = 0; i < 100 && hi - lo > 1e-7; i++) {
				double m1 = lo + (hi - lo) / 3.0, m2 = hi - (hi - lo) / 3.0;
				if (gap(m1) <= gap(m2)) hi = m2; else lo = m1;
			}
			double nearest = (lo + hi) * 0.5;
			if (gap(nearest) > radius + 1e-5) return false;
			lo = 0.0;
			hi = nearest;
			for (int i = 0; i < 60; i++) {
				double mid = (lo + hi) * 0.5;
				if (gap(mid) <= radius) hi = mid; else lo = mid;
			}
			Vector3 centre = origin + dir * (float)hi;
			Vector3 point = collider.ClosestPoint(centre);
			hit.collider = collider;
			hit.point = point;
			hit.normal = (centre - point).sqrMagnitude > 0f ? (centre - point).normalized : -dir;
			hit.distance = (float)hi;
			return true;
		}

		internal static void ResetState() {
			autoSimulation = true;
			queriesHitTriggers = true;
		}
	}
}
