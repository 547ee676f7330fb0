// Part of a stand-in for the Unity engine: BoxCollider, a box of its size around its centre in the object's space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		Vector3 _center = Vector3.zero;
		Vector3 _size = Vector3.one;

		public Vector3 center { get { return _center; } set { _center = value; } }
		public Vector3 size { get { return _size; } set { _size = value; } }
		public Vector3 extents { get { return _size * 0.5f; } set { _size = value * 2f; } }

		internal override bool WorldBox(out Vector3 center, out Quaternion rotation, out Vector3 half)
		{
			center = transform.TransformPoint(_center);
			rotation = transform.rotation;
			half = Sweep.Abs(Vector3.Scale(_size * 0.5f, transform.lossyScale));
			return true;
		}
	}
}
