/*
 * Walks a Slybot along the ground toward a walk command's target x, handling landing, turning and
 * slope animations. Enter decides how much of the previous command's motion to keep. Update zeroes
 * the speed and applies falling; once the enemy is on the ground with no landing wait left, it
 * turns toward the target and calls Walk with 2.5 in the facing direction, swapping walk clips on
 * slopes. It reports FAILED after 5 seconds of falling, after 30 seconds in total, or when the
 * enemy moves less than one unit in a 5-second window. It reports DONE when this frame's step
 * would reach the target x, or FAILED if the height gap is then over 2.
 */
using System;
using UnityEngine;

public class SlybotWalkAction : EnemyAction
{
    private Slybot _enemy;
    private EnemyWalkCommand _command;
    private float _actionStartTimer;
    private bool _startedWalking;
    private bool _wasInAir;
    private float _fallTimer;
    private float _waitTime;
    private bool _isMoving;
    private Vector3 _landingWalkOffset;
    private float _stayTooLongTimer;
    private Vector3 _stayTooLongPosition;
    private bool _inSlopeUp;
    private bool _inSlopeDown;

    public SlybotWalkAction(Slybot enemy)
    {
        this._enemy = enemy;
    }

    public override EnemyCommand.ID GetCommandID()
    {
        return EnemyCommand.ID.WALK;
    }

    public override void SetCommand(EnemyCommand command)
    {
        this._command = (EnemyWalkCommand)command;
    }

    public override void Enter(float t, float dt, EnemyCommand oldCommand)
    {
        this._actionStartTimer = 0f;
        this._startedWalking = false;
        this._fallTimer = 0f;
        this._wasInAir = false;
        this._waitTime = 0f;
        this._isMoving = false;
        this._stayTooLongPosition = this._enemy._aabb._position;
        this._stayTooLongTimer = 0f;
        this._enemy._collision._ongroundState = this._enemy._onGround;
        this._inSlopeUp = false;
        this._inSlopeDown = false;
        // After no command or a teleport there is no motion to carry over, so the redirect, speed
        // and fall speed are cleared; after another walk, everything is kept.
        if (oldCommand == null || oldCommand.GetID() == EnemyCommand.ID.TELEPORT)
        {
            this._enemy._redirect.enable = false;
            this._enemy._speed = Vector3.zero;
            this._enemy._fallSpeed = 0f;
            return;
        }
        if (oldCommand.GetID() == EnemyCommand.ID.WALK)
        {
            return;
        }
        // Coming out of a jump's landing clip, this redirects the clip into walk and marks walking
        // as started, so Update does not crossfade to walk again.
        if (oldCommand.GetID() == EnemyCommand.ID.JUMP && this._enemy._animation.IsPlaying("landing"))
        {
            this._enemy._redirect = new EntityBase.AnimRedirect("landing", "walk", 0f, 0f, 0.533333361f);
            this._startedWalking = true;
            return;
        }
    }

    public override void Exit(float t, float dt, EnemyCommand newCommand)
    {
    }

    public override EnemyAction.Status Update(float t, float dt)
    {
        // Speed starts from zero each frame, so the enemy only moves on frames where something
        // below sets it.
        this._enemy._speed = Vector3.zero;
        this._enemy.Fall(19.6f, 9.8f);
        if (this._enemy._onGround)
        {
            if (this._waitTime > 0f)
            {
                this._waitTime -= dt * MM.Get._enemyManager.GetMusicMod;
            }
            else if (this._wasInAir)
            {
                this._wasInAir = false;
                this._enemy.blendInAnimPlusRedirect("landing", "walk", 0f, 0f);
                // Walking waits until this landing time runs out.
                this._waitTime = this._enemy._animation["landing"].length * this._enemy._animation["landing"].speed;
                this._enemy._collision._ongroundState = true;
                this._stayTooLongPosition = this._enemy._aabb._position;
                this._enemy._isLanding = true;
                this._fallTimer = 0f;
            }
            if (this._waitTime <= 0f)
            {
                this._enemy._isLanding = false;
                Vector3 diff = this._command._target - this._enemy._aabb._position;
                // Mathf.Sign returns 1 for 0, so a target at the same x counts as lying to the
                // right.
                float side = Mathf.Sign(diff.x);
                if (this._enemy._direction != side)
                {
                    if (!this._enemy._isTurning)
                    {
                        this._enemy.Turn(Slybot.TurnStyle.WALKING);
                    }
                }
                else if (!this._startedWalking)
                {
                    this._startedWalking = true;
                    this._isMoving = true;
                    if (!this._enemy._animation.IsPlaying("walk"))
                    {
                        this._enemy.CrossFadeAnim("walk", 0.3f);
                    }
                }
                if (this._enemy._direction == side)
                {
                    this._isMoving = true;
                }
                if (this._isMoving)
                {
                    this._enemy._targetCollisionMin.x = -0.4f;
                    this._enemy._targetCollisionMin.y = 0f;
                    this._enemy._targetCollisionMax.x = 0.4f;
                    this._enemy._targetCollisionMax.y = 1.9f;
                    this._enemy.Walk(this._enemy._direction * 2.5f, true);
                    float sideFloor = this._enemy._collision.GetFloorNormal().x;
                    float nextSlope = 0f;
                    RaycastHit rch;
                    if (Physics.Raycast(this._enemy._aabb._position + Vector3.right * this._enemy._direction * 0.9f, Vector3.down, out rch, this._enemy._aabb._extents.y + 0.5f, this._enemy._collision._mask))
                    {
                        nextSlope = rch.normal.x;
                    }
                    // A floor normal whose x tilts the same way as the walk means the ground under
                    // the enemy descends; a normal from the ray 0.9 units ahead that tilts against
                    // the walk means a climb ahead. Tilts of 0.2 or less count as flat, and so
                    // does a missed ray.
                    bool slopeDown = Mathf.Abs(sideFloor) > 0.2f && Mathf.Sign(this._enemy._direction) == Mathf.Sign(sideFloor);
                    bool slopeUp = Mathf.Abs(nextSlope) > 0.2f && Mathf.Sign(this._enemy._direction) != Mathf.Sign(nextSlope);
                    if (slopeDown && !this._inSlopeDown)
                    {
                        this._inSlopeDown = true;
                        // Slope clips are crossfaded starting at the outgoing clip's time, so the
                        // stride stays in phase.
                        this._enemy.CrossFadeAnim("walk_down", 0.5f, this._enemy._animation["walk"].time);
                    }
                    else if (!slopeDown && this._inSlopeDown)
                    {
                        this._inSlopeDown = false;
                        this._enemy.CrossFadeAnim("walk", 0.5f, this._enemy._animation["walk_down"].time);
                    }
                    if (slopeUp && !this._inSlopeUp)
                    {
                        this._inSlopeUp = true;
                        this._enemy.CrossFadeAnim("walk_up", 0.5f, this._enemy._animation["walk"].time);
                    }
                    else if (!slopeUp && this._inSlopeUp)
                    {
                        this._inSlopeUp = false;
                        this._enemy.CrossFadeAnim("walk", 0.5f, this._enemy._animation["walk_up"].time);
                    }
                }
            }
        }
        if (this._enemy._animation.IsPlaying("landing") && !this._enemy._isTurning)
        {
            // Landing time is multiplied by 30 to get frames. Speed stays at 5.5 until frame 1, then
            // eases to 2.5 by frame 15.
            float animTime = this._enemy._animation["landing"].time * 30f;
            // The ease is squared: at frame 8 the factor is (7/14)^2 = 0.25, which gives a speed
            // of 4.75.
            float landingSpeed = Mathf.Pow(Mathf.Clamp01((animTime - 1f) / 14f), 2f);
            this._enemy._speed.x = this._enemy._direction * Mathf.Lerp(5.5f, 2.5f, landingSpeed);
        }
        if (!this._enemy._onGround)
        {
            // The fall and total timers use music-scaled time, so a slower music modifier
            // stretches these limits.
            this._fallTimer += dt * MM.Get._enemyManager.GetMusicMod;
            if (this._fallTimer > 5f)
            {
                Debug.LogWarning("Action WALK failed, fell too long.");
                return EnemyAction.Status.FAILED;
            }
        }
        else
        {
            this._fallTimer = 0f;
        }
        this._actionStartTimer += dt * MM.Get._enemyManager.GetMusicMod;
        if (this._actionStartTimer > 30f)
        {
            Debug.LogWarning("Action WALK failed, timed out.");
            return EnemyAction.Status.FAILED;
        }
        if (this._isMoving)
        {
            this._stayTooLongTimer += dt * MM.Get._enemyManager.GetMusicMod;
            if (this._stayTooLongTimer > 5f)
            {
                // Less than one unit of movement (squared distance below 1) over 5 seconds counts
                // as stuck; otherwise the window restarts from the current position.
                if ((this._stayTooLongPosition - this._enemy._aabb._position).sqrMagnitude < 1f)
                {
                    Debug.LogWarning("failed WALK. stayed in one place too long");
                    return EnemyAction.Status.FAILED;
                }
                this._stayTooLongPosition = this._enemy._aabb._position;
                this._stayTooLongTimer = 0f;
            }
        }
        Vector3 alternateTarget = this._command._target;
        EnemyCommand nextCommand = this._enemy._commandState.GetNextCommand();
        // If the next queued walk heads opposite to the current facing, the enemy stops short.
        // Example: start x = 0, target x = 10 and scale 1 give a stopping point at x = 8.
        if (nextCommand.GetID() == EnemyCommand.ID.WALK)
        {
            EnemyWalkCommand nextWalkCommand = (EnemyWalkCommand)nextCommand;
            float nextWalkDirection = Mathf.Sign(nextWalkCommand._target.x - nextWalkCommand._start.x);
            if (nextWalkDirection != this._enemy._direction)
            {
                Vector3 dirFromTarget = this._command._start - alternateTarget;
                alternateTarget += dirFromTarget.normalized * Mathf.Min(2f * this._enemy._scale, dirFromTarget.magnitude);
            }
        }
        Vector3 travelDelta = this._enemy._speed * dt;
        // u is the fraction of this frame's step needed to reach the stopping x, (target.x -
        // position.x) / step x. Example: at x = 7.96 moving 2.5 with dt 0.02, the step is 0.05, so
        // u = 0.8 and the speed is cut to 2.0 to land exactly on the target. A zero step makes u
        // equal 0 at the target and huge elsewhere.
        float u = Vector3.Dot(Vector3.left, this._enemy._aabb._position - alternateTarget) / (Vector3.Dot(Vector3.right, travelDelta) + float.Epsilon);
        if (u >= 0f && u <= 1f)
        {
            this._enemy._speed *= u;
            // Reaching the target x while more than 2 units above or below the target counts as a
            // failure.
            if (Mathf.Abs(this._command._target.y - this._enemy._aabb._position.y) > 2f)
            {
                return EnemyAction.Status.FAILED;
            }
            return EnemyAction.Status.DONE;
        }
        return EnemyAction.Status.PENDING;
    }
}
