/*
 * Makes a grounded Slybot shoot a beam toward a target through a sequence of boolean flags: it
 * waits for the enter clip to finish, aims by blending three idle clips, shoots, then waits for
 * the exit clip and returns to CommandState. Each Update zeroes the speed, calls Fall, and
 * advances _timer by raw dt, which is reset to 0 when shooting starts and again when exiting
 * starts. SetTargetPosition is read only once, when aiming is set up.
 */
using UnityEngine;

public class SlybotShootBeamState : EnemyState
{
    /// <summary>
    /// Not reset by Enter, so the last value passed to SetTargetPosition is the one used.
    /// </summary>
    private Vector3 _targetPosition;
    private float _timer;
    private bool _hasShot;
    private float _bulletDiedTimestamp;
    private bool _bulletDied;
    private bool _isExiting;
    private bool _isShooting;
    private bool _isAimingSetup;
    private bool _isAiming;
    private float _upRatio;
    private float _aimingStartTimestamp;

    public SlybotShootBeamState(Slybot enemy)
        : base(enemy)
    { }

    public override EnemyStateID GetStateID()
    {
        return EnemyStateID.ShootBeamState;
    }

    public void SetTargetPosition(Vector3 p)
    {
        _targetPosition = p;
    }

    public override void Enter(float t, float dt, EnemyStateID oldStateID)
    {
        _timer = 0;

        _hasShot = false;

        _bulletDied = false;

        _isExiting = false;

        _isShooting = false;

        _isAimingSetup = false;

        _isAiming = false;

        _upRatio = 0f;

        // Narrows the collision box for the shooting pose.
        _enemy.blendInAnimPlusRedirect("enter_shoot", "shoot_idle", 0.3f, 0.0f);

        _enemy._targetCollisionMin.x = -0.4f;
        _enemy._targetCollisionMin.y = 0f;
        _enemy._targetCollisionMax.x = 0.4f;
        _enemy._targetCollisionMax.y = 2.7f;
    }

    public override void Exit(float t, float dt, EnemyStateID newStateID)
    {
    }

    public override void Update(float t, float dt)
    {
        _enemy._speed = Vector3.zero;

        _timer += dt;

        // Light position.
        Vector3 lightPos = _enemy._lightCone.transform.position + _enemy._lightCone.transform.right * 0.2f;

        // In shoot state, slybot falls still.
        _enemy.Fall(19.6f, 9.8f);

        // Flags are checked from last stage to first, so a later stage always takes precedence.
        if (_isExiting)
        {
            if (!_enemy.animation.IsPlaying("exite_shoot"))
            {
                // Reset to command, levitate back.
                _enemy.SetState(EnemyStateID.CommandState);
            }
        }
        else if (_isShooting)
        {
            // _hasShot is set once _timer passes 0.5, and the bullet is marked dead on the same
            // frame. The exit therefore begins about 1.5 seconds after shooting starts.
            if (_timer > 0.5f && !_hasShot)
            {
                _hasShot = true;

                _bulletDied = false;
            }

            if (_hasShot)
            {
                if (!_bulletDied)
                {
                    _bulletDied = true;

                    _bulletDiedTimestamp = _timer;
                }
            }

            if (_bulletDied && _timer > _bulletDiedTimestamp + 1f)
            {
                _timer = 0;

                _isExiting = true;

                _enemy.blendInAnimPlusRedirect("exite_shoot", "idle_high", 0.3f, 0.0f);
            }
        }
        else if (_isAiming)
        {
            AnimationState leftAnim = _enemy.animation["shoot_up_idle"];
            AnimationState middleAnim = _enemy.animation["shoot_idle"];
            AnimationState rightAnim = _enemy.animation["shoot_down_idle"];

            if (!_isAimingSetup)
            {
                _isAimingSetup = true;

                // Calculate light cone.
                Vector3 dir = _targetPosition - lightPos;
                Vector3 normDir = dir.normalized;
                // Scales the vertical part of the aim direction by 1.5 and clamps it to [-1, 1]. A
                // target 30 degrees above the light gives 0.5 * 1.5 = 0.75.
                _upRatio = Mathf.Clamp(Vector3.Dot(Vector3.up, normDir) * 1.5f, -1, 1);

                // The redirect is disabled once aiming begins.
                _enemy._redirect.enable = false;

                // All three clips restart at 0, so the blended poses stay in step.
                leftAnim.time = rightAnim.time = middleAnim.time = 0.0f;

                // Store.
                _aimingStartTimestamp = _timer;
            }
            else
            {
                // Yep, blend in 1/4 second.
                float trans = Mathf.Clamp01((_timer - _aimingStartTimestamp) / 0.25f);

                // Intermediate (0,2,4) across, (0, 1) up, (2, 3) down.
                float upValue = Mathf.Clamp01(_upRatio);
                // For any ratio in [-1, 1] the three values add up to 1. A ratio of 0.75 gives up
                // 0.75, mid 0.25 and down 0.
                float midValue = Mathf.Clamp01(1.0f - Mathf.Abs(_upRatio));
                float downValue = Mathf.Clamp01(-_upRatio);

                // float.Epsilon guards against division by zero, and with the values summing to 1
                // this factor is about 1.
                float normalize = 1f / (upValue + midValue + downValue + float.Epsilon);

                leftAnim.enabled = middleAnim.enabled = rightAnim.enabled = true;

                leftAnim.weight = upValue * normalize * trans;
                // The middle clip takes whatever weight the fading others leave, so the weights
                // always total 1. With ratio 0.75 and trans 0.5, the up clip gets 0.375, the
                // middle 0.625 and the down clip 0.
                middleAnim.weight = midValue * normalize * trans + 1f - (upValue + midValue + downValue) * normalize * trans;
                rightAnim.weight = downValue * normalize * trans;

                // The slow blending.
                if (_timer - _aimingStartTimestamp > 1f)
                {
                    // Shooting starts one second after aiming began, after the 0.25-second blend
                    // has finished.
                    _isShooting = true;

                    _timer = 0f;
                }
            }
        }
        else
        {
            // Wait until initial animation is finished.
            if (!_enemy.animation.IsPlaying("enter_shoot"))
            {
                _isAiming = true;
            }
        }
    }
}
