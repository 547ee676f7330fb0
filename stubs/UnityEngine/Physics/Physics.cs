// Part of a stand-in for the Unity engine: Physics. There is no simulation; the queries are real, against the enabled
// colliders of the active scene objects whose layer is in the mask (triggers too), and a shape that starts touching a
// collider does not hit it, as in the engine. The contact messages of each fixed step are in Contacts.cs.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Physics
	{
		/// <summary>Every layer but Ignore Raycast (2).</summary>
		public const int DefaultRaycastLayers = ~(1 << 2);

		static readonly HashSet<long> _ignoredPairs = new HashSet<long>();

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hitInfo;
			return Raycast(origin, direction, out hitInfo, distance, layerMask);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return First(Cast(origin, origin, 0f, direction, distance, layerMask, false), out hitInfo);
		}
		public static bool Raycast(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return Raycast(ray.origin, ray.direction, distance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask); }

		/// <summary>Every hit, in no set order, as in the engine.</summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, origin, 0f, direction, distance, layerMask, true).ToArray();
		}
		public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return RaycastAll(ray.origin, ray.direction, distance, layerMask); }

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hitInfo;
			return Linecast(start, end, out hitInfo, layerMask);
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return First(Cast(origin, origin, radius, direction, distance, layerMask, false), out hitInfo);
		}
		public static bool SphereCast(Ray ray, float radius, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hitInfo;
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, distance, layerMask);
		}
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, distance, layerMask);
		}
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, origin, radius, direction, distance, layerMask, true).ToArray();
		}

		/// <summary>A capsule: the points within radius of the segment point1–point2.</summary>
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hitInfo;
			return CapsuleCast(point1, point2, radius, direction, out hitInfo, distance, layerMask);
		}
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return First(Cast(point1, point2, radius, direction, distance, layerMask, false), out hitInfo);
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider c in Colliders(layerMask))
				if (c.Overlaps(position, radius)) return true;
			return false;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
		{
			return Colliders(layerMask).FindAll(c => c.Overlaps(position, radius)).ToArray();
		}

		/// <summary>The pair sends no contact messages while ignored; the queries still see both.</summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore) _ignoredPairs.Add(Pair(collider1, collider2));
			else _ignoredPairs.Remove(Pair(collider1, collider2));
		}

		/// <summary>One key for the two colliders, in either order.</summary>
		static long Pair(Collider collider1, Collider collider2)
		{
			int a = collider1.GetInstanceID(), b = collider2.GetInstanceID();
			return ((long)System.Math.Min(a, b) << 32) | (uint)System.Math.Max(a, b);
		}

		/// <summary>The hits of the segment a–b, rounded by radius, moved along direction up to distance: every one,
		/// or only the nearest.</summary>
		static List<RaycastHit> Cast(Vector3 a, Vector3 b, float radius, Vector3 direction, float distance, int layerMask, bool all)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			direction = direction.normalized;
			if (direction.sqrMagnitude == 0f) return hits;
			foreach (Collider c in Colliders(layerMask))
			{
				RaycastHit hit;
				if (!c.Cast(a, b, radius, direction, distance, out hit)) continue;
				if (all || hits.Count == 0) hits.Add(hit);
				else if (hit.distance < hits[0].distance) hits[0] = hit;
			}
			return hits;
		}

		static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		/// <summary>The enabled colliders of the active scene objects (prefab assets are not in the scene) on a layer of the mask.</summary>
		static List<Collider> Colliders(int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) found.Add(c);
			return found;
		}
	}
}
