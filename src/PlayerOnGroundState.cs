/*
 * Drives the player while standing on the ground. Each frame, update runs the checks common to all
 * ground movement: carried object, interactions, jump, losing the floor and beams. It also calls
 * the current sub-updater stored in updator; each sub-updater (throw, idle, super idle, crouch,
 * run, depth change) changes behaviour by assigning another method to updator. enter picks the
 * starting sub-updater and animation from the throwing flag and the previous state, and resets the
 * idle timers. exit clears the movement flags, restores the standing box when there is room,
 * resets facing and ends any slingshot.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerOnGroundState : PlayerState
{
    public PlayerOnGroundState(PlayerBase playerBase)
        : base(playerBase)
    {
        // Starts in idle; enter assigns updator again on every entry.
        this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
    }

    public PlayerOnGroundState()
    {
    }

    public override void update(float t, float dt)
    {
        // A carried object takes priority over all ground movement.
        if (_base._carriedObject)
        {
            _base.setState(PlayerStateID.CarryObject);
            return;
        }
        _base.CheckInteractions();
        // After CheckInteractions, a set interacting object stops the rest of this frame's ground
        // handling.
        if (_base._interactingObject != null)
        {
            return;
        }
        // The sub-updater runs before the jump and fall checks, so its speed and animation changes
        // stand unless a jump or fall overrides them.
        this.updator(t, dt);
        // Vertical speed is zeroed on every grounded frame; only the jump branch below sets it
        // again.
        _base._speed.y = 0f;
        // A jump needs the throw to be over, and when ducking it also needs headroom per CanStand.
        if (!_base._isThrowing && _base.GetInput().GetButtonDown(InputLayout.Button.JUMP) && (!_base._isDucking || _base.CanStand()))
        {
            GameObject gameObject = MM.Get._prefabPoolManager.GetInstance(_base._jumpEffect);
            gameObject.transform.position = _base.transform.position;
            _base._speed.y = _base.INTERNAL_JUMP_SPEED;
            _base.setState(PlayerStateID.InAir);
            _base.blendInAnimPlusRedirect("enter_jump", "jump_loop", 0.1f, 0.1f);
            _base._sound.Play(PlayerSound.Action.JUMP, false, true);
            return;
        }
        // Ground probe: with no floor contact, the box is lowered by 0.2 and collision runs again.
        // Only the falling branch restores the saved position; otherwise the position left by the
        // probe and WorldCollision is kept.
        if (_base._collision.GetVerticalCollision() <= 0f)
        {
            Vector3 position = _base._aabb._position;
            _base._aabb._position -= new Vector3(0f, 0.2f, 0f);
            // A narrow hole or the heel check forces a fall even when floor would be found. World
            // collision is skipped in that case, and also when _collide is off.
            bool mustFall = _base._collision.CheckNarrowHole() || _base._collision.HeelHackFall();
            if (!mustFall && _base._collide)
            {
                _base._collision.WorldCollision();
            }
            if (mustFall || _base._collision.GetVerticalCollision() <= 0f)
            {
                _base._aabb._position = position;
                _base.setState(PlayerStateID.InAir);
                // The fall animation blends in over 0.1 when there is standing room and over 0.5
                // when there is not.
                if (_base.CanStand())
                {
                    _base.CrossFadeAnim("fall_loop", 0.1f);
                }
                else
                {
                    _base.CrossFadeAnim("fall_loop", 0.5f);
                }
                return;
            }
        }
        if (_base._currentBeam != null || _base._currentBurstBeam != null)
        {
            if (_base.BeamEffect)
            {
                bool inBurstBeam = _base._currentBurstBeam != null;
                bool inBeam = _base._currentBeam != null;
                // A burst beam always lifts the player; a regular beam does so unless the player
                // is crouching and the beam allows ducking under it.
                if (inBurstBeam || (inBeam && (!_base.IsCrouching() || !_base._currentBeam._canDuck)))
                {
                    _base.setState(PlayerStateID.InAir);
                    if (_base.CanStand())
                    {
                        _base.CrossFadeAnim("float", 0.1f);
                    }
                    return;
                }
            }
        }
    }

    public override void enter(float t, float dt, PlayerStateID oldState)
    {
        if (_base._isThrowing)
        {
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateThrow);
            // While throwing, aim starts from the ground slope when GroundDir is positive.
            // Mathf.Lerp clamps its factor, so GroundDir 0.35 gives PI*0.125 (22.5 degrees) and
            // 0.7 or more gives PI/4.
            if (_base.GroundDir != 0f && Mathf.Sign(_base.GroundDir) == 1f)
            {
                _base.AimAngle = Mathf.PI * Mathf.Lerp(0f, 0.25f, _base.GroundDir / 0.7f);
            }
        }
        else if (oldState == PlayerStateID.InAir)
        {
            GameObject gameObject = MM.Get._prefabPoolManager.GetInstance(_base._landEffect);
            gameObject.transform.position = _base.transform.position;
            // Landing with the stick held down, or with no standing room, goes straight into a
            // crouch.
            if (_base.GetInput().GetAxis(InputLayout.Axis.VERTICAL) < -0.5f || !_base.CanStand())
            {
                this.updator = new PlayerOnGroundState.UPDATOR(this.updateCrouch);
                this._crawling = false;
                if (_base.CanStand())
                {
                    _base.CrossFadeAnim("temp_sit", 0.1f);
                }
                else if (_base._targetCollisionMax.x - _base._targetCollisionMin.x > 0.9f)
                {
                    this._crawling = true;
                }
                _base._sound.Play(PlayerSound.Action.DUCK, false, false);
            }
            else if (Mathf.Abs(_base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL)) > 0.5f)
            {
                this.updator = new PlayerOnGroundState.UPDATOR(this.updateRun);
                // Unity reports eulerAngles.x in the range 0 to 360, so pitches from 0 up to 10
                // take the landing-run blend. A pitch of -5, read as 355, takes the plain
                // crossfade.
                if (Mathf.Abs(_base.getGroundRotation(false).eulerAngles.x) < 10f)
                {
                    _base.blendInAnimPlusRedirect("temp_land_run", "temp_run", 0.05f, 0f, 8f / 30f);
                }
                else
                {
                    _base.CrossFadeAnim("temp_run", 0.2f);
                }
            }
            else
            {
                this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
                _base.blendInAnimPlusRedirect("temp_land", "temp_idle", 0.1f, 0.3f);
            }
        }
        else if (oldState == PlayerStateID.Control)
        {
            // Coming back from Control keeps whatever animation is playing.
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
        }
        else
        {
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
            _base.CrossFadeAnim("temp_idle", 0.1f);
        }
        // Cleared on every entry so the super idle countdown and the crawl animation flag start
        // fresh.
        this._idleTime = 0f;
        this._crawlAnim = false;
        this._idleStarted = false;
    }

    public override void exit(float t, float dt, PlayerStateID newState)
    {
        _base._isDucking = false;
        _base._isWalking = false;
        _base._isRunning = false;
        _base._backBend = 0f;
        _base._turnSpeed = PlayerBase.STANDARD_TURN_SPEED;
        // The standing box is restored only if there is room, so leaving the state under a low
        // ceiling keeps the low box.
        if (_base.CanStand())
        {
            _base._targetCollisionMin = new Vector3(-0.4f, 0f, 0f);
            _base._targetCollisionMax = new Vector3(0.4f, 1.5f, 0f);
        }
        _base._targetRot = Quaternion.AngleAxis(90f * _base._dir, Vector3.up);
        _base.SlingshotEnd(true);
    }

    private void updateThrow(float t, float dt)
    {
        _base.setGroundAngle(_base.getGroundRotation(false).eulerAngles.x);
        // A true result from SlingshotUpdate ends the throw handling and returns to idle.
        if (_base.SlingshotUpdate())
        {
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
        }
        else
        {
            // Clamp(0, speed-18dt, speed+18dt) moves speed toward zero by at most 18 per second.
            // For example, speed 5 with dt 0.1 gives the range 3.2 to 6.8, and the result is 3.2.
            _base._speed.x = Mathf.Clamp(0f, _base._speed.x - 18f * dt, _base._speed.x + 18f * dt);
            if (!_base._isThrowing)
            {
                this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
                _base.SlingshotEnd(true);
                return;
            }
            // Aiming counts as activity, so the super idle timer stays at zero.
            this._idleTime = 0f;
        }
    }

    private void updateIdle(float t, float dt)
    {
        _base._isWalking = false;
        _base._isRunning = false;
        if ((_base.CanThrowGravityGrape()) && _base.GetInput().GetButtonDown(InputLayout.Button.THROW) && _base.ThrowGrape(_base.IsDownwardThrow()))
        {
            // Setting idle_throw back to time 0 replays it even if an earlier throw was still
            // playing.
            _base.blendInAnimPlusRedirect("idle_throw", "temp_idle", 0.1f, 0.1f);
            _base._animation["idle_throw"].time = 0f;
        }
        if (_base.GetInput().GetAxis(InputLayout.Axis.VERTICAL) < -0.5f || !_base.CanStand())
        {
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateCrouch);
            _base.CrossFadeAnim("temp_sit", 0.1f);
            _base._sound.Play(PlayerSound.Action.DUCK, false, false);
            this._crawling = false;
            return;
        }
        // Switching to run does not return, so this frame still decelerates as in idle.
        if (Mathf.Abs(_base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL)) > 0.5f)
        {
            this._runTimeEffect = this._runEffectDelay;
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateRun);
            _base.CrossFadeAnim("temp_run", 0.1f);
        }
        _base._speed.x = Mathf.Clamp(0f, _base._speed.x - 18f * dt, _base._speed.x + 18f * dt);
        // A horizontal collision with the opposite sign to speed.x gives a negative product, and
        // horizontal motion stops.
        if (_base._collision.GetHorizontalCollision() * _base._speed.x < 0f)
        {
            _base._speed.x = 0f;
        }
        float groundPitch = _base.getGroundRotation(false).eulerAngles.x;
        _base.setGroundAngle(groundPitch);
        // DeltaAngle turns the 0 to 360 pitch into a signed difference, so 350 gives 10. A slope
        // of more than 12 degrees either way, or _canSuperIdle being off, holds the timer at zero.
        float slopeAngle = Mathf.Abs(Mathf.DeltaAngle(groundPitch, 0f));
        if (slopeAngle > 12f || !_base._canSuperIdle)
        {
            this._idleTime = 0f;
        }
        this._idleTime += dt;
        // After more than 10 seconds of qualifying idle, super idle starts; its entry animation is
        // chosen on its first frame.
        if (this._idleTime > 10f)
        {
            this._idleStarted = false;
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateSuperIdle);
            _base._sound.Play(PlayerSound.Action.SIT_DOWN, false, false);
        }
    }

    private void updateSuperIdle(float t, float dt)
    {
        if (!this._idleStarted)
        {
            this._stopIdleTime = 0f;
            this._idleStarted = true;
            // Variant 1 is used when facing left (_dir below 0), otherwise variant 0; the exit
            // animation later uses the same index.
            this._idleAnim = (_base._dir < 0f) ? 1 : 0;
            switch (this._idleAnim)
            {
                case 0:
                    _base.blendInAnimPlusRedirect("1drama_idle_enter", "1drama_idle_loop", 0.1f, 0.3f);
                    break;

                case 1:
                    _base.blendInAnimPlusRedirect("2drama_idle_enter", "2drama_idle_loop", 0.1f, 0.3f);
                    break;
            }
        }
        _base._isWalking = false;
        _base._isRunning = false;
        // A throw or an item use cancels super idle back to plain idle; the rest of this frame
        // still runs.
        if ((_base.CanThrowGravityGrape()) && _base.GetInput().GetButtonDown(InputLayout.Button.THROW) && _base.ThrowGrape(_base.IsDownwardThrow()))
        {
            _base.CrossFadeAnim("temp_idle", 0.1f);
            _base.CrossFadeAnim("idle_throw", 0.1f);
            _base._animation["idle_throw"].time = 0f;
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
            this._idleTime = 0f;
        }
        bool useItem1 = _base.GetInput().GetButtonDown(InputLayout.Button.ITEM1);
        bool useItem2 = _base.GetInput().GetButtonDown(InputLayout.Button.ITEM2);
        bool triggerLHeld = _base.GetInput().GetAxis(InputLayout.Axis.ITEMS) > 0.3f;
        bool triggerRHeld = _base.GetInput().GetAxis(InputLayout.Axis.ITEMS) < -0.3f;
        // The ITEMS axis acts as two triggers: above 0.3 is the left one and below -0.3 the right
        // one. Comparing with last frame's state makes a held trigger count only on the frame it
        // crosses the threshold.
        if (triggerLHeld && !this._triggerL)
        {
            useItem1 = true;
        }
        if (triggerRHeld && !this._triggerR)
        {
            useItem2 = true;
        }
        this._triggerL = triggerLHeld;
        this._triggerR = triggerRHeld;
        BackpackItem currentItem = _base._backpack.GetCurrentItem(0);
        BackpackItem currentItem2 = _base._backpack.GetCurrentItem(1);
        if (_base.IsCanUseItem())
        {
            // AntiGravityBoots are excluded, so using them does not end super idle.
            if (((useItem1 && currentItem != null && currentItem._type != BackpackItem.Type.AntiGravityBoots && _base.CanUseItem(currentItem._type))
                || (useItem2 && currentItem2 != null && currentItem2._type != BackpackItem.Type.AntiGravityBoots && _base.CanUseItem(currentItem2._type))))
            {
                _base.CrossFadeAnim("temp_idle", 0.1f);
                _base.CrossFadeAnim("idle_throw", 0.1f);
                _base._animation["idle_throw"].time = 0f;
                this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
                this._idleTime = 0f;
            }
        }
        if (_base.GetInput().GetAxis(InputLayout.Axis.VERTICAL) < -0.5f || !_base.CanStand())
        {
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateCrouch);
            _base.CrossFadeAnim("temp_sit", 0.1f);
            this._crawling = false;
            _base._sound.Play(PlayerSound.Action.DUCK, false, false);
            return;
        }
        if (Mathf.Abs(_base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL)) > 0.5f)
        {
            // Pushing toward the facing direction first plays the exit animation and waits 0.1
            // seconds before running. Pushing the other way skips this: _stopIdleTime is 0 from
            // entry, drops below zero this frame, and the switch to run happens at once.
            if (_base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL) * _base._dir > 0f && this._stopIdleTime <= 0f)
            {
                this._stopIdleTime = 0.1f;
                switch (this._idleAnim)
                {
                    case 0:
                        _base.blendInAnimPlusRedirect("1drama_idle_exit", "temp_idle", 0.1f, 0.3f);
                        break;

                    case 1:
                        _base.blendInAnimPlusRedirect("2drama_idle_exit", "temp_idle", 0.1f, 0.3f);
                        break;
                }
            }
            this._stopIdleTime -= dt;
            if (this._stopIdleTime <= 0f)
            {
                this.updator = new PlayerOnGroundState.UPDATOR(this.updateRun);
                _base.CrossFadeAnim("temp_run", 0.1f);
            }
        }
        else if (this._stopIdleTime > 0f)
        {
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
            this._idleTime = 0f;
        }

        _base._speed.x = Mathf.Clamp(0f, _base._speed.x - 18f * dt, _base._speed.x + 18f * dt);
        if (_base._collision.GetHorizontalCollision() * _base._speed.x < 0f)
        {
            _base._speed.x = 0f;
        }
    }

    private void updateCrouch(float t, float dt)
    {
        this._idleTime = 0f;
        _base._isWalking = false;
        _base._isRunning = false;
        // Ducking is set on every crouch frame; StandUp and exit clear it.
        _base._isDucking = true;

        // Throws from a crouch are always downward.
        if ((_base.CanThrowGravityGrape()) && _base.GetInput().GetButtonDown(InputLayout.Button.THROW) && _base.ThrowGrape(true))
        {
            _base.CrossFadeAnim("throw", 0.1f);
            _base._animation["throw"].time = 0f;
        }
        _base._turnSpeed = PlayerBase.STANDARD_TURN_SPEED;
        // Moving in a crouch needs only 0.3 of horizontal stick.
        if (Mathf.Abs(_base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL)) > 0.3f)
        {
            float dir = _base._dir;
            _base._dir = Mathf.Sign(_base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL));
            _base._turnSpeed = 7f;
            if (dir != _base._dir)
            {
                _base._sound.Play(PlayerSound.Action.CRAWL_TURN, false, false);
            }
            if (!this._crawling)
            {
                // The first move from sitting plays sit_to_crawl and sets _crawlAnim, so the crawl
                // crossfade below is skipped that frame.
                _base.blendInAnimPlusRedirect("sit_to_crawl", "crawl", 0.1f, 0.4f, 0.1f);
                this._crawlAnim = true;
                _base._sound.Play(PlayerSound.Action.TO_CRAWL, false, false);
            }
            this._crawling = true;
            // Accelerates at 20 per second toward a crawl speed of 2 in the facing direction; from
            // rest with dt 0.05, speed reaches 1.
            _base._speed.x = Mathf.Clamp(2f * _base._dir, _base._speed.x - 20f * dt, _base._speed.x + 20f * dt);
            if (!this._crawlAnim)
            {
                this._crawlAnim = true;
                _base.CrossFadeAnim("crawl", 0.1f);
            }
        }
        else
        {
            if (this._crawling)
            {
                _base.CrossFadeAnim("crawl_idle", 0.1f);
            }
            this._crawlAnim = false;
            // Without input, speed falls to zero at 40 per second, twice the crawl acceleration.
            _base._speed.x = Mathf.Clamp(0f, _base._speed.x - 40f * dt, _base._speed.x + 40f * dt);
        }
        // Sitting uses a box 0.8 wide and 0.9 tall; crawling stretches it to 0.9 on the facing
        // side.
        if (!this._crawling)
        {
            _base._targetCollisionMin = new Vector3(-0.4f, 0f, 0f);
            _base._targetCollisionMax = new Vector3(0.4f, 0.9f, 0f);
        }
        else if (_base._dir > 0f)
        {
            _base._targetCollisionMin = new Vector3(-0.4f, 0f, 0f);
            _base._targetCollisionMax = new Vector3(0.9f, 0.9f, 0f);
        }
        else
        {
            _base._targetCollisionMin = new Vector3(-0.9f, 0f, 0f);
            _base._targetCollisionMax = new Vector3(0.4f, 0.9f, 0f);
        }
        if (_base._collision.GetHorizontalCollision() * _base._speed.x < 0f)
        {
            _base._speed.x = 0f;
        }
        // Standing needs the stick above -0.4 and headroom per CanStand(0.1). With the -0.5
        // threshold for ducking, stick values between -0.5 and -0.4 keep the current posture.
        if (_base.GetInput().GetAxis(InputLayout.Axis.VERTICAL) > -0.4f && _base.CanStand(0.1f))
        {
            this.StandUp();
            return;
        }
        Quaternion groundRotation = _base.getGroundRotation(this._crawling);
        // The box's x extents shrink by the cosine of the ground pitch. At 30 degrees the cosine
        // is about 0.866, so a 0.9 forward extent becomes about 0.78.
        float d = Mathf.Cos(groundRotation.eulerAngles.x * Mathf.PI / 180f);
        _base._targetCollisionMin.x = _base._targetCollisionMin.x * d;
        _base._targetCollisionMax.x = _base._targetCollisionMax.x * d;
        if (this._crawling)
        {
            // A crawling body tilts with the ground; a sitting one stays upright and passes the
            // pitch to setGroundAngle.
            _base._targetRot = Quaternion.AngleAxis(90f * _base._dir, Vector3.up) * groundRotation;
            return;
        }
        this._crawlAnim = false;
        _base._targetRot = Quaternion.AngleAxis(90f * _base._dir, Vector3.up);
        _base.setGroundAngle(groundRotation.eulerAngles.x);
    }

    public void StandUp()
    {
        // Acts only while ducking, so calls after the first have no effect.
        if (_base._isDucking)
        {
            _base._isDucking = false;
            // With more than 0.7 of horizontal stick the player goes straight to run. A crawl then
            // crossfades to temp_run, while a sit keeps its current animation.
            bool runOnStand = Mathf.Abs(_base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL)) > 0.7f;
            if (runOnStand)
            {
                if (this._crawling)
                {
                    _base.CrossFadeAnim("temp_run", 0.2f);
                }
            }
            else if (this._crawling)
            {
                _base.blendInAnimPlusRedirect("crawl_to_idle", "temp_idle", 0.1f, 0.1f);
            }
            else
            {
                _base.CrossFadeAnim("temp_idle", 0.1f);
            }
            if (runOnStand)
            {
                this.updator = new PlayerOnGroundState.UPDATOR(this.updateRun);
            }
            else
            {
                this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
            }
            this._crawling = false;
            _base._sound.Play(PlayerSound.Action.STAND, false, false);
            _base._targetRot = Quaternion.AngleAxis(90f * _base._dir, Vector3.up);
            _base._backBend = 0f;
            // Restores the standing box, rotation, back bend and turn speed that crouching
            // changed.
            _base._targetCollisionMin = new Vector3(-0.4f, 0f, 0f);
            _base._targetCollisionMax = new Vector3(0.4f, 1.5f, 0f);
            _base._turnSpeed = PlayerBase.STANDARD_TURN_SPEED;
        }
    }

    private void updateRun(float t, float dt)
    {
        this._idleTime = 0f;
        float horizontal = _base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL);
        float dir = _base._dir;
        // A stick beyond 0.5 either way sets the facing, and a change of facing restarts the run
        // effect delay.
        if (horizontal > 0.5f)
        {
            if (_base._dir != 1f)
            {
                this._runTimeEffect = this._runEffectDelay;
            }
            _base._dir = 1f;
        }
        if (horizontal < -0.5f)
        {
            if (_base._dir != -1f)
            {
                this._runTimeEffect = this._runEffectDelay;
            }
            _base._dir = -1f;
        }
        // The turn sound plays at most once per 0.25 seconds.
        if (_base._dir != dir && t - this._turnTimestamp > 0.25f)
        {
            _base._sound.Play(PlayerSound.Action.TURN, false, false);
            this._turnTimestamp = t;
        }
        _base._targetRot = Quaternion.AngleAxis(90f * _base._dir, Vector3.up);
        // _runTimeEffect counts down to exactly 0, spawns the effect once and then parks at -1.
        // Clamping the decrement to the time left is what lands it on 0: with a delay of 0.15 and
        // steps of 0.1 it goes to 0.05, then 0, and the next frame spawns.
        if (this._runTimeEffect == 0f)
        {
            this._runTimeEffect = -1f;
            GameObject gameObject = MM.Get._prefabPoolManager.GetInstance(_base._runEffect);
            gameObject.transform.position = _base.transform.position;
            gameObject.transform.rotation = Quaternion.AngleAxis(90f * -_base._dir, Vector3.up);
        }
        else
        {
            if (this._runTimeEffect > 0f)
            {
                this._runTimeEffect -= Mathf.Clamp(PidTimer._deltaTime, 0f, this._runTimeEffect);
            }
        }

        if ((_base.CanThrowGravityGrape()) && _base.GetInput().GetButtonDown(InputLayout.Button.THROW) && _base.ThrowGrape(_base.IsDownwardThrow()))
        {
            _base.CrossFadeAnim("throw", 0.1f);
            _base._animation["throw"].time = 0f;
        }
        _base._targetCollisionMin = new Vector3(-0.4f, 0f, 0f);
        _base._targetCollisionMax = new Vector3(0.4f, 1.5f, 0f);
        // Stopping needs the stick under 0.3 while starting needs more than 0.5, so small drift
        // does not toggle between run and idle.
        if (Mathf.Abs(_base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL)) < 0.3f)
        {
            this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
            _base.CrossFadeAnim("temp_idle", 0.1f);
            // The stop sound is skipped within 0.3 seconds of a turn sound and within 0.2 seconds
            // of the previous stop.
            if (t - this._turnTimestamp > 0.3f && t - this._stopTimestamp > 0.2f)
            {
                _base._sound.Play(PlayerSound.Action.STOP, false, false);
                this._stopTimestamp = t;
            }
        }
        else
        {
            // Pushing down while running goes straight to crawling unless a throw is in progress;
            // a lack of headroom forces the crawl either way.
            if ((_base.GetInput().GetAxis(InputLayout.Axis.VERTICAL) < -0.5f && !_base._isThrowing) || !_base.CanStand())
            {
                this.updator = new PlayerOnGroundState.UPDATOR(this.updateCrouch);
                this._crawling = true;
                _base.blendInAnimPlusRedirect("idle_to_crawl", "crawl", 0.1f, 0.1f);
                _base._sound.Play(PlayerSound.Action.TO_CRAWL, false, false);
                return;
            }
            float slopeFactor = 1f;
            float x = _base._collision.GetFloorNormal().x;
            // When the floor normal's x is beyond 0.2 and its sign differs from the facing, the
            // target speed is cut to 0.8 of run speed; otherwise full speed is used.
            if (Mathf.Abs(x) > 0.2f)
            {
                bool downhill = Mathf.Sign(x) == Mathf.Sign(_base._dir);
                slopeFactor = ((!downhill) ? 0.8f : 1f);
            }

            _base._speed.x = Mathf.Clamp(PlayerBase.PLAYER_RUN_SPEED * _base._dir * slopeFactor, _base._speed.x - 20f * dt, _base._speed.x + 20f * dt);
            // The running box reaches 0.7 ahead of the player instead of 0.4.
            if (_base._dir > 0f)
            {
                _base._targetCollisionMin = new Vector3(-0.4f, 0f, 0f);
                _base._targetCollisionMax = new Vector3(0.7f, 1.5f, 0f);
            }
            else
            {
                _base._targetCollisionMin = new Vector3(-0.7f, 0f, 0f);
                _base._targetCollisionMax = new Vector3(0.4f, 1.5f, 0f);
            }
            if (_base._collision.GetHorizontalCollision() * _base._speed.x < 0f)
            {
                _base._speed.x = 0f;
            }
        }

        Quaternion groundRotation = _base.getGroundRotation(false);
        float d = Mathf.Cos(groundRotation.eulerAngles.x * Mathf.PI / 180f);
        _base._targetCollisionMin.x = _base._targetCollisionMin.x * d;
        _base._targetCollisionMax.x = _base._targetCollisionMax.x * d;
        _base.setGroundAngle(groundRotation.eulerAngles.x);
        _base._isWalking = false;
        _base._isRunning = true;
    }

    private void updateChangeDepth(float t, float dt)
    {
        this._idleTime = 0f;
        // Arrival is detected once z has reached or passed _targetDepth while still moving toward
        // it faster than 0.1. z then snaps to the target and world collision is turned back on.
        if (((_base._aabb._position.z >= this._targetDepth && _base._speed.z > 0.1) || (_base._aabb._position.z <= this._targetDepth && _base._speed.z < -0.1)))
        {
            _base._speed.z = 0f;
            Vector3 aabb_position = _base._aabb._position;
            aabb_position.z = this._targetDepth;
            _base._aabb._position = aabb_position;
            _base._collide = true;

            this.updator = new PlayerOnGroundState.UPDATOR(this.updateIdle);
            _base.CrossFadeAnim("temp_idle", 0.1f);
            _base._targetRot = Quaternion.AngleAxis(90f * _base._dir, Vector3.up);
            return;
        }
        // World collision stays off while moving in depth.
        _base._collide = false;
        _base._speed.x = Mathf.Clamp(0f, _base._speed.x - 20f * dt, _base._speed.x + 20f * dt);
        if (_base._aabb._position.z > this._targetDepth)
        {
            // z speed goes toward 4.5 per second with an acceleration of 20 per second. The player
            // faces along z: 180 degrees toward lower z and 0 toward higher.
            _base._speed.z = Mathf.Clamp(-4.5f, _base._speed.z - 20f * dt, _base._speed.z + 20f * dt);
            _base._targetRot = Quaternion.AngleAxis(180f, Vector3.up);
        }
        else
        {
            _base._speed.z = Mathf.Clamp(4.5f, _base._speed.z - 20f * dt, _base._speed.z + 20f * dt);
            _base._targetRot = Quaternion.AngleAxis(0f, Vector3.up);
        }
        _base._speed.y = 0f;
        _base.setGroundAngle(0f);
        _base._isWalking = false;
        _base._isRunning = true;
    }

    /// <summary>
    /// Current sub-updater, called by update every frame; enter assigns it in every branch.
    /// </summary>
    private PlayerOnGroundState.UPDATOR updator;

    private float _targetDepth;
    private bool _crawling;
    private float _idleTime;
    /// <summary>
    /// Starting at float.MinValue makes the time-since checks pass on the first turn or stop.
    /// </summary>
    private float _turnTimestamp = float.MinValue;
    private float _stopTimestamp = float.MinValue;
    /// <summary>
    /// Seconds between starting or turning a run and spawning the run effect.
    /// </summary>
    private float _runEffectDelay = 0.15f;
    private bool _idleStarted;
    private int _idleAnim;
    /// <summary>
    /// Delay left before super idle gives way to run; it is positive only while the exit animation
    /// plays.
    /// </summary>
    private float _stopIdleTime;
    private bool _crawlAnim;
    private bool _triggerL;
    private bool _triggerR;
    /// <summary>
    /// Above 0 while counting down, 0 when a spawn is pending, -1 once spawned.
    /// </summary>
    private float _runTimeEffect;

    [Serializable]
    public delegate void UPDATOR(float t, float dt);
}
