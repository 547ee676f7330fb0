/*
 * Swings a camera stick toward the direction of the current gravity or burst beam, limited to an
 * angle range measured against the body's own z rotation, and can also auto-rotate the body.
 * Update integrates an angular speed, reverses and damps it at the range limits, and zeroes it on
 * the third counted bounce. An oriented box along the stick is passed to CheckBeams each frame,
 * and comparing beam references before and after that call detects when a beam is gained or lost,
 * which drives the up and down sounds. While active, a player found by the light cone is told it
 * was spotted.
 */
using UnityEngine;

public class RotationCamera : EnemyBase
{
	public float _minDeltaAngle = -45;
	public float _maxDeltaAngle = 45;
	public float _autoRotationSpeed;
	public bool _active = true;
	
	protected float _angle;
	private float _angleSpeed;
	protected Transform _stick;
	private BVSphere _sphere;
	private BVOBB _obb;
	
	public LightCone _lightCone;
	public AudioClip _audioUp;
	public AudioClip _audioDown;
	public AudioClip _audioBounce1;
	public AudioClip _audioBounce2;
	public AudioClip _audioRotate;
	AudioObject _audioObjectUp;
	AudioObject _audioObjectDown;
	AudioObject _audioObjectRotate;
	int _bounceCount;
	
	enum Hit {
		NONE,
		MIN,
		MAX
	}
	
	float _audoTimerUp;
	float _audoTimerDown;
	
	private Hit _lastHit;
	
	
	public virtual void OnActivateEvent(EventAction ea)
	{
		// Activate and Deactivate set the flag; any other event type toggles it, and the light
		// cone follows.
		if(ea.eventType == EventAction.EventActionType.Activate) {
			_active = true;
		} else if(ea.eventType == EventAction.EventActionType.Deactivate) {
			_active = false;
		} else {
			_active = !_active;
		}
		if (_lightCone) {
			_lightCone.SetEnabled (_active);
		}
	}
	
	public override void Start()
	{
		base.Start ();
		
		// Every child collision behaviour except the one with id Laser reports to this enemy as
		// damage.
		foreach(CollisionBehavior cb in GetComponentsInChildren<CollisionBehavior>())
		{
			if(cb._id != "Laser")
			{
				cb.RegisterListner(this);
				cb._categoryFlag = CollisionBehavior.Category.damage;
			}
		}
		
		// Each pair of the enemy's own colliders ignores the other, so n colliders give n(n-1)/2
		// calls.
		Collider[] selfCols = transform.GetComponentsInChildren<Collider>();
        for (int i = 0; i < selfCols.Length; i++)
        {
            for (int k = (i + 1); k < selfCols.Length; k++)
            {
                Physics.IgnoreCollision(selfCols[i], selfCols[k]);
            }
        }
        
        if (_stick == null)
        {
			_stick = transform.Find(@"stickcam/Stick");
        }

    	_obb = new BVOBB();
		_obb._extents = new Vector3(0.2f, 0.9f, 0.2f);
		
		if (_lightCone) {
			_lightCone.SetEnabled(_active);	
		}
		
		SetStartupValues();
		
		if (_active && Mathf.Abs(_autoRotationSpeed) > 0) {
			// The loop starts only if the camera is active and auto-rotating at Start; OnDestroy
			// releases it.
			_audioObjectRotate = MM.Get._audioManager.PlaySound(_audioRotate, true, transform);
		}
		
		// A value of -1 means the sound timer is not running.
		_audoTimerUp = _audoTimerDown = -1;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		AudioObject.Release( ref _audioObjectRotate );
	}

	public override void SetStartupValues()
	{
		base.SetStartupValues();
		
		// DeltaAngle wraps the z rotation into -180..180 (350 becomes -10) before it is clamped
		// into the range.
		_angle = Mathf.DeltaAngle(0, transform.eulerAngles.z);
		_angle = Mathf.Clamp(_angle, _minDeltaAngle, _maxDeltaAngle);
		_angleSpeed = 0;
		
		_stick.transform.localEulerAngles = new Vector3(_angle, 0, 0);
		
		_bounceCount = 0;
		_lastHit = Hit.NONE;
	}

	public override void Update ()
	{
		base.Update ();

		float dt = PidTimer._deltaTime;
		
		if (_active && Mathf.Abs(_autoRotationSpeed) > 0) {
			transform.Rotate(Vector3.forward * _autoRotationSpeed * dt * MM.Get._enemyManager.GetMusicMod);
		}
		
		
		
		float goal = 0;
		// With no beam the goal works out as the body's own wrapped z angle, which makes the box
		// angle (z minus _angle) zero, so the stick keeps a fixed world orientation.
		if (_currentBeam != null) {
			// Adding 90 turns a beam pointing straight down (-90°) into 0; a burst beam, checked
			// next, overrides a gravity beam.
			goal = (Mathf.Atan2(_beamDir.y, _beamDir.x) * Mathf.Rad2Deg + 90f);
		}
		if (_currentBurstBeam != null) {
			goal = (Mathf.Atan2(_currentBurstBeam._dir.y, _currentBurstBeam._dir.x) * Mathf.Rad2Deg + 90f);
		}
		goal = Mathf.DeltaAngle(goal, transform.eulerAngles.z);
		goal = Mathf.Clamp(goal, _minDeltaAngle, _maxDeltaAngle);
		
		// Computed before the angle moves; only its sign is used below.
		float angleRot = goal - _angle;
		
		_angle += _angleSpeed * dt;
		// Every frame spent past a limit counts as a bounce, and reaching a different limit
		// restarts the count; speed reverses at 30%, so -200 becomes 60.
		if (_angle < _minDeltaAngle || _angle > _maxDeltaAngle) {
			if (_angle < _minDeltaAngle && _lastHit != Hit.MIN) {
				_bounceCount = 0;
				_lastHit = Hit.MIN;
			}
			if (_angle > _maxDeltaAngle && _lastHit != Hit.MAX) {
				_bounceCount = 0;
				_lastHit = Hit.MAX;
			}
			
			if (_angle < _minDeltaAngle) {
				_angle = _minDeltaAngle;
				if (_angleSpeed < 0) {
					_angleSpeed *= -0.3f;
				}
			}
			if (_angle > _maxDeltaAngle) {
				_angle = _maxDeltaAngle;
				if (_angleSpeed > 0) {
					_angleSpeed *= -0.3f;
				}
			}
			
			_bounceCount++;
			if (_bounceCount == 1) {
				MM.Get._audioManager.PlaySound(_audioBounce1, false, transform.position);
			}
			if (_bounceCount == 2) {
				MM.Get._audioManager.PlaySound(_audioBounce2, false, transform.position);
			}
			if (_bounceCount >= 3) {
				_angleSpeed = 0;
			}
		}
		
		// Both branches give 100, so only a burst beam changes acceleration and cap, to 2500.
		float acceleration = _currentBeam != null ? 100 : 100;
		float targetSpeed = _currentBeam != null ? 100 : 100;
		if (_currentBurstBeam != null) {
			acceleration = 2500f;
			targetSpeed = 2500f;
		}
		// Speed is added only if the stick is not already pinned at the limit on that side; dt is
		// capped at 0.04, so one step adds at most 4 deg/s at acceleration 100.
		if (angleRot < 0 && _angle > _minDeltaAngle) {
			float tempSpeed = _angleSpeed;
			_angleSpeed += acceleration * Mathf.Min(dt, 0.04f) * Mathf.Sign(angleRot);
			
			// The cap applies only when this step crossed it; a speed already above the cap is not
			// clamped here.
			if (Mathf.Abs(tempSpeed) <= targetSpeed && Mathf.Abs(_angleSpeed) > targetSpeed) {
				_angleSpeed = Mathf.Clamp(_angleSpeed, -targetSpeed, targetSpeed);
			}
		} else if (angleRot > 0 && _angle < _maxDeltaAngle) {
			float tempSpeed = _angleSpeed;
			_angleSpeed += acceleration * Mathf.Min(dt, 0.04f) * Mathf.Sign(angleRot);
			
			if (Mathf.Abs(tempSpeed) <= targetSpeed && Mathf.Abs(_angleSpeed) > targetSpeed) {
				_angleSpeed = Mathf.Clamp(_angleSpeed, -targetSpeed, targetSpeed);
			}
		}
		
		_stick.transform.localEulerAngles = new Vector3(_angle, 0, 0);
		
		// Pitch is 1 at 100 deg/s or less and reaches 1.5 at 150 deg/s.
		float spin = Mathf.Clamp(Mathf.Abs(_angleSpeed) / 100, 1, 1.5f);
		if (_audioObjectUp) {
			_audioObjectUp._source.pitch = spin;
		}
		if (_audioObjectDown) {
			_audioObjectDown._source.pitch = spin;
		}
		
		// The box sits 0.4 below the body centre and 0.7 out along the stick.
		_obb._position = transform.position + transform.up * -0.4f + _stick.forward * 0.7f;
		_obb.SetAngle((transform.eulerAngles.z - _angle) * Mathf.Deg2Rad);
		if(EditorInterface.Get._layerCollision) _obb.RenderWireframe(Color.red);
		
		GravityBeam oldBeam = _currentBeam;
		BurstBeam oldBurstBeam = _currentBurstBeam;
        // NOTE: Be aware of this effect, because it disables _currentBeam and _currentBurstBeam,
        // forcing us to save a reference to the old value above.
		CheckBeams(_obb);
		// beamStart is true if a beam existed before this frame's check, beamEnd if one exists
		// after it.
		bool beamStart = oldBeam != null || oldBurstBeam != null;
		bool beamEnd = _currentBeam != null || _currentBurstBeam != null;
		
		if (!beamStart && beamEnd) {
			_bounceCount = 0;
			_audioObjectUp = MM.Get._audioManager.PlaySound(_audioUp, false, transform.position);
			_audoTimerUp = 0;
		}
		
		if (_audoTimerUp >= 0) {
			_audoTimerUp += dt;
		}
		
		// The down sound is scheduled only if the up timer has passed 0.3 s; it then plays once
		// 0.2 s have passed and the speed sign matches the direction to the goal.
		if (beamStart && !beamEnd) {
			_bounceCount = 0;
			if (_audoTimerUp > 0.3f) {
				_audoTimerDown = 0;
			}
		}
		
		if (_audoTimerDown >= 0) {
			_audoTimerDown += dt;
			if (_audoTimerDown > 0.2f && Mathf.Sign(_angleSpeed) == Mathf.Sign(angleRot))
			{
				_audoTimerDown = -1;
				_audioObjectDown = MM.Get._audioManager.PlaySound(_audioDown, false, transform.position);
			}
		}
		
		if (_lightCone != null && _active && _lightCone.GetFoundPlayer() != null) {
			_lightCone.GetFoundPlayer().OnSpottedByLightCone(_lightCone);
		}
	}

	public override Vector3 ItemOffset()
	{
		return -transform.up;
	}
}
