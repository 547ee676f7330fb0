/*
 * Turns incoming damage into staged destruction: TakeDamage lowers _health, Update passes it to
 * DestructableState.NextState, and each state change removes the collider and current graphics and
 * effect, then spawns the new state's prefabs. After a change the object is either killed at once
 * or, with chain destruction, waits, raycasts to its neighbours, kills any DestructableScript it
 * hits and destroys its own GameObject. Awake registers for damage with every child
 * CollisionBehavior and copies its settings onto every nested DestructableScript, so one
 * configured root drives the whole hierarchy.
 */
using UnityEngine;

public class DestructableScript : PidBehaviour, ICollisionBehaviour, IDamageable {
	
	[System.Serializable()]
	public class DestructableState {
		[System.Serializable()]
		public class State {
			public float _health = 0.0f;
			public GameObject _go;
			public GameObject _effect;
		}
		
		private State _curState = null;
		public State[] _states;
		public bool IsDead() {
			if(_curState != null) {
				return _curState._health <= 0.0f;
			}
			return false;
		}
		public State GetState() {
			return _curState;
		}
		
		/// <summary>
		/// Picks the last state in array order whose _health is at least the given health. For
		/// example, thresholds 1, 0.5 and 0 with health 0.3 give the 0.5 state. It returns true
		/// only when that state differs from the current one, so each change is reported once.
		/// </summary>
		public bool NextState(float health) {
			State newState = null;
			foreach(State state in _states) {
				if(health <= state._health) {
					newState = state;
				}
			}
			
			if(newState != null && newState != _curState) {
				_curState = newState;
				return true;
			}
			return false;
		}
	}
	
	public enum ChainDirection {
		Vertical,
		Horizontal,
		All
	}
	
	public bool _destroyObject = true;
	public bool _indestructable = false;
	private float _damageThreashold = 0.0f;
	public float _health = 1.0f;
	public bool _chainDestroy = false;
	public ChainDirection _chainDirection = ChainDirection.All;
	public float _chainDestroyDelay = 0.2f;
	public GameObject _graphics = null;
	public GameObject _effect = null;
	public AudioClip _destructSound;
	public Damage.DamageFlags[] _exceptions;
    CollisionBehavior.Type ICollisionBehaviour._type { 
        get { return CollisionBehavior.Type.noType; } 
    }
    void ICollisionBehaviour.OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {  }

	void Awake () {
		foreach(CollisionBehavior cb in GetComponentsInChildren<CollisionBehavior>()) {
			cb.RegisterListner(this, CollisionBehavior.Category.damage);
		}
		// GetComponentsInChildren also returns this component. Because _state is a class, every
		// nested script ends up sharing one DestructableState object.
		DestructableScript[] destructs = GetComponentsInChildren<DestructableScript>();
		foreach(DestructableScript destruct in destructs) {
			destruct._chainDestroy = _chainDestroy;
			destruct._chainDestroyDelay = _chainDestroyDelay;
			destruct._damageThreashold = _damageThreashold;
			destruct._health = _health;
			destruct._indestructable = _indestructable;
			destruct._state = _state;
		}
		
		if(!_graphics) {
			Transform _findTrans = transform.FindChild("Graphics");
			if(_findTrans) {
				_graphics = _findTrans.gameObject;
			}
		}
		if(!_effect) {
			Transform _findTrans = transform.Find("Effect");
			if(_findTrans) {
				_effect = _findTrans.gameObject;
			}
		}
	}
	/// <summary>
	/// Runs from Invoke after the chain delay. Neighbours hit here only have their health set to
	/// zero; their own Update then moves them to their next state.
	/// </summary>
	void KillLinks() {
		if(_chainDirection == ChainDirection.Vertical || _chainDirection == ChainDirection.All) {
			RayToKill(Vector3.up);
			RayToKill(Vector3.down);
		}
		
		if(_chainDirection == ChainDirection.Horizontal || _chainDirection == ChainDirection.All) {
			RayToKill(Vector3.left);
			RayToKill(Vector3.right);
		}
		
		Destroy();
	}
    void RayToKill(Vector3 dir) {
        RaycastHit hit;
        int mask = 1 << LayerMask.NameToLayer("Dynamic") |
                   1 << LayerMask.NameToLayer("SpecialObject");
        
        // Only colliders within 1 unit on the Dynamic or SpecialObject layers are found, and only
        // the first hit in each direction.
        if(Physics.Raycast(new Ray(transform.position, dir), out hit, 1, mask)) {//Hard coded length.
            DestructableScript destruct = hit.collider.GetComponent<DestructableScript>();
            if(destruct != null) {
                destruct.Kill();
            }
        }
    }
    [SerializeField] public DestructableState _state;
	
	public override void Update () {
		UpdateState();
	}
	/// <summary>
	/// Zeroing health makes the next UpdateState pick the last state whose threshold is zero or
	/// above. The sound plays here as well as in Destroy.
	/// </summary>
	void Kill() {
		_health = 0.0f;
		if(_destructSound != null) {
			// Will be declared VoiceLess cause of "if _chainDestroy" then "destroy immediate" and cause of that don't grab a voice.
			MM.Get._audioManager.PlaySound(_destructSound, false, transform.position);
		}
	}
	public void OnActivateEvent(EventAction ea) {
		if (ea.eventType == EventAction.EventActionType.Activate) {
			Kill();
		}
	}
	void Destroy () {
		if(_destroyObject) {
			if(_destructSound != null) {
				MM.Get._audioManager.PlaySound(_destructSound, false, transform.position);
			}
			
			//Unparent so that graphics can be seen when the destruct is destroyed
			if(_graphics != null) {
				_graphics.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
			}
			
			//Unparent so that effect can be seen when the destruct is destroyed
			if(_effect != null) {
				_effect.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
			}
			
			Destroy(gameObject);
		}
	}

	void UpdateState () {
		// Runs only on a state change. The child behaviours are set to devour gravity beams, and
		// the old collider, graphics and effect are destroyed before the new state's prefabs are
		// taken from the pool.
		if(_state.NextState(_health)) {
			foreach(CollisionBehavior cb in GetComponentsInChildren<CollisionBehavior>()) {
				cb._devourBeam = true;
			}
			
			//Destroy stuff first.
			Destroy(collider);
			Destroy(_graphics);
			Destroy(_effect);
			
			//Spawn effects
			if(_state.GetState()._effect) {
				_effect = MM.Get._prefabPoolManager.GetInstance(_state.GetState()._effect);
				_effect.transform.position = transform.position;
				_effect.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
			}
			
			//Spawn graphics
			if(_state.GetState()._go) {
				_graphics = MM.Get._prefabPoolManager.GetInstance(_state.GetState()._go);
				_graphics.transform.position = transform.position;
				// Graphics stay parented to this object while the effect goes to the level root,
				// so only the graphics move and die with it.
				_graphics.transform.parent = transform;
			}
			
			if(_chainDestroy) {
				// The delay is shortened by 0.0145 seconds and clamped at zero, so a delay of 0.2
				// schedules KillLinks after 0.1855 seconds.
				Invoke("KillLinks", Mathf.Max(_chainDestroyDelay - 0.0145f, 0.0f));
			}else {
				// Without chaining the object is only killed here, since Destroy is reached solely
				// through KillLinks.
				Kill();
			}
		}
	}
	
	bool GetException(Damage.DamageFlags flag)
	{
		foreach( Damage.DamageFlags _flag in _exceptions)
		{
			if(flag == _flag)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Checks run in order: a disabled component, then an indestructible object whose damage type
	/// is not in _exceptions, then any Laser damage, which is ignored even when it is listed as an
	/// exception.
	/// </summary>
	public void TakeDamage(Damage damage) {
		if (enabled == false)
		{
			return;
		}
		
		if(_indestructable && GetException(damage._type) == false)
		{
			return;
		}
		
		if(damage._type == Damage.DamageFlags.Laser) {
			//Eventually can hit and do lasery damage... But for now i just don't want lasers to kill these blocks.
			return;
		}
		
		// Only the part above the threshold is subtracted. For example, threshold 2 and amount 5
		// remove 3 health, while smaller hits do nothing.
		if(_damageThreashold <= damage._amount) {
			_health -= damage._amount - _damageThreashold;
		}
	}
}
