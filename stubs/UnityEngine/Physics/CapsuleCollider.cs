// Part of a stand-in for the Unity engine: CapsuleCollider, its height along the axis that direction names
// (0 x, 1 y, 2 z), its radius scaled by the larger of the object's other two scale axes.
namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		Vector3 _center = Vector3.zero;
		float _radius = 0.5f;
		float _height = 2f;
		int _direction = 1;

		public Vector3 center { get { return _center; } set { _center = value; } }
		public float radius { get { return _radius; } set { _radius = value; } }
		public float height { get { return _height; } set { _height = value; } }
		public int direction { get { return _direction; } set { _direction = value; } }

		internal override bool WorldSegment(out Vector3 p, out Vector3 q, out float radius)
		{
			Vector3 scale = Sweep.Abs(transform.lossyScale);
			Vector3 axis = Vector3.zero;
			axis[_direction] = 1f;
			radius = _radius * Mathf.Max(scale[(_direction + 1) % 3], scale[(_direction + 2) % 3]);
			float half = Mathf.Max(_height * scale[_direction] * 0.5f - radius, 0f);
			Vector3 center = transform.TransformPoint(_center);
			axis = transform.rotation * axis;
			p = center - axis * half;
			q = center + axis * half;
			return true;
		}
	}
}
