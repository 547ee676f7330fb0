/*
 * Runs a flying boss enemy through an intro dialog, a shield-and-shoot fight and a falling death.
 * Start sets up state and either waits for the dialog or calls StartFight directly. Update drives
 * the dialog hand-off, shooting, relocation and movement each unpaused frame. The OpenShield
 * coroutine rebuilds the shield parts and then enables damage. OnTouch only lets a gravity grape
 * hurt the boss while that flag is set and an outer-layer part is down; the hit strips the shield
 * and makes the boss aggressive for a while. When health reaches zero, OnDied flips Update into
 * falling mode until the director is told.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class Brice : EntityBase, ICollisionBehaviour, IInstanceReferencee
{
    public BriceEventDirector _director;
    public GameObject _prefabBriceBullet;
    public Lifebar _lifebar;
    public Vector3 _centerPosition;
    public DialogController _dialog;
    public GameObject _pickupPrefab;
    public Transform[] _pickupSpawnPoints;
    public GameObject _effectHit;
    public GameObject _effectHitFinal;
    public Damage _damage;
    public GameObject _lightFight;
    public GameObject _lightPostFight;
    public AudioClip _music;
    public AudioClip _musicLoop;
    public AudioClip _audioPostAmbience;
    public AudioClip _audioHit;
    public AudioClip _audioDie;
    public AudioClip _audioBlueStart;
    public AudioClip _audioBlueStop;
    public AudioClip _audioBlueLoop;
    /// <summary>
    /// Handle to the looping shield sound started in OnWasHit; it is released when the shield
    /// reopens and on destroy.
    /// </summary>
    AudioObject _audioObjectBlueLoop;
    public AudioClip[] _audioDialogAngry;
    public AudioClip[] _audioDialogHitShield;
    /// <summary>
    /// Last shield-hit voice line, kept so that OnShieldPartWasHit does not start a new line while
    /// one is still playing.
    /// </summary>
    AudioObject _audioObjectDialogHitShield;

    /// <summary>
    /// Length of the game pause when the final hit lands, measured in paused time by OnDied.
    /// </summary>
    public float _deafeatedPauseInSeconds = 0.5f;

    /// <summary>
    /// When set before Start runs, the intro dialog is skipped and the fight starts at once.
    /// </summary>
    [HideInInspector]
    public bool _skipToFight;

    int _health;
    int _maxHealth;
    Vector3 _velocity;
    Vector3 _targetPosition;
    float _relocationTimer;
    float _lifebarAlpha;
    /// <summary>
    /// Picks pickup types; seeded once in Start and advanced by a random step for each spawned
    /// pickup, so consecutive drops tend to differ.
    /// </summary>
    float _pickupRandomValue;

    /// <summary>
    /// Counts down from 20 s after each damaging hit; above zero the boss is aggressive, which
    /// shortens the shot interval and raises the speed cap.
    /// </summary>
    float _aggressiveTimer;
    float _shootTimer;
    /// <summary>
    /// While above zero no shots are fired; it is set to 2 s on shield open and on hit, and to 3 s
    /// after a burst.
    /// </summary>
    float _shootCooldown;
    /// <summary>
    /// Shots fired in the current burst; aggressive shots are not counted.
    /// </summary>
    int _shootCount;

    Transform _shield;
    Transform _shieldGP;
    Transform _shieldProtect;

    Transform _shieldInner;
    Transform _shieldMiddle;
    Transform _shieldOuter;

    /// <summary>
    /// All shield parts under _Shield, each tagged with a layer from 0 to 2; layer 2 is the one
    /// checked in OnTouch.
    /// </summary>
    private BriceShieldPart[] _shieldParts;

    /// <summary>
    /// True from Start until StartFight when the fight is not skipped; while true, Update only runs
    /// the dialog hand-off and OnTouch ignores contacts.
    /// </summary>
    bool _inDialog;
    bool _dialogStarted;

    bool _isDead;
    /// <summary>
    /// Set at the end of OpenShield and cleared by a damaging hit, so only one hit can land per
    /// shield cycle.
    /// </summary>
    bool _canTakeDamage;

    CollisionBehavior.Type ICollisionBehaviour._type { get { return CollisionBehavior.Type.enemy; } }

    void ICollisionBehaviour.OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        if (_inDialog)
        {
            // prevent change in state during dialog
            return;
        }

        // Contacts on the hurtPlayer collider only damage players whose collider accepts the
        // damage category; they never reach the grape logic below.
        if (args._myCollisionBehavior._id.Equals("hurtPlayer"))
        {
            if (icb._type == CollisionBehavior.Type.player)
            {
                IDamageable damageable = icb as IDamageable;
                if (damageable != null && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage))
                {
                    damageable.TakeDamage(_damage);
                }
            }
            return;
        }

        if (icb._type == CollisionBehavior.Type.gravityGrape)
        {
            GravityGrape grape = (GravityGrape)icb;

            // The boss is vulnerable only once at least one outer-layer part has been knocked out;
            // inner and middle parts do not count.
            bool outerLayerOpen = false;
            foreach (BriceShieldPart part in _shieldParts)
            {
                if (!part.IsActive() && part._layer == 2)
                {
                    outerLayerOpen = true;
                }
            }

            if (_canTakeDamage && outerLayerOpen)
            {
                grape.Remove();
                _health--;
                // Knockback of 22 units/s away from the grape, which is above every speed cap in
                // Update, so it decays only through damping.
                _velocity = (transform.position - grape.transform.position).normalized * 22.0f;
                _canTakeDamage = false;

                // A hit strips every shield part; OpenShield rebuilds them when the aggressive
                // phase ends.
                foreach (BriceShieldPart part in _shieldParts)
                {
                    part.Remove();
                }

                // With a maximum of 4, one hit takes the bar from 1.0 to 0.75.
                _lifebar._value = (float)_health / (float)_maxHealth;
                // Update subtracts dt and clamps to 0..1, so the bar stays fully visible for about
                // 3 s and then fades out over 1 s.
                _lifebarAlpha = 4.0f;

                if (_health <= 0)
                {
                    StartCoroutine(OnDied());
                }
                else
                {
                    blendInAnimPlusRedirect("damage", "angry_idle", 0.0f, 1.0f);

                    // Exceeds both relocation thresholds, so the boss picks a new spot on the next
                    // frame.
                    _relocationTimer = 999.0f;
                    _aggressiveTimer = 20.0f;

                    transform.FindChild("_Shakes/Hit").GetComponent<CameraModifier>().Activate();

                    Instantiate(_effectHit, transform.position, Quaternion.identity);
                    MM.Get._audioManager.PlaySound(_audioHit, false, transform.position);

                    // After one second this raises the protect shield and starts the blue loop
                    // sound, which OpenShield stops again.
                    StartCoroutine(OnWasHit());

                    _shootCooldown = 2.0f;
                }
            }
        }
    }

    public void ResolveReferences()
    {
        _director = ActivationControl.ResolveReference(_director);
        _dialog = ActivationControl.ResolveReference(_dialog);
    }

    public override void Start()
    {
        base.Start();

        _velocity = Vector3.zero;
        _position = _targetPosition = transform.position;
        _relocationTimer = 0.0f;

        // Each damaging hit removes one point, so Normal needs 3 hits and Hard needs 4.
        _maxHealth = 3;
        if (MM.Get._gameManager.CurrentDifficulty == GameManager.Difficulty.Hard)
        {
            _maxHealth = 4;
        }
        _health = _maxHealth;

        _shootTimer = 0.0f;
        _shootCooldown = 0.0f;
        _shootCount = 0;

        _isDead = false;

        _aggressiveTimer = 0.0f;
        _dialogStarted = false;

        _pickupRandomValue = UnityEngine.Random.value;
        
        _canTakeDamage = false;

        _animation = transform.FindChild("_Graphics").animation;
        _animation["normal_idle"].wrapMode = WrapMode.Loop;
        _animation["angry_idle"].wrapMode = WrapMode.Loop;
        _animation["falling_loop"].wrapMode = WrapMode.Loop;
        _animation["in_place"].wrapMode = WrapMode.Once;

        _animation["normal_idle_dialog"].wrapMode = WrapMode.Loop;
        _animation["normal_talk_dialog"].wrapMode = WrapMode.Loop;
        _animation["normal_listen_dialog"].wrapMode = WrapMode.Loop;

        transform.FindChild("_Collision").GetComponent<CollisionBehavior>().RegisterListner(this);
        transform.FindChild("_CollisionHurtPlayer").GetComponent<CollisionBehavior>().RegisterListner(this);

        _shield = transform.FindChild("_Shield");
        _shieldGP = transform.FindChild("_ShieldGP");
        _shieldProtect = transform.FindChild("_ShieldProtect");

        _shieldInner = _shield.FindChild("inner_ctrl");
        _shieldMiddle = _shield.FindChild("middle_ctrl");
        _shieldOuter = _shield.FindChild("outer_ctrl");

        _shieldParts = _shield.GetComponentsInChildren<BriceShieldPart>();

        // The grand-prix shield and the protect shield start hidden, with their mesh colliders
        // disabled as well.
        SetActiveRecursively(_shieldGP.gameObject, false);
        SetActiveRecursively(_shieldProtect.gameObject, false);

        _lifebar.CreateDelimiters(_maxHealth);
        _lifebar._float = false;
        _lifebar._hideFirstFame = true;
        _lifebarAlpha = 0.0f;

        _lightFight.SetActiveRecursively(true);
        _lightPostFight.SetActiveRecursively(false);

        // With the skip flag, player input is enabled here because the dialog path in Update that
        // normally does it is bypassed.
        if (_skipToFight)
        {
            foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
            {
                pb._canSuperIdle = true;
                pb.GetInput().SetAllInputDisabled(false);
                MM.Get._playerManager.SetTeleport(pb, true);
            }
            _inDialog = false;
            PlayAnim("normal_idle_dialog");
            StartFight();
        }
        else
        {
            // Plays the entrance animation and then idles; Update starts the dialog once this is
            // far enough along.
            blendInAnimPlusRedirect("in_place", "normal_idle_dialog", 0.0f, 0.0f);
            _inDialog = true;
        }
    }

    public void StartFight()
    {
        _inDialog = false;
        StartCoroutine(OpenShield());

        MM.Get._audioManager.PlayMusic(_music, _musicLoop, 0.0f, true);

        // The first target is 5 units above the spawn point, so the boss rises as the fight
        // begins.
        _targetPosition = _position + Vector3.up * 5.0f;

        MM.Get._gameState.SetFlag("spokenToBriceMasterPlan", true);

        _director._checkPoint.gameObject.SetActiveRecursively(true);
        _director._cameraModifierFight.gameObject.SetActiveRecursively(true);
        _director._cameraModifierFight.Activate();

        foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
        {
            pb.TurnHat();
            pb._hud.SetVisible(true);
            MM.Get._playerManager.SetTeleport(pb, true);
        }
    }

    public override void Update()
    {
        if (PidTimer._isPaused)
        {
            return;
        }

        base.Update();
        float dt = PidTimer._deltaTime;

        // Goes negative while hidden; only the clamped value reaches the lifebar.
        _lifebarAlpha -= dt;
        _lifebar.SetAlpha(Mathf.Clamp01(_lifebarAlpha));

        if (_inDialog)
        {
            if (!_dialogStarted)
            {
                // The dialog starts once the boss idles or the entrance animation has passed 3.33
                // s, and only once thanks to _dialogStarted.
                bool isIdle = _animation.IsPlaying("normal_idle_dialog");
                bool isInPlace = _animation.IsPlaying("in_place");

                if (isInPlace)
                {
                    isInPlace = _animation["in_place"].time > 3.3333333f;
                }

                if (isIdle || isInPlace)
                {
                    foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
                    {
                        pb._canSuperIdle = true;
                        pb.GetInput().SetAllInputDisabled(false);
                    }
                    _dialog.Interact(MM.Get._playerManager.GetPlayer(0));
                    _dialogStarted = true;
                }
            }
            updateAnimRedirects();
            return;
        }

        // When the aggressive phase expires, the shield is reopened, which also restarts the shot
        // cooldown.
        if (IsAggressive())
        {
            _aggressiveTimer -= dt;
            if (_aggressiveTimer < 0.0f)
            {
                _aggressiveTimer = 0.0f;
                StartCoroutine(OpenShield());
            }
        }

        _shootCooldown -= dt;
        if (_shootCooldown <= 0.0f && !_isDead)
        {
            _shootTimer += dt;

            // Crazy already excludes aggressive, so at most one override applies: 1.3 s normally,
            // 0.3 s aggressive, 0.5 s crazy.
            float shootInterval = 1.3f;
            if (IsAggressive())
            {
                shootInterval = 0.3f;
            }
            if (IsCrazy())
            {
                shootInterval = 0.5f;
            }

            if (_shootTimer > shootInterval)
            {
                // Outside the aggressive phase the next shot gets up to 0.25 s of random head
                // start, so intervals vary slightly.
                _shootTimer = IsAggressive() ? 0.0f : UnityEngine.Random.value * 0.25f;
                PlayerBase randomPlayer = MM.Get._playerManager.GetRandomPlayer();
                if (randomPlayer != null)
                {
                    GameObject go = MM.Get._prefabPoolManager.GetInstance(_prefabBriceBullet, transform.position, Quaternion.identity);
                    go.transform.parent = transform.parent;
                    BriceBullet bb = go.GetComponent<BriceBullet>();
                    bb.Initialize(this, randomPlayer, IsAggressive(), IsCrazy());

                    // Bursts are 3 shots normally and 5 when crazy, each followed by a 3 s pause;
                    // aggressive fire has no burst limit.
                    if (!IsAggressive())
                    {
                        _shootCount++;
                        if ((IsCrazy() && _shootCount == 5) || 
                            (!IsCrazy() && _shootCount == 3))
                        {
                            _shootCooldown = 3.0f;
                            _shootCount = 0;
                        }
                    }
                }
            }


        }

        // find new position
        if (!_isDead)
        {
            PlayerBase closestPlayer = MM.Get._playerManager.GetClosestPlayer(_position);
            if (closestPlayer != null)
            {
                // Relocation time only builds up while the boss is within 1 unit of its current
                // target.
                bool movedToNewPosition = (_targetPosition - _position).sqrMagnitude > 1.0f;

                if (!movedToNewPosition)
                {
                    _relocationTimer += dt;
                    if (!IsAggressive())
                    {
                        float distToPlayer = (closestPlayer._aabb._position - _position).magnitude;
                        // The timer runs faster when a player is close; in the normal state with a
                        // player within 6 units it gains 6·dt per frame, so the 10 s threshold is
                        // reached in about 1.7 s.
                        if (IsCrazy())
                        {
                            if (distToPlayer < 12.0f)
                            {
                                _relocationTimer += dt * 5.0f;
                            }
                        }
                        else
                        {
                            if (distToPlayer < 6.0f)
                            {
                                _relocationTimer += dt * 5.0f;
                            }
                            if (distToPlayer > 20.0f)
                            {
                                _relocationTimer += dt * 1.0f;
                            }
                        }

                        // Adds urgency when a player is above the boss: the strongest value among
                        // all players is kept.
                        float minIntensity = 0.0f;
                        foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
                        {
                            Vector3 delta = pb._aabb._position - _position;
                            float a = Vector3.Dot(Vector3.up, delta.normalized);
                            if (a > 0.6f)
                            {
                                // The angle from vertical maps a dot of 0.6 to 0 and 0.7 or more
                                // to 1.
                                float intensity = Mathf.Clamp01((a - 0.6f) / (0.7f - 0.6f));

                                // Distance maps 7 units or less to 1 and 20 or more to 0; a player
                                // straight above at 13.5 units gives 1·0.5, so 2.5·dt is added.
                                float t = Mathf.Clamp01(1.0f - (delta.magnitude - 7.0f) / (20.0f - 7.0f));

                                minIntensity = Mathf.Max(minIntensity, intensity * t); 
                            }
                        }
                        _relocationTimer += dt * minIntensity * 5.0f;
                    }
                }
                // This check sits outside the target-reached branch, so the 999 set on a hit
                // forces a move even while the boss is travelling.
                if (_relocationTimer > (IsCrazy() ? 1.0f : 10.0f))
                {
                    int staticLayer = Masks.Get("Static");
                    // Up to 30 random candidates are tried; if all fail, the timer stays high and
                    // the search repeats next frame.
                    for (int i = 0; i < 30; i++)
                    {
                        float angle = UnityEngine.Random.value * Mathf.PI * 2;
                        float distance = UnityEngine.Random.Range(10.0f, 18.0f);

                        Vector3 newTargetPosition = closestPlayer._aabb._position;
                        newTargetPosition.x += Mathf.Cos(angle) * distance;
                        newTargetPosition.y += Mathf.Sin(angle) * distance + 3;
                        newTargetPosition.z = 0.0f;

                        // Candidates lie 10 to 18 units from the closest player and 3 units
                        // higher, and must stay within 22 units of _centerPosition.
                        bool positionIsAcceptable = (newTargetPosition - _centerPosition).sqrMagnitude < 22.0f * 22.0f;
                        bool positionIsNice = MM.Get._playerManager.GetClosestPlayer(newTargetPosition, 8.0f) == null;
                        // Despite the name, this is true when the candidate is closer than 10
                        // units, and such candidates are rejected.
                        bool movedTooFar = (newTargetPosition - _position).sqrMagnitude < 10.0f * 10.0f;
                        bool forcePositionIsNice = positionIsNice;
                        if (IsCrazy())
                        {
                            // When crazy, no player may be within 10 units instead of 8, but a 10%
                            // chance lets a crowded spot through anyway.
                            forcePositionIsNice = MM.Get._playerManager.GetClosestPlayer(newTargetPosition, 10.0f) == null || UnityEngine.Random.value < 0.1f;
                        }

                        // A candidate is also rejected if static geometry lies within 2 units of
                        // it.
                        if (!movedTooFar && positionIsAcceptable && forcePositionIsNice && !Physics.CheckSphere(newTargetPosition, 2.0f, staticLayer))
                        {
                            _targetPosition = newTargetPosition;
                            _relocationTimer = 0.0f;
                            break;
                        }
                    }
                }
            }
        }

        if (!_isDead)
        {
            // move towards target position
            Vector3 delta = _targetPosition - _position;

            // Acceleration eases off inside 5 units; at 2.5 units away it runs at half strength.
            float factor = Mathf.Clamp01(delta.magnitude / 5.0f);

            float speed = 5.0f;
            if (IsCrazy())
            {
                speed = 10.0f;
            }

            // The step is capped by the remaining distance, so the pull never overshoots the
            // target.
            Vector3 updateVelocity = delta.normalized * Mathf.Min(speed * factor * dt, delta.magnitude);
            // Two slightly different frequencies (0.2 and 0.22 Hz) add a drifting bob on top of
            // the pull toward the target.
            updateVelocity.x += Mathf.Sin(PidTimer._time * Mathf.PI * 2 * 0.2f) * 1.9f * dt;
            updateVelocity.y += Mathf.Sin(PidTimer._time * Mathf.PI * 2 * 0.22f) * 1.7f * dt;

            float maxVelocity = 10.0f;
            if (IsAggressive())
            {
                maxVelocity = 14.0f;
            }
            if (IsCrazy())
            {
                maxVelocity = 15.0f;
            }

            // Above the cap, for example just after the 22 units/s knockback, the pull only bends
            // the direction and keeps the speed.
            if (_velocity.sqrMagnitude > maxVelocity * maxVelocity)
            {
                _velocity = (_velocity + updateVelocity).normalized * _velocity.magnitude;
            }
            else
            {
                _velocity += updateVelocity;
                if (_velocity.sqrMagnitude > maxVelocity * maxVelocity)
                {
                    _velocity = _velocity.normalized * maxVelocity;
                }
            }
        }
        else
        {
            // When dead, gravity is 20 units/s² with a terminal speed of 25; falling below y =
            // -100 tells the director and stops this frame's update.
            _velocity.y = Mathf.Max(_velocity.y - dt * 20.0f, -25.0f);
            if (_position.y < -100.0f)
            {
                _director.OnBriceDied();
                return;
            }
        }

        // damping
        _velocity -= _velocity * Mathf.Min(1.5f * dt, _velocity.magnitude);

        _position += _velocity * dt;

        if (EditorInterface.Get._layerGameplay)
        {
        }

        // The three shield rings turn at 0.2, -0.4 and 0.6 rad/s, so neighbouring rings
        // counter-rotate.
        _shieldInner.RotateAroundLocal(Vector3.forward, 1.0f * dt * 0.2f);
        _shieldMiddle.RotateAroundLocal(Vector3.forward, -2.0f * dt * 0.2f);
        _shieldOuter.RotateAroundLocal(Vector3.forward, 3.0f * dt * 0.2f);

        _shieldGP.RotateAroundLocal(Vector3.forward, -3.0f * dt * 0.2f);

        transform.position = _position;

        updateAnimRedirects();
    }

    /// <summary>
    /// Reopens the shield over several frames; damage is only enabled at its end, after the rebuild
    /// and the pickups.
    /// </summary>
    private IEnumerator OpenShield()
    {
        // Blocks shooting while the shield animation and rebuild play.
        _shootCooldown = 2.0f;
        yield return new WaitForEndOfFrame();
        blendInAnimPlusRedirect("open_shield", "normal_idle", 0.2f, 1.0f);

        // Waits for the open_shield animation before the protect shield is removed.
        yield return new WaitForSeconds(1.3333334f);

        SetActiveRecursively(_shieldProtect.gameObject, false);

        AudioObject.Release(ref _audioObjectBlueLoop);
        MM.Get._audioManager.PlaySound(_audioBlueStop, false, transform.position);
        MM.Get._audioManager.PlaySound(_audioDialogAngry[(int)UnityEngine.Random.Range(0, _audioDialogAngry.Length)], false, transform.position);

        // When crazy, the grand-prix shield is shown instead of the parts being rebuilt, and the
        // removed parts stay down.
        if (IsCrazy())
        {
            SetActiveRecursively(_shieldGP.gameObject, true);
        }
        else
        {
            // Rebuilds the outer layer first, then middle, then inner, reviving each inactive part
            // in random order 0.05 s apart.
            int layer = 2;
            while (true)
            {
                int count = 0;
                foreach (BriceShieldPart bsp in _shieldParts)
                {
                    if (!bsp.IsActive() && bsp._layer == layer)
                    {
                        count++;
                    }
                }

                // The index is picked at random and i only advances on a match, so picks of active
                // parts or other layers just retry.
                for (int i = 0; i < count; )
                {
                    int r = (int)(UnityEngine.Random.value * _shieldParts.Length);
                    BriceShieldPart bsp = _shieldParts[r];

                    if (bsp._layer == layer && !bsp.IsActive())
                    {
                        i++;
                        bsp.Revive();
                        yield return new WaitForSeconds(0.05f);
                    }
                }
                if (--layer < 0)
                {
                    break;
                }
            }
        }

        // Two new pickups appear each time the shield reopens.
        SpawnPickups();

        _canTakeDamage = true;
    }

    /// <summary>
    /// Spawns two pickups at random spawn points, keeping them apart from each other and from every
    /// BackpackItemPickup already in the scene.
    /// </summary>
    void SpawnPickups()
    {
        BackpackItemPickup[] uniques = (BackpackItemPickup[])FindObjectsOfType(typeof(BackpackItemPickup));
        List<BackpackItemPickup> pickups = new List<BackpackItemPickup>();
        foreach (BackpackItemPickup p in uniques)
        {
            pickups.Add(p);
        }

        int max = 2;

        for (int i = 0; i < max; i++)
        {
            for (int j = 0; j < 30; j++)
            {
                // Up to 30 spawn points are tried per pickup; if every try collides, that pickup
                // is skipped.
                Vector3 spawnPosition = _pickupSpawnPoints[UnityEngine.Random.Range(0, _pickupSpawnPoints.Length)].position;

                bool collideWithOtherDrop = false;
                foreach (BackpackItemPickup p in pickups)
                {
                    // Squared distance under 5 means closer than about 2.24 units.
                    if ((p.transform.position - spawnPosition).sqrMagnitude < 5.0f)
                    {
                        collideWithOtherDrop = true;
                    }
                }
                if (collideWithOtherDrop == false)
                {
                    GameObject instance = (GameObject)Instantiate(_pickupPrefab, spawnPosition, Quaternion.identity);
                    BackpackItemPickup pickup = instance.GetComponent<BackpackItemPickup>();
                    pickup._isUnique = false;
                    pickups.Add(pickup);

                    // The step of 0.1 to 0.8 wraps around 1; for example 0.7 + 0.5 gives 0.2,
                    // which selects LifeVest.
                    _pickupRandomValue = (_pickupRandomValue + UnityEngine.Random.Range(0.1f, 0.8f)) % 1.0f;

                    // Normal gives counts of 3 for everything except LifeVest. The other
                    // difficulties give 1 of each.
                    if (MM.Get._gameManager.CurrentDifficulty == GameManager.Difficulty.Normal)
                    {
                        if (_pickupRandomValue < 0.4f)
                        {
                            pickup._itemType = BackpackItem.Type.LifeVest;
                            pickup._count = 1;
                        }
                        else if (_pickupRandomValue < 0.8f)
                        {
                            pickup._itemType = BackpackItem.Type.BurstBeam;
                            pickup._count = 3;
                        }
                        else if (_pickupRandomValue < 0.9f)
                        {
                            pickup._itemType = BackpackItem.Type.Bomb;
                            pickup._count = 3;
                        }
                        else
                        {
                            pickup._itemType = BackpackItem.Type.SmokeBomb;
                            pickup._count = 3;
                        }
                    }
                    else
                    {
                        if (_pickupRandomValue < 0.4f)
                        {
                            pickup._itemType = BackpackItem.Type.LifeVest;
                            pickup._count = 1;
                        }
                        else if (_pickupRandomValue < 0.8f)
                        {
                            pickup._itemType = BackpackItem.Type.BurstBeam;
                            pickup._count = 1;
                        }
                        else if (_pickupRandomValue < 0.9f)
                        {
                            pickup._itemType = BackpackItem.Type.Bomb;
                            pickup._count = 1;
                        }
                        else
                        {
                            pickup._itemType = BackpackItem.Type.SmokeBomb;
                            pickup._count = 1;
                        }
                    }

                    break;
                }
            }
        }

    }

    /// <summary>
    /// Halves the remaining aggressive time, so a fresh 20 s phase ends after 10 s if a bullet hits
    /// a player at once.
    /// </summary>
    public void OnPlayerWasHitByBullet()
    {
        if (IsAggressive())
        {
            _aggressiveTimer *= 0.5f;
        }
    }

    public Vector3 GetShootPosition()
    {
        return transform.position;
    }

    public bool IsAggressive()
    {
        return _aggressiveTimer > 0.0f;
    }

    /// <summary>
    /// True only at 1 health once the aggressive phase after the hit has ended; this makes the boss
    /// faster, more mobile and switches it to 5-shot bursts.
    /// </summary>
    public bool IsCrazy()
    {
        return _health == 1 && !IsAggressive();
    }

    /// <summary>
    /// Runs the death sequence; the pause loop uses paused time because the game is halted while it
    /// waits.
    /// </summary>
    private IEnumerator OnDied()
    {
        MM.Get._trophyManager.UnlockGamerPicture(TrophyManager.GamerPicture.GAMER_PICTURE_BRICE);

        MM.Get._audioManager.PlaySound(_audioDie, false, transform.position);

        MM.Get._gameManager.PauseGame();
        float t = PidTimer._pausedTime;
        while (PidTimer._pausedTime - t < _deafeatedPauseInSeconds)
        {
            yield return null;
        }
        MM.Get._gameManager.UnpauseGame();

        // Set only after the pause, and from here on Update stops shooting and steering and lets
        // the boss fall.
        _isDead = true;
        blendInAnimPlusRedirect("falling_start", "falling_loop", 0.0f, 0.0f);

        transform.FindChild("_Shakes/HitFinal").GetComponent<CameraModifier>().Activate();

        Instantiate(_effectHitFinal, transform.position, Quaternion.identity);

        MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, 0.0f);

        SetActiveRecursively(_shieldGP.gameObject, false);

        for (int i = 0; i < BriceBullet._bullets.Count; i++)
        {
            BriceBullet._bullets[i].Kill();
            i--;
        }

        _lightFight.SetActiveRecursively(false);
        _lightPostFight.SetActiveRecursively(true);

        MM.Get._audioManager.PlayAndTurnOff(_audioPostAmbience, 0.0f);
    }

    /// <summary>
    /// Changes the active state of the object and its children and sets enabled on every mesh
    /// collider on it and below.
    /// </summary>
    private void SetActiveRecursively(GameObject go, bool b)
    {
        go.SetActiveRecursively(b);
        MeshCollider[] cols = null;
        cols = go.GetComponents<MeshCollider>();
        foreach (MeshCollider col in cols)
        {
            col.enabled = b;
        }
        cols = go.GetComponentsInChildren<MeshCollider>();
        foreach (MeshCollider col in cols)
        {
            col.enabled = b;
        }
    }

    /// <summary>
    /// Starts a random shield-hit voice line only when no earlier line is still playing.
    /// </summary>
    public void OnShieldPartWasHit(BriceShieldPart bsp)
    {
        if (_audioObjectDialogHitShield == null || !_audioObjectDialogHitShield._source.isPlaying)
        {
            _audioObjectDialogHitShield = MM.Get._audioManager.PlaySound(_audioDialogHitShield[(int)UnityEngine.Random.Range(0, _audioDialogHitShield.Length)], false, transform.position);
        }
    }

    /// <summary>
    /// Raises the protect shield one second after a non-fatal hit, unless the boss has died or been
    /// destroyed in the meantime.
    /// </summary>
    private IEnumerator OnWasHit()
    {
        yield return new WaitForSeconds(1.0f);
        if (!_isDead && transform != null)
        {
            MM.Get._audioManager.PlaySound(_audioDialogAngry[(int)UnityEngine.Random.Range(0, _audioDialogAngry.Length)], false, transform.position);
            SetActiveRecursively(_shieldProtect.gameObject, true);
            MM.Get._audioManager.PlaySound(_audioBlueStart, false, transform.position);
            _audioObjectBlueLoop = MM.Get._audioManager.PlaySound(_audioBlueLoop, true, transform);
        }
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(_centerPosition, 1.0f);
    }

    /// <summary>
    /// Releases both held sound handles so that no loop outlives the boss.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        AudioObject.Release(ref _audioObjectDialogHitShield);
        AudioObject.Release(ref _audioObjectBlueLoop);
    }
}
