/*
 * Spins a platform about its local z axis, either continuously or back and forth between _minAngle
 * and _maxAngle, with an optional vertical bob. Update advances the stored angle, and LateUpdate
 * writes it to the transform and records the rotation and position deltas for the next frame.
 */
using UnityEngine;

public class RotatingPlatform : DynamicPlatform {

	public float _speed = 1;
	public float _maxAngle = 90;
	public bool BACKANDFORTH = false;
	public float _minAngle = 0;
	public bool _stopAfterPath = false;
	public float _loopTime = 0;
	private float _startRot;
	private float _time = 0;
	private Vector3 _rot;

	public float _ySin = 0;
	private float _y = 0;

	// Sounds
	public AudioClip		_audioLoop;
	public float			_audioLoopPitch = 1;
	private AudioObject		_audioObjectLoop;
	

	public override void Start() 
	{
		CollisionBehavior cb = transform.Find("_Collision").GetComponent<CollisionBehavior>();
		cb.RegisterListner(this);
		cb._categoryFlag = CollisionBehavior.Category.attach;

		// _loopTime replaces the configured speed but keeps its sign, so one cycle takes that
		// long: a full turn is 360 degrees, a back-and-forth cycle twice the range. Example: range
		// 0 to 90 with _loopTime 4 gives speed 45.
		if(_loopTime > 0) {
			if(BACKANDFORTH) {
				_speed = Mathf.Sign(_speed) * 2 * (_maxAngle - _minAngle) / _loopTime;
			} else {
				_speed = Mathf.Sign(_speed) * 360 / _loopTime;
			}
		}
		_startRot = transform.localEulerAngles.z;
		_rot = transform.localEulerAngles;
		
		_rotation = _newRotation = transform.rotation;
		_position = _newPosition = transform.position;

		_y = _position.y;

		if(_audioLoop != null) {
			_audioObjectLoop = MM.Get._audioManager.PlaySound(_audioLoop, true, transform.position);
			_audioObjectLoop._source.pitch = _audioLoopPitch;
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		AudioObject.Release(ref _audioObjectLoop);
	}

	public override void Update() 
	{
		if(!_active)
			return;

		_time += PidTimer._deltaTime;
		if(_time > _loopTime && _loopTime > 0) {
			_time -= _loopTime;
			_rot.z = _startRot;
		}

		_position += _deltaPosition;

		// The angle lives in _rot instead of being read back from the transform, so it is not
		// wrapped into 0 to 360 and the limit checks can see values such as -30. A positive _speed
		// lowers the angle.
		_rot.z -= _speed * PidTimer._deltaTime;

		if(BACKANDFORTH) {
			if(_rot.z > _maxAngle && _speed < 0) {
				_rot.z = _maxAngle;
				_speed = -_speed;
				if(_stopAfterPath) {
					_active = false;
				}
			} else if(_rot.z < _minAngle && _speed > 0) {
				_rot.z = _minAngle;
				_speed = -_speed;
				if(_stopAfterPath) {
					_active = false;
				}
			}
		}
	}

	public override void LateUpdate()
	{
		if(PidTimer._isPaused)
			return;

		base.LateUpdate();

		transform.position = _position;

		Quaternion prevRotation = transform.rotation;
		transform.localEulerAngles = _rot;
		_rotation = _newRotation = transform.rotation;
		_deltaRotation = Quaternion.Inverse(prevRotation) * transform.rotation;
		_newPosition.y = _y + Mathf.Sin(_time) * _ySin;  
		_deltaPosition = _newPosition - _position;
	}
}
