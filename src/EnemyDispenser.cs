/*
 * Periodically spawns copies of a prefab while fewer than _maxObjects of its own spawns exist.
 * Update first prunes one lost spawn, then advances an interval timer that starts the "Take 001"
 * animation, then runs a second timer that calls SpawnObject after a short delay. SpawnObject
 * places the copy, sets up a few known components on it and records it in _spawned so the cap
 * counts it. Activation events toggle _active, and _active stops the whole cycle while false.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyDispenser : PidBehaviour {
	public GameObject _toSpawn;
	
	public int _maxObjects = 3;
	public float _timeInterval = 3;
	public float _scaleMod = 1;
	public bool _spawnedObjectGoesLeft = false;
	public bool _turnOffAC = false;
	public DropItemsObject _dropItemsObject;
	public bool _active = true;
	
	float _timer;
	protected List<GameObject> _spawned;
	protected GameObject _graphics;
	
	bool _spawnTimerOn = false;
	float _spawnTimer = 0;
	public AudioClip _audioSpawn;
	
	public float SpawnTimer {
		get { return _spawnTimer; }
		set { _spawnTimer = value; }
	}
	protected Transform _spawnPoint;
	
	public virtual void OnActivateEvent(EventAction ea) {
		if(ea.eventType == EventAction.EventActionType.Activate) {
			_active = true;
		} else if(ea.eventType == EventAction.EventActionType.Deactivate) {
			_active = false;
		} else if(ea.eventType == EventAction.EventActionType.Toggle) {
			_active = !_active;
		}
	}
	
	public override void Start() {
		_spawned = new List<GameObject>();
		// Starting at 999 lets the first cycle begin on the first active frame instead of waiting
		// a full _timeInterval, provided the interval is below 999.
		_timer = 999;
		
		_graphics = transform.FindChild("_Graphics").gameObject;
		_graphics.animation["Take 001"].wrapMode = WrapMode.Once;
		
		_spawnPoint = transform.FindChild("_SpawnPoint");
	}
	
	void OnEnable() {
		_spawnTimer = 0;
	}
	
	public override void Update() {
		if(!_active || PidTimer._isPaused) return;
		
		// An entry is dropped once its object is gone or has moved beyond z 9999. The break
		// removes at most one entry per frame, so removal never shifts the index of an element the
		// loop still has to visit.
		for(int i = 0; i < _spawned.Count; i++) {
			if(_spawned[i] && _spawned[i].transform.position.z <= 9999) {
				continue;
			}
			
			if(_spawned[i]) {
				Destroy(_spawned[i]);
			}
			
			_spawned.Remove(_spawned[i]);
			break;
		}
		
		if(_spawned.Count < _maxObjects && !_spawnTimerOn) {
			// Don't increment the timer if the music box is activated.
			if(!MM.Get._enemyManager.ActiveMusicBox) {
				_timer += PidTimer._deltaTime;
			}
			
			if(_timer > _timeInterval) {
				_timer = 0;
				_graphics.animation.Play("Take 001");
				
				_spawnTimerOn = true;
				_spawnTimer = 0;
			}
		} else {
			// The timer is held at zero while the cap is reached or a spawn is pending, so a full
			// interval must pass after a slot frees up.
			_timer = 0;
		}
		
		if(_spawnTimerOn) {
			_spawnTimer += PidTimer._deltaTime;
			
			// The object appears about 0.733 seconds after the animation starts, and a new
			// interval can only begin after that.
			if(_spawnTimer > 44f/60f) {
				_spawnTimerOn = false;
				SpawnObject();
			}
		}
	}
	
	public virtual void SpawnObject() {
		Vector3 pos = transform.position;
			
		if(_spawnPoint != null) {
			pos = _spawnPoint.position;
		}
		
		// Spawns are always placed on the z = 0 plane, whatever the dispenser's depth.
		pos.z = 0;
		
		// A 180 degree turn about the up axis makes the spawn face the other way.
		GameObject g = (GameObject) Instantiate(_toSpawn, pos, Quaternion.AngleAxis(_spawnedObjectGoesLeft ? 180 : 0, Vector3.up));
		g.transform.parent = transform.parent;
		g.transform.localScale *= _scaleMod;
		
		_spawned.Add(g);
			
		WheelBot wb = g.GetComponent<WheelBot>();
			
		if(wb) {
			wb._scaleUpFunnel = true;
		}
		
		KeyBot k = g.GetComponent<KeyBot>();
		if(k) {
			k._spawnedTimer = .25f;
		}
		
		if(_turnOffAC) {
			ActivationControl ac = g.GetComponent<ActivationControl>();
			
			if(ac) {
				// The dispenser will be in charge of this instead.
				ac._deactivateAnimation = false;
				ac._deactivateMonoBehavior = false;
			}
		}
		
		MM.Get._audioManager.PlaySound(_audioSpawn, false, transform.position);
		
		if(_dropItemsObject) {
			SpawnOnDestroy sods = g.GetComponent<SpawnOnDestroy>();
			
			if(sods) {
				sods._dropItem = _dropItemsObject;
			}
		}
	}
}
