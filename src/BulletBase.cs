/*
 * Drives one pooled projectile per frame: it moves along a direction scaled by the enemy manager's
 * music modifier, eases its z toward zero, folds away after travelling too far, and raycasts from
 * its previous to its current position to detect hits. Beams add extra velocity while the bullet
 * is not folding. Initialize must run on each reuse from the pool, and it calls Start itself so
 * the child lookups exist first. Kill plays impact effects once, and Destroy returns the object to
 * the pool through BulletBuilder, passing _prefab.
 */
using UnityEngine;

public class BulletBase : MonoBehaviour, IPrefabPoolObject, ICollisionBehaviour, IDamageable {
	public Damage _damage;
	
	public GameObject _effectSpawn;
	public GameObject _effectImpact;
	
	public AudioClip _audioSpawn;
	public AudioClip _audioLoop;
	public AudioClip _audioImpact;
	public AudioClip _audioFold;
	protected AudioObject _audioObjectLoop;
	
	/// <summary>
	/// A collider this bullet will not damage. Update clears it once _ignoreICBTimer counts down
	/// past zero; a timer of zero or less leaves it as set.
	/// </summary>
	[HideInInspector] public ICollisionBehaviour _ignoreICB;
	[HideInInspector] public float _ignoreICBTimer;
	[HideInInspector] public bool _invincible;

	protected FoldBehavior _foldBehavior;
	protected Transform _effects;
	
	protected bool _isActive;
	protected float _speed;
	protected float _scale;
	
	protected int _collisionMask;
	
	protected bool _isKilled;
	
	protected Vector3 _direction;
	protected Vector3 _lastPosition;
	
	protected Vector3 _gravityBeamVelocity;
	protected Vector3 _burstBeamVelocity;
	
	public GameObject _prefab;
	
	public float _baseSpeed = 1.0f;
	public float _baseScale = 1.0f;
	 
	public bool _moveToZero = true;
	public float _moveToZeroSpeed = 0.5f;
	
	public float _maxDistance = 15.0f;
	public bool _affectedByBeam = true;
	
	protected Vector3 _startPosition;
	
	public float _effectScale = 1.0f;
	
	private bool _effectSpawnWasPlayed = false;
	private bool _audioSpawnWasPlayed = false;
	
	private bool _started = false;
	
	public bool IsActive {
		get { return _isActive; }
	}
	
	public bool IsKilled {
		get { return _isKilled; }
		set { _isKilled = value; }
	}
	
	public void SetPrefab(GameObject prefab) {
		_prefab = prefab;
	}
	
	public virtual void Reset() {
		
	}
	
	/// <summary>
	/// Guarded by _started because Initialize also calls it: BulletBuilder.Create initializes a
	/// bullet straight after taking it from the pool, which can come before Unity's own Start. It
	/// registers this bullet as listener on the _Collision child in the damage category.
	/// </summary>
	public void Start() {
		if (_started) {
			return;
		}
		
		_started = true;
		_foldBehavior = transform.FindChild("_Fold").GetComponent<FoldBehavior>();
		_effects = transform.FindChild("_Fold/_Graphics/_Effects");
		
		CollisionBehavior collBehastoCollider = _foldBehavior.transform.FindChild("_Collision").GetComponent<CollisionBehavior>();
		collBehastoCollider.RegisterListner(this);
		collBehastoCollider._categoryFlag = CollisionBehavior.Category.damage;
	}

	public virtual void Initialize(Vector3 direction) {
		Start();
		
		_foldBehavior.Reset();
		_direction = direction;
		_collisionMask = Masks.Get("Collidable");
		_speed = _baseSpeed;
		// _scale is the base scale times the mean of the local scale axes; localScale (1, 2, 3)
		// with _baseScale 1 gives 2.
		_scale = _baseScale * (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 3.0f;
		_lastPosition = transform.position;
		_startPosition = transform.position;
		_gravityBeamVelocity = Vector3.zero;
		_burstBeamVelocity = Vector3.zero;
		
		_isActive = true;
		
		_effectSpawnWasPlayed = false;
		_audioSpawnWasPlayed = false;
		_ignoreICBTimer = 0;
		_ignoreICB = null;
		_isKilled = false;
		
		_invincible = false;
		
		SetDirection(direction);
	}
	
	public virtual void SetDirection(Vector3 direction) {
		_direction = direction;
		
		// Vector3.back is the up hint, so the fold child looks along the flight direction with its
		// up axis toward -z.
		_foldBehavior.transform.rotation = Quaternion.LookRotation(_direction, Vector3.back);
	}
	
	public virtual void Kill() {
		// Returning early means repeated hits, or hits on an invincible bullet, spawn no second
		// impact and cause no second return to the pool.
		if (_invincible || _isKilled) {
			return;
		}
		
		_isKilled = true;
		
		if (_effectImpact != null) {
			GameObject impact = MM.Get._prefabPoolManager.GetInstance(_effectImpact, transform.position, Quaternion.LookRotation(Vector3.back, -_direction));
			impact.transform.parent = transform.parent;
		}
		
		if (_audioImpact != null) {
			MM.Get._audioManager.PlaySound(_audioImpact, false, transform.position);
		}
		
		Destroy();
	}
	
	/// <summary>
	/// Stops the loop sound before the object goes back to the pool through BulletBuilder.Release,
	/// which relies on _prefab.
	/// </summary>
	public virtual void Destroy() {
		AudioObject.Release(ref _audioObjectLoop);
		BulletBuilder.Get.Release(this);
	}
	
	public virtual void OnDestroy() {
		AudioObject.Release(ref _audioObjectLoop);
	}
	
	protected virtual void Move(float dt) {
		// Velocity is the direction times _speed and the music modifier, plus both beam
		// velocities; _speed 4 with modifier 0.5 gives 2 units per second before the beams.
		transform.position += (_direction * (_speed * MM.Get._enemyManager.GetMusicMod) + _gravityBeamVelocity + _burstBeamVelocity) * dt;
	}
	
	protected virtual void Update() {
		if (PidTimer._isPaused || !_isActive) {
			return;
		}
		
		float dt = PidTimer._deltaTime;
		
		// The spawn effect is placed once per Initialize, on the first active frame rather than in
		// Initialize itself.
		if(_effectSpawn != null && !_effectSpawnWasPlayed) {
			_effectSpawnWasPlayed = true;
			GameObject spawn = MM.Get._prefabPoolManager.GetInstance(_effectSpawn, transform.position, Quaternion.LookRotation(_direction));
			spawn.transform.parent = transform.parent;
			spawn.transform.localScale = Vector3.one * _effectScale;
		}
		
		// The spawn sound plays once per spawn; the loop is started while no loop object exists.
		if(_audioObjectLoop == null) {
			if (_audioSpawn != null && !_audioSpawnWasPlayed) {
				_audioSpawnWasPlayed = true;
				MM.Get._audioManager.PlaySound(_audioSpawn, false, transform.position);
			}
			
			if (_audioLoop != null) {
				_audioObjectLoop = MM.Get._audioManager.PlaySound(_audioLoop, true, transform);
			}
		}
		
		if(_audioObjectLoop != null) {
			// Pitch follows the music modifier: 1 gives 1.0 and 0.5 gives 0.75.
			_audioObjectLoop._source.pitch = 0.5f + 0.5f * MM.Get._enemyManager.GetMusicMod;
		}
		
		Move(dt);
		
		if (_moveToZero) {
			Vector3 pos = transform.position;
			// Clamp keeps 0 inside [z - step, z + step], so z moves toward zero by at most
			// _moveToZeroSpeed per second: z 2, dt 0.1 and speed 0.5 give 1.95.
			pos.z = Mathf.Clamp(0.0f, pos.z - dt * _moveToZeroSpeed, pos.z + dt * _moveToZeroSpeed);
			
			transform.position = pos;
		}
		
		if (_maxDistance > 0.0f) {
			// Squared distances avoid a square root. Folding is only started while GetT() is at
			// least 1, so it is not started again while T is below 1.
			if ((_startPosition - transform.position).sqrMagnitude > _maxDistance * _maxDistance && _foldBehavior.GetT() >= 1.0f) {
				_foldBehavior.Fold();
				
				if (_audioFold != null) {
					MM.Get._audioManager.PlaySound(_audioFold, false, transform.position);
				}
			}
		}
		
		// A T of exactly 0 marks a finished fold: the bullet returns to the pool and skips hit
		// tests for this frame.
		if (_foldBehavior.GetT() == 0.0f) {
			Destroy();
			
			return;
		}
		
		if (_ignoreICBTimer > 0.0f && _isActive) {
			_ignoreICBTimer -= dt;
			if (_ignoreICBTimer <= 0.0f) {
				_ignoreICB = null;
			}
		}
		
		// Sweeps from last frame's position to the current one, so a fast bullet cannot pass
		// through a thin collider between frames. The sweep is skipped only while folding with T
		// at or below 0.1.
		if (!_foldBehavior.IsFolding() || _foldBehavior.GetT() > 0.1f) {
			if(Physics.Raycast(_lastPosition, (transform.position - _lastPosition).normalized, (transform.position - _lastPosition).magnitude, _collisionMask)) {
				Kill();
				return;
			}
		}
		
		if (!_foldBehavior.IsFolding() && _affectedByBeam) {
			// Affected by beam update
			bool hadIntersect = false;
			Vector3 wantedDir = Vector3.zero;
			// Sums the directions of every enabled gravity beam that the last movement segment
			// crosses; the sum is then scaled to length 5.5.
			foreach (GravityBeam beam in GravityBeam._ALL_BEAMS) {
				if (beam.Intersects(transform.position, _lastPosition)) {
					hadIntersect = true;
					
					if (!beam.IsDisabled()) {
						wantedDir += beam._dir;
					}
				}
			}
			wantedDir = wantedDir.normalized * 5.5f;
			
			// Crossing only disabled beams, or beams whose directions cancel, stops beam drift at
			// once. Otherwise each axis eases toward the target by at most 8 units per second, so
			// after leaving all beams the drift decays to zero gradually.
			if (wantedDir == Vector3.zero && hadIntersect) {
				_gravityBeamVelocity = Vector3.zero;
			}
			else {
				_gravityBeamVelocity.x = Mathf.Clamp(wantedDir.x, _gravityBeamVelocity.x - 8 * dt, _gravityBeamVelocity.x + 8 * dt);
				_gravityBeamVelocity.y = Mathf.Clamp(wantedDir.y, _gravityBeamVelocity.y - 8 * dt, _gravityBeamVelocity.y + 8 * dt);
				_gravityBeamVelocity.z = Mathf.Clamp(wantedDir.z, _gravityBeamVelocity.z - 8 * dt, _gravityBeamVelocity.z + 8 * dt);
			}
			
			
			
			BurstBeam beamThing = null;
			// Only the last intersecting burst beam in the list counts. It replaces gravity drift
			// with 0.8 times the beam's speed along its direction; without one, the burst velocity
			// eases to zero at 50 units per second per axis.
			foreach (BurstBeam beam in BurstBeam._ALL_BEAMS) {
				if (beam.Intersects(transform.position, _lastPosition)) {
					beamThing = beam;
				}
			}
			if (beamThing != null) {
				_gravityBeamVelocity = Vector3.zero;
				_burstBeamVelocity = beamThing._dir * beamThing._speed * 0.8f;
			}
			else {
				_burstBeamVelocity.x = Mathf.Clamp(0, _burstBeamVelocity.x - 50 * dt, _burstBeamVelocity.x + 50 * dt);
				_burstBeamVelocity.y = Mathf.Clamp(0, _burstBeamVelocity.y - 50 * dt, _burstBeamVelocity.y + 50 * dt);
				_burstBeamVelocity.z = Mathf.Clamp(0, _burstBeamVelocity.z - 50 * dt, _burstBeamVelocity.z + 50 * dt);
			}
		}
		
		
		// Stored last so that next frame's raycast and beam tests start from this frame's final
		// position.
		_lastPosition = transform.position;
	}
	
	/// <summary>
	/// True when no collidable geometry lies between the bullet and the point; it uses the mask set
	/// in Initialize.
	/// </summary>
	protected bool HasLineOfSightTo(Vector3 position) {
		Vector3 delta = position - transform.position;
		
		float mag = delta.magnitude;
		delta.Normalize();
		
		return !Physics.Raycast(transform.position, delta, mag, _collisionMask);
	}
	
	/// <summary>
	/// Inactive bullets skip Update and ignore OnTouch, and the effects subtree is shown or hidden
	/// with them.
	/// </summary>
	public virtual void SetActive(bool b) {
		_isActive = b;
		_effects.gameObject.SetActiveRecursively(b);
	}
	
	#region ICollisionBehaviour implementation
	public CollisionBehavior.Type _type {
		get {
			return CollisionBehavior.Type.bullet;
		}
	}
	
	/// <summary>
	/// Damage goes only to IDamageable objects whose collider accepts the damage category. It is
	/// filtered by the Damage's player-only and ignore-player flags and by _ignoreICB. A dynamic
	/// platform kills the bullet whatever else it is.
	/// </summary>
	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
		if (!_isActive) {
			return;
		}
		
		IDamageable dmg = icb as IDamageable;
		if (dmg != null && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage)) {
			if (!_damage._onlyPlayer || icb is PlayerBase) {
				if (!_damage._ignorePlayer || !(icb is PlayerBase)) {
					if (icb != _ignoreICB) {
						dmg.TakeDamage(new Damage(_damage, _direction));
						Kill();
					}
				}
			}
		}
		
		if (icb._type == CollisionBehavior.Type.dynamicPlatform) {
			Kill();
		}
	}
	#endregion

	#region IDamageable implementation
	/// <summary>
	/// Only the explosion, bullet and laser types kill it, and each goes through Kill, so
	/// _invincible still applies; other types are ignored.
	/// </summary>
	public void TakeDamage (Damage damage)
	{
		if (damage._type == Damage.DamageFlags.Explosion) {
			Kill();
		}
		
		if (damage._type == Damage.DamageFlags.Bullet) {
			Kill();
		}
		
		if (damage._type == Damage.DamageFlags.Laser) {
			Kill();
		}
	}
	#endregion
}
