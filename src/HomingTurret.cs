/*
 * Runs a fixed turret that preloads three bullets on alignment points, aims a pivot at the nearest
 * visible player inside an angle window, and releases the bullets one at a time. Update is a state
 * machine: 0 spawns the bullets, 1 slides them out, 2 waits for a target, 3 eases the pivot onto
 * it, and 4 fires every _fireFrequency seconds before looping back to 0. An active music box
 * swings the pivot toward 320 degrees and holds state 2. With _doesRespawn set, Kill hides the
 * turret and Update revives it five seconds later.
 */
using UnityEngine;

public class HomingTurret : EnemyBase
{
	public float _triggerDistance = 12.0f;
	/// <summary>
	/// Pivot local x-angles. A target is accepted within half the span of the midpoint; the
	/// defaults give 270 ± 70.
	/// </summary>
	public float _minimumAngle = 200.0f;
	public float _maximumAngle = 340.0f;

	public float _fireFrequency = 1.5f;
	public BulletBuilder.BulletType _bulletType;
	public bool _doesRespawn;

	Transform _pivot;
	Transform[] _alignPoints;
	/// <summary>
	/// Bullets are held here until fired; a null slot at firing time sends the turret back to state
	/// 0.
	/// </summary>
	BulletBase[] _bullets;

	int _state;
	float _timer;
	/// <summary>
	/// Drives the music-box swing and resets to zero when the box is off.
	/// </summary>
	float _malfunctionTimer;
	/// <summary>
	/// _angle is the pivot's current x-angle; _currentAngle and _targetAngle are the start and end
	/// of an aiming ease.
	/// </summary>
	float _angle;
	float _currentAngle;
	float _targetAngle;
	/// <summary>
	/// Next slot to fire, 0 to 2.
	/// </summary>
	int _fireIndex;

	public AudioClip _audioAim;
	
	GameObject _collider;
	GameObject _collider2;

	FoldBehavior _fold;

	float _respawnTimer;
	
	public bool _active = true;
	
	public override void Start()
	{
		base.Start();

		// These child paths must exist or the lookups below fail.
		_pivot = transform.FindChild("_Graphics/turret_ctrl");
		_alignPoints = new Transform[3];
		_alignPoints[0] = _pivot.FindChild("turretAnim_ctrl/rocket1_align");
		_alignPoints[1] = _pivot.FindChild("turretAnim_ctrl/rocket2_align");
		_alignPoints[2] = _pivot.FindChild("turretAnim_ctrl/rocket3_align");
		_bullets = new BulletBase[3];

		_state = 0;
		_timer = 0.0f;
		_malfunctionTimer = 0.0f;
	
		_angle = 270.0f;
		_currentAngle = 0.0f;
		_targetAngle = 0.0f;
		_fireIndex = 0;

		_animation = transform.Find("_Graphics").animation;

		RegisterCollisionBehavior(this, CollisionBehavior.Category.damage);

		// FoldBehavior sits on the same _Graphics object as the animation.
		_fold = _animation.GetComponent<FoldBehavior>();

		// Both colliders are switched off on a respawning death and back on at revival.
		_collider = transform.Find("_Collision").gameObject;
		_collider2 = _pivot.Find("turretAnim_ctrl/_Collision").gameObject;
	}

	public override void Update()
	{
		if (MM.Get._gameManager.IsPaused())
		{
			return;
		}

		float dt = PidTimer._deltaTime;
		
		// If we are a respawning enemy that has been killed, decrement respawn counter until we respawn
		if (_doesRespawn && _dead)
		{
			// While dead, nothing else runs. At zero the turret is revived: full health and life
			// bar, objects re-enabled, pivot back at -90 (the same as 270), fold restarted from 0,
			// and state 0.
			_respawnTimer -= dt;
			if (_respawnTimer <= 0.0f)
			{
				_dead = false;
				_health = _startHealth;
				_lifeBar._value = 1.0f;

				_fold.gameObject.active = true;
				_collider.gameObject.active = true;
				_collider2.gameObject.active = true;

				// Reset internals
				_pivot.localEulerAngles = Vector3.right * -90.0f;
				
				_fold.SetT(0.0f);
				_fold.FoldOut();
				
				_state = 0;
				_timer = 0.0f;
				_fireIndex = 0;
			}
			
			return;
		}
		
		// Wait until turret is folded out to start rotating it.
		if (_fold != null && _fold.GetT() != 1.0f)
		{
			return;
		}
		
		// Rotate turret if music box is active
		if (MM.Get._enemyManager.ActiveMusicBox == true)
		{
			_malfunctionTimer += dt;
			
			// Forcing state 2 with the timer at 0 abandons any aim or firing in progress. The ease
			// restarts each frame from the current _angle.
			_targetAngle = 320.0f;
			
			float timeScalar = 10.0f / Mathf.Abs(Mathf.DeltaAngle(_angle, _targetAngle));
			float smoothStep = Mathf.SmoothStep(0.0f, 1.0f, Mathf.Clamp01(_malfunctionTimer * timeScalar));
			float angle = Mathf.LerpAngle(_angle, _targetAngle, smoothStep);
			
			_angle = angle;
			_pivot.localEulerAngles = Vector3.right * _angle;
			
			_state = 2;
			_timer = 0.0f;
		}
		else
		{
			_malfunctionTimer = 0.0f;
		}

		// Fire animation and shot preparation
		if (_state == 0)
		{
			// Create shots in their proper positions, so they're ready to fire
			for (int i = 0; i < 3; ++i)
			{
				Vector3 position = _alignPoints[i].position;
				Vector3 forward = _alignPoints[i].forward;

				BulletBase bullet = BulletBuilder.Get.Create(_bulletType, position, forward, false, true);
				
				bullet.SetActive(false);
				bullet._invincible = true;
				bullet.transform.parent = _alignPoints[i];
				
				_bullets[i] = bullet;
			}
			
			_state = 1;
			_timer = 0.0f;
		}
		else if (_state == 1)
		{
			if (MM.Get._enemyManager.ActiveMusicBox == false)
			{
				_timer += dt;
			}

			// Update the projectiles out of their alignment position
			for (int i = 0; i < 3; ++i)
			{
				Vector3 position = _alignPoints[i].position;
				Vector3 forward = _alignPoints[i].forward;
				
				forward.z = 0.0f;
				forward.Normalize();
				
				// Each bullet slides 0.5 units along its flattened forward, staggered by index.
				// Bullet i starts at i/8 s and arrives at (1 + 0.5i)/4 s, so bullet 2 moves from
				// 0.25 to 0.5 s. The 1.5 power eases the start.
				position += forward * 0.5f * Mathf.Pow(Mathf.Clamp01(_timer * 4.0f - i * 0.5f), 1.5f);
				
				_bullets[i].transform.position = position;
			}
			
			if (_timer > 0.5f)
			{
				_state = 2;
				_timer = 0.0f;
			}
		}
		// Fire only when the target is within range
		else if (_state == 2)
		{
			if (MM.Get._enemyManager.ActiveMusicBox == false)
			{
				PlayerBase player = MM.Get._playerManager.GetClosestPlayer(_pivot.position, _triggerDistance);
				
				if (player != null && player._inSmokeBomb == 0.0f)
				{
					// Check LOS
					Vector3 origin = _pivot.position + _pivot.forward * 1.0f;
					Vector3 touchingPosition = player._aabb._position;
					
					if (Physics.Raycast(origin, (touchingPosition - origin).normalized, (touchingPosition - origin).magnitude, _collision._mask) == false)
					{
						Vector3 delta = touchingPosition - origin;
						delta.z = 0.0f;
						delta = _pivot.parent.InverseTransformDirection(delta);
						
						// Example: a player straight along local +z gives -90, i.e. 270, the
						// default center. A player along local +y gives -180, which is 90 off
						// center and rejected.
						float targetAngle = -90.0f - Mathf.Atan2(delta.y, delta.z) * Mathf.Rad2Deg;
						float maxDelta = _maximumAngle - _minimumAngle;
						float baseAngle = (_minimumAngle + _maximumAngle) * 0.5f;
						
						if (Mathf.Abs(Mathf.DeltaAngle(baseAngle, targetAngle)) <= maxDelta * 0.5f)
						{
							_currentAngle = _angle;
							_targetAngle = targetAngle;
							
							_state = 3;
							_timer = 0.0f;
							
							// The aim sound plays only for turns over 5 degrees.
							if (Mathf.Abs(Mathf.DeltaAngle(_currentAngle, _targetAngle)) > 5.0f)
							{
								MM.Get._audioManager.PlaySound(_audioAim, false, transform.position);
							}
						}
					}
				}
			}
		}
		// Rotate after the target is found, also pre-fire if there is time
		else if (_state == 3)
		{
			if (MM.Get._enemyManager.ActiveMusicBox == false)
			{
				_timer += dt;
				
				// The ease lasts |delta|/100 seconds, e.g. 0.5 s for 50 degrees. Within 1 degree
				// the turret moves to firing.
				float timeScalar = 100.0f / Mathf.Abs(Mathf.DeltaAngle(_currentAngle, _targetAngle));
				float smoothStep = Mathf.SmoothStep(0.0f, 1.0f, Mathf.Clamp01(_timer * timeScalar));
				float angle = Mathf.LerpAngle(_currentAngle, _targetAngle, smoothStep);

				_angle = angle;
				_pivot.localEulerAngles = Vector3.right * angle;
				
				if (Mathf.Abs(Mathf.DeltaAngle(_angle, _targetAngle)) < 1.0f)
				{
					_state = 4;
					_timer = 0.0f;
					_fireIndex = _fireIndex % 3;
				}
			}
		}
		// Alignment complete, fire at specified intervals
		else if (_state == 4)
		{
			if (MM.Get._enemyManager.ActiveMusicBox == false)
			{
				_timer += dt;
			}
			
			// The first shot also waits a full interval.
			if (_timer > _fireFrequency)
			{
				_timer = 0.0f;
				
				Vector3 forward = _alignPoints[_fireIndex].forward;
				forward.z = 0.0f;
				forward.Normalize();
				
				BulletBase bullet = _bullets[_fireIndex];
				
				// Bullet was killed before fired, so reset bullet sequence
				if (bullet == null)
				{
					_state = 0;
					_timer = 0.0f;
				}
				else
				{
					// A killed bullet is skipped, but its slot still counts as used.
					if (bullet.IsKilled == false)
					{
						bullet.SetActive(true);
						bullet._invincible = false;
						// Reparenting to the level root detaches the bullet from the pivot;
						// _ignoreICB is pointed at this turret for 0.5 s.
						bullet.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
						bullet.SetDirection(forward);
						bullet._ignoreICB = this;
						bullet._ignoreICBTimer = 0.5f;
					}
					
					_fireIndex++;
					if (_fireIndex >= 3)
					{
						_state = 0;
						_timer = 0.0f;
					}
				}
			}
		}
	}

	public override	void TakeDamage(Damage damage)
	{
		if (_invincible)
		{
			return;
		}

		base.TakeDamage(damage);
		
		if (_health != 0.0f)
		{
			// The hurt clip variant is chosen by whether the world z rotation is about zero.
			if (Mathf.Approximately(transform.eulerAngles.z, 0.0f))
			{
				CrossFadeAnim("hurt", 0.1f, 0.1f);
			}
			else
			{
				CrossFadeAnim("hurt_upside_down", 0.1f, 0.1f);
			}
		}
	}
	
	public override	void Kill()
	{
		// Terminal death for an enemy
		if (_doesRespawn == false)
		{
			base.Kill();
		}
		else
		{
			// Kill and uninit the current set of bullets
			for (int i = 0; i < _bullets.Length; ++i)
			{
				if (_bullets[i] != null && _bullets[i].IsActive == false)
				{
					_bullets[i].IsKilled = true;
					_bullets[i].Destroy();
				}
				
				_bullets[i] = null;
			}

			_dead = true;
			_health = 0.0f;

			// Repeats the death effects without destroying the object; the despawn effect is
			// parented to the turret's parent.
			if (_lifeBar)
			{
				_lifeBar._value = _health / _startHealth;
				_lifeBar.LightUp();
			}
			
			if (_despawnEffect)
			{
				GameObject effect = MM.Get._prefabPoolManager.GetInstance(_despawnEffect, _aabb._position, Quaternion.identity);

				effect.transform.parent = transform.parent;
			}
			
			if (_deathSound)
			{
				MM.Get._audioManager.PlaySound(_deathSound, false, _aabb._position);
			}

			SpawnOnDestroy spawnOnDestroy = GetComponent<SpawnOnDestroy>();

			if (spawnOnDestroy)
			{
				spawnOnDestroy.OnDeath(_aabb._position + transform.up);
			}

			// The turret is hidden and non-colliding for 5 seconds; the reset fields make revival
			// start fresh at 270 degrees and state 0.
			_respawnTimer = 5.0f;

			_fold.gameObject.active = false;

			_collider.gameObject.active = false;
			_collider2.gameObject.active = false;

			_state = 0;
			_timer = 0.0f;
			_malfunctionTimer = 0.0f;
			_angle = 270.0f;
			_currentAngle = 0.0f;
			_targetAngle = 0.0f;
			_fireIndex = 0;
		}
	}
	
	public virtual void OnActivateEvent(EventAction ea)
	{
		// Activate sets _active and Deactivate clears it; any other event type toggles it.
		if (ea.eventType == EventAction.EventActionType.Activate)
		{
			_active = true;
		}
		else if (ea.eventType == EventAction.EventActionType.Deactivate)
		{
			_active = false;
		}
		else
		{
			_active = !_active;
		}
	}
}
