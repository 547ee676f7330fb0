/*
 * Drives a ground-walking enemy that patrols left and right. It turns at walls, slopes and ledges,
 * and sucks in gravity beams whose source spot lies in a box in front of it. Start picks the
 * facing, snaps the collision box onto the ground and starts two looping sounds, which OnDestroy
 * releases. Each Update applies gravity and decides whether to walk, turn or suck. It then moves
 * the box and resolves world collision through the CollisionAABB. _direction (+1 or -1) is shared
 * by the probes, the suck animations and SetCollisionBounds.
 */
using UnityEngine;

public class Suckbot : EnemyBase
{
	GameObject			_graphics;
	CollisionAABB		_collisionAABB;
	public Transform	_suckpoint;
	
	
	BVAABB				_suckBox;
	
	int					_collisionMask;
	
	Vector3				_velocity;
	float				_direction;
	float				_turnTimer;
	float				_onGround;
	float				_turnTimeLength;
	
	float				_suckTimer;
	
	bool				_edgeCase=false;

	public AudioClip	_audioRun;
	public AudioClip	_audioSuck;
	public AudioClip	_audioTurn;
	public AudioClip	_audioSuckUp;
	AudioObject			_audioObjectRun;
	AudioObject			_audioObjectSuck;
	
	public override void Start()
	{
		base.Start();

		_graphics = transform.Find("_Collision/_Graphics").gameObject;
		
		_collisionAABB = new CollisionAABB(gameObject, _aabb);
		_animation =  _graphics.transform.Find("suckbot_root").GetComponent<Animation>();
		
		
		_animation["right"].wrapMode = WrapMode.Loop;
		_animation["left"].wrapMode = WrapMode.Loop;
		
		_animation["right_to_left"].wrapMode = WrapMode.Once;
		_animation["left_to_right"].wrapMode = WrapMode.Once;

		
		_animation["suck_left"].wrapMode = WrapMode.Once;
		_animation["suck_right"].wrapMode = WrapMode.Once;
		
		_animation["test_hurt"].wrapMode = WrapMode.Once;
		_animation["test_hurt"].blendMode = AnimationBlendMode.Additive;
		
		// Suck clips on layer 1 override the walking loops on layer 0, and the additive hurt clip
		// on layer 2 plays on top of both.
		_animation["suck_left"].layer = 1;
		_animation["suck_right"].layer = 1;
		
		_animation["test_hurt"].layer = 2;
		
		// Yaw only chooses the starting facing: rotation is reset to identity either way, so from
		// here on facing lives in _direction and the animations.
		if(Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.y, 0.0f)) < 90.0f)
		{
			transform.rotation = Quaternion.identity;
			_direction = 1.0f;
			PlayAnim("right");
		}
		else
		{
			transform.rotation = Quaternion.identity;
			_direction = -1.0f;
			PlayAnim("left");
		}
		
		_suckBox = new BVAABB();
		_suckBox._extents = new Vector3(0.2f, 0.55f, 0.7f);
		
		_velocity = Vector3.zero;
		_turnTimer = 0.0f;
		// A turn lasts as long as the turn clip plays: a 1.0 s clip at speed 2 gives 0.5 s.
		_turnTimeLength = _animation["left_to_right"].length / _animation["left_to_right"].speed;
		
		_collisionMask = (1 << LayerMask.NameToLayer("Static")) | (1 << LayerMask.NameToLayer("Dynamic"));
		
		_suckTimer = 0.0f;
		
		_edgeCase = false;
		
		SetCollisionBounds();
		
		RegisterCollisionBehavior(this, CollisionBehavior.Category.damage | CollisionBehavior.Category.pressure);

		_onGround = 0.0f;
		
		RaycastHit hit;
		// Places the box 0.3 above its half-height over ground up to 3 units below, and sets the
		// 0.1 s ground grace so the first Update can walk.
		if(Physics.Raycast(_aabb._position, Vector3.down, out hit, 3.0f, _collisionMask))
		{
			_aabb._position = hit.point + Vector3.up * (_aabb._extents.y + 0.3f);
			_onGround = 0.1f;
		}
		
		_audioObjectRun = MM.Get._audioManager.PlaySound(_audioRun, true, transform);
		_audioObjectSuck = MM.Get._audioManager.PlaySound(_audioSuck, true, _suckpoint);
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		AudioObject.Release(ref _audioObjectRun);
		AudioObject.Release(ref _audioObjectSuck);
	}
	
	public override void Update()
	{
		if(PidTimer._isPaused) return;
		
		base.Update();
		
		float dt = PidTimer._deltaTime;
		
		_velocity.x = 0.0f;
		_velocity.y = Mathf.Max(_velocity.y - dt * 5.0f, -6.0f);
		
		_turnTimer -= dt;

		bool isTurning = _turnTimer > 0.0f;
		// True only on the frame the timer crosses zero: from 0.01 with dt 0.016 the timer becomes
		// -0.006, and -0.006 + 0.016 > 0, while the next frame fails. The run loop released when
		// the turn began restarts here.
		bool justStoppedTurn = _turnTimer + dt > 0.0f && !isTurning;
		if(justStoppedTurn)
		{
			_audioObjectRun = MM.Get._audioManager.PlaySound(_audioRun, true, transform);
		}
		
		// _onGround is a grace timer refreshed to 0.1 on floor contact, so walking continues about
		// 0.1 s after contact is lost; nothing moves mid-turn or while hurt.
		if(_onGround > 0.0f && !isTurning && !_animation.IsPlaying("test_hurt"))
		{
			if(!MM.Get._enemyManager.ActiveMusicBox)
			{
				_velocity.x = _direction * 3.0f;
				
				bool shouldTurn = false;
				
				if(_collisionAABB.GetHorizontalCollision() * -_direction > 0.5f)
					shouldTurn = true;
				
				RaycastHit hit;
				// Probes just past the front edge: a surface more than about 26 degrees from flat
				// (dot below 0.9) whose normal points against travel is a rising slope.
				if(Physics.Raycast(_aabb._position + Vector3.right * _direction * (_aabb._extents.x + 0.1f), Vector3.down, out hit, _aabb._extents.y + 0.1f, _collisionMask))
				{
					if(Vector3.Dot(hit.normal, Vector3.up) < 0.9f)
					{
						if(Mathf.Sign(hit.normal.x) != _direction)
							shouldTurn = true;
					}
				}
				
				// This probe sits 1.5 units behind the front edge and turns when the steep
				// surface's normal points along travel, i.e. ground falling away.
				if(Physics.Raycast(_aabb._position + Vector3.right * _direction * (_aabb._extents.x - 1.5f), Vector3.down, out hit, _aabb._extents.y + 0.1f, _collisionMask))
				{
					if(Vector3.Dot(hit.normal, Vector3.up) < 0.9f)
					{
						if(Mathf.Sign(hit.normal.x) == _direction)
							shouldTurn = true;
					}
				}
				
				if(!Physics.Raycast(_aabb._position + Vector3.right * _direction * (_aabb._extents.x - 1.25f), Vector3.down, _aabb._extents.y + 1.0f, _collisionMask))
				{
					shouldTurn = true;
				}
				if(shouldTurn)
				{
					_turnTimer = _turnTimeLength;
					_direction *= -1.0f;
					if(_direction > 0.0f)
					{
						blendInAnimPlusRedirect("left_to_right", "right");
					}
					else
					{
						blendInAnimPlusRedirect("right_to_left", "left");
					}
					
					AudioObject.Release(ref _audioObjectRun);
					MM.Get._audioManager.PlaySound(_audioTurn, false, transform);
				}
				
				_suckBox._position = _suckpoint.position + Vector3.down * 0.25f;
				_suckBox._position.z = 0.0f;
			}
			
			if(EditorInterface.Get._layerAI)
			{
				_suckBox.RenderWireframe(Color.green);
			}
			
			if(!MM.Get._enemyManager.ActiveMusicBox)
			{
				if(_suckTimer <= 0.0f)
				{
					Vector3 extents = _suckBox._extents;
					// A 0.1 ray forward from 0.2 above the bottom front corner detects a blocking
					// step; if hit, the box is three times as wide for this check.
					Vector3 start = _aabb._position + Vector3.down * (_aabb._extents.y - 0.2f) + Vector3.right * _direction * _aabb._extents.x;
					_edgeCase = Physics.Raycast(start, Vector3.right * _direction, 0.1f, _collisionMask);
					if(_edgeCase)
						_suckBox._extents.x *= 3.0f;
					foreach(GravityBeam beam in GravityBeam._ALL_BEAMS)
					{
						if(_suckBox.Contains(beam.GetSourceSpot()) && !beam.IsDisabled())
						{
							if(_direction > 0.0f)
							{
								blendInAnimPlusRedirect("suck_right", "right");
							}
							else
							{
								blendInAnimPlusRedirect("suck_left", "left");
							}
							// The suck clip and the 0.4667 s countdown start for the first enabled
							// beam found; beams are cancelled only when the countdown ends.
							_suckTimer = 0.46666667f;
							MM.Get._audioManager.PlaySound(_audioSuckUp, false, _suckpoint);
							break;
						}
					}
					_suckBox._extents = extents;
				}
				else
				{
					_suckTimer -= dt;
					
					if(_suckTimer <= 0.0f)
					{
						// When the countdown ends the box grows, e.g. (0.2, 0.55, 0.7) to (0.3,
						// 0.825, 1.05), or 0.6 wide in the edge case. Every enabled beam inside is
						// cancelled, and the extents are then restored.
						Vector3 extents = _suckBox._extents;
						if(_edgeCase)
							_suckBox._extents.x *= 3.0f;
						else
							_suckBox._extents.x *= 1.5f;
						_suckBox._extents.y *= 1.5f;
						_suckBox._extents.z *= 1.5f;
						foreach(GravityBeam beam in GravityBeam._ALL_BEAMS)
						{
							if(_suckBox.Contains(beam.GetSourceSpot()) && !beam.IsDisabled())
							{
								beam.Cancel();
							}
						}
						_suckBox._extents = extents;
						_edgeCase = false;
					}
				}
			}
			
			if(_animation.IsPlaying("suck_left") || _animation.IsPlaying("suck_right"))
				_velocity.x = 0.0f;
		}
		
		
		
		_onGround -= dt;
		
		// A negative vertical contact removes upward speed; a positive one removes downward speed
		// and refreshes the ground grace.
		if(_collisionAABB.GetVerticalCollision() < 0.0f)
		{
			_velocity.y = Mathf.Min(0.0f, _velocity.y);
		}
		if(_collisionAABB.GetVerticalCollision() > 0.0f)
		{
			_velocity.y = Mathf.Max(0.0f, _velocity.y);
			_onGround = 0.1f;
		}
		
		SetCollisionBounds();
		_aabb._position += _velocity * dt;
		_collisionAABB.SetStartupValues();
		_collisionAABB.WorldCollision();
		
		transform.position = _aabb._position - _collisionAABB.GetOffset();
		if(EditorInterface.Get._layerCollision)
		{
			_aabb.RenderWireframe(Color.red);
		}
		
		updateAnimRedirects();
	}
	
	public override void TakeDamage(Damage damage)
	{
		if(_invincible) return;
		
		base.TakeDamage(damage);
		
		if(_health > 0)
			_animation.Play("test_hurt");
	}
	
	void SetCollisionBounds()
	{
		// t runs from 0 at turn start to 1 at its end and stays 1 while walking; frontness is 1
		// facing right, 0 facing left. Just after flipping to right, t = 0 gives frontness 0, the
		// old left box; halfway, 0.5 gives x bounds -1.55 to 1.35, so the box slides across.
		float t = Mathf.Clamp01(1.0f - _turnTimer / _turnTimeLength);
		float frontness = Mathf.Clamp01(Mathf.Lerp(-_direction, _direction, t) * 0.5f + 0.5f);
		
		_collisionAABB.SetBounds(
			new Vector3(Mathf.Lerp(-2.4f, -0.7f, frontness), 0.05f, 0.0f),
			new Vector3(Mathf.Lerp( 0.5f,  2.2f, frontness), 1.6f, 0.0f)
		);
	}
}
