/*
 * Drives a flying enemy along a spline built from the children of _path, wrapping _splinePosition
 * into 0..1 so it keeps cycling the path. It aims its face toward the nearest player inside an
 * angle cone, and fires along the turret's forward direction when that player is in front with a
 * clear line. Start builds the spline, places the body and sets up animation layers and a looping
 * flight sound. Update idles while FoldBehavior is folding. Movement sums path, beam and recoil
 * velocity, sphere-casts against _collision._mask, and folds the bot away after it has been
 * blocked for over three seconds.
 */
using UnityEngine;

public class Flybot : EnemyBase
{
	public float _triggerDistance = 9.0f;
	public float _fireInterval = 3.0f;

	public Transform _faceTransform;
	public Transform _turretTransform;

	public Transform _path;
	/// <summary>
	/// Normalized spline parameter; the inspector value is the start point, and Update keeps it in
	/// 0..1 with % 1.0f.
	/// </summary>
	public float _splinePosition;

	public BulletBuilder.BulletType _bulletType;

	FoldBehavior _foldBehavior;
	GameObject _graphics;

	/// <summary>
	/// _bv (radius 0.9) is used for the sphere cast and the player search; _tightBV (radius 0.5)
	/// follows it 0.25 lower.
	/// </summary>
	BVSphere _bv;
	BVSphere _tightBV;
	
	Vector3 _velocity;
	/// <summary>
	/// Beam push, rate-limited in Update so it changes by at most 8 units per second per axis.
	/// </summary>
	Vector3 _beamVelocity;
	Vector3 _recoilVelocity;

	/// <summary>
	/// Last target evaluated on the spline; progress only advances while the body is within 2 units
	/// of it, so the path point waits when the bot is blocked or pushed away.
	/// </summary>
	Vector3 _previousPointOnSpline;

	CatmullRomSpline _spline;
	float _speed;

	float _shootTimer;
	/// <summary>
	/// _shootCooldown is set to _fireInterval when a shot starts; _shootTimer delays the bullet
	/// itself by a third of a second.
	/// </summary>
	float _shootCooldown;
	
	float _stuckTimer;
	
	/// <summary>
	/// _mv is the smoothed movement amount used for the blend weights, and _mDot is the smoothed
	/// vertical part of the motion direction. _mDir builds toward ±1 before a turn, _direction is
	/// the facing sign (±1), and _directionAngle is the graphics yaw: 90 for +1 and 270 for -1.
	/// </summary>
	float _mv;
	float _mDot;
	float _mDir;
	float _direction;
	float _directionAngle;

	public AudioClip _audioAim;
	public AudioClip _audioTurn;
	public AudioClip _audioFlyLoop;
	AudioObject _audioObjectLoop;

	public override void	Start()
	{
		base.Start();
		
		// Collision box spans ±0.6 in x and y and is flat in z.
		RegisterCollisionBehavior(this, CollisionBehavior.Category.damage | CollisionBehavior.Category.pressure);
		_collision.SetBounds(new Vector3(-0.6f, -0.6f, 0.0f), new Vector3(0.6f, 0.6f, 0.0f));
		
		_bv = new BVSphere();
		_bv._radius = 0.9f;

		_tightBV = new BVSphere();
		_tightBV._radius = 0.5f;

		if (_path == null)
		{
			Debug.LogError("Flybot has no \"path\" assigned.");
		}
		
		if (_path.childCount < 3)
		{
			Debug.LogError("Flybot's path must contain at least 3 nodes. Current count is " + _path.childCount + ".");
		}

		_spline = new CatmullRomSpline();
		
		// Control points are taken in child order at their world positions at Start time.
		for (int i = 0; i < _path.childCount; ++i)
		{
			_spline._points.Add(_path.GetChild(i).position);
		}
		
		_spline.Build(true);

		Vector3 start;
		Vector3 end;
		// The second output acts as a tangent; its x decides the initial facing below.
		_spline.Evaluate(_splinePosition, out start, out end);
		_previousPointOnSpline = _bv._position = transform.position = start;
		
		_foldBehavior = transform.FindChild("_Fold").GetComponent<FoldBehavior>();
		
		_graphics = transform.Find("_Fold/_Graphics").gameObject;
		_animation = _graphics.GetComponent<Animation>();
		
		_animation["hover"].wrapMode = WrapMode.Loop;

		_animation["up"].wrapMode = WrapMode.Loop;
		_animation["down"].wrapMode = WrapMode.Loop;
		_animation["forward"].wrapMode = WrapMode.Loop;
		
		// Turn and hurt play once on layers 1 and 2, above the layer-0 locomotion blend.
		// SyncLayer(0) keeps the four looping locomotion clips in step so that the weights set in
		// Update blend them cleanly.
		_animation["turn"].wrapMode = WrapMode.Once;
		_animation["hurt"].wrapMode = WrapMode.Once;
		
		_animation["hurt"].layer = 2;
		_animation["turn"].layer = 1;
		
		_animation.SyncLayer(0);
		
		_animation["up"].enabled = true;
		_animation["down"].enabled = true;
		_animation["forward"].enabled = true;
		_animation["hover"].enabled = true;
		
		// The mixing transform limits Shoot to the cannon bone, so the body keeps its locomotion
		// blend while firing.
		_animation["Shoot"].AddMixingTransform(_graphics.transform.FindChild("flybot_root/flybot_Head/flybot_face/flybot_cannon"));
		_animation["Shoot"].wrapMode = WrapMode.Once;
		_animation["Shoot"].layer = 2;
		
		_velocity = Vector3.zero;
		_beamVelocity = Vector3.zero;
		_recoilVelocity = Vector3.zero;
		_speed = 0.0f;
		_shootCooldown = 0.0f;
		_stuckTimer = 0.0f;
		
		_mv = 0.0f;
		_mDot = 0.0f;
		_mDir = 0.0f;
		
		// Example: a tangent x of 1 gives _direction 1 and yaw 90; any x up to 0.5 gives -1 and
		// yaw 270.
		_direction = end.x > 0.5f ? 1.0f : -1.0f;
		_directionAngle = 180.0f - _direction * 90.0f;
		
		// The loop is attached to this transform and released in OnDestroy or on death.
		_audioObjectLoop = MM.Get._audioManager.PlaySound(_audioFlyLoop, true, transform);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		AudioObject.Release(ref _audioObjectLoop);
	}

	public override void Update()
	{
		if (PidTimer._isPaused)
		{
			return;
		}

		base.Update();

		float dt = PidTimer._deltaTime;

		// Only run AI here if fold behavior has completed
		if (_foldBehavior.IsFolding() == true)
		{
			return;
		}

		// If this is the beginning of the fold process, select a new strating point
		if (_foldBehavior.GetT() == 0.0f)
		{
			// Jumps ahead by about 3 units of path length; for a length of 30 that is 0.1 of the
			// parameter.
			_splinePosition = (_splinePosition + 3.0f / _spline.GetLength()) % 1.0f;
			
			Vector3 point;
			Vector3 tangent;
			
			_spline.Evaluate(_splinePosition, out point, out tangent);
			
			_previousPointOnSpline = _bv._position = transform.position = point;
			
			_direction = tangent.x > 0.5f ? 1.0f : -1.0f;
			_directionAngle = 180.0f - _direction * 90.0f;
			
			_foldBehavior.FoldOut();
		}
		
		// May be null; every use below checks it.
		PlayerBase player = MM.Get._playerManager.GetClosestPlayer(_bv._position, _triggerDistance);

		// Advance along the path only while we are close enough to the last point on it
		if (MM.Get._enemyManager.ActiveMusicBox == false && (_bv._position - _previousPointOnSpline).magnitude < 2.0f)
		{
			// Uses last frame's _speed as units per second, converted to a fraction of the spline
			// length. An active music box freezes progress.
			_splinePosition += dt * _speed / _spline.GetLength();
		}
		
		_splinePosition = _splinePosition % 1.0f;

		Vector3 target;
		Vector3 direction;
		
		_spline.Evaluate(_splinePosition, out target, out direction);
		
		_previousPointOnSpline = target;
		
		Vector3 nextDirection = (target - _bv._position).normalized;

		// Speed is 3 on level paths, 3.8 heading straight down and 2.2 straight up.
		_speed = 3.0f + nextDirection.y * -0.8f;
		_velocity = nextDirection * _speed;

		// Clamp this so we don't overshoot
		if (_velocity.magnitude * dt > (target - _bv._position).magnitude && dt > 0.0f)
		{
			// The dt > 0 guard avoids dividing by zero; otherwise the bot lands exactly on the
			// target this frame.
			_velocity = (target - _bv._position) / dt;
		}
		
		// Adjust pitch based on current speed

		if (_audioObjectLoop != null)
		{
			// Pitch stays at 1 up to speed 2.5; at 3.8 it is 1 + 1.3/1.5 ≈ 1.87.
			float pitch = 1.0f + Mathf.Max(0.0f, (_speed - 2.5f) / 1.5f);
			
			_audioObjectLoop._source.pitch = pitch;
		}
		
		// Adjust animation speed based on height
		float animPower = Mathf.Lerp(1.0f, 1.4f, 0.5f - nextDirection.y * 0.5f);
		
		_animation["hover"].speed = animPower;
		_animation["up"].speed = animPower;
		_animation["down"].speed = animPower;
		_animation["forward"].speed = animPower;
		_animation["turn"].speed = animPower;
		
		// Check beam influence and movement
		CheckBeams(_bv);
		
		Vector3 beamSpeed = Vector3.zero;
		
		if (_currentBurstBeam != null)
		{
			// Because _beamVelocity is set before the clamps below, a burst beam applies
			// instantly, bypassing the rate limit.
			_beamVelocity = beamSpeed = _currentBurstBeam._dir * _currentBurstBeam._speed * 0.75f;
		}
		else if (_currentBeam != null)
		{
			beamSpeed += _currentBeam.GetBeamSpeed(_aabb._position, 4.0f, 8.0f);
		}
		
		// Each axis moves toward beamSpeed by at most 8*dt, so with no beam the push fades out. At
		// dt 0.02 that is 0.16 per frame.
		_beamVelocity.x = Mathf.Clamp(beamSpeed.x, _beamVelocity.x - dt * 8.0f, _beamVelocity.x + dt * 8.0f);
		_beamVelocity.y = Mathf.Clamp(beamSpeed.y, _beamVelocity.y - dt * 8.0f, _beamVelocity.y + dt * 8.0f);
		_beamVelocity.z = Mathf.Clamp(beamSpeed.z, _beamVelocity.z - dt * 8.0f, _beamVelocity.z + dt * 8.0f);
		
		// Create a direction vector from face position to target position
		float baseAngle = 260.0f;
		float maxAngle = 340.0f;
		
		if (_direction < 0.0f)
		{
			baseAngle = 200.0f;
			maxAngle = 280.0f;
		}
		
		float maxDelta = (maxAngle - baseAngle) * 0.5f;
		float faceDirection = (maxAngle + baseAngle) * 0.5f;
		
		Vector3 targetPosition = Vector3.zero;
		float faceAlignSpeed = 0.0f;
		
		if (player != null && MM.Get._enemyManager.ActiveMusicBox == false && player._inSmokeBomb == 0.0f)
		{
			targetPosition = player._aabb._position;
			
			Vector3 targetDirection = targetPosition - _faceTransform.position;
			
			float angle = Mathf.Atan2(targetDirection.y, targetDirection.x) * Mathf.Rad2Deg;
			
			if (Mathf.Abs(Mathf.DeltaAngle(angle, faceDirection)) > maxDelta)
			{
				// Example: facing right with the player at 180, DeltaAngle(300, 180) is -120; this
				// is clamped to -40, giving an angle of 260.
				angle = faceDirection + Mathf.Clamp(Mathf.DeltaAngle(faceDirection, angle), -maxDelta, maxDelta);
			}
			
			targetPosition.x = _faceTransform.position.x + Mathf.Cos(angle * Mathf.Deg2Rad) * 1.5f;
			targetPosition.y = _faceTransform.position.y + Mathf.Sin(angle * Mathf.Deg2Rad) * 1.5f;
			targetPosition.z = _faceTransform.position.z;
			
			// Tracks a player faster than it returns to rest (3).
			faceAlignSpeed = 5.0f;
		}
		else
		{
			float proxyAngle = faceDirection;
			
			targetPosition.x = _faceTransform.position.x + Mathf.Cos(proxyAngle * Mathf.Deg2Rad) * 1.5f;
			targetPosition.y = _faceTransform.position.y + Mathf.Sin(proxyAngle * Mathf.Deg2Rad) * 1.5f;
			targetPosition.z = _faceTransform.position.z;
			faceAlignSpeed = 3.0f;
		}
		
		Quaternion faceTargetRotation = Quaternion.LookRotation(targetPosition - _faceTransform.position, _faceTransform.parent.right);
		
		_faceTransform.rotation = Quaternion.Slerp(_faceTransform.rotation, faceTargetRotation, dt * faceAlignSpeed);
		
		// Ensure the face bone retains our coordinate rules
		Vector3 faceRotation = _faceTransform.localEulerAngles;
		
		faceRotation.z = 0.0f;
		faceRotation.y = 90.0f;
		
		_faceTransform.localEulerAngles = faceRotation;
		
		// Update position
		Vector3 frameVelocity = (_velocity + _beamVelocity + _recoilVelocity) * dt;
		
		// Do sphere cast to avoid getting stuck in static geo
		RaycastHit hit;
		// On a hit the bot moves only to the contact point. Stuck time builds only while no beam
		// is acting; free movement drains it back toward zero.
		if (Physics.SphereCast(_bv._position, _bv._radius, frameVelocity.normalized, out hit, frameVelocity.magnitude, _collision._mask))
		{
			_bv._position += frameVelocity.normalized * hit.distance;
			
			// We only allow for stuck to happen here if we are unable to be influenced by a beam
			if (_currentBeam == null && _currentBurstBeam == null)
			{
				_stuckTimer += dt;
			}
		}
		else
		{
			_bv._position += frameVelocity;
			_stuckTimer -= dt;
			if (_stuckTimer < 0.0f)
			{
				_stuckTimer = 0.0f;
			}
		}

		transform.position = _bv._position;

		// Force sinking if stuck for too long
		if (_stuckTimer > 3.0f)
		{
			_stuckTimer = 0.0f;
			_foldBehavior.Fold();
		}

		// Check firing position
		if (MM.Get._enemyManager.ActiveMusicBox == false)
		{
			// Origin and forward are flattened to z = 0 for the aiming test.
			Vector3 origin = _turretTransform.position;
			origin.z = 0.0f;
			
			Vector3 forward = _turretTransform.forward;
			forward.z = 0.0f;
			forward.Normalize();
			
			if (player != null && player._inSmokeBomb == 0.0f  && _shootCooldown <= 0.0f)
			{
				Vector3 delta = player._aabb._position - origin;
				delta.z = 0.0f;
				
				// Dot > 0.9 means the player is within about 25.8 degrees of the turret's forward.
				// The raycast checks the projection of delta onto forward for geometry in the way.
				if (Vector3.Dot(forward, delta.normalized) > 0.9f)
				{
					Vector3 deltaProj = Vector3.Project(delta, forward);
					if (Physics.Raycast(origin, deltaProj.normalized, deltaProj.magnitude, _collision._mask) == false)
					{
						_shootCooldown = _fireInterval;
						// The bullet leaves a third of a second after Shoot starts, along that
						// later frame's origin and forward.
						_shootTimer = 1.0f / 3.0f;
						
						_animation.Play("Shoot");
					}
				}
			}
			
			// Counts down every frame and may go negative, so the next check passes at once.
			_shootCooldown -= dt;
			
			if (_shootTimer > 0.0f)
			{
				_shootTimer -= dt;
				if (_shootTimer <= 0.0f)
				{
					BulletBuilder.Get.Create(_bulletType, origin, forward);
				}
			}

			// Update recoil velocity
			_recoilVelocity.x = Mathf.Clamp(0.0f, _recoilVelocity.x - dt * 0.9f, _recoilVelocity.x + dt * 0.9f);
			_recoilVelocity.y = Mathf.Clamp(0.0f, _recoilVelocity.y - dt * 0.9f, _recoilVelocity.y + dt * 0.9f);
			_recoilVelocity.z = Mathf.Clamp(0.0f, _recoilVelocity.z - dt * 0.9f, _recoilVelocity.z + dt * 0.9f);
		}

		_tightBV._position = _bv._position + Vector3.down * 0.25f;
		
		// Update AABB
		_aabb._position = _bv._position;

		_collision.SetStartupValues();
		
		// Update animation weights
		float realDot = Vector3.Dot((_velocity + _recoilVelocity).normalized, Vector3.up);
		
		_mDot = Mathf.Clamp(realDot, _mDot - dt * 1.5f, _mDot + dt * 1.5f);
		
		// Reaches 1 at 0.05 units of motion per frame, e.g. speed 3 at dt 0.0167.
		float directionScalar = Mathf.Clamp01((_velocity + _recoilVelocity).magnitude * dt / 0.05f);
		
		float inputUp = Mathf.Clamp01(_mDot);
		float inputDown = Mathf.Clamp01(-_mDot);
		// Only one of up or down is non-zero, so the three sum to 1 and hover ends up as 1 - _mv.
		// Example: _mDot 0.4 and _mv 1 give up 0.4, forward 0.6 and hover 0.
		float inputForward = 1.0f - inputUp - inputDown;
		
		_mv = Mathf.Clamp(directionScalar, _mv - dt * 2.0f, _mv + dt * 2.0f);
		
		_animation["up"].weight = inputUp * _mv;
		_animation["down"].weight = inputDown * _mv;
		_animation["forward"].weight = inputForward * _mv;
		_animation["hover"].weight = 1.0f - (inputUp + inputDown + inputForward) * _mv;
		
		// Update turn animation and rotation
		if (MM.Get._enemyManager.ActiveMusicBox == false)
		{
			// With a player in range, facing follows the side the player is on; otherwise it
			// follows horizontal velocity. At a rate of ±10 per second, _mDir takes 0.2 s to swing
			// from -1 to +1.
			float desiredDir = _velocity.x * 10.0f;
			
			if (player != null)
			{
				desiredDir = Mathf.Sign(player._aabb._position.x - _bv._position.x) * 10.0f;
			}
			
			_mDir = Mathf.Clamp(_mDir + desiredDir * dt, -1.0f, 1.0f);
			
			// A turn fires only once _mDir saturates at the opposite sign, which gives hysteresis
			// against jitter.
			if (Mathf.Abs(_mDir) >= 1.0f && _mDir != _direction)
			{
				_direction = Mathf.Sign(_mDir);
				_animation.CrossFade("turn", 0.1f);
				
				MM.Get._audioManager.PlaySound(_audioTurn, false, transform.position);
			}
			
			// The yaw only ever increases, by at most 300 degrees per second, toward 90 or 270.
			float desiredAngle = 180.0f - _direction * 90.0f;
			float currentAngle = _directionAngle;
			float deltaAngle = Mathf.DeltaAngle(currentAngle, desiredAngle);
			
			if (deltaAngle < 0.0f)
			{
				deltaAngle = 360.0f - deltaAngle;
			}
			
			_directionAngle += Mathf.Min(deltaAngle, 300.0f * dt);
			
			Vector3 graphicsAngle = _graphics.transform.eulerAngles;
			
			graphicsAngle.y = _directionAngle;
			
			_graphics.transform.eulerAngles = graphicsAngle;
		}

		if (EditorInterface.Get._layerAI == true)
		{
			// Draws three samples per unit of spline length.
			_spline.DebugRender(Color.green, (int)_spline.GetLength() * 3);
		}

		if (EditorInterface.Get._layerCollision == true)
		{
			_bv.RenderWireframe(Color.white);
			_aabb.RenderWireframe(Color.red);
			_tightBV.RenderWireframe(Color.red);
		}
	}

	public override void TakeDamage(Damage damage)
	{
		base.TakeDamage(damage);
		
		// Survivors blend the layer-2 hurt clip; at zero health the flight loop is released.
		if (_health != 0.0f)
		{
			_animation.Blend("hurt");
		}
		else
		{
			AudioObject.Release(ref _audioObjectLoop);
		}
	}

	public override void SetVisible(bool b)
	{
		// Implicit Unity null check; does nothing before Start has found the fold child.
		if (_foldBehavior)
		{
			_foldBehavior.gameObject.SetActiveRecursively(b);
		}
	}
}
