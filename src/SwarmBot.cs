/*
 * Moves one flying member of a swarm. It waits until its SwarmMind reports a nearby player, then
 * steers toward that player with a limited turn rate, keeping apart from other bots and drawn
 * toward the swarm center. The mind supplies itself through Initialize, plus the bot list, center,
 * awake flag and closest player; a bot without a mind disables itself. Damage is ignored: the bot
 * dies in a gravity beam, when crushed, or on touching a burst-beam grape, and Destroy removes it
 * from the mind's list.
 */
using UnityEngine;

public class SwarmBot : EnemyBase {
	SwarmMind _swarmMind;
	
	GameObject _graphics;
	GameObject _subGraphics;
	
	[HideInInspector] public float _radius;
	[HideInInspector] public float _angle;
	[HideInInspector] public float _speed;
	CollisionAABB			_collisionAABB;
	float _wobbleTime;
	float _direction;
	float _rotationAmount;
	
	bool _hasStarted;
	
	GameObject _broken;
	GameObject _eyes1;
	GameObject _eyes2;
	float _blinkTimer;
	float _awakeTimer;
	Quaternion _startQuat;

	Transform _smoke;
	Transform _lightBall;

	public AudioClip[]	_audioDie;
	public AudioClip	_audioHitPlayer;
	public AudioClip	_audioIdleLoop;
	public AudioClip	_audioAwake;
	protected AudioObject _audioObjectIdleLoop;
	
	float				_hitPlayerTimestamp;
		
	public override void Start() {
		base.Start();

		// Half the mean scale, so a unit-scaled bot gets 0.5. The collision cube side is r√2
		// (about 0.71 here), the square that fits inside a circle of radius r.
		_radius = 0.5f * (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 3.0f; // approximation hack
		CollisionBehavior cb = transform.FindChild("_Collision").GetComponent<CollisionBehavior>();
		cb.RegisterListner(this, CollisionBehavior.Category.damage | CollisionBehavior.Category.pressure);
		cb._onGrapeCollideCallback += OnGrapeCollide;
		cb._collideWithGrape = true;
		
		_collisionAABB = new CollisionAABB(gameObject, _aabb);
		float length = Mathf.Sqrt(_radius*_radius*2);
		_collisionAABB.SetBounds(Vector3.one * length * -0.5f, Vector3.one * length * 0.5f);
		
		_graphics = transform.Find("_Graphics").gameObject;
		_subGraphics = _graphics.transform.Find("_Graphics").gameObject;
		Transform broken = _subGraphics.transform.FindChild("_Broken");
		// Without the _Broken child the object is switched off and the rest of Start is skipped.
		if(broken == null) {
			Debug.LogError("Swarmbot needs to be replaced with prefab.", gameObject);
			gameObject.SetActiveRecursively(false);
			return;
		}
		_broken = broken.gameObject;
		_broken.SetActiveRecursively(false);
		_eyes1 = _subGraphics.transform.FindChild("_Eyes1").gameObject;
		_eyes1.SetActiveRecursively(false);
		_eyes2 = _subGraphics.transform.FindChild("_Eyes2").gameObject;
		_eyes2.SetActiveRecursively(false);

		_smoke = _graphics.transform.Find("Smoke");
		_lightBall = _graphics.transform.Find("LightBall");

		_hasStarted = false;
		_angle = 0.0f;
		_speed = 0.0f;
		_wobbleTime = Random.value * 10.0f;
		_direction = 1.0f;
		_rotationAmount = 0.0f;
		_hitPlayerTimestamp = -999.0f;
			
		// The first blink comes after 1 to 9 seconds, staggering bots of one swarm.
		_blinkTimer = GetRandomBlinkTime() * Random.value + 1.0f;
		_awakeTimer = 0.0f;
	}
	
	public void Initialize(SwarmMind swarmMind) {
		_swarmMind = swarmMind;
	}
	
	public override void OnDestroy() {
		base.OnDestroy();
		
		AudioObject.Release(ref _audioObjectIdleLoop);
	}
	
	public override void Update() {
		if(PidTimer._isPaused)
			return;
		
		base.Update();
		
		// All timing here is scaled by the enemy manager's music modifier.
		float deltaTime = PidTimer._deltaTime * MM.Get._enemyManager.GetMusicMod;
		
		if(_swarmMind == null) {
			Debug.LogError("Swarmbot does not belong to a SwarmMind!");
			enabled = false;
			return;
		}
		
		// Once the mind is awake, get moving
		if(_hasStarted) {
			
			// Runs once after waking: the smoke is reparented so it stays behind as it stops
			// emitting, and the light ball is destroyed.
			if(_smoke) {
				_smoke.parent = transform.parent;
				_smoke.particleEmitter.emit = false;
				_smoke = null;
			}
			if(_lightBall) {
				Destroy(_lightBall.gameObject);
				_lightBall = null;
			}
			
			Vector3 seperation = Vector3.zero;
			Vector3 sep = Vector3.zero;
			int count = 0;
			foreach(SwarmBot b in _swarmMind._swarmBots) {
				if(b == this) continue;
				Vector3 diff = b._aabb._position - _aabb._position;
				float radii = _radius * 1.5f + b._radius * 1.5f;
				if(diff.sqrMagnitude < radii*radii) {
					// Each neighbour within 1.5 times the summed radii pushes away in proportion
					// to overlap. Two 0.5-radius bots 0.75 apart give radii 1.5 and a push of 0.5
					// × 20 × dt. The average is scaled by _awakeTimer, so separation ramps up over
					// the first second.
					sep += -diff.normalized * (1.0f - diff.magnitude/radii)* deltaTime * 20.0f;
					count++;
				}
			}
			if(count > 0)
				seperation += sep/count * _awakeTimer; // Slowly ramp up seperation (HACK)
			
			Vector3 cohesion = _swarmMind._centerPosition - _aabb._position;
			// Cohesion pulls only beyond 1.5 units from the center, with the excess capped at 2.5:
			// at 3 units it is 1.5 × 2.5 = 3.75 per second.
			seperation += cohesion.normalized * Mathf.Clamp(cohesion.magnitude-1.5f, 0, 2.5f) * 2.5f * deltaTime;
			
			RaycastHit rch;
			// The combined push stops at the first hit in the collision mask rather than passing
			// through geometry.
			if(Physics.Raycast(_aabb._position, seperation.normalized, out rch, seperation.magnitude, _collisionAABB._mask)) {
				_aabb._position += seperation.normalized * rch.distance;
			} else {
				_aabb._position += seperation;
			}
			
		}
		
		float targetAngle = 0.0f;
		float maxSpeed = 0.0f;
		
		// The target is the tracked player nearest the swarm center, not nearest this bot.
		PlayerBase player = _swarmMind.GetClosestPlayer();
		if(player != null) {
			Vector3 playerRelative = player._aabb._position - _aabb._position;
			targetAngle	= Mathf.Atan2(playerRelative.y, playerRelative.x);
			
			// On first sight the swarm's awake sound plays once for all bots and the eyes show.
			// The heading snaps to the player, and _startQuat records a side-on pose for the
			// wake-up blend.
			if(!_hasStarted) {
				if(!_swarmMind._isAwake) {
					MM.Get._audioManager.PlaySound(_audioAwake, false, _swarmMind._centerPosition);
					_swarmMind._isAwake = true;
				}
				
				_audioObjectIdleLoop = MM.Get._audioManager.PlaySound(_audioIdleLoop, true, transform);
				
				_eyes1.SetActiveRecursively(true);
				_eyes2.SetActiveRecursively(true);
				
				_angle = targetAngle;
				_direction = Mathf.Sign(playerRelative.x);
				_awakeTimer = 0.0f;
				_rotationAmount = _direction * 0.5f + 0.5f;
				_startQuat = Quaternion.Euler(_direction > 0.0f ? 0.0f : 180.0f, 90.0f, 0.0f);
			}
			maxSpeed		= 4.5f;
			
			_hasStarted = true;
		} else {
			Vector3 playerRelative = _swarmMind._centerPosition - _aabb._position;
			targetAngle	= Mathf.Atan2(playerRelative.y, playerRelative.x);
			maxSpeed		= 2.0f;
		}
		
		
		if(_hasStarted) {
			// Heading turns the shorter way by at most 75 degrees per second; speed rises 4.5 per
			// second up to the cap.
			_angle += Mathf.Clamp(Mathf.DeltaAngle(_angle*Mathf.Rad2Deg, targetAngle*Mathf.Rad2Deg), -75*deltaTime, 75*deltaTime) * Mathf.Deg2Rad;
			_speed = Mathf.Min(_speed + deltaTime * 4.5f, maxSpeed);
			
			float adjustedMaxSpeed = maxSpeed * 0.65f;
			
			// Wall contact caps speed at 65% of the maximum, 2.925 while chasing.
			if(_collisionAABB.GetHorizontalCollision()  > 0.0f && Mathf.DeltaAngle(_angle*Mathf.Rad2Deg, 180.0f) <= 90.0f) _speed = Mathf.Min(_speed, adjustedMaxSpeed);
			if(_collisionAABB.GetHorizontalCollision() <  0.0f && Mathf.DeltaAngle(_angle*Mathf.Rad2Deg,   0.0f) <= 90.0f) _speed = Mathf.Min(_speed, adjustedMaxSpeed);
			if(_collisionAABB.GetVerticalCollision()   >  0.0f && Mathf.DeltaAngle(_angle*Mathf.Rad2Deg, 270.0f) <= 90.0f) _speed = Mathf.Min(_speed, adjustedMaxSpeed);
			if(_collisionAABB.GetVerticalCollision()   <  0.0f && Mathf.DeltaAngle(_angle*Mathf.Rad2Deg,  90.0f) <= 90.0f) _speed = Mathf.Min(_speed, adjustedMaxSpeed);
			
			if(_audioObjectIdleLoop != null) _audioObjectIdleLoop._source.pitch = 0.8f + 0.2f * Mathf.Clamp01(_speed/maxSpeed);
			
			_blinkTimer -= deltaTime;
			// Both eyes toggle together: closed for 0.2 s, then open for a fresh 2 to 8 s.
			if(_blinkTimer <= 0) {
				_eyes1.active = _eyes2.active = !_eyes1.active;
				if(!_eyes1.active) {
					_blinkTimer = 0.2f;
				} else {
					_blinkTimer = GetRandomBlinkTime();
				}
			}
		}
		
		foreach(GravityBeam gb in GravityBeam._ALL_BEAMS) {
			if(gb.IsInBeam(_aabb._position)) {
				Kill();
			}
		}
		
		if(_hasStarted) {
			Vector3 direction = Vector3.zero;
			direction.x = Mathf.Cos(_angle);
			direction.y = Mathf.Sin(_angle);
			
			// Facing changes only when the heading is within 80 degrees of horizontal, so
			// near-vertical flight keeps the last side.
			if(Mathf.Abs(Mathf.DeltaAngle(_angle*Mathf.Rad2Deg,   0.0f)) < 80.0f) _direction = 1.0f;
			if(Mathf.Abs(Mathf.DeltaAngle(_angle*Mathf.Rad2Deg, 180.0f)) < 80.0f) _direction = -1.0f;
			
			// Wobble phase advances 7 radians per second at rest and 14 at speed 4 or more. The
			// same speed fraction scales the up-to-0.2 depth offset, which is applied to the
			// transform only, leaving the collision box in its plane.
			_wobbleTime += (Mathf.Clamp01(_speed/4.0f) * 0.5f + 0.5f) * 14.0f * deltaTime;
			float wobble = Mathf.Sin(_wobbleTime);
	
			_aabb._position += direction * deltaTime * _speed;
			_collisionAABB.SetStartupValues();
			_collisionAABB.WorldCollision();
			
			if(_collisionAABB.IsGettingCrushed()) {
				Kill();
			}
			
			transform.position = _aabb._position - Vector3.forward * wobble * 0.2f * Mathf.Clamp01(_speed/4.0f);
			
			_awakeTimer = Mathf.Clamp01(_awakeTimer + deltaTime);
			Quaternion newRot = Quaternion.Euler(-_angle*Mathf.Rad2Deg, wobble * 20.0f, 0);
			if(_awakeTimer < 1) {
				_graphics.transform.localRotation = Quaternion.Slerp(_startQuat, newRot, _awakeTimer);
			} else {
				_graphics.transform.localRotation = newRot;
			}
			
			// _rotationAmount moves toward 1 (right) or 0 (left) by at most 2 per second, so a
			// flip takes half a second; smoothstep turns it into a 0 or 180 degree roll.
			_rotationAmount = Mathf.Clamp(_direction*0.5f + 0.5f, _rotationAmount-deltaTime*2.0f, _rotationAmount + deltaTime*2.0f);
			_subGraphics.transform.localRotation = Quaternion.Euler(0,0,Mathf.SmoothStep(1.0f, 0.0f, _rotationAmount) * 180.0f);
		}
	}
	
	float GetRandomBlinkTime() {
		return Random.Range(2.0f, 8.0f);
	}
	
	public override void Kill() {
		MM.Get._audioManager.PlaySound(_audioDie[Random.Range(0, _audioDie.Length)], false, transform.position);
		AudioObject.Release(ref _audioObjectIdleLoop);
		
		if(_smoke) {
			_smoke.parent = transform.parent;
			_smoke.particleEmitter.emit = false;
			_smoke = null;
		}
		if(_lightBall) {
			Destroy(_lightBall.gameObject);
			_lightBall = null;
		}
		
		// Broken pieces are unparented and shown before base.Kill, so they no longer follow this
		// object.
		_broken.transform.parent = null;
		_broken.SetActiveRecursively(true);
		base.Kill();
	}
	
	public bool OnGrapeCollide(GravityGrape gg) {
		if(gg._type == GravityGrape.Type.BurstBeam)
			Kill();
		return false;
	}
	
	public override void TakeDamage(Damage damage) {
		
	}
	
	protected override void InflictDamage(IDamageable damagable) {
		base.InflictDamage(damagable);
		
		// The hit sound plays only for players and at most once per half second.
		if(PidTimer._time - _hitPlayerTimestamp > 0.5f && damagable is PlayerBase) {
			MM.Get._audioManager.PlaySound(_audioHitPlayer, false, transform.position);
			_hitPlayerTimestamp = PidTimer._time;
		}
	}
	
	public override void Destroy() {
		_swarmMind.RemoveBot(this);
		
		base.Destroy();
	}
}
