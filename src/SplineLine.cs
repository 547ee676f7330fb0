/*
 * Builds a tube mesh once in Start along the spline from the Spline component. Build samples the
 * spline at evenly spaced parameters and places a ring of vertices around each sample, facing
 * along the tangent. It converts the rings into this object's local space and joins neighbouring
 * rings with quads. When the spline-lines editor layer is on, Update also draws the spline for
 * debugging.
 */
using UnityEngine;

public class SplineLine : MonoBehaviour {

	CatmullRomSpline _spline;
	MeshFilter _meshFilter;
	Mesh _mesh;

	public float _radius = 0.2f;
	public int _sides = 6;
	public int _segments = 10;

	// Use this for initialization
	void Start () {

		// Get spline
		if (GetComponent<Spline>() == null){

			// Without a Spline component there is nothing to build, so the whole object is
			// removed.
			Debug.LogError("Spotlight has no \"_spline\" assigned.");
			Destroy(gameObject);
			return;
		}

		_spline = GetComponent<Spline>()._Spline;

		_meshFilter = gameObject.GetComponent<MeshFilter>();
		// The mesh is built only here, so later changes to _radius, _sides or _segments do not
		// take effect until Build runs again.
		_meshFilter.mesh = _mesh = new Mesh();
		_mesh.name = "Line";

		Build();
	}

	// Update is called once per frame
	void Update () {

		if (EditorInterface.Get._layerSplineLines){
		
			_spline.DebugRender(Color.green, _segments);
		}
	}

	void Build(){

		// Each ring has one extra vertex that repeats the first, so the u coordinate can run fully
		// from 0 to 1. With defaults of 6 sides and 10 segments there are 7*11 = 77 vertices.
		Vector3[] vertices = new Vector3[(_sides+1)*(_segments+1)];
		Vector2[] uvs = new Vector2[(_sides+1)*(_segments+1)];
		Vector3[] normals = new Vector3[(_sides+1)*(_segments+1)];

		for (int i = 0; i <= _segments; i ++){
		
			// Get current spline position
			float pos = (float)i / _segments;

			Vector3 position;
			Vector3 tangent;
			_spline.Evaluate(pos, out position, out tangent);

			// Facing along the tangent keeps each ring's local XY circle at right angles to the
			// curve.
			Quaternion lookRot = Quaternion.LookRotation(tangent, Vector3.up);

			for (int j = 0; j <= _sides; j++){
			
				float rad = (float)j / _sides;
				Vector3 currPos = Vector3.zero;
				currPos.x = Mathf.Cos(rad*Mathf.PI*2)*_radius;
				currPos.y = Mathf.Sin(rad*Mathf.PI*2)*_radius;

				currPos = lookRot * currPos;

				// Spline positions are in world space, so they are converted into this object's
				// local space for the mesh.
				Vector3 vert = transform.InverseTransformPoint(position+currPos);
				Vector3 n = transform.InverseTransformDirection(currPos-position).normalized;

				// Vertices are stored ring by ring; vertex j of ring i is at (_sides+1)*i + j.
				int arrPos = (_sides+1)*i+j;
				vertices[arrPos] = vert;
				normals[arrPos] = n;
				uvs[arrPos] = new Vector2(pos, rad);
			}
		}

		// Each quad between rings i and i+1 needs two triangles, so 6 indices. The defaults give
		// 6*10*6 = 360 indices.
		int[] triangles = new int[_sides*_segments*6];
		for (int i = 0; i < _segments; i ++){
			for (int j = 0; j < _sides; j ++){
			
				int t1 = (_sides+1)*i + j + 1;
				int t2 = (_sides+1)*(i+1) + j + 1;
				int t3 = (_sides+1)*i + j;
				int t4 = (_sides+1)*(i+1) + j;
				triangles[(_sides*i+j)*6]   = t1;
				triangles[(_sides*i+j)*6+1] = t2;
				triangles[(_sides*i+j)*6+2] = t4;

				triangles[(_sides*i+j)*6+3] = t1;
				triangles[(_sides*i+j)*6+4] = t4;
				triangles[(_sides*i+j)*6+5] = t3;
			}
		}

		_mesh.vertices = vertices;
		_mesh.uv = uvs;
		_mesh.normals = normals;
		_mesh.triangles = triangles;

	}
}
