// Part of a stand-in for the Unity engine: meshes. A mesh keeps its arrays (copied in and out, as the engine does)
// and computes its bounds and combinations for real.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		Vector3[] _normals = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		Color[] _colors = new Color[0];
		int[] _triangles = new int[0];
		Bounds _bounds;
		/// <summary>The MeshFilter whose instance this mesh is (MeshFilter.mesh makes one on first access).</summary>
		internal MeshFilter _owner;

		public Mesh() { }

		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = (Color[])value.Clone(); } }
		public int vertexCount { get { return _vertices.Length; } }
		public Bounds bounds { get { return _bounds; } set { _bounds = value; } }

		/// <summary>Setting the triangles recomputes the bounds, as the engine does.</summary>
		public int[] triangles
		{
			get { return (int[])_triangles.Clone(); }
			set
			{
				_triangles = (int[])value.Clone();
				RecalculateBounds();
			}
		}

		public void Clear()
		{
			_vertices = new Vector3[0];
			_normals = new Vector3[0];
			_uv = new Vector2[0];
			_colors = new Color[0];
			_triangles = new int[0];
			_bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				_bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			foreach (Vector3 v in _vertices) b.Encapsulate(v);
			_bounds = b;
		}

		/// <summary>Reorders the mesh for the GPU: nothing to do here.</summary>
		public void Optimize() { }

		/// <summary>One mesh of all the instances' vertices moved by their matrices, triangles renumbered after each other.</summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> vertices = new List<Vector3>(), normals = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();
			List<Color> colors = new List<Color>();
			List<int> triangles = new List<int>();
			bool anyNormals = false, anyUv = false, anyColors = false;
			foreach (CombineInstance ci in combine)
				if (ci.mesh != null)
				{
					anyNormals |= ci.mesh._normals.Length > 0;
					anyUv |= ci.mesh._uv.Length > 0;
					anyColors |= ci.mesh._colors.Length > 0;
				}
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null) continue;
				int first = vertices.Count;
				for (int i = 0; i < m._vertices.Length; ++i)
				{
					vertices.Add(ci.transform.MultiplyPoint3x4(m._vertices[i]));
					if (anyNormals) normals.Add(i < m._normals.Length ? ci.transform.MultiplyVector(m._normals[i]).normalized : Vector3.zero);
					if (anyUv) uv.Add(i < m._uv.Length ? m._uv[i] : Vector2.zero);
					if (anyColors) colors.Add(i < m._colors.Length ? m._colors[i] : Color.white);
				}
				foreach (int t in m._triangles) triangles.Add(first + t);
			}
			_vertices = vertices.ToArray();
			_normals = normals.ToArray();
			_uv = uv.ToArray();
			_colors = colors.ToArray();
			_triangles = triangles.ToArray();
			RecalculateBounds();
		}

		internal Mesh Copy()
		{
			Mesh copy = new Mesh();
			copy.name = name + " Instance";
			copy._vertices = _vertices;
			copy._normals = _normals;
			copy._uv = _uv;
			copy._colors = _colors;
			copy._triangles = _triangles;
			copy._bounds = _bounds;
			return copy;
		}
	}
}
