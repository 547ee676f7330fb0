/*
 * Draws a flat vision cone from this object's position along its right axis, clips it against
 * level geometry with raycasts, and builds a per-player "spotted" level that tints the cone and
 * can report a caught player. Start builds the mesh and its triangle indices once; each LateUpdate
 * rewrites only vertex positions. The vertex layout ties GenerateMesh, GenerateCone and
 * UpdateFringeVertices together: the first _segments vertices are the outline with the apex at
 * index 0, followed by two fringe vertices per outline vertex. SetEnabled, OnEnable and OnDisable
 * share ignore flags so a change made by SetEnabled is not handled twice, and a disable from
 * outside fades the cone out.
 */
using System.Collections;
using UnityEngine;

public class LightCone : PidBehaviour {

	public const int FRINGE_SMOOTHE_SIZE = 2;

	public float _radius = 1f;
	public float _length = 5f;
	public int _segments = 15;

	public Color _colorNormal = new Color(0.32f,0.78f,1f,0.4f);
	public Color _colorSpotted = new Color(1f,0f,0f,0.6f);
	public Color _fringeColorInner = new Color(0f,0f,0f,0.2f);
	public Color _fringeColorOuter = new Color(0f,0f,0f,0f);

	public float _fadeInInSeconds = 0.15f;
	public float _fadeOutInSeconds = 1f;
	
	private PlayerBase _foundPlayer = null;
	/// <summary>
	/// Per-player spotted level in 0..1, indexed by player number; Start allocates two slots. The
	/// larger of the two drives the cone colour.
	/// </summary>
	private float[] _spottedFactor;
	/// <summary>
	/// Per-player hold time, reset to 0.333 s while the player is seen; the spotted level only
	/// decays after it runs out.
	/// </summary>
	private float[] _spottedTimer;
	/// <summary>
	/// Per-player distance from the cone origin to the player's box this frame, or -1 when not
	/// seen; reset at the start of each LateUpdate.
	/// </summary>
	private float[] _wasSpotted;

	private int _collisionMask;
	
	public bool _fringe = true;
	public float _fringeSize = 0.5f;
	public float _fringeSizeInner = 0.3f;
	public bool _noIntersection = false;
	public int _refineSteps = 0;

	/// <summary>
	/// Each ignore flag is consumed by the next OnDisable or OnEnable, so a change made by
	/// SetEnabled does not start a fade or run SetEnabled again.
	/// </summary>
	private bool _ignoreDisable = true;
	private bool _ignoreEnable = false;
	/// <summary>
	/// Last state requested through SetEnabled; OnEnable turns the component back off while this is
	/// false.
	/// </summary>
	private bool _enabled = true;
	
	private Transform _spotlight = null;
	
	private Mesh _mesh;
	
	public AudioClip _caughtSound = null;
	private AudioObject _soundObject = null;

	/// <summary>
	/// Overall opacity multiplier, moved toward 1 in LateUpdate and toward 0 in FadeOut at 4 per
	/// second, so a full swing takes 0.25 s.
	/// </summary>
	private float _fade;

	public override void Start () {
		
		// GenerateCone splits its arc into _segments-2 steps, so small counts are raised to five.
		_segments = Mathf.Max(5,_segments);
		
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
		if(meshFilter == null) {
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		_mesh = meshFilter.mesh;
		
		_foundPlayer = null;
		
		_spottedFactor = new float[2];
		_spottedFactor[0] = 0;
		_spottedFactor[1] = 0;
		
		_spottedTimer = new float[2];
		_spottedTimer[0] = 0;
		_spottedTimer[1] = 0;
		
		_wasSpotted = new float[2];
		_wasSpotted[0] = -1;
		_wasSpotted[1] = -1;
		
		_collisionMask = 1 << LayerMask.NameToLayer("Static") | 1 << LayerMask.NameToLayer("Dynamic") | 1 << LayerMask.NameToLayer("EtherealColliders");
		
		_spotlight = transform.FindChild("Spotlight");
		
			// Builds UVs and triangles once for a zeroed buffer of _segments*3 vertices;
			// LateUpdate replaces only the positions, so the count must stay the same after Start.
			GenerateMesh(_mesh,_segments,new Vector3[_segments*3]);
		
		SetEnabled(enabled);
	}
	
	/// <summary>
	/// Outline vertex i gets UV (0, i/VertexCount); both fringe vertices of outline vertex i get
	/// (1, (i-VertexCount)/VertexCount), so with 15 segments vertex 3's fringe pair has v = -12/15.
	/// </summary>
	private static void GenerateMesh(Mesh m, int VertexCount, Vector3[] vertices) {
		m.Clear();
		m.vertices = vertices;
		
		Vector2[] uvs = new Vector2[VertexCount*3];
		for(int i = 0; i < VertexCount; i++) {
			uvs[i] = new Vector2(0,(float)i/(float)VertexCount);
		}
		for(int i = 0; i < VertexCount; i++) {
			uvs[i*2+VertexCount+1] = uvs[i*2+VertexCount] = new Vector2(1,(float)(i-VertexCount)/(float)VertexCount);
		}
		
		// VertexCount-1 fan triangles plus three fringe triangles per outline edge; with 15
		// segments that is 59 triangles and 177 indices.
		int[] triangles = new int[(VertexCount-1+VertexCount*3)*3];
		GenerateLightConeTriangles(triangles,VertexCount);
		
		m.uv = uvs;
		m.triangles = triangles;
	}
	
	private static void GenerateLightConeTriangles(int[] tris, int VertexCount) {
		// Fan around apex 0 over consecutive outline vertices; in the last iteration i+2 wraps to
		// 0.
		for(int i = 0; i < VertexCount-1; i++) {
			tris[i*3]   = 0;
			tris[i*3+1] = (i+1)%VertexCount;
			tris[i*3+2] = (i+2)%VertexCount;
		}
		// For edge i to i+1, t0 and t1 form a quad between the edge and the fringe band (the
		// second fringe vertex of i and the first of i+1), and t2 fills the corner between vertex
		// i's own two fringe vertices.
		for(int i = 0; i < VertexCount; i++) {
			
			// Fringe triangle slots follow the VertexCount-1 fan triangles.
			int t0 = i*3+(VertexCount-1);   //Fläche oben
			int t1 = (i*3)+1+(VertexCount-1); //Fläche links
			int t2 = (i*3)+2+(VertexCount-1); //Fläche unten
					tris[t0*3] = VertexCount+i*2+1; //L
					tris[t0*3+1] = VertexCount+(i+1)%VertexCount*2; //R
					tris[t0*3+2] = i; //C
					tris[t1*3] = i;
					tris[t1*3+1] = VertexCount+(i+1)%VertexCount*2;
					tris[t1*3+2] = (i+1)%VertexCount;
					tris[t2*3] = i;
					tris[t2*3+1] = VertexCount+i*2;
					tris[t2*3+2] = VertexCount+i*2+1;
			
		}
	}
	
	/// <summary>
	/// Bisects the angle between two rays from origin. Each step casts one ray along the normalized
	/// mid direction, using the mean of the two lengths. A hit moves the dir2 end to the midpoint
	/// and a miss moves the dir1 end; when steps reaches zero, the dir1 end is returned as a point.
	/// </summary>
	private Vector3 RefineIntersection(Vector3 origin, Vector3 dir1, float distance1, Vector3 dir2, float distance2, int steps) {
		if(steps == 0)
			return origin+dir1*distance1;
		Vector3 dir = (dir1+dir2).normalized;
		float dist = (distance1+distance2)*0.5f;
		RaycastHit hit;
		if(Physics.Raycast(origin,dir,out hit,dist,_collisionMask)) {
			return RefineIntersection(origin,dir1,distance1,dir,dist,steps-1);
		}else{
			return RefineIntersection(origin,dir,dist,dir2,distance2,steps-1);
		}
	}
	
	/// <summary>
	/// Used for a vertex that is shorter than its neighbour: a hit replaces the dir1 end with the
	/// mid ray at its real hit distance, a miss replaces the dir2 end, and the dir1 end is
	/// returned.
	/// </summary>
	private Vector3 RefineIntersectionNegative(Vector3 origin, Vector3 dir1, float distance1, Vector3 dir2, float distance2, int steps) {
		if(steps == 0)
			return origin+dir1*distance1;
		Vector3 dir = (dir1+dir2).normalized;
		float dist = (distance1+distance2)*0.5f;
		RaycastHit hit;
		if(Physics.Raycast(origin,dir,out hit,dist,_collisionMask)) {
			return RefineIntersectionNegative(origin,dir,hit.distance,dir2,distance2,steps-1);
		}else{
			return RefineIntersectionNegative(origin,dir1,distance1,dir,dist,steps-1);
		}
	}

	/// <summary>
	/// When this returns true, UpdateFringeVertices collapses a fringe vertex onto the previous
	/// one; the shown body returns false.
	/// </summary>
	private static bool CheckDistance(Vector3[] v, int VertexCount, Vector3 planeNormal, float fringeSize, Vector3 vertex) {
		return false;
	}
	
	/// <summary>
	/// Fills slots VertexCount+2i and VertexCount+2i+1 for each outline vertex i, offsetting it by
	/// fringeSize along the in-plane normal of the edge before it and of the edge after it.
	/// </summary>
	private static void UpdateFringeVertices(Vector3[] v, int VertexCount, Vector3 planeNormal, float fringeSize) {
		
		Vector3[] normals = new Vector3[VertexCount];
		for(int i = 0; i < VertexCount; i++) {
			// Edge i runs to vertex i+1 and wraps, so the last edge joins back to the apex.
			Vector3 lineUp = v[(i+1)%VertexCount] - v[i];
			normals[i] = Vector3.Cross(lineUp,planeNormal).normalized;
		}
		
		Vector3[] angleNormals = new Vector3[VertexCount];
		for(int i = 0; i < VertexCount; i++) {
			angleNormals[i] = (normals[(i+VertexCount-1)%VertexCount] + normals[i]).normalized;
		}
		
		Vector3 last = v[0];
		for(int i = 0; i < VertexCount; i++) {
			// For i = 0 the previous edge is the wrapped last one.
			v[i*2+VertexCount] = v[i] + normals[(i+VertexCount-1)%VertexCount] * fringeSize;
			if(0 != i && CheckDistance(v,VertexCount,planeNormal,fringeSize,v[i*2+VertexCount]) == true) {
				v[i*2+VertexCount] = last;
			}else{
				last = v[i*2+VertexCount];
			}
			
			v[i*2+VertexCount+1] = v[i] + normals[i] * fringeSize;
			if(CheckDistance(v,VertexCount,planeNormal,fringeSize,v[i*2+VertexCount+1]) == true) {
				v[i*2+VertexCount+1] = last;
			}else{
				last = v[i*2+VertexCount+1];
			}
		}
	}
	
	private static void GenerateDisc(Vector3[] v, int VertexCount, Vector3 planeNormal, Vector3 right, Vector3 location, float size) {
		size *= 0.5f;
		Vector3 temp = right*size;
		for(int i = 0; i < VertexCount; i++) {
			// Integer VertexCount/2 centres the sweep: with 15 vertices the angles run from -168°
			// in 24° steps.
			float angle = (float)(i-VertexCount/2)/(float)VertexCount*360f;
			Quaternion q = Quaternion.AngleAxis(angle,planeNormal);
			v[i] = location + q * temp;
		}
	}
	
	private static bool GenerateCone(Vector3[] v, int VertexCount, Vector3 planeNormal, Vector3 origin, Vector3 end, float size) {
		size *= 0.5f;
		float length0 = (end - origin).magnitude;
		Vector3 temp0 = ((origin - end) / length0) * size;

		// This is the angle at the end circle's centre between the direction back to origin and a
		// tangent point, 90° minus asin(radius/length). With radius 0.5 and length 5 it is about
		// 84.3°. It is NaN when the radius exceeds the length, and nothing is written in that
		// case.
		float angle1 = (1.57079637f - Mathf.Asin(Mathf.Sin(1.57079637f) / length0 * size)) / Mathf.PI * 180f;
		if(angle1 < 0.1f || float.IsNaN(angle1))
			return false;
		float angle = (360f - angle1);

		// The arc runs from 360-angle1 down to angle1 around the far side, so VertexCount-1 points
		// land on both tangent points; in the example, 191.5° over 13 steps gives about 14.7° per
		// step.
		float stepSize = (angle - angle1) / (VertexCount-2);
		Quaternion rotAdd = Quaternion.AngleAxis(-stepSize,-planeNormal);
		Vector3 temp = Quaternion.AngleAxis(angle,-planeNormal) * temp0;
		
		v[0] = origin;
		for(int i = 0; i < VertexCount-1; i++) {
			v[i+1] = end + temp;
			temp = rotAdd * temp;
		}
		
		return true;
	}

	/// <summary>
	/// Arms the ignore flag for the OnEnable or OnDisable that setting enabled will trigger.
	/// Enabling from a disabled state also clears both spotted levels.
	/// </summary>
	public void SetEnabled(bool b) {
		_enabled = b;
		if(enabled == false && b == true) {
			_spottedFactor[0] = 0;
			_spottedFactor[1] = 0;
			_ignoreDisable = false;
			_ignoreEnable = true;
		}else if(enabled == true && b == false) {
			_ignoreEnable = false;
			_ignoreDisable = true;
		}
		enabled = b;
		GetComponent<MeshRenderer>().enabled = b;
		_foundPlayer = null;
	}

	public override void OnDestroy() {
		base.OnDestroy();
		AudioObject.Release(ref _soundObject);
	}

	private void OnEnable() {
		if(!MM.Get.InGameState()) {
			return;
		}
		if(_enabled == false) {
			SetEnabled(false);
			return;
		}
		if(_ignoreEnable == true) {
			_ignoreEnable = false;
			return;
		}
		SetEnabled(true);
		StopAllCoroutines();
	}

	private void OnDisable() {
		if(!MM.Get.InGameState()) {
			return;
		}
		if(_ignoreDisable == true) {
			_ignoreDisable = false;
			return;
		}
		// Unity cannot start a coroutine on an inactive GameObject, so the fade only runs while it
		// is active.
		if(gameObject.active) {
			StopAllCoroutines();
			StartCoroutine(FadeOut());
		}
	}

	/// <summary>
	/// Turns the renderer back on after the component is disabled and lowers _fade, scaling the
	/// material's current alpha by it each frame. At zero it hides the renderer and exits without
	/// yielding again.
	/// </summary>
	private IEnumerator FadeOut() {
		renderer.enabled = true;
		while(_fade > 0f) {
			_fade = Mathf.MoveTowards(_fade,0f,PidTimer._deltaTime*4f);
			Vector4 cV = renderer.material.GetVector("_Color");
			renderer.material.SetVector("_Color",new Vector4(cV.x,cV.y,cV.z,cV.w*_fade));
			if(_fade == 0f) {
				renderer.enabled = false;
			}else{
				yield return 0;
			}
		}
	}
	
	public override void LateUpdate() {
		
		float deltaTime = PidTimer._deltaTime;
		if(PidTimer._isPaused)
			return;
		
		_fade = Mathf.MoveTowards(_fade,1f,deltaTime*4f);
		
		// Origin and end are flattened to z = 0, so the rays and player tests run in that plane.
		Vector3 rayOrigin = transform.position;
		rayOrigin.z = 0;

		Vector3 rayEnd = transform.position + transform.right * _length;
		rayEnd.z = 0f;

		// Uses the spotted levels from the previous frame, because they are updated later in this
		// method.
		Color col = Color.Lerp(_colorNormal,_colorSpotted,Mathf.Max(_spottedFactor[0],_spottedFactor[1]));
		_wasSpotted[0] = -1;
		_wasSpotted[1] = -1;
		
		Vector3[] vertices = new Vector3[_segments*3];
		Vector3 forward = transform.InverseTransformDirection(Vector3.back);
		Vector3 right = transform.InverseTransformDirection(Vector3.right);
		Vector3 sourceP2 = transform.InverseTransformPoint(rayEnd);
		Vector3 sourceP = transform.InverseTransformPoint(rayOrigin);
		// If the origin lies inside the end circle, a disc around the end point is drawn instead.
		// Its orientation follows the cone direction, or the local right axis when the two points
		// coincide.
		if(GenerateCone(vertices,_segments,forward, sourceP, sourceP2, _radius) == false) {
			GenerateDisc(vertices, _segments, forward, sourceP!=sourceP2 ? (sourceP2 - sourceP).normalized : right, sourceP2, _radius);
		}
		// If GenerateCone fails here, it returns before writing anything, so the disc stays.
		GenerateCone(vertices,_segments,forward,sourceP,sourceP2, _radius);

		float[] dists = new float[_segments];
		float[] dotRes = new float[_segments];
		Vector3[] dir = new Vector3[_segments];

		if(_noIntersection == false) {
			// dotRes is the clear fraction of each outline ray: a hit at 2 on a 5-unit ray gives
			// 0.4, and no hit gives 1.
			for(int i = 0; i < _segments; i++) {
				Vector3 end = transform.TransformPoint(vertices[i]);
				Vector3 diff = rayOrigin - end;
				float dist = diff.magnitude;
				Vector3 vdir = (end - rayOrigin) / dist;
				dir[i] = vdir;
				dists[i] = dist;
		
				RaycastHit hitTemp;
				if(Physics.Raycast(rayOrigin,dir[i],out hitTemp,dists[i],_collisionMask) == true) {
					dotRes[i] = hitTemp.distance / dist;
				}else{
					dotRes[i] = 1f;
				}
			}
		}

		// Starts at 1 so the apex is not moved.
		for(int i = 1; i < _segments; i++) {

			if(_noIntersection == false) {
				int iLeftIndex = (i-1+_segments) % _segments;
				int iRightIndex = (i+1+_segments) % _segments;
				float iLeft = dotRes[iLeftIndex];
				float iCenter = dotRes[i];
				float iRight = dotRes[iRightIndex];
				float dLeft = dists[iLeftIndex];
				float dCenter = dists[i];
				float dRight = dists[iRightIndex];
				// A vertex that reaches more than 5 units past both neighbours is treated as a
				// spike and pulled in to the neighbours' mean fraction.
				if(iCenter * dCenter - 5f > iLeft * dLeft && iCenter * dCenter - 5f > iRight * dRight) {
					vertices[i] = sourceP + (vertices[i] - sourceP) * ((iLeft+iRight)*0.5f);
				}else if(_refineSteps > 0) {
					// A fraction differing from a neighbour's by more than 0.05 is refined by
					// bisecting toward that neighbour's ray.
					if(iCenter - 0.05f > iLeft) {
						vertices[i] = transform.InverseTransformPoint(
							RefineIntersection(rayOrigin,
								dir[i],iCenter*dCenter,
								dir[(i-1+_segments)%_segments],dLeft*iCenter,
								_refineSteps));
					}else if(iCenter - 0.05f > iRight) {
						vertices[i] = transform.InverseTransformPoint(
							RefineIntersection(rayOrigin,
								dir[i],iCenter*dCenter,
								dir[(i+1+_segments)%_segments],dRight*iCenter,
								_refineSteps));
					}else if(iCenter < iLeft - 0.05f) {
						vertices[i] = transform.InverseTransformPoint(
							RefineIntersectionNegative(rayOrigin,
								dir[i],iCenter*dCenter,
								dir[(i-1+_segments)%_segments],dLeft,
								_refineSteps));
					}else if(iCenter < iRight - 0.05f) {
						vertices[i] = transform.InverseTransformPoint(
							RefineIntersectionNegative(rayOrigin,
								dir[i],iCenter*dCenter,
								dir[(i+1+_segments)%_segments],dRight,
								_refineSteps));
					}else{
						vertices[i] = sourceP + (vertices[i] - sourceP) * iCenter;
					}
				}else{
					// Scales the vertex toward the origin by its fraction, so 0.4 puts it 40% of
					// the way out.
					vertices[i] = sourceP + (vertices[i] - sourceP) * iCenter;
				}
			}
			
			foreach(PlayerBase player in MM.Get._playerManager.GetPlayers()) {
				// A player outside smoke bombs is seen if its box crosses the segment to any
				// clipped vertex; only the first hit per frame records a distance.
				if(_wasSpotted[player._playerNum] == -1 && player._inSmokeBomb == 0 && player._tightAABB.Intersects(rayOrigin,transform.TransformPoint(vertices[i])) == true) {
					_wasSpotted[player._playerNum] = Vector3.Distance(rayOrigin,player._tightAABB._position);
				}
			}
		}
		
		UpdateFringeVertices(vertices,_segments,forward, _fringeSize);
		
		_mesh.vertices = vertices;
		_mesh.RecalculateBounds();
		Bounds b = _mesh.bounds;
		// Extents grow by half about the same centre, e.g. (2,1,0) becomes (3,1.5,0).
		b.extents *= 1.5f;
		_mesh.bounds = b;
		
		// Stops the caught sound unless a player was caught on the previous frame.
		if(_foundPlayer == null) {
			AudioObject.Release(ref _soundObject);
		}
		
		_foundPlayer = null;
		for(int playerNum = 0; playerNum < 2; playerNum++) {
			if(_wasSpotted[playerNum] > 0) {
				if(_soundObject == null) {
					_soundObject = MM.Get._audioManager.PlaySound(_caughtSound,false,transform);
				}
				// Rise rate grows with closeness. With defaults, a player at 1.5 units gains 15
				// per second and fills from zero in about 0.067 s.
				float mul = 2f;
				if(_wasSpotted[playerNum] < 1f) {
					mul = 3f;
				}else if(_wasSpotted[playerNum] < 2f) {
					mul = 2.25f;
				}
				
				
				_spottedFactor[playerNum] += deltaTime*mul / _fadeInInSeconds;
				_spottedFactor[playerNum] = Mathf.Max(_spottedFactor[playerNum],0.15f);
				_spottedTimer[playerNum] = 0.333f;
			}else{
				// Once the hold runs out, the level falls by 1/_fadeOutInSeconds per second.
				_spottedTimer[playerNum] = Mathf.Clamp01(_spottedTimer[playerNum] - deltaTime);
				if(_spottedTimer[playerNum] <= 0) {
					_spottedFactor[playerNum] -= deltaTime*1f / _fadeOutInSeconds;
				}
			}
			_spottedFactor[playerNum] = Mathf.Clamp01(_spottedFactor[playerNum]);
			// Caught means the level is full and the player is seen this frame. The sound
			// reference is then dropped without release, so this component no longer stops that
			// sound.
			if(_spottedFactor[playerNum] >= 1f && _wasSpotted[playerNum] > 0f && MM.Get._playerManager.GetPlayer(playerNum) != null) {
				_foundPlayer = MM.Get._playerManager.GetPlayer(playerNum);
				if(_soundObject) {
					_soundObject = null;
				}
			}
		}
		
		
		
		GetComponent<MeshRenderer>().material.GetTexture("_MainTex").wrapMode = TextureWrapMode.Clamp;
		GetComponent<MeshRenderer>().material.SetVector("_Origin",new Vector4(rayOrigin.x,rayOrigin.y,rayOrigin.z,1f));
		GetComponent<MeshRenderer>().material.SetVector("_Color",new Vector4(col.r,col.g,col.b,col.a*_fade));
		
		if(_spotlight != null) {
			// The spotlight sits 5 units toward -z from the cone end, unrotated.
			_spotlight.position = rayEnd + Vector3.back * 5;
			_spotlight.rotation = Quaternion.identity;
		}
		
		
	}
	
	/// <summary>
	/// a is the distance from A's centre to the chord along the centre line, and h is the squared
	/// half-chord. When h is below epsilon, false is returned. Example: A (0,0) r 5 and B (8,0) r 5
	/// give a = 4 and h = 9, so R = (4,3) and L = (4,-3).
	/// </summary>
	private bool GetDiscDiscIntersection(Vector2 posA, Vector2 posB, float radiusA, float radiusB, out Vector3 intersectionL, out Vector3 intersectionR) {
		intersectionL = Vector3.zero;
		intersectionR = Vector3.zero;
		
		//Distance between the two centers
		float dist = (posA-posB).magnitude;
	
		//Calculate distance along intersection of radii along line between the two centers
		float a = (radiusA*radiusA - radiusB*radiusB + dist*dist) / (2f*dist+float.Epsilon);
		
		//Check if we have an intersection
		float h = radiusA * radiusA - a * a;
		if(h < float.Epsilon) {
			return false;
		}
		float landmark = Mathf.Sqrt(h);
	
		float midX = posA.x + a * (posB.x-posA.x) / dist;
		float midY = posA.y + a * (posB.y-posA.y) / dist;
	
		intersectionR.x = midX - landmark*(posB.y-posA.y)/dist;
		intersectionR.y = midY + landmark*(posB.x-posA.x)/dist;
	
		intersectionL.x = midX + landmark*(posB.y-posA.y)/dist;
		intersectionL.y = midY - landmark*(posB.x-posA.x)/dist;
	
		return true;
	}
	
	/// <summary>
	/// Player whose level reached 1 in the latest LateUpdate; null otherwise or after SetEnabled.
	/// </summary>
	public PlayerBase GetFoundPlayer() {
		return _foundPlayer;
	}
}
