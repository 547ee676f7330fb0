/*
 * Moves a spotlight along a Catmull-Rom spline and damages players it can see for long enough.
 * Start picks or builds the spline, detaches helper children and builds a light cone whose tip
 * follows the _Opening object. Update advances the spline position, blends the disk and cone
 * colours by a 0-to-1 spotted factor and moves the cone's tip. OnTouch marks the light as spotting
 * a player when any corner of that player has a clear line from the camera side, and deals damage
 * only once the factor is full. FixedUpdate clears that mark, so the factor falls again when no
 * touch sets it.
 */
using System;

using UnityEngine;


public class SpotLight : CollisionBehavior, ICollisionBehaviour {

	#region Variables

	// Disk
	int _numVerticesOnCircle = 48;
	/// <summary>
	/// Radius of the disk edge, which also becomes the wide end of the cone.
	/// </summary>
	float _radius = 2.5f;

	public float _timeToMove = 10.0f;
	public float _timeInSpotLight = 0.2f;

	public Transform _path;
	public Mode _mode = Mode.LOOPING;

	/// <summary>
	/// Spline parameter; it is wrapped into 0..1 before each evaluation.
	/// </summary>
	public float _splinePosition = 0.0f;

	public enum Mode{
		LOOPING, 
		PINGPONG, 
	}


	// Actual spot light
	protected GameObject _opening;
	CatmullRomSpline _spline;
	Mesh _mesh;
	Vector3[] _vertices;
	int[] _triangles;

	// Light Material
	Material _material;
	public Color _colorNormal = new Color(0.32f, 0.78f, 1, 0.4f);
	public Color _colorSpotted = new Color(1, 0, 0, 0.6f);
	// Cone Material
	Material _coneMaterial;
	public Color _coneColorNormal = new Color(0.32f, 0.78f, 1, 0.2f);
	public Color _coneColorSpotted = new Color(1, 0, 0, 0.3f);


	/// <summary>
	/// Blend from normal (0) to spotted (1) colours; damage is dealt only when it is exactly 1.
	/// </summary>
	float _spottedFactor = 0.0f;
	/// <summary>
	/// OnTouch sets it and FixedUpdate clears it; Update reads it to ramp _spottedFactor up or
	/// down.
	/// </summary>
	bool _spottedThisFrame = false;

	Damage _damage;

	public AudioClip _caughtSound;
	AudioObject _soundObject;

	#endregion

	#region Implementation
	
	/// <summary>
	/// Explicit interface member that reports this behaviour as having no collision type.
	/// </summary>
	CollisionBehavior.Type ICollisionBehaviour._type{
		get{
			return Type.noType;
		}
	}

	public override void Start() {
		RegisterListner(this);

		Transform circle = transform.Find("_Spline");

		if (circle == null || circle.GetComponent<Spline>() == null){
		
			Debug.LogError("Spotlight has no \"_spline\" assigned.");
			Destroy(gameObject);
			return;
		}

		// The spline object is moved to this light's parent, so it no longer moves with this
		// transform, which is repositioned every frame.
		circle.parent = transform.parent;


		if (_path == null){
			_spline = circle.GetComponent<Spline>()._Spline;
		}
		else{
		
			// Too few nodes only logs an error; the spline is still built from whatever nodes
			// exist.
			if (_path.childCount < 3){
			
				Debug.LogError("SpotLights's path must contain at least 3 nodes. Current count is " + _path.childCount + ".");
			}

			_spline = new CatmullRomSpline();

			for (int i = 0; i < _path.childCount; i ++){
				_spline._points.Add(_path.GetChild(i).position);
			}
			// The spline is built closed in LOOPING mode and open in PINGPONG mode.
			_spline.Build(_mode == SpotLight.Mode.LOOPING);

		}

		_opening = transform.Find("_Opening").gameObject;
		// The opening is also detached, so it stays fixed while the light moves and the cone tip
		// can follow it.
		_opening.transform.parent = transform.parent;

		BuildCircleMesh();
		// This call must come after BuildCircleMesh, because it reuses the _vertices and
		// _triangles arrays that method fills.
		BuildConeMesh();

		_damage = new Damage(Damage.DamageFlags.SpotLight, 1, Vector3.zero);
	}

	void SetSplinePosition(){
	
		// Wrapping keeps the LOOPING mode's growing value inside 0..1, for example 1.3 becomes
		// 0.3.
		_splinePosition = _splinePosition % 1;
		Vector3 t,p;
		_spline.Evaluate(_splinePosition, out p, out t);
		transform.position = p;
		// The opening turns to face the light's current point on the spline.
		_opening.transform.LookAt(p);
	}
	
	public override void OnDestroy() {
		base.OnDestroy();
		AudioObject.Release (ref _soundObject);
	}

	public override void Update() {

		// Handle pause
		if (PidTimer._isPaused){
			return;
		}

		float dt = PidTimer._deltaTime;
		
		// Color light cone
		if (_spottedThisFrame){
			// The factor rises by dt/_timeInSpotLight per spotted frame. With 0.2 s and dt 0.05 it
			// goes 0.25, 0.5, 0.75, 1, so damage starts on the fourth spotted frame.
			_spottedFactor = Mathf.Min(_spottedFactor + dt/_timeInSpotLight, 1);

			// Start sound
			if (_soundObject == null){
				// The caught sound starts once and is held until the player is no longer spotted.
				_soundObject = MM.Get._audioManager.PlaySound(_caughtSound, false, transform);
			}
		}
		else{	
			_spottedFactor = Mathf.Max(_spottedFactor - dt/_timeInSpotLight, 0);

			// Stop sound
			AudioObject.Release(ref _soundObject);
		}
		_coneMaterial.SetColor("_MainColor", Color.Lerp(_coneColorNormal, _coneColorSpotted, _spottedFactor));
		_material.SetColor("_MainColor", Color.Lerp(_colorNormal, _colorSpotted, _spottedFactor));

		// Set spot light position
		if (_mode == Mode.LOOPING){
		
			// One full loop takes _timeToMove seconds; SetSplinePosition wraps the value.
			_splinePosition += dt/_timeToMove;
		}
		else if(_mode == Mode.PINGPONG){
		
			// PINGPONG works from the global timer, so it ignores the value this field had before.
			_splinePosition = Mathf.PingPong(PidTimer._time/_timeToMove, 1);
		}
		
		SetSplinePosition();

		// Update mesh
		UpdateConeMesh();

		// Editor
		if (EditorInterface.Get._layerAI){
		
		}

		if (EditorInterface.Get._layerSplineLines){
			
			// The debug line resolution scales with spline length, at three segments per unit.
			_spline.DebugRender(Color.green, (int)_spline.GetLength()*3);
		}
	}

	void FixedUpdate() {
		// Reset spotted this frame
		// Must run after all other behaviours evaluated
		_spottedThisFrame = false;
	}

	#endregion

	#region Mesh creation

	void BuildCircleMesh(){
	
		// Generate disk, ignoring the disk in the middle
		_vertices = new Vector3[_numVerticesOnCircle + 1]; // 1 more vertex for the middle
		// The fan has one triangle per edge vertex, so 48 triangles and 144 indices.
		_triangles = new int[_numVerticesOnCircle * 3];

		int tCounter = 0;

		for (int i = 0; i < _numVerticesOnCircle + 1; i++){

			if (i == 0){
				// Inside of circle
				_vertices[i] = Vector3.zero;
			}
			else{

				// Calculate vertex position along the edge of the circle
				float angle = ((float)((i-1) % _numVerticesOnCircle) / (float)_numVerticesOnCircle) * Mathf.PI * 2f;
				_vertices[i] = new Vector3(Mathf.Cos(angle)*_radius, Mathf.Sin(angle) * _radius, 0);

				if (i < _numVerticesOnCircle){
				
					// Triangles fan out from the centre vertex 0 and join edge vertices i and i+1,
					// using a winding order of 0, i+1, i.
					_triangles[tCounter] = 0;
					_triangles[tCounter+2] = i;
					_triangles[tCounter+1] = i+1;
				}
				else{
					// The last edge vertex closes the fan back to vertex 1, for example (0, 1,
					// 48).
					_triangles[tCounter] = 0;
					_triangles[tCounter+2] = i;
					_triangles[tCounter+1] = 1;
				}
					
				tCounter+=3;
			}
		}

		// Circle mesh 
		Transform circle = transform.Find("_GraphicsCircle");

		// Circle material
		_material = circle.renderer.material;
	}

	void BuildConeMesh(){
	
		// Generate cone
		_vertices[0] = transform.InverseTransformPoint(_opening.transform.position);
		Vector2[] uvs = new Vector2[_vertices.Length];
		// u is 1 at the tip and 0 around the rim, giving a gradient along the cone.
		uvs[0] = new Vector2(1, 0.5f);
		for (int i = 1; i < uvs.Length; i++){
		
			uvs[i] = new Vector2(0, 0.5f);
		}
		_mesh = new Mesh();
		_mesh.name = "LightCone";
		_mesh.vertices = _vertices;
		_mesh.uv = uvs;
		_mesh.triangles = _triangles;

		// Cone mesh
		Transform cone = transform.Find("_GraphicsCone");

		// Cone material
		_coneMaterial = cone.renderer.material;
		Color coneColor = _coneMaterial.GetColor("_MainColor");
		// The material's starting alpha is lowered here, but Update overwrites the whole colour
		// every frame.
		coneColor.a = 0.05f;
		_coneMaterial.SetColor("_MainColor", coneColor);

		// Cone mesh
		cone.GetComponent<MeshFilter>().mesh = _mesh;
	}
	protected void UpdateConeMesh(){
		
		// Update mesh
		_vertices[0] = transform.InverseTransformPoint(_opening.transform.position);
		_mesh.vertices = _vertices;
		_mesh.RecalculateBounds();
	}
	
	#endregion

	#region Editor gizmos
	
	void OnDrawGizmos() {
		Gizmos.DrawIcon(transform.position, "generic.png");
	}

	#endregion

	#region Collision behaviour

	public void OnTouch(ICollisionBehaviour icb, CollisionArgs args) {

		if (!_spottedThisFrame){
		
			// Hit player
			if (icb._type == Type.player && args._collisionBehavior.AcceptsCategory(Category.damage) &&
						icb is PlayerBase){

				int blockNetMask = 1 << LayerMask.NameToLayer("Block");

				// Raycast for each corner of the player to check if it gets spotted
				PlayerBase player = icb as PlayerBase;

				bool spotted = false;

				// A player inside a smoke bomb can never be spotted.
				if (player._inSmokeBomb == 0.0f){
			
					Vector3 camPos = MM.Get._cameraManager.GetCurrentCamera().transform.position;
					// Corners run in the order (-x,-y), (+x,-y), (-x,+y), (+x,+y) of the player's
					// tight bounding box.
					for (int i = 0; i < 4; i ++){

						// Select corner
						Vector3 corner = player._tightAABB._position;
						if (i%2==0){
							corner.x -= player._tightAABB._extents.x;
						}
						else{
							corner.x += player._tightAABB._extents.x;
						}
						if (i<2){
							corner.y -= player._tightAABB._extents.y;
						}
						else{
							corner.y += player._tightAABB._extents.y;
						}

						Vector3 dir = Vector3.Normalize(corner - camPos);

						// Raycast
						if (!Physics.Linecast(corner-dir*10, corner, blockNetMask)){
						
							spotted = true;
							break;
						}
					}
				}

				if (!spotted){
					return;
				}

				_spottedThisFrame = true;

				// The Min clamp in Update makes the factor reach exactly 1 after enough spotted
				// frames.
				if (_spottedFactor == 1){
				
					// Damage player
					if (icb is IDamageable){
						
						IDamageable damageable = icb as IDamageable;
						damageable.TakeDamage(_damage);

						if (_soundObject != null){
							_soundObject = null;
						}
					}
				}
			}
		}
	}

	#endregion
}
