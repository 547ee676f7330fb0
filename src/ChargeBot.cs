using UnityEngine;

public class ChargeBot : EnemyBase
{
    /// <summary>
    /// The edge of the area furthest from the player.
    /// </summary>
    private float _targetX = 0f; // The x position the bot is moving towards
    private float _speed = 0f; // Horizontal speed
    private bool _moving = false; // If the bot is moving towards its target

    public Transform _left; // Left limit of sweepbot's moving area
    public Transform _right; // Right limit of sweepbot's moving area

    private Transform _graphics; // Root of graphics
    private Transform _graphicsAngry; // Graphics displayed when angry
    private Transform _graphicsSleepy; // Graphics displayed when sleepy
    private Transform _graphicsEyeL; // Graphics for the left eye
    private Transform _graphicsEyeR; // Graphics for the right eye

    private float _minX; // Minimum x
    private float _maxX; // Maximum x
    private bool _charging; // If the bot is charging
    private float _chargeUpTimer = 0.0f; // Timer between player/bot sensing and bot taking action.
    private float _sleepAnimationTimer = 0.0f; // Timer for minimal time animating between charging idle and sleeping idle.
    private float _dir = 0.0f; // Move direction sign
    private float _waitTimer = 0.0f; // Timer between charge hit to charging again.
    private float _startY = 0.0f; // Start position.
    private float _chargeJumpPower = 0.0f; // Upwards bounce power when sensing player.
    private float _width = 0.0f;

    public float _acceleration = 20.0f; // Acceleration of sweepbot
    public float _maxSpeed = 12.0f; // Max speed of sweepbot
    public AudioClip _audioAwake;
    public AudioClip _audioCharge;
    public AudioClip _audioChargeLoop;
    public AudioClip _audioStop;
    private AudioObject _audioObjectLoop;

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        _graphics = transform.FindChild("_Root/_Graphics");
        _graphicsAngry = _graphics.FindChild("sweepbotAngry");
        _graphicsSleepy = _graphics.FindChild("sweepbotSleepy");
        _graphicsEyeL = _graphics.FindChild("leftEar/leftEye");
        _graphicsEyeR = _graphics.FindChild("rightEar/rightEye");

        _animation = _graphics.gameObject.GetComponent<Animation>();
        _animation["accelerate_left"].wrapMode = WrapMode.Once;
        _animation["accelerate_right"].wrapMode = WrapMode.Once;
        _animation["sleep_idle"].wrapMode = WrapMode.Loop;

        // Touching the bot causes damage.
        RegisterCollisionBehavior(this, CollisionBehavior.Category.damage);

        Transform colTransform = transform.FindChild("_Root/_Collision");
        BoxCollider c = colTransform.GetComponent<BoxCollider>();
        _width = c.size.x;

        //Recalculate _minX and _maxX
        _minX = _left.position.x + _width * 0.5f;
        _maxX = _right.position.x - _width * 0.5f;

        SetStartupValues();

        this.SetAngry(false);
        CrossFadeAnim("sleep_idle", 0.0f);
    }
    public override void SetStartupValues()
    {
        base.SetStartupValues();
        _speed = 0.0f;
        _targetX = transform.position.x;
        _moving = false;
        _charging = false;
        _chargeUpTimer = 0.0f;
        _sleepAnimationTimer = 0.0f;
        _dir = 0f;
        _waitTimer = 0.0f;
        _chargeJumpPower = 0.0f;

        _startY = transform.position.y;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        AudioObject.Release(ref _audioObjectLoop);
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
        if (PidTimer._isPaused) return;
        float dt = PidTimer._deltaTime;

        // Looks for players only while not moving and no music box is active.
        if (_moving == false && !MM.Get._enemyManager.ActiveMusicBox)
        {
            if (!_charging)
            {
                if (_waitTimer <= 0.0f)
                {
                    //Search for players near us
                    foreach (PlayerBase player in MM.Get._playerManager.GetPlayers())
                    {
                        float sign = Mathf.Sign(player._aabb._position.x - transform.position.x);
                        // Ray reaching from the bot's front edge, 0.1 beyond it, to the limit on
                        // the player's side.
                        float distSweeplLeft = (sign > 0f ? _maxX : _minX) - transform.position.x + (_width * 0.5f + 0.1f) * sign;
                        Vector3 start = transform.position + Vector3.up * 0.25f;
                        Vector3 end = start + Vector3.right * distSweeplLeft;
                        
                        //Debugging in editor
                        if (EditorInterface.Get._layerAI)
                        {
                            Debug.DrawLine(start, end);
                        }
                        //Timer is required so that player has time to escape if at the edge
                        if (player._inSmokeBomb == 0.0f && player._aabb.Intersects(start, end) && player.IsOnGround())
                        {
                            /*  If player is inside our bounds, check if player is on either our left or our right side
				                and set target to the side opposite to the player. */
                            if (player._aabb._position.x < transform.position.x)
                            {
                                _targetX = _minX;
                            }
                            else
                            {
                                _targetX = _maxX;
                            }
                            /* If our target is not the same as our current position, start charging
                             * Otherwise do nothing; we are at the positioned we requested to be in. */
                            if (Mathf.Abs(_targetX - transform.position.x) > float.Epsilon)
                            {
                                _dir = sign;
                                _speed = 0.0f;
                                _charging = true;
                                _chargeUpTimer = 0.0f;
                                _sleepAnimationTimer = 0.0f;
                                SetAngry(true);
                                CrossFadeAnim("charge", 0.0f);

                                // Small hop upward when it wakes; it decays at 35 per second and
                                // never sinks below the start height.
                                _chargeJumpPower = 6.0f;

                                AudioObject.Release(ref _audioObjectLoop);
                                MM.Get._audioManager.PlaySound(_audioAwake, false, transform.position);
                            }
                        }
                    }
                }
                else
                {
                    _waitTimer -= dt;
                }
            }
            else
            {
                _chargeUpTimer += dt;
                // Waits 0.3 s after noticing the player so a player at the edge can still get
                // away.
                if (_chargeUpTimer > 0.3f)
                {
                    _moving = true;
                    _charging = false;
                    CrossFadeAnim(_dir < 0.0f ? "accelerate_left" : "accelerate_right", 0.1f);
                    MM.Get._audioManager.PlaySound(_audioCharge, false, transform.position);
                    AudioObject.Release(ref _audioObjectLoop);
                    _audioObjectLoop = MM.Get._audioManager.PlaySound(_audioChargeLoop, true, transform);
                }
            }
        }

        _chargeJumpPower -= dt * 35.0f;
        Vector3 pos = transform.position;
        pos.y = Mathf.Max(_startY, pos.y + _chargeJumpPower * dt);
        transform.position = pos;

        // If bot is moving, move it and update end positions(braking) while moving
        if (_moving)
        {
            if (!MM.Get._enemyManager.ActiveMusicBox)
            {
                _speed += dt * _acceleration;
                SetAngry(true);
            }
            else
            {

                // A music box slows it to a stop, but it goes on until it reaches its target.
                _speed = Mathf.MoveTowards(_speed, 0.0f, dt * 5.0f);
            }

            if (_speed > _maxSpeed)
            {
                _speed = _maxSpeed;
            }

            string brakeAnim = _dir < 0f ? "brake_left" : "brake_right";

            Vector3 p = transform.position;
            if (_targetX < p.x)
            {
                p.x -= _speed * dt;
                if (p.x < _targetX)
                {
                    p.x = _targetX;
                    _moving = false;
                    // The bot waits out the brake clip plus 0.1 s before looking for players
                    // again.
                    _sleepAnimationTimer = _animation[brakeAnim].length;
                    _waitTimer = _sleepAnimationTimer + 0.1f;
                    if (!MM.Get._enemyManager.ActiveMusicBox)
                    {
                        CrossFadeAnim(brakeAnim, 0.1f);
                    }
                    MM.Get._audioManager.PlaySound(_audioStop, false, transform.position);
                    AudioObject.Release(ref _audioObjectLoop);
                }
            }
            else if (_targetX > p.x)
            {
                p.x += _speed * dt;
                if (p.x > _targetX)
                {
                    p.x = _targetX;
                    _moving = false;
                    _sleepAnimationTimer = _animation[brakeAnim].length;
                    _waitTimer = _sleepAnimationTimer + 0.1f;
                    if (!MM.Get._enemyManager.ActiveMusicBox)
                    {
                        CrossFadeAnim(brakeAnim, 0.1f);
                    }
                    MM.Get._audioManager.PlaySound(_audioStop, false, transform.position);
                    AudioObject.Release(ref _audioObjectLoop);
                }
            }
            // Also keeps an overshoot from a large step inside the area.
            p.x = Mathf.Clamp(p.x, _minX, _maxX);
            transform.position = p;
        }
        // A music box puts the bot back to sleep once any brake time has run out.
        if (MM.Get._enemyManager.ActiveMusicBox || _sleepAnimationTimer > 0.0f)
        {
            _sleepAnimationTimer -= dt;
            if (_sleepAnimationTimer <= 0.0f)
            {
                CrossFadeAnim("sleep_idle", 0.1f);
                this.SetAngry(false);
            }
        }

        _aabb._position = transform.position;
    }

    private void SetAngry(bool b)
    {
        _graphicsAngry.gameObject.SetActiveRecursively(b);
        _graphicsSleepy.gameObject.SetActiveRecursively(!b);
        _graphicsEyeL.gameObject.SetActiveRecursively(b);
        _graphicsEyeR.gameObject.SetActiveRecursively(b);
    }
}
