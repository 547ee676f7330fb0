/*
 * A lifebar that follows a parent transform and fades in when lit, then slowly fades out. It
 * destroys itself once its value equals DestroyAt, the echo has caught up and it is fully faded.
 */
using UnityEngine;

public class EnemyLifebar : Lifebar {
	public Transform _parent;
	public Vector3 _offset;
	public bool _ignoreRotation;
	
	float _destroyAt;
	public float DestroyAt {
		get { return _destroyAt; }
		set { _destroyAt = value; }
	}
	
	float _alphaGoal = 0;
	float _alphaCurrent = 0;
	
	public override void Start () {
		base.Start();
		if(_parent) transform.position = _parent.position + _offset;
		SetAlpha(0);
	}
	
	public void LightUp() {
		_alphaGoal = .8f;
	}
	
	public void LightOff() {
		_alphaGoal = 0;
		SetAlpha(0);
	}
	
	public override void Update() {
		base.Update();
		if (PidTimer._isPaused) {
			return;
		}
		float dt = PidTimer._deltaTime;
		// It fades in at 4 per second but out at only 0.25 per second, so fading from 0.8 takes
		// 3.2 seconds. Once alpha reaches the goal, the goal resets to 0, so each LightUp produces
		// a flash that then fades away.
		_alphaCurrent = Mathf.MoveTowards(_alphaCurrent, _alphaGoal, dt * (_alphaGoal > _alphaCurrent ? 4 : .25f));
		SetAlpha(_alphaCurrent);
		if(_alphaCurrent == _alphaGoal) {
			_alphaGoal = 0;
		}
		
		if(_value == _destroyAt && Mathf.Approximately(_echo, _value) && _alphaCurrent <= 0) {
			Destroy(this.gameObject);
		}
	}
	
	public void LateUpdate() {
		if(_parent) {
			transform.position = _ignoreRotation ? _parent.position + _offset : _parent.TransformPoint(_offset);
		}
		
		// The bar always keeps a fixed 180 degree yaw, whatever the parent's rotation.
		transform.eulerAngles = Vector3.up * 180;
	}
}
