/*
 * Runs a hanging chandelier that drops when a player walks into a tall trigger box beneath it and
 * nothing stands between them. After a 0.5 s sway it falls under its own gravity with box
 * collision, dies on striking the ground faster than 10 units per second, and folds away 3 seconds
 * after coming to rest. A beam can carry it. If its damage collider touches something damageable,
 * that thing is hurt and the chandelier is killed.
 */
using UnityEngine;
using System.Collections;

public class FallingChandelier : EnemyBase {
	/// <summary>
	/// Vertical offset from the physics box position to the graphics and damage collider.
	/// </summary>
	private const float _graphicsOffset = -0.16275f;
	
	public AudioClip _breakSound;
	
	private GameObject _graphics;
	private GameObject _damageCollision;
	private GameObject _fallingBox;
	
	private CollisionAABB _collisionAABB;
	
	private Vector3 _velocity;
	private bool _falling;
	private bool _animating;
	
	private FoldBehavior _fold;
	
	private float _foldAfter;
	
	public override void Start() {
		base.Start();
		
		_graphics = transform.Find("_Graphics").gameObject;
		_damageCollision = transform.Find("_Collision").gameObject;
		_damageCollision.GetComponent<CollisionBehavior>().RegisterListner(this);
		// The static graphics are moved to the parent, so they stay put when the chandelier falls
		// or is destroyed.
		transform.Find("_StaticGraphics").parent = transform.parent;
		
		int mask = Masks.Get("Collidable");
		
		_collisionAABB = new CollisionAABB(_damageCollision, _aabb);
		_collisionAABB.SetBounds(new Vector3(-0.5f, -0.4f, 0.0f), new Vector3(0.5f, 0.4f, 0.0f));
		_collisionAABB._mask = mask;
		
		RaycastHit hit;
		
		// The fall trigger reaches down to the first Collidable surface, or 30 units if none is
		// hit.
		float height = 30.0f;
		if(Physics.Linecast(transform.position, transform.position - Vector3.up * height, out hit, mask)) {
			height = hit.distance;
		}
		
		_fallingBox = transform.Find("_FallingBox").gameObject;
		CollisionBehavior fallingBoxBehavior = _fallingBox.GetComponent<CollisionBehavior>();
		fallingBoxBehavior.RegisterListner(this);
		
		Vector3 scale = _fallingBox.transform.localScale;
		scale.y = height;
		_fallingBox.transform.localScale = scale;
		// The box is scaled to the height and centred halfway down, so it spans from the
		// chandelier to the floor.
		_fallingBox.transform.position = transform.position + Vector3.down * (height/2.0f);
		
		// Category none keeps the trigger box from doing damage.
		fallingBoxBehavior._categoryFlag = CollisionBehavior.Category.none;
		
		Physics.IgnoreCollision(_damageCollision.collider, _fallingBox.collider);
		
		_falling = false;
		_animating = false;
		_foldAfter = 3.0f;
		_fold = _graphics.GetComponent<FoldBehavior>();
		
		_velocity = Vector3.zero;
		
		_currentBeam = null;
	}
	
	public override void Update() {
		base.Update();
		if(PidTimer._isPaused) {
			return;
		}
		float dt = PidTimer._deltaTime;
		
		CheckBeams(_aabb);
		
		// Physics waits until the sway coroutine has finished.
		if(_falling && !_animating) {
			if(_collisionAABB.GetVerticalCollision() > 0.0f) {
				// A positive vertical collision means ground below: above 10 units per second it
				// breaks, slower it stops sinking, and 3 seconds of resting trigger the fold.
				if(_velocity.magnitude > 10.0f) {
					Kill();
				} else {
					_velocity.y = Mathf.Max(0.0f, _velocity.y);
					_foldAfter = Mathf.Max(_foldAfter - Time.deltaTime, 0.0f);
					if(_foldAfter == 0.0f) {
						_fold.Fold();
					}
				}
			} else {
				_foldAfter = 3.0f;
			}
			if(_collisionAABB.GetVerticalCollision() < 0.0f) {
				_velocity.y = Mathf.Min(0.0f, _velocity.y);
			}
			if(_collisionAABB.GetHorizontalCollision() > 0.0f) {
				_velocity.x = Mathf.Max(0.0f, _velocity.x);
			}
			if(_collisionAABB.GetHorizontalCollision() < 0.0f) {
				_velocity.x = Mathf.Min(0.0f, _velocity.x);
			}
			
			// Once the fold reaches 0, the object is destroyed.
			if(_fold.GetT() == 0.0f) {
				Destroy(gameObject);
			}
			
			if(_currentBeam != null) {
				Vector3 beamSpeed = Vector3.zero;
			
				beamSpeed += _currentBeam.GetBeamSpeed(_aabb._position, 2.0f, 3.0f);
				
				// In a beam, each velocity axis moves toward the beam's speed by at most 50 units
				// per second per second.
				_velocity.x = Mathf.Clamp(beamSpeed.x, _velocity.x - dt * 50.0f, _velocity.x + dt * 50.0f);
				_velocity.y = Mathf.Clamp(beamSpeed.y, _velocity.y - dt * 50.0f, _velocity.y + dt * 50.0f);
			} else {
				_velocity.y += -20.0f * dt;
				// Horizontal drag of 5 per second per second is clamped so it stops at 0 instead
				// of overshooting; for example vx 0.04 and dt 0.02 give -0.06, clamped to 0.
				_velocity.x = Mathf.Clamp(_velocity.x - Mathf.Sign(_velocity.x) * 5.0f * dt,
					_velocity.x > 0.0f ? 0.0f : _velocity.x,
					_velocity.x > 0.0f ? _velocity.x : 0.0f);
				if(_velocity.magnitude > 30.0f) {
					_velocity = _velocity.normalized * 30.0f;
				}
			}
			
			_aabb._position += _velocity * dt;
			
			// The box is moved first, then resolved against the world, and only then copied to the
			// transform and graphics.
			_collisionAABB.SetStartupValues();
			_collisionAABB.WorldCollision();
			
			transform.position = _aabb._position;
			
			_damageCollision.transform.position = _aabb._position + Vector3.up * _graphicsOffset;
			_graphics.transform.position = _aabb._position + Vector3.up * _graphicsOffset;
		}
		
		if(EditorInterface.Get._layerCollision) {
			_aabb.RenderWireframe(Color.red);
		}
	}
	
	/// <summary>
	/// Sways the graphics for `time` seconds while paused time is not counted; the angle starts at
	/// -10 degrees, swings between -10 and +10, and ends at 0 when PingPong(4.5, 1) is 0.5.
	/// </summary>
	private IEnumerator Animate(float time) {
		_animating = true;
		float timer = 0.0f;
		MM.Get._audioManager.PlaySound(_breakSound, false, transform.position);
		while(timer != 1.0f) {
			if(!PidTimer._isPaused) {
				timer = Mathf.Min(timer + PidTimer._deltaTime / time, 1.0f);
				_graphics.transform.localPosition = Vector3.up * _graphicsOffset;
				_graphics.transform.localEulerAngles = Vector3.right * 270;
				_graphics.transform.RotateAround(transform.TransformPoint(Vector3.up * 0.3f),
					Vector3.forward, (Mathf.PingPong(timer * 4.5f, 1) - 0.5f)*20);
			}
			yield return 0;
		}
		_animating = false;
	}
	
	public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
		if(icb._type == CollisionBehavior.Type.player && icb is PlayerBase && !_falling && args._myCollisionBehavior._id == "Falling") {
			PlayerBase player = icb as PlayerBase;
			int mask = Masks.Get("Collidable");
			// The fall starts only when nothing Collidable lies between the chandelier and the
			// player's height, checked at the chandelier's x.
			if(!Physics.Linecast(transform.position, new Vector3(transform.position.x, player._tightAABB._position.y, 0), mask)) {
				_falling = true;
				StartCoroutine(Animate(0.5f));
			}
		} else if(args._myCollisionBehavior._id == "Damage" && icb is IDamageable &&
			args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage) &&
			args._collisionType == CollisionBehavior.CollisionType.enter && icb is IDamageable &&
			(!_damage._onlyPlayer || icb is PlayerBase) && (!_damage._ignorePlayer || !(icb is PlayerBase))) {
			
			// The damage direction is the first contact normal when a collision is given,
			// otherwise zero; the chandelier breaks after dealing the damage.
			Vector3 direction = Vector3.zero;
			if(args._collision != null && args._collision.contacts.Length > 0) {
				direction = args._collision.contacts[0].normal;
			}
			(icb as IDamageable).TakeDamage(new Damage(_damage, direction));
			Kill();
		}
	}
}
