/*
 * Runs a three-phase flying boss fight: a loop of flying, then preparing, then bombing sweeps,
 * broken by a stunned open-head window and a shooting run, with a death sequence when health runs
 * out. Update drives the state machine from SetState. Each per-state movement method only adds
 * acceleration to the shared _velocity, and UpdateVelocity then clamps, damps and applies it once
 * per frame. Health feeds GetMod, a 1–3 anger level that scales speed, picks bullet patterns,
 * swaps collision meshes and sizes the body. Enemies spawned by coroutines are tracked in two
 * index-aligned lists that Update prunes. Player items are taken when combat starts and dropped
 * back on death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Crook : PidBehaviour, ICollisionBehaviour, IDamageable, IInstanceReferencee
{
    /// <summary>
    /// INACTIVE is the default value of _currentState, so the boss stays idle until StartCombat
    /// moves it to FLYING; Update and LateUpdate return early while it is INACTIVE.
    /// </summary>
    public enum State : int
    {
        INACTIVE = 0,

        FLYING = 1,
        SHOOTING = 2,
        PREPARING = 3,
        BOMBING = 4,
        OPEN_HEAD = 5,
    }

    //To keep track of patterns
    class BombingPattern
    {
        /// <summary>
        /// Fractions from 0 to 1 along one bombing sweep, interpolated between the sweep's start x
        /// and end x in PathMovement; a bomb drops when the boss passes each one in order.
        /// </summary>
        public float[] _positions;
        public BombingPattern(int count)
        {
            _positions = new float[count];
        }
    }

    /// <summary>
    /// One shooting run: _positions[i] indexes _bulletSpawns and _delay[i] is the seconds of
    /// _bulletTimer needed before shot i fires.
    /// </summary>
    class BulletPattern
    {
        public int[] _positions;
        public float[] _delay;
        public BulletPattern(int count)
        {
            _positions = new int[count];
            _delay = new float[count];
        }
    }

    /// <summary>
    /// One enemy wave: _positions index _enemySpawns, _enemyType indexes both _enemies and _items,
    /// and _delay is the wait in seconds before each spawn.
    /// </summary>
    class EnemyPattern
    {
        public int[] _positions;
        public int[] _enemyType;
        public float[] _delay;
        public EnemyPattern(int count)
        {
            _positions = new int[count];
            _delay = new float[count];
            _enemyType = new int[count];
        }
    }

    /// <summary>
    /// Shape of a bombing run: _width is the horizontal sweep length and _y the height above the
    /// player where PreparingMovement parks before the sweep.
    /// </summary>
    class BombMovement
    {
        public Vector3 _dir;
        public float _y;
        public float _width;
    }

    /// <summary>
    /// Base factor applied to _velocity when moving the transform; UpdateVelocity multiplies it by
    /// the anger scale (1.0, 1.25 or 1.5).
    /// </summary>
    private const float REGULAR_MOVESPEED = 2.5f;
    private const float MAX_SPEED_X = 1.5f;
    private const float MAX_SPEED_Y = 0.75f;
    private const float MAX_SPEED_BOMBING_X = 3f;
    private const float MAX_SPEED_BOMBING_Y = 1f;
    private const float MAX_SPEED_LEAVING_Y = 3f;

    private const float REGULAR_ACC = 1.75f;
    private const float BOMBING_ACC = 2.25f;
    private const float SHOOTING_ACC = 3.5f;

    public Transform _bombPrefab;
    public Transform _redBombPrefab;
    public Transform _bulletPrefab;
    public Transform _smokePrefab;
    public Transform[] _enemies;

    public Transform _startPoint;

    public Transform _shootingPoint;

    public Transform _lidJoint;
    public Transform _spineJoint;
    public Transform _spine1Joint;
    public Transform _hipJoint;
    public Transform _gunJoint;
    public Transform _bombJoint;

    public Transform _leftEye;
    public Transform _rightEye;
    public Transform _playerPosition;

    public GameObject _deathEffect;

    public Spline _path;

    public Spline _deathPath;

    public AppearingPlatform[] _appearingPlatforms;

    public FoldBehavior[] _foldingSprings;

    public Transform[] _bulletSpawns;
    public Transform[] _enemySpawns;

    public DropItemsObject[] _items;
    public Mesh[] _collisionMeshes;

    public CameraModifier _originalMod;
    public CameraModifier _shootingMod;
    public CameraModifier _shootShake;
    public CameraModifier _deathShake;

    public EnemyLifebar _lifeBar;

    public AudioClip _idleSound;
    public AudioClip _bombSound;
    public AudioClip _goldenBombSound;
    public AudioClip _hitSound;
    public AudioClip _hitGrowSound;
    public AudioClip _openHeadSound;
    public AudioClip _closeHeadSound;
    public AudioClip _shakeGunSound;
    public AudioClip _deathSound;
    public AudioClip _dizzySound;

    public AudioClip[] _bankSounds;
    public AudioClip[] _fireSounds;
    public AudioClip[] _hurtSounds;
    public AudioClip[] _moveSounds;

    AudioObject _idleObject;
    AudioObject _dizzyObject;
    AudioObject _shakeObject;

    public Animation _animation;

    public Damage _damage;

    State _currentState;
    int _currentBulletPattern = -1;
    int _currentMovement;
    int _currentBomb;
    int _currentBullet;
    int _currentPattern;

    /// <summary>
    /// Number of sweep ends reached in the current BOMBING run; the run goes back to FLYING on the
    /// fourth.
    /// </summary>
    int _laps;
    /// <summary>
    /// Bombs dropped by sweeps since the last red bomb or the start of the run; each one raises the
    /// red-bomb chance in DropBomb by 1/21.
    /// </summary>
    int _bombsDropped;
    /// <summary>
    /// Counts FLYING-phase waves that did not use the last enemy pattern; SpawnEnemies adds it to
    /// the random pick so the last pattern becomes certain after enough misses.
    /// </summary>
    int _nonVestDrops;

    Transform _bombPos;
    Transform _bulletPos;

    float _pathPos;
    float _sinTime;
    float _sinTime2;
    float _bulletTimer;
    /// <summary>
    /// Seconds left in the current FLYING phase before PREPARING; SetState rerolls it to 5–12 s.
    /// </summary>
    float _flyingTimer = 3.0f;
    float _startX;
    float _dir;
    float _openHeadTimer;
    /// <summary>
    /// Extra value added to _health only inside GetMod and the life bar divisor; Start sets it to 4
    /// on Normal so a smaller health pool starts at the same anger level.
    /// </summary>
    float _healtMod;
    /// <summary>
    /// Countdown to the next random bomb, which only ticks while FLYING.
    /// </summary>
    float _randomBombTimer;
    /// <summary>
    /// Countdown to the next single random shot; at 0 it also acts as a flag that the shot
    /// animation sequence in Update is in progress.
    /// </summary>
    float _randomBulletTimer;
    float _health = 12.0f;
    /// <summary>
    /// Uniform scale for the spine joint set by Bump and Enlarge and applied every LateUpdate.
    /// </summary>
    float _spineSize = 1.0f;
    /// <summary>
    /// Rest height of the hip joint, captured in Start so LateUpdate can bob it around a fixed
    /// value instead of drifting.
    /// </summary>
    float _hipJointPos;

    bool _dead;
    bool _stolenItems;

    Vector3 _endPoint;
    Vector3 _velocity = Vector3.zero;
    Vector3 _spine1Scale = Vector3.one;

    /// <summary>
    /// Current speed caps; UpdateVelocity eases them toward per-state limits rather than snapping,
    /// so speed changes smoothly between states.
    /// </summary>
    Vector2 _maxSpeed = new Vector2(MAX_SPEED_X, MAX_SPEED_Y);

    /// <summary>
    /// Index-aligned with _activeEnemies: entry i of each list belongs to the same spawned enemy,
    /// so both must be added and removed together.
    /// </summary>
    List<FoldBehavior> _folds;
    List<EnemyBase> _activeEnemies;

    BombingPattern[] _bombingPattern;
    BombMovement[] _movements;
    EnemyPattern[] _enemyPatterns;
    BulletPattern[] _bulletPatterns;

    /// <summary>
    /// Copies of the equippable backpack items taken in StealItems, kept for ItemDropDelay to
    /// scatter on death.
    /// </summary>
    BackpackItem[] _playerItems;

    GameObject _collision;
    GameObject _collision2;
    /// <summary>
    /// Rest local position of both collision objects, which LateUpdate offsets by the same bob as
    /// the hip.
    /// </summary>
    Vector3 _collisionPos;

    private int GetMod
    {
        get
        {
            // Turns health into an anger level of 1 to 3 by quarters of 12. With _healtMod 0: 12
            // or 9 health gives ceil(3 or 2.25)=3, so 4-3=1; 8 gives 2; 4 gives 3. At 0 health the
            // clamp gives 0, and the outer Max raises it back to 1.
            return Mathf.Max(1, Mathf.Clamp(4 - Mathf.CeilToInt((_health + _healtMod) / 4.0f), 0, 3));
        }
    }

    public bool LidOpen()
    {
        // True only during the ten-second vulnerable window that OpenHeadMovement starts when the
        // boss reaches its hover point.
        return _openHeadTimer > 0;
    }

    public void InstantKill()
    {
        // Setting health to 1 first makes the single point of damage land exactly on 0, which is
        // the value the death branch in Damage checks for.
        _health = 1; Damage(1);
    }

    public void Damage(float d)
    {
        // The anger level is read before the health change so the branches below can tell whether
        // this hit crossed a quarter boundary.
        int mod = GetMod;

        _health -= d;
        // The divisor is the full pool: 12 on Hard, and 12-3=9 on Normal where _healtMod is 4. For
        // example, on Normal at 6 health the target is 1-6/9≈0.33.
        _lifeBar._target = 1.0f - _health / (12 - Mathf.Max(_healtMod - 1.0f, 0.0f));
        _lifeBar.LightUp();
        if (mod != GetMod && _health > 0)
        {
            // Mesh index is GetMod-2, so crossing into level 2 uses mesh 0 and level 3 uses mesh
            // 1; level 1 can never be reached here because health only drops.
            _collision.GetComponent<MeshCollider>().sharedMesh = _collisionMeshes[GetMod - 2];
            _collision2.GetComponent<MeshCollider>().sharedMesh = _collisionMeshes[GetMod - 2];
        }

        if (_health == 0.0f)
        {
            // Stops the Bump, Enlarge, spawn, bomb and item coroutines so they no longer touch the
            // body or spawn enemies; DeathScale and ItemDropDelay are started after this call.
            StopAllCoroutines();
            _lifeBar._parent = null;
            _deathEffect.SetActiveRecursively(true);
            _dead = true;
            DropItems();
            StartCoroutine(DeathScale());
            // Folds away every enemy still alive so Update removes and destroys them.
            FoldEverything();

            _collision.active = false;
            _collision2.active = false;

            // The flag lets Start tear the encounter down at once on a later load instead of
            // fighting again.
            MM.Get._gameState.SetFlag("crook_defeated", true);
            MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, 0.0f);

            //Disable some platforms
            EventAction action = new EventAction();
            action.eventType = EventAction.EventActionType.Deactivate;
            foreach (AppearingPlatform plat in _appearingPlatforms)
            {
                if (plat._active)
                    plat.OnActivateEvent(action);
            }
            //Open springs
            foreach (FoldBehavior springs in _foldingSprings)
            {
                springs.Fold();
            }
            //Checkpoint
            MM.Get._gameState.SetCheckPoint(_playerPosition.position + Vector3.up * MAX_SPEED_Y, 1);
        }
        else
        {
            // Restarting lift from 0 each hit replays the flinch even when hits come in quick
            // succession.
            _animation["lift"].normalizedTime = 0;
            _animation.CrossFade("lift");
            // A hit that raises the anger level grows the body permanently with Enlarge; other
            // hits only pulse it with Bump. The running Bump is stopped first so two coroutines
            // don't both write _spineSize.
            if (mod != GetMod)
            {
                MM.Get._audioManager.PlaySound(_hitGrowSound, false, transform);
                StopCoroutine("Bump");
                StartCoroutine("Enlarge");
            }
            else
            {
                MM.Get._audioManager.PlaySound(_hitSound, false, transform);
                StopCoroutine("Bump");
                StartCoroutine("Bump");
            }
        }
    }

    void FoldEverything()
    {
        // _activeEnemies is still null if this runs from Start's defeated branch, which comes
        // before the lists are created.
        if (_activeEnemies != null)
        {
            for (int i = 0; i < _activeEnemies.Count; i++)
            {
                if (_activeEnemies[i])
                    _folds[i].Fold();
            }
        }
    }

    /// <summary>
    /// On Normal, the boss starts at 9 health with _healtMod 4. GetMod then sees (9+4)/4 and so
    /// begins at the same anger curve as 12 health.
    /// </summary>
    public override void Start()
    {
        // Runs before the defeated check so GetMod and the life bar use the Normal values from the
        // first frame.
        if (MM.Get._gameManager.CurrentDifficulty == GameManager.Difficulty.Normal)
        {
            _health = 9; _healtMod = 4;
        }

        //Start looking at where we left
        if (MM.Get._gameState.GetFlag("crook_defeated"))
        {
            // Destroy takes effect at the end of the frame, so the teardown below still runs on
            // this object before it goes.
            Destroy(gameObject);

            FoldEverything();

            EventAction action = new EventAction();
            action.eventType = EventAction.EventActionType.Deactivate;
            foreach (AppearingPlatform plat in _appearingPlatforms)
            {
                if (plat._active)
                    plat.OnActivateEvent(action);
            }
            foreach (FoldBehavior springs in _foldingSprings)
            {
                springs.gameObject.SetActiveRecursively(false);
            }

            _originalMod.Deactivate();
            _shootingMod.Deactivate();
            return;
        }

        _deathEffect.SetActiveRecursively(false);
        // The life bar is moved under the boss's parent and told to follow the boss through
        // _parent, so it keeps a fixed upright offset instead of rotating with the body.
        _lifeBar.DestroyAt = 1.0f;
        _lifeBar.transform.parent = transform.parent;
        _lifeBar._parent = transform;
        _lifeBar._offset = Vector3.up * 1.15f;
        SetUpPatterns();

        _folds = new List<FoldBehavior>();

        _activeEnemies = new List<EnemyBase>();

        // Both collision objects get the same listener, category and grape/laser callbacks, so
        // hits on either part of the body are handled the same way.
        _collision = transform.Find("Graphics/Collision").gameObject;
        CollisionBehavior cb = _collision.GetComponent<CollisionBehavior>();
        cb.RegisterListner(this);
        cb._categoryFlag = CollisionBehavior.Category.damage;
        cb._onGrapeCollideCallback += OnGrapeCollide;
        cb._onLaserCollideCallback += OnLaserCollide;
        cb._collideWithGrape = true;
        _collisionPos = _collision.transform.localPosition;

        _collision2 = transform.Find("Graphics/Collision2").gameObject;
        // This takes the component from _collision2, so the second collider's behaviour is
        // registered the same way as the first.
        CollisionBehavior cb2 = _collision2.GetComponent<CollisionBehavior>();
        cb2.RegisterListner(this);
        cb2._categoryFlag = CollisionBehavior.Category.damage;
        cb2._onGrapeCollideCallback += OnGrapeCollide;
        cb2._onLaserCollideCallback += OnLaserCollide;
        cb2._collideWithGrape = true;

        // Bomb and bullet spawn points are looked up by fixed hierarchy paths, so renaming these
        // bones in the model breaks DropBomb and FireBullet.
        _bombPos = transform.Find("Graphics/crook_Root/crook_Hips/crook_RightUpLeg/SpawnBomb");
        _bulletPos = transform.Find("Graphics/gun_Root/gun_Pipe/SpawnBullet");

        SetStartPos();

        _animation["idle"].layer = 0;
        // ClampForever keeps these clips at normalizedTime 1 when they end, which is what the
        // finished checks in Update and ShootingMovement wait for.
        _animation["loading"].wrapMode = WrapMode.ClampForever;
        _animation["loading"].layer = 0;
        _animation["load_shoot_ones"].wrapMode = WrapMode.ClampForever;
        _animation["load_shoot_ones"].layer = 0;
        _animation["load_shoot_many"].wrapMode = WrapMode.ClampForever;
        _animation["load_shoot_many"].layer = 0;
        _animation["angry_pose"].wrapMode = WrapMode.ClampForever;
        // Layers 2 and 3 let angry, hurt, dizzy and lift poses override the base-layer idle and
        // loading clips.
        _animation["angry_pose"].layer = 2;
        _animation["angry_pose"].speed = 0.5f;

        _animation["hurt_bomb"].wrapMode = WrapMode.ClampForever;
        _animation["hurt_bomb"].layer = 3;
        _animation["dizzy"].layer = 3;
        _animation["dizzy_angry"].layer = 3;
        _animation["lift"].layer = 3;
        _animation["lift"].wrapMode = WrapMode.ClampForever;
        _animation["lift"].speed = 5.0f;
        _animation["lock"].wrapMode = WrapMode.ClampForever;
        // lock is an additive clip with speed 0, so it never plays by itself; Update and
        // OpenHeadMovement scrub its time by hand to open and close the lid.
        _animation["lock"].layer = 1;
        _animation["lock"].blendMode = AnimationBlendMode.Additive;
        _animation["lock"].speed = 0;
        _animation.Play("lock");

        _hipJointPos = _hipJoint.localPosition.y;

        //If player started fight
        if (MM.Get._gameState.GetFlag("crook_active"))
        {
            _animation.Play("idle");
            StartCombat();
        }
        else if (!MM.Get._gameState.GetFlag("crook_dialog"))
        {
            _animation.Play("idle");
        }
    }

    
    public bool OnGrapeCollide(GravityGrape gg) 
    {
        // Only the two beam types are absorbed and removed; returning false lets other grape types
        // go on to their normal collision handling.
        if (gg._type == GravityGrape.Type.NormalBeam || gg._type == GravityGrape.Type.BurstBeam)
        {
            gg.RemoveOverTime();
            return true;
        }

        return false;
    }

    public bool OnLaserCollide(LaserGrape lg) 
    {
        // Every laser that touches the boss is absorbed and removed.
        lg.RemoveOverTime();
        return true;
    }

    public void SetStartPos()
    {
        transform.position = _startPoint.position;
    }

    public void StartCombat()
    {
        // StealItems guards itself, so calling StartCombat again does not take items a second
        // time.
        StealItems();
        // Skipped when the looping idle sound already exists, so the loop is not doubled.
        if (!_idleObject)
			StartIdleSound();
        foreach (PlayerBase player in MM.Get._playerManager.GetPlayers())
            player.TurnHat();
		_randomBulletTimer = Random.Range(2.0f, 12.0f);
		_randomBombTimer = Random.Range(3.0f, 15.0f);
        _originalMod.Activate();
        SetState(State.FLYING);    
        // Set after SetState, which would otherwise roll 5–12 s, so the first flying phase of a
        // fight lasts only 2 s.
        _flyingTimer = 2.0f;
    }

    public void StealItems()
    {
        // Runs at most once per instance, so the drop on death can't be doubled by repeated calls.
        if (_stolenItems)
            return;
        _stolenItems = true;
        //Count first
        int count = 0;
        foreach (Backpack pack in MM.Get._gameState._backPacks)
        {
            foreach (BackpackItem item in pack._items)
            {
                if (item._canEquip)
                    count++;
            }
        }
        _playerItems = new BackpackItem[count];
        count = 0;
        foreach (Backpack pack in MM.Get._gameState._backPacks)
        {
            foreach (BackpackItem item in pack._items)
            {
                if (item._canEquip)
                {
                    // A new BackpackItem of the same type holds the count, and the player's item
                    // is zeroed, so the stack exists only in _playerItems until it is dropped.
                    _playerItems[count] = new BackpackItem(item._type);
                    _playerItems[count]._count = item._count;
                    item._count = 0;
                    count++;
                }
            }
        }

    }

	void DropItems()
	{
        // Wraps the coroutine so Damage can start the staggered drop with a plain call.
        StartCoroutine(ItemDropDelay());
	}

    void SetState(State newState)
    {
        // The shooting camera modifier is switched off whenever the boss leaves SHOOTING, whatever
        // the next state is.
        if (_currentState == State.SHOOTING)
        {
            _shootingMod.Deactivate();
        }

        _currentState = newState;

        if (_currentState == State.FLYING)
        {
            // Every flying phase rerolls its length and both random attack timers, then starts a
            // counted wave that feeds _nonVestDrops.
            _flyingTimer = Random.Range(5.0f, 12.0f);
			_randomBulletTimer = Random.Range(2.0f, 12.0f);
			_randomBombTimer = Random.Range(3.0f, 15.0f);
            StartCoroutine(SpawnEnemies(Random.Range(0.0f, 2.0f), true));
        }
        else if (_currentState == State.PREPARING)
        {
            // The bombing pattern is chosen here, before the approach, and is reused on every
            // sweep of the run.
            _currentPattern = Random.Range(0, _bombingPattern.Length);
            Vector3 pos = Vector3.zero;
            // With no living player the target stays at the origin, so the boss sweeps right when
            // left of x=0.
            if (MM.Get._playerManager.IsAlive())
            {
                pos = MM.Get._playerManager.GetClosestPlayer(transform.position)._aabb._position;
            }
            if (transform.position.x < pos.x)
                _dir = 1;
            else
                _dir = -1;
        }
        else if (_currentState == State.BOMBING)
        {
            _laps = 0;
            _startX = transform.position.x;
            _currentBomb = 0;
            _bombsDropped = 0;
            // The sweep is _width (30) units in _dir from where the boss reached its start point,
            // with the end height capped at 20.
            _endPoint = transform.position + Vector3.right * _movements[_currentMovement]._width * _dir;
            _endPoint.y = Mathf.Min(20.0f, _endPoint.y);
        }
        else if (_currentState == State.OPEN_HEAD)
        {
            // Any gun loading from a random shot is cancelled and rewound so the hurt animation
            // plays cleanly.
            _animation.Stop("load_shoot_many");
            _animation["load_shoot_many"].normalizedTime = 0;
            _animation.Stop("loading");
            _animation["loading"].normalizedTime = 0;
            _animation["hurt_bomb"].normalizedTime = 0;
            _animation.Play("hurt_bomb");
            _openHeadTimer = 0.0f;
            // Waves spawned while stunned are not counted, so they don't change the odds for the
            // flying phases.
            StartCoroutine(SpawnEnemies(Random.Range(0.0f, 2.0f), false));
        }
        else if (_currentState == State.SHOOTING)
        {
            _animation.Stop("load_shoot_many");
            _animation["load_shoot_many"].normalizedTime = 0;
            _animation.Stop("loading");
            _animation["loading"].normalizedTime = 0;
            _shootingMod.Activate();
        }

        // Platforms and springs stay out only during OPEN_HEAD; any other state deactivates the
        // platforms and folds the springs back.
        if (_currentState != State.OPEN_HEAD)
        {
            EventAction action = new EventAction();
            action.eventType = EventAction.EventActionType.Deactivate;
            foreach (AppearingPlatform plat in _appearingPlatforms)
            {
                if(plat._active)
                    plat.OnActivateEvent(action);
            }
            foreach (FoldBehavior springs in _foldingSprings)
            {
                springs.Fold();
            }
        }

        StartSpline();
    }

    void Reload()
    {
		// A negative timer adds lead-in time before the first shot; ShootingMovement overwrites it
		// with -3 right after this call.
		_bulletTimer = -2.5f;
		_currentBullet = 0;
        // Two patterns per anger level: level 1 picks 0 or 1, level 2 picks 2 or 3, level 3 picks
        // 4 or 5.
        _currentBulletPattern = Random.Range(0, 2) + (GetMod - 1) * 2;
    }

    public override void Update()
    {
        // Removal decrements i so the element that shifted into slot i is checked in the same
        // pass.
        for (int i = 0; i < _activeEnemies.Count; i++)
        {
            if (!_folds[i]) //Handles both null and empty objects..
            {
                _folds.RemoveAt(i);
                _activeEnemies.RemoveAt(i);
                i--;
            }
            else if (_folds[i].GetT() == 0)
            {
                // A fold whose T reaches 0 means the enemy finished folding away; the entry is
                // removed from both lists before Destroy is called on it.
                EnemyBase e = _activeEnemies[i];
                _folds.RemoveAt(i);
                _activeEnemies.RemoveAt(i);
                i--;
                e.Destroy();
            }
        }

        foreach (FoldBehavior fold in _foldingSprings)
        {
            // Springs are kept active only while fully out (T == 1) or while animating, so folded
            // springs are switched off entirely.
            fold.gameObject.SetActiveRecursively(fold.GetT() == 1 || fold.IsFolding());
        }

        // Enemy and spring cleanup above still runs when dead or inactive, so enemies folded by
        // FoldEverything are removed after death.
        if (_dead || _currentState == State.INACTIVE)
            return;

        float dt = PidTimer._deltaTime;

        if (_currentState == State.OPEN_HEAD)
        {
            OpenHeadMovement(dt);
        }
        else
        {
            // Outside the open-head state the lid clip is first capped at 13/30 s, then rewound to
            // 0 at one second per second, closing the lid.
            _animation["lock"].time = Mathf.Min(_animation["lock"].time, 13.0f / 30.0f);
            _animation["lock"].time = Mathf.MoveTowards(_animation["lock"].time, 0, dt);
        }

        if (_currentState == State.FLYING)
        {
            FlyingMovement(dt);
            _flyingTimer -= dt;
            if (_flyingTimer <= 0.0f)
            {
                SetState(State.PREPARING);
            }
        }
        else if (_currentState == State.SHOOTING)
        {
            ShootingMovement(dt);
        }
        else if (_currentState == State.BOMBING)
        {
            PathMovement(dt);
        }
        else if (_currentState == State.PREPARING)
        {
            PreparingMovement(dt);
        }

        // Each movement method only adds acceleration; the clamp, damping and position change for
        // all states happen in this one call.
        UpdateVelocity(dt);

		// The random shot counts down only in states where the gun is not already busy. When it
		// reaches 0 the gun starts loading and shaking, and the next two branches finish the
		// sequence.
		if (_randomBulletTimer > 0 && _currentState != State.OPEN_HEAD && _currentState != State.SHOOTING)
		{
			_randomBulletTimer = Mathf.Max(_randomBulletTimer - dt, 0);
			if (_randomBulletTimer == 0 && !_animation.IsPlaying("loading"))
			{
				_animation.Blend("loading");
				_shakeObject = MM.Get._audioManager.PlaySound(_shakeGunSound, false, _gunJoint);
			}
		}
		else if (_randomBulletTimer == 0 && _animation["loading"].normalizedTime >= 1)
		{
			AudioObject.Release(ref _shakeObject);
			_animation.Stop("loading");
			_animation["loading"].normalizedTime = 0;
			_animation["load_shoot_ones"].normalizedTime = 0;
            _animation.Play("load_shoot_ones");
			FireBullet(Random.Range(0, _bulletSpawns.Length));
		}
        else if(_randomBulletTimer == 0 && _animation["load_shoot_ones"].time >= _animation["load_shoot_ones"].length - 0.1f)
        {
            _animation.CrossFade("idle", 0.2f);
            _randomBulletTimer = Random.Range(2.0f, 12.0f);
        }

		// Random bombs fall only while FLYING and are not counted in _bombsDropped.
		if (_randomBombTimer > 0 && _currentState == State.FLYING)
		{
			_randomBombTimer = Mathf.Max(_randomBombTimer - dt, 0);
			if (_randomBombTimer == 0)
			{
				DropBomb();
				_randomBombTimer = Random.Range(3.0f, 15.0f);
			}
		}

    }

    public override void LateUpdate()
    {
        base.LateUpdate();
        if (_currentState == State.INACTIVE)
            return;

        // Spine scale is written after the animation has run so it overrides any keyed scale.
        _spineJoint.localScale = Vector3.one * _spineSize;
        if (_dead)
        {
            // During death only the squash from DeathScale is applied; the bob, gun and eye code
            // below is skipped.
            _spine1Joint.localScale = _spine1Scale;
        }
        else if (_currentState != State.INACTIVE)
        {
            _sinTime2 += PidTimer._deltaTime;
            _gunJoint.localScale = Vector3.one * _spineSize;
            // Pushes the gun away from the spine in proportion to the growth, so it stays outside
            // the larger body. For example, at size 1.16 the gun moves 16% of its offset further
            // out.
            _gunJoint.position += (_gunJoint.position - _spineJoint.position) * (_spineSize - 1.0f);
            Vector3 pos = _hipJoint.localPosition;
            // The hip bobs ±0.1 on a sine, and the gun and both colliders get the same offset so
            // hits follow the visible body.
            _hipJoint.localPosition = new Vector3(_hipJoint.localPosition.x, _hipJointPos + Mathf.Sin(_sinTime2) * 0.1f, _hipJoint.localPosition.z);
            Vector3 diff = _hipJoint.localPosition - pos;
            _gunJoint.localPosition += diff;
            _collision.transform.localPosition = _collisionPos + _hipJoint.parent.up * Mathf.Sin(_sinTime2) * 0.1f;
            _collision2.transform.localPosition = _collisionPos + _hipJoint.parent.up * Mathf.Sin(_sinTime2) * 0.1f;

            if (_currentState != State.OPEN_HEAD && MM.Get._playerManager.IsAlive())
            {
                PlayerBase player = MM.Get._playerManager.GetClosestPlayer(transform.position);
                // The look target is pushed 50 units toward -z, so the eyes turn toward the camera
                // side as well as toward the player.
                Vector3 point = player.transform.position - Vector3.forward * 50.0f;
                _leftEye.LookAt(point); 
                _rightEye.LookAt(point);
            }
        }
    }

    void StartSpline()
    {
        if(_currentState == State.FLYING)
		    _pathPos = Random.Range(0.0f, 1.0f);
        else
            _pathPos = 0.0f;
        _sinTime = 0.0f;
        Vector3 pos, deriv;
        _path._Spline.Evaluate(_pathPos, out pos, out deriv);
        // _movements has one entry, so this always selects index 0.
        _currentMovement = Random.Range(0, _movements.Length);
    }

	public void MoveAnimation()
	{
        // Public with no callers in this class, like the sound methods below; the clip is picked
        // at random from _moveSounds.
        MM.Get._audioManager.PlaySound(_moveSounds[Random.Range(0, _moveSounds.Length)], false, transform.position);
	}

	public void StartIdleSound()
	{
		_idleObject = MM.Get._audioManager.PlaySound(_idleSound, true, transform);
	}

	public void StartShakeSound()
	{
		_shakeObject = MM.Get._audioManager.PlaySound(_shakeGunSound, true, _gunJoint);
	}

	public void StopShakeSound()
	{
		AudioObject.Release(ref _shakeObject);
	}

    public void FireBulletAnimation()
    {
        // Only the smoke, sound and camera shake; the bullet itself is created in FireBullet.
        Instantiate(_smokePrefab, _bulletPos.position, _bulletPos.rotation);
        MM.Get._audioManager.PlaySound(_fireSounds[Random.Range(0, _fireSounds.Length)], false, _bulletPos.position);
        _shootShake.Trigger();
    }

    private void FireBullet(int spawn)
    {
        Transform newBullet = (Transform)Instantiate(_bulletPrefab, _bulletPos.position, _bulletPos.rotation);
        // The bullet starts at the gun muzzle, parented to the level root so it does not move with
        // the boss.
        newBullet.forward = _bulletPos.forward;
        newBullet.parent = MM.Get._levelManager.GetLevelRoot().transform;
        CrookBullet bullet = newBullet.GetComponent<CrookBullet>();

        Vector3 pos = _bulletSpawns[spawn].position;
        // The spawn point is passed with the sign opposite to its x, so a spawn at positive x gets
        // -1 and one at negative x gets +1.
        bullet.Init(pos, -Mathf.Sign(pos.x), 20, true);


    }

    void DropBomb()
    {
		// The bomb joint recoil coroutine runs alongside the spawn and does not delay it.
		StartCoroutine(BombAnimation());
        Vector3 pos = _bombPos.position;
        pos.z = 0;

		// Random.Range with ints gives 0..20 (21 values), so the red chance is
		// (_bombsDropped+1)/21: 1/21 on the first bomb, 5/21 after four.
		bool redBomb = Random.Range(0, 21) < ((_bombsDropped) + 1);

		//Generate bomb
		Vector3 direction = new Vector3(90 - transform.eulerAngles.z, _bombPrefab.eulerAngles.y, _bombPrefab.eulerAngles.z);
        Transform newBomb = (Transform)Instantiate(!redBomb ? _bombPrefab : _redBombPrefab, pos, Quaternion.Euler(direction));
        newBomb.parent = MM.Get._levelManager.GetLevelRoot().transform;
        Bomb bomb = newBomb.GetComponent<Bomb>();
        // The bomb takes the boss's velocity plus a small push along the boss's down axis.
        bomb.Init(pos, _velocity - 0.25f * transform.up, 0, true, true);

        // Scales the bomb by MAX_SPEED_X (1.5), the same factor applied to spawned enemies.
        bomb.SetScale(MAX_SPEED_X);
		
		if(redBomb)
		{
			MM.Get._audioManager.PlaySound(_goldenBombSound, false, newBomb);
			// A red bomb resets the streak so the chance drops back to 1/21.
			_bombsDropped = 0;
		}
		else
		{
			MM.Get._audioManager.PlaySound(_bombSound, false, newBomb);
		}
    }

    void UpdateVelocity(float dt)
    {
        // Depth eases back to z=0 at 5 units/s in every state but SHOOTING, where the boss is
        // allowed off the play plane.
        if (_currentState != State.SHOOTING && _currentState != State.INACTIVE)
        {
            Vector3 pos = transform.position;
            pos.z = Mathf.MoveTowards(pos.z, 0, dt * 5.0f);
            transform.position = pos;
        }

        _velocity.z = 0;
        // Anger speeds everything up: scale is 1.0, 1.25 or 1.5 for levels 1, 2 and 3, applied to
        // movement, the speed-cap easing and the damping.
        float scale = ((GetMod - 1) * 0.25f + 1.0f);
        transform.position += _velocity * dt * REGULAR_MOVESPEED * scale;
        _maxSpeed.x = Mathf.MoveTowards(_maxSpeed.x, _currentState == State.BOMBING || _currentState == State.SHOOTING ? MAX_SPEED_BOMBING_X : MAX_SPEED_X, dt * 1.25f * scale);
        // The vertical cap is raised to 3 while shooting, while angry-dizzy in the open-head
        // state, or above y=14, so the boss can leave and return from the sky quickly.
        _maxSpeed.y = Mathf.MoveTowards(_maxSpeed.y, _currentState == State.BOMBING ? MAX_SPEED_BOMBING_Y : (_currentState == State.SHOOTING || (_currentState == State.OPEN_HEAD && _animation.IsPlaying("dizzy_angry")) || transform.position.y > 14 ? MAX_SPEED_LEAVING_Y : MAX_SPEED_Y), dt * 1.25f * scale);

        _velocity.x = Mathf.Clamp(_velocity.x, -_maxSpeed.x, _maxSpeed.x);
        // While shooting and more than 1 unit out in z, falling speed is limited to 1 regardless
        // of the cap.
        _velocity.y = Mathf.Clamp(_velocity.y, (_currentState == State.SHOOTING && transform.position.z > 1.0f) ? -1 : -_maxSpeed.y, _maxSpeed.y);
        // Drag: velocity loses 0.5×scale units per second of magnitude, so it settles to zero when
        // no state adds acceleration.
        _velocity = Vector3.MoveTowards(_velocity, Vector3.zero, dt * 0.5f * scale);
    }

    void UpdateRotation(float dt, Vector3 dir, float slerp)
    {
        // Leans with motion: pitch 15° per unit of y, yaw -15° and roll 25° per unit of x. Callers
        // pass the reversed velocity direction.
        Vector3 eulers = new Vector3(dir.y * 15.0f, -dir.x * 15.0f, dir.x * 25.0f);
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(eulers), dt * slerp);
    }

    void ShootingMovement(float dt)
    {
        // Chains the gun clips one after another: loading → load_shoot_many → angry_pose, each
        // starting when the previous one holds at its end.
        if (_animation.IsPlaying("loading") && _animation["loading"].normalizedTime >= 1 && !_animation.IsPlaying("load_shoot_many"))
        {
            AudioObject.Release(ref _shakeObject);
			_animation.Stop("loading");
			_animation["loading"].normalizedTime = 0;
			_animation.Play("load_shoot_many");
        }
        else if (_animation.IsPlaying("load_shoot_many") && _animation["load_shoot_many"].normalizedTime >= 1 && !_animation.IsPlaying("angry_pose"))
        {
            _animation.Stop("load_shoot_many");
            _animation["load_shoot_many"].normalizedTime = 0;
            _animation.Play("angry_pose");
        }

        // Pattern -1 means the boss has not yet left the arena: it first climbs toward (0,50,0)
        // until it is above y=25.
        if (_currentBulletPattern == -1)
        {
            // Lets the hit-flinch lift finish before switching to the angry-dizzy pose during the
            // climb.
            if (_animation["lift"].normalizedTime >= 1.0f)
            {
				_animation.Stop("lift");
				_animation["lift"].normalizedTime = 0;

				_animation["dizzy_angry"].normalizedTime = 0;
                _animation.Play("dizzy_angry");
            }

            Vector3 point = new Vector3(0, 50, 0);
            Vector3 dir = point - transform.position;
            dir.Normalize();
            // Acceleration falls off near the target: the factor is 0.2×distance clamped to 0.1–1,
            // so it is full beyond 5 units. Distance is measured to (0,25,0), half the target.
            _velocity += dt * dir * SHOOTING_ACC * 4.0f * Mathf.Clamp(Vector3.Distance(transform.position, point * 0.5f) * 0.2f, 0.1f, 1.0f);
            UpdateRotation(dt, -_velocity.normalized, Mathf.Min(MAX_SPEED_Y, _velocity.magnitude * MAX_SPEED_Y));
            if (transform.position.y > 25)
            {
                // Teleports to the shooting point out of view, then Reload picks the bullet
                // pattern for the current anger level.
                transform.position = _shootingPoint.position;
                _velocity = Vector3.zero;
				_lifeBar.LightOff();

				_animation["dizzy_angry"].normalizedTime = 0;
                _animation["dizzy"].normalizedTime = 0;
                _animation["idle"].normalizedTime = 0;

				_animation.Stop("dizzy_angry");
                _animation.Stop("dizzy");

                Reload();
				_bulletTimer = -3; //Extra delay..
            }
        }
        else
        {
            // Second phase: hover toward 25 units above the shooting point and fire the pattern.
            if (_currentBullet < _bulletPatterns[_currentBulletPattern]._delay.Length)
            {
                Vector3 point = _shootingPoint.position + Vector3.up * 25.0f;
                Vector3 dir = point - transform.position;
                dir.Normalize();
                _velocity += dt * dir * SHOOTING_ACC * 4.0f * Mathf.Clamp(Vector3.Distance(transform.position, point) * 0.2f, 0.1f, 1.0f);
                UpdateRotation(dt, -_velocity.normalized, Mathf.Min(0.5f, _velocity.magnitude * MAX_SPEED_Y));
                // Firing starts only within 4 units of the hover height; the gun loading animation
                // starts once, when none of the three gun clips is playing.
                if (transform.position.y >= point.y - 4.0f)
                {
                    if (!_animation.IsPlaying("loading") && !_animation.IsPlaying("load_shoot_many") && !_animation.IsPlaying("angry_pose"))
                    {
                        _animation.Blend("loading");
                        _shakeObject = MM.Get._audioManager.PlaySound(_shakeGunSound, false, _gunJoint);
                    }
                    _bulletTimer += dt;
                    float delay = _bulletPatterns[_currentBulletPattern]._delay[_currentBullet];
                    if (_bulletTimer >= delay)
                    {
                        FireBullet(_bulletPatterns[_currentBulletPattern]._positions[_currentBullet]);
                        // Keeps the overshoot past the delay instead of discarding it, so a long
                        // frame doesn't drift the pattern timing.
                        _bulletTimer %= delay;
                        _currentBullet++;
                    }
                }
            }
            else
            {
                // With the pattern done, the boss dives hard (15× acceleration) until it is back
                // at the shooting point's height.
                Vector3 point = _shootingPoint.position - Vector3.up * 50.0f;
                Vector3 dir = point - transform.position;
                dir.Normalize();
                _velocity += dt * dir * SHOOTING_ACC * 15.0f;
                UpdateRotation(dt, -_velocity.normalized, Mathf.Min(0.5f, _velocity.magnitude * MAX_SPEED_Y));

                if (transform.position.y <= _shootingPoint.position.y)
                {
                    _velocity = Vector3.zero;
                    _currentBulletPattern = -1;
                    // Reset to a fixed point above the arena with no velocity before going back to
                    // FLYING.
                    transform.position = new Vector3(0, 22.0f, 0);

                    SetState(State.FLYING);
					_animation.Stop("angry_pose");
					_animation["angry_pose"].normalizedTime = 0;
					_animation["idle"].normalizedTime = 0;
                    _animation.Play("idle");
                }
            }
            
        }
    }

    void FlyingMovement(float dt)
    {
        // Advances the spline parameter by 10/totalLength per second, so a loop of length 100
        // takes 10 s; the modulo wraps it back to the start.
        _pathPos += dt * 10.0f/ _path._Spline._totalLength;
        _pathPos %= 1;

        Vector3 pos, deriv;
        _path._Spline.Evaluate(_pathPos, out pos, out deriv);

        //Move in orbit
        Vector3 dir = pos - transform.position;
        dir.Normalize();
        _velocity += dt * dir * REGULAR_ACC;

        UpdateRotation(dt, -_velocity.normalized, Mathf.Min(0.5f, _velocity.magnitude * MAX_SPEED_Y));
    }

    void PathMovement(float dt)
    {
        Vector3 dir = _endPoint - transform.position;
        dir.Normalize();
        float old = _velocity.x;
        _velocity += dt * dir * BOMBING_ACC;

        // A flip in the sign of horizontal velocity means the boss turned around, which plays a
        // bank sound.
        if (Mathf.Sign(_velocity.x) != Mathf.Sign(old))
            MM.Get._audioManager.PlaySound(_bankSounds[Random.Range(0, _bankSounds.Length)], false, transform.position);

        UpdateRotation(dt, -_velocity.normalized, Mathf.Min(0.5f, _velocity.magnitude * MAX_SPEED_Y));

        if (_currentBomb < _bombingPattern[_currentPattern]._positions.Length)
        {
            // The drop x for the next bomb is that fraction of the way from the sweep's start to
            // its end; for 0.5 on a 30-unit sweep from x=-10 that is x=5.
            float x = Mathf.Lerp(_startX, _endPoint.x, _bombingPattern[_currentPattern]._positions[_currentBomb]);

            // Multiplying by the sign of _dir makes "has passed x" work for both sweep directions.
            if ((transform.position.x - x) * Mathf.Sign(_dir) >= 0.0f)
            {
                DropBomb();
                _currentBomb++;
                _bombsDropped++;
            }
        }

        // A sweep ends only once the boss is past the end point and has slowed below 3, so it
        // overshoots and turns before the next one.
        if ((transform.position.x - _endPoint.x) * Mathf.Sign(_dir) > 0.0f && _velocity.magnitude < MAX_SPEED_BOMBING_X)
        {
            _laps++;

            if (_laps <= 3)
            {
                // The next sweep runs back to where this one started and begins at the boss's
                // current x, with the bomb index reset for the same pattern.
                _endPoint.x = _startX;
                _startX = transform.position.x;
                _currentBomb = 0;
                _dir = -_dir;
            }
            else
            {
                // Four sweeps in all: laps 1–3 reverse, the fourth returns to FLYING.
                SetState(State.FLYING);
            }
        }
    }

    void PreparingMovement(float dt)
    {
        _sinTime += dt;

        Vector3 pos = Vector3.zero;
        if (MM.Get._playerManager.IsAlive())
        {
            pos = MM.Get._playerManager.GetClosestPlayer(transform.position)._aabb._position;
        }

        // The start point is half the sweep width behind the player and 12 above. For _dir=1 and a
        // player at x=4: 4-15=-11, clamped to [-10,0] gives -10, so the 30-unit sweep ends near
        // x=20.
        Vector3 end = new Vector3(pos.x + _movements[_currentMovement]._width * 0.5f * -_dir, pos.y + _movements[_currentMovement]._y);
        // The clamp range depends on direction: [-10,0] when heading right and [0,10] when heading
        // left, keeping the start on the player's near side of the arena.
        end.x = Mathf.Clamp(end.x, -5.0f - _dir * 5.0f, 5.0f - _dir * 5.0f);
        end.y = Mathf.Min(12.0f, end.y);
        Vector3 dir = end - transform.position;
        dir.Normalize();
        _velocity += dt * dir * REGULAR_ACC;

        float distance = Vector3.Distance(transform.position, end);
        UpdateRotation(dt, -_velocity.normalized, Mathf.Min(0.5f, _velocity.magnitude * MAX_SPEED_Y));
        // Within 1 unit of the start point the run begins; BOMBING fixes the sweep end from the
        // current position.
        if (distance < 1.0f)
        {
            SetState(State.BOMBING);
        }
    }

    void OpenHeadMovement(float dt)
    {
        // When the hurt reaction finishes (held at its end by ClampForever), the boss goes into
        // the dizzy loop.
        if (_animation["hurt_bomb"].normalizedTime >= 1.0f)
        {
            _animation["dizzy"].normalizedTime = 0;
            _animation.Play("dizzy");
			_animation.Stop("hurt_bomb");
			_animation["hurt_bomb"].normalizedTime = 0;
        }

        // A flinch from Damage during the stun is followed by dizzy again, so the stun pose
        // resumes.
        if (_animation["lift"].normalizedTime >= 1.0f)
        {
            _animation.Stop("lift");
            _animation["lift"].normalizedTime = 0;

            _animation["dizzy"].normalizedTime = 0;
            _animation.Play("dizzy");
        }

        //Enable vest
        if (_openHeadTimer > 0.0f)
        {
            _openHeadTimer -= dt;

            // Scrubs the additive lid clip toward its end at one second per second, opening the
            // lid while the timer runs.
            _animation["lock"].time = Mathf.MoveTowards(_animation["lock"].time, _animation["lock"].length, dt);
            
            // The hover point sinks with anger (y 0.5, 0.35 or 0.2) and wobbles on a slow sine,
            // 1.5 units in x and 1 in y.
            Vector3 point = Vector3.up * (0.5f - (GetMod - 1) * 0.15f) + new Vector3(Mathf.Sin(PidTimer._time * 0.5f) * MAX_SPEED_X, Mathf.Sin(PidTimer._time * 0.5f) * 1.0f);
            Vector3 dir = point - transform.position;
            dir.Normalize();
            _velocity += dt * dir * REGULAR_ACC * 0.4f;
            UpdateRotation(dt, -_velocity.normalized, Mathf.Min(2.0f, _velocity.magnitude * 1.0f));

            //Flip out - Start Timer
            if (_openHeadTimer <= 0.0f)
            {
                // When the window closes, the waves are folded away and the boss heads off to the
                // shooting run.
                FoldEverything();
                AudioObject.Release(ref _dizzyObject);
                _animation.CrossFade("dizzy_angry", 0.1f);
                MM.Get._audioManager.PlaySound(_closeHeadSound, false, transform);
                SetState(State.SHOOTING);
            }
        }
        else
        {
            // First part of the stun: fly to the hover point. Acceleration scales with distance-1
            // clamped to 1–5, so it is at most 5× when far and 1× when close.
            Vector3 point = Vector3.up * (0.5f - (GetMod - 1) * 0.15f);
            Vector3 dir = point - transform.position;
            dir.Normalize();
            float distance = Vector3.Distance(transform.position, point);
            _velocity += dt * dir * REGULAR_ACC * Mathf.Clamp(distance - 1.0f, 1, 5);
            UpdateRotation(dt, -_velocity.normalized, Mathf.Min(0.5f, _velocity.magnitude * REGULAR_ACC));
            // Arriving within 1.25 units starts the 10 s window and brings out all platforms and
            // springs; SetState takes them away again on the next state change.
            if (distance < 1.25f)
            {
                MM.Get._audioManager.PlaySound(_openHeadSound, false, transform);
                _openHeadTimer = 10.0f;

                EventAction action = new EventAction();
                action.eventType = EventAction.EventActionType.Activate;
                foreach (AppearingPlatform plat in _appearingPlatforms)
                {
                    plat.OnActivateEvent(action);
                }
                foreach (FoldBehavior springs in _foldingSprings)
                {
                    springs.FoldOut();
                }
            }
        }
    }

    public override void OnDestroy()
    {
        // Releases all three looping or held sounds so none keep playing after the boss is gone.
        AudioObject.Release(ref _idleObject);
        AudioObject.Release(ref _dizzyObject);
        AudioObject.Release(ref _shakeObject);
    }

	IEnumerator SpawnEnemies(float delay, bool count)
	{
        yield return new WaitForSeconds(delay);
        // The random pick (0..2) is shifted up by _nonVestDrops and clamped to the last index.
        // After two counted waves without pattern 2, 0..2 plus 2 always gives pattern 2.
        int currentEnemyPattern = Mathf.Clamp(Random.Range(0, _enemyPatterns.Length) + _nonVestDrops, 0, _enemyPatterns.Length - 1);
        if (count)
        {
            if (currentEnemyPattern == _enemyPatterns.Length - 1)
                _nonVestDrops = 0;
            else
                _nonVestDrops++;
        }
        else
        {
            // Uncounted waves ignore the shift and pick uniformly.
            currentEnemyPattern = Random.Range(0, _enemyPatterns.Length);
        }
        int currentEnemy = 0;
        float timer = 0;
        // The wave stops early when no player is alive; spawns are timed with each frame's delta
        // and the timer restarts from 0 after every spawn.
        while (currentEnemy < _enemyPatterns[currentEnemyPattern]._positions.Length && MM.Get._playerManager.IsAlive())
        {
            timer += PidTimer._deltaTime;
            if (timer >= _enemyPatterns[currentEnemyPattern]._delay[currentEnemy])
            {
                timer = 0;

                //Find a angle
                Vector3 position = _enemySpawns[_enemyPatterns[currentEnemyPattern]._positions[currentEnemy]].position;
                float dir = 0.0f;
                // Enemies face player 0 along x (rotated 90° or 270° about up), or face +x when
                // there is no player 0.
                if(MM.Get._playerManager.GetPlayer(0) != null)
                {
                    dir = Mathf.Sign(MM.Get._playerManager.GetPlayer(0)._aabb._position.x - position.x);
                }
                else
                {
                    dir = 1.0f;
                }
                Transform newEnemy = (Transform)Instantiate(_enemies[_enemyPatterns[currentEnemyPattern]._enemyType[currentEnemy]], position, Quaternion.AngleAxis(dir > 0.0f ? 90 : 270, Vector3.up));
                newEnemy.parent = MM.Get._levelManager.GetLevelRoot().transform;
                newEnemy.localScale *= MAX_SPEED_X;
                // The enemy is scaled by 1.5, and 1.5 is also passed to SetInvincible.
                newEnemy.GetComponent<EnemyBase>().SetInvincible(MAX_SPEED_X);
                var ac = newEnemy.GetComponent<ActivationControl>();
                ac._deactivateAnimation = false;
                ac._deactivateMonoBehavior = false;
                // Any SpawnOnDestroy on the prefab is replaced by one that drops the _items entry
                // matching the enemy type.
                var oldSod = newEnemy.GetComponent<SpawnOnDestroy>();
                if(oldSod)
                {
                    Destroy(oldSod);
                }
                // The fold is added before the enemy is listed so index i of _folds and
                // _activeEnemies refer to the same enemy.
                _folds.Add(newEnemy.gameObject.AddComponent<FoldBehavior>());
                _activeEnemies.Add(newEnemy.GetComponent<EnemyBase>());
                _folds[_folds.Count - 1]._foldInSeconds = 0.25f;
                SpawnOnDestroy sod = newEnemy.gameObject.AddComponent<SpawnOnDestroy>();
                sod._dropItem = _items[_enemyPatterns[currentEnemyPattern]._enemyType[currentEnemy]];
                currentEnemy++;
            }
            yield return 0;
        }
	}

    IEnumerator Bump()
    {
        float startSize = _spineSize;
        // Peak size is above the current permanent size, 1+0.08×level: 1.08 at level 1 and 1.24 at
        // level 3.
        float size = (1.0f + (0.08f * GetMod));
        float timer = 0.0f;
        while (timer < 1.0f)
        {
            // The timer reaches 1 in half a second; PingPong(2t,1) rises 0→1 in the first quarter
            // second and falls back to 0, so size returns to where it started.
            timer = Mathf.Min(1.0f, timer + PidTimer._deltaTime * 2.0f);
            float p = Mathf.PingPong(timer * 2.0f, 1.0f);
            _spineSize = Mathf.Lerp(startSize, size, p);
            yield return 0;
        }
    }

    IEnumerator Enlarge()
    {
        float startSize = _spineSize;
        // Permanent size for the new level: 1.08 at level 2 and 1.16 at level 3, reached over one
        // second.
        float size = 1.0f + (0.08f * (GetMod-1));
        float timer = 0.0f;
        while (timer < 1.0f)
        {
            timer = Mathf.Min(1.0f, timer + PidTimer._deltaTime);

            _spineSize = Berp(startSize, size, timer);
            yield return 0;
        }
    }

	IEnumerator BombAnimation()
	{
		
		Vector3 startPos = _bombJoint.localPosition;
		float timer = 0.0f;
		while (timer < 1.0f)
		{
			// Three short steps of about 1/15 s each, timed with Time.deltaTime: pull back 0.025,
			// push out to +0.05, then return to the start position.
			timer = Mathf.Min(timer + Time.deltaTime * 15.0f, 1.0f);
			_bombJoint.localPosition = Vector3.Lerp(startPos, startPos - _bombJoint.forward * 0.025f, timer);
			yield return 0;
		}
		timer = 0.0f;
		while (timer < 1.0f)
		{
			timer = Mathf.Min(timer + Time.deltaTime * 15.0f, 1.0f);
			_bombJoint.localPosition = Vector3.Lerp(startPos - _bombJoint.forward * 0.025f, startPos + _bombJoint.forward * 0.05f, timer);
			yield return 0;
		}
		timer = 0.0f;
		while (timer < 1.0f)
		{
			timer = Mathf.Min(timer + Time.deltaTime * 15.0f, 1.0f);
			_bombJoint.localPosition = Vector3.Lerp(startPos + _bombJoint.forward * 0.05f, startPos, timer);
			yield return 0;
		}
	}

    IEnumerator DeathScale()
    {
        _deathShake.Trigger();
        // The death path is moved to start where the boss is, so the fall begins from its current
        // position.
        _deathPath.transform.position = transform.position;
        float timer = 0.0f;
        float yRot = transform.eulerAngles.y;
        _animation.Stop();

        // The gun is detached, thrown by an impulse explosion from just below the boss, and
        // destroyed after 3 s.
        _gunJoint.parent = MM.Get._levelManager.GetLevelRoot().transform;
        _gunJoint.gameObject.AddComponent<Rigidbody>();
        _gunJoint.rigidbody.AddExplosionForce(30, transform.position - Vector3.up * 1.0f, 15, 2.0f, ForceMode.Impulse);
        Destroy(_gunJoint.gameObject, 3);

        Vector3 lastPos = transform.position;

        MM.Get._audioManager.PlaySound(_deathSound, false, transform.position);

        while (timer < 1.0f)
        {
            // Pausing freezes the fall, but the loop keeps yielding until the timer reaches 1.
            if (!PidTimer._isPaused)
            {
                // The rate ramps up: 0.1 per second at the start, reaching the 0.5 cap once the
                // timer passes 0.2.
                timer = Mathf.Min(1, timer + PidTimer._deltaTime * Mathf.Min((timer + 0.05f) * 2.0f, 0.5f));
                yRot += PidTimer._deltaTime * 5.0f;
                Vector3 pos, deriv;
                _deathPath._Spline.Evaluate(timer, out pos, out deriv);
                transform.position = pos;
                Quaternion oldRot = transform.rotation;
                // Points the body's up axis along the motion since last frame, blended in from the
                // old rotation, then adds a spin about that axis that grows at 5° per second.
                transform.up = pos - lastPos;
                transform.rotation = Quaternion.Slerp(oldRot, transform.rotation, PidTimer._deltaTime * 15.0f);
                transform.Rotate(Vector3.up * yRot);
                lastPos = transform.position;
                // Squashes the spine from normal to (1.5, 0.4, 0.4) over the fall; LateUpdate
                // applies it while dead.
                _spine1Scale = Vector3.Lerp(Vector3.one, new Vector3(MAX_SPEED_X, 0.4f, 0.4f), timer);
            }
            yield return 0;
        }

        // Camera modifiers are switched off only after the whole fall has played out.
        _originalMod.Deactivate();
        _shootingMod.Deactivate();
    }

	IEnumerator ItemDropDelay()
	{
        GameObject backPackItem = (GameObject)Resources.Load("_Prefabs/BackpackItemPickup");
		// Every stolen stack is dropped one pickup at a time, from random points across x -5..15
		// near y 20, with 0.25–0.75 s between drops.
		foreach(BackpackItem item in _playerItems)
		{
			for(int i = 0; i < item._count; i++)
			{
                Vector3 pos = new Vector3(Random.Range(-5.0f, 15.0f), Random.Range(20, 21.0f), 0.0f);
                Transform newPickup = ((GameObject)Instantiate(backPackItem, pos, Quaternion.identity)).transform;
                newPickup.parent = MM.Get._levelManager.GetLevelRoot().transform;
                BackpackItemPickup bip = newPickup.GetComponent<BackpackItemPickup>();
                bip._count = 1;
                bip._itemType = item._type;
                bip._isUnique = false;
                bip.ThrowPickup(0, Random.Range(0.25f, 1.5f), 0.3f);
                ActivationControl ac = bip.GetComponent<ActivationControl>();
                // Turns off the activation control's deactivation so pickups stay live wherever
                // they land.
                ac._deactivateGameObject = false;
                ac._deactivateMonoBehavior = false;
                ac._deactivateAnimation = false;
				yield return new WaitForSeconds(Random.Range(0.25f, MAX_SPEED_Y));
			}
		}
	}

    //Verly smooth
    public float Berp(float start, float end, float value)
    {
        value = Mathf.Clamp01(value);
        // An eased curve with a damped wobble that still gives start at 0 and end at 1. At 0.5 it
        // gives (sin(0.756π)·0.5^2.2+0.5)·1.6 ≈ 1.04, just past the end, so Enlarge overshoots
        // before settling.
        value = (Mathf.Sin(value * Mathf.PI * (1.2f + REGULAR_MOVESPEED * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
        return start + (end - start) * value;
    }

    //GET
    public CollisionBehavior.Type _type
    {
        get
        {
            return CollisionBehavior.Type.enemy;
        }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        // Contacts reported through this boss's own collision behaviours are skipped.
        if (args._collisionBehavior.GetListener == this) //ignore
            return;
        if (icb._type == CollisionBehavior.Type.player)
        {
            PlayerBase player = icb as PlayerBase;
            Vector3 point = -args._collision.contacts[0].normal;
            // Bounces the player off along the contact normal with a stronger sideways push. For
            // example, (0.2,0.8) becomes (1.1,0.8) and normalizes to about (0.81,0.59).
            // Mathf.Sign(0) is 1, so straight vertical contacts are pushed toward +x.
            point.x += Mathf.Sign(point.x) * Mathf.Max(0.5f, Mathf.Abs(point.x)) * (1 + Mathf.Clamp01(point.y));
            point.Normalize();

            // The player leaves at no less than speed 8, or faster if already moving faster.
            player._speed = point * Mathf.Max(8.0f, player._speed.magnitude);
        }
        else if (icb is IDamageable && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage))
        {
            Vector3 normal = Vector3.zero;
            // Damage carries a zero normal when the collision has no contact points.
            if (args._collision != null && args._collision.contacts.Length > 0)
                normal = args._collision.contacts[0].normal;
            ((IDamageable)icb).TakeDamage(new Damage(_damage, normal));
        }
    }

    public void TakeDamage(Damage damage)
    {
        // Hits are ignored while stunned or before the fight. Health is not changed here; it is
        // lowered through Damage.
        if (_currentState == State.OPEN_HEAD || _currentState == State.INACTIVE)
            return;
        MM.Get._audioManager.PlaySound(_hurtSounds[Random.Range(0, _hurtSounds.Length)], false, transform.position);
        // The looping dizzy sound is kept so OpenHeadMovement can release it when the stun ends.
        _dizzyObject = MM.Get._audioManager.PlaySound(_dizzySound, true, transform);
        SetState(State.OPEN_HEAD);
    }

    public void ResolveReferences()
    {
        // The arrays and the camera modifiers are passed through ActivationControl and reassigned
        // with the returned values.
        _foldingSprings = ActivationControl.ResolveReferences(_foldingSprings);
        _appearingPlatforms = ActivationControl.ResolveReferences(_appearingPlatforms);

        _originalMod = ActivationControl.ResolveReference(_originalMod);
        _shootingMod = ActivationControl.ResolveReference(_shootingMod);
        _shootShake = ActivationControl.ResolveReference(_shootShake);
        _deathShake = ActivationControl.ResolveReference(_deathShake);
    }

    void SetUpPatterns()
    {
        // Two bombing patterns: seven evenly spread bombs with a gap near the end, or five at
        // quarter steps, with MAX_SPEED_Y supplying the 0.75.
        _bombingPattern = new BombingPattern[2];
        //pattern 1
        _bombingPattern[0] = new BombingPattern(7);
        _bombingPattern[0]._positions[0] = 0;
        _bombingPattern[0]._positions[1] = 0.15f;
        _bombingPattern[0]._positions[2] = 0.3f;
        _bombingPattern[0]._positions[3] = 0.45f;
        _bombingPattern[0]._positions[4] = 0.6f;
        _bombingPattern[0]._positions[5] = 0.85f;
        _bombingPattern[0]._positions[6] = 1.0f;

        //pattern 2
        _bombingPattern[1] = new BombingPattern(5);
        _bombingPattern[1]._positions[0] = 0;
        _bombingPattern[1]._positions[1] = 0.25f;
        _bombingPattern[1]._positions[2] = 0.5f;
        _bombingPattern[1]._positions[3] = MAX_SPEED_Y;
        _bombingPattern[1]._positions[4] = 1.0f;

        //Enemy spawns
        _enemyPatterns = new EnemyPattern[3];
        //No cap
        _enemyPatterns[0] = new EnemyPattern(4);
        _enemyPatterns[0]._positions[0] = 0;
        _enemyPatterns[0]._positions[1] = 0;
        _enemyPatterns[0]._positions[2] = 1;
        _enemyPatterns[0]._positions[3] = 1;
        _enemyPatterns[0]._delay[0] = 0;
        _enemyPatterns[0]._delay[1] = 2;
        _enemyPatterns[0]._delay[2] = 2;
        _enemyPatterns[0]._delay[3] = 2;
        _enemyPatterns[0]._enemyType[0] = 0;
        _enemyPatterns[0]._enemyType[1] = 0;
        _enemyPatterns[0]._enemyType[2] = 0;
        _enemyPatterns[0]._enemyType[3] = 0;
        //With cap
        _enemyPatterns[1] = new EnemyPattern(4);
        _enemyPatterns[1]._positions[0] = 1;
        _enemyPatterns[1]._positions[1] = 0;
        _enemyPatterns[1]._positions[2] = 1;
        _enemyPatterns[1]._positions[3] = 0;
        _enemyPatterns[1]._delay[0] = 0;
        _enemyPatterns[1]._delay[1] = 2;
        _enemyPatterns[1]._delay[2] = 2;
        _enemyPatterns[1]._delay[3] = 2;
        _enemyPatterns[1]._enemyType[0] = 0;
        _enemyPatterns[1]._enemyType[1] = 0;
        _enemyPatterns[1]._enemyType[2] = 0;
        _enemyPatterns[1]._enemyType[3] = 0;

        _enemyPatterns[2] = new EnemyPattern(5);
        _enemyPatterns[2]._positions[0] = 1;
        _enemyPatterns[2]._positions[1] = 0;
        _enemyPatterns[2]._positions[2] = 1;
        _enemyPatterns[2]._positions[3] = 0;
        _enemyPatterns[2]._positions[4] = 1;
        _enemyPatterns[2]._delay[0] = 0;
        _enemyPatterns[2]._delay[1] = 2;
        _enemyPatterns[2]._delay[2] = 2;
        _enemyPatterns[2]._delay[3] = 2;
        _enemyPatterns[2]._delay[4] = 2;
        _enemyPatterns[2]._enemyType[0] = 0;
        _enemyPatterns[2]._enemyType[1] = 0;
        _enemyPatterns[2]._enemyType[2] = 0;
        _enemyPatterns[2]._enemyType[3] = 0;
        _enemyPatterns[2]._enemyType[4] = 1;

        //Patterns in the air
        _bulletPatterns = new BulletPattern[6];
        _bulletPatterns[0] = new BulletPattern(6);
        _bulletPatterns[0]._delay[0] = 1;
        _bulletPatterns[0]._delay[1] = 0.15f;
        _bulletPatterns[0]._delay[2] = 1;
        _bulletPatterns[0]._delay[3] = 0.15f;
        _bulletPatterns[0]._delay[4] = 1;
        _bulletPatterns[0]._delay[5] = 0.15f;
        _bulletPatterns[0]._positions[0] = 0;
        _bulletPatterns[0]._positions[1] = 5;
        _bulletPatterns[0]._positions[2] = 1;
        _bulletPatterns[0]._positions[3] = 4;
        _bulletPatterns[0]._positions[4] = 2;
        _bulletPatterns[0]._positions[5] = 3;

        _bulletPatterns[1] = new BulletPattern(10);
        _bulletPatterns[1]._delay[0] = 0.4f;
        _bulletPatterns[1]._delay[1] = 0.4f;
        _bulletPatterns[1]._delay[2] = 0.4f;
        _bulletPatterns[1]._delay[3] = 0.4f;
        _bulletPatterns[1]._delay[4] = 0.4f;
        _bulletPatterns[1]._delay[5] = 1.3f;
        _bulletPatterns[1]._delay[6] = 0.4f;
        _bulletPatterns[1]._delay[7] = 0.4f;
        _bulletPatterns[1]._delay[8] = 0.4f;
        _bulletPatterns[1]._delay[9] = 0.4f;
        _bulletPatterns[1]._positions[0] = 0;
        _bulletPatterns[1]._positions[1] = 1;
        _bulletPatterns[1]._positions[2] = 2;
        _bulletPatterns[1]._positions[3] = 1;
        _bulletPatterns[1]._positions[4] = 0;
        _bulletPatterns[1]._positions[5] = 5;
        _bulletPatterns[1]._positions[6] = 4;
        _bulletPatterns[1]._positions[7] = 3;
        _bulletPatterns[1]._positions[8] = 4;
        _bulletPatterns[1]._positions[9] = 5;

        //Secondary
        _bulletPatterns[2] = new BulletPattern(12);
        _bulletPatterns[2]._delay[0] = 0.5f;
        _bulletPatterns[2]._delay[1] = 0.1f;
        _bulletPatterns[2]._delay[2] = 0.5f;
        _bulletPatterns[2]._delay[3] = 0.1f;
        _bulletPatterns[2]._delay[4] = 0.5f;
        _bulletPatterns[2]._delay[5] = 0.1f;
        _bulletPatterns[2]._delay[6] = 0.5f;
        _bulletPatterns[2]._delay[7] = 0.1f;
        _bulletPatterns[2]._delay[8] = 0.5f;
        _bulletPatterns[2]._delay[9] = 0.1f;
        _bulletPatterns[2]._delay[10] = 0.5f;
        _bulletPatterns[2]._delay[11] = 0.1f;
        _bulletPatterns[2]._positions[0] = 1;
        _bulletPatterns[2]._positions[1] = 4;
        _bulletPatterns[2]._positions[2] = 0;
        _bulletPatterns[2]._positions[3] = 3;
        _bulletPatterns[2]._positions[4] = 1;
        _bulletPatterns[2]._positions[5] = 4;
        _bulletPatterns[2]._positions[6] = 0;
        _bulletPatterns[2]._positions[7] = 3;
        _bulletPatterns[2]._positions[8] = 2;
        _bulletPatterns[2]._positions[9] = 5;
        _bulletPatterns[2]._positions[10] = 0;
        _bulletPatterns[2]._positions[11] = 3;

        _bulletPatterns[3] = new BulletPattern(12);
        _bulletPatterns[3]._delay[0] = 0.25f;
        _bulletPatterns[3]._delay[1] = 0.25f;
        _bulletPatterns[3]._delay[2] = 0.25f;
        _bulletPatterns[3]._delay[3] = 0.25f;
        _bulletPatterns[3]._delay[4] = 0.25f;
        _bulletPatterns[3]._delay[5] = 0.25f;
        _bulletPatterns[3]._delay[6] = 0.25f;
        _bulletPatterns[3]._delay[7] = 0.25f;
        _bulletPatterns[3]._delay[8] = 0.25f;
        _bulletPatterns[3]._delay[9] = 0.25f;
        _bulletPatterns[3]._delay[10] = 0.25f;
        _bulletPatterns[3]._delay[11] = 0.25f;
        _bulletPatterns[3]._positions[0] = 0;
        _bulletPatterns[3]._positions[1] = 1;
        _bulletPatterns[3]._positions[2] = 2;
        _bulletPatterns[3]._positions[3] = 5;
        _bulletPatterns[3]._positions[4] = 4;
        _bulletPatterns[3]._positions[5] = 3;
        _bulletPatterns[3]._positions[6] = 2;
        _bulletPatterns[3]._positions[7] = 1;
        _bulletPatterns[3]._positions[8] = 0;
        _bulletPatterns[3]._positions[9] = 3;
        _bulletPatterns[3]._positions[10] = 4;
        _bulletPatterns[3]._positions[11] = 5;

        _bulletPatterns[4] = new BulletPattern(12);
        _bulletPatterns[4]._delay[0] = 0.25f;
        _bulletPatterns[4]._delay[1] = 0.25f;
        _bulletPatterns[4]._delay[2] = 0.25f;
        _bulletPatterns[4]._delay[3] = 0.25f;
        _bulletPatterns[4]._delay[4] = 0.25f;
        _bulletPatterns[4]._delay[5] = 0.25f;
        _bulletPatterns[4]._delay[6] = 0.25f;
        _bulletPatterns[4]._delay[7] = 0.25f;
        _bulletPatterns[4]._delay[8] = 0.25f;
        _bulletPatterns[4]._delay[9] = 0.25f;
        _bulletPatterns[4]._delay[10] = 0.25f;
        _bulletPatterns[4]._delay[11] = 0.25f;
        _bulletPatterns[4]._positions[0] = 0;
        _bulletPatterns[4]._positions[1] = 1;
        _bulletPatterns[4]._positions[2] = 2;
        _bulletPatterns[4]._positions[3] = 5;
        _bulletPatterns[4]._positions[4] = 4;
        _bulletPatterns[4]._positions[5] = 3;
        _bulletPatterns[4]._positions[6] = 2;
        _bulletPatterns[4]._positions[7] = 1;
        _bulletPatterns[4]._positions[8] = 0;
        _bulletPatterns[4]._positions[9] = 3;
        _bulletPatterns[4]._positions[10] = 4;
        _bulletPatterns[4]._positions[11] = 5;

        _bulletPatterns[5] = new BulletPattern(16);
        _bulletPatterns[5]._delay[0] = 0.1f;
        _bulletPatterns[5]._delay[1] = 0.1f;
        _bulletPatterns[5]._delay[2] = 0.1f;
        _bulletPatterns[5]._delay[3] = 0.1f;
        _bulletPatterns[5]._delay[4] = 0.5f;
        _bulletPatterns[5]._delay[5] = 0.1f;
        _bulletPatterns[5]._delay[6] = 0.1f;
        _bulletPatterns[5]._delay[7] = 0.1f;
        _bulletPatterns[5]._delay[8] = 0.5f;
        _bulletPatterns[5]._delay[9] = 0.1f;
        _bulletPatterns[5]._delay[10] = 0.5f;
        _bulletPatterns[5]._delay[11] = 0.1f;
        _bulletPatterns[5]._delay[12] = 0.1f;
        _bulletPatterns[5]._delay[13] = 0.1f;
        _bulletPatterns[5]._delay[14] = 0.5f;
        _bulletPatterns[5]._delay[15] = 0.1f;
        _bulletPatterns[5]._positions[0] = 0;
        _bulletPatterns[5]._positions[1] = 3;
        _bulletPatterns[5]._positions[2] = 2;
        _bulletPatterns[5]._positions[3] = 5;
        _bulletPatterns[5]._positions[4] = 0;
        _bulletPatterns[5]._positions[5] = 3;
        _bulletPatterns[5]._positions[6] = 2;
        _bulletPatterns[5]._positions[7] = 5;
        _bulletPatterns[5]._positions[8] = 1;
        _bulletPatterns[5]._positions[9] = 4;
        _bulletPatterns[5]._positions[10] = 0;
        _bulletPatterns[5]._positions[11] = 3;
        _bulletPatterns[5]._positions[12] = 2;
        _bulletPatterns[5]._positions[13] = 5;
        _bulletPatterns[5]._positions[14] = 1;
        _bulletPatterns[5]._positions[15] = 4;

        //Define the movements that crook uses
        _movements = new BombMovement[1];
        //Big curve
        _movements[0] = new BombMovement();
        _movements[0]._dir = Vector3.right;
        _movements[0]._y = 12;
        _movements[0]._width = 30;
    }
}
