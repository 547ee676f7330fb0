/*
 * Rotates the object in local space by _speed degrees per second per axis while active, pausing
 * with PidTimer; OnActivateEvent messages turn it on, off or toggle it.
 */
using UnityEngine;

public class RotatingProp : MonoBehaviour {
	public Vector3 _speed = Vector3.right * 10;

	public bool _startActive = true;
	private bool _active;

	void Start () {
		_active = _startActive;
	}
	
	void Update () {
		if (PidTimer._isPaused || !_active) {
			return;
		}
		
		transform.Rotate(_speed * PidTimer._deltaTime);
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
