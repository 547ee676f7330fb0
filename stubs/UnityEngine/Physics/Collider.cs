// Part of a stand-in for the Unity engine: Collider. It has no physics world behind it: a collider is a shape that the
// physics queries (Physics.Raycast and the casts) test, and whose bounds the code reads.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		internal bool _enabled = true;
		internal bool _isTrigger;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool isTrigger { get { return _isTrigger; } set { _isTrigger = value; } }

		/// <summary>The rigidbody of the collider's object or of the nearest parent that has one.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		/// <summary>The world-space box around the collider's shape; empty for a collider with no shape.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 center, half, p, q;
				Quaternion rotation;
				float radius;
				if (WorldBox(out center, out rotation, out half))
					return new Bounds(center, (Sweep.Abs(rotation * Vector3.right) * half.x + Sweep.Abs(rotation * Vector3.up) * half.y + Sweep.Abs(rotation * Vector3.forward) * half.z) * 2f);
				if (WorldSegment(out p, out q, out radius))
					return new Bounds((p + q) * 0.5f, Sweep.Abs(q - p) + Vector3.one * (2f * radius));
				return new Bounds();
			}
		}

		/// <summary>A ray against this collider alone.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			return Cast(ray.origin, ray.origin, 0f, ray.direction, distance, out hitInfo);
		}

		/// <summary>The world shape of a box-shaped collider: its centre, rotation and half size.</summary>
		internal virtual bool WorldBox(out Vector3 center, out Quaternion rotation, out Vector3 half)
		{
			center = half = Vector3.zero;
			rotation = Quaternion.identity;
			return false;
		}

		/// <summary>The world shape of a round collider: the points within radius of the segment p–q.</summary>
		internal virtual bool WorldSegment(out Vector3 p, out Vector3 q, out float radius)
		{
			p = q = Vector3.zero;
			radius = 0f;
			return false;
		}

		/// <summary>Moves the segment a–b, rounded by radius, along direction (a unit vector) and reports where it first
		/// touches this collider within distance. A shape that touches the collider where it starts does not hit it,
		/// as the engine's ray, sphere and capsule casts do not.</summary>
		internal bool Cast(Vector3 a, Vector3 b, float radius, Vector3 direction, float distance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Vector3 center, half, p, q, normal;
			Quaternion rotation;
			float round, t;
			Func<Vector3, Vector3> closest;
			if (WorldBox(out center, out rotation, out half))
			{
				t = Sweep.Box(center, rotation, half, a, b, radius, direction, out normal);
				closest = x => Sweep.OnBox(center, rotation, half, x);
				round = 0f;
			}
			else if (WorldSegment(out p, out q, out round))
			{
				t = Sweep.Capsule(p, q, round + radius, a, b, direction);
				closest = x => Sweep.OnSegment(p, q, x);
				normal = -direction;
			}
			else return false;
			if (t < 0f || t > distance || float.IsPositiveInfinity(t)) return false;
			// The contact: the point of the collider nearest to the moved shape, and for a round collider the
			// surface normal there; a box gives the normal of the face the shape met.
			Vector3 near = Sweep.Nearest(a + direction * t, b + direction * t, closest);
			Vector3 touch = closest(near);
			if (round > 0f && (near - touch).sqrMagnitude > 0f) normal = (near - touch).normalized;
			hit._point = touch + normal * round;
			hit._normal = normal;
			hit._distance = t;
			hit._collider = this;
			return true;
		}

		/// <summary>Whether the sphere at position with radius touches or overlaps this collider.</summary>
		internal bool Overlaps(Vector3 position, float radius)
		{
			Vector3 center, half, p, q;
			Quaternion rotation;
			float round;
			if (WorldBox(out center, out rotation, out half))
				return (Sweep.OnBox(center, rotation, half, position) - position).sqrMagnitude <= radius * radius;
			if (WorldSegment(out p, out q, out round))
				return (Sweep.OnSegment(p, q, position) - position).sqrMagnitude <= (round + radius) * (round + radius);
			return false;
		}
	}
}
