// Part of a stand-in for the Unity engine: SphereCollider, scaled by the largest axis of the object's scale.
namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		Vector3 _center = Vector3.zero;
		float _radius = 0.5f;

		public Vector3 center { get { return _center; } set { _center = value; } }
		public float radius { get { return _radius; } set { _radius = value; } }

		internal override bool WorldSegment(out Vector3 p, out Vector3 q, out float radius)
		{
			Vector3 scale = Sweep.Abs(transform.lossyScale);
			p = q = transform.TransformPoint(_center);
			radius = _radius * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
			return true;
		}
	}
}
