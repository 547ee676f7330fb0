/*
 * Simulates a thrown decoy. It flies under gravity with a capped speed, bounces off steep surfaces
 * and lands on surfaces that face upward. After landing it hovers above the landing point, grows,
 * drifts with any gravity beams it is in, and destroys itself if it overlaps level geometry. Init
 * sets the launch velocity.
 */
using UnityEngine;
using System.Linq;

public class Decoy : EntityBase {

	public const float _GRAVITY = 30;
	public const float _MAX_SPEED = 20;
	public const float _BEAMSPEED = 4;
	public Vector3 _standardSpeed = new Vector3(5.0f, 3, 0.0f);

	float _scale = 0.2f;
	public const float _airFriction = 10.0f;

	Vector3 _speed;
	bool _landed = false;
	int _mask;
	int _platformMask;
	Vector3 _rotAx;
	float _rotSpeed;

	Vector3 _landPos;
	float _time;
	float _landTime;
	bool _inBeam = false;
	Vector3 _beamDir = Vector3.zero;
	BVAABB _beamAABB;

	public override void Start() {
		_beamAABB = new BVAABB();
		_beamAABB._extents = new Vector3(0.4f,0.5f,0.4f);
		GetComponent<MeshFilter>().mesh.RecalculateBounds();

		_rotSpeed = 250;
		_rotAx = new Vector3(Random.Range(-100,100), Random.Range(-100,100), Random.Range(-100,100)).normalized;
		_platformMask = 1 << LayerMask.NameToLayer("Dynamic");
		_mask = (1 << LayerMask.NameToLayer("Static")) | _platformMask;

		// Copying the material gives each decoy its own _Scale value instead of changing the
		// shared asset.
		Material m = new Material(renderer.sharedMaterial);
		renderer.sharedMaterial = m;
		renderer.sharedMaterial.SetFloat("_Scale", _scale);
	}

	/// <summary>
	/// The thrower's horizontal speed is halved when it points against the throw. For example,
	/// throwDir 1 with speed (-4, 2) gives (5 - 2, 3 + 1, 0) = (3, 4, 0).
	/// </summary>
	public void Init(Vector3 speed, float throwDir) {
		float xs = speed.x;
		if (Mathf.Sign(xs) != Mathf.Sign(throwDir)) {
			xs *= .5f;
		}
		_speed = new Vector3(throwDir * _standardSpeed.x + xs, _standardSpeed.y + speed.y* .5f, 0);
	}

	public override void Update() {

		float dt = PidTimer._deltaTime;
		_time += dt;
		float time = _time;
		if (!_landed) {
			_speed.y -= _GRAVITY * dt;
			// Air friction only pulls horizontal speed back down toward ±_standardSpeed.x, at 10
			// units per second. Slower throws are not braked.
			if (_speed.x > _standardSpeed.x) {
				_speed.x = Mathf.Max(_speed.x - (dt * _airFriction), _standardSpeed.x);
			}
			if (_speed.x < -_standardSpeed.x) {
				_speed.x = Mathf.Min(_speed.x + (dt * _airFriction), -_standardSpeed.x);
			}
			if (_speed.magnitude > Decoy._MAX_SPEED) {
				_speed = _speed.normalized * Decoy._MAX_SPEED;
			}

			Vector3 ts = transform.position;
			Vector3 dest = ts + _speed * dt;
			RaycastHit hit;
			float length = 5f * dt;
			// The first ray covers this frame's movement against static and dynamic layers. If it
			// misses, a second ray checks dynamic platforms only. That ray starts 5*dt behind the
			// decoy along its velocity and ends at the current position.
			if (Physics.Raycast(ts, (dest - ts).normalized, out hit, (dest - ts).magnitude, _mask)) {
				dest = hit.point;
				land(hit);
			} else if (length > 0 && Physics.Raycast(ts - _speed.normalized * length, _speed.normalized, out hit, length, _platformMask)) {
				dest = hit.point;
				land(hit);
			}
			transform.position = dest;
			transform.RotateAround(_rotAx, _rotSpeed * dt);
		} else {
			_scale = Mathf.Min(_scale + dt * 2f, 1.6f);



			Vector3 dest = _landPos + new Vector3(Mathf.Sin(time) * 0.3f, 1.5f + Mathf.Sin(time * 0.4f) * 0.3f, 0.0f);
			transform.position = Vector3.Lerp(transform.position, dest, 3.0f * dt);
			Quaternion lookAt = Quaternion.Euler(-90 + Mathf.Sin(time * 0.8f) * 13f, 180 + Mathf.Sin(time * 1.1f) * 8f, Mathf.Sin(time * 0.7f) * 18f);
			transform.rotation = Quaternion.Slerp(transform.rotation, lookAt, 2f * dt);

			// After a 0.2-second grace period from landing, any static or dynamic collider within
			// 0.2 times the scale (at most 0.32) destroys the decoy.
			if (_time > (_landTime + 0.2f)) {
				Collider[] cols = Physics.OverlapSphere(transform.position, 0.2f * _scale, _mask | _platformMask);
				if (cols.Length > 0) {
					Destroy(gameObject);
					return;
				}
			}
			CheckBeams();
			if (_inBeam) {
				_speed = Vector3.Lerp(_speed, _beamDir * _BEAMSPEED, 2f * dt);
			}
			_speed = Vector3.Lerp(_speed, Vector3.zero, 2f * dt);
			// Beam pull and damping move the hover anchor, not the decoy itself. The decoy then
			// eases toward that anchor.
			_landPos += _speed * dt;
		}
		renderer.sharedMaterial.SetFloat("_Scale", _scale);
	}

	void land(RaycastHit hit) {
		// Normals with y above 0.7 (roughly 45 degrees from vertical or flatter) count as landing.
		// Steeper hits bounce the decoy, with its velocity mirrored about the normal.
		if (hit.normal.y > 0.7) { //normal'y is pointing enough up
			_landed = true;
			_speed = Vector3.zero;
			_landPos = hit.point;
			_landTime = _time;
		} else {
			_speed = Vector3.Reflect(_speed, hit.normal);
		}
	}

	public void CheckBeams() {
		_inBeam = false;
		_beamDir = Vector3.zero;
		_beamAABB._position = transform.position;
		foreach (GravityBeam b in GravityBeam._ALL_BEAMS) {
			// Beams attached to this decoy are skipped. The directions of the other beams are
			// summed and normalized into one combined push.
			if (b.IsInBeam(_beamAABB) && (b._attachablePlatform as MonoBehaviour).gameObject != gameObject) {
				_inBeam = true;
				_beamDir += b._dir;
			}
		}
		_beamDir.Normalize();
	}

}
