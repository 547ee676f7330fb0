/*
 * An enemy that patrols using a queue of walk and idle commands picked by an integer behavior
 * code. When a beam touches it, it switches to an in-air state. It dies in two phases: an animated
 * knock-up, then a ragdoll burst whose pieces shrink before the object is destroyed. Start sets up
 * clips, collision bounds, ragdoll bodies and looping sounds, then fills the command queue. For
 * positive codes it also places the bot at its current command. Update runs each unpaused frame
 * and handles death timers, beam checks, burst-beam decay, the turn-callback fallback and the hurt
 * overlay.
 */
using UnityEngine;

public class Oldbot : IntelligentEnemy
{
	/// <summary>
	/// Selects which end callback the fallback timer in Update invokes; both styles play the "turn"
	/// clip.
	/// </summary>
	public enum TurnStyle
	{
		STANDING,
		WALKING
	}
	
	/// <summary>
	/// Chooses the patrol script in SetStartupValues; a value matching no branch queues nothing,
	/// and Start only positions the bot and enters the command state when it is greater than zero.
	/// </summary>
	public int _behaviorType = 0;
	
	/// <summary>
	/// Walk scripts read entries 0 and 1, idle-only scripts read entry 0, so the array must be at
	/// least that long for the chosen behavior.
	/// </summary>
	public NavigationNode[] _waypoints;
	
	public AudioClip _idleSound;
	public AudioClip _lampIdleSound;
	public AudioClip _levitateSound;
	public AudioClip _turnSound;
	public AudioClip _bendSound;
	public AudioClip _stretchSound;
	public AudioClip _hitRoofSound;
	public AudioClip[] _stepSounds;
	public AudioClip _landTeleportSound;
	public AudioClip _audioFoldIn;
	public AudioClip _audioFoldOut;
	
	/// <summary>
	/// A non-null handle doubles as the "already playing" flag in the Set...Sound methods; all four
	/// are released in OnDestroy.
	/// </summary>
	AudioObject _idleObject;
	AudioObject _lampIdleObject;
	AudioObject _levitateObject;
	AudioObject _hitRoofObject;
	
	/// <summary>
	/// Box around the hip, rebuilt every frame in Update and used for beam hit tests instead of the
	/// full _aabb.
	/// </summary>
	BVAABB _aabbTight;
	/// <summary>
	/// Seconds left before a turn end callback is forced if the animation event never arrives; zero
	/// means nothing is pending.
	/// </summary>
	float _callbackFallbackTimer = 0f;
	TurnStyle _callbackFallbackTurnStyle;
	
	/// <summary>
	/// When set, Update flips the facing direction once and clears the flag.
	/// </summary>
	bool _switchDirectionNextFrame = false;
	
	[HideInInspector]
	public FoldBehavior _foldBehavior;
	/// <summary>
	/// Every rigidbody under the bot; those without a CollisionBehavior stay inactive while the bot
	/// is intact.
	/// </summary>
	Rigidbody[] _bodies;
	[HideInInspector]
	public Vector3 _burstBeamSpeed;
	[HideInInspector]
	public Transform _hip;
	/// <summary>
	/// _ragdoll is set by ReleaseRagdoll and _animateDeath by Kill; _ragDollExplodeTime is the
	/// countdown shared by both death phases.
	/// </summary>
	bool _ragdoll = false;
	bool _animateDeath = false;
	float _ragDollExplodeTime = 0f;
	/// <summary>
	/// Weight of the "hurt" layer; set to 1 on damage and lowered by 1 per second in Update.
	/// </summary>
	float _hurtWeight = 0f;

	override public void Start()
	{
		base.Start();
		
		_graphics = transform.FindChild("_Fold/_Graphics");
		_animation = _graphics.gameObject.GetComponent<Animation>();
		_foldBehavior = transform.FindChild("_Fold").GetComponent<FoldBehavior>();
		
		// Collision box is 2 units wide and 2.9 tall, measured up from the origin, with zero
		// depth.
		_targetCollisionMin	= new Vector3(-1f, 0f, 0f);
		_targetCollisionMax	= new Vector3( 1f, 2.9f, 0f);
		_collision.SetBounds(_targetCollisionMin, _targetCollisionMax);
		
		CollisionBehavior cb = gameObject.GetComponent<CollisionBehavior>();
		cb.RegisterListner(this);
		// Registers for collision callbacks and limits the categories to damage and pressure.
		cb._categoryFlag = CollisionBehavior.Category.damage | CollisionBehavior.Category.pressure;
		
		_animation["idle_to_walk"].wrapMode = WrapMode.Loop;
		_animation["turn"].wrapMode = WrapMode.Clamp;
		_animation["turn_walk"].wrapMode = WrapMode.Clamp;
		_animation["landing_beam"].wrapMode = WrapMode.Loop;
		_animation["idle_to_look"].wrapMode = WrapMode.Loop;
		_animation["look_to_idle"].wrapMode = WrapMode.Loop;
		_animation["teleport_landing"].wrapMode = WrapMode.Loop;
		// "hurt" sits on layer 10 in blend mode, so it overlays whatever base clip is playing;
		// Update drives its weight from _hurtWeight.
		_animation["hurt"].wrapMode = WrapMode.Clamp;
		_animation["hurt"].blendMode = AnimationBlendMode.Blend;
		_animation["hurt"].layer = 10;
		_hurtWeight = 0f;
		
		_bodies = gameObject.transform.GetComponentsInChildren<Rigidbody>();
		
		// Bodies lacking a CollisionBehavior are deactivated, so only the animated graphics show;
		// ReleaseRagdoll later activates the ones on the Enemy layer.
		for(int i= 0; i < _bodies.Length; ++i)
		{
			CollisionBehavior c =  (CollisionBehavior)_bodies[i].gameObject.GetComponent("CollisionBehavior");
			if(c == null)
			{
				_bodies[i].gameObject.active = false;
			}
		}
		
		transform.rotation = Quaternion.identity;
		
		// Anchor for _aabbTight in Update; Update reads it every frame, so this path must exist in
		// the model.
		_hip = _graphics.Find("Oldbot_Root/Oldbot_Hips");
		
		_aabbTight = new BVAABB();
		_burstBeamSpeed = Vector3.zero;
		
		_callbackFallbackTimer = 0f;
		
		// The override also starts the looping lamp sound.
		SetLightConeActive(true);
		
		// Fills the command queue, which must happen before the current command is read below.
		SetStartupValues();
		
		_scale = 1f;
		
		// start idle sound
		_idleObject = MM.Get._audioManager.PlaySound(_idleSound, true, transform);
		
		if(_behaviorType > 0)
		{
			// position oldbot according to command
			PositionAndOrientAccordingToCommand(_commandState.GetCurrentCommand(), true);
			
			SetState(EnemyStateID.CommandState);
		}
	}
	
	override public void OnDestroy()
	{
		base.OnDestroy();
		
		AudioObject.Release(ref _idleObject);
		AudioObject.Release(ref _lampIdleObject);
		AudioObject.Release(ref _levitateObject);
		AudioObject.Release(ref _hitRoofObject);
	}
	
	/// <summary>
	/// Runs every frame so clip speeds follow GetSpeedModifier; "colide_up" runs at 60% of it, e.g.
	/// a modifier of 1.5 gives 0.9 there and 1.5 everywhere else.
	/// </summary>
	void SetAnimationTimes()
	{
		_animation["walk"].speed 					= 1f * GetSpeedModifier();
		_animation["idle_to_walk"].speed 			= 1f * GetSpeedModifier();
		_animation["walk_down"].speed 				= 1f * GetSpeedModifier();
		_animation["turn"].speed 					= 1f * GetSpeedModifier();
		_animation["levitate_up"].speed 			= 1f * GetSpeedModifier();
		_animation["colide_up"].speed 				= 0.6f * GetSpeedModifier();
		_animation["turn_walk"].speed 				= 1f * GetSpeedModifier();
		_animation["landing_beam"].speed 			= 1f * GetSpeedModifier();
		_animation["fall_beam"].speed 				= 1f * GetSpeedModifier();
		_animation["idle"].speed 					= 1f * GetSpeedModifier();
		_animation["idle_to_look"].speed 			= 1f * GetSpeedModifier();
		_animation["look_to_idle"].speed 			= 1f * GetSpeedModifier();
		_animation["look_up"].speed 				= 1f * GetSpeedModifier();
		_animation["look_front"].speed 				= 1f * GetSpeedModifier();
		_animation["look_down"].speed 				= 1f * GetSpeedModifier();
		_animation["walk_up"].speed 				= 1f * GetSpeedModifier();
		_animation["levitate_back"].speed 			= 1f * GetSpeedModifier();
		_animation["levitate_forward"].speed 		= 1f * GetSpeedModifier();
		_animation["teleport_landing"].speed		= 1f * GetSpeedModifier();
		_animation["hurt"].speed 					= 1f * GetSpeedModifier();
	}
	
	//##################STATE##################
	override protected void SetupStates()
	{
		AddState(new EnemyCommandState(this));
		AddState(new OldbotInAirState(this));
		AddState(new OldbotResetCommandState(this));
	}
	
	//##################ACTION##################
	override protected void SetupActions()
	{
		_commandState.SetupAction(new OldbotWalkAction(this));
		_commandState.SetupAction(new OldbotIdleAction(this));
		_commandState.SetupAction(new EnemyTeleportAction(this));
	}
	
	/// <summary>
	/// The recursive activation also turns on the ragdoll bodies, so the loop hides the ones
	/// without a CollisionBehavior again.
	/// </summary>
	override public void SetVisible(bool b)
	{
		_graphics.gameObject.SetActiveRecursively(b);
		for(int i= 0; i < _bodies.Length; ++i)
		{
			CollisionBehavior c =  (CollisionBehavior)_bodies[i].gameObject.GetComponent("CollisionBehavior");
			if(c == null)
			{
				_bodies[i].gameObject.active = false;
			}
		}
	}
	
	public void Turn(TurnStyle turnStyle)
	{
		Turn(turnStyle, 0.3f);
	}
	
	/// <summary>
	/// Ignored while a turn is running. The fallback is the clip length divided by its speed plus
	/// half a second, e.g. a 1.2 s clip at speed 2 gives 1.1 s.
	/// </summary>
	public void Turn(TurnStyle turnStyle, float fade)
	{
		if(_isTurning) return;
		_isTurning = true;
		_callbackFallbackTurnStyle = turnStyle;
		
		switch(turnStyle)
		{
		case TurnStyle.STANDING:
			CrossFadeAnim("turn", fade);
		
			// sanity set for forgotten eventCallback
			_callbackFallbackTimer = _animation["turn"].length / _animation["turn"].speed + 0.5f;
			break;
		case TurnStyle.WALKING:
			CrossFadeAnim("turn", fade);
		
			// sanity set for forgotten eventCallback
			_callbackFallbackTimer = _animation["turn"].length / _animation["turn"].speed + 0.5f;
			break;
		}
	}
	
	/// <summary>
	/// Leaves the animation playing; clearing _isTurning makes any later end callback a no-op, and
	/// zeroing the timer stops the forced callback.
	/// </summary>
	public void CancelTurn()
	{
		_isTurning = false;
	
		// clear any pending event call backs
		_callbackFallbackTimer = 0f;
	}
	
	/// <summary>
	/// Guarded by _isTurning, so an animation event arriving after the fallback or CancelTurn does
	/// nothing. Otherwise it rewinds and disables the clip, returns to idle and flips the
	/// direction.
	/// </summary>
	public void WalkTurnEndCallback()
	{
		if(_isTurning)
		{
			_animation["turn_walk"].time = 0;
			_animation["turn_walk"].weight = 0;
			_animation["turn_walk"].enabled = false;
			PlayAnim("idle");
			
			SetDirectionImmediately(_direction * -1f);
			
			_isTurning = false;
			
			// clear any pending event call backs
			_callbackFallbackTimer = 0f;
		}
	}
	
	/// <summary>
	/// Same as WalkTurnEndCallback, but it resets the "turn" clip that Turn actually plays.
	/// </summary>
	public void StandTurnEndCallback()
	{
		if(_isTurning)
		{
			_animation["turn"].time = 0;
			_animation["turn"].weight = 0;
			_animation["turn"].enabled = false;
			PlayAnim("idle");
			
			SetDirectionImmediately(_direction * -1f);
			
			_isTurning = false;
			
			
			// clear any pending event call backs
			_callbackFallbackTimer = 0f;
		}
	}
	
	/// <summary>
	/// Snaps the bot to a command's start pose. A walk faces the sign of target.x minus start.x,
	/// e.g. start x 5 and target x 2 face -1; Mathf.Sign gives 1 when they are equal.
	/// </summary>
	public void PositionAndOrientAccordingToCommand(EnemyCommand ec, bool positionOnGround)
	{
		//command needs to override direction and position
		if(ec.GetID() == EnemyCommand.ID.WALK)
		{
			EnemyWalkCommand ewc = (EnemyWalkCommand) ec;
			transform.position = _aabb._position = ewc._start;
			SetDirectionImmediately(Mathf.Sign(ewc._target.x - ewc._start.x));
		}
		else if(ec.GetID() == EnemyCommand.ID.IDLE)
		{
			EnemyIdleCommand eic = (EnemyIdleCommand) ec;
			transform.position = _aabb._position = eic._position;
			SetDirectionImmediately(eic._direction);
		}
		else
		{
			Debug.LogWarning("Oldbot::PositionAndOrientAccordingToCommand not yet implemented for command of type " + ec.GetID() + ".");
		}

		// Grounded state is cleared first and only restored when the ray hits and positionOnGround
		// is true.
		_onGround = _collision._ongroundState = false;
		RaycastHit hit;
		// Casts down up to half the box height plus 3 units; on a hit the box centre is placed
		// half its height above the hit point.
		if(Physics.Raycast(_aabb._position, Vector3.down, out hit, _aabb._extents.y + 3f, _collision._mask))
		{
			_aabb._position = hit.point + Vector3.up * _aabb._extents.y;
			
			if(positionOnGround)
			{
				_onGround = _collision._ongroundState = true;
			}
			else
			{
				// When not grounded, the bot is lifted up to 1.5 units, less if a ceiling is
				// closer, keeping 0.2 units of clearance. E.g. half height 1.45 and a ceiling hit
				// at 2.5 give 2.5 - 1.45 - 0.2 = 0.85.
				float height = 1.5f;
				if(Physics.Raycast(_aabb._position, Vector3.up, out hit, _aabb._extents.y + height, _collision._mask))
				{
					height = Mathf.Max(0f, hit.distance - _aabb._extents.y - 0.2f);
				}
				_aabb._position += Vector3.up * height;
			}
		}
		
		// Stops every clip so the next action starts without leftover blending.
		_animation.Stop();
	}

	/// <summary>
	/// The flinch plays only if the bot survives the base damage; it restarts the clip at full
	/// weight, and Update fades it out.
	/// </summary>
	override public void TakeDamage(Damage dmg)
	{
		if(!_invincible)
		{
			base.TakeDamage(dmg);
			
			if(_health > 0f)
			{
				_animation["hurt"].enabled = true;
				_animation["hurt"].time = 0f;
				_hurtWeight = 1f;
			}
		}
	}
	
	/// <summary>
	/// Starts the loop only if none is held and stops it only if one is; the source is stopped and
	/// the handle dropped.
	/// </summary>
	public void SetLevitateSound(bool b)
	{
		if(b && !_levitateObject)
		{
			_levitateObject = MM.Get._audioManager.PlaySound(_levitateSound, true, transform);
		}
		else if(!b && _levitateObject)
		{
			_levitateObject._source.Stop();
			_levitateObject = null;
		}
	}
	
	public void SetHitRoofSound(bool b)
	{
		if(b && !_hitRoofObject)
		{
			_hitRoofObject = MM.Get._audioManager.PlaySound(_hitRoofSound, true, transform);
		}
		else if(!b && _hitRoofObject)
		{
			_hitRoofObject._source.Stop();
			_hitRoofObject = null;
		}
	}
	
	/// <summary>
	/// Ties the looping lamp sound to the light cone, with the same start-once and stop-once rule.
	/// </summary>
	public override void SetLightConeActive(bool b)
	{
		base.SetLightConeActive(b);
		
		// start idle sound
		if(b && !_lampIdleObject)
		{
			_lampIdleObject = MM.Get._audioManager.PlaySound(_lampIdleSound, true, transform);
		}
		else if(!b && _lampIdleObject)
		{
			AudioObject.Release(ref _lampIdleObject);
		}
	}
	
	public void PlayTurnSound()
	{
		MM.Get._audioManager.PlaySound(_turnSound, false, _aabb._position);
	}
	
	public void PlayBendSound()
	{
		MM.Get._audioManager.PlaySound(_bendSound, false, _aabb._position);
	}
	
	public void PlayStretchSound()
	{
		MM.Get._audioManager.PlaySound(_stretchSound, false, _aabb._position);
	}
	
	//for animation use only
	public void PlayStepSound()
	{
		MM.Get._audioManager.PlaySound(_stepSounds[Random.Range(0, _stepSounds.Length)], false, _aabb._position);
	}
	
	override public void Update()
	{
		// While paused nothing moves, including the death timers.
		if(PidTimer._isPaused) {
			return;
		}
		
		float dt = PidTimer._deltaTime;
		
		SetAnimationTimes();
		
		// The death phases own the whole frame and return early, skipping base.Update, beam checks
		// and callbacks.
		if(_ragdoll || _animateDeath)
		{
			float tmp = _ragDollExplodeTime;
			_ragDollExplodeTime -= PidTimer._deltaTime;
			// tmp keeps the previous timer value, so the despawn effect spawns on exactly one
			// frame: when the animated phase crosses 0.05 s.
			if(!_ragdoll && _ragDollExplodeTime < 0.05f && tmp > 0.05 && null != _despawnEffect)
			{
				GameObject obj = (GameObject)Instantiate(_despawnEffect, _aabb._position, Quaternion.identity);
				obj.transform.parent = transform.parent;
			}
				
		   	// When the timer ends, the animated phase switches to the ragdoll, which resets the
		   	// timer to 1.5 s; the ragdoll phase destroys the object.
		   	if(_ragDollExplodeTime <= 0f)
			{
				if(_ragdoll)
				{
					Destroy(gameObject);
				}
				else if(_animateDeath)
				{
					ReleaseRagdoll();
				}
			}
			
			// During the animated phase the box moves by _speed, the transform follows minus the
			// collision offset, and Fall updates the motion.
			if(!_ragdoll)
			{
				_aabb._position += _speed * dt;
				
				transform.position = _aabb._position - _collision.GetOffset();
			
				Fall(19.6f, 9.8f);
			}
			else if(_ragDollExplodeTime < 1f)
			{
				for(int i = 0; i < _bodies.Length; i++)
				{
					if(_bodies[i] != null && _bodies[i].transform != transform)
					{
						_bodies[i].transform.localScale = Vector3.MoveTowards(_bodies[i].transform.localScale, Vector3.zero, dt * 4f);
						if(_bodies[i].transform.localScale == Vector3.zero) Destroy(_bodies[i].gameObject);
					}
				}
			}
			
			return;
		}
		
		base.Update();

		if(_currentStateID == EnemyStateID.InAirState)
		{
			((OldbotInAirState)GetCurrentState()).LateUpdate(PidTimer._time, dt);
		}
		
		
		// Clamping 0 into [x - 15dt, x + 15dt] moves x toward zero by at most 15dt. E.g. x = 2 and
		// dt = 0.1 give the range [0.5, 3.5], so x becomes 0.5; values within 15dt of zero become
		// 0.
		_burstBeamSpeed.x = Mathf.Clamp(0f, _burstBeamSpeed.x - dt * 15f, _burstBeamSpeed.x + dt * 15f);
		_burstBeamSpeed.y = Mathf.Clamp(0f, _burstBeamSpeed.y - dt * 15f, _burstBeamSpeed.y + dt * 15f);
		_burstBeamSpeed.z = Mathf.Clamp(0f, _burstBeamSpeed.z - dt * 15f, _burstBeamSpeed.z + dt * 15f);
		
		// A positive collision value keeps only non-negative speed on that axis, and a negative
		// one keeps only non-positive speed.
		if(_collision.GetHorizontalCollision() > 0f) _burstBeamSpeed.x = Mathf.Max(0f, _burstBeamSpeed.x);
		if(_collision.GetHorizontalCollision() < 0f) _burstBeamSpeed.x = Mathf.Min(0f, _burstBeamSpeed.x);
		if(_collision.GetVerticalCollision() > 0f) _burstBeamSpeed.y = Mathf.Max(0f, _burstBeamSpeed.y);
		if(_collision.GetVerticalCollision() < 0f) _burstBeamSpeed.y = Mathf.Min(0f, _burstBeamSpeed.y);
		
		// check for forgotten Callbacks
		if(_callbackFallbackTimer > 0f)
		{
			_callbackFallbackTimer -= dt * MM.Get._enemyManager.GetMusicMod;
			if(_callbackFallbackTimer <= 0f)
			{
				_callbackFallbackTimer = 0f;
				
				switch(_callbackFallbackTurnStyle)
				{
				case TurnStyle.STANDING:
					StandTurnEndCallback();
					break;
				case TurnStyle.WALKING:
					WalkTurnEndCallback();
					break;
				}
			}
		}
		
		if(_switchDirectionNextFrame)
		{
			_switchDirectionNextFrame = false;
			SetDirectionImmediately(_direction * -1f);
		}
		
		// The tight box is centred 0.2 units ahead of the hip along its forward axis. It has 40%
		// of the full width, 75% of the height and the same depth.
		_aabbTight._position = _hip.transform.position;
		_aabbTight._position += _hip.transform.forward * 0.2f;
		_aabbTight._extents.x = _aabb._extents.x * 0.4f;
		_aabbTight._extents.y = _aabb._extents.y * 0.75f;
		_aabbTight._extents.z = _aabb._extents.z;
		
		
		CheckBeams(_aabbTight);
		// While any beam hits, the life bar is detached. The bot drops its turn and goes airborne
		// unless it is already in the air or the reset state refuses to be cancelled.
		if(null != _currentBeam || null != _currentBurstBeam)
		{
			_lifeBar._parent = null;
			
			bool canInterupt = true;
			if(_currentStateID == EnemyStateID.InAirState)
			{
				canInterupt = false;
			}
			else if(_currentStateID == EnemyStateID.ResetState)
			{
				OldbotResetCommandState orcs = (OldbotResetCommandState)GetCurrentState();
				canInterupt = orcs.CanCancel();
			}
			
			if(canInterupt)
			{
				CancelTurn();
				SetState(EnemyStateID.InAirState);
			}
		}
		else
		{
			_lifeBar._parent = transform;
		}
		
		// Debug wireframe: green when grounded, red otherwise.
		if(EditorInterface.Get._layerCollision)
		{
			_aabbTight.RenderWireframe(_onGround ? Color.green : Color.red);
		}
		
		// The weight is applied before decaying, so a fresh hit shows at full weight and is gone
		// one second later.
		_animation["hurt"].weight = _hurtWeight;
		_hurtWeight = Mathf.Max(0f, _hurtWeight - dt * 1f);
	}
	
	/// <summary>
	/// Only the first call acts. The timer is 15% of the "colide_up" length, the bot gets a 4.5
	/// upward kick, and the death sound is kept out of music layering. The idle loop is released
	/// and any SpawnOnDestroy fires one unit above the centre.
	/// </summary>
	override public void Kill()
	{
		if(!_animateDeath && !_ragdoll)
		{
			_animateDeath = true;
			_ragDollExplodeTime = _animation["colide_up"].length * 0.15f;
			_speed.y += 4.5f;
			CrossFadeAnim("colide_up");
			if(null != _deathSound)
			{
				AudioObject ao = MM.Get._audioManager.PlaySound(_deathSound, false, _aabb._position);
				
				// ignore music layering
				ao._immuneToMusicBox = true;
			}
			
			AudioObject.Release(ref _idleObject);
			SpawnOnDestroy sod =  (SpawnOnDestroy)gameObject.GetComponent("SpawnOnDestroy");
			if(null != sod)
			{
				sod.OnDeath(_aabb._position + transform.up);
			}
		}
	}
	
	/// <summary>
	/// Turns off the light and lamp sound, then launches every body on the Enemy layer. Each moves
	/// to the Default layer under the root, flying away from a point 0.25 below the box centre at
	/// 4.5 to 13.5 units per second. Its z direction is cut to 10%, and it gets a random spin.
	/// </summary>
	public void ReleaseRagdoll()
	{
		SetLightConeActive(false);
		
		_ragdoll = true;
		for(int i = 0; i < _bodies.Length; i++)
		{
			if(_bodies[i].gameObject.layer == LayerMask.NameToLayer("Enemy"))
			{
				_bodies[i].gameObject.layer = LayerMask.NameToLayer("Default");
				_bodies[i].transform.parent = transform;
				
				Vector3 v = (_bodies[i].transform.position - (_aabb._position - Vector3.up * 0.25f)).normalized;
				v.z *= 0.1f;
				float av = 25f;
				
				_bodies[i].velocity = v * Random.Range(1f, 3f) * 4.5f;
				_bodies[i].angularVelocity = (new Vector3(Random.Range(-av, av), Random.Range(-av, av), Random.Range(-av, av)) + v) * Random.Range(1f, 3f) * 2.5f;
				_bodies[i].gameObject.active = true;
			}
		}
		
		// Colliders on the CollisionBehaviour layer are destroyed at once so they stop colliding
		// with the flying pieces this frame.
		Collider[] cols = transform.GetComponentsInChildren<Collider>();
		
		for(int i = 0; i < cols.Length; i++)
		{
			if(cols[i].gameObject.layer == LayerMask.NameToLayer("CollisionBehaviour"))
			{
				DestroyImmediate(cols[i]);
			}
		}
		
		// The animation is switched off so it no longer overrides the bodies. The 1.5 s timer lets
		// pieces fly for 0.5 s before Update starts shrinking them.
		_animation.enabled = !_ragdoll;
		_ragDollExplodeTime = 1.5f;
	}
	
	//##################BEHAVIOR##################
	override public void SetStartupValues()
	{
		base.SetStartupValues();
		
		if(_behaviorType == 1001)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
		}
		else if(_behaviorType == 1002)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
		}
		else if(_behaviorType == 1003)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 1f));
		}
		else if(_behaviorType == 1004)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.FRONT, 1f));
		}
		else if(_behaviorType == 1005)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
		}
		else if(_behaviorType == 1006)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
		}
		else if(_behaviorType == 1007)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.UP, 1f));
		}
		else if(_behaviorType == 1008)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.UP, 1f));
		}
		else if(_behaviorType == 1009)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 4f));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.UP  , 4f));
		}
		else if(_behaviorType == 1010)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN , 4f));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.FRONT, 4f));
		}
		else if(_behaviorType == 1011)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN , 4f));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 4f));
		}
		
		// level 01A 1
		if(_behaviorType == 1)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1], -1f, EnemyIdleCommand.LookDirection.UP, 4f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 4f));
		}
		// level 01A 2
		else if(_behaviorType == 2)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 4f));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.DOWN, 4f));
		}
		// level 01A 3
		else if(_behaviorType == 3)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1],  1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
		}
		// level 01A 4
		else if(_behaviorType == 4)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1],  1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 2f));
		}
		// level 01B 1
		else if(_behaviorType == 5)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 4f));
		}
		// level 01B 2
		else if(_behaviorType == 6)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 4f));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.UP, 4f));
		}
		// level 01B 3
		else if(_behaviorType == 7)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.DOWN, 4f));
		}
		// level 01C 1
		else if(_behaviorType == 8)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
		}
		// level 01C 2
		else if(_behaviorType == 9)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.UP, 2f));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
		}
		// level 02A 1
		else if(_behaviorType == 10)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.UP, 4f));
		}
		// level 02A 2
		else if(_behaviorType == 11)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 3f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
		}
		// level 02A 3
		else if(_behaviorType == 12)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.FRONT, 4f));
		}
		// level 02A 4
		else if(_behaviorType == 13)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1],  1f, EnemyIdleCommand.LookDirection.FRONT, 2f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
		}
		// level 03A 1
		else if(_behaviorType == 14)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.FRONT, 2f));
		}
		// level 03A 2
		else if(_behaviorType == 15)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1],  1f, EnemyIdleCommand.LookDirection.FRONT, 6f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 6f));
		}
		// level 03B 1
		else if(_behaviorType == 16)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1],  1f, EnemyIdleCommand.LookDirection.FRONT, 3f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.FRONT, 3f));
		}
		// level 03B 2
		else if(_behaviorType == 17)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1], -1f, EnemyIdleCommand.LookDirection.FRONT, 3f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
		}
		// level 03B 3
		else if(_behaviorType == 18)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 4f));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0],  1f, EnemyIdleCommand.LookDirection.FRONT, 4f));
		}
		// level 03B 4
		else if(_behaviorType == 19)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1],  1f, EnemyIdleCommand.LookDirection.FRONT, 3f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 3f));
		}
		// level 03B X
		else if(_behaviorType == 20)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[1],  1f, EnemyIdleCommand.LookDirection.FRONT, 1.5f));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 1.5f));
		}
		// level 03B Y
		else if(_behaviorType == 21)
		{
			_commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 4f));
		}
		// General 1
		else if(_behaviorType == 333)
		{
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
			_commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
		}
	}
}
