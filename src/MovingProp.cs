/*
 * Moves an object at _speed along a path made of its own start position followed by its children
 * tagged ControlPoint, in child order. The path is read once in Start, the mode decides what
 * happens after the last point, and OnActivateEvent messages switch movement on, off or toggle it.
 */
using UnityEngine;

public class MovingProp : MonoBehaviour {
	public enum Mode {
		NORMAL,
		ONCE
	}

	public float _speed = 3;
	
	public Mode _mode;
	
	public bool _startActive = true;
	public bool _loop;
	
	private Vector3[] _points;
	private int _index;
	
	private bool _active;

	void Start () {
		_active = _startActive;
		
		int count = 1;
		foreach (Transform child in transform) {
			if (child.gameObject.tag == "ControlPoint") {
				count++;
			}
		}
		
		if(count > 1) {
			_points = new Vector3[count];
			// Positions are copied once, so the path stays fixed in world space even though the
			// marker children move with this object.
			_points[0] = transform.position;
			
			int j = 0;
			foreach (Transform child in transform) {
				if (child.gameObject.tag == "ControlPoint") {
					_points[++j] = child.position;
				}
			}
			_index = 1;
		}
		else {
			Debug.LogError("MovingProp \"" + gameObject.name + "\" hasn't got any child game objects with the tag \"ControlPoint\".");
			// An index of -1 stops Update from ever moving the object.
			_index = -1;
		}
	}
	
	void Update () {
		if (PidTimer._isPaused || _index < 0 || !_active) {
			return;
		}
		
		float deltaSpeed = _speed * PidTimer._deltaTime;
		// We may move to several points this frame, which for example can happen if we overshoot waypoints.
		while (deltaSpeed > 0) {
			// Move towards the next waypoint.
			Vector3 point = _points[_index];
			Vector3 dir = point - transform.position;
			if (dir.sqrMagnitude > deltaSpeed * deltaSpeed) {
				transform.position += dir.normalized * deltaSpeed;
				break;
			}
			// We've reached the point, count the traveled distance and go on to the next point.
			transform.position = point;
			// Leftover distance carries over: speed 3 and dt 0.5 give 1.5 units, so a point 1 unit
			// away is reached with 0.5 left for the next.
			deltaSpeed -= dir.magnitude;
			
			_index++;
			if(_index == _points.Length) {
				_index = 0;
				// After the last point, NORMAL without _loop snaps back to the start and with
				// _loop travels back to it. ONCE stops and sends a Deactivate event to this
				// object's components.
				if(_mode == Mode.NORMAL) {
					if(!_loop) {
						transform.position = _points[0];
					}
				}
				else if(_mode == Mode.ONCE) {
					_active = false;
					gameObject.SendMessage("OnActivateEvent", new EventAction(EventAction.EventActionType.Deactivate), SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	
	public void OnActivateEvent(EventAction ea) {
		if(ea.eventType == EventAction.EventActionType.Activate) {
			_active = true;
		}
		else if(ea.eventType == EventAction.EventActionType.Deactivate) {
			_active = false;
		}
		else if(ea.eventType == EventAction.EventActionType.Toggle) {
			_active = !_active;
		}
	}
}
