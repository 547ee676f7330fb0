/*
 * Makes a Slybot aim and fire a set number of shots for a shoot command. Enter blends the up,
 * front and down aim poses from the previous shoot command's look toward the new one, or snaps
 * straight to it. Update first turns the enemy if the command faces the other way and then
 * advances the blend. Once the blend is complete, it fires a bullet every _shootFrequency until
 * the shot count runs out and returns DONE at the next interval. The look sounds start with the
 * blend and stop when it finishes or when Exit runs.
 */
using System;
using UnityEngine;

public class SlybotShootAction : EnemyAction
{
    private Slybot _enemy;
    private EnemyShootCommand _command;
    private bool _hasTurned;
    /// <summary>
    /// Blend distance between the start and target weights; the blend lasts 0.45 seconds per unit
    /// of this distance at a music modifier of 1.
    /// </summary>
    private float _fadeTime;
    /// <summary>
    /// Blend progress from 0 to 1; shooting waits until it reaches 1.
    /// </summary>
    private float _animationWeightTime;
    private float _animationStartWeight;
    private float _animationTargetWeight;
    private AnimationState _animationAimUp;
    private AnimationState _animationAimFront;
    private AnimationState _animationAimDown;
    private float _shootTimer;
    private int _shootCount;
    private Transform _shootTransform;

    public SlybotShootAction(Slybot enemy)
    {
        this._enemy = enemy;
        // Bullets are spawned from this head bone and aimed along its forward direction.
        this._shootTransform = this._enemy.transform.FindChild("_Fold/_Graphics/Slybot_Root/Slybot_Hips/Slybot_Spine/Slybot_Spine1/Slybot_Spine2/Slybot_Neck/Slybot_Head");
    }

    public override EnemyCommand.ID GetCommandID()
    {
        return EnemyCommand.ID.SHOOT;
    }

    public override void SetCommand(EnemyCommand command)
    {
        this._command = (EnemyShootCommand)command;
    }

    public override void Enter(float t, float dt, EnemyCommand oldCommand)
    {
        this._enemy._speed = Vector3.zero;
        this._hasTurned = false;
        this._enemy._collision._ongroundState = this._enemy._onGround;
        this._animationWeightTime = 0f;
        this._shootTimer = 0f;
        this._shootCount = this._command._numberOfShots;
        this._fadeTime = 0f;
        this._animationStartWeight = 0f;
        if (oldCommand != null && oldCommand.GetID() == EnemyCommand.ID.SHOOT)
        {
            EnemyShootCommand stuu = (EnemyShootCommand)oldCommand;
            if (stuu._direction == this._command._direction)
            {
                // Same facing: blends from the old look weight to the new one. For example, going
                // from 1 to -1 gives a fade of 2, which takes 0.9 seconds.
                this._fadeTime = Mathf.Abs((float)this._command._lookDirection - (float)stuu._lookDirection);
                this._animationTargetWeight = (float)this._command._lookDirection;
            }
            else
            {
                // Facing changes: blends back to 0 first, because Update turns the enemy once this
                // blend ends.
                this._fadeTime = Mathf.Abs(0f - (float)stuu._lookDirection);
                this._animationTargetWeight = 0f;
            }
            this._animationStartWeight = (float)stuu._lookDirection;
        }
        else
        {
            this._fadeTime = 0f;
            this._animationTargetWeight = this._animationStartWeight = (float)this._command._lookDirection;
            // No previous shoot: starts fully blended, which also skips the look start and stop
            // sounds, since those play only when the previous progress is 0 or crosses 1.
            this._animationWeightTime = 1f;
        }
        this._enemy._targetCollisionMin.x = -0.5f;
        this._enemy._targetCollisionMin.y = 0f;
        this._enemy._targetCollisionMax.x = 0.5f;
        this._enemy._targetCollisionMax.y = 1.4f;
        this._animationAimUp = this._enemy._animation["shoot_up_idle"];
        this._animationAimFront = this._enemy._animation["shoot_idle"];
        this._animationAimDown = this._enemy._animation["shoot_down_idle"];
        this._animationAimUp.enabled = (this._animationAimDown.enabled = (this._animationAimFront.enabled = true));
        this._animationAimUp.time = (this._animationAimDown.time = (this._animationAimFront.time = 0f));
        this._enemy.SetLightConeActive(false);
    }

    public override void Exit(float t, float dt, EnemyCommand newCommand)
    {
        // Stops the look loop if the action ends in the middle of a blend.
        AudioObject.Release(ref this._enemy._audioObjectLookLoop);
	}

    public override EnemyAction.Status Update(float t, float dt)
    {
        if (this._command._direction != this._enemy._direction)
        {
            // Turns only after the current blend completes, and resets the weights to 0 so the aim
            // stays neutral during the turn.
            if (!_hasTurned && _animationWeightTime >= 1.0f)
            {
                this._hasTurned = true;
                this._enemy.Turn(Slybot.TurnStyle.STANDING);
                this._animationTargetWeight = this._animationStartWeight = 0f;
                this._animationWeightTime = 0f;
                this._fadeTime = 0f;
            }
        }
        else if (this._hasTurned)
        {
            // Once the turn has finished, restarts the blend from 0 toward the command's look and
            // restarts the aim clips and the shot timer.
            if (!this._enemy._isTurning)
            {
                this._hasTurned = false;
                this._animationWeightTime = 0f;
                this._animationStartWeight = 0f;
                this._animationTargetWeight = (float)this._command._lookDirection;
                this._fadeTime = Mathf.Abs(this._animationTargetWeight - this._animationStartWeight);
                this._animationAimUp.enabled = (this._animationAimDown.enabled = (this._animationAimFront.enabled = true));
                this._animationAimUp.time = (this._animationAimDown.time = (this._animationAimFront.time = 0f));
                this._shootTimer = 0f;
            }
        }
        // The blend only advances while the enemy is not turning.
        if (!this._enemy._isTurning)
        {
            float oldAnimWeight = _animationWeightTime;
            if (this._fadeTime > 0f)
            {
                this._animationWeightTime += dt / (this._fadeTime * 0.45f) * MM.Get._enemyManager.GetMusicMod;
            }
            else
            {
                this._animationWeightTime = 1f;
            }
            float w = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(this._animationWeightTime));
            float ww = Mathf.Lerp(this._animationStartWeight, this._animationTargetWeight, w);
            // Positive blended values weight the up pose and negative ones the down pose; for
            // example, ww = 0.5 gives up 0.5, front 0.5 and down 0.
            this._animationAimUp.weight = Mathf.Clamp01(ww);
            this._animationAimFront.weight = Mathf.Clamp01(1f - Mathf.Abs(ww));
            this._animationAimDown.weight = Mathf.Clamp01(-ww);
            // The first step of a blend from 0 starts the look sounds; crossing 1 below plays the
            // stop sound and releases the loop.
            if (oldAnimWeight == 0f)
            {
                MM.Get._audioManager.PlaySound(this._enemy._audioLookStart, false, this._enemy._graphics.position);
                this._enemy._audioObjectLookLoop = MM.Get._audioManager.PlaySound(this._enemy._audioLookLoop, true, this._enemy._graphics.position);
            }
            if (oldAnimWeight < 1f && this._animationWeightTime >= 1f)
            {
                MM.Get._audioManager.PlaySound(this._enemy._audioLookStop, false, this._enemy._graphics.position);
                AudioObject.Release(ref this._enemy._audioObjectLookLoop);
            }
        }
        if (this._animationWeightTime >= 1f)
        {
            this._shootTimer += dt * MM.Get._enemyManager.GetMusicMod;
            // With _numberOfShots = 3, shots fire at the first three intervals and the fourth
            // returns DONE; with 0 shots, the first interval returns DONE.
            if (this._shootTimer > this._command._shootFrequency)
            {
                this._shootTimer = 0f;
                if (this._shootCount > 0)
                {
                    this._shootCount--;
                    MM.Get._audioManager.PlaySound(this._enemy._audioReload, false, this._enemy._graphics.position);
                    if (this._command._lookDirection == EnemyShootCommand.LookDirection.UP)
                    {
                        this._enemy._animation.Play("shoot_up_fire");
                    }
                    if (this._command._lookDirection == EnemyShootCommand.LookDirection.FRONT)
                    {
                        this._enemy._animation.Play("shoot_fire");
                    }
                    if (this._command._lookDirection == EnemyShootCommand.LookDirection.DOWN)
                    {
                        this._enemy._animation.Play("shoot_down_fire");
                    }
                    Vector3 shootDir = this._shootTransform.forward;
                    // Flattens the aim into the XY plane before normalizing, then spawns the
                    // bullet 0.35 units ahead of the head.
                    shootDir.z = 0f;
                    shootDir.Normalize();
                    BulletBase bb = BulletBuilder.Get.Create(this._command._bulletType, this._shootTransform.position + shootDir * 0.35f, shootDir);
                    bb._ignoreICB = this._enemy;
                    bb._ignoreICBTimer = 0.33f;
                }
                else
                {
                    return EnemyAction.Status.DONE;
                }
            }
        }
        return EnemyAction.Status.PENDING;
    }
}
