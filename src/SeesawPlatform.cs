/*
 * Tilts a platform about its z axis under load, either as a sprung seesaw drifting back toward
 * _balanceAngle or as one that snaps between fixed angles. Update integrates the angle from
 * _speed, then adjusts _speed from the objects on top, the rebalancing spring and gravity beams
 * ending on it; the three object lists are parallel and cleared every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeesawPlatform : DynamicPlatform {
	
	public float _balanceAngle;
	public float _reBalanceSpeed;
	public bool _noMax = false;
	public bool _snap = false;
	private float _snapAngle = 0;
	public float _minAngle = -45;
	public float _maxAngle = 45;
	public float _friction = 0.5f;
	public float _maxSpeed = 90;
	public float _landSpeedMult = 5;
	public bool _affectedByBeams = true;

	private float _speed = 1f;
	private Vector3 _rot;
	private List<EntityBase> _objectsOnTop;
	private List<Vector3> _speeds;
	private List<Vector3> _positions;
	
	public override void Start() 
	{
		_objectsOnTop = new List<EntityBase>();
		_speeds = new List<Vector3>();
		_positions = new List<Vector3>();
		_rot = transform.localEulerAngles;
	}

	
	public override void Update() 
	{
		if(!_active) {
			_objectsOnTop.Clear();
			_speeds.Clear();
			_positions.Clear();
			return;
		}
		float deltaTime = PidTimer._deltaTime;
		
		_rot.z += _speed * deltaTime;

		if(!_noMax) {
			if((_rot.z <= _minAngle && _speed < 0) || (_rot.z >= _maxAngle && _speed > 0)) {
				_speed = 0;
			}
			_rot.z = Mathf.Clamp(_rot.z, _minAngle, _maxAngle);
		}

		if(_snap) {
			if(_speed > 0 && _rot.z > _snapAngle || _speed < 0 && _rot.z < _snapAngle) {
				_speed = 0;
				_rot.z = _snapAngle;
			}
		}

		for(int i = 0; i < _objectsOnTop.Count; i++)
		{	
			float speed = 0;
			float condition = (_positions[i].x - transform.position.x) / _friction;
			if(!_snap) {
				// Each object pushes in proportion to its horizontal offset from the pivot, and a
				// downward speed beyond 5 adds more: a vertical speed of -10 with _landSpeedMult 5
				// adds 25 to the 90 * deltaTime term.
				_speed -= (90 * deltaTime - Mathf.Min(_speeds[i].y + 5, 0) * _landSpeedMult) * condition;
			} else {
				if(_speeds[i].y < -2) {
					speed = _maxSpeed *  Mathf.Sign(condition);
					if(speed > 0) 
						_snapAngle = _rot.z < 0.1f ? _minAngle : 0;
					else _snapAngle = _rot.z > -0.1f ? _maxAngle : 0;
					_speed = -speed;
				}
			}
		}

		if(!_snap) {
			// Blends speed toward the spring target with weight deltaTime. Example: _balanceAngle
			// 0, angle 10 and _reBalanceSpeed 2 give a target of -20.
			float goalSpeed = (_balanceAngle - _rot.z) * _reBalanceSpeed;
			_speed = _speed * (1-deltaTime) + goalSpeed * deltaTime;

			if(_affectedByBeams)
				CheckBeams();

			_speed = Mathf.Clamp(_speed, -_maxSpeed, _maxSpeed);
		}
	
		transform.localEulerAngles = _rot;

		_objectsOnTop.Clear();
		_speeds.Clear();
		_positions.Clear();
	}

	public void CheckBeams()
	{
		float newSpeed = 0;
		bool found = false;
		foreach(GravityBeam g in GravityBeam._ALL_BEAMS)
		{
			GameObject current = g._endObj;

			// Walks up from the beam's end object through its parents, so a beam hitting this
			// seesaw or any child counts, unless the beam is attached to this platform itself.
			while(current) {
				if(current == this.gameObject) { 
					if(((Component)g._attachablePlatform).gameObject != this.gameObject) {
						Vector3 pos = g.transform.position + g._length * g._dir;
						found = true;
						// The two-dimensional cross product of beam direction and end offset acts
						// as a torque: direction (0, -1) ending 2 units right of the pivot gives
						// -2.
						float wSpeed = g._dir.y * (pos.x - this.transform.position.x);
						wSpeed -= g._dir.x * (pos.y - this.transform.position.y);
						
						if(Mathf.Abs(newSpeed) < Mathf.Abs(wSpeed))
							newSpeed = wSpeed;
					}
					break;
				} else if(current.transform.parent) {
					current = current.transform.parent.gameObject;
				} else current = null;
			}
		}
		
		newSpeed *= 20 / _friction;
		float t = PidTimer._deltaTime * 6;
		if(found) {
			_speed = _speed * (1 - t) + newSpeed * t;
		}
	}
}
