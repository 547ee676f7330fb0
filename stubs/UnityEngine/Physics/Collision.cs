// Part of a stand-in for the Unity engine: Collision and ContactPoint, what the collision messages carry (Contacts.cs
// fills them).
namespace UnityEngine
{
	public struct ContactPoint
	{
		internal Vector3 _point, _normal;

		public Vector3 point { get { return _point; } }
		public Vector3 normal { get { return _normal; } }
	}

	public class Collision
	{
		internal Rigidbody _rigidbody;
		internal Collider _collider;
		internal ContactPoint[] _contacts = new ContactPoint[0];
		internal Vector3 _impactForceSum;

		public Rigidbody rigidbody { get { return _rigidbody; } }
		public Collider collider { get { return _collider; } }
		public ContactPoint[] contacts { get { return _contacts; } }
		public Vector3 impactForceSum { get { return _impactForceSum; } }
	}
}
