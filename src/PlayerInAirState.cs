/*
 * Moves the player while airborne. enter sets the jump-hold and fall timers, update runs each
 * frame, and exit stops the beam loop sound and resets facing speed and ducking. update integrates
 * gravity and air control into _tempSpeed and then maps that onto _base._speed. Inside a gravity
 * or burst beam it takes over velocity instead, then uses goto to skip gravity, landing and
 * sliding and go straight to the MOVEMENT block. That block handles wall stops and jumping out of
 * a beam left up to 0.15 s earlier. LateUpdate pushes the player back inside the edges of a
 * clamping beam.
 */
using UnityEngine;
using System;

[System.Serializable]
public class PlayerInAirState : PlayerState 
{
	
	/// <summary>
	/// HOLE_DELAY has three uses: the fall-far timer start, the lock time for _narrowHoleHack, and
	/// the dead zone for horizontal input.
	/// </summary>
	const float HOLE_DELAY = 0.3f;
	float _btnHoldTime;
	bool _fallAnimationStarted;
	bool _floating;
	/// <summary>
	/// Counts down every update. While it is above 0 horizontal steering is ignored, and while it
	/// is above 0.25 landing is blocked.
	/// </summary>
	float _narrowHoleHack;
	Vector3 _tempSpeed;
	/// <summary>
	/// Ranges from 0 to 1 and sets how strongly the beam overrides velocity. A jump out sets it to
	/// 0, and it then grows by _recatchTime per second.
	/// </summary>
	float _recatchFactor = 0;
	
	/// <summary>
	/// -999 puts the last jump-out far in the past, so the delay checks in MOVEMENT start out
	/// false.
	/// </summary>
	float _jumpOutOfBeamTime = 0;
	public PlayerInAirState(PlayerBase playerBase) : base(playerBase) {}
	public PlayerInAirState() {}
	
	bool _sliding;
	float _fallFarTimer;
	bool _inGravityBeam;
	public AudioObject _inBeamAudio;
	/// <summary>
	/// The last beam applied and the time it was applied, kept so a jump press shortly after
	/// leaving the beam can still jump out of it.
	/// </summary>
	GravityBeam _jumpBeam;
	float _jumpBeamTime;
	
	void ReleaseCurrentBeam()
	{
		_base._sound.Play(PlayerSound.Action.BEAM_EXIT, false, false);
		AudioObject.Release(ref _inBeamAudio);
	}
	
	public override void enter(float t, float dt, PlayerStateID oldState)
	{
		_narrowHoleHack = 0;
		// Entered by a jump press while rising. Holding the button keeps the lighter
		// INTERNAL_GRAVITY_2, and the fall animation waits until the player slows.
		if(_base.GetInput().GetButtonDown(InputLayout.Button.JUMP) && _base._speed.y > 0) {
			_btnHoldTime = _base.INTERNAL_PLAYER_JUMP_BTN_HOLD_TIME;
			_fallAnimationStarted = false;
			_fallFarTimer = 0.8f;
			
		}
		else {
			_fallAnimationStarted = true;
			_fallFarTimer = HOLE_DELAY;
			_btnHoldTime = 0;
			
			
			// Entered by falling instead. In a narrow hole, horizontal speed is zeroed and
			// steering is locked for HOLE_DELAY.
			if(_base._collision.CheckNarrowHole()) 
			{
				_base._speed.x = 0;
				_narrowHoleHack = HOLE_DELAY;
			}
			
		}
		
		_sliding = false;
		
		_floating = _base._currentBeam != null || _base._currentBurstBeam != null;
		
		_tempSpeed = _base._speed;
		
		_beamMovement = Vector3.zero;
		_recatchFactor = 1;
		_jumpOutOfBeamTime = -999;
		_base._throwTimeStamp = -999;
		
		// update only starts the loop sound when _inGravityBeam is false, so a beam the player is
		// already in must start it here.
		_inGravityBeam = (_base._currentBeam != null);
		if(_inGravityBeam) 
		{
			_base._sound.Play(PlayerSound.Action.BEAM_ENTER, false, false);
			_inBeamAudio = _base._sound.Play(PlayerSound.Action.BEAM_LOOP, true, true);
		}

		_jumpBeam = null;
		_jumpBeamTime = -999;
	}
	
	public override void exit(float t, float dt, PlayerStateID newState)
	{
		AudioObject.Release(ref _inBeamAudio);
		
		_inGravityBeam = false;
		_base._isDucking = false;
		_floating = false;
		_base._turnSpeed = PlayerBase.STANDARD_TURN_SPEED;
	}
	
	public override void update(float t, float dt)
	{
		Vector3 dpad = new Vector3(_base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL), _base.GetInput().GetAxis(InputLayout.Axis.VERTICAL), 0);
		Vector3 dstick = _base.GetInBeamInput();
		_narrowHoleHack -= dt;
		
		float MAX_SPD = 4.5f;
		
		
		// While carrying, the top speed is lower, the collision box is fixed and INTERACT throws
		// the object.
		if(_base._carriedObject) {
			MAX_SPD = 2.5f;
			_base._targetCollisionMin = new Vector3(-0.4f, 0, 0);
			_base._targetCollisionMax = new Vector3(0.4f, 1.5f, 0);
			
			if(_base._liftDelay < 0 && _base.GetInput().GetButtonDown(InputLayout.Button.INTERACT) ) {
				_base.ThrowCarriedObject(new Vector3(2.0f, 1.0f, 0));
			}
			
		}
		else 
		{
			_base.CheckInteractions();
			
			if(_base.CanStand()) 
			{
				_base._targetCollisionMin = new Vector3(-0.4f, 0, 0);
				// The box height grows back toward 1.5 at 0.5 per second. For example, 1.0 with dt
				// 0.02 becomes 1.01.
				float maxY = Mathf.Min(_base._targetCollisionMax.y + 0.5f * dt, 1.5f);
				_base._targetCollisionMax = new Vector3(0.4f, 
														maxY, 
														0);
			}
			
			if(_base.CanThrowGravityGrape()  && _base.GetInput().GetButtonDown(InputLayout.Button.THROW))
			{
				
				if(_base.ThrowGrape(_base.IsDownwardThrow()))
				{
					_base.CrossFadeAnim("throw", 0.1f);	
				}
			}
		}
		
		// The hold timer runs down only while jump is held and the player is rising. Any release
		// sets it to 0, so the lighter gravity cannot come back.
		if(_base.GetInput().GetButton(InputLayout.Button.JUMP) && _base._speed.y > 0 && _btnHoldTime > 0) 
		{
			_btnHoldTime -= dt;
		}
		else 
		{
			_btnHoldTime = 0;
		}
		
		if(_base._collision.GetVerticalCollision() < 0 && _base._speed.y > 0 && _base.IsAlive()) {
			_base._speed.y = 0;	
			_tempSpeed.y = 0;
		}
		
		if((_base._currentBeam != null || _base._currentBurstBeam != null) && (_base.BeamEffect && _base.IsAlive())) {
			
			_fallFarTimer = 0.4f;
			
			_floating = true;
			
			_base._turnSpeed = 4;
			
			
			if(!_base._animation.IsPlaying("base_ball_exit")) 
			{
				if(_base._carriedObject) 
				{
					_base.CrossFadeAnim("box_jump_loop", 0.2f);
				}
				else if(_base.CanStand())
				{
					_base.CrossFadeAnim("float", 0.5f);
				}
			}
			
			Vector3 pos = _base._aabb._position;
			
			_beamMovement = Vector3.zero;
			
			// A stick dead zone of 0.3 stops small tilts from flipping the facing.
			if(dstick.x > 0.3f) _base._dir = 1;
			if(dstick.x < -0.3f) _base._dir = -1;
			
			_base._targetRot = Quaternion.AngleAxis(90 * _base._dir, Vector3.up);
			
			if(_base._currentBurstBeam != null) {
				
				if(_base.CanStand()) {
					_base._speed = _base._currentBurstBeam._dir * _base._currentBurstBeam._speed; 	
				}
				
				_jumpBeam = null;
			}
			else if(_base._currentBeam != null) {
				
				if(!_inGravityBeam) 
				{
					_base._sound.Play(PlayerSound.Action.BEAM_ENTER, false, false);
					_inBeamAudio = _base._sound.Play(PlayerSound.Action.BEAM_LOOP, true, true);
				}
				
				_inGravityBeam = true;

				// t2 lies in -1..1 and maps to a pitch of 0.5..2. For example, t2 = 0 gives
				// Lerp(0.5, 2, 0.5) = 1.25.
				float t2 = Vector3.Dot(dstick, _base._currentBeam._dir);
				
				try {
					// A failure while setting the pitch is logged as a warning, and the rest of
					// the frame still runs.
					_inBeamAudio._source.pitch = Mathf.Lerp(0.5f, 2.0f, t2 * 0.5f + 0.5f);
				}
				catch(Exception e) 
				{
					Debug.LogWarning(e);
				}
				
				Vector3 targetSpeed = Vector3.zero;
				targetSpeed += dstick * _base._currentBeam._moveSpeed;
				float floatSpeed = _base._currentBeam._floatSpeed;
				
				if(_base._currentBeam._centralizeForce) {
					// Projecting onto the beam axis gives the nearest point on the center line,
					// and dwDir points from the player toward it.
					Vector3 proj = Vector3.Project((pos - _base._currentBeam.transform.position), _base._currentBeam._dir) ;
					Vector3 idealPos = _base._currentBeam.transform.position + proj;
					Vector3 toIdealPos = idealPos - pos;
					Vector3 dwDir = toIdealPos.normalized;
					
					// Interpolate
					float distFactor = Mathf.Clamp01(Mathf.Abs(_base._currentBeam.DistFromCenter(pos)));
					float distGain = Mathf.SmoothStep(0, 1, distFactor);
					// The pull weakens as the stick pushes away from the center line and drops to
					// zero when pushing straight away. Pushing toward the center keeps it at full
					// strength.
					float correctMoveFactor = 1.0f - Mathf.Clamp01(Vector3.Dot(-dwDir, dstick.normalized));
					// This is 0 for small dt and rises to 1 over a narrow range, so dwSpeed lies
					// between 1x and 2x _centralizeForceSpeed.
					float distSpeedGain = Mathf.Clamp01((dt - 0.0285714287f )/ 0.0047619063f );
					float dwSpeed = _base._currentBeam._centralizeForceSpeed * (1  + 1 * distSpeedGain);
					targetSpeed += dwDir * distGain * correctMoveFactor * dwSpeed;
				}
				
				_recatchFactor += dt * _base._currentBeam._recatchTime;
				_recatchFactor = Mathf.Clamp01(_recatchFactor);
				
				targetSpeed += _base._currentBeam._dir * floatSpeed;
				// Right after a jump out, _recatchFactor is 0, so the beam barely steers and
				// gravity applies in full. Both effects fade as the factor climbs.
				_base._speed = Vector3.Lerp(_base._speed, targetSpeed, dt * 8 * _recatchFactor);
				
				_base._speed.y -= _base.INTERNAL_GRAVITY * dt * (1-_recatchFactor);
				_beamMovement = _base._currentBeam.GetMovement(_base._aabb._position);
				
				_base._aabb._position += _beamMovement;
				
				_jumpBeam = _base._currentBeam;
				_jumpBeamTime = t;
			}
			
			_tempSpeed = _base._speed;
			
			// This skips gravity, air control, landing and slope sliding for this frame.
			goto MOVEMENT;
			
		}
		else 
		{
			if(_inGravityBeam) ReleaseCurrentBeam();
			_inGravityBeam = false;
		}
		
		if(!_base._collision.IsTouchingGround()) {
			// Airborne speed above 4.5 falls by 5 per second down to 4.5. For example, 6.0 with dt
			// 0.1 becomes 5.5.
			if(Mathf.Abs(_base._speed.x) > 4.5f) 
			{
				if(_base._speed.x > 0) 
				{
					_base._speed.x = Mathf.Max(4.5f, _base._speed.x - dt*5);
				}
				else 
				{
					_base._speed.x = Mathf.Min(-4.5f, _base._speed.x + dt*5);
				}
			}
			
			_tempSpeed = _base._speed;
		}
		
		if(dt > 0) 
		{
			// The dt > 0 check prevents a division by zero.
			_base._speed += _beamMovement * 0.25f / dt;
		} 
		_beamMovement = Vector3.zero;
		_base._turnSpeed = PlayerBase.STANDARD_TURN_SPEED;
		
		float NORMAL_GRAVITY = _base.INTERNAL_GRAVITY;
		
		if(_btnHoldTime > 0) {
			NORMAL_GRAVITY = _base.INTERNAL_GRAVITY_2;
		}
		
		_tempSpeed.y -= dt * NORMAL_GRAVITY;
		
		// _floating is cleared just below, so this fall blend plays only on the first frame after
		// the beam stops acting.
		if(_floating) {
			if(_base._carriedObject) {
				_base.CrossFadeAnim("box_fall_loop", 0.2f);
			}
			else if(_base.CanStand()) {
				_base.CrossFadeAnim("fall_loop", 0.2f);
			}
		}
		_floating = false;
		
		// The fall animation starts once vertical speed drops to 7, or to 1 when carrying a box.
		if(_tempSpeed.y <= 7 && !_fallAnimationStarted && !_base._carriedObject) {
			_fallAnimationStarted = true;
			_base.blendInAnimPlusRedirect("enter_fall", "fall_loop", 0.4f, 0.0f);
		}
		else if(_tempSpeed.y <= 1 && !_fallAnimationStarted && _base._carriedObject) {
			_base.blendInAnimPlusRedirect("box_enter_fall", "box_fall_loop", 0.2f, 0.1f);
			_fallAnimationStarted = true;
			
		}
		
		if(_fallAnimationStarted && _fallFarTimer > 0 && !_base._carriedObject) 
		{
			_fallFarTimer -= dt;
			if(_fallFarTimer <= 0)
				_base.CrossFadeAnim("fall_far_loop", 0.2f);
		}
		
		// Landing needs falling speed, a positive vertical collision, a living player and
		// _narrowHoleHack at or below 0.25.
		if(_tempSpeed.y <= 0 && _base.IsAlive() && _base._collision.GetVerticalCollision() > 0 && _narrowHoleHack <= 0.25f) {
			
			_base._speed.y = 0;
			
			if(_base._carriedObject) {
				_base.setState(PlayerStateID.CarryObject);
				_base._sound.Play(PlayerSound.Action.LAND, false, false);
			}
			else {
				_base.setState(PlayerStateID.OnGround);
				
				_base._sound.Play(PlayerSound.Action.LAND, false, false);
			}
		}
		
		float d  = _base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL);
		if(d > 0.5f) _base._dir = 1;
		if(d < -0.5f) _base._dir = -1;
		
		if(Mathf.Abs(dpad.x) <= HOLE_DELAY)
		{
			// Clamp(0, lo, hi) moves x toward 0 by friction*dt without passing it. For example, x
			// = 3 with friction 10 and dt 0.1 gives Clamp(0, 2, 4) = 2.
			_tempSpeed.x = Mathf.Clamp(0, _tempSpeed.x - _base.INTERNAL_AIR_FRICTION * dt, _tempSpeed.x + _base.INTERNAL_AIR_FRICTION * dt);
		}
		else {
			if(_narrowHoleHack <= 0) {
				float hspeed = MAX_SPD * _base._dir;
				// A faster speed in the facing direction is kept rather than capped. Any change to
				// x is limited to 15 per second.
				if(Mathf.Abs(_tempSpeed.x) > Mathf.Abs(hspeed) && Mathf.Sign(_tempSpeed.x) == Mathf.Sign(hspeed)) {
					hspeed = _tempSpeed.x;
				}
				_tempSpeed.x = Mathf.Clamp(hspeed, _tempSpeed.x - 15 * dt, _tempSpeed.x + 15 * dt);
			}
			_base._targetRot = Quaternion.AngleAxis(90 * _base._dir, Vector3.up);
		}
		
		// Vamos controlar o speed manualmente, para evitar bugs
		Vector3 normal = Vector3.up;
		
		float forwardSpeed = 0;
		// Only while touching ground and falling, normal becomes up minus the floor normal. If its
		// x part exceeds 0.7, some of the fall speed becomes horizontal.
		if(_base._collision.IsTouchingGround() && _tempSpeed.y < 0) {
			normal -= _base._collision.GetFloorNormal();
			if(Mathf.Abs(normal.x) > 0.7f) 
			{
				forwardSpeed = _tempSpeed.y * Mathf.Sign(normal.x) * (1 - Mathf.Abs(normal.x)) * 0.9f;
			}
		} 
		
		// This caps falling at INTERNAL_MAX_FALL_SPEED, measured along normal.y.
		if((_tempSpeed.y * normal.y) <  -_base.INTERNAL_MAX_FALL_SPEED && normal.y > 0) {
			_tempSpeed.y = -_base.INTERNAL_MAX_FALL_SPEED / normal.y;
		}
		
		// Scales vertical speed by 0.3 to 1 using normal.y. In open air normal.y is 1, so the
		// speed is unchanged.
		_base._speed.y = _tempSpeed.y * ((normal.y * 0.7f) + 0.3f);
		_base._speed.x = _tempSpeed.x + forwardSpeed;
		
		bool track = Mathf.Abs(_base._collision.GetHorizontalCollision()) > float.Epsilon;
		bool without_floor_above = _base._collision.GetVerticalCollision() <= 0;
		bool is_falling = _base._speed.y < 0;
		Vector3 floor_normal = _base._collision.GetFloorNormal();
		// A slope here is a floor whose normal.y is above 0.25 but no higher than
		// _floorMinYNormal.
		bool is_slope = floor_normal.y > 0.25f && floor_normal.y <= _base._collision._floorMinYNormal;
		
		if(track && without_floor_above && is_falling && is_slope)
		{
			_sliding = true;
			
			
			_base.CrossFadeAnim("temp_idle", 0.1f);
			
			Vector3 floorNormal = _base._collision.GetFloorNormal();
			if(Mathf.Sign(floorNormal.x) == _base._dir) {
				_base.setGroundAngle(45);
			}
			else {
				_base.setGroundAngle(-45);
			}
			
			if(_base.GetInput().GetButtonDown(InputLayout.Button.JUMP)) {
				// Jumps off the slope along its normal and faces away from it. setState(InAir)
				// enters this state again.
				_base._speed = _base._collision.GetFloorNormal() * _base.INTERNAL_JUMP_SPEED;
				_base._dir = Mathf.Sign(_base._collision.GetFloorNormal().x);
				_base._targetRot = Quaternion.AngleAxis(90 * _base._dir, Vector3.up);
				_base.setState(PlayerStateID.InAir);
				_base.blendInAnimPlusRedirect("enter_jump", "jump_loop", 0.1f, 0.1f);
				
				_base._sound.Play(PlayerSound.Action.JUMP, false, true);
				
				_jumpBeam = null;
				return;
			}
			
		}
		else if(_sliding)
		{
			// Leaving a slide resets the ground angle once.
			_sliding = false;
			_base.setGroundAngle(0);
			_base.CrossFadeAnim("fall_loop", 0.1f);
		}
		
		MOVEMENT:
		
		if(_base._collision.GetHorizontalCollision() * _base._speed.x < 0) {
			_tempSpeed.x = 0;
			_base._speed.x = 0;
		}
		
		if(_jumpBeam != null && t - _jumpBeamTime < 0.15f) 
		{
			// Either flag blocks the jump. canJumpAfterOut is set during _jumpOutOfBeamDelay after
			// the last jump out, and canJumpOutFirst during _jumpOutOfBeamFirstDelay after the
			// beam's _startTime.
			bool canJumpAfterOut = t-_jumpOutOfBeamTime < _jumpBeam._jumpOutOfBeamDelay;
			bool canJumpOutFirst = t-_jumpBeam._startTime < _jumpBeam._jumpOutOfBeamFirstDelay;
			
			if(_jumpBeam._jumpOutOfBeam && !canJumpAfterOut && !canJumpOutFirst && _base.GetInput().GetButtonDown(InputLayout.Button.JUMP)) 
			{ 	
				_jumpOutOfBeamTime = t;
				_base.blendInAnimPlusRedirect("enter_jump", "jump_loop", 0.1f, 0.1f);
				_fallAnimationStarted = false;
				
				
				_base._ignoreBeam = _jumpBeam;
				// The beam is ignored for its lock time, so it cannot catch the player again at
				// once.
				_base._ignoreBeamTimer = _base._beamDelay = _jumpBeam._jumpOutOfBeamLockTime;
				
				// The default jump goes at 45° forward and up, steeper with the stick held up.
				// Facing against the beam's direction (dot below -0.5) gives a short backward hop
				// scaled by 0.666.
				Vector3 wallJump = (_base._dir * Vector3.right * 1 + Vector3.up * 1).normalized;
				_recatchFactor = 0;
				if(dstick.y > 0.5f) {
					wallJump = (_base._dir * Vector3.right * 1 + Vector3.up * 2).normalized;
				}
				
				if(Vector3.Dot(Vector3.right * _base._dir, _jumpBeam._dir) < -0.5f) {
					wallJump = (Vector3.right * -_base._dir * 0.2f + Vector3.up * 0.7f).normalized * 0.666f;
				}
				
				_base._speed = wallJump * _jumpBeam._jumpOutOfBeamSpeed;
				
				_jumpBeam = null;
			}
		}
	}
	Vector3 _beamMovement = Vector3.zero;
	
	public void LateUpdate(float t, float dt)
	{
		// Runs only for a clamping beam and only while fewer than two beams touch the player.
		if(_base._currentBeam != null && _base.BeamEffect && _base._currentBeam._clampAtEdge && _base.GetBeamCount() < 2)
		{
			
			Vector3 point = _base._currentBeam.GetTopPoint();
			Vector3 side = Vector3.Cross(_base._currentBeam._dir, Vector3.forward);
			float halfWidth = _base._currentBeam.GetWidth() * 0.5f;
			
			if(LimitEdge(_base._currentBeam._dir, point))
				return;
			if(LimitEdge(-side, point - side * halfWidth))
				return;
			if(LimitEdge(side, point + side * halfWidth))
				return;
		}	
	}
	
	/// <summary>
	/// Only edges whose normal points partly upward are enforced. The limit sits 0 to 0.25 inside
	/// the edge and swings with a sine of PidTimer._time. Every path returns false, so LateUpdate
	/// tests all three edges.
	/// </summary>
	bool LimitEdge(Vector3 normal, Vector3 pointOnEdge)
	{
		float up = Vector3.Dot(normal, Vector3.up);
		if(up > 0) {
			float hackPosition = (0.5f + 0.5f * Mathf.Sin(PidTimer._time*5)) * 0.25f;
			float hackSetup = 0.44f;
			Vector3 collisionPoint = _base._aabb._position - normal * hackSetup;
			Vector3 rejectVector = collisionPoint - (pointOnEdge - normal * hackPosition);
			if(Vector3.Dot(normal, rejectVector) > 0) {
				_base._aabb._position -= Vector3.Project(rejectVector, normal);
			}
		}
		return false;
	}
}
