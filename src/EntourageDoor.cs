/*
 * A two-leaf door that swings the other way on each activation event, easing an open factor over
 * 0.2 s and removing its blocking collision past halfway. If the saved flag says it is open, Start
 * snaps both leaves open, then destroys the collision and this component.
 */
using UnityEngine;

public class EntourageDoor : PidBehaviour {
	public Transform _leftDoor;
	public Transform _rightDoor;
	
	GameObject _collision;
	
	bool _isOpen = false;
	
	float _openFactor = 0;
	
	float _delay = .5f;
	
	public override void Start() {
		_collision = transform.Find("_Collision").gameObject;
		
		if(MM.Get._gameState.GetFlag("entourage_door_open")) {
			_leftDoor.localEulerAngles = _rightDoor.localEulerAngles = new Vector3(42.6f, 0, 180);
			Destroy(_collision);
			Destroy(this);
		}
	}
	
	public override void Update() {
		// Motion also stops unless the music modifier is exactly 1.
		if(PidTimer._isPaused || MM.Get._enemyManager.GetMusicMod != 1) return;
		
		// For the first 0.5 s, it waits before any motion.
		if(_delay > 0) {
			_delay -= PidTimer._deltaTime;
			return;
		}
		
		_openFactor = Mathf.MoveTowards(_openFactor, _isOpen ? 1 : 0, PidTimer._deltaTime * 5);
		
		// The collision stays active while the door is less than half open.
		_collision.active = _openFactor < .5f;
		
		_leftDoor.localEulerAngles = _rightDoor.localEulerAngles = Vector3.Lerp(new Vector3(42.6f, 0, 0), new Vector3(42.6f, 0, 180), _openFactor);
	}
	
	public void OnActivateEvent(EventAction ea) {
		_isOpen = !_isOpen;
	}
}
