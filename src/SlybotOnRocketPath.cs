/*
 * Builds a five-segment quadratic Bezier curve through two anchor transforms and spawns
 * _numberOfEnemies SlybotOnRocket instances on it. Each instance is passed this component, the
 * shared curve and its index. Awake sizes an optional activation area around the anchors. Start
 * levels the anchors, builds the curve and spawns the enemies, and Activate sets the flag each
 * enemy checks before updating.
 */
using UnityEngine;

public class SlybotOnRocketPath : MonoBehaviour {


	// Path
	public GameObject _slybotOnRocketPrefab;
	public Transform _transformLeft;
	public Transform _transformRight;
	public float _enterElevation;

	public float _exitElevation;

	public bool _backwards;

	// Bomb drop
	public GameObject _dropObjectPrefab;
	public float _dropOffset;
	public float _dropOffsetPerEnemy;

	private SlybotOnRocket[] _enemies;
	private QuadraticBezierCurve _spline;
	private Vector3 _spawnPoint;

	#region Inspector


	public float _curveSize = 1.5f;
	public float _curveAngle = 70;
	public float _curveDepth = 10;
	public bool _enterForeground = true;
	public bool _exitForeground = true;
	public bool _active = true;


	public int _numberOfEnemies = 1;
	public float _speed = 5;
	public float _enemyIntervalInSeconds = 1;
	public float _respawnWaitTimeInSeconds = 1;
	public float _dropFrequency = 1;

	#endregion

	
	public void Awake ()
	{
		ActivationControl activationControl = GetComponent<ActivationControl>();
		if (activationControl != null)
		{
			// The activation area is centred between the anchors and reaches half their x gap each
			// way: with anchors at x 0 and 20, it is centred at 10 with an x range of 10, while
			// the y range is kept.
			Vector3 loc = (_transformLeft.transform.position + _transformRight.transform.position) * 0.5f;
			activationControl.SetActivationLocation(new Vector2(loc.x, loc.y));
			activationControl._activationDistance = new Vector2(Mathf.Abs(_transformRight.transform.position.x - _transformLeft.transform.position.x) * 0.5f, activationControl._activationDistance.y);
		}
	}


	public void Activate ()
	{
		_active = true;
	}


	// Use this for initialization
	public void Start () {
		// Just to be safe.. :P
		float z = (_transformRight.position.z + _transformLeft.position.z) * 0.5f;

		// Both anchors are moved to their average z, so the straight middle segment lies at one
		// depth.
		Vector3 tempPos = _transformRight.position;
		tempPos.z = z;
		_transformRight.position = tempPos;

		tempPos = _transformLeft.position;
		tempPos.z = z;
		_transformLeft.position = tempPos;







		
		Vector3 lr = (_transformRight.position - _transformLeft.position).normalized;
		float mag = (_transformRight.position - _transformLeft.position).magnitude;
		// The axis is perpendicular to the anchor line within the xy plane; rotating by
		// _curveAngle around it bends the entry and exit into or out of depth.
		Vector3 normal = Vector3.Cross(Vector3.forward, -lr);

		// The elevation shifts each controller along the negative normal.
		Vector3 lController = 	_transformLeft.position +
								Quaternion.AngleAxis((_enterForeground ? 1 : -1) * _curveAngle, normal) * (-lr * _curveSize) +
								normal * -_enterElevation;

		Vector3 lStart = 		_transformLeft.position;


		// The straight section's ends sit _curveSize in from the anchors, but never past the
		// midpoint, so close anchors can't make them cross.
		Vector3 lEnd = 			_transformLeft.position + lr * Mathf.Min(_curveSize, mag * 0.5f);
		Vector3 rStart = 		_transformRight.position - lr * Mathf.Min(_curveSize, mag * 0.5f);


		Vector3 rEnd = 			_transformRight.position;

		Vector3 rController = 	_transformRight.position +
								Quaternion.AngleAxis((_exitForeground ? -1 : 1) * _curveAngle, normal) * (lr * _curveSize) +
								normal * -_exitElevation;

		// The outer ends lie _curveDepth beyond each controller, continuing the direction away
		// from its anchor.
		Vector3 seg1Start = 	lController + ((lController - lStart).normalized * _curveDepth);
		Vector3 seg5End = 		rController + ((rController - rEnd).normalized * _curveDepth);


		// Setup path
		_spline = new QuadraticBezierCurve();
		// Segments 1, 3 and 5 use midpoints as control points, so they are straight; 2 and 4 use
		// the anchors, so they round past them. SlybotOnRocket's banking reads segments 2 and 4 by
		// these indices.
		_spline.AddSegment(seg1Start, (seg1Start + lController) * 0.5f,	lController);	// 1
		_spline.AddSegment(lController, lStart, lEnd);								// 2
		_spline.AddSegment(lEnd, (lEnd + rStart) * 0.5f, rStart);							// 3 
		_spline.AddSegment(rStart, rEnd, rController);								// 4 
		_spline.AddSegment(rController, (rController + seg5End) * 0.5f, seg5End);		// 5

		// Enemies are placed at whichever end they start from; Initialize sets their starting T to
		// match.
		_spawnPoint = _backwards ? seg5End : seg1Start;



		// Setup enemies
		_enemies = new SlybotOnRocket[_numberOfEnemies];
		for (int i = 0; i < _numberOfEnemies; i++)
		{
			GameObject obj = (GameObject)Instantiate(_slybotOnRocketPrefab, _spawnPoint, Quaternion.identity);
			obj.transform.parent = transform;		
			SlybotOnRocket script = obj.GetComponent<SlybotOnRocket>();
		
			// Iinit enemy. give him some info..
			script.Initialize(this, _spline, i);

			_enemies[i] = script;
		}



	}






	
	// Update is called once per frame
	public void Update ()
	{
		if (EditorInterface.Get._layerAI)
		{
			_spline.DebugRender(Color.green, 50, false, Color.green);
		}

	}




	private void OnDrawGizmos ()
	{
		Gizmos.DrawIcon(_transformLeft.position, "generic.png");
		Gizmos.DrawIcon(_transformRight.position, "generic.png");


		Gizmos.DrawIcon(transform.position, "SlybotOnRocket.png");
 	}
}
