// Part of a stand-in for the Unity engine: the geometry of the physics queries. A query shape is a segment a–b rounded
// by a radius (a ray: a point with none; a sphere: a point with one) moved along a unit direction; Box and Capsule give
// the distance at which it first touches a box or a rounded segment. Exact, but for a rounded shape against a box: that
// box is grown by the radius on every side (Minkowski-style), so near its edges and corners the shape stops slightly early.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Sweep
	{
		/// <summary>What a cast gives when the shape already touches the collider where it starts.</summary>
		internal const float Inside = -1f;

		/// <summary>The distance at which the moved shape first touches the box, float.PositiveInfinity for never;
		/// normal is the outward normal of the face it meets.</summary>
		internal static float Box(Vector3 center, Quaternion rotation, Vector3 half, Vector3 a, Vector3 b, float radius, Vector3 direction, out Vector3 normal)
		{
			// a + t·direction must lie in the grown box swept back along the segment (a zonotope): between the faces whose
			// normals are the box axes and the cross products of the axes with the segment.
			Vector3 e = b - a;
			List<Vector3> halves = new List<Vector3>(4), normals = new List<Vector3>(6);
			for (int i = 0; i < 3; ++i)
			{
				Vector3 axis = Vector3.zero;
				axis[i] = 1f;
				axis = rotation * axis;
				halves.Add(axis * (half[i] + radius));
				normals.Add(axis);
			}
			if (e.sqrMagnitude > 0f)
			{
				halves.Add(e * 0.5f);
				for (int i = 0; i < 3; ++i)
				{
					Vector3 n = Vector3.Cross(normals[i], e);
					if (n.sqrMagnitude > 1e-10f * e.sqrMagnitude) normals.Add(n / n.magnitude);
				}
			}
			return Slabs(a, direction, center - e * 0.5f, halves, normals, out normal);
		}

		/// <summary>The distance at which the moved segment a–b first comes within radius of the segment p–q,
		/// float.PositiveInfinity for never.</summary>
		internal static float Capsule(Vector3 p, Vector3 q, float radius, Vector3 a, Vector3 b, Vector3 direction)
		{
			// a + t·direction must come within radius of the parallelogram p, q, q − e, p − e: of one of its edges or of
			// its face (the plate of its thickness).
			Vector3 e = b - a;
			float t = RayCapsule(a, direction, p, q, radius);
			if (e.sqrMagnitude == 0f) return t;
			t = Union(t, RayCapsule(a, direction, p - e, q - e, radius));
			t = Union(t, RayCapsule(a, direction, p, p - e, radius));
			t = Union(t, RayCapsule(a, direction, q, q - e, radius));
			Vector3 f = q - p, n = Vector3.Cross(f, e);
			if (n.sqrMagnitude <= 1e-10f * f.sqrMagnitude * e.sqrMagnitude) return t;
			n /= n.magnitude;
			Vector3 fn = Vector3.Cross(f, n), en = Vector3.Cross(e, n), unused;
			List<Vector3> halves = new List<Vector3> { f * 0.5f, e * 0.5f, n * radius };
			List<Vector3> normals = new List<Vector3> { n, fn / fn.magnitude, en / en.magnitude };
			return Union(t, Slabs(a, direction, (p + q - e) * 0.5f, halves, normals, out unused));
		}

		static float Union(float t, float u) { return t < 0f || u < 0f ? Inside : Math.Min(t, u); }

		/// <summary>A ray against the points whose offset from center along each unit normal is at most the sum of the
		/// half edges' lengths along it (a box, a swept box, a plate).</summary>
		static float Slabs(Vector3 origin, Vector3 direction, Vector3 center, List<Vector3> halves, List<Vector3> normals, out Vector3 normal)
		{
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			normal = -direction;
			foreach (Vector3 n in normals)
			{
				float extent = 0f;
				foreach (Vector3 h in halves) extent += Mathf.Abs(Vector3.Dot(h, n));
				float s = Vector3.Dot(origin - center, n), v = Vector3.Dot(direction, n);
				if (Mathf.Abs(v) < 1e-9f)
				{
					if (Mathf.Abs(s) > extent) return float.PositiveInfinity;
					continue;
				}
				float t1 = (-extent - s) / v, t2 = (extent - s) / v;
				if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
				if (t1 > enter) { enter = t1; normal = v > 0f ? -n : n; }
				if (t2 < exit) exit = t2;
				if (enter > exit) return float.PositiveInfinity;
			}
			if (exit < 0f) return float.PositiveInfinity;
			return enter < 0f ? Inside : enter;
		}

		/// <summary>A ray against the points within radius of the segment p–q.</summary>
		static float RayCapsule(Vector3 origin, Vector3 direction, Vector3 p, Vector3 q, float radius)
		{
			if ((OnSegment(p, q, origin) - origin).sqrMagnitude < radius * radius) return Inside;
			float t = Math.Min(RaySphere(origin, direction, p, radius), RaySphere(origin, direction, q, radius));
			Vector3 f = q - p;
			float length = f.magnitude;
			if (length == 0f) return t;
			f /= length;
			// The side: the ray's nearest approach to the axis, then back to where it meets the radius.
			Vector3 m = origin - p, mp = m - f * Vector3.Dot(m, f), dp = direction - f * Vector3.Dot(direction, f);
			float square = dp.sqrMagnitude;
			if (square < 1e-12f) return t;
			float nearest = -Vector3.Dot(mp, dp) / square;
			float gap = radius * radius - (mp + dp * nearest).sqrMagnitude;
			if (gap < 0f) return t;
			float side = nearest - Mathf.Sqrt(gap / square), along = Vector3.Dot(m + direction * side, f);
			return side >= 0f && along >= 0f && along <= length && side < t ? side : t;
		}

		static float RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius)
		{
			Vector3 m = origin - center;
			float nearest = -Vector3.Dot(m, direction);
			float gap = radius * radius - (m + direction * nearest).sqrMagnitude;
			if (gap < 0f) return float.PositiveInfinity;
			float t = nearest - Mathf.Sqrt(gap);
			return t >= 0f ? t : float.PositiveInfinity;
		}

		internal static Vector3 OnSegment(Vector3 p, Vector3 q, Vector3 x)
		{
			Vector3 f = q - p;
			float square = f.sqrMagnitude;
			return square == 0f ? p : p + f * Mathf.Clamp01(Vector3.Dot(x - p, f) / square);
		}

		/// <summary>The point of the solid box nearest to x (x itself inside it).</summary>
		internal static Vector3 OnBox(Vector3 center, Quaternion rotation, Vector3 half, Vector3 x)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (x - center);
			for (int i = 0; i < 3; ++i) local[i] = Mathf.Clamp(local[i], -half[i], half[i]);
			return center + rotation * local;
		}

		/// <summary>The point of the segment a–b nearest to a convex shape, given the shape's nearest point to any point.</summary>
		internal static Vector3 Nearest(Vector3 a, Vector3 b, Func<Vector3, Vector3> closest)
		{
			Vector3 e = b - a;
			if (e.sqrMagnitude == 0f) return a;
			// The squared distance to a convex shape is convex along the segment, its slope 2(x − closest(x))·e:
			// a bisection on the slope's sign finds its least.
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 40; ++i)
			{
				float mid = (lo + hi) * 0.5f;
				Vector3 x = a + e * mid;
				if (Vector3.Dot(x - closest(x), e) < 0f) lo = mid;
				else hi = mid;
			}
			return Vector3.Lerp(a, b, (lo + hi) * 0.5f);
		}

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
	}
}
