// Part of a stand-in for the Unity engine: RaycastHit, what a physics query found.
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Vector3 _point, _normal;
		internal float _distance;
		internal Collider _collider;

		public Vector3 point { get { return _point; } set { _point = value; } }
		public Vector3 normal { get { return _normal; } set { _normal = value; } }
		public float distance { get { return _distance; } set { _distance = value; } }
		public Collider collider { get { return _collider; } }
		public Rigidbody rigidbody { get { return _collider != null ? _collider.attachedRigidbody : null; } }

		/// <summary>The rigidbody's transform when the collider has one, as in the engine; else the collider's.</summary>
		public Transform transform
		{
			get
			{
				Rigidbody body = rigidbody;
				if (body != null) return body.transform;
				return _collider != null ? _collider.transform : null;
			}
		}
	}
}
