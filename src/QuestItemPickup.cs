/*
 * A quest item that floats in place, shoves neighbouring pickups apart and gives its item to every
 * backpack when the player touches it. Update moves its simulated position _pos by velocity,
 * separation pushes and wall escape, and LateUpdate writes _pos plus a bobbing offset to the
 * transform. Start removes items already recorded as collected, and pickup records them again so
 * they stay gone.
 */
using UnityEngine;
using System.Collections;

public class QuestItemPickup : MonoBehaviour, ICollisionBehaviour {
	public string _itemName;
	public bool _float = false;

	private float _expensiveTestCooldown = 0;
	public const float EXPENSIVE_TEST_INTERVAL = 1;
	public const float FORCE = 100.0f;
	public const float MAX_VELOCITY = 100.0f;
	public const float BREAK = 200.0f;
	/// <summary>
	/// Shrinks the push and wall-check radius by 0.1 and also sets the bob amplitude.
	/// </summary>
	public const float BUFFER = -0.1f;

	[HideInInspector] public Vector3 _pos;
	private Vector3 _safePos;
	public AudioClip _pickupSound;
	public bool _isRobotLimb = false;
	private bool _collected = false;
	private SphereCollider _collider;
	private float _startTime;
	private Vector3 _velocity = Vector3.zero;
	private Vector3 _floatOffset = new Vector3(0.0f, 0.0f, 0.0f);
	
	CollisionBehavior.Type ICollisionBehaviour._type { 
		get { return CollisionBehavior.Type.noType; } 
	}
	void ICollisionBehaviour.OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
		if(_collected) {
			return;
		}
		// The toucher must be the player and the touched CollisionBehavior must accept pickups.
		// _collected blocks repeat pickups while the animation plays.
		if(icb._type == CollisionBehavior.Type.player && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pickup)) {
			for(int i = 0; i < MM.Get._gameState._backPacks.Length; ++i) {
				MM.Get._gameState.AcquireQuestItem(i, _itemName);
			}
			
			SaveObjectScript save = GetComponent<SaveObjectScript>();
			if(save) {
				MM.Get._gameState.SetFlag(save.GetID(), true);
			}
			if(_isRobotLimb == true)
				MM.Get._gameState.SetFlag (_itemName + MM.Get._levelManager.CurrentLevel, true);
			_collected = true;
			if(_pickupSound) {
				MM.Get._audioManager.PlaySound(_pickupSound, false, transform.position);
			}
			else {
                Debug.Log("No sound added to Quest Item: " + gameObject.name);
			}
			StartCoroutine(PickUpAnimation(icb as PlayerBase));
			// DontRequireReceiver lets items without event connections be picked up without an
			// error.
			SendMessage("TriggerEventConnections", new EventAction(EventAction.EventActionType.Activate), SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Any of three flags removes the item: the per-level robot-limb flag, the item name with
	/// _collected, or the SaveObjectScript ID set on pickup.
	/// </summary>
	public void Start () {
		if (_isRobotLimb == true) {
			if (MM.Get._gameState.GetFlag (_itemName + MM.Get._levelManager.CurrentLevel)) {
				Destroy (gameObject);
				return;
			}
		}
		if (MM.Get._gameState.GetFlag (_itemName + "_collected")) {
			Destroy (gameObject);
			return;
		}
		SaveObjectScript save = GetComponent<SaveObjectScript>();
		if(save) {
			if(MM.Get._gameState.GetFlag(save.GetID()) == true) {
				Destroy(gameObject);
			}
		}
		_pos = transform.position;
		_startTime = Random.Range(0.0f, 0.3f);
		Transform col = transform.Find("_Collision");
		// A child named _Collision with a SphereCollider and a CollisionBehavior is required; its
		// radius sizes the push and wall checks.
		_collider = col.GetComponent<SphereCollider>();
		col.GetComponent<CollisionBehavior>().RegisterListner(this);
	}


	/// <summary>
	/// Velocity magnitude is capped at MAX_VELOCITY. For example, 80 plus 60 in the same direction
	/// ends at 100.
	/// </summary>
	public void AddForce(Vector3 force) {
		_velocity += force;
		_velocity = _velocity.normalized * Mathf.Min(_velocity.magnitude, MAX_VELOCITY);
	}


	void Update() {
		if(PidTimer._isPaused) {
			return;
		}

		float _deltaTime = PidTimer._deltaTime;
		
		//This code moves spheres out of the way.
		Collider[] push = Physics.OverlapSphere(_pos, _collider.radius + BUFFER, 1 << LayerMask.NameToLayer("CollisionBehaviourNoSelf"));
		foreach(Collider c in push) {
			if(c.transform.parent != null) {
				BackpackItemPickup bip = c.transform.parent.GetComponent<BackpackItemPickup>();
				if(bip) {
					Vector3 d = bip._pos - _pos;
					d.z = 0.0f;
					d.Normalize();
					// Push strength falls from FORCE at the centre to 30 percent at the edge of
					// the shrunken radius. It acts along the flattened direction away from this
					// item and is scaled by frame time.
					bip.AddForce(d * Mathf.Lerp(FORCE * 0.3f, FORCE, 1 - Vector3.Distance(bip._pos, _pos) / (_collider.radius + BUFFER))* _deltaTime);
				}
				else {
					QuestItemPickup qip = c.transform.parent.GetComponent<QuestItemPickup>();
					// The self check stops an item from pushing itself.
					if(qip && qip != this) {
						Vector3 d = qip._pos - _pos;
						d.z = 0.0f;
						d.Normalize();
						qip.AddForce(d * Mathf.Lerp(FORCE * 0.3f, FORCE, 1 - Vector3.Distance(qip._pos, _pos) / (_collider.radius + BUFFER)) * _deltaTime);
					}
				}
			}
		}
		
		//This prevents them from traveling through walls, destroys self if no safe spot is found
		if(Physics.CheckSphere(_pos, _collider.radius + BUFFER, Masks.Get("Collidable"))) {
			if(_expensiveTestCooldown > 0) {
				float sqMag = (_safePos - _pos).sqrMagnitude;
				if(sqMag > float.Epsilon) {
					AddForce((_safePos - _pos) * _deltaTime * MAX_VELOCITY);
				}
				else {
					_expensiveTestCooldown = 0.0f;
				}
				
				_expensiveTestCooldown = Mathf.Max(0, _expensiveTestCooldown - _deltaTime);
			}
			else {
				_safePos = _pos;
				// A failed search destroys the item. A successful one starts a one-second
				// cooldown, during which the item steers towards _safePos.
				if(BackpackItemPickup.FindSafeSpotExpensive(ref _safePos, _collider.radius + BUFFER) == false) {
					Destroy(gameObject);
					return;
				}
				else {
					_expensiveTestCooldown = EXPENSIVE_TEST_INTERVAL;
				}
			}
		}
		else {
			// Clear of walls, the current position becomes the safe spot and the cooldown resets.
			_expensiveTestCooldown = 0;
			_safePos = _pos;
		}
		
		_pos += _velocity * _deltaTime;
		// Velocity decays towards zero by BREAK units per second.
		_velocity = Vector3.MoveTowards (_velocity, Vector3.zero, _deltaTime * BREAK);
		
	}

	public void LateUpdate() {
		if(_collected) {
			return;
		}

		if(_float) {
			_startTime += PidTimer._deltaTime;
			// The sine of three times the running time gives a bob of 0.1 units each way, and the
			// random start time keeps nearby items out of step.
			_floatOffset.y = Mathf.Sin(_startTime * 3.0f) * BUFFER;
		}
		transform.position = _pos + _floatOffset;
	}


	/// <summary>
	/// Grows to double size in about a twelfth of a second, then shrinks to nothing while sliding
	/// to the player's box position in about a sixteenth, and finally destroys the object.
	/// </summary>
	IEnumerator PickUpAnimation(PlayerBase player) {
		float timer = 0.0f;
		while(timer < 1) {
			timer = Mathf.Min(timer + (PidTimer._deltaTime * 12.0f), 1);
			transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 2, timer);
			yield return 0;
		}
		while(timer > 0) {
			timer = Mathf.Max(timer - (PidTimer._deltaTime * 16.0f), 0);
			transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * 2, timer);
			transform.position = Vector3.Lerp(player._aabb._position, _pos + _floatOffset, timer);
			yield return 0;
		}
		
		Destroy(gameObject);
	}
}
