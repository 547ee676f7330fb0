/*
 * Moves riders around a closed stadium-shaped loop: a straight run from _endA to _endB on one
 * side, a half circle of _radius around _endB, the return run, and a half circle around _endA.
 * Each point on that loop is addressed by one distance from zero up to the circumference.
 * WorldPointToDistance maps a world point onto that distance, and DistanceToTransform maps a
 * distance back to a surface position and orientation. GetDeltaMovement and GetDeltaRotation
 * combine the two, advancing the distance by one frame of belt speed. LateUpdate eases that speed
 * toward its target, scrolls the shared belt texture and spins the end wheels to match.
 */
using UnityEngine;

public class ConveyorBelt : DynamicPlatform
{		
	/// <summary>
	/// Speed actually applied this frame; it follows _speed, or zero when inactive, at a limited
	/// rate.
	/// </summary>
	private float _internalSpeed;
	public float _speed = 1.0f;
	public float _radius = 0.5f;
	/// <summary>
	/// Returned by GetDotLimit in place of the base value 0.6.
	/// </summary>
	public float _dorLimit = -1.0f;

	public Transform _endA;
	public Transform _endB;

	/// <summary>
	/// Loop length: two straight runs plus two half circles, each π times the radius long.
	/// </summary>
	private float _circumference;
	private float _segmentLength;
	private float _arcLength;

	public Transform _endAGraphicsWheel;
	public Transform _endBGraphicsWheel;

	private Material _material;

	private float _uvOffset;

	public AudioClip _idleSound;
	public AudioClip _turnSound;
	public AudioClip _stopSound;
	private AudioObject _idleObject;

	public override void Awake() {
		// Sizes the activation area to the box spanned by both ends plus 2 on each axis, centred
		// between them. Example: ends at (0,0) and (4,1) give a 6 by 3 area centred at (2,0.5).
		var ac = this.GetComponent<ActivationControl>();
		if(ac) {
			var v0 = new Vector2(_endA.position.x, _endA.position.y);
			var v1 = new Vector2(_endB.position.x, _endB.position.y);
			var vb = new Vector2(2.0f, 2.0f);
			ac._activationDistance = new Vector2(Mathf.Abs(v1.x - v0.x), Mathf.Abs(v1.y - v0.y)) + vb;
			ac.SetActivationLocation((v1 + v0) * 0.5f);
		}

		base.Awake();

		var _collision = this.transform.FindChild("_Collision").GetComponent<CollisionBehavior>();
		_collision.RegisterListner(this);
		_collision._categoryFlag = CollisionBehavior.Category.attach;

		_arcLength = Mathf.PI * _radius;

		_segmentLength = (_endB.position - _endA.position).magnitude;

		_circumference = _arcLength * 2.0f + _segmentLength * 2.0f;

		_material = null;

		var _graphics = transform.FindChild("_Graphics");
		// The first belt renderer's material instance is handed to every other belt, so the single
		// pair of SetTextureOffset calls in LateUpdate scrolls them all together.
		foreach(Transform t in _graphics) {
			var belt = t.FindChild("belt");
			var meshRenderer = belt.GetComponent<MeshRenderer>();
			if(_material == null) {
				_material = meshRenderer.material;
			} else {
				meshRenderer.material = _material;
			}
		}

		_uvOffset = 0.0f;

		_internalSpeed = _active ? _speed : 0.0f;

		// The idle loop starts here only for belts that begin active; later activation starts it
		// in OnActivateEvent.
		if(_idleSound && _startActive) {
			_idleObject = MM.Get._audioManager.PlaySound(_idleSound, true, transform);
		}
	}

	public override void AttachBeam(GravityBeam gb) {
		Vector3 position;
		Quaternion rotation;
		// Snaps the beam onto the belt surface at the loop point nearest its current position,
		// with its up axis along the outward surface normal.
		this.DistanceToTransform(this.WorldPointToDistance(gb.transform.position), out position, out rotation);
		gb.transform.position = position;
		gb.transform.rotation = rotation;
	}

	public float GetCircumference() {
		return _circumference;
	}

	public float GetActualSpeed() {
		return _internalSpeed;
	}

	/// <summary>
	/// Does not call the base handler, so _activeCount and _activeThreshold play no part here:
	/// Activate and Deactivate set _active directly, and Toggle reverses the direction of travel.
	/// </summary>
	public override void OnActivateEvent(EventAction ea) {
		if(ea.eventType == EventAction.EventActionType.Toggle) {
			_speed = -_speed;
			if(_turnSound) {
				MM.Get._audioManager.PlaySound(_turnSound, false, transform.position);
			}
		} else if(ea.eventType == EventAction.EventActionType.Activate) {
			_active = true;
			if(_idleSound) {
				// Any running idle loop is released first, so repeated Activate events keep a
				// single one.
				AudioObject.Release(ref _idleObject);
				_idleObject = MM.Get._audioManager.PlaySound(_idleSound, true, transform);
			}
			if(_turnSound) {
				MM.Get._audioManager.PlaySound(_turnSound, false, transform.position);
			}
		} else if(ea.eventType == EventAction.EventActionType.Deactivate) {
			_active = false;
			if(_stopSound) {
				MM.Get._audioManager.PlaySound(_stopSound, false, transform.position);
			}
			AudioObject.Release(ref _idleObject);
		}
	}

	public override void OnDestroy() {
		AudioObject.Release(ref _idleObject);
	}

	public override void LateUpdate () {
		if(PidTimer._isPaused) {
			return;
		}

		base.LateUpdate ();

		var dt = PidTimer._deltaTime;

		// Together these two lines ramp the speed toward _speed when active or toward zero when
		// not. Example with dt 0.1: starting from 0 toward 1, MoveTowards gives 0.1 and the clamp
		// then allows 0.3; stopping from 1, the clamp pulls it down to 0.8.
		_internalSpeed = Mathf.MoveTowards(_internalSpeed, _speed, dt);
		_internalSpeed = Mathf.Clamp(_active ? _speed : 0.0f, _internalSpeed-dt*2.0f, _internalSpeed+dt*2.0f);

		// Angular speed of a wheel whose rim moves at the belt speed: speed divided by radius.
		float beltSpeed = _internalSpeed / _radius;
		_endAGraphicsWheel.RotateAroundLocal(Vector3.forward, beltSpeed*dt);
		_endBGraphicsWheel.RotateAroundLocal(Vector3.forward, beltSpeed*dt);

		// Keeps the offset within one texture repeat. The large constant keeps the left operand
		// positive when the belt runs backwards, because C# % keeps the sign of the dividend.
		_uvOffset = (_uvOffset + _internalSpeed*dt + 100000.0f)%1.0f;

		var uvOffsetVec = new Vector2(_uvOffset, 0.0f);
		_material.SetTextureOffset("_MainTex", uvOffsetVec);
		_material.SetTextureOffset("_NormalTex", uvOffsetVec);
	}

	/// <summary>
	/// Maps a world point, ignoring depth, to a loop distance. r is the point's projection onto AB
	/// as a fraction of its length. Beyond either end, the angle around that end picks a place on
	/// its arc.
	/// </summary>
	public float WorldPointToDistance(Vector3 point) {
		point.z = 0.0f;

		Vector3 a = _endA.position;
		a.z = 0.0f;

		Vector3 b = _endB.position;
		b.z = 0.0f;

		Vector3 abSegment = b - a;

		Vector3 vb = point-a;

		float proj = Vector3.Dot(vb, abSegment);

		float r = proj / (_segmentLength*_segmentLength);

		float engle = Mathf.Atan2(abSegment.y, abSegment.x);

		// Past _endB, the angle is measured so that the start of the arc, on the first run's side,
		// maps to 0 and the far side maps to 1. Example with AB along +x: a point straight above
		// _endB gives L, and one straight to its right gives L plus half the arc.
		if(r > 1.0f) {
			float otherTheta = Mathf.Atan2(point.y-b.y, point.x-b.x);
			otherTheta = otherTheta + (0.5f*Mathf.PI) - engle;
			otherTheta = (otherTheta + Mathf.PI*2.0f)%(Mathf.PI*2.0f);
			otherTheta = Mathf.Clamp01((1.0f - otherTheta/Mathf.PI));

			return _segmentLength + _arcLength*otherTheta;
		} else if(r < 0.0f) {
			float otherTheta = Mathf.Atan2(point.y-a.y, point.x-a.x);
			otherTheta = otherTheta-(0.5f*Mathf.PI) - engle;
			otherTheta = (otherTheta + Mathf.PI*2.0f)%(Mathf.PI*2.0f);
			otherTheta = Mathf.Clamp01((1.0f - otherTheta/Mathf.PI));

			return _segmentLength*2.0f + _arcLength * (1.0f + otherTheta);
		} else {
			var u0 = abSegment;
			var v0 = point-a;
			// The sign of the dot product with this perpendicular picks the side. Negative is the
			// normalDir side used by the first run; otherwise the point is on the return run,
			// which counts down from 2L plus one arc as r grows. Example: a=(0,0), b=(4,0) and
			// point (2,1) give 2.
			var up = Vector3.Cross(u0, Vector3.forward);
			float u0v0 = Vector3.Dot(v0, up);

			if(u0v0 < 0.0f) {
				return _segmentLength * r;
			} else {
				return _segmentLength*(2.0f-r) + _arcLength;

			}
		}
	}

	/// <summary>
	/// Inverse of WorldPointToDistance. It returns the surface point _radius out from the centre
	/// line and a rotation whose up axis is the outward normal. The order is first run, arc around
	/// _endB, return run, arc around _endA, which turns clockwise when AB points along +x.
	/// </summary>
	public void DistanceToTransform(float distance, out Vector3 position, out Quaternion rotation) {
		position = Vector3.zero;
		rotation = Quaternion.identity;

		// Wraps distances of one or more circumferences. A negative distance stays negative here
		// and falls into the first branch, so the callers in this class add whole circumferences
		// first.
		distance = distance % _circumference;

		Vector3 a = _endA.position;
		a.z = 0.0f;

		Vector3 b = _endB.position;
		b.z = 0.0f;

		Vector3 abNorm = b - a;
		abNorm.z = 0.0f;
		abNorm.Normalize();

		// With AB along +x this is +y, the side the first run lies on.
		Vector3 normalDir = Vector3.Cross(abNorm, -Vector3.forward);
		normalDir.z = 0.0f;
		normalDir.Normalize();

		Vector3 segmentDir = Vector3.Cross(abNorm, normalDir);

		float engle = Mathf.Atan2(abNorm.y, abNorm.x);

		float d;

		if(distance < _segmentLength) {
			d = Mathf.Clamp01(distance / _segmentLength);

			position = a + normalDir*_radius + abNorm*d*_segmentLength;

			rotation = Quaternion.LookRotation(segmentDir, normalDir);
		} else if(distance < _segmentLength + _arcLength) {
			d = Mathf.Clamp01((distance-_segmentLength) / _arcLength);

			// The angle starts a quarter turn past the AB direction and sweeps through a half
			// turn, so d 0 is on the first run's side and d 1 on the return side.
			var angledDir = new Vector3(
				Mathf.Cos (engle + (0.5f*Mathf.PI) - d * Mathf.PI),
				Mathf.Sin (engle + (0.5f*Mathf.PI) - d * Mathf.PI),
				0.0f
			);

			position = b + angledDir * _radius;
			rotation = Quaternion.LookRotation(segmentDir, angledDir);
		} else if(distance < _segmentLength*2.0f + _arcLength) {
			d = Mathf.Clamp01((distance-(_segmentLength + _arcLength)) / _segmentLength);

			position = b - normalDir*_radius - abNorm*d*_segmentLength;
			rotation = Quaternion.LookRotation(segmentDir, -normalDir);
		} else {
			// A distance at or past the full loop is logged and placed at the end of the last arc.
			if(distance >= _segmentLength*2.0f + _arcLength*2.0f) {
				Debug.LogError ("Should never get here. distance " + distance + ", _segmentLength " + _segmentLength + ", _arcLength" + _arcLength);
				d = 1.0f;
			} else {
				d = Mathf.Clamp01((distance-(_segmentLength*2.0f + _arcLength)) / _arcLength);
			}

			var angledDir = new Vector3(
				Mathf.Cos (engle - (0.5f*Mathf.PI) - d * Mathf.PI),
				Mathf.Sin (engle - (0.5f*Mathf.PI) - d * Mathf.PI),
				0.0f
			);

			position = a + angledDir*_radius;
			rotation = Quaternion.LookRotation(segmentDir, angledDir);
		}
	}

	public override float GetDotLimit () {
		return _dorLimit;
	}

	public override Vector3 GetDeltaMovement(Vector3 position)
	{
		// The rider's point is first projected onto the belt and then moved one frame's travel
		// along the loop; the returned delta is between the two surface points. Adding 100
		// circumferences keeps the modulo positive for backward travel. Example: circumference 11,
		// start 0.5 and travel −1 give 10.5.
		float startingPosition = WorldPointToDistance(position);

		float delta = (startingPosition + _internalSpeed*PidTimer._deltaTime + _circumference*100.0f)%_circumference;

		Vector3 temp0, temp1;
		Quaternion temp2, temp3;

		DistanceToTransform(startingPosition, out temp0, out temp2);
		DistanceToTransform(delta, out temp1, out temp3);

		return temp1 - temp0;
	}

	public override Quaternion GetDeltaRotation(Vector3 position)
	{
		float startingPosition = WorldPointToDistance(position);
		
		float delta = (startingPosition + _internalSpeed*PidTimer._deltaTime + _circumference*100.0f)%_circumference;
		
		Vector3 temp0, temp1;
		Quaternion temp2, temp3;
		
		DistanceToTransform(startingPosition, out temp0, out temp2);
		DistanceToTransform(delta, out temp1, out temp3);

		// Rotation from the start orientation to the end one. It is the identity along the
		// straight runs and turns the rider around the ends.
		return Quaternion.Inverse(temp2) * temp3;
	}
}
