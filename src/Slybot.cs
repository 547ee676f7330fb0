/*
 * Runs one enemy type on top of IntelligentEnemy. Start wires up the graphics, the collision box,
 * the animation clips, the looping audio and the ragdoll rigidbodies, then fills a command script
 * chosen by the editor integer _behaviorType. Each Update runs, in order, the hurt fade, the turn
 * fallback timer, a deferred direction flip, the decay of the extra beam speed and the beam
 * checks, then calls base.Update. When a beam or burst beam is current, the enemy is thrown into
 * the in-air state unless its current state forbids it. A turn has two phases: Turn starts a clip
 * and sets _isTurning, and an end callback or the Update fallback flips the facing. Death also has
 * two stages: Kill plays a knock-up clip with simple gravity, then ReleaseRagdoll frees the limb
 * rigidbodies, which shrink away before the object is destroyed.
 */
using UnityEngine;

/// <summary>
/// The fields below are shared by the turning, death and beam logic in Update. SetupStates and
/// SetupActions pass this instance to every state and action they create.
/// </summary>
public class Slybot : IntelligentEnemy
{
    /// <summary>
    /// Chooses which clip, collision box and sound Turn uses. It also chooses which end callback
    /// the Update fallback runs when the timer expires first.
    /// </summary>
    public enum TurnStyle
    {
        STANDING,
        SITTING,
        WALKING
    }

    //---------- Editor -------------
    public int _behaviorType = 0;
    /// <summary>
    /// SetStartupValues reads these by fixed index, so each pattern needs as many nodes as its
    /// highest index plus one. For example, pattern 2002 reads indices 0 to 5 and so needs six
    /// nodes.
    /// </summary>
    public NavigationNode[] _waypoints;
    //-------------------------------

    BVSphere _inBeamSphere;
    [HideInInspector]
    public FoldBehavior _foldBehavior;
    /// <summary>
    /// Seconds left before Update forces the current turn to end; zero means no turn is pending.
    /// Turn sets it to the clip length divided by the clip speed, plus 0.5. For example, a 1 s clip
    /// at speed 1 gets 1.5 s.
    /// </summary>
    float _callbackFallbackTimer;
    /// <summary>
    /// Style of the turn in progress, so the fallback runs the callback that matches it.
    /// </summary>
    TurnStyle _callbackFallbackTurnStyle;
    /// <summary>
    /// Set by a walking turn from the phase of the walk cycle. It picks the turn clip and the time
    /// at which WalkTurnEndCallback resumes the walk.
    /// </summary>
    bool _leftTurn;
    /// <summary>
    /// Set by WalkTurnEndCallback and consumed once by the next pass through Update, which flips
    /// the direction. When the fallback timer runs the callback, that pass is the same Update call.
    /// </summary>
    bool _switchDirectionNextFrame;
    public GameObject _jumpEffect;
    [HideInInspector]
    public bool _isAiming;
    [HideInInspector]
    public Transform _hip;
    [HideInInspector]
    public Vector3 _burstBeamSpeed;
    /// <summary>
    /// Weight of the additive hurt clip. TakeDamage sets it to 1 and Update lowers it by 2 per
    /// second, so one hit fades in 0.5 s. While it is above zero, TakeDamage ignores further hits.
    /// </summary>
    float _hurtWeight;
    /// <summary>
    /// Every rigidbody under the object, found once in Start. Start and SetVisible deactivate the
    /// ones without a CollisionBehavior. ReleaseRagdoll later turns the ones on the Enemy layer
    /// into loose pieces.
    /// </summary>
    Rigidbody[] _bodies;
    /// <summary>
    /// Second death stage: the limbs are loose and the object is destroyed when _ragDollExplodeTime
    /// runs out.
    /// </summary>
    bool _ragdoll;
    /// <summary>
    /// First death stage, set by Kill: the knock-up clip plays with simple gravity until the timer
    /// runs out and ReleaseRagdoll takes over.
    /// </summary>
    bool _animateDeath;
    /// <summary>
    /// Countdown used by both death stages. Kill sets it to 15% of the collide_up length, and
    /// ReleaseRagdoll resets it to 1.5.
    /// </summary>
    float _ragDollExplodeTime;

    public AudioClip _audioIdle;
    public AudioClip _audioFoldIn;
    public AudioClip _audioFoldOut;
    public AudioClip _audioHitRoof;
    public AudioClip _audioLightIdle;
    public AudioClip _audioTeleportLand;
    public AudioClip _audioLevitate;
    public AudioClip[] _audioSteps;
    public AudioClip _audioJump;
    public AudioClip _audioLand;
    public AudioClip _audioTurn;
    public AudioClip _audioLookStart;
    public AudioClip _audioLookStop;
    public AudioClip _audioLookLoop;
    public AudioClip _audioSitTurn;
    public AudioClip _audioStandTurn;
    public AudioClip _audioReload;
    /// <summary>
    /// Looping idle sound handle held by this enemy. Kill releases it early and OnDestroy releases
    /// it again.
    /// </summary>
    AudioObject _audioObjectIdle;
    [HideInInspector]
    public AudioObject _audioObjectLightIdle;
    [HideInInspector]
    public AudioObject _audioObjectLookLoop;

    /// <summary>
    /// Sets up the instance after base.Start: finds the child objects, sets the collision box and
    /// clip modes, starts the loops and hides the limbs. When a behaviour pattern is set, it also
    /// places the enemy at its first command.
    /// </summary>
    public override void Start()
    {
        base.Start();
        // These paths must match the child hierarchy. A missing child leaves a null here, and the
        // GetComponent calls that follow then throw.
        _graphics = transform.FindChild("_Fold/_Graphics");
        _animation = _graphics.GetComponent<Animation>();
        _foldBehavior = transform.FindChild("_Fold").GetComponent<FoldBehavior>();
        // Default box, 1.8 wide and 1.4 tall from the feet. A walking turn restores the same box.
        _targetCollisionMin = new Vector3(-0.9f, 0f, 0f);
        _targetCollisionMax = new Vector3(0.9f, 1.4f, 0f);
        _collision.SetBounds(_targetCollisionMin, _targetCollisionMax);

        CollisionBehavior box = GetComponent<CollisionBehavior>();
        box.RegisterListner(this);
        // Registers this enemy for collision callbacks and limits the box to the damage and
        // pressure categories.
        box._categoryFlag = CollisionBehavior.Category.damage | CollisionBehavior.Category.pressure;
        transform.rotation = Quaternion.identity;

        _inBeamSphere = new BVSphere();

        _burstBeamSpeed = Vector3.zero;
        _callbackFallbackTimer = 0f;
        _isAiming = false;
        _hip = _graphics.Find("Slybot_Root/Slybot_Hips");
        _scale = 1.2f;

        // Must run before the command block at the end of Start, because it fills the command list
        // that PositionAndOrientAccordingToCommand reads there.
        SetStartupValues();
        //----- Setup Animation -----

        _animation["walk"].wrapMode = WrapMode.Loop;
        _animation["walk_down"].wrapMode = WrapMode.Loop;
        _animation["walk_up"].wrapMode = WrapMode.Loop;

        // Default clips stop after one play, while Loop clips repeat until another clip replaces
        // them.
        _animation["enter_jump"].wrapMode = WrapMode.Default;
        _animation["jump_loop"].wrapMode = WrapMode.Loop;

        _animation["enter_fall"].wrapMode = WrapMode.Default;
        _animation["fall_loop"].wrapMode = WrapMode.Loop;

        _animation["landing"].wrapMode = WrapMode.Default;

        _animation["m_enter_jump"].wrapMode = WrapMode.Default;
        _animation["m_jump_loop"].wrapMode = WrapMode.Loop;

        _animation["m_enter_fall"].wrapMode = WrapMode.Default;
        _animation["m_fall_loop"].wrapMode = WrapMode.Loop;

        _animation["m_landing"].wrapMode = WrapMode.Default;

        _animation["collide_up"].wrapMode = WrapMode.Loop;

        _animation["turn"].wrapMode = WrapMode.Default;
        _animation["turn_right"].wrapMode = WrapMode.Default;

        _animation["levitate_up"].wrapMode = WrapMode.Loop;

        _animation["landing_teleport"].wrapMode = WrapMode.Default;

        _animation["look_up"].wrapMode = WrapMode.Loop;
        _animation["look_front"].wrapMode = WrapMode.Loop;
        _animation["look_down"].wrapMode = WrapMode.Loop;
        // ClampForever holds the last pose of the sit turn until SitTurnEndCallback rewinds and
        // disables the clip.
        _animation["sit_turn"].wrapMode = WrapMode.ClampForever;

        _animation["shoot_idle"].wrapMode = WrapMode.Loop;
        _animation["shoot_fire"].wrapMode = WrapMode.Default;

        _animation["shoot_up_idle"].wrapMode = WrapMode.Loop;
        _animation["shoot_up_fire"].wrapMode = WrapMode.Default;

        _animation["shoot_down_idle"].wrapMode = WrapMode.Loop;
        _animation["shoot_down_fire"].wrapMode = WrapMode.Default;

        // The fire clips go on layer 1, so they play over the idle aim poses instead of replacing
        // them.
        _animation["shoot_fire"].layer = _animation["shoot_down_fire"].layer = _animation["shoot_up_fire"].layer = 1;
        _animation["shoot_fire"].speed = _animation["shoot_down_fire"].speed = _animation["shoot_up_fire"].speed = 0.6f;
        // Holds the end pose of the standing turn until StandTurnEndCallback rewinds and disables
        // the clip.
        _animation["shoot_turn"].wrapMode = WrapMode.ClampForever;

        // The hurt clip loops additively on layer 10, so it layers over any pose and is faded only
        // by its weight, which Update drives from _hurtWeight.
        _animation["test_hurt"].wrapMode = WrapMode.Loop;
        _animation["test_hurt"].blendMode = AnimationBlendMode.Additive;
        _animation["test_hurt"].layer = 10;
        _hurtWeight = 0f;

        // Applies the speed scaling now. Update repeats it every frame, so changes in
        // GetSpeedModifier take effect at once.
        SetAnimationTimes();
        //----- Setup Audio -----
        _audioObjectIdle = MM.Get._audioManager.PlaySound(_audioIdle, true, _graphics);
        _audioObjectLightIdle = MM.Get._audioManager.PlaySound(_audioLightIdle, true, _lightCone.transform);
        //----- Setup Ragdoll -----
        _bodies = transform.GetComponentsInChildren<Rigidbody>();
        // Rigidbodies without a CollisionBehavior are the limb pieces. They stay inactive while
        // the animated body is in use, so they neither show nor simulate.
        for (int i = 0; i < _bodies.Length; i++)
        {
            if (_bodies[i].GetComponent<CollisionBehavior>() == null)
            {
                _bodies[i].gameObject.active = false;
            }
        }
        //------- Commandlist ------ 
        if (_behaviorType > 0)
        {
            // Puts the enemy at the start of the first command, faces it the right way and marks
            // it grounded if ground is found below, then enters the command state.
            PositionAndOrientAccordingToCommand(_commandState.GetCurrentCommand(), true);
            SetState(EnemyStateID.CommandState); //intelligent enemy startup state
        }
    }

    /// <summary>
    /// Releases the three loop handles so they don't outlive the enemy.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        AudioObject.Release(ref _audioObjectIdle);
        AudioObject.Release(ref _audioObjectLightIdle);
        AudioObject.Release(ref _audioObjectLookLoop);
    }

    /// <summary>
    /// Scales each clip's playback rate by GetSpeedModifier, on top of a fixed base rate per clip.
    /// For example, a modifier of 1.5 runs fall_loop at 15, collide_up at 0.9 and walk at 1.5.
    /// Every name used here must exist on the Animation component, or the indexer yields null and
    /// the assignment throws.
    /// </summary>
    void SetAnimationTimes()
    {
        _animation["walk"].speed = 1f * GetSpeedModifier();
        _animation["walk_up"].speed = 1f * GetSpeedModifier();
        _animation["walk_down"].speed = 1f * GetSpeedModifier();
        _animation["enter_jump"].speed = 1f * GetSpeedModifier();
        _animation["jump_loop"].speed = 1f * GetSpeedModifier();
        _animation["enter_fall"].speed = 0.7f * GetSpeedModifier();
        _animation["fall_loop"].speed = 10f * GetSpeedModifier();
        _animation["landing"].speed = 1f * GetSpeedModifier();
        _animation["m_enter_jump"].speed = 1f * GetSpeedModifier();
        _animation["m_jump_loop"].speed = 1f * GetSpeedModifier();
        _animation["m_enter_fall"].speed = 1f * GetSpeedModifier();
        _animation["m_fall_loop"].speed = 1f * GetSpeedModifier();
        _animation["m_landing"].speed = 1f * GetSpeedModifier();
        _animation["turn"].speed = 1f * GetSpeedModifier();
        _animation["turn_right"].speed = 1f * GetSpeedModifier();
        _animation["sit_turn"].speed = 1f * GetSpeedModifier();
        _animation["landing_teleport"].speed = 1f * GetSpeedModifier();
        _animation["test_hurt"].speed = 1f * GetSpeedModifier();
        _animation["levitate_up"].speed = 1f * GetSpeedModifier();
        _animation["fall_far_loop"].speed = 1f * GetSpeedModifier();
        _animation["collide_up"].speed = 0.6f * GetSpeedModifier();
        _animation["look_front"].speed = 1f * GetSpeedModifier();
        _animation["look_up"].speed = 1f * GetSpeedModifier();
        _animation["look_down"].speed = 1f * GetSpeedModifier();
        _animation["sit_turn"].speed = 1f * GetSpeedModifier();
        _animation["shoot_idle"].speed = 1f * GetSpeedModifier();
        _animation["shoot_fire"].speed = 1f * GetSpeedModifier();
        _animation["shoot_up_fire"].speed = 1f * GetSpeedModifier();
        _animation["shoot_up_idle"].speed = 1f * GetSpeedModifier();
        _animation["shoot_down_fire"].speed = 1f * GetSpeedModifier();
        _animation["shoot_down_idle"].speed = 1f * GetSpeedModifier();
        _animation["shoot_turn"].speed = 1f * GetSpeedModifier();
    }

    /// <summary>
    /// Registers the command state and the three Slybot states. Update later switches to the in-air
    /// state and reads the reset state from among these.
    /// </summary>
    protected override void SetupStates()
    {
        AddState(new EnemyCommandState(this));
        AddState(new SlybotInAirState(this));
        AddState(new SlybotShootBeamState(this));
        AddState(new SlybotResetCommandState(this));
    }

    /// <summary>
    /// Gives the command state one action for each command kind: walk, jump, idle and shoot, which
    /// SetStartupValues uses, plus teleport.
    /// </summary>
    protected override void SetupActions()
    {
        _commandState.SetupAction(new SlybotWalkAction(this));
        _commandState.SetupAction(new SlybotJumpAction(this));
        _commandState.SetupAction(new SlybotIdleAction(this));
        _commandState.SetupAction(new SlybotShootAction(this));
        _commandState.SetupAction(new EnemyTeleportAction(this));
    }

    #region Other Methods
    /// <summary>
    /// SetActiveRecursively re-enables every child, including the limbs. The loop hides the limbs
    /// again so ragdoll pieces never appear on the live enemy.
    /// </summary>
    public override void SetVisible(bool b)
    {
        _graphics.gameObject.SetActiveRecursively(b);
        for (int i = 0; i < _bodies.Length; i++)
        {
            if (_bodies[i].GetComponent<CollisionBehavior>() == null)
            {
                _bodies[i].gameObject.active = false;
            }
        }
    }

    //---------------------------------- Turning ----------------------------------------------

    public void Turn(TurnStyle turnStyle)
    {
        Turn(turnStyle, 0.3f);
    }

    /// <summary>
    /// Starts a turn unless one is already running. It stops movement, crossfades the clip for the
    /// style, arms the fallback timer, resizes the target box and plays a sound. The facing is not
    /// flipped here; the matching end callback or the fallback in Update flips it.
    /// </summary>
    public void Turn(TurnStyle turnStyle, float fade)
    {
        if (_isTurning)
        {
            return;
        }
        _isTurning = true;
        _callbackFallbackTurnStyle = turnStyle;
        _speed = Vector3.zero;
        switch (turnStyle)
        {
            case TurnStyle.STANDING:
                CrossFadeAnim("shoot_turn", fade);
                // The fallback fires half a second after the clip should have finished. For
                // example, a 2 s clip at speed 0.8 gives 2 / 0.8 + 0.5 = 3 s.
                _callbackFallbackTimer = _animation["shoot_turn"].length / _animation["shoot_turn"].speed + 0.5f;
                // A standing turn uses a narrow, tall box: 0.8 wide and 2.7 high.
                _targetCollisionMin.x = -0.4f;
                _targetCollisionMin.y = 0f;
                _targetCollisionMax.x = 0.4f;
                _targetCollisionMax.y = 2.7f;
                MM.Get._audioManager.PlaySound(_audioStandTurn, false, _graphics.position);
                break;
            case TurnStyle.SITTING:
                CrossFadeAnim("sit_turn", fade);
                _callbackFallbackTimer = _animation["sit_turn"].length / _animation["sit_turn"].speed + 0.5f;
                // A sitting turn uses a box 1.0 wide and 1.4 high.
                _targetCollisionMin.x = -0.5f;
                _targetCollisionMin.y = 0f;
                _targetCollisionMax.x = 0.5f;
                _targetCollisionMax.y = 1.4f;
                MM.Get._audioManager.PlaySound(_audioSitTurn, false, _graphics.position);
                break;
            case TurnStyle.WALKING:
                // check if is in the walk cycle where the feet get crossed
                float t = _animation["walk"].time % _animation["walk"].length;
                // The modulo keeps the phase valid after the walk has looped. The left clip is
                // chosen when the phase is below 4/30 s or above 17/30 s. For example, t = 0.1
                // picks "turn", while t = 0.3 picks "turn_right".
                _leftTurn = (t < (4f / 30f)) || (t > (17f / 30f));

                if (_leftTurn)
                {
                    CrossFadeAnim("turn", fade);
                    _callbackFallbackTimer = _animation["turn"].length / _animation["turn"].speed + 0.5f;
                }
                else
                {
                    CrossFadeAnim("turn_right", fade);
                    _callbackFallbackTimer = _animation["turn_right"].length / _animation["turn_right"].speed + 0.5f;
                }

                MM.Get._audioManager.PlaySound(_audioTurn, false, _graphics.position);

                // Restores the default walking box of 1.8 by 1.4.
                _targetCollisionMin.x = -0.9f;
                _targetCollisionMin.y = 0f;
                _targetCollisionMax.x = 0.9f;
                _targetCollisionMax.y = 1.4f;
                break;
        }

    }

    /// <summary>
    /// Ends a walking turn. It resumes the walk at a phase that fits the turn clip, moves the box
    /// 0.135 along the old facing and leaves the flip to Update. The _isTurning guard makes a
    /// second call, or a call after CancelTurn, do nothing.
    /// </summary>
    public void WalkTurnEndCallback()
    {
        if (_isTurning)
        {
            if (_leftTurn)
            {
                // A left turn resumes the walk at 16/30 s. A right turn resumes 2/30 s before the
                // clip ends; for a 1 s walk clip that is about 0.967 s.
                PlayAnim("walk", 16f / 30f);
            }
            else
            {
                PlayAnim("walk", _animation["walk"].length - 2f / 30f);
            }
            // _direction still holds the facing from before the turn, because the flip is
            // deferred. A direction of 1 therefore moves the box 0.135 in positive x.
            _aabb._position.x += _direction * 0.135f;
            _switchDirectionNextFrame = true;
            _isTurning = false;
            _callbackFallbackTimer = 0f;
        }
    }

    /// <summary>
    /// Rewinds and disables the clamped sit_turn clip, gives the pose to look_front at full weight
    /// from time zero, and flips the facing at once. The guard makes repeat calls do nothing.
    /// </summary>
    public void SitTurnEndCallback()
    {
        if (_isTurning)
        {
            _animation["sit_turn"].time = 0f;
            _animation["sit_turn"].weight = 0f;
            _animation["sit_turn"].enabled = false;
            _animation["look_front"].enabled = true;
            _animation["look_front"].weight = 1f;
            _animation["look_front"].time = 0f;
            SetDirectionImmediately(-_direction);
            _isTurning = false;
            _callbackFallbackTimer = 0f;
        }
    }

    /// <summary>
    /// Same as the sitting callback, but it rewinds shoot_turn and hands the pose to shoot_idle.
    /// </summary>
    public void StandTurnEndCallback()
    {
        if (_isTurning)
        {
            _animation["shoot_turn"].time = 0f;
            _animation["shoot_turn"].weight = 0f;
            _animation["shoot_turn"].enabled = false;
            _animation["shoot_idle"].enabled = true;
            _animation["shoot_idle"].weight = 1f;
            _animation["shoot_idle"].time = 0f;
            SetDirectionImmediately(-_direction);
            _isTurning = false;
            _callbackFallbackTimer = 0f;
        }
    }

    /// <summary>
    /// Clears the turn flag and disarms the fallback without running any end callback. The facing
    /// stays as it was, and the turn clip itself is not stopped here.
    /// </summary>
    public void CancelTurn()
    {
        _isTurning = false;
        _callbackFallbackTimer = 0f;
    }

    //-----------------------------------------------------------------------------------------

    public override void TakeDamage(Damage dmg)
    {
        if (_invincible)
        {
            return;
        }
        // While the hurt flash is still fading, up to 0.5 s after a hit, further hits are ignored.
        if (_hurtWeight > 0f)
        {
            return;
        }
        base.TakeDamage(dmg);
        // The hurt flash starts only when the hit leaves health above zero.
        if (_health > 0f)
        {
            _animation["test_hurt"].enabled = true;
            _animation["test_hurt"].time = 0f;
            _hurtWeight = 1f;
        }
    }

    /// <summary>
    /// Moves the enemy to where a command begins and sets its facing. It then rests the box on
    /// ground found by a downward raycast of extents.y + 3. With positionOnGround the enemy is
    /// marked grounded; otherwise it is lifted up to 1.5, less under a low ceiling. Finally it
    /// stops all clips.
    /// </summary>
    public void PositionAndOrientAccordingToCommand(EnemyCommand ec, bool positionOnGround)
    {
        if (ec.GetID() == EnemyCommand.ID.WALK)
        {
            EnemyWalkCommand c = ec as EnemyWalkCommand;
            transform.position = _aabb._position = c._start;
            // Faces toward the target by the sign of target.x minus start.x. A target to the left
            // gives -1, and Mathf.Sign returns 1 when the two x values are equal.
            SetDirectionImmediately(Mathf.Sign(c._target.x - c._start.x));
        }
        else if (ec.GetID() == EnemyCommand.ID.JUMP)
        {
            EnemyJumpCommand c = ec as EnemyJumpCommand;
            transform.position = _aabb._position = c._start;
            SetDirectionImmediately(Mathf.Sign(c._target.x - c._start.x));
        }
        else if (ec.GetID() == EnemyCommand.ID.IDLE)
        {
            EnemyIdleCommand c = ec as EnemyIdleCommand;
            transform.position = _aabb._position = c._position;
            SetDirectionImmediately(c._direction);
        }
        else if (ec.GetID() == EnemyCommand.ID.SHOOT)
        {
            EnemyShootCommand c = ec as EnemyShootCommand;
            transform.position = _aabb._position = c._position;
            SetDirectionImmediately(c._direction);
        }
        else
        {
            // Other command kinds keep their current position and facing, but the ground snap
            // below still runs.
            Debug.LogWarning("Slybot::PositionAndOrientAccordingToCommand not yet implemented for command of type " + ec.GetID() + ".");
        }

        // Grounded state is cleared first, so a raycast that misses leaves the enemy airborne.
        _onGround = _collision._ongroundState = false;
        RaycastHit hit;
        if (Physics.Raycast(_aabb._position, Vector3.down, out hit, _aabb._extents.y + 3f, _collision._mask))
        {
            // Puts the box centre one half-height above the hit point, so the bottom of the box
            // sits on the ground.
            _aabb._position = hit.point + Vector3.up * _aabb._extents.y;
            if (positionOnGround)
            {
                _onGround = _collision._ongroundState = true;
            }
            else
            {
                float yOffset = 1.5f;
                if (Physics.Raycast(_aabb._position, Vector3.up, out hit, _aabb._extents.y + yOffset, _collision._mask))
                {
                    // Keeps 0.2 of clearance under a ceiling. With extents.y 0.7 and a ceiling at
                    // distance 1.5, the lift is 1.5 − 0.7 − 0.2 = 0.6 instead of 1.5; Max keeps it
                    // from going negative.
                    yOffset = Mathf.Max(0f, hit.distance - _aabb._extents.y - 0.2f);
                }
                _aabb._position += Vector3.up * yOffset;
            }
        }
        _animation.Stop();
    }
    /// <summary>
    /// A paused frame returns before anything runs. While dying, the death stages run their own
    /// motion and return before base.Update. Otherwise the steps run in a fixed order, ending with
    /// base.Update.
    /// </summary>
    public override void Update()
    {
        if (PidTimer._isPaused)
        {
            return;
        }
        float deltaTime = PidTimer._deltaTime;
        //----------------------------------------------------------
        SetAnimationTimes();

        // The life bar follows the animated hip in x, since the hip can move away from the
        // transform, and sits at a fixed height of 3.3.
        if (_lifeBar != null && _hip != null)
        {
            _lifeBar._offset.x = _hip.position.x - transform.position.x;
            _lifeBar._offset.y = 3.3f;
        }

        if (_ragdoll || _animateDeath)
        {
            _collision._ongroundState = false;

            // Keeps the previous timer value so the despawn effect spawns once, on the frame the
            // timer drops below 0.05. This happens only in the animated stage.
            float lastExplodeTime = _ragDollExplodeTime;
            _ragDollExplodeTime -= PidTimer._deltaTime;
            if (!_ragdoll && _ragDollExplodeTime < 0.05f && lastExplodeTime > 0.05 && _despawnEffect)
            {
                GameObject o = GameObject.Instantiate(_despawnEffect, _aabb._position, Quaternion.identity) as GameObject;
                o.transform.parent = transform.parent;
            }
            // When the timer runs out, the animated stage hands over to the ragdoll, which resets
            // the timer to 1.5. When the ragdoll stage runs out, the object is destroyed.
            if (_ragDollExplodeTime <= 0f)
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
                // The box moves by _speed each frame. _fallSpeed grows by 98 × 14/50 ≈ 27.44 per
                // second up to a cap of 9.8, and is added to _speed.y every frame.
                _aabb._position += _speed * deltaTime;
                transform.position = _aabb._position - _collision.GetOffset();
                _fallSpeed = Mathf.Min(_fallSpeed + 98f * (14f / 50f) * deltaTime, 9.8f);
                _speed.y += _fallSpeed * deltaTime;
            }
            else
            {
                // In the last second each limb shrinks by 4 per second, so a piece at scale 1 is
                // gone in 0.25 s, and it is destroyed at zero. The root is skipped because
                // Destroy(gameObject) removes it.
                if (_ragDollExplodeTime < 1f)
                {
                    for (int i = 0; i < _bodies.Length; i++)
                    {
                        if (_bodies[i] != null && _bodies[i].transform != transform)
                        {
                            _bodies[i].transform.localScale = Vector3.MoveTowards(_bodies[i].transform.localScale, Vector3.zero, deltaTime * 4f);
                            if (_bodies[i].transform.localScale == Vector3.zero)
                            {
                                Destroy(_bodies[i].gameObject);
                            }
                        }
                    }
                }
            }
            return;
        }
        // Applies the weight before lowering it, so a fresh hit shows at full weight for one frame
        // and then fades by 2 per second.
        _animation["test_hurt"].weight = _hurtWeight;
        _hurtWeight = Mathf.Max(0f, _hurtWeight - deltaTime * 2f);

        if (_callbackFallbackTimer > 0f)
        {
            // The fallback counts down in delta time scaled by the enemy manager's GetMusicMod. At
            // zero it runs the end callback for the recorded style, as if the clip had finished.
            _callbackFallbackTimer -= deltaTime * MM.Get._enemyManager.GetMusicMod;
            if (_callbackFallbackTimer <= 0f)
            {
                _callbackFallbackTimer = 0f;
                switch (_callbackFallbackTurnStyle)
                {
                    case TurnStyle.STANDING:
                        StandTurnEndCallback();
                        break;
                    case TurnStyle.SITTING:
                        SitTurnEndCallback();
                        break;
                    case TurnStyle.WALKING:
                        WalkTurnEndCallback();
                        break;
                }
            }
        }
        // Performs the flip queued by WalkTurnEndCallback, exactly once.
        if (_switchDirectionNextFrame)
        {
            _switchDirectionNextFrame = false;
            SetDirectionImmediately(-_direction);
        }

        // Clamping 0 into the range x ± 15·dt gives the value in that range closest to zero. With
        // dt 0.1, x = 2 becomes 0.5 and x = 1 becomes 0, so the value never overshoots past zero.
        _burstBeamSpeed.x = Mathf.Clamp(0f, _burstBeamSpeed.x - deltaTime * 15f, _burstBeamSpeed.x + deltaTime * 15f);
        _burstBeamSpeed.y = Mathf.Clamp(0f, _burstBeamSpeed.y - deltaTime * 15f, _burstBeamSpeed.y + deltaTime * 15f);
        _burstBeamSpeed.z = Mathf.Clamp(0f, _burstBeamSpeed.z - deltaTime * 15f, _burstBeamSpeed.z + deltaTime * 15f);


        // Drops burst speed on an axis where the collision reports contact. With a positive
        // horizontal contact, only x values of zero or more survive, so -3 becomes 0.
        if (_collision.GetHorizontalCollision() > 0f)
        {
            _burstBeamSpeed.x = Mathf.Max(0f, _burstBeamSpeed.x);
        }
        if (_collision.GetHorizontalCollision() < 0f)
        {
            _burstBeamSpeed.x = Mathf.Min(0f, _burstBeamSpeed.x);
        }
        if (_collision.GetVerticalCollision() > 0f)
        {
            _burstBeamSpeed.y = Mathf.Max(0f, _burstBeamSpeed.y);
        }
        if (_collision.GetVerticalCollision() < 0f)
        {
            _burstBeamSpeed.y = Mathf.Min(0f, _burstBeamSpeed.y);
        }


        // Beam hits are tested against a 0.5-radius sphere at the hip. It is drawn in red when the
        // editor's layer collision view is on.
        _inBeamSphere._position = _hip.position;
        _inBeamSphere._radius = 0.5f;
        if (EditorInterface.Get._layerCollision)
        {
            _inBeamSphere.RenderWireframe(Color.red);
        }
        CheckBeams(_inBeamSphere);

        // A current beam cancels aiming and any turn, then throws the enemy into the air. This
        // does not happen when the enemy is already in the air, or when the reset state reports it
        // cannot be cancelled.
        if (_currentBeam != null || _currentBurstBeam != null)
        {
            bool canStop = true;
            if (_currentStateID == EnemyStateID.InAirState)
            {
                canStop = false;
            }
            else if (_currentStateID == EnemyStateID.ResetState)
            {
                // The cast expects the reset state to be the SlybotResetCommandState added in
                // SetupStates.
                SlybotResetCommandState state = (SlybotResetCommandState)GetCurrentState();
                canStop = state.CanCancel();
            }

            if (canStop)
            {
                _isAiming = false;
                CancelTurn();
                SetState(EnemyStateID.InAirState);
            }
        }
        //----------------------------------------------------------
        base.Update();
    }
    /// <summary>
    /// Starts the first death stage once; later calls return early. It plays the death sound,
    /// unaffected by the music box, sets _speed.y to 4.5 from rest and crossfades collide_up. It
    /// sets the timer to 15% of that clip, so a 2 s clip gives 0.3 s, and lets SpawnOnDestroy drop
    /// items.
    /// </summary>
    public override void Kill()
    {
        if (_animateDeath || _ragdoll)
        {
            return;
        }
        AudioObject o = MM.Get._audioManager.PlaySound(_deathSound, false, _graphics.position);
        o._immuneToMusicBox = true;
        _animateDeath = true;
        _ragDollExplodeTime = _animation["collide_up"].length * 0.15f;
        _fallSpeed = 0f;
        _speed.y = 4.5f;
        CrossFadeAnim("collide_up");
        AudioObject.Release(ref _audioObjectIdle);
        SpawnOnDestroy spawner = GetComponent<SpawnOnDestroy>();
        if (spawner)
        {
            spawner.OnDeath(_aabb._position + _itemOffset);
        }
    }

    /// <summary>
    /// Offset from the box centre where Kill asks SpawnOnDestroy to spawn. It is one unit up by
    /// default.
    /// </summary>
    public Vector3 _itemOffset = Vector3.up;

    /// <summary>
    /// Second death stage. It turns off the light cone, frees each Enemy-layer rigidbody as a
    /// Default-layer piece flung away from the hip, and removes the colliders on the
    /// CollisionBehaviour layer. It then disables animation and gives the pieces 1.5 s before
    /// Update destroys the enemy.
    /// </summary>
    public void ReleaseRagdoll()
    {
        SetLightConeActive(false);
        _ragdoll = true;

        for (int i = 0; i < _bodies.Length; i++)
        {
            if (_bodies[i].gameObject.layer == LayerMask.NameToLayer("Enemy"))
            {
                _bodies[i].gameObject.layer = LayerMask.NameToLayer("Default");
                // Parenting the pieces to the root means Update can shrink them and
                // Destroy(gameObject) removes them along with the root.
                _bodies[i].transform.parent = transform;
                
                // Flings each piece away from the hip, with depth cut to a tenth so the spread
                // stays mostly in x and y. Speed is the unit direction times 4.5 to 13.5. Spin is
                // random up to ±25 per axis, plus the direction, all scaled by 2.5 to 7.5.
                Vector3 upVector = (_bodies[i].transform.position - _hip.position).normalized;
                upVector.z *= 0.1f;
                float maxTorque = 25;
                _bodies[i].velocity = upVector * UnityEngine.Random.Range(1f, 3f) * 4.5f;
                _bodies[i].angularVelocity = (new Vector3(UnityEngine.Random.Range(-maxTorque, maxTorque), UnityEngine.Random.Range(-maxTorque, maxTorque), UnityEngine.Random.Range(-maxTorque, maxTorque)) + upVector) * UnityEngine.Random.Range(1f, 3f) * 2.5f;
                _bodies[i].gameObject.active = true;
            }
        }

        Collider[] colliders = transform.GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            // DestroyImmediate removes these colliders now rather than at the end of the frame.
            if (colliders[i].gameObject.layer == LayerMask.NameToLayer("CollisionBehaviour"))
            {
                DestroyImmediate(colliders[i]);
            }
        }

        // _ragdoll is true here, so this turns animation off and leaves the freed pieces to
        // physics.
        _animation.enabled = !_ragdoll;
        _ragDollExplodeTime = 1.5f;
    }

    /// <summary>
    /// Appends the command script for _behaviorType after the base values, in play order. Walks and
    /// jumps go from a start waypoint to a target waypoint. Idles and shoots take a waypoint, a
    /// facing sign of 1 or -1, a look direction and a number. The two if-chains share no values, so
    /// at most one branch adds commands.
    /// </summary>
    public override void SetStartupValues()
    {
        base.SetStartupValues();

        if (_behaviorType == 2001)
        {
            // 2001 walks back and forth between waypoints 0 and 1.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
        }
        else if (_behaviorType == 2002)
        {
            // 2002 loops over six waypoints with jumps 2→3 and 4→5. It is the same script as
            // pattern 10.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[4]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[4], _waypoints[5]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[5], _waypoints[0]));
        }
        else if (_behaviorType == 2003)
        {
            // 2003 to 2006 are single idles at waypoint 0 that differ only in facing and look
            // direction.
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.FRONT, 2f));
        }
        else if (_behaviorType == 2004)
        {
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
        }
        else if (_behaviorType == 2005)
        {
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
        }
        else if (_behaviorType == 2006)
        {
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 2f));
        }
        else if (_behaviorType == 2007)
        {
            // 2007 needs six waypoints. It starts 1→0 and ends with a jump back to 1, so the loop
            // closes.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[4]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[4], _waypoints[5]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[5], _waypoints[4]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[4], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[1]));
        }
        else if (_behaviorType == 2008)
        {
            // 2008 is the same script as pattern 44.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
        }
        else if (_behaviorType == 2009)
        {
            // 2009 to 2011 each fire one homing shot from waypoint 0 and differ in facing and look
            // direction.
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, -1f, EnemyShootCommand.LookDirection.FRONT, 1));
        }
        else if (_behaviorType == 2010)
        {
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, -1f, EnemyShootCommand.LookDirection.DOWN, 1));
        }
        else if (_behaviorType == 2011)
        {
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, 1f, EnemyShootCommand.LookDirection.DOWN, 1));
        }

        //-------

        if (_behaviorType == 32)
        {
            // 32 looks down and then up at waypoint 0, facing -1.
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.UP, 2f));
        }
        else if (_behaviorType == 10)
        {
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[4]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[4], _waypoints[5]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[5], _waypoints[0]));
        }
        else if (_behaviorType == 11)
        {
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.FRONT, 2f));
        }
        else if (_behaviorType == 12)
        {
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 2f));
        }
        else if (_behaviorType == 13)
        {
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
        }
        else if (_behaviorType == 14)
        {
            // 14 goes out over six waypoints and back the same way, with jumps each way. It is the
            // same script as 55.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[3], _waypoints[4]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[4], _waypoints[5]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[5], _waypoints[4]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[4], _waypoints[3]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
        }
        else if (_behaviorType == 15)
        {
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 3f));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 3f));
        }
        else if (_behaviorType == 1)
        {
            // walks
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            // Pattern 1 needs waypoints 0 to 3 and mixes idles with the walks and jumps.
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.UP, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[3], 1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[1]));
        }
        else if (_behaviorType == 2)
        {
            // Pattern 2 extends pattern 1 with a jump out to waypoints 4 and 5 and back, so it
            // needs six waypoints.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.UP, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[3], 1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.UP, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[4]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[4], _waypoints[5]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[5], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[5], _waypoints[4]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[4], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[3], 1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[1]));
        }

        else if (_behaviorType == 3)
        {
            // Pattern 3 switches facing at waypoint 0, holding each look for 6 units of the idle's
            // time value.
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 6f));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.DOWN, 6f));
        }
        else if (_behaviorType == 4)
        {
            // Pattern 4 follows the same route as pattern 1 with different look directions.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[3], 1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.UP, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[1]));
        }
        else if (_behaviorType == 5)
        {
            // Patterns 5, 7 and 8 go back and forth between waypoints 0 and 1 with an idle at each
            // end. Pattern 8 starts from 0 instead of 1.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.FRONT, 1f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[1], 1f, EnemyIdleCommand.LookDirection.FRONT, 1f));
        }
        else if (_behaviorType == 6)
        {
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 6f));
        }
        else if (_behaviorType == 7)
        {
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[1], 1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
        }
        else if (_behaviorType == 8)
        {
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[1], 1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
        }
        else if (_behaviorType == 9)
        {
            // Pattern 9 needs five waypoints: a branch from 1 to 2, a jump 1→3, a branch from 3 to
            // 4 and a jump back.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[2], 1f, EnemyIdleCommand.LookDirection.FRONT, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[1]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[1], -1f, EnemyIdleCommand.LookDirection.UP, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[3]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[4]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[4], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[4], _waypoints[3]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[3], 1f, EnemyIdleCommand.LookDirection.DOWN, 1f));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[3], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[2], 1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[1]));
        }
        else if (_behaviorType == 44)
        {
            // walk and jump without stop
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
        }
        else if (_behaviorType == 55)
        {
            // walk and jump without stop
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[3], _waypoints[4]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[4], _waypoints[5]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[5], _waypoints[4]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[4], _waypoints[3]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[2], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
        }
        else if (_behaviorType == 444)
        {
            // 444 and 777 are plain walks back and forth between waypoints 0 and 1. 444 starts
            // from 1.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
        }
        else if (_behaviorType == 66)
        {
            // walk and jump without stop
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[3], _waypoints[2]));
            // Pattern 66 starts at waypoint 3, walks down to 0 and returns with a jump 1→2.
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyJumpCommand(_waypoints[1], _waypoints[2]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[2], _waypoints[3]));
        }
        else if (_behaviorType == 777)
        {
            // walk and walk without stop
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[0], _waypoints[1]));
            _commandState.AddCommand(new EnemyWalkCommand(_waypoints[1], _waypoints[0]));
        }
        else if (_behaviorType == 123)
        {
            // 123 runs through look directions and both facings at waypoint 0. Each step uses the
            // same value of 2.
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.UP, 2f));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.FRONT, 2f));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], 1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.UP, 2f));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.DOWN, 2f));
            _commandState.AddCommand(new EnemyIdleCommand(_waypoints[0], -1f, EnemyIdleCommand.LookDirection.UP, 2f));
        }
        else if (_behaviorType == 321)
        {
            // 321 fires normal bullets in each look direction. The last argument varies from 1 to
            // 3.
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.NORMAL, 1f, EnemyShootCommand.LookDirection.UP, 1));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.NORMAL, 1f, EnemyShootCommand.LookDirection.FRONT, 2));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.NORMAL, 1f, EnemyShootCommand.LookDirection.DOWN, 3));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.NORMAL, -1f, EnemyShootCommand.LookDirection.UP, 2));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.NORMAL, -1f, EnemyShootCommand.LookDirection.DOWN, 2));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.NORMAL, -1f, EnemyShootCommand.LookDirection.UP, 2));
        }

        else if (_behaviorType == 1001)
        {
            // 1001 fires three homing shots facing -1, then three facing 1, all at the front.
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, -1f, EnemyShootCommand.LookDirection.FRONT, 1));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, -1f, EnemyShootCommand.LookDirection.FRONT, 1));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, -1f, EnemyShootCommand.LookDirection.FRONT, 1));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, 1f, EnemyShootCommand.LookDirection.FRONT, 1));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, 1f, EnemyShootCommand.LookDirection.FRONT, 1));
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, 1f, EnemyShootCommand.LookDirection.FRONT, 1));
        }
        else if (_behaviorType == 1002)
        {
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, 1f, EnemyShootCommand.LookDirection.FRONT, 1));
        }
        else if (_behaviorType == 1003)
        {
            _commandState.AddCommand(new EnemyShootCommand(_waypoints[0], BulletBuilder.BulletType.HOMING, -1f, EnemyShootCommand.LookDirection.FRONT, 1));
        }
    }
    #endregion
}
