// Part of a stand-in for the Unity engine: MeshCollider. Its shape is the box of its mesh's bounds in the object's
// space; with no mesh it has none. Until a mesh is set it uses its object's MeshFilter mesh, as the engine gives a
// mesh collider added to an object.
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		Mesh _sharedMesh;
		bool _meshSet;

		public Mesh sharedMesh
		{
			get
			{
				if (_meshSet) return _sharedMesh;
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
			set { _sharedMesh = value; _meshSet = true; }
		}

		internal override bool WorldBox(out Vector3 center, out Quaternion rotation, out Vector3 half)
		{
			Mesh mesh = sharedMesh;
			if (mesh == null) return base.WorldBox(out center, out rotation, out half);
			Bounds b = mesh.bounds;
			center = transform.TransformPoint(b.center);
			rotation = transform.rotation;
			half = Sweep.Abs(Vector3.Scale(b.extents, transform.lossyScale));
			return true;
		}
	}
}
