/*
 * A platform that slides along a graph of rail points, always between two connected points. Update
 * builds velocity from friction, gravity beams and gravity, all projected onto the current rail,
 * and Move turns that velocity into a step. When a step passes an end point, the platform stops on
 * it, a new neighbour is chosen by direction, and the rest of the step continues along the new
 * rail. LateUpdate commits the position and keeps the step for the next frame, which is also what
 * riders read.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveablePlatform : DynamicPlatform 
{
	public RailPoint _connectedPointOne;
	public RailPoint _connectedPointTwo;
	
	public bool _affectedByGravity = true;

	private const float _gravity = 10.0f;
	private const float _gravityOnRails = 3.0f;
	private const float _weight = 0.2f;
	private const float _friction = 4.0f;

	private BVAABB _pbb;

	private Vector3 _velocity = Vector3.zero;
	private Vector3 _newDeltaPos = Vector3.zero;

	public override void Start() {
		// With only the first point set, the second defaults to the first point's first
		// connection.
		if(_connectedPointOne && !_connectedPointTwo) {
			_connectedPointTwo = _connectedPointOne._connectedPoints[0].GetComponent<RailPoint>();
		}

		transform.position = _position = _newPosition = _connectedPointOne.Position;

		var _collision = transform.Find("_Collision");
		var cb = _collision.GetComponent<CollisionBehavior>();
		cb._categoryFlag = CollisionBehavior.Category.attach;
		cb.RegisterListner(this);

		_pbb = new BVAABB();
		_pbb._position = transform.position;
		_pbb._extents = _collision.GetComponent<BoxCollider>().bounds.extents + new Vector3(0.1f, 0.1f);
	}

	/// <summary>
	/// Beams currently acting on the platform. Gravity is skipped while any are present, and the
	/// most recently added one steers junction choices.
	/// </summary>
	private List<GravityBeam> _activeBeams = new List<GravityBeam>();

	public override void Update()
	{
		base.Update();

		if(PidTimer._isPaused) {
			return;
		}

		float dt = PidTimer._deltaTime;

		_newPosition = _position + _deltaPosition;

		_velocity = Vector3.MoveTowards(_velocity, Vector3.zero, dt*_friction);

		// Drops beams the box has left; the index steps back after each removal so the next entry
		// is not skipped.
		for(int i = 0; i < _activeBeams.Count; i++) {
			if(!_activeBeams[i].IsInBeam(_pbb)) {
				_activeBeams.RemoveAt(i);
				--i;
			}
		}
		foreach(GravityBeam gb in GravityBeam._ALL_BEAMS) {
			if(gb.IsInBeam(_pbb)) {
				if(gb._attachablePlatform == null || ((MonoBehaviour)gb._attachablePlatform).gameObject != this.gameObject) {
					if(!_activeBeams.Contains(gb)) {
						_activeBeams.Add(gb);
					}

					Vector3 speed = gb.GetBeamSpeed(_pbb._position, 1.0f, 5.0f); 
					// Only the part of the beam push along the rail counts.
					speed = Vector3.Project(speed, Vector3.Normalize(_connectedPointOne.Position - _connectedPointTwo.Position));
					_velocity += speed * dt;
				}
			}
		}
		// Gravity of 10, projected onto the rail, acts only when no beam holds the platform; a
		// horizontal rail gets none of it.
		if(_affectedByGravity && _activeBeams.Count == 0) {
			_velocity += Vector3.Project(-Vector3.up * _gravity * dt, Vector3.Normalize(_connectedPointOne.Position - _connectedPointTwo.Position));
		}

		// A vertical velocity of exactly zero receives a small downward nudge of dt.
		if(_velocity.y == 0.0f) {
			_velocity += -Vector3.up * dt;
		}

		Move (dt);

		if(EditorInterface.Get._layerCollision) {
			_pbb.RenderWireframe(Color.blue);
		}
	}

	/// <summary>
	/// Direction used to choose the next rail at a junction when no beam acts: the velocity biased
	/// 3 units downward. Example: velocity (2,0) gives (2,−3) normalized.
	/// </summary>
	private Vector3 MoveAngle {
		get {
			return (_velocity-Vector3.up*_gravityOnRails).normalized;
		}
	}

	private void Move(float dt) {
		Vector3 deltaPosition = _velocity * dt;

		// The step heads toward point one and is longer than the distance left to it. The platform
		// is placed on the point, the next neighbour becomes point two, and the leftover step and
		// the velocity are projected onto the new rail.
		if(Vector3.Dot(deltaPosition, _connectedPointOne.Position - _newPosition) >= 0.0f && deltaPosition.magnitude > Vector3.Distance(_newPosition, _connectedPointOne.Position)) {
			if(_activeBeams.Count == 0) {
				_connectedPointTwo = _connectedPointOne.GetPointAtAngle(MoveAngle);
			} else {
				_connectedPointTwo = _connectedPointOne.GetPointAtAngle(_activeBeams[_activeBeams.Count-1]._dir);
			}

			deltaPosition -= _connectedPointOne.Position - _newPosition;
			_newPosition = _connectedPointOne.Position;

			deltaPosition = Vector3.Project(deltaPosition, Vector3.Normalize(_connectedPointOne.Position - _connectedPointTwo.Position));
			_velocity = Vector3.Project(_velocity, Vector3.Normalize(_connectedPointOne.Position - _connectedPointTwo.Position));
		} else if(Vector3.Dot(deltaPosition, _connectedPointTwo.Position - _newPosition) >= 0.0f && deltaPosition.magnitude > Vector3.Distance(_newPosition, _connectedPointTwo.Position)) {
			if(_activeBeams.Count == 0) {
				_connectedPointOne = _connectedPointTwo.GetPointAtAngle(MoveAngle);
			} else {
				_connectedPointOne = _connectedPointTwo.GetPointAtAngle(_activeBeams[_activeBeams.Count-1]._dir);
			}

			deltaPosition -= _connectedPointTwo.Position - _newPosition;
			_newPosition = _connectedPointTwo.Position;

			deltaPosition = Vector3.Project(deltaPosition, Vector3.Normalize(_connectedPointOne.Position - _connectedPointTwo.Position));
			_velocity = Vector3.Project(_velocity, Vector3.Normalize(_connectedPointOne.Position - _connectedPointTwo.Position));
		}

		// Bounding box of the current rail, which the platform must stay inside.
		float minX = Mathf.Min(_connectedPointOne.Position.x, _connectedPointTwo.Position.x);
		float maxX = Mathf.Max(_connectedPointOne.Position.x, _connectedPointTwo.Position.x);
		float minY = Mathf.Min(_connectedPointOne.Position.y, _connectedPointTwo.Position.y);
		float maxY = Mathf.Max(_connectedPointOne.Position.y, _connectedPointTwo.Position.y);

		// At an edge of the box, reached exactly after snapping, velocity pointing further out is
		// cleared.
		_velocity.x = (_newPosition.x == minX && Mathf.Sign(_velocity.x) < 0.0f) ? 0.0f : _velocity.x;
		_velocity.x = (_newPosition.x == maxX && Mathf.Sign(_velocity.x) > 0.0f) ? 0.0f : _velocity.x;
		_velocity.y = (_newPosition.y == minY && Mathf.Sign(_velocity.y) < 0.0f) ? 0.0f : _velocity.y;
		_velocity.y = (_newPosition.y == maxY && Mathf.Sign(_velocity.y) > 0.0f) ? 0.0f : _velocity.y;

		// Clamps the step so the next position stays inside the rail's box. Example: on the rail
		// (0,0) to (4,2), at (4,2), a step of (0.5,0.25) becomes (0,0).
		deltaPosition.x = Mathf.Clamp(deltaPosition.x, minX - _newPosition.x, maxX - _newPosition.x);
		deltaPosition.y = Mathf.Clamp(deltaPosition.y, minY - _newPosition.y, maxY - _newPosition.y);

		_newDeltaPos = deltaPosition;
	}
	
	public override void LateUpdate () {
		_pbb._position = _position = _newPosition;
		transform.position = _pbb._position;

		_deltaPosition = _newDeltaPos;
	}

	/// <summary>
	/// Clamps v to the span between the two values, taken relative to relativeTo. Example: 2 and 5
	/// relative to 3 give the range −1 to 2.
	/// </summary>
	private float ClampMovement(float v, float firstV, float secondV, float relativeTo) {
		var min = Mathf.Min(firstV, secondV);
		var max = Mathf.Max(firstV, secondV);
		
		min = min - relativeTo;
		max = max - relativeTo;
		
		v = Mathf.Clamp(v, min, max);

		return v;
	}
}
