/*
 * A walking enemy that follows walk commands between two waypoints and turns around at each end.
 * It flinches when hurt and blends into a heavier walk while something presses on its box. On
 * death it hops, then bursts into ragdoll pieces that shrink away. A turn sets _isTurning and a
 * fallback timer, and ends in WalkTurnEndCallback, reached either from an animation event or from
 * Update; the direction flip waits for the next Update. _isCarrying is set by BoxbotBox.OnTouch
 * and cleared each FixedUpdate. Death runs Kill, then ReleaseRagdoll when its countdown ends, then
 * Destroy after a second countdown.
 */
using UnityEngine;

public class Boxbot : IntelligentEnemy
{
    public int _behaviorType = 0;
    public NavigationNode[] _waypoints;

    /// <summary>
    /// Seconds left before Update ends a turn itself in case the end-of-turn animation event does
    /// not arrive; zero means no turn is pending.
    /// </summary>
    private float _callbackFallbackTimer;
    /// <summary>
    /// Set when a turn finishes so that the next Update reverses _direction instead of the
    /// animation callback doing it.
    /// </summary>
    private bool _switchDirectionNextFrame;
    [HideInInspector]
    public Transform _hip;
    [HideInInspector]
    public float _hurtWeight;
    /// <summary>
    /// All rigid bodies under this object; those without a CollisionBehavior are ragdoll parts,
    /// kept inactive until ReleaseRagdoll.
    /// </summary>
    private Rigidbody[] _bodies;
    private bool _ragdoll;
    private bool _animateDeath;
    /// <summary>
    /// Countdown shared by both death phases: first until the ragdoll is released, then until the
    /// object is destroyed.
    /// </summary>
    private float _ragDollExplodeTime;
    /// <summary>
    /// Blend from 0 (plain walk and turn clips) to 1 (weighted variants), eased toward _isCarrying
    /// in Update.
    /// </summary>
    private float _weightFactor;
    [HideInInspector]
    public bool _isCarrying;

    public override void Start()
    {
        base.Start();

        _graphics = transform.FindChild("_Graphics");
        _animation = _graphics.GetComponent<Animation>();

        _targetCollisionMin = new Vector3(-0.9f, 0, 0);
        _targetCollisionMax = new Vector3(0.9f, 1.0f, 0);
        _collision.SetBounds(_targetCollisionMin, _targetCollisionMax);
        _collision._ongroundState = true;

        CollisionBehavior cb = GetComponent<CollisionBehavior>();
        cb.RegisterListner(this);
        cb._categoryFlag = CollisionBehavior.Category.damage;

        transform.rotation = Quaternion.identity;

        _callbackFallbackTimer = 0.0f;
        _hip = _graphics.Find("Slybot_Root/Slybot_Hips");

        _weightFactor = 0.0f;
        _isCarrying = false;

        SetStartupValues();

        _animation["walking"].wrapMode = WrapMode.Loop;
        _animation["walking_weight"].wrapMode = WrapMode.Loop;
        _animation["turn"].wrapMode = WrapMode.ClampForever;
        _animation["turn_weight"].wrapMode = WrapMode.ClampForever;
        _animation["hurt"].wrapMode = WrapMode.Once;
        // Visible clips sit on layer 1 and "hurt" on layer 2 above them, so a flinch overrides
        // walking while its weight lasts.
        _animation["walking"].layer = _animation["walking_weight"].layer = 1;
        _animation["turn"].layer = _animation["turn_weight"].layer = 1;
        _animation["hurt"].layer = 2;

        // "_walk" and "_turn" are layer-0 copies that only supply timing and weight; Update reads
        // them each frame and splits them across the plain and weighted clips on layer 1.
        _animation.AddClip(_animation["walking"].clip, "_walk");
        _animation.AddClip(_animation["turn"].clip, "_turn");
        _animation["_walk"].layer = _animation["_turn"].layer = 0;
        _animation["_walk"].wrapMode = WrapMode.Loop;
        _animation["_turn"].wrapMode = WrapMode.ClampForever;

        // An event on the last frame of "_turn" calls WalkTurnEndCallback.
        AnimationEvent ae = new AnimationEvent();
        ae.time = _animation["_turn"].length;
        ae.functionName = "WalkTurnEndCallback";
        _animation["_turn"].clip.AddEvent(ae);

        // Find ragdoll parts
        _bodies = transform.GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < _bodies.Length; ++i)
        {
            if (_bodies[i].GetComponent<CollisionBehavior>() == null)
                _bodies[i].gameObject.active = false;
        }

        // With a behaviour type set, the bot is placed at the start of its first command and put
        // on the floor before the command state runs.
        if (_behaviorType > 0)
        {
            PositionAndOrientAccordingToCommand(_commandState.GetCurrentCommand(), true);
            SetState(EnemyStateID.CommandState);
        }
    }

    private void SetAnimationTimes()
    {
        _animation["_walk"].speed = 1.0f * GetSpeedModifier();
        _animation["_turn"].speed = 1.0f * GetSpeedModifier();
        _animation["hurt"].speed = 1.0f * GetSpeedModifier();
    }

    protected override void SetupStates()
    {
        AddState(new EnemyCommandState(this));
    }

    protected override void SetupActions()
    {
        _commandState.SetupAction(new BoxbotWalkAction(this));
    }

    public override void SetVisible(bool b)
    {
        // SetActiveRecursively(true) also wakes the ragdoll parts, so they are switched off again.
        _graphics.gameObject.SetActiveRecursively(b);

        for (int i = 0; i < _bodies.Length; ++i)
        {
            if (_bodies[i].GetComponent<CollisionBehavior>() == null)
                _bodies[i].gameObject.active = false;
        }
    }

    /// <summary>
    /// Starts a turn unless one is running: horizontal motion stops, "_turn" restarts from its
    /// first frame, and the fallback timer is armed for the clip length plus 0.5 s, e.g. 1.5 s for
    /// a 1 s clip.
    /// </summary>
    public void Turn()
    {
        if (_isTurning)
        {
            return;
        }

        _isTurning = true;
        _speed = Vector3.zero;
        _animation["_turn"].time = 0.0f;
        CrossFadeAnim("_turn", 0.25f);
        _callbackFallbackTimer = _animation["_turn"].length + 0.5f;
        _targetCollisionMin.x = -0.9f;
        _targetCollisionMin.y = 0.0f;
        _targetCollisionMax.x = 0.9f;
        _targetCollisionMax.y = 1.0f;
    }

    /// <summary>
    /// The _isTurning guard lets both the animation event and the fallback timer call this, with
    /// only the first having effect. It resumes walking, queues the flip and shifts the box 1.3
    /// against the old facing, so with _direction 1 x drops by 1.3.
    /// </summary>
    public void WalkTurnEndCallback()
    {
        if (_isTurning)
        {
            PlayAnim("_walk", 0.0f);
            _switchDirectionNextFrame = true;
            _isTurning = false;
            _callbackFallbackTimer = 0.0f;
            _aabb._position.x -= _direction * 1.3f;
        }
    }

    public void CancelTurn()
    {
        _isTurning = false;
        _callbackFallbackTimer = 0.0f;
    }

    public override void TakeDamage(Damage dmg)
    {
        base.TakeDamage(dmg);

        // No flinch on the killing hit or during a turn.
        if (_health > 0.0f && !_isTurning)
        {
            _animation.Play("hurt");
            _hurtWeight = 1.0f;
        }
    }

    /// <summary>
    /// A walk command puts the bot at its start point facing its target, e.g. start x 2 and target
    /// x 8 give direction +1. A ray cast down as far as half-height plus 3 rests the box bottom on
    /// the hit. Without positionOnGround the box is then lifted by 1.5, or by less if a ceiling is
    /// nearer. With no hit the bot stays at the command position and off ground.
    /// </summary>
    public void PositionAndOrientAccordingToCommand(EnemyCommand ec, bool positionOnGround)
    {
        if (ec.GetID() == EnemyCommand.ID.WALK)
        {
            EnemyWalkCommand ewc = ec as EnemyWalkCommand;
            transform.position = _aabb._position = ewc._start;
            SetDirectionImmediately(Mathf.Sign(ewc._target.x - ewc._start.x));
        }
        else
        {
            Debug.LogWarning("Boxbot::PositionAndOrientAccordingToCommand not yet implemented for command of type " + ec.GetID() + ".");
        }

        _onGround = _collision._ongroundState = false;

        // Anti-penetration!
        RaycastHit hitInfo;
        if (Physics.Raycast(_aabb._position, Vector3.down, out hitInfo, _aabb._extents.y + 3.0f, _collision._mask))
        {
            _aabb._position = hitInfo.point + Vector3.up * _aabb._extents.y;

            if (positionOnGround)
            {
                _onGround = _collision._ongroundState = true;
            }
            else
            {
                // The lift stops 0.2 below any ceiling: half-height 0.5 and a ceiling 1.5 above
                // the centre give 1.5 - 0.5 - 0.2 = 0.8.
                float upOffset = 1.5f;
                if (Physics.Raycast(_aabb._position, Vector3.up, out hitInfo, _aabb._extents.y + upOffset, _collision._mask))
                {
                    upOffset = Mathf.Max(0.0f, hitInfo.distance - _aabb._extents.y - 0.2f);
                }

                _aabb._position += Vector3.up * upOffset;
            }
        }

        _animation.Stop();
    }

    public override void Update()
    {
        if (PidTimer._isPaused) return;

        float dt = PidTimer._deltaTime;
        SetAnimationTimes();

        // During either death phase, Update runs only the countdown, the hand-driven fall and the
        // shrinking, and skips animation blending and the base update.
        if (_ragdoll || _animateDeath)
        {
            _collision._ongroundState = false;
            float lastTimer = _ragDollExplodeTime;
            _ragDollExplodeTime -= PidTimer._deltaTime;

            // The despawn effect spawns once, on the frame the pre-ragdoll countdown crosses 0.05
            // s.
            if (!_ragdoll && _ragDollExplodeTime < 0.05f && lastTimer > 0.05 && _despawnEffect)
            {
                GameObject clone = (GameObject)Object.Instantiate(_despawnEffect, _aabb._position, Quaternion.identity);
                clone.transform.parent = transform.parent;
            }

            if (_ragDollExplodeTime <= 0.0f)
            {
                if (_ragdoll)
                {
                    Destroy(gameObject);
                }
                else if (_animateDeath)
                {
                    ReleaseRagdoll();
                }
            }

            if (!_ragdoll)
            {
                _aabb._position += _speed * dt;
                transform.position = _aabb._position - _collision.GetOffset();

                // _fallSpeed grows by 27.44 per second up to 9.8 and is added to the vertical
                // speed each frame.
                _fallSpeed += 2.8f * 9.8f * dt;
                if (_fallSpeed > 9.8f) _fallSpeed = 9.8f;
                _speed.y += _fallSpeed * dt;
            }
            else if (_ragDollExplodeTime < 1.0f)
            {
                // In the last second each part except the root shrinks toward zero at 4 per
                // second, so a unit-scale part is destroyed after 0.25 s.
                for (int i = 0; i < _bodies.Length; ++i)
                {
                    if (_bodies[i] != null && _bodies[i].transform != transform)
                    {
                        _bodies[i].transform.localScale = Vector3.MoveTowards(_bodies[i].transform.localScale, Vector3.zero, dt * 4.0f);
                        if (_bodies[i].transform.localScale == Vector3.zero)
                        {
                            Destroy(_bodies[i].gameObject);
                        }
                    }
                }
            }

            return;
        }

        _animation["hurt"].weight = _hurtWeight;
        _hurtWeight = Mathf.Max(0.0f, _hurtWeight - dt * 2.0f);

        // _weightFactor moves toward 1 while carrying and toward 0 otherwise, by at most 5 per
        // second times GetMusicMod, so at a mod of 1 a full blend takes 0.2 s.
        _weightFactor = Mathf.Clamp(_isCarrying ? 1.0f : 0.0f, _weightFactor - dt * 5.0f * MM.Get._enemyManager.GetMusicMod, _weightFactor + dt * 5.0f * MM.Get._enemyManager.GetMusicMod);

        // The control clips' weights are split between the plain and weighted variants: at
        // _weightFactor 0.25 and "_walk" weight 1, "walking" gets 0.75 and "walking_weight" 0.25.
        float weight = _animation["_walk"].weight;
        float weight2 = _animation["_turn"].weight;

        _weightFactor = Mathf.Clamp01(_weightFactor);
        _animation["walking"].weight = weight * (1.0f - _weightFactor);
        _animation["turn"].weight = weight2 * (1.0f - _weightFactor);
        _animation["walking_weight"].weight = weight * _weightFactor;
        _animation["turn_weight"].weight = weight2 * _weightFactor;

        _animation["walking"].enabled = _animation["walking_weight"].enabled = true;
        _animation["turn"].enabled = _animation["turn_weight"].enabled = true;

        float t = _animation["_walk"].time;
        _animation["walking"].time = _animation["walking_weight"].time = t;

        t = _animation["_turn"].time;
        _animation["turn"].time = _animation["turn_weight"].time = t;

        // Fallback for a missing animation event, counted in music-scaled time.
        if (_callbackFallbackTimer > 0.0f)
        {
            _callbackFallbackTimer -= dt * MM.Get._enemyManager.GetMusicMod;
            if (_callbackFallbackTimer <= 0.0f)
            {
                _callbackFallbackTimer = 0.0f;
                WalkTurnEndCallback();
            }
        }

        if (_switchDirectionNextFrame)
        {
            _switchDirectionNextFrame = false;
            SetDirectionImmediately(_direction * -1.0f);
        }

        base.Update();
    }

    /// <summary>
    /// Starts death only once: plays hurt, launches the body at vertical speed 4.5, and sets the
    /// countdown to 15% of the hurt clip, e.g. 0.3 s for a 2 s clip. Destroying the BoxbotBox runs
    /// its OnDestroy, which detaches riders.
    /// </summary>
    public override void Kill()
    {
        if (_animateDeath || _ragdoll)
        {
            return;
        }
        _animateDeath = true;
        _ragDollExplodeTime = _animation["hurt"].length * 0.15f;
        _fallSpeed = 0.0f;
        _speed.y = 4.5f;
        CrossFadeAnim("hurt");
        Destroy(GetComponentInChildren<BoxbotBox>());
    }

    /// <summary>
    /// Each part on the Enemy layer is moved under the root, activated and sent away from the hip
    /// at 5 to 15, with its depth component cut to a tenth and a random spin added. Colliders on
    /// the CollisionBehaviour and Dynamic layers are removed at once. The countdown restarts at 1.5
    /// s for the shrink-and-destroy phase.
    /// </summary>
    public void ReleaseRagdoll()
    {
        SetLightConeActive(false);
        _ragdoll = true;

        for (int i = 0; i < _bodies.Length; ++i)
        {
            if (_bodies[i].gameObject.layer == LayerMask.NameToLayer("Enemy"))
            {
                _bodies[i].transform.parent = transform;
                Vector3 force = (_bodies[i].transform.position - _hip.position).normalized;
                force.z *= 0.1f;
                float a = 25.0f;
                _bodies[i].velocity = force * Random.Range(1.0f, 3.0f) * 5.0f;
                _bodies[i].angularVelocity = (new Vector3(Random.Range(-a, a), Random.Range(-a, a), Random.Range(-a, a)) + force) * Random.Range(1.0f, 3.0f) * 2.5f;
                _bodies[i].gameObject.active = true;
            }
        }

        Collider[] cs = transform.GetComponentsInChildren<Collider>();
        for (int i = 0; i < cs.Length; ++i)
        {
            if (cs[i].gameObject.layer == LayerMask.NameToLayer("CollisionBehaviour"))
            {
                DestroyImmediate(cs[i]);
            }
            else if (cs[i].gameObject.layer == LayerMask.NameToLayer("Dynamic"))
            {
                DestroyImmediate(cs[i]);
            }
        }

        _animation.enabled = !_ragdoll;
        _ragDollExplodeTime = 1.5f;
    }

    /// <summary>
    /// _isCarrying is reset every physics step and stays true only while BoxbotBox.OnTouch keeps
    /// setting it.
    /// </summary>
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        _isCarrying = false;
    }

    public override void SetStartupValues()
    {
        base.SetStartupValues();

        // Type 1 patrols between the first two waypoints as an out-and-back pair of walk commands,
        // so _waypoints needs at least two entries.
        if (_behaviorType == 1)
        {
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
        }
    }
}

/// <summary>
/// Forwards the end-of-turn animation event from a child object to the Boxbot on its parent, which
/// Start looks up once.
/// </summary>
public class BoxbotAnimationCallbackRelay : MonoBehaviour
{
    private Boxbot _boxbot;

    public void Start()
    {
        _boxbot = transform.parent.gameObject.GetComponent<Boxbot>();
    }

    public void WalkTurnEndCallback()
    {
        _boxbot.WalkTurnEndCallback();
    }
}
