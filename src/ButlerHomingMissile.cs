/*
 * A pooled homing missile fired by the butler. Initialize sets a random speed and target
 * direction, and the missile turns toward that direction at a clamped rate while slowing down. If
 * it stays off camera for more than 2 seconds, or falls below z -30, a missile with _attackPlayer
 * moves to a spot 30 units from the closest player and flies at them. This puts it in the player
 * layer; on hard difficulty it then steers toward the nearest player and folds after 30 seconds.
 * Sphere-cast hits and collisions call Kill. Destroy hides the missile but keeps the particle
 * emitter running until its particles drain, and then the object goes back to the pool.
 */
using UnityEngine;

public class ButlerHomingMissile : PidBehaviour, IPrefabPoolObject, ICollisionBehaviour, IDamageable
{
	public static int		_count;

	//Exposed to Inspector
	public Damage			_damage;
	public GameObject		_effectExplosion;

	//Private
	private FoldBehavior	_foldBehavior;
	private Transform		_fold;
	private Vector3			_direction;
	private Vector3			_targetDirection;
	private float			_speed = 18;			//Units pr second.
	private int				_layerMask;
	private bool			_isInPlayerLayer;
	public float			_randomMod = 20;
	private float			_timer;					//Time outside of camera
	private bool			_isDead;
	private bool			_initialized;

	private float 			_foldTimer;
	private ParticleEmitter _particleEmitter;

	[HideInInspector]
	public Butler			_butler;
	
	[HideInInspector]
	public bool				_attackPlayer;
	
	private GameObject		_prefab;
	
	public AudioClip	_audioLoop;
	public AudioClip	_audioImpact;
	public AudioClip	_audioFold;
	
	private AudioObject _audioObjectLoop;

	//IPrefabPoolObject methods
	public override void Start()
	{
		_fold = transform.FindChild("_Fold");
		_layerMask = Masks.Get("Collidable");
		_foldBehavior = _fold.GetComponent<FoldBehavior>();
		_fold.FindChild("_Collision").GetComponent<CollisionBehavior>().RegisterListner(this, CollisionBehavior.Category.none);
		_particleEmitter = _fold.GetComponentInChildren<ParticleEmitter>();
		
		Initialize();
	}

	public void Initialize()
	{
		_initialized = true;
		// Speed starts between 45 and 55. Outside the player layer, Update lowers it by 6 per
		// second down to a floor of 10.
		_speed = 50 + Random.Range(-1.0f, 1.0f) * 5;
		
		_direction = transform.forward;
		_targetDirection = _direction;
		// Flips the vertical part and adds jitter of up to ±0.6 on x and ±0.2 on z. It repeats
		// only when the result is too short to normalize; forward (0,1,0) becomes about
		// (±0.6,-1,±0.2) on the first pass.
		do
		{
			_targetDirection.y *= -1;
			
			_targetDirection.x += Random.Range(-1.0f, 1.0f) * 0.6f;
			_targetDirection.z += Random.Range(-1.0f, 1.0f) * 0.2f;
		}
		while(_targetDirection.sqrMagnitude < 0.1f); //THE ULTRA RARE CASE
		_targetDirection.Normalize();
		
		_isInPlayerLayer = false;
		_timer = 0;
		_isDead = false;
		_foldTimer = 0;
		
		gameObject.SetActiveRecursively(true);
		_particleEmitter.emit = true;
		
		_audioObjectLoop = MM.Get._audioManager.PlaySound(_audioLoop, true, transform);
		
		if(_foldBehavior != null)
		{
			_foldBehavior.SetT(1);
		}
		
		_count++;
	}
	
	public override void Update()
	{
		if(PidTimer._isPaused)
		{
			return;
		}
		
		float dt = PidTimer._deltaTime;
		if(!_initialized)
		{
			Initialize();
		}
		if(_isDead)
		{
			// A dead missile returns to the pool only after its last particles are gone.
			if(_particleEmitter.particleCount == 0)
			{
				MM.Get._prefabPoolManager.ReturnInstance(gameObject, _prefab);
			}
			
			return;
		}
		
		//Hits the ground and folds, or is killed by butler
		if(_butler.IsDead() && !_foldBehavior.IsFolding())
		{
			_foldBehavior.Fold();
			MM.Get._audioManager.PlaySound(_audioFold, false, transform.position);
		}
		
		// A fold value near 0 means the missile is fully folded, so it is removed without an
		// explosion.
		if(_foldBehavior.GetT() < 0.01f)
		{
			Destroy();
			return;
		}
		
		if(!_isInPlayerLayer)
		{
			//Slow down the missile.
			_speed = Mathf.Max(_speed - dt * 6, 10);
			
			//Clamping the turn speed, and scaling it correctly.
			_direction.x = Mathf.Clamp(_targetDirection.x, _direction.x - 2.5f * dt, _direction.x + 2.5f * dt);
			// Each axis moves at most 2.5 times dt toward its target per frame, so a full y flip
			// from 1 to -1 takes about 0.8 seconds.
			_direction.y = Mathf.Clamp(_targetDirection.y, _direction.y - 2.5f * dt, _direction.y + 2.5f * dt);
			_direction.z = Mathf.Clamp(_targetDirection.z, _direction.z - 2.5f * dt, _direction.z + 2.5f * dt);
		}
		
		//Speed and movement.
		Vector3 oldPosition = transform.position;
		
		// Movement is skipped when the direction is near zero, so that a tiny vector is never
		// normalized.
		if(_direction.sqrMagnitude > 0.01f)
		{
			transform.position = transform.position + _direction.normalized * _speed * dt;
			transform.rotation = Quaternion.LookRotation(_direction.normalized);
		}
		
		//This bitch is a magnet towards the player on hard mode
		if(MM.Get._gameManager.CurrentDifficulty == GameManager.Difficulty.Hard && _isInPlayerLayer)
		{
			PlayerBase player = MM.Get._playerManager.GetClosestPlayer(transform.position);
			
			if(player != null)
			{
				Vector3 deltaTarget = player._aabb._position - transform.position;
				deltaTarget.z = 0;
				
				float dir = Mathf.Atan2(_direction.y, _direction.x) * Mathf.Rad2Deg;
				float target = Mathf.Atan2(deltaTarget.y, deltaTarget.x) * Mathf.Rad2Deg;
				
				// DeltaAngle gives the shortest signed difference, in the range -180 to 180. The
				// turn is limited to 30 degrees per second.
				float deltaAngle = Mathf.DeltaAngle(dir, target);
				if(Mathf.Abs(deltaAngle) <= 180) //Shitty ultra rare 180 edge case
				{
					deltaAngle = Mathf.Clamp(deltaAngle, 30 * -dt, 30 * dt);
					
					//Update position
					float newTarget = (dir + deltaAngle) * Mathf.Deg2Rad;
					_direction.x = Mathf.Cos(newTarget);
					_direction.y = Mathf.Sin(newTarget);
					// Homing works in 2D only, so z is set to zero.
					_direction.z = 0;
				}
			}
			
			//After 30 hard mode, automaticall fold or BATLAN WOBLARN INCORPORETID Y!
			_foldTimer += dt;
			
			// _foldTimer advances only on hard difficulty while in the player layer, so a missile
			// can fold here at most once.
			if(_foldTimer > 30 && !_foldBehavior.IsFolding())
			{
				_foldBehavior.Fold();
				MM.Get._audioManager.PlaySound(_audioFold, false, transform.position);
			}
		}
		
		//CollisionCheck
		Vector3 lengthAndDirection = transform.position - oldPosition;
		
		RaycastHit hit;
		// A sphere of radius 0.2 is swept along this frame's movement, so a fast missile cannot
		// skip through geometry. A NaN hit point is not used for placement.
		if(Physics.SphereCast(oldPosition, 0.2f, lengthAndDirection.normalized, out hit, lengthAndDirection.magnitude, _layerMask))
		{
			if(!float.IsNaN(hit.point.x) && !float.IsNaN(hit.point.y) && !float.IsNaN(hit.point.z))
			{
				transform.position = hit.point;
			}
			
			Kill();
			return;
		}
		
		//If it's no longer on screen, remove itself!
		if(!_isInPlayerLayer)
		{
			Vector2 v = Vector2.zero;
			v.x = transform.position.x;
			v.y = transform.position.y;
			// Time off screen adds up, and any visible frame resets it to zero.
			if(!MM.Get._cameraManager.GetCurrentCamera().CheckPointVisible(v))
			{
				_timer += dt;
			}
			else
			{
				_timer = 0;
			}
			
			if(_timer > 2 || transform.position.z < -30)
			{
				// Missiles that are not attacking the player, or have no butler, are removed
				// instead of moved.
				if(!_attackPlayer || _butler == null)
				{
					Destroy();
					return;
				}
				
				PlayerBase player = MM.Get._playerManager.GetClosestPlayer(transform.position);
				if(player != null)
				{
					Vector3 playerPos = player._aabb._position;
					
					float deltaX = playerPos.x - _butler.transform.position.x;
					float randomMod = _randomMod * Random.Range(-1.0f, 1.0f);
					// Example: with the player 15 units right of the butler and no random term,
					// deltaX is 1, the angle is 45 degrees, and the missile appears about (21, 21)
					// from the player. With the default _randomMod of 20, the random term usually
					// pushes the clamp to ±1.
					deltaX = Mathf.Clamp(deltaX / 15.0f + randomMod, -1, 1);
					
					float angle = (90 - deltaX * 45) * Mathf.Deg2Rad;
					
					Vector3 moveDir = Vector3.zero;
					moveDir.x = Mathf.Cos(angle) * 30;
					moveDir.y = Mathf.Sin(angle) * 30;
					
					Vector3 newPos = playerPos + moveDir; //This is where it'll go
					
					// The missile moves only when the new x lies between -43 and 60. Otherwise the
					// timer stays above 2, so it tries again next frame.
					bool test = (newPos.x >= -43 && newPos.x <= 60);
					
					//Only move when it's safe
					if(test)
					{
						transform.position = newPos;
						_isInPlayerLayer = true;
						
						_direction = (playerPos - transform.position).normalized;
						_speed = 20 + Random.Range(-1.0f, 1.0f) * 3;
						if(MM.Get._gameManager.CurrentDifficulty == GameManager.Difficulty.Hard)
						{
							_speed -= 3;
						}
						
						// Trails are reset so the jump does not leave a streak across the screen.
						TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();
						foreach(TrailRenderer tr in trails)
						{
							TrailRendererResetter.ResetTrailRenderer(tr);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Both Kill and Destroy check _isDead, so the explosion and impact sound happen at most once
	/// per life.
	/// </summary>
	public void Kill()
	{
		if(_isDead)
		{
			return;
		}
		
		//Spawn hit stuff here
		MM.Get._prefabPoolManager.GetInstance(_effectExplosion, transform.position, Quaternion.identity);
		
		AudioObject.Release(ref _audioObjectLoop);
		MM.Get._audioManager.PlaySound(_audioImpact, false, transform.position);
		
		Destroy();
	}

	public void Destroy()
	{
		if(_isDead)
		{
			return;
		}
		
		AudioObject.Release(ref _audioObjectLoop);
		
		_isDead = true;
		gameObject.SetActiveRecursively(false);
		// Everything is deactivated, then only the root and the emitter are turned back on, so
		// existing particles stay visible while no new ones are emitted.
		gameObject.active = _particleEmitter.gameObject.active = true;
		_particleEmitter.emit = false;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		AudioObject.Release(ref _audioObjectLoop);
	}

	//ICollisionBehaviour methods
	public CollisionBehavior.Type _type
	{
		get
		{
			return CollisionBehavior.Type.bullet;
		}
	}

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		if(_isDead)
		{
			return;
		}
		
		IDamageable idc = icb as IDamageable;
		if(idc != null && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage))
		{
			// _onlyPlayer limits hits to players and _ignorePlayer skips them. The damage
			// direction falls back to forward when the movement direction is near zero.
			if(!_damage._onlyPlayer || (icb as PlayerBase) != null)
			{
				if(!_damage._ignorePlayer || !((icb as PlayerBase) != null))
				{
					if(_direction.sqrMagnitude > 0.1f)
					{
						idc.TakeDamage(new Damage(_damage, _direction.normalized));
					}
					else
					{
						idc.TakeDamage(new Damage(_damage, transform.forward));
					}
					Kill();
				}
			}
		}
	}

	//IDamageable methods
	public void TakeDamage(Damage damage)
	{
		// Only explosion, bullet and laser damage destroy the missile; other damage types do
		// nothing.
		if(damage._type == Damage.DamageFlags.Explosion || damage._type == Damage.DamageFlags.Bullet ||
			damage._type == Damage.DamageFlags.Laser)
		{
			Kill();
		}
	}

	//IPrefabPoolObject methods
	public void SetPrefab(GameObject prefab)
	{
		_prefab = prefab;
	}
	
	public void Reset()
	{
		// Clearing _initialized makes the next Update call Initialize, which increments _count
		// again.
		_initialized = false;
		AudioObject.Release(ref _audioObjectLoop);
		_count--;
	}
}
