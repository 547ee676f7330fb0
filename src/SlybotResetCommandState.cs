/*
 * Runs the Slybot's reset sequence in five phases: it folds in while sliding under its hip, waits
 * hidden, reappears at the next command's pose and folds out, falls, then lands and returns to
 * CommandState. Enter arms the first phase and clears the lamp flag, and each Update advances at
 * most one phase. Collisions are ignored from Enter until the fold-out completes, and Exit
 * restores them. The wait timer counts down and the land timer counts up, both scaled by the music
 * modifier.
 */
using UnityEngine;

public class SlybotResetCommandState : EnemyState
{
    private Slybot _slybot = null;

    private float _timer = 0.0f;

    /// <summary>
    /// CanCancel relies on this declaration order through its &gt;= comparison.
    /// </summary>
    enum State
    {
        foldIn,
        wait,
        foldOut,
        fall,
        land
    }

    private State _state = State.foldIn;

    private bool _hasTurnedLampOn = false;

    private Vector3 _hipDelta = Vector3.zero;

    public SlybotResetCommandState(Slybot enemy) 
        : base(enemy)
    {
        _slybot = enemy;
    }

    public override EnemyStateID GetStateID()
    {
        return EnemyStateID.ResetState;
    }

    public override void Enter(float t, float dt, EnemyStateID oldStateID)
    {
        _state = State.foldIn;

        _enemy._ignoreCollisions = true;

        _enemy.SetLightConeActive(false);

        _slybot._foldBehavior.Fold();

        _hasTurnedLampOn = false;

        MM.Get._audioManager.PlaySound(_slybot._audioFoldIn, false, _slybot._graphics);

        _hipDelta = _slybot._hip.position - _slybot._aabb._position;
    }

    public override void Exit(float t, float dt, EnemyStateID newStateID)
    {
        _enemy._ignoreCollisions = false;
    }

    public override void Update(float t, float dt)
    {
        if (_state == State.foldIn)
        {
            // Moves horizontal speed toward zero by at most 5 per second. With speed.x -1 and dt
            // 0.1 the range is [-1.5, -0.5], so 0 clamps to -0.5.
            _enemy._speed.x = Mathf.Clamp(0f, _enemy._speed.x - dt * 5f, _enemy._speed.x + dt * 5f);
            _enemy._speed.y -= 120f * dt;
            _enemy._speed.y = Mathf.Max(_enemy._speed.y, -5f);

            // Each step covers at most 12*dt of the offset between hip and box, and only its x
            // part moves the box. Once the offset is used up, the step is zero.
            Vector3 c = _hipDelta.normalized * Mathf.Min(_hipDelta.magnitude, dt * 12f); ;
            _hipDelta -= c;
            _enemy._aabb._position.x += c.x;

            // Hiding and parking the transform at z 123 wait for the fold to report exactly 0.
            if (_slybot._foldBehavior.GetT() == 0f)
            {
                _slybot.SetVisible(false);

                _timer = Random.Range(1.5f, 2.5f);

                _slybot.transform.position = Vector3.forward * 123f;

                _state = State.wait;
            }
        }
        else if (_state == State.wait)
        {
            _timer -= dt * MM.Get._enemyManager.GetMusicMod;

            if (_timer <= 0f)
            {
                _slybot.SetVisible(true);

                // The index advances first, so the Slybot reappears at the command after the one
                // it left.
                _slybot._commandState.SetIndex(_slybot._commandState.GetIndex() + 1);
                _slybot.PositionAndOrientAccordingToCommand(_slybot._commandState.GetCurrentCommand(), false);

                _slybot._speed = Vector3.zero;

                _slybot._foldBehavior.FoldOut();

                _state = State.foldOut;

                MM.Get._audioManager.PlaySound(_slybot._audioFoldOut, false, _slybot._graphics);
            }
        }
        else if (_state == State.foldOut)
        {
            if (_slybot._foldBehavior.GetT() == 1f)
            {
                _state = State.fall;

                _slybot.PlayAnim("fall_far_loop");

                // Collisions return only once the fold-out reaches exactly 1.
                _enemy._ignoreCollisions = false;
            }
        }
        else if (_state == State.fall)
        {
            _enemy._speed = Vector3.zero;

            _enemy.Fall(19.6f, 9.8f);

            if (_slybot._onGround)
            {
                _slybot.blendInAnimPlusRedirect("landing_teleport", "walk", 0.1f, 0.3f);
                
                // The land phase counts up from 0 to the landing clip's length, so CommandState
                // begins one clip length after touchdown at the music-scaled rate.
                _timer = 0f;
                
                _slybot._collision._ongroundState = true;
                
                _state = State.land;

                GameObject impactEffect = (GameObject)Object.Instantiate(_slybot._landEffect);

                impactEffect.transform.position = _slybot.transform.position;

                MM.Get._audioManager.PlaySound(_slybot._audioTeleportLand, false, _slybot._graphics);
            }
        }
        else if (_state == State.land)
        {
            if (!_hasTurnedLampOn)
            {
                float localTime = _slybot._animation["landing_teleport"].time;
                // The lamp turns on once, when the landing clip passes this time.
                if (localTime >= 2.8666666f)
                {
                    _enemy.SetLightConeActive(true);

                    _hasTurnedLampOn = true;

                    // The loop is stored on the Slybot, and SlybotInAirState.Enter stops it.
                    _slybot._audioObjectLightIdle = MM.Get._audioManager.PlaySound(_slybot._audioLightIdle, true, _slybot._lightCone.transform);
                }
            }

            _timer += dt * MM.Get._enemyManager.GetMusicMod;

            if (_timer >= _slybot._animation["landing_teleport"].length)
            {
                _slybot.SetState(EnemyStateID.CommandState);
            }
        }
    }

    public bool CanCancel()
    {
        // True once the fall or land phase is reached.
        return _state >= State.fall;
    }
}
