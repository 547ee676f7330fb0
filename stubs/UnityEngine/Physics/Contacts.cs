// Part of a stand-in for the Unity engine: the contact messages of each fixed step. Nothing is simulated: after
// FixedUpdate the shapes of the scene's colliders are tested as they stand, and the pairs that touch get the engine's
// OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Engine
	{
		static partial void OnPhysicsStep() { Physics.Step(); }
	}

	public static partial class Physics
	{
		/// <summary>A touching pair of one step: a trigger contact or a collision, with where they meet (normal from b towards a).</summary>
		class Contact
		{
			internal Collider _a, _b;
			internal Rigidbody _bodyA, _bodyB;
			internal bool _trigger;
			internal Vector3 _point, _normal;
		}

		/// <summary>The pairs that touched at the last step, in the order they were found, by their pair key.</summary>
		static readonly Dictionary<long, Contact> _contacts = new Dictionary<long, Contact>();
		static readonly List<long> _order = new List<long>();

		/// <summary>Forgets the contacts and the ignored pairs: a fresh player.</summary>
		internal static void Reset()
		{
			_contacts.Clear();
			_order.Clear();
			_ignoredPairs.Clear();
		}

		/// <summary>Finds the touching pairs and sends their messages: the ended pairs' exits first, then enter for a new
		/// pair and stay for one that touched at the last step. A pair that ends because a collider was destroyed sends
		/// nothing, as in the engine.</summary>
		internal static void Step()
		{
			List<Collider> colliders = Colliders(-1);
			Bounds[] bounds = new Bounds[colliders.Count];
			Rigidbody[] bodies = new Rigidbody[colliders.Count];
			for (int i = 0; i < colliders.Count; ++i)
			{
				bounds[i] = colliders[i].bounds;
				bodies[i] = colliders[i].attachedRigidbody;
			}
			Dictionary<long, Contact> found = new Dictionary<long, Contact>();
			List<long> order = new List<long>();
			for (int i = 0; i < colliders.Count; ++i)
				for (int j = i + 1; j < colliders.Count; ++j)
				{
					Collider a = colliders[i], b = colliders[j];
					Rigidbody ra = bodies[i], rb = bodies[j];
					long key = Pair(a, b);
					// A pair needs a rigidbody, and the colliders of one body never touch each other.
					if (ra == rb || !bounds[i].Intersects(bounds[j]) || _ignoredPairs.Contains(key)) continue;
					bool trigger = a._isTrigger || b._isTrigger;
					if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
					Vector3 point, normal;
					if (!Touch(a, b, out point, out normal)) continue;
					found[key] = new Contact { _a = a, _b = b, _bodyA = ra, _bodyB = rb, _trigger = trigger, _point = point, _normal = normal };
					order.Add(key);
				}
			List<Contact> ended = new List<Contact>();
			foreach (long key in _order)
			{
				Contact last = _contacts[key], now;
				if (!found.TryGetValue(key, out now) || now._trigger != last._trigger) ended.Add(last);
			}
			List<KeyValuePair<Contact, bool>> current = new List<KeyValuePair<Contact, bool>>();
			foreach (long key in order)
			{
				Contact last;
				bool stay = _contacts.TryGetValue(key, out last) && last._trigger == found[key]._trigger;
				current.Add(new KeyValuePair<Contact, bool>(found[key], stay));
			}
			_contacts.Clear();
			foreach (KeyValuePair<long, Contact> f in found) _contacts.Add(f.Key, f.Value);
			_order.Clear();
			_order.AddRange(order);
			foreach (Contact c in ended) Send(c, "Exit");
			foreach (KeyValuePair<Contact, bool> c in current) Send(c.Key, c.Value ? "Stay" : "Enter");
		}

		/// <summary>Sends the phase's trigger message (with the other collider) or collision message (with a Collision) to both sides.</summary>
		static void Send(Contact c, string phase)
		{
			if (!c._a || !c._b) return;
			if (c._trigger)
			{
				Send(c._a, c._bodyA, "OnTrigger" + phase, c._b);
				Send(c._b, c._bodyB, "OnTrigger" + phase, c._a);
			}
			else
			{
				bool exit = phase == "Exit";
				Send(c._a, c._bodyA, "OnCollision" + phase, Hit(c._bodyA, c._b, c._bodyB, c._point, c._normal, exit));
				Send(c._b, c._bodyB, "OnCollision" + phase, Hit(c._bodyB, c._a, c._bodyA, c._point, -c._normal, exit));
			}
		}

		/// <summary>A message goes to the scripts of the collider's object and of its rigidbody's object when that is
		/// another one, disabled scripts too; an inactive object gets none.</summary>
		static void Send(Collider self, Rigidbody body, string message, object value)
		{
			GameObject own = self.gameObject;
			if (own._active) own.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
			if (body && body.gameObject != own && body.gameObject._active) body.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>The Collision that self's side gets: the other collider and rigidbody, the contact (normal from the
		/// other towards self) and the impact, the relative velocity (every body's mass is 1). An exit has no contact and
		/// no impact.</summary>
		static Collision Hit(Rigidbody body, Collider other, Rigidbody otherBody, Vector3 point, Vector3 normal, bool exit)
		{
			Collision hit = new Collision();
			hit._collider = other;
			hit._rigidbody = otherBody;
			if (exit) return hit;
			hit._contacts = new ContactPoint[] { new ContactPoint { _point = point, _normal = normal } };
			Vector3 relative = (otherBody != null ? otherBody.velocity : Vector3.zero) - (body != null ? body.velocity : Vector3.zero);
			hit._impactForceSum = relative;
			return hit;
		}

		#region shapes

		/// <summary>Whether the shapes of a and b touch or overlap; point is where they meet, normal the unit direction
		/// from b towards a. A box (box, mesh) is tested against a box by separating axes and against a round shape
		/// (sphere, capsule) by its nearest point; two round shapes by the distance of their segments.</summary>
		static bool Touch(Collider a, Collider b, out Vector3 point, out Vector3 normal)
		{
			Vector3 ca, ha, cb, hb, pa, qa, pb, qb;
			Quaternion ra, rb;
			float radiusa, radiusb;
			bool boxa = a.WorldBox(out ca, out ra, out ha), rounda = a.WorldSegment(out pa, out qa, out radiusa);
			bool boxb = b.WorldBox(out cb, out rb, out hb), roundb = b.WorldSegment(out pb, out qb, out radiusb);
			if (boxa && boxb) return Boxes(ca, ra, ha, cb, rb, hb, out point, out normal);
			if (rounda && boxb) return BoxRound(cb, rb, hb, pa, qa, radiusa, out point, out normal);
			if (boxa && roundb)
			{
				bool touch = BoxRound(ca, ra, ha, pb, qb, radiusb, out point, out normal);
				normal = -normal;
				return touch;
			}
			point = normal = Vector3.zero;
			if (!rounda || !roundb) return false;
			Vector3 sa = Sweep.Nearest(pa, qa, x => Sweep.OnSegment(pb, qb, x)), sb = Sweep.OnSegment(pb, qb, sa);
			float distance = (sa - sb).magnitude;
			if (distance > radiusa + radiusb) return false;
			normal = distance > 0f ? (sa - sb) / distance : Vector3.up;
			point = (sa - normal * radiusa + sb + normal * radiusb) * 0.5f;
			return true;
		}

		/// <summary>A box against the points within radius of the segment p–q; normal from the box towards the round shape.</summary>
		static bool BoxRound(Vector3 center, Quaternion rotation, Vector3 half, Vector3 p, Vector3 q, float radius, out Vector3 point, out Vector3 normal)
		{
			Vector3 s = Sweep.Nearest(p, q, x => Sweep.OnBox(center, rotation, half, x)), near = Sweep.OnBox(center, rotation, half, s);
			float distance = (s - near).magnitude;
			point = normal = Vector3.zero;
			if (distance > radius) return false;
			if (distance > 1e-4f)
			{
				normal = (s - near) / distance;
				point = (near + s - normal * radius) * 0.5f;
				return true;
			}
			// The segment reaches into the box: out through the face nearest to its point there.
			Vector3 local = Quaternion.Inverse(rotation) * (s - center), axis = Vector3.zero;
			int face = 0;
			for (int i = 1; i < 3; ++i)
				if (half[i] - Mathf.Abs(local[i]) < half[face] - Mathf.Abs(local[face])) face = i;
			axis[face] = local[face] < 0f ? -1f : 1f;
			normal = rotation * axis;
			point = s + normal * (half[face] - Mathf.Abs(local[face]));
			return true;
		}

		/// <summary>Two boxes by separating axes (the faces' and the edges' cross products); normal from b towards a along
		/// the axis of least overlap, point where the two boxes' nearest points meet.</summary>
		static bool Boxes(Vector3 ca, Quaternion ra, Vector3 ha, Vector3 cb, Quaternion rb, Vector3 hb, out Vector3 point, out Vector3 normal)
		{
			Vector3[] ua = { ra * Vector3.right, ra * Vector3.up, ra * Vector3.forward };
			Vector3[] ub = { rb * Vector3.right, rb * Vector3.up, rb * Vector3.forward };
			List<Vector3> axes = new List<Vector3>(ua);
			axes.AddRange(ub);
			foreach (Vector3 x in ua)
				foreach (Vector3 y in ub)
				{
					Vector3 n = Vector3.Cross(x, y);
					if (n.sqrMagnitude > 1e-6f) axes.Add(n / n.magnitude);
				}
			Vector3 offset = ca - cb;
			float least = float.PositiveInfinity;
			point = normal = Vector3.zero;
			foreach (Vector3 axis in axes)
			{
				float along = Vector3.Dot(offset, axis), overlap = -Mathf.Abs(along);
				for (int i = 0; i < 3; ++i) overlap += Mathf.Abs(Vector3.Dot(ua[i], axis)) * ha[i] + Mathf.Abs(Vector3.Dot(ub[i], axis)) * hb[i];
				if (overlap < 0f) return false;
				if (overlap < least)
				{
					least = overlap;
					normal = along < 0f ? -axis : axis;
				}
			}
			// Projecting to one box and back again closes on a point of both.
			Vector3 onA = ca, onB = cb;
			for (int i = 0; i < 8; ++i)
			{
				onB = Sweep.OnBox(cb, rb, hb, onA);
				onA = Sweep.OnBox(ca, ra, ha, onB);
			}
			point = (onA + onB) * 0.5f;
			return true;
		}

		#endregion
	}
}
