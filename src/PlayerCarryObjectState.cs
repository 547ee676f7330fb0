/*
 * Player state for carrying an object. It switches between idle and run sub-updates through the
 * updator delegate, which enter sets and the sub-updates swap. Each update resets animation speeds
 * and leaves for OnGround once nothing is carried. Otherwise it sets the carry collision box, runs
 * the current sub-update, and then checks in turn for a jump, for lost ground, and for a beam
 * lifting the player. Throwing on INTERACT waits until _liftDelay is zero or less, and enter
 * raises it to at least 0.05 after landing or 0.35 after lifting.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerCarryObjectState : PlayerState {
    private PlayerCarryObjectState.UPDATOR updator;

    public PlayerCarryObjectState(PlayerBase playerBase)
      : base(playerBase) {
    }

    public PlayerCarryObjectState() {
    }

    public override void update(float t, float dt) {
        this._base._animation["box_lift"].speed = 1f;
        this._base._animation["box_landing_still"].speed = 1f;
        this._base._animation["temp_box_idle"].speed = 1f;
        this._base._animation["box_idle_up"].speed = 1f;
        this._base._animation["box_idle_down"].speed = 1f;
        this._base._animation["box_idle"].speed = 1f;
        this._base._animation["box_walk_down"].speed = 2f;
        this._base._animation["box_walk_up"].speed = 2f;
        this._base._animation["box_walk"].speed = 2f;
        this._base._animation["temp_box_walk"].speed = 2f;
        // Once the carried object is gone, the state returns to OnGround without running the
        // sub-update.
        if (this._base._carriedObject == null) {
            this._base.setState(PlayerStateID.OnGround);
        }
        else {
            // The box is reset every frame before the sub-update, so updateRun's slope scaling
            // does not compound across frames.
            this._base._targetCollisionMin = new Vector3(-0.4f, 0.0f, 0.0f);
            this._base._targetCollisionMax = new Vector3(0.4f, 1.5f, 0.0f);
            this.updator(t, dt);
            // Vertical speed stays 0 while carrying. A jump sets 0.8 of the normal jump speed and
            // switches to InAir.
            this._base._speed.y = 0.0f;
            if (this._base.GetInput().GetButtonDown(InputLayout.Button.JUMP)) {
                this._base._speed.y = this._base.INTERNAL_JUMP_SPEED * 0.8f;
                this._base.setState(PlayerStateID.InAir);
                this._base.blendInAnimPlusRedirect("box_enter_jump", "box_jump_loop", 0.1f, 0.1f);
                this._base._sound.Play(PlayerSound.Action.JUMP, false, true);
                return;
            }
            else if (this._base._collision.GetVerticalCollision() <= 0f) {
                Vector3 position = this._base._aabb._position;
                this._base._aabb._position -= new Vector3(0.0f, 0.2f, 0.0f);
                bool mustFall = this._base._collision.CheckNarrowHole();
                if (!mustFall && this._base._collide)
                    this._base._collision.WorldCollision();
                if (mustFall || this._base._collision.GetVerticalCollision() <= 0f) {
                    this._base._aabb._position = position;
                    this._base.setState(PlayerStateID.InAir);
                    this._base.CrossFadeAnim("box_fall_loop", 0.1f);
                    return;
                }
            }
            // A beam lifts the player only when BeamEffect is set. A normal beam is ignored while
            // crouching, but a burst beam lifts even a crouching player.
            if ((this._base._currentBeam == null && this._base._currentBurstBeam == null) || !this._base.BeamEffect)
                return;
            if ((!this._base.IsCrouching() || this._base._currentBurstBeam != null)) {
                this._base.setState(PlayerStateID.InAir);
                this._base.CrossFadeAnim("float", 0.1f);
            }
        }
    }

    public override void enter(float t, float dt, PlayerStateID oldState) {
        // Every entry into this state starts in idle, whatever sub-update ran before.
        this.updator = new PlayerCarryObjectState.UPDATOR(this.updateIdle);
        if (oldState == PlayerStateID.InAir) {
            // Landing enforces a minimum lift delay of 0.05, and lifting from the ground a minimum
            // of 0.35. A larger existing delay is kept in both cases.
            if ((double) this._base._liftDelay < 0.0500000007450581)
                this._base._liftDelay = 0.05f;
            this._base.blendInAnimPlusRedirect("box_landing_still", "temp_box_idle", 0.1f, 0.1f);
        }
        else {
            this._base.blendInAnimPlusRedirect("box_lift", "temp_box_idle", 0.1f, 0.1f);
            if ((double) this._base._liftDelay >= 0.349999994039536)
                return;
            this._base._liftDelay = 0.35f;
        }
    }

    public override void exit(float t, float dt, PlayerStateID newState) {
    }

    private void updateIdle(float t, float dt) {
        this._base._isWalking = false;
        this._base._isRunning = false;
        if (this._base._liftDelay <= 0f) {
            if (this._base.GetInput().GetButtonDown(InputLayout.Button.INTERACT)) {
                this._base.ThrowCarriedObject(Vector3.one);
                this._base.setState(PlayerStateID.OnGround);
                return;
            }
            else if ((double) Mathf.Abs(this._base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL)) > 0.5) {
                this.updator = new PlayerCarryObjectState.UPDATOR(this.updateRun);
                this._base.CrossFadeAnim("temp_box_walk", 0.1f);
            }
        }
        // Mathf.Clamp(value, min, max) clamps 0 into the range speed ± 18·dt, so speed eases
        // toward zero by at most 18 per second. For example, speed 3 with dt 0.1 becomes 1.2.
        this._base._speed.x = Mathf.Clamp(0.0f, this._base._speed.x - 18f * dt, this._base._speed.x + 18f * dt);
        // Horizontal speed is cut to 0 when its sign is opposite to the horizontal collision's.
        if ((double) this._base._collision.GetHorizontalCollision() * (double) this._base._speed.x < 0.0)
            this._base._speed.x = 0.0f;
        this._base.setGroundAngle(this._base.getGroundRotation(false).eulerAngles.x);
    }

    private void updateRun(float t, float dt) {
        float axis = this._base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL);
        // Input between -0.3 and 0.3 keeps the previous facing.
        if ((double) axis > 0.300000011920929)
            this._base._dir = 1f;
        if ((double) axis < -0.300000011920929)
            this._base._dir = -1f;
        this._base._targetRot = Quaternion.AngleAxis(this._base._dir * 90f, Vector3.up);
        if (this._base._liftDelay <= 0f && this._base.GetInput().GetButtonDown(InputLayout.Button.INTERACT)) {
            this._base.ThrowCarriedObject(Vector3.one);
            this._base.setState(PlayerStateID.OnGround);
            return;
        }
        else if ((double) Mathf.Abs(this._base.GetInput().GetAxis(InputLayout.Axis.HORIZONTAL)) < 0.300000011920929) {
            this.updator = new PlayerCarryObjectState.UPDATOR(this.updateIdle);
            this._base.CrossFadeAnim("temp_box_idle", 0.2f);
        }
        else {
            // Speed moves toward the carry walk speed in the facing direction by at most 20 per
            // second.
            this._base._speed.x = Mathf.Clamp(PlayerBase.PLAYER_CARRY_WALK_SPEED * this._base._dir, this._base._speed.x - 20f * dt, this._base._speed.x + 20f * dt);
            if ((double) this._base._collision.GetHorizontalCollision() * (double) this._base._speed.x < 0.0)
                this._base._speed.x = 0.0f;
        }
        Quaternion groundRotation = this._base.getGroundRotation(false);
        // The ground angle is converted from degrees to radians, and the box width shrinks by its
        // cosine. For example, at 60 degrees the ±0.4 box becomes ±0.2.
        float slopeCos = Mathf.Cos((float) ((double) groundRotation.eulerAngles.x * 3.14159274101257 / 180.0));
        this._base._targetCollisionMin.x *= slopeCos;
        this._base._targetCollisionMax.x *= slopeCos;
        this._base.setGroundAngle(groundRotation.eulerAngles.x);
    }

    /// <summary>
    /// Signature shared by updateIdle and updateRun, which the updator field holds one of.
    /// </summary>
    public delegate void UPDATOR(float t, float dt);
}
