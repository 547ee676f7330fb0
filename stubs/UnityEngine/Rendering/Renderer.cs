// Part of a stand-in for the Unity engine: renderers and mesh filters. They keep their materials and meshes and
// draw nothing; with no view culling a renderer is visible while it is enabled on an active object.
namespace UnityEngine
{
	public class Renderer : Component
	{
		bool _enabled = true;
		Material[] _materials;
		/// <summary>Whether a camera has seen the renderer (for OnBecameVisible/OnBecameInvisible).</summary>
		internal bool _seen;

		/// <summary>A renderer starts with one blank material, as the game's renderers all have one.</summary>
		internal Renderer()
		{
			Material material = new Material(Shader.Find("Diffuse"));
			material.name = "Default-Diffuse";
			_materials = new Material[] { material };
		}

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool isVisible { get { return _enabled && Running; } }
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public bool useLightProbes { get; set; }
		public Transform lightProbeAnchor { get; set; }

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				if (_materials.Length == 0) _materials = new Material[1];
				_materials[0] = value;
			}
		}

		public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = (Material[])value.Clone(); } }

		/// <summary>This renderer's own copy of its material, made on first access, as the engine does.</summary>
		public Material material
		{
			get { return _materials.Length > 0 ? Own(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < _materials.Length; ++i) Own(i);
				return (Material[])_materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		Material Own(int index)
		{
			Material m = _materials[index];
			if (m == null || m._owner == this) return m;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			copy._owner = this;
			_materials[index] = copy;
			return copy;
		}

		/// <summary>The world box of the object's mesh (a unit box at the object when it has none).</summary>
		public Bounds bounds
		{
			get
			{
				Mesh mesh = Mesh;
				if (mesh == null) return new Bounds(transform.position, Vector3.one);
				Bounds local = mesh.bounds;
				Matrix4x4 m = transform.localToWorldMatrix;
				Bounds world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
				for (int i = 0; i < 8; ++i)
				{
					Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
					world.Encapsulate(m.MultiplyPoint3x4(corner));
				}
				return world;
			}
		}

		internal virtual Mesh Mesh
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter == null ? null : filter.sharedMesh;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		internal override Mesh Mesh { get { return sharedMesh; } }
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public bool autodestruct { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		Mesh _mesh;

		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }

		/// <summary>
		/// This filter's own mesh: a copy of the shared one made on first access, a new empty one when it has none,
		/// or the one assigned through this property, as the engine does.
		/// </summary>
		public Mesh mesh
		{
			get
			{
				if (_mesh == null || _mesh._owner != this)
				{
					_mesh = _mesh == null ? new Mesh() : _mesh.Copy();
					_mesh._owner = this;
				}
				return _mesh;
			}
			set
			{
				_mesh = value;
				if (value != null) value._owner = this;
			}
		}
	}
}
