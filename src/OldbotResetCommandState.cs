/*
 * Runs the Oldbot's reset sequence as a five-phase machine: it folds in while sliding under its
 * hip, waits hidden, reappears at the next command's pose and folds out, falls, then lands and
 * returns to CommandState. Enter arms the first phase, and each Update advances at most one phase,
 * on a fold value, a timer or ground contact. Collisions are ignored from Enter until the fold-out
 * completes, and Exit restores them in any case. The wait and land timers shrink at a rate scaled
 * by the enemy manager's music modifier.
 */
using UnityEngine;

public class OldbotResetCommandState : EnemyState
{
    private Oldbot _oldbot = null;

    private float _timer = 0.0f;

    /// <summary>
    /// Phases are declared in playback order, and CanCancel compares them with &gt;=, so reordering
    /// them changes which phases allow cancelling.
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

    /// <summary>
    /// Offset from the collision box position to the hip bone. Enter captures it and foldIn uses it
    /// up to slide the box horizontally under the hip.
    /// </summary>
    private Vector3 _hipDelta = Vector3.zero;

    private bool _hasTurnedLampOn = false;

    public OldbotResetCommandState(Oldbot enemy)
        : base(enemy)
    {
        _oldbot = enemy;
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

        _oldbot._foldBehavior.Fold();

        MM.Get._audioManager.PlaySound(_oldbot._audioFoldIn, false, _oldbot._graphics);

        _hipDelta = _oldbot._hip.position - _oldbot._aabb._position;
    }

    public override void Exit(float t, float dt, EnemyStateID newStateID)
    {
        _enemy._ignoreCollisions = false;
    }

    public override void Update(float t, float dt)
    {
        if (_state == State.foldIn)
        {
            // Moves horizontal speed toward zero by at most 5 per second. With speed.x 2 and dt
            // 0.1 the range is [1.5, 2.5], so 0 clamps to 1.5.
            _enemy._speed.x = Mathf.Clamp(0f, _enemy._speed.x - dt * 5f, _enemy._speed.x + dt * 5f);
            _enemy._speed.y -= 120f * dt;
            _enemy._speed.y = Mathf.Max(_enemy._speed.y, -5f);

            // Steps at most 12*dt along the remaining hip offset, so an offset of 0.5 with dt 0.02
            // gives a 0.24 step. Only the x part moves the box, and an offset that is used up
            // gives a zero step.
            Vector3 c = _hipDelta.normalized * Mathf.Min(_hipDelta.magnitude, dt * 12f); ;
            _hipDelta -= c;
            _enemy._aabb._position.x += c.x;

            if (_oldbot._foldBehavior.GetT() == 0f)
            {
                _oldbot.SetVisible(false);

                _timer = Random.Range(1.5f, 2.5f);

                // While hidden, the transform is parked at z 123 until the wait ends.
                _oldbot.transform.position = Vector3.forward * 123f;

                _state = State.wait;
            }
        }
        else if (_state == State.wait)
        {
            _timer -= dt * MM.Get._enemyManager.GetMusicMod;

            if (_timer <= 0f)
            {
                _oldbot.SetVisible(true);

                // The index advances before positioning, so the robot reappears at the command
                // after the one it left.
                _oldbot._commandState.SetIndex(_oldbot._commandState.GetIndex() + 1);
                _oldbot.PositionAndOrientAccordingToCommand(_oldbot._commandState.GetCurrentCommand(), false);

                _oldbot._speed = Vector3.zero;

                _enemy.SetLightConeActive(false);

                _oldbot._foldBehavior.FoldOut();

                _state = State.foldOut;

                MM.Get._audioManager.PlaySound(_oldbot._audioFoldOut, false, _oldbot._graphics);
            }
        }
        else if (_state == State.foldOut)
        {
            // Collisions come back only here, so that the fall can reach the ground.
            if (_oldbot._foldBehavior.GetT() == 1f)
            {
                _state = State.fall;
                
                _oldbot.PlayAnim("fall_beam");
                
                _enemy._ignoreCollisions = false;
            }
        }
        else if (_state == State.fall)
        {
            _enemy._speed = Vector3.zero;
            
            _enemy.Fall(19.6f, 9.8f);

            if (_oldbot._onGround)
            {
                _oldbot.blendInAnimPlusRedirect("teleport_landing", "idle", 0.1f, 0.0f);

                // The land phase lasts one length of the landing clip, counted down at the
                // music-scaled rate.
                _timer = _oldbot._animation["teleport_landing"].length; 

                _oldbot._collision._ongroundState = true;

                _state = State.land;

                GameObject impactEffect = (GameObject)Object.Instantiate(_oldbot._landEffect);

                impactEffect.transform.position = _oldbot.transform.position;

                _hasTurnedLampOn = false;

                MM.Get._audioManager.PlaySound(_oldbot._landTeleportSound, false, _oldbot._graphics);
            }
        }
        else if (_state == State.land)
        {
            if (!_hasTurnedLampOn)
            {
                float localTime = _oldbot._animation["teleport_landing"].time;
                // The flag keeps the light cone from being switched on more than once per landing.
                if (localTime >= 4.766667f)
                {
                    _enemy.SetLightConeActive(true);

                    _hasTurnedLampOn = true;
                }
            }

            _timer -= dt * MM.Get._enemyManager.GetMusicMod;
            if (_timer <= 0f)
            {
                _oldbot.SetState(EnemyStateID.CommandState);
            }
        }
    }

    public bool CanCancel()
    {
        // True from fall onward, because fall and land come after foldOut in the enum.
        return _state >= State.fall;
    }
}
