/*
 * Drives one player character through a fixed per-frame pipeline. Update reads input, triggers
 * items and the slingshot, picks the gravity beam the player is in, and runs the active
 * PlayerState. It then adds _speed to the shared _aabb and sweeps world collision in substeps,
 * leaving the result in _newPosition. LateUpdate commits _newPosition to _position and the
 * transform, then resizes the colliders. States live in _states, indexed by PlayerStateID, and
 * change only through setState. Awake must run before ResolveReferences, which builds collision,
 * states, HUD and bone references and then calls Reset, so the aim object and shield exist before
 * the first Update.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Both collider children register this object as their listener in ResolveReferences, so touches
/// on either collider arrive in OnTouch. The interface reports the collision type as player.
/// </summary>
public class PlayerBase : EntityBase, ICollisionBehaviour, IInstanceReferencee
{
	/// <summary>
	/// PlayHurt prefixes these enum names with "hurt_" to look up clips, so each name must match a
	/// clip called hurt_front or hurt_back.
	/// </summary>
	public enum HurtAnimation { front, back };
	
	/// <summary>
	/// Base movement tuning. The INTERNAL_ fields below start from these values and are restored to
	/// them every LateUpdate.
	/// </summary>
	public const float PLAYER_GRAVITY = 30f; //meters per second ^2
	public const float PLAYER_GRAVITY2 = 6f;
	public const float PLAYER_JUMP_SPEED = 8.5f; //meter per second
	public const float PLAYER_JUMP_BTN_HOLD_TIME = 0.35f;
	public const float PLAYER_RUN_SPEED = 4.5f;
	public const float PLAYER_WALK_SPEED = 0.948f;
	public const float PLAYER_CRAWL_SPEED = 2f;
	public const float STANDARD_TURN_SPEED = 10f;
	public const float MAX_FALL_SPEED = 13f;
	/// <summary>
	/// Also reused in Update as the aim line's start offset for a non-challenge player.
	/// </summary>
	public const float SLOPE_JUMP_NORMAL_Y_LIMIT = 0.25f;
	/// <summary>
	/// Also used as the smoothing rate of the levitation blend in UpdateFloatAnimations.
	/// </summary>
	public const float PLAYER_CARRY_WALK_SPEED = 2.5f;
	public const float PLAYER_AIR_FRICTION = 5f;
	public const float GRAVITY_BEAM_LERP_SPEED = 8f;
	/// <summary>
	/// Minimum PidTimer seconds between throws. ThrowGrape and SlingshotBegin measure it from
	/// _throwTimeStamp, and ActivateItem measures it from _throwItemTime.
	/// </summary>
	public const float THROW_DELAY = 0.5f;
	/// <summary>
	/// Radius of the sphere around the _aabb centre that CheckBeams tests against every beam.
	/// </summary>
	public const float BEAM_CHECK_RADIUS = 0.45f;
	/// <summary>
	/// A held slingshot can be released only after two thirds of this delay, and HideSlingshot
	/// hides the model after twice this delay.
	/// </summary>
	public const float SLINGSHOT_ANIMATION_DELAY = 0.5f;
	/// <summary>
	/// Seconds of anti-gravity boots. UseAntiGravityBoots loads this into _antiGravityTimer, and
	/// Update counts it down.
	/// </summary>
	const float _antiGravLength = 10f;
	
	public const float HIP_LOCAL_Y = 0.347f;
	
	/// <summary>
	/// States may change these values for a frame. LateUpdate calls ResetInternalSpeeds after the
	/// states have run, so any change must be reapplied every frame to last. CopyCollision copies
	/// them between players.
	/// </summary>
	[HideInInspector] public float INTERNAL_JUMP_SPEED = PLAYER_JUMP_SPEED;
	[HideInInspector] public float INTERNAL_GRAVITY = PLAYER_GRAVITY;
	[HideInInspector] public float INTERNAL_GRAVITY_2 = PLAYER_GRAVITY2;
	[HideInInspector] public float INTERNAL_AIR_FRICTION = PLAYER_AIR_FRICTION;
	[HideInInspector] public float INTERNAL_MAX_FALL_SPEED = MAX_FALL_SPEED;
	[HideInInspector] public float INTERNAL_PLAYER_JUMP_BTN_HOLD_TIME = PLAYER_JUMP_BTN_HOLD_TIME;
	
	/// <summary>
	/// Changes several behaviours: the backpack is filled to full cap, foot lights stay on,
	/// "Challenge" bomb prefabs are used, the aim line uses different offsets and rounding, and the
	/// smoke bomb tint is applied.
	/// </summary>
	public bool _challengePlayer = false;
	
	public GameObject _gravityGrape;
	public GameObject _burstGrape;
	public GameObject _brokenVest;
	[HideInInspector] public Transform _graphics;
	[HideInInspector] public PlayerSound _sound;
	[HideInInspector] public FoldBehavior _fold;
	public Texture _standard;
	public Texture _gravityProof;
	/// <summary>
	/// Chosen by _playerNum in ResolveReferences. Its texture switches between _standard and
	/// _gravityProof while the boots are active.
	/// </summary>
	Material _material;
	public GameObject _leftFootLight;
	public GameObject _rightFootLight;
	
	[HideInInspector]  public Backpack _backpack;
	/// <summary>
	/// Cached from the backpack so per-frame checks skip a type lookup.
	/// </summary>
	BackpackItem _backpackGravityBeam;
	BackpackItem _backpackVest;
	
	public GameObject _slingshotPrefab;
	public GameObject _slingshotAimPrefab;
	public GameObject _landEffect;
	public GameObject _jumpEffect;
	public GameObject _runEffect;
	public GameObject _hurtEffect;
	public GameObject _jumpTrail;
	public GameObject _gravityProofShield;	
	Transform _hatTransform;
	/// <summary>
	/// _rotatedHatRotation is the initial pose plus 170 degrees about x. LateUpdate applies it
	/// every frame once _hatTurned is set, after animation has posed the bones.
	/// </summary>
	Quaternion _initialHatRotation;
	Quaternion _rotatedHatRotation;
	GameObject _glovesGlow;
	GameObject _glovesNoGlow;
	
	/// <summary>
	/// Set only by a forced Die. It lets LateUpdate keep committing collision results after death,
	/// so the body still falls.
	/// </summary>
	bool _falling = false;
	[HideInInspector] public GameObject _slingshot;
	[HideInInspector] public EntityBase _slingshotAnimation;
	[HideInInspector] public SlingshotAim _slingshotAim;
	/// <summary>
	/// The trail currently parented to the spine. It is moved to the level root, and so left
	/// behind, when replaced or when speed drops.
	/// </summary>
	GameObject _activeTrail;	
	
	/// <summary>
	/// Selects the backpack, the input device and the material. Die assumes the only values are 0
	/// and 1.
	/// </summary>
	public int _playerNum;
	
	[HideInInspector] public float _turnSpeed = STANDARD_TURN_SPEED;
	/// <summary>
	/// Update slerps the transform toward this rotation each frame at _turnSpeed.
	/// </summary>
	[HideInInspector] public Quaternion _targetRot;
	/// <summary>
	/// Velocity in units per second. Update adds _speed times delta time to the _aabb before
	/// collision.
	/// </summary>
	[HideInInspector] public Vector3 _speed;
	[HideInInspector] public Vector3 _lockedSpeed;
	
	/// <summary>
	/// Collision bounds relative to the body that UpdateCollisionSize moves the real bounds toward,
	/// at no more than 3 units per second per edge.
	/// </summary>
	[HideInInspector] public Vector3 _targetCollisionMin;
	[HideInInspector] public Vector3 _targetCollisionMax;
	/// <summary>
	/// When false (after death), Update skips the platform, world collision and depth pinning step.
	/// </summary>
	[HideInInspector] public bool _collide = true;
	
	/// <summary>
	/// _beamsCurrent is rebuilt every CheckBeams. _beamsSorted keeps the beams in the order they
	/// were entered, with the selected beam moved to the end.
	/// </summary>
	List<GravityBeam> _beamsCurrent = new List<GravityBeam>();
	List<GravityBeam> _beamsSorted = new List<GravityBeam>();
	BVSphere _checkBeamsSphere = new BVSphere();
	/// <summary>
	/// A beam just left. CheckBeams skips it until _ignoreBeamTimer runs out (0.3 seconds when set
	/// there).
	/// </summary>
	[HideInInspector] public GravityBeam _ignoreBeam;
	[HideInInspector] public float _ignoreBeamTimer;
	
	[HideInInspector] public Vector3 _beamDir;
	[HideInInspector] public GravityBeam _currentBeam;
	[HideInInspector] public BurstBeam _currentBurstBeam;
	
	/// <summary>
	/// Facing sign. ResolveReferences, Teleport and most callers set it to +1 or -1. TurnTowards
	/// stores the x component of a normalized direction, which can lie in between.
	/// </summary>
	[HideInInspector] public float _dir;
	[HideInInspector] public bool _isDucking;
	[HideInInspector] public bool _isWalking;
	[HideInInspector] public bool _isRunning;
	
	[HideInInspector] public PlayerCollision _collision;
	[HideInInspector] public BVAABB _aabb;
	[HideInInspector] public BVAABB _tightAABB;
	[HideInInspector] public Transform _collisionTransform;
	Transform _collisionOuterTransform;
	CapsuleCollider _capsuleCollider;
	[HideInInspector] public BoxCollider _boxCollider;
	
	/// <summary>
	/// Target spine bend in degrees, set by getGroundRotation. _currentBackBend follows it at up to
	/// 180 degrees per second in LateUpdate.
	/// </summary>
	[HideInInspector] public float _backBend;
	float _currentBackBend;
	
	[HideInInspector] public float _beamUpCtrl;
	
	/// <summary>
	/// After collision, Update pins the _aabb z to this depth, which keeps the body on one depth
	/// plane.
	/// </summary>
	[HideInInspector] public float _targetDepth;
	/// <summary>
	/// While active, Update pushes the body back onto the plane whenever it ends up on the side
	/// opposite the normal.
	/// </summary>
	[HideInInspector] public bool _clampPlaneActive;
	[HideInInspector] public Vector3 _clampPlanePosition;
	[HideInInspector] public Vector3 _clampPlaneNormal;
	
	/// <summary>
	/// Objects currently in reach, maintained through PushInteractableObject and
	/// PopInteractableObject and scored by GetClosestInteractableObject.
	/// </summary>
	[HideInInspector] public HashSet<InteractableObject> _interactableObjects = new HashSet<InteractableObject>();
	[HideInInspector] public InteractableObject _interactingObject;
	
	/// <summary>
	/// Smoothed blend targets for the levitation clips. UpdateFloatAnimations moves them toward the
	/// input each frame.
	/// </summary>
	Vector4 _currentFloatAnim = Vector4.zero; // x=up, y=down, z=forward, w=back
	GravityGrape.Type _currentBeamType = GravityGrape.Type.NormalBeam;
	
	[HideInInspector] public bool _canSuperIdle;
	[HideInInspector] public bool _showAim;
	[HideInInspector] public bool _slingshotCancelled;
	[HideInInspector] public float _slingshotCancelledTimer;
	/// <summary>
	/// _controlScript is the queue each Control method falls back to when it is passed a null
	/// external queue.
	/// </summary>
	[HideInInspector] public ScriptList _controlUpdateList = new ScriptList();
	public ScriptQueue _controlScript = new ScriptQueue();
	/// <summary>
	/// While positive, CheckBeams selects no beam. CheckBeams itself counts it down.
	/// </summary>
	[HideInInspector] public float _beamDelay;
	/// <summary>
	/// While nonzero, TakeDamage ignores damage, lasers and spotlights, and FixedUpdate dims a
	/// challenge player.
	/// </summary>
	[HideInInspector] public float _inSmokeBomb;
	
	bool _canTakeDamage = true;
	bool _initialized;
	/// <summary>
	/// Set by SlowTeleport and cleared at the start of the next Update. WasSlowTeleported reports
	/// it.
	/// </summary>
	bool _slowTeleport;
	bool _teleport;
	
	Vector3 _lastStartPos;
	
	// grape
	[HideInInspector] public bool _isThrowing;
	
	// grape mod
	[HideInInspector] public float _grapeSpeedMod = 1f;
	/// <summary>
	/// FixedUpdate resets both modifiers to 1 every physics step, so whatever changes them must set
	/// them again each step for throws to pick them up.
	/// </summary>
	[HideInInspector] public float _grapeGravityMod = 1f;
	
	// item usage
	[HideInInspector] public BackpackItem _thrownItem;
	/// <summary>
	/// -1 means idle. ActivateItem sets it to 0, and Update counts it below zero on its next pass
	/// and then calls UseItem. UseItem launches throwables only while the timer is negative, so
	/// they launch only through this path.
	/// </summary>
	[HideInInspector] public float _throwItemTimer = -1f;
	/// <summary>
	/// Trigger state from the previous frame, used to turn a trigger pull into a single press.
	/// </summary>
	[HideInInspector] public bool _triggerDownL;
	[HideInInspector] public bool _triggerDownR;
	AudioObject _slingshotSound;
	/// <summary>
	/// Boots seconds remaining. BeamEffect is false while this is positive.
	/// </summary>
	float            _antiGravityTimer = 0f;
	/// <summary>
	/// Eases toward the boots timer at 2 per second. SetShieldAlpha shows it clamped to 0..1.
	/// </summary>
	float            _shieldAlpha = 0f;
	Material _shieldMain, _shieldEdge;
	GameObject _shield;
	AudioObject      _bootsLoop;
	
	[HideInInspector] public bool throwEnabled = true;
	
	// state
	[HideInInspector] public PlayerStateID _currentState = PlayerStateID.NoState;
	
	/// <summary>
	/// One slot per PlayerStateID. The NoState slot stays null, so callers check for NoState before
	/// indexing.
	/// </summary>
	PlayerState[] _states;
	
	// animation
	[HideInInspector] public Vector3 _aimDir;
	float _aimAngle;
	float _pickupDir;
	/// <summary>
	/// Time of the last damage. TakeDamage ignores hits within 0.8 seconds of it, and
	/// OnSpottedByLightCone ignores spotlights within 0.5 seconds.
	/// </summary>
	float _takingDamageStateTimestamp = -1f;
	/// <summary>
	/// Consecutive frames with a death squeeze. Update kills the player only on the second frame,
	/// so a single-frame pinch is survived.
	/// </summary>
	int _deathSqueezeFrames = 0;
	
	[HideInInspector] public CarryableObject _carriedObject;
	
	/// <summary>
	/// When the player is dead, PlayHurt picks one of these at random. Awake sets them to clamp on
	/// their last frame.
	/// </summary>
	string[] _deathAnimations = new string[] { "die", "die_02", "die_03" };
	
	/// <summary>
	/// Each group blends its up, flat and down variants into one temp clip, driven by the slope
	/// weights from UpdateAnimationGroups.
	/// </summary>
	List<EntityBase.AngledAnimationGroup> _animationGroups;
	
	SkinnedMeshRenderer _vestSkinnedMeshRenderer;
	Transform _vestTransform;
	Transform _vestGlowTransform;
	
	GameObject _handGlowLeft;
	GameObject _handGlowRight;
	
	Transform _handTransform;
	Transform _spineTransform;
	Transform _spine2Transform;
	Transform _hipTransform;
	
	[HideInInspector] public AudioEnvironment.Type _audioEnvironment = AudioEnvironment.Type.DEFAULT;
	
	/// <summary>
	/// The hurt or death clip being faded out in Update. It is cleared once its weight reaches
	/// zero.
	/// </summary>
	AnimationState _currentHurtAnimation = null;
	float _currentHurtAnimationWeight = 0f;
	
	private Dispenser _currentDispenser;
	
	private bool _alive = true;
	
	/// <summary>
	/// -1 means off. After a co-op death it counts up from 0.8 and folds the player on the frame it
	/// crosses 1.
	/// </summary>
	float _foldTimer = -1f;
	
	CollisionBehavior.Type ICollisionBehaviour._type { get { return CollisionBehavior.Type.player; } }
	
	public Transform Spine { get { return _spineTransform; } }
	
	public Transform Hip { get { return _hipTransform; } }
	
	public float GroundDir { get { return _groundDir; } }
	
	public float AimAngle
	{
		get { return _aimAngle; }
		set { _aimAngle = value; }
	}
	
	public Dispenser CurrentDispenser
	{
		get { return _currentDispenser; }
		set { _currentDispenser = value; }
	}
	
	Lifebar _backpackLifebar;
	/// <summary>
	/// Set to 2 on vest changes and decreased by delta time each frame. The bar is drawn with this
	/// value clamped to 0..1, so it stays fully visible for one second and then fades out over the
	/// next.
	/// </summary>
	float _backpackLifebarAlpha = 0f;
	/// <summary>
	/// Vest count at the last UpdateItemStatus, so a gain can be animated from the old value.
	/// </summary>
	int _backpackVestCount = 0;
	
	[HideInInspector] public HUD _hud;
	public GameObject _hudPrefab;
	
	StubController _stubController;
	
	/// <summary>
	/// Number of overlapping beams that are not ignored, counted before the priority filter. It is
	/// zero whenever beam selection is skipped.
	/// </summary>
	int _beamCount = 0;
	
	/// <summary>
	/// _hatTurning is never cleared in this class, so only the first TurnHat call starts the
	/// coroutine.
	/// </summary>
	bool _hatTurning = false;
	bool _hatTurned = false;
	
	// debug
	float _offsetRightTime = 0f;
	/// <summary>
	/// Set to 0.3 seconds after a horizontal hit on the facing side. While positive,
	/// UpdateCollisionSize narrows the box toward the wall.
	/// </summary>
	float _offsetLeftTime = 0f;
	
	/// <summary>
	/// Starts at -111 so the first THROW_DELAY check always passes.
	/// </summary>
	[HideInInspector] public float _throwTimeStamp = -111f;
	[HideInInspector] public float _throwItemTime = -111f;
	int _slingshotKeyIndex;
	/// <summary>
	/// True only while SlingshotBegin calls setState, so any SlingshotEnd call made during that
	/// state change returns early and does not cancel the new aim.
	/// </summary>
	bool _biceBiceBice;
	float _slingshotBeginTimestamp;
	
	/// <summary>
	/// Slope factor from setGroundAngle, in units of 45 degrees. _tempGroundDir follows it at up to
	/// 5 per second for animation.
	/// </summary>
	float _groundDir;
	float _tempGroundDir;
	
	// carrying
	[HideInInspector] public float _liftDelay = 0f;

	public void Awake()
	{
		// Detaching makes the player's world transform independent of whatever spawned it.
		transform.parent = null;
		// GetInput rebinds this wrapper to the current device each call, so callers always receive
		// the same object.
		_stubController = new StubController();

		_graphics = transform.FindChild("_Fold/_Graphics");
		_fold = transform.FindChild("_Fold").GetComponent<FoldBehavior>();
		_sound = transform.FindChild("_Sound").GetComponent<PlayerSound>();
		_interactableObjects = new HashSet<InteractableObject>();
		
		_animation = _graphics.GetComponent<Animation>();
		// Bones must move even when off screen, because hand and spine positions are read for
		// aiming, trails and spawn points.
		_animation.cullingType = AnimationCullingType.AlwaysAnimate;
		_animation["enter_jump"].wrapMode = WrapMode.Once;
		_animation["enter_fall"].wrapMode = WrapMode.ClampForever;
		_animation["enter_fall"].speed = 0.75f;
		_animation["fall_loop"].wrapMode = WrapMode.Loop;
		_animation["land"].wrapMode = WrapMode.Once;
		_animation["landing_up"].wrapMode = WrapMode.Once;
		_animation["landing_down"].wrapMode = WrapMode.Once;
		_animation["land_run"].wrapMode = WrapMode.Once;
		_animation["idle_throw"].wrapMode = WrapMode.Once;
		_animation["sit_to_crawl"].wrapMode = WrapMode.Once;

		_animation["crawl"].speed = 1.2f;
		
		foreach(string anim in _deathAnimations)
			_animation[anim].wrapMode = WrapMode.ClampForever;
		
		_animation["backpack_open"].wrapMode = _animation["backpack_close"].wrapMode = WrapMode.Default;
		
		// The levitation clips sit on layer 1, so their weights, which UpdateFloatAnimations sets,
		// override the base layer.
		_animation["levitate_up"].layer = 1;
		_animation["levitate_forward"].layer = 1;
		_animation["levitate_idle"].layer = 1;
		_animation["levitate_down"].layer = 1;
		_animation["levitate_back"].layer = 1;
		_animation["land_run"].layer = 1;
		
		// The right-shoulder mixing transform limits the throw clips to the arm chain, so the legs
		// keep their own animation.
		Transform rightShoulder = _graphics.Find("Player_Root/Player_Hips/Player_Spine/Player_Spine1/Player_Spine2/Player_RightShoulder");
		
		// levitate throw
		_animation["levitate_throw"].wrapMode = WrapMode.Once;
		_animation["levitate_throw"].layer = 2;
		
		// idle throw
		_animation.AddClip(_animation["idle_throw"].clip, "throw");
		// "throw" is a layer-2 copy of idle_throw. updateAnimRedirects fades it out near its end.
		_animation["throw"].wrapMode = WrapMode.Once;
		_animation["throw"].layer = 2;
		_animation["throw"].AddMixingTransform(rightShoulder);
		
		_animation["idle_throw"].layer = 2;
		_animation["idle_throw"].AddMixingTransform(rightShoulder);
		
		// "float" is a copy of idle whose weight UpdateFloatAnimations reads as the overall
		// levitation weight.
		_animation.AddClip(_animation["idle"].clip, "float");
		
		_animation.AddClip(_animation["idle"].clip, "temp_idle2");
		_animation.AddClip(_animation["run"].clip, "temp_run2");
		
		_animation["lever_on"].wrapMode = _animation["lever_off"].wrapMode = WrapMode.ClampForever;
		
		// slingshot
		_animation["sling_shoot_enter"].wrapMode = _animation["sling_shoot_exit"].wrapMode = _animation["sling_shoot_out"].wrapMode
				= _animation["sling_shoot_aim"].wrapMode = WrapMode.Once;
		// The aim clips are additive with speed 0. UpdateAnimationGroups sets their time directly
		// from the aim angle.
		_animation["sling_shoot_aim"].blendMode = AnimationBlendMode.Additive;
		
		_animation["sling_shoot_down_enter"].wrapMode = _animation["sling_shoot_down_exite"].wrapMode = _animation["sling_shoot_down_out"].wrapMode
				= WrapMode.Once;
		_animation["sling_shoot_down_aim"].blendMode = AnimationBlendMode.Additive;
		
		_animation["sling_shoot_up_enter"].wrapMode = _animation["sling_shoot_up_exit"].wrapMode = _animation["sling_shoot_up_out"].wrapMode
				= WrapMode.Once;
		_animation["sling_shoot_up_aim"].blendMode = AnimationBlendMode.Additive;
		
		// The slingshot_* copies are what states play. UpdateAnimationGroups mirrors their weights
		// and times onto the flat, up and down sling_shoot clips.
		_animation.AddClip(_animation["sling_shoot_enter"].clip, "slingshot_enter");
		_animation.AddClip(_animation["sling_shoot_loop"].clip, "slingshot_loop");
		_animation.AddClip(_animation["sling_shoot_exit"].clip, "slingshot_exit");
		_animation.AddClip(_animation["sling_shoot_out"].clip, "slingshot_out");
		
		_animation["sling_shoot_exit"].layer = _animation["sling_shoot_loop"].layer = _animation["sling_shoot_enter"].layer
				= _animation["sling_shoot_out"].layer = 1;
		_animation["sling_shoot_aim"].layer = 2;
		
		_animation["sling_shoot_up_exit"].layer = _animation["sling_shoot_up_loop"].layer = _animation["sling_shoot_up_enter"].layer
				= _animation["sling_shoot_up_out"].layer = 1;
		_animation["sling_shoot_up_aim"].layer = 2;
		
		_animation["sling_shoot_down_exite"].layer = _animation["sling_shoot_down_loop"].layer = _animation["sling_shoot_down_enter"].layer
				= _animation["sling_shoot_down_out"].layer = 1;
		_animation["sling_shoot_down_aim"].layer = 2;
		
		// Freezing the aim clips lets the set time act as a pose lookup rather than playback.
		_animation["sling_shoot_aim"].speed = 0f;
		_animation["sling_shoot_up_aim"].speed = 0f;
		_animation["sling_shoot_down_aim"].speed = 0f;
		
		// hurt + death
		_animation["hurt_front"].layer = _animation["hurt_back"].layer = _animation["die"].layer = _animation["die_02"].layer
				= _animation["die_03"].layer = 99;
		
		// idle enter/exit
		_animation["1drama_idle_enter"].wrapMode = _animation["1drama_idle_exit"].wrapMode
				= _animation["2drama_idle_enter"].wrapMode = _animation["2drama_idle_exit"].wrapMode
				= WrapMode.Once;
		
		// vents
		_animation["vent_idle"].layer = 0;
		_animation["vent_idle"].wrapMode = WrapMode.Loop;
		
		// carrying
		_animation["box_landing_still"].wrapMode = WrapMode.Once;
		_animation["box_lift"].wrapMode = WrapMode.Once;
		_animation["box_enter_jump"].wrapMode = WrapMode.Once;
		_animation["box_enter_fall"].wrapMode = WrapMode.Once;
		
		// Each group takes a temp name, then the up, flat and down clips, the Animation, a flag,
		// and a fallback clip.
		_animationGroups = new List<AngledAnimationGroup>();
		
		_animationGroups.Add(new AngledAnimationGroup(
				"temp_idle", "idle_up", "idle", "idle_down",
				_animation, false, "idle"));
		_animationGroups.Add(new AngledAnimationGroup(
				"temp_run", "run_up", "run", "run_down",
				_animation, false, "run"));
		_animationGroups.Add(new AngledAnimationGroup(
				"temp_sit", "sit_up", "sit_idle", "sit_down",
				_animation, false, "sit_idle"));
		_animationGroups.Add(new AngledAnimationGroup(
				"temp_land", "landing_up", "land", "landing_down",
				_animation, true, "land"));
		_animationGroups.Add(new AngledAnimationGroup(
				"temp_box_walk", "box_walk_up", "box_walk", "box_walk_down",
				_animation, true, "box_walk"));
		_animationGroups.Add(new AngledAnimationGroup(
				"temp_box_idle", "box_idle_up", "box_idle", "box_idle_down",
				_animation, true, "box_idle"));

		// Land plays once, so the landing blend does not loop.
		_animation["temp_land"].wrapMode = WrapMode.Once;
		
		// temp_land_run stays on the base layer. UpdateAnimationGroups copies its weight and time
		// onto the layer-1 land_run clip.
		_animation.AddClip(_animation.GetClip("land_run"), "temp_land_run");
		_animation["temp_land_run"].wrapMode = WrapMode.Once;
		
		_animation["idle"].layer = 1;
		_animation["idle"].layer = 1;

		// No hurt clip is fading at start.
		_currentHurtAnimation = null;
		_currentHurtAnimationWeight = 0f;
	}
	
	public void ResolveReferences()
	{
		// Runs once. OnEnable also uses _initialized to avoid touching items before this setup.
		if(_initialized)
			return;
		
		_initialized = true;
		
		Vector3 _startPosition = transform.position;
		// The spawn depth is forced to zero, and _targetDepth is then taken from it.
		_startPosition.z = 0;
		
		transform.position = _position = _newPosition = _startPosition;
		// eulerAngles.y lies in [0, 360). For example, yaw 90 gives +1 and yaw 270 gives -1.
		_dir = (transform.rotation.eulerAngles.y >= 0 && transform.rotation.eulerAngles.y <= 180) ? 1 : -1;
		_targetRot = Quaternion.AngleAxis(_dir * 90, Vector3.up);
		_speed = Vector3.zero;
		_currentFloatAnim = Vector4.zero;
		_turnSpeed = STANDARD_TURN_SPEED;
		
		_targetDepth = transform.position.z;
		
		// The lifebar starts hidden and appears only after a vest change.
		_backpackLifebar = transform.FindChild("_BackpackLifebar").GetComponent<Lifebar>();
		_backpackLifebarAlpha = 0f;
		_backpackLifebar.SetAlpha(0f);
		
		_foldTimer = -1f;
		
		_aabb = new BVAABB();
		_aabb._position = transform.position;
		
		_tightAABB = new BVAABB();
		_tightAABB._position = _aabb._position;
		
		// The collision object works on the shared _aabb, so its results appear directly in
		// _aabb._position.
		_collision = new PlayerCollision(rigidbody, _aabb, this);
		// A box 0.8 wide and 1.5 tall, with its bottom at the body origin.
		_targetCollisionMin = new Vector3(-0.4f, 0, 0);
		_targetCollisionMax = new Vector3(0.4f, 1.5f, 0);
		_collision.SetBounds(_targetCollisionMin, _targetCollisionMax);
		
		_collisionTransform = transform.FindChild("_Fold/_Collision");
		_capsuleCollider = _collisionTransform.GetComponent<CapsuleCollider>();
		
		_collisionOuterTransform = transform.FindChild("_Fold/_CollisionOuter");
		_boxCollider = _collisionOuterTransform.GetComponent<BoxCollider>();
		
		// The inner capsule and outer box must not push each other.
		Physics.IgnoreCollision(_capsuleCollider, _boxCollider, true);
		
		CollisionBehavior cb = null;
		cb = _collisionTransform.GetComponent<CollisionBehavior>();
		// The inner capsule receives damage and interaction touches. The outer box receives
		// pickups and pressure.
		cb._categoryFlag = CollisionBehavior.Category.inner | CollisionBehavior.Category.damage | CollisionBehavior.Category.interact;
		cb.RegisterListner(this);
		cb = _collisionOuterTransform.GetComponent<CollisionBehavior>();
		cb._categoryFlag = CollisionBehavior.Category.outer | CollisionBehavior.Category.pickup | CollisionBehavior.Category.pressure;
		cb.RegisterListner(this);
		
		// New Player State setup
		_states = new PlayerState[(int)PlayerStateID.Control + 1];
		// The array is sized Control + 1, which assumes Control is the highest state ID. NoState
		// keeps a null slot.
		_states[(int)PlayerStateID.NoState] = null;
		_states[(int)PlayerStateID.OnGround] = new PlayerOnGroundState(this);
		_states[(int)PlayerStateID.InAir] = new PlayerInAirState(this);
		_states[(int)PlayerStateID.ObjInteraction] = new PlayerObjInteractionState(this);
		_states[(int)PlayerStateID.CarryObject] = new PlayerCarryObjectState(this);
		_states[(int)PlayerStateID.TakingDamage] = new PlayerTakingDamageState(this);
		_states[(int)PlayerStateID.Control] = new PlayerControlState(this);
		_currentState = PlayerStateID.NoState;
			
		// items
		_backpack = MM.Get._gameState._backPacks[_playerNum];
		// The player's backpack is taken from the game state by player number.
		_backpackGravityBeam = _backpack.GetByType(BackpackItem.Type.GravityBeam);
		_backpackVest = _backpack.GetByType(BackpackItem.Type.LifeVest);
		
		if(_challengePlayer)
		{
			_backpack.SetFullMaxCap();
		}
		
		// create player HUD
		GameObject hudGO = (GameObject)Instantiate(_hudPrefab, Vector3.zero, Quaternion.identity);
		// The HUD is parented to the player, so it is destroyed with the player.
		hudGO.name = "_HUD";
		hudGO.transform.parent = this.transform;
		
		_hud = hudGO.GetComponent<HUD>();
		_hud.Initialize(this, _backpack);

		// add slingshot joint to player hand
		_slingshot = (GameObject)Instantiate(_slingshotPrefab);

		// The slingshot is attached to the left hand bone with a fixed local pose. It stays
		// inactive until SlingshotBegin.
		_slingshot.transform.parent = _graphics.Find("Player_Root/Player_Hips/Player_Spine/Player_Spine1/Player_Spine2/Player_LeftShoulder/Player_LeftArm/Player_LeftForeArm/Player_LeftForeArmRoll/Player_LeftHand");
		_slingshot.transform.localRotation = new Quaternion(-0.4f, 0.5f, 0.7f, -0.4f);
		_slingshot.transform.localPosition = new Vector3(-0.095181f, -0.0071214f, -0.069606f);
		_slingshot.transform.localScale = Vector3.one;
		
		_slingshot.SetActiveRecursively(false);
		
		Transform rootTransform = _slingshot.transform.FindChild ("slingshot_Root");
		// An EntityBase is added to the slingshot root so its clips use the same blend and
		// redirect helpers. Update calls its updateAnimRedirects every frame.
		_slingshotAnimation = rootTransform.gameObject.AddComponent<EntityBase> ();
		_slingshotAnimation._animation = rootTransform.GetComponent<Animation>();
		_slingshotAnimation._animation["sling_shoot_loop"].wrapMode = WrapMode.Loop;
		
		// get important bones
		_vestTransform = _graphics.FindChild("vest");
		_vestSkinnedMeshRenderer = _vestTransform.GetComponent<SkinnedMeshRenderer>();
		_vestGlowTransform = _graphics.FindChild("Player_Root/Player_Hips/Player_Spine/Player_Spine1/LightBall");
		_hipTransform = _graphics.FindChild("Player_Root/Player_Hips");
		_spineTransform = _hipTransform.FindChild("Player_Spine");
		_spine2Transform = _spineTransform.FindChild("Player_Spine1/Player_Spine2");
		_handTransform = _spine2Transform.FindChild("Player_LeftShoulder/Player_LeftArm/Player_LeftForeArm/Player_LeftForeArmRoll/Player_LeftHand");
		
		_glovesGlow = transform.Find("_Fold/_Graphics/glovesGlow").gameObject;
		_glovesNoGlow = transform.Find("_Fold/_Graphics/glovesNoGlow").gameObject;
		
		Transform glowTransform = _spine2Transform.FindChild("Player_LeftShoulder/Player_LeftArm/Player_LeftForeArm/Player_LeftForeArmRoll/Glow");
		Transform glowTransformRight = _spine2Transform.FindChild("Player_RightShoulder/Player_RightArm/Player_RightForeArm/Player_RightForeArmRoll/Glow");
		// The glow objects become null when the bone child is absent.
		_handGlowLeft = glowTransform ? glowTransform.gameObject : null;
		_handGlowRight = glowTransformRight ? glowTransformRight.gameObject : null;
		
		_hatTransform = _graphics.Find (
				"Player_Root/Player_Hips/Player_Spine/Player_Spine1/Player_Spine2/Player_Neck/Player_Head/Player_Hat"
		);
		_initialHatRotation = _hatTransform.localRotation;
		// The hat's turned pose is its initial pose plus 170 degrees about the local x axis.
		_rotatedHatRotation = Quaternion.Euler(_initialHatRotation.eulerAngles + Vector3.right * 170f);
		
		// Player 0 uses the "player" mesh's material and any other number uses "Player2".
		// Accessing the material gives this renderer its own instance, so texture swaps affect
		// only this player.
		if(_playerNum == 0)
			_material = _graphics.FindChild("player").renderer.material;
			
		else
			_material = _graphics.FindChild("Player2").renderer.material;
		
		_material.mainTexture = _standard;
		
		if(!_challengePlayer)
		{
			_leftFootLight.SetActiveRecursively(false);
			_rightFootLight.SetActiveRecursively(false);
		}
		
		// Editor backpack modes: GB grants one gravity beam, and CUSTOM grants items from a
		// key-to-count map.
		if(EditorInterface.Get._backpackMode == EditorInterface.BackpackMode.GB)
			MM.Get._gameState.AcquireItem(_playerNum, BackpackItem.Type.GravityBeam, 1);
		
		else if(EditorInterface.Get._backpackMode == EditorInterface.BackpackMode.CUSTOM)
		{
			foreach(string key in EditorInterface.Get._backpackCustomItems.Keys)
			{
				string value = (string)EditorInterface.Get._backpackCustomItems[key];
				
				// "NA" and counts that are not integers are skipped.
				if(!value.Equals("NA"))
				{
					int i;
					
					if(int.TryParse(value, out i))
					{
						BackpackItem.Type t;
						// A key is matched to an item type by enum name. A key that matches no
						// type grants nothing.
						foreach(BackpackItem.Type v in System.Enum.GetValues(typeof(BackpackItem.Type)))
						{
							if(v.ToString().Equals(key))
							{
								t = v;
								MM.Get._gameState.AcquireItem(_playerNum, t, i);
								break;
							}
						}
					}
				}
			}
		}
		
		// Reset relies on everything above, including the backpack, HUD, slingshot and material.
		Reset();
		SetVisible(true);
		SetActive(true);
	}
	
	public void OnEnable()
	{
		// Before ResolveReferences the backpack and renderers are not set, so the item refresh
		// waits until then.
		if(_initialized)
			UpdateItemStatus(false);
		
		if(MM.Get._gameState != null)
		{
			// The handler refreshes the vest and glove visuals whenever the backpack changes.
			MM.Get._gameState.BackpackUpdated += new BackpackUpdatedEventHandler(UpdateItemStatus);
		}
	}
	
	public void OnDisable()
	{
		if(MM.Get._gameState != null)
		{
			// A freshly created delegate still unsubscribes, because delegate equality compares
			// the target and the method.
			MM.Get._gameState.BackpackUpdated -= new BackpackUpdatedEventHandler(UpdateItemStatus);
		}
	}
	
	public Vector3 GetCameraCenter()
	{
		// The result is flattened to the z = 0 plane.
		Vector3 v;
		v.x = transform.position.x;
		v.y = transform.position.y;
		v.z = 0;
		return v;
	}
	
	public Controller GetInput()
	{
		// The wrapper is rebound to this player's device on every call, so a device change is
		// picked up.
		_stubController.ActualController = MM.Get._playerManager.GetPlayerInput(_playerNum);
		return _stubController;
	}
	
	public override void OnDestroy()
	{
		// The in-beam loop sound belongs to the air state and is released here so it does not keep
		// playing.
		if(_currentState == PlayerStateID.InAir)
		{
			PlayerInAirState inAirState = _states[(int)_currentState] as PlayerInAirState;
			if(inAirState._inBeamAudio)
				AudioObject.Release(ref inAirState._inBeamAudio);
		}
		
		if(_slingshotAim != null)
			Destroy(_slingshotAim.gameObject);
		
		_slingshotAim = null;
		
		if(_shield != null)
			Destroy(_shield);
		
		_shield = null;
		
		base.OnDestroy();
	}
	
	public void Reset()
	{
		// Returns the player to a live, neutral state. It also creates a new aim object and
		// shield, which Die destroys.
		_alive = true;
		_speed = Vector3.zero;
		// -111 makes the next throw pass its delay check at once.
		_throwTimeStamp = -111;
		_throwItemTime = -111;
		_currentBeamType = GravityGrape.Type.NormalBeam;
		_ignoreBeam = null;
		_currentBeam = null;
		_currentBurstBeam = null;
		_beamDelay = 0;
		_beamDir = Vector3.zero;
		_takingDamageStateTimestamp = -111;
		_showAim = false;
		_shieldAlpha = 0f;
		_antiGravityTimer = 0f;
		_inSmokeBomb = 0f;
		_foldTimer = -1f;
		_triggerDownL = _triggerDownR = false;
		_attachablePlatform = null;
		_canSuperIdle = true;
		_audioEnvironment = AudioEnvironment.Type.DEFAULT;
		
		_interactableObjects.Clear();
		
		_slingshot.SetActiveRecursively(false);
		
		// The vest count is taken as the baseline, so UpdateItemStatus sees no gain at spawn.
		_backpackVestCount = _backpack.GetByType(BackpackItem.Type.LifeVest)._count;
		
		_hud.SetVisible(true);
		UpdateItemStatus(false);
		ResetInternalSpeeds();
		
		GetInput().SetAllInputDisabled(false);
		_material.mainTexture = _standard;
		
		if(!_challengePlayer)
		{
			_leftFootLight.SetActiveRecursively(false);
			_rightFootLight.SetActiveRecursively(false);
		}
		
		if(_carriedObject)
		{
			Destroy(_carriedObject.gameObject);
			_carriedObject = null;
		}
		
		// A scripted Control sequence is left running. Any other state is replaced by OnGround.
		if(_currentState != PlayerStateID.Control)
			setState(PlayerStateID.OnGround);
		
		enabled = true;
		
		// A new aim object is made on every Reset. Die and OnDestroy destroy it.
		GameObject slingshotGO = (GameObject)Instantiate(_slingshotAimPrefab, Vector3.zero, Quaternion.identity);
		slingshotGO.gameObject.name = "_SlingshotAim";
		_slingshotAim = slingshotGO.GetComponent<SlingshotAim>();
		_slingshotAim.SetActive(false);
		
		if(_gravityProofShield != null)
		{
			_shield = (GameObject)Instantiate(_gravityProofShield, transform.position - Vector3.forward * 1.5f, 
				_gravityProofShield.transform.rotation);
			
			// Material 0 fades through _AlphaMaster and material 1 through its _Color alpha.
			_shieldMain = _shield.renderer.materials[0];
			_shieldEdge = _shield.renderer.materials[1];
			
			Mesh mesh = _shield.GetComponent<MeshFilter>().mesh;
			Color[] colors = mesh.colors;
			Vector2[] uvs = mesh.uv;
			
			_shieldEdge.SetColor("_Color", Color.white);
			// Vertices whose colour alpha is exactly 1 get UV zero and an alpha of 64. All others
			// get UV one and an alpha of 0.
			for(int i = 0; i < colors.Length; ++i)
			{
				uvs[i] = colors[i].a == 1f ? Vector2.zero : Vector2.one;
				colors[i] = colors[i].a == 1f ? new Color32(213, 246, 255, 64) : new Color32(213, 246, 255, 0);
			}
			
			// Modified vertex arrays take effect only once they are assigned back to the mesh.
			mesh.colors = colors;
			mesh.uv = uvs;
			
			// _shieldAlpha is 0 here, so this hides the new shield.
			SetShieldAlpha();
		}
		
		gameObject.active = true;
		
		// Collision per-frame values are cleared so nothing carries over from before the reset.
		_collision.SetStartupValues();
		_collide = true;
	}
	
	private void ResetInternalSpeeds()
	{
		INTERNAL_JUMP_SPEED = PLAYER_JUMP_SPEED;
		INTERNAL_GRAVITY = PLAYER_GRAVITY;
		INTERNAL_GRAVITY_2 = PLAYER_GRAVITY2;
		INTERNAL_AIR_FRICTION = PLAYER_AIR_FRICTION;
		INTERNAL_MAX_FALL_SPEED = MAX_FALL_SPEED;
		INTERNAL_PLAYER_JUMP_BTN_HOLD_TIME = PLAYER_JUMP_BTN_HOLD_TIME;
	}
	
	/// <summary>
	/// True unless boots are active. UseItem also refuses a second boots use while this is false.
	/// </summary>
	public bool BeamEffect
	{
		get
		{
			return _antiGravityTimer <= 0f;
		}
	}

	public int GetBeamCount()
	{
		return _beamCount;
	}
	
	void CheckBeams(float dt)
	{
		// The cancel button disables this player's oldest beam, or the oldest grape if no beam was
		// disabled.
		if (GetInput().GetButtonDown(InputLayout.Button.BEAMCANCEL))
		{
			if (!GravityBeam.DisableOldestBeam(_playerNum))
			{
				GravityGrape.DisableOldestGrape(_playerNum);
			}
		}
		
		// Beams are tested against a fixed sphere at the body centre, not the full box.
		_checkBeamsSphere._position = _aabb._position;
		_checkBeamsSphere._radius = BEAM_CHECK_RADIUS;
			
		// New overlaps are appended to _beamsSorted in entry order. The reverse loop then drops
		// beams no longer overlapped; walking backwards keeps RemoveAt from skipping an element.
		_beamsCurrent.Clear();
		
		foreach (GravityBeam beam in GravityBeam._ALL_BEAMS)
		{
			if (beam.IsInBeam(_checkBeamsSphere))
				_beamsCurrent.Add(beam);
		}
		foreach (GravityBeam beam in _beamsCurrent)
		{
			if (!_beamsSorted.Contains(beam))
				_beamsSorted.Add(beam);
		}
		for (int i = _beamsSorted.Count - 1; i >= 0; --i)
		{
			if (!_beamsCurrent.Contains(_beamsSorted[i]))
				_beamsSorted.RemoveAt(i);
		}
		
		// The previous beam is kept to block reversals and to start the ignore timer.
		GravityBeam prevBeam = _currentBeam;
		
		_currentBeam = null;
		_beamDir = Vector3.zero;
		_beamCount = 0;
		
		Vector3 dir = GetInput().GetDirection();
		
		// Stick input shorter than 0.75 counts as no input. Otherwise it is normalized, so each
		// beam's score is a plain cosine.
		if (dir.magnitude < 0.75f)
		{
			dir = Vector3.zero;
		}
		else
		{
			dir.Normalize();
		}
		
		float drc = float.NegativeInfinity;
		
		// A player crouched under a ceiling, or still inside _beamDelay, is not captured by any
		// beam.
		bool crouchCantStand = (_currentState == PlayerStateID.OnGround && _isDucking && !CanStand());
		bool delayed = _beamDelay > 0f;
		if (!crouchCantStand && !delayed)
		{
			int currentBeamTypePriority = -1;
			
			// Beams are walked oldest first. Each one is checked against the running best on
			// priority, then on score, so the order of _beamsSorted decides ties.
			foreach (GravityBeam beam in _beamsSorted)
			{
				// The beam just left is skipped entirely, and so does not count toward _beamCount.
				if (_ignoreBeam != null && _ignoreBeam == beam)
					continue;
				
				_beamCount++;
				
				// A beam is rejected if its priority is below that of the best beam so far. A
				// higher-priority beam must still win on score.
				if (beam._typePriority < currentBeamTypePriority)
					continue;
				
				// The score is the positive part of the cosine between beam and stick. For
				// example, with the stick straight up, an up beam scores 1 and a right beam scores
				// 0. Equal scores pass, so the later beam in the list wins; with no input every
				// beam scores 0 and the last eligible one is chosen.
				float s = Mathf.Max(0f, Vector3.Dot(beam._dir.normalized, dir));
				if (s < drc)
					continue;
				
				// With the stick near centre, a beam pointing roughly opposite the previous one is
				// skipped, so the player does not flip direction where beams cross.
				if (prevBeam != null && dir.sqrMagnitude <= 0.1f && Vector3.Dot(prevBeam._dir, beam._dir) < -0.9f)
					continue;
				
				drc = s;
				_currentBeam = beam;
				_beamDir = beam._dir;
				currentBeamTypePriority = beam._typePriority;
			}
		}
		
		// Entering a beam while at a dispenser aborts the interaction.
		if (_currentBeam != null)
		{
			if (_currentDispenser)
				HurtDuringInteract();
			
			// The chosen beam moves to the end of the list, so it wins later ties and the
			// selection stays stable.
			if (_beamsSorted[_beamsSorted.Count - 1] != _currentBeam)
			{
				_beamsSorted.Remove(_currentBeam);
				_beamsSorted.Add(_currentBeam);
			}
		}
		
		if (_beamDelay > 0)
			_beamDelay -= dt;
		
		if (_ignoreBeam != null)
		{
			_ignoreBeamTimer -= dt;
			if (_ignoreBeamTimer <= 0)
				_ignoreBeam = null;
		}
		
		// When the player drops out of every beam, the old beam is ignored for 0.3 seconds, so the
		// player does not snap straight back into it.
		bool changedBeam = prevBeam != null && _currentBeam == null;
		if (changedBeam && _ignoreBeam == null)
		{
			_ignoreBeam = prevBeam;
			_ignoreBeamTimer = 0.3f;
		}
		
		_currentBurstBeam = null;
		
		// Burst beams need no input. The last overlapping one in the list is used.
		foreach (BurstBeam beam in BurstBeam._ALL_BEAMS)
		{
			if (beam.IsInBeam(_checkBeamsSphere))
			{
				_currentBurstBeam = beam;
			}
		}
		
		// While in any beam, platform attachment is switched off unless the player is crouching.
		if(_currentBeam || _currentBurstBeam)
		{
			if(!IsCrouching())
				_doesAttach = false;
		}
		else
			_doesAttach = true;
	}
	
	/// <summary>
	/// Fits both physics colliders to the collision boxes, which other colliders then hit.
	/// </summary>
	void UpdateColliders()
	{
		// The tight box is raised 0.1 and shrunk to 60% of the width and 70% of the height.
		_tightAABB._position = _aabb._position + Vector3.up * 0.1f; 
		_tightAABB._extents.x = _aabb._extents.x * 0.6f;
		_tightAABB._extents.y = _aabb._extents.y * 0.7f;
		_tightAABB._extents.z = _aabb._extents.z * 1f;
		
		if (_capsuleCollider)
		{
			_capsuleCollider.center = transform.InverseTransformPoint(_tightAABB._position);
			_capsuleCollider.radius = _tightAABB._extents.x;
			_capsuleCollider.height = _tightAABB._extents.y * 2f;
			// The capsule lies along its z axis when its diameter exceeds its height. For example,
			// extents of (0.4, 0.3) give a tight box of (0.24, 0.21), so the height is 0.42
			// against a diameter of 0.48; it turns to z with radius 0.21 and length 0.48.
			_capsuleCollider.direction = (_capsuleCollider.radius * 2f > _capsuleCollider.height) ? 2 : 1;
			
			if (_capsuleCollider.direction == 2)
			{
				_capsuleCollider.radius = _tightAABB._extents.y;
				_capsuleCollider.height = _tightAABB._extents.x * 2f;
			}
		}
		
		if (_boxCollider)
		{
			// The box stays world-aligned, so a turning body does not rotate it. It gets 0.1 of
			// padding on every side.
			_boxCollider.transform.position = _aabb._position;
			_boxCollider.transform.rotation = Quaternion.identity;
			_boxCollider.center = Vector3.zero;
			_boxCollider.extents = _aabb._extents + Vector3.one * 0.1f;
		}
	}
	
	public void ActivateTrail()
	{
		// The old trail is moved to the level root, so it stays behind in the world instead of
		// being replaced in place.
		if(_activeTrail)
		{
			_activeTrail.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		}
		
		_activeTrail = (GameObject)Instantiate(
				_jumpTrail, _spineTransform.position, transform.rotation
		);
		_activeTrail.transform.parent = _spineTransform;
	}
	
	public void SetShieldAlpha()
	{
		if(_shield != null)
		{
			// The shield object is switched off entirely at zero alpha.
			_shield.active = _shieldAlpha > 0f;
			
			if(_shield.active)
			{
				float a = Mathf.Clamp01(_shieldAlpha);
				_shieldMain.SetFloat("_AlphaMaster", a);
				_shieldEdge.SetColor("_Color", new Color(1f, 1f, 1f, a));
			}
		}
	}
	
	public override void FixedUpdate()
	{
		base.FixedUpdate();
		
		// Inside a smoke bomb, a challenge player is drawn at 30% brightness.
		if(_challengePlayer)
			_material.SetColor("_MainColor", _inSmokeBomb > 0f ? Color.white * 0.3f : Color.white);
		
		_inSmokeBomb = Mathf.Max(_inSmokeBomb - Time.fixedTime, 0f);
		
		// The grape modifiers are reset every physics step, so a modifier applies only while its
		// source keeps setting it.
		_grapeSpeedMod = 1f;
		_grapeGravityMod = 1f;
	}
	
	public void TurnHat()
	{
		TurnHat(true);
	}
	
	public void TurnHat(bool input)
	{
		if(_hatTurning)
			return;
		
		_hatTurning = true;
		StartCoroutine(HatTurnCoroutine(input));
	}
	
	IEnumerator HatTurnCoroutine(bool input)
	{
		// The hat waits until the player is on the ground, disables input if asked, and then waits
		// one frame. Only player 0 plays the turn clip. Once the clip's length has passed,
		// _hatTurned makes LateUpdate hold the turned pose.
		while(!IsOnGround())
			yield return new ContinueEvent();
		
		if(input)
			GetInput().SetAllInputDisabled(true);
		
		yield return null;
		
		if(_playerNum == 0)
			blendInAnimPlusRedirect("caps_turn", "temp_idle", 0.2f, 0.2f);
		
		yield return new WaitForSeconds(_animation["caps_turn"].length);
		
		if(input)
			GetInput().SetAllInputDisabled(false);
		
		_hatTurned = true;
	}
	
	public override void Update()
	{
		// All timing uses PidTimer, so pausing it freezes the player completely.
		if (PidTimer._isPaused)
			return;
		
		float time = PidTimer._time;
		float deltaTime = PidTimer._deltaTime;
		
		if (IsInAir())
			MM.Get._gameManager.AddStatistic(GameManager.Statistic.AIR_TIME, deltaTime);
		
		// Cleared every frame, so WasSlowTeleported is true only between a SlowTeleport call and
		// the next Update.
		_slowTeleport = false;
		_liftDelay -= deltaTime;
		
		if(_foldTimer >= 0)
		{
			_foldTimer += deltaTime;
			// The fold fires only on the frame the timer crosses 1. For example, a timer started
			// at 0.8 by Die folds about 0.2 seconds later.
			if(_foldTimer >= 1f && _foldTimer - deltaTime < 1f)
				_fold.Fold();
		}
		
		// A dead player becomes invisible once fully folded.
		if(_fold.GetT() <= 0f && !IsAlive())
			SetVisible(false);
		
		// A living player does nothing while folding in or out, for example during a slow
		// teleport.
		if(IsAlive() && _fold.GetT() < 1f)
			return;
		
		if(MM.Get._gameManager.IsPaused())
			return;
		
		GetAudioEnvironment();
		
		// Unlimited editor mode refills every item type to 999 every frame.
		if(EditorInterface.Get._backpackMode == EditorInterface.BackpackMode.UNLIMITED)
		{
			foreach(BackpackItem.Type type in System.Enum.GetValues(typeof(BackpackItem.Type)))
				MM.Get._gameState.AcquireItem(_playerNum, type, 999);
		}
		
		if(HUD.GetActiveHUD() != null)
		{
			_triggerDownL = GetInput().GetAxis(InputLayout.Axis.ITEMS) > 0.3f;
			_triggerDownR = GetInput().GetAxis(InputLayout.Axis.ITEMS) < -0.3f;
			
			if(Platform.IsPs3())
			{
				_triggerDownL = GetInput().GetAxis(InputLayout.Axis.ITEMS) > 0.3f;
				_triggerDownR = GetInput().GetAxis(InputLayout.Axis.ITEMS) < -0.3f;
			}
		}
		
		bool btn1 = GetInput().GetButtonDown(InputLayout.Button.ITEM1);
		bool btn2 = GetInput().GetButtonDown(InputLayout.Button.ITEM2);
		
		bool trig1 = GetInput().GetAxis(InputLayout.Axis.ITEMS) > 0.3f;
		bool trig2 = GetInput().GetAxis(InputLayout.Axis.ITEMS) < -0.3f;
		
		if(Platform.IsPs3())
		{
			trig1 = GetInput().GetAxis(InputLayout.Axis.ITEMS) > 0.3f;
			trig2 = GetInput().GetAxis(InputLayout.Axis.ITEMS) < -0.3f;
		}
		
		// When a HUD is active, the stored trigger states are set to this frame's values before
		// the edge check, so a trigger pull does not count as a press.
		if(HUD.GetActiveHUD() != null)
		{
			_triggerDownL = trig1;
			_triggerDownR = trig2;
		}
		
		// A trigger counts as a press only on the frame it first crosses 0.3, like a button down.
		if(trig1 && !_triggerDownL)
			btn1 = true;
		if(trig2 && !_triggerDownR)
			btn2 = true;
		
		// The trigger states are kept for the next frame's edge detection.
		_triggerDownL = trig1;
		_triggerDownR = trig2;
		
		// press button to activate an item, hold to use an item
		for(int i = 0; i < 2; ++i)
		{
			// Slot 0 is driven by ITEM1 or a positive ITEMS axis, and slot 1 by ITEM2 or a
			// negative axis.
			BackpackItem curItem = _backpack.GetCurrentItem(i);
			bool trig = i == 0 ? trig1 : trig2;
			bool btn = i == 0 ? btn1 : btn2;
			
			if(curItem != null && curItem._isAquired)
			{
				// Releasing both the trigger and the button clears the cancel flag, so a cancelled
				// aim needs a new press.
				if(!trig && !btn && curItem._type == BackpackItem.Type.Slingshot)
					_slingshotCancelled = false;
				
				// Items other than the slingshot act on a press only. The slingshot starts while
				// its input is pressed or held, and only when the player is on the ground and able
				// to stand.
				if(btn && IsCanUseItem() && curItem._type != BackpackItem.Type.Slingshot)
				{
					ActivateItem(i);
				}
				
				else if(!_slingshotCancelled)
				{
					if(trig || btn)
					{
						if(curItem._type == BackpackItem.Type.Slingshot && IsCanUseItem() && IsOnGround())
						{
							if(!IsCrouching() || CanStand())
								SlingshotBegin(i);
						}
					}
				}
			}
		}
		
		// The stretch sound is released once it has finished.
		if(_slingshotSound && !_slingshotSound._source.isPlaying)
			AudioObject.Release(ref _slingshotSound);
		
		// Deactivate the trail when player is not going Sonic speed.
		if(_activeTrail && _speed.sqrMagnitude < 156f)
		{
			// The trail is dropped once speed falls below the square root of 156, about 12.5 units
			// per second.
			_activeTrail.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
			_activeTrail = null;
		}
		
		// Beams are resolved before the state update, so the state sees this frame's _currentBeam.
		CheckBeams(deltaTime);
		
		if (_currentState != PlayerStateID.NoState)
			_states[(int)_currentState].update(time, deltaTime);
		
		_slingshotCancelledTimer = Mathf.Clamp01(_slingshotCancelledTimer - deltaTime);
		
		UpdateFloatAnimations(time, deltaTime);
		UpdateAnimationGroups(time, deltaTime);
		
		// The move is applied to _aabb first. The collision sweep below then replays it in
		// substeps from _position.
		_aabb._position += _speed * deltaTime;
		
		if (_currentState == PlayerStateID.InAir)
		{
			((PlayerInAirState)(_states[(int)_currentState])).LateUpdate(time, deltaTime);
		}
		
		// A body behind the plane is moved back onto it. For example, with the plane at x = 0,
		// normal +x and the body at x = -0.2, it ends at x = 0.
		if (_clampPlaneActive)
		{
			Vector3 rnp = _aabb._position;
			Vector3 rpl = rnp - _clampPlanePosition;
			if (Vector3.Dot(rpl, _clampPlaneNormal) < 0)
			{
				_aabb._position -= Vector3.Project(rpl, _clampPlaneNormal);
			}
		}
		
		// The turn is eased each frame toward _targetRot rather than snapped.
		if (_targetRot != transform.rotation)
		{
			transform.rotation = Quaternion.Slerp(transform.rotation, _targetRot, deltaTime * _turnSpeed);
		}
		
		updateAnimRedirects();
		_slingshotAnimation.updateAnimRedirects();
		
		// An item queued by ActivateItem launches on the first Update that takes the timer below
		// zero, so UseItem sees a negative timer.
		if (_throwItemTimer >= 0)
		{
			_throwItemTimer -= deltaTime;
			
			if (_throwItemTimer < 0)
				UseItem(_thrownItem);
		}
		
		if (_collide && _alive)
		{
			if (_attachablePlatform != null)
			{
				// Platform motion is sampled at the bottom of the box, or 0.333 above it on a
				// conveyor belt.
				Vector3 point = _aabb._position + _aabb._extents.y * Vector3.down;
				if (_attachablePlatform is ConveyorBelt)
				{
					point = _aabb._position + (_aabb._extents.y - 0.333f) * Vector3.down;
				}
				_aabb._position += _attachablePlatform.GetDeltaMovement(point);
			}
			
			// Collision per-frame values are cleared and the facing is set before the sweep.
			_collision.SetStartupValues();
			_collision.SetDir(_dir);
			
			if (_carriedObject != null)
				_collision.UpdateCarriedobjectCollision(deltaTime);
			
			// s is the whole move since the last committed position, including platform motion.
			Vector3 s = _aabb._position - _position;
			
			// The substep count is ceil(|s| * dt / 0.001). For example, |s| = 0.15 with dt = 0.02
			// gives about 3 substeps of 0.05. float.Epsilon makes the count at least 1 when s is
			// zero, so a standing player still collides.
			int collisionChecks = (int)Mathf.Ceil((s.magnitude * deltaTime + float.Epsilon) / 0.001f);
			// Cap the collision checks on PS3, as we need to compensate for the slower computing power.
			if(Platform.IsPs3())
				collisionChecks = Mathf.Min(collisionChecks, 4);
			if (collisionChecks > 0)
			{
				// The sweep starts again from _position and steps in equal slices, so thin walls
				// are not crossed in one jump.
				s /= collisionChecks;
				_aabb._position = _position;
				for (int i = 0; i < collisionChecks; ++i)
				{
					_aabb._position += s;
					_collision.WorldCollision();
				}
			}
			
			if (_collision._deathSqueeze)
			{
				// Death requires the squeeze on two consecutive frames.
				if (++_deathSqueezeFrames > 1)
				{
					Debug.Log((_playerNum == 0 ? "Boy" : "Girl") + " was squeezed to death.");
					_sound.Play(PlayerSound.Action.DEATH, false, false);
					Die();
					PlayHurt(HurtAnimation.front);
				}
			}
			else
				_deathSqueezeFrames = 0;
			
			// Depth is pinned after collision, so collision cannot push the body off its plane.
			_aabb._position.z = _targetDepth;
		}
		
		// The result is held in _newPosition and _aabb is put back, so other scripts see the old
		// position until LateUpdate commits.
		_newPosition = _aabb._position;
		_aabb._position = _position;
		
		if(_slingshotAim)
		{
			_slingshotAim.SetActive(_showAim);
			if(_showAim)
			{
				// The aim line starts slightly behind the hand: 0.5 for a challenge player,
				// otherwise SLOPE_JUMP_NORMAL_Y_LIMIT.
				float offset = _challengePlayer ? 0.5f : SLOPE_JUMP_NORMAL_Y_LIMIT;
				
				Vector3 targetHand = _handTransform.position + _aimDir * (25 + offset);
				RaycastHit[] hits = Physics.RaycastAll(_handTransform.position - _aimDir * offset,
					Vector3.Normalize(targetHand - _handTransform.position), 25f + offset, Masks.Get("Collidable"));
				
				// 40 is the aim length when nothing blocks the ray.
				float feetLength = 40f;
				
				for(int i = 0; i < hits.Length; ++i)
				{
					CollisionBehavior behavior = null;
					
					if(hits[i].rigidbody)
						behavior = hits[i].rigidbody.GetComponent<CollisionBehavior>();
					
					if(behavior == null)
						behavior = hits[i].collider.GetComponent<CollisionBehavior>();
					
					// The nearest hit shortens the line if its collider has no CollisionBehavior
					// or that behaviour collides with grapes.
					if(hits[i].distance < feetLength)
					{
						if(behavior == null || behavior._collideWithGrape)
							feetLength = hits[i].distance;
					}
				}
				
				// For a non-challenge player the length is rounded to an even number. For example,
				// 5.3 becomes 6, 4.9 becomes 4 and 40 stays 40.
				if(!_challengePlayer)
					feetLength = Mathf.FloorToInt((feetLength + 1) * 0.5f) * 2;
				
				_slingshotAim.SetAim(_handTransform.position + _aimDir * offset,
						_handTransform.position + _aimDir * (feetLength + (_challengePlayer ? -offset : offset)));
			}
		}
		
		if(_antiGravityTimer > 0f)
		{
			// The boots timer uses Unity's Time.deltaTime, while the shield fade uses PidTimer.
			_antiGravityTimer = Mathf.Max(_antiGravityTimer - Time.deltaTime, 0f);
			// Alpha follows the timer at up to 2 per second. From 10 seconds it climbs until it
			// meets the falling timer, near 6.7, then tracks it down, so the shield shows fully
			// until the last second and then fades.
			_shieldAlpha = Mathf.Clamp(_antiGravityTimer, _shieldAlpha - deltaTime * 2f, _shieldAlpha + deltaTime * 2f);
			SetShieldAlpha();
			// Boots end on the frame the timer reaches exactly zero; Mathf.Max guarantees that
			// frame exists.
			if(_antiGravityTimer == 0f)
			{
				_sound.Play(PlayerSound.Action.BOOTS_OFF, false, true);
				AudioObject.Release(ref _bootsLoop, 0.1f);
				
				_material.mainTexture = _standard;
				
				if(!_challengePlayer)
				{
					_leftFootLight.SetActiveRecursively(false);
					_rightFootLight.SetActiveRecursively(false);
				}
			}
		}
		
		if(_currentHurtAnimation != null)
		{
			// The target weight falls at 2 per second only while alive, so a death clip stays
			// fully weighted.
			if(_alive)
				_currentHurtAnimationWeight = Mathf.Clamp01(_currentHurtAnimationWeight - deltaTime * 2f);
			
			// The applied weight chases the target at no more than 20 per second.
			_currentHurtAnimation.weight = Mathf.Clamp(_currentHurtAnimationWeight,
				_currentHurtAnimation.weight - deltaTime * 20, _currentHurtAnimation.weight + deltaTime * 20);
			
			if(_currentHurtAnimation.weight == 0f)
				_currentHurtAnimation = null;
		}
		
		if(_backpackVest._isAquired)
		{
			// The lifebar is turned to face along -z whatever way the body faces.
			_backpackLifebar.transform.rotation = Quaternion.LookRotation(Vector3.back);
			_backpackLifebar.SetAlpha(Mathf.Clamp01(_backpackLifebarAlpha));
			_backpackLifebarAlpha -= deltaTime;
		}
		else
			_backpackLifebar.SetAlpha(0f);
	}
	
	public override void LateUpdate()
	{
		if (PidTimer._isPaused)
			return;
		
		float time = PidTimer._time;
		float deltaTime = PidTimer._deltaTime;
		
		// The tuning values are restored after all states have run this frame.
		ResetInternalSpeeds();
		
		// The bend is applied after animation has posed the spine, so it adds to the animated pose
		// instead of being overwritten.
		_currentBackBend = Mathf.Clamp(_backBend, _currentBackBend - deltaTime * 180, _currentBackBend + deltaTime * 180);
		
		if (Mathf.Abs(_currentBackBend) > 0.001f)
		{
			_spine2Transform.localRotation = _spine2Transform.localRotation * Quaternion.AngleAxis(_currentBackBend, Vector3.up);
		}
		
		// A dead player moves only if killed by a forced fall. Otherwise the body stays where it
		// died.
		if (_alive || _falling)
			_position = _aabb._position = _newPosition;
		
		// The transform is the collision centre minus the collision offset; Teleport uses the same
		// relation.
		transform.position = _aabb._position - _collision.GetOffset();
		
		if (_alive)
		{
			// Bounds and colliders are resized only while alive, after the position is committed.
			UpdateCollisionSize(time, deltaTime);
			UpdateColliders();
			
			if(_shield != null)
			{
				_shield.transform.position = _hipTransform.position + new Vector3(0f, 0.3f, -0.75f);
			}
		}
		
		if (EditorInterface.Get._layerCollision)
		{
			_aabb.RenderWireframe(Color.blue);
			_tightAABB.RenderWireframe(Color.blue);
		}
		
		if(_hatTurned) _hatTransform.localRotation = _rotatedHatRotation;
	}
	
	/// <summary>
	/// Boots act at once. Other items start the throw animation and are launched by UseItem on the
	/// next Update.
	/// </summary>
	void ActivateItem(int keyIndex = 0)
	{
		BackpackItem currentItem = _backpack.GetCurrentItem(keyIndex);
		
		if(currentItem == null || !CanUseItem(currentItem._type))
			return;
		
		if(currentItem._type == BackpackItem.Type.AntiGravityBoots)
		{
			UseItem(currentItem);
		}
		
		else
		{
			float time = PidTimer._time;
			
			// Throws are limited to one per THROW_DELAY, measured separately from grape throws.
			if(time - _throwItemTime >= THROW_DELAY)
			{
				// Item throws always aim straight ahead.
				_aimDir = new Vector3(_dir, 0f, 0f);
				_aimAngle = 0f;
				
				_thrownItem = currentItem;
				_throwItemTimer = 0f;
				_throwItemTime = PidTimer._time;
				
				CrossFadeAnim("throw", 0.1f);
				_animation["throw"].time = 0f;
				
				_sound.Play(currentItem._type == BackpackItem.Type.BagOfGravel ? PlayerSound.Action.THROW_GRAVEL : PlayerSound.Action.THROW, false, false);
			}
		}
	}
	
	void UseItem(BackpackItem item)
	{
		// Each successful use costs one unless the item is infinite. Types without a case below
		// still decrement.
		bool consumesItem = !item._isInfinite;
		
		switch(item._type)
		{
		case BackpackItem.Type.LaserBeam:
			// Throwables launch only from the timer path, where _throwItemTimer is negative. Any
			// other call leaves the count unchanged.
			if (_throwItemTimer < 0f)
				UseLaserBeam();
			
			else
				consumesItem = false;
			break;
			
		case BackpackItem.Type.MusicalBox:
			if(_throwItemTimer < 0f)
				UseMusicBox();
			
			else consumesItem = false;
			break;
			
		case BackpackItem.Type.Bomb:
			if(_throwItemTimer < 0f)
				UseBomb();
			
			else consumesItem = false;
			break;
		
		case BackpackItem.Type.TimedBomb:
			if(_throwItemTimer < 0f)
				UseTimedBomb();
			
			else consumesItem = false;
			break;
			
		case BackpackItem.Type.BurstBeam:
			if (_throwItemTimer < 0f)
				UseBurstBeam();
			
			else
				consumesItem = false;
			break;
			
		case BackpackItem.Type.SmokeBomb:
			if(_throwItemTimer < 0f)
				UseSmokeBomb();
			
			else consumesItem = false;
			break;
		
		case BackpackItem.Type.AntiGravityBoots:
			// A boots use while boots are already active is refused and not consumed.
			if(BeamEffect)
				UseAntiGravityBoots();
			
			else consumesItem = false;
			break;
		
		case BackpackItem.Type.BagOfGravel:
			if(_throwItemTimer < 0f)
				UseGravel();
			
			else consumesItem = false;
			break;
			
		default:
			break;
		}
		
		if(consumesItem)
			item._count--;
	}
	
	void UseLaserBeam()
	{
		MM.Get._gameManager.IncrementStatistic(GameManager.Statistic.ITEMS_USED);
		// The grape spawns at the body centre, and the speed and gravity modifiers are applied
		// before Initialize.
		GameObject laserGrapeGO = (GameObject)Instantiate(Resources.Load("_Prefabs/Items/LaserGrape"), _aabb._position, transform.rotation);
		laserGrapeGO.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		
		if (laserGrapeGO != null)
		{
			LaserGrape laserGrape = laserGrapeGO.GetComponent<LaserGrape>();
			if(laserGrape != null)
			{
				laserGrape._standardSpeed *= _grapeSpeedMod;
				laserGrape._gravityMod = _grapeGravityMod;
				laserGrape.Initialize(this, _dir, IsDownwardThrow(), _aimDir);
			}
		}
	}
	
	void UseMusicBox()
	{
		MM.Get._gameManager.IncrementStatistic(GameManager.Statistic.ITEMS_USED);
		// Spawned 0.6 ahead in the facing direction, or at the feet for a downward throw.
		Vector3 musicBoxPos = _aabb._position + new Vector3(0.6f * _dir, 0f, 0f);
		
		if(IsDownwardThrow())
			musicBoxPos = _aabb._position + Vector3.down * _aabb._extents.y;
		
		GameObject musicBoxGO = (GameObject)Instantiate(Resources.Load("_Prefabs/Items/MusicBox"), 
			musicBoxPos, Quaternion.identity);
		
		musicBoxGO.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		
		if (musicBoxGO != null)
		{
			MusicBox mb = musicBoxGO.GetComponent<MusicBox>();
			if(mb != null)
			{
				mb._gravityMod = _grapeGravityMod;
				mb.Init(_aabb._position, _speed, _dir, true, IsDownwardThrow());
			}
		}
	}
	
	void UseBomb()
	{
		MM.Get._gameManager.IncrementStatistic(GameManager.Statistic.ITEMS_USED);
		Vector3 bombPos = _aabb._position + new Vector3(0.6f * _dir, 0f, 0f);
		
		if(IsDownwardThrow())
			bombPos = _aabb._position + Vector3.down * _aabb._extents.y;
		
		Quaternion rot = new Quaternion();
		// Bombs are spawned with this fixed rotation.
		rot.eulerAngles = new Vector3(-90f, 0f, -90f);
		GameObject bombGO = (GameObject)Instantiate(Resources.Load("_Prefabs/Items/" + (_challengePlayer ? "BombChallenge" : "Bomb")), 
			bombPos, rot);
		
		bombGO.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		
		if(bombGO != null)
		{
			Bomb bomb = bombGO.GetComponent<Bomb>();
			if(bomb != null)
			{
				bomb._gravityMod = _grapeGravityMod;
				bomb.Init(_aabb._position, _speed, _dir, true, IsDownwardThrow());
			}
		}
	}
	
	void UseTimedBomb()
	{
		MM.Get._gameManager.IncrementStatistic(GameManager.Statistic.ITEMS_USED);
		Vector3 bombPos = _aabb._position + new Vector3(0.6f * _dir, 0f, 0f);
		
		if(IsDownwardThrow())
			bombPos = _aabb._position + Vector3.down * _aabb._extents.y;
		
		Quaternion rot = new Quaternion();
		rot.eulerAngles = new Vector3(-90f, 0f, -90f);
		GameObject bombGO = (GameObject)Instantiate(Resources.Load("_Prefabs/Items/" + (_challengePlayer ? "BombTimedChallenge" : "BombTimed")), 
			bombPos, rot);
		
		bombGO.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		
		if(bombGO != null)
		{
			BombTimed bomb = bombGO.GetComponent<BombTimed>();
			if(bomb != null)
			{
				bomb._gravityMod = _grapeGravityMod;
				bomb.Init(_aabb._position, _speed, _dir, true, IsDownwardThrow());
			}
		}
	}
	
	void UseSmokeBomb()
	{
		MM.Get._gameManager.IncrementStatistic(GameManager.Statistic.ITEMS_USED);
		Vector3 bombPos = _aabb._position + new Vector3(0.6f * _dir, 0f, 0f);
		
		if(IsDownwardThrow())
			bombPos = _aabb._position + Vector3.down * _aabb._extents.y;
		
		Quaternion rot = new Quaternion();
		rot.eulerAngles = new Vector3(-90f, 0f, -90f);
		GameObject bombGO = (GameObject)Instantiate(Resources.Load("_Prefabs/Items/" + (_challengePlayer ? "SmokeBombChallenge" : "SmokeBomb")), 
			bombPos, rot);
		
		bombGO.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		
		if(bombGO != null)
		{
			Bomb bomb = bombGO.GetComponent<Bomb>();
			if(bomb != null)
			{
				bomb._gravityMod = _grapeGravityMod;
				bomb.Init(_aabb._position, _speed, _dir, true, IsDownwardThrow());
			}
		}
	}
	
	void UseGravel()
	{
		// Gravel does not add to the items-used statistic. It inherits half the player's velocity.
		Vector3 gravelPos = _aabb._position + new Vector3(0.6f * _dir, 0f, 0f);
		
		Quaternion rot = new Quaternion();
		rot.eulerAngles = new Vector3(0f, _dir * 90f, 0f);
		GameObject gravelGO = (GameObject)Instantiate(Resources.Load("_Prefabs/Items/" + "Gravel"), 
			gravelPos, rot);
			
		gravelGO.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		
		gravelGO.GetComponent<Gravel>().Init(IsDownwardThrow(), _speed * 0.5f);
		
		ParticleAnimator particleAnimator = gravelGO.GetComponent<ParticleAnimator>();
		// The gravity modifier scales only the particles' vertical force.
		Vector3 gravity = particleAnimator.force;
		gravity.y *= _grapeGravityMod;
		particleAnimator.force = gravity;
	}
	
	void UseBurstBeam()
	{
		MM.Get._gameManager.IncrementStatistic(GameManager.Statistic.ITEMS_USED);
		// The burst grape uses the inspector prefab instead of a Resources path.
		GameObject burstGrapeGO = (GameObject)Instantiate(_burstGrape, _aabb._position, transform.rotation);
		burstGrapeGO.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		
		if (burstGrapeGO != null)
		{
			GravityGrape grape = burstGrapeGO.GetComponent<GravityGrape>();
			if (grape != null)
			{
				grape._standardSpeed *= _grapeSpeedMod;
				grape._gravityMod = _grapeGravityMod;
				grape.Initialize(GravityGrape.Type.BurstBeam, this, _dir, false, IsDownwardThrow(), false, _aimDir);
			}
		}
	}
	
	void UseAntiGravityBoots()
	{
		// Loads the full boots duration and swaps to the gravity-proof texture. The loop sound is
		// kept in _bootsLoop so Update or Die can release it.
		_antiGravityTimer = _antiGravLength;
		_material.mainTexture = _gravityProof;
		
		if(!_challengePlayer)
		{
			_leftFootLight.SetActiveRecursively(true);
			_rightFootLight.SetActiveRecursively(true);
		}
		
		_sound.Play(PlayerSound.Action.BOOTS_ON, false, true);
		
		_bootsLoop = _sound.Play(PlayerSound.Action.BOOTS_LOOP, true, true);
	}
	
	// animation
	public void PlayHurt(HurtAnimation anim)
	{
		// Both hurt clips are zeroed first, so a new hit restarts cleanly.
		foreach(string hurtAnim in System.Enum.GetNames(typeof(HurtAnimation)))
			_animation["hurt_" + hurtAnim].weight = 0f;
		
		if(_alive)
			_currentHurtAnimation = _animation["hurt_" + System.Enum.GetName(typeof(HurtAnimation), anim)];
		else
		{
			// Random.Range with ints excludes the maximum, so any of the three death clips can be
			// chosen.
			_currentHurtAnimation = _animation[_deathAnimations[Random.Range(0, _deathAnimations.Length)]];
		}
		
		// The clip restarts at full weight, and Update then fades it.
		_currentHurtAnimation.enabled = true;
		_currentHurtAnimation.time = 0f;
		_currentHurtAnimationWeight = 1f;
	}
	
	public override void updateAnimRedirects()
	{
		base.updateAnimRedirects();
		
		// The throw fades out over 0.2 seconds once within 0.2 seconds of its end and nearly fully
		// weighted.
		if(_animation["throw"].time >= _animation["throw"].length - 0.2f && _animation["throw"].weight >= 0.9f)
			_animation.Blend("throw", 0f, 0.2f);
	}
	
	// states
	public void setState(PlayerStateID state)
	{
		// The old state's exit receives the new ID and the new state's enter receives the old one.
		// _currentState changes between the two calls. Setting the current state again still exits
		// and re-enters it.
		float time = PidTimer._time;
		float deltaTime = PidTimer._deltaTime;
		
		if (_currentState != PlayerStateID.NoState)
			_states[(int)_currentState].exit(time, deltaTime, state);
		
		PlayerStateID oldState = _currentState;
		_currentState = state;
		
		if(state != PlayerStateID.NoState)
			_states[(int)state].enter(time, deltaTime, oldState);
	}
	
	void UpdateCollisionSize(float t, float dt)
	{
		// Current bounds, relative to the body, rebuilt from the box extents and collision offset.
		Vector3 bmin = -_aabb._extents + _collision.GetOffset();
		Vector3 bmax = _aabb._extents + _collision.GetOffset();
		
		Vector3 tmin = bmin;
		Vector3 tmax = bmax;
		
		// Each edge moves toward its target by at most 3 * dt. For example, at dt = 0.02 the top
		// moves 0.06 per frame, so shrinking from 1.5 to 0.8 takes about 12 frames.
		tmin.x = Mathf.Clamp(_targetCollisionMin.x, bmin.x - 3.0f * dt, bmin.x + 3.0f * dt);
		tmin.y = Mathf.Clamp(_targetCollisionMin.y, bmin.y - 3.0f * dt, bmin.y + 3.0f * dt);
		tmax.x = Mathf.Clamp(_targetCollisionMax.x, bmax.x - 3.0f * dt, bmax.x + 3.0f * dt);
		tmax.y = Mathf.Clamp(_targetCollisionMax.y, bmax.y - 3.0f * dt, bmax.y + 3.0f * dt);
		
		float wallOffset = 0.8f;
		
		// Just after a wall hit, the box is cut to at most 0.8 wide, measured from its front edge.
		if (_dir > 0 && _offsetRightTime > 0)
		{
			tmin.x = Mathf.Max(tmin.x, tmax.x - wallOffset);
		}
		
		if (_dir < 0 && _offsetLeftTime > 0)
		{
			tmax.x = Mathf.Min(tmax.x, tmin.x + wallOffset);
		}
		
		bool falling = _currentState == PlayerStateID.InAir && _speed.y <= 0;
		
		// A horizontal collision value past 0.1 against the facing direction starts the 0.3-second
		// wall window.
		if (_dir > 0 && _collision.GetHorizontalCollision() < -0.1f)
		{
			_offsetRightTime = 0.3f;
		}
		
		if (_dir < 0 && _collision.GetHorizontalCollision() > 0.1f)
		{
			_offsetLeftTime = 0.3f;
		}
		
		// While falling, an edge that moves in is offset by moving the body the same amount, so
		// the trailing or front edge stays in place in the world.
		if (falling && _dir > 0 && tmin.x < bmin.x)
		{
			_aabb._position += new Vector3(bmin.x - tmin.x, 0, 0);
		}
		else if (_dir > 0 && tmax.x < bmax.x && _offsetRightTime > 0)
		{
			_aabb._position += new Vector3(bmax.x - tmax.x, 0, 0);
		}
		
		if (falling && _dir < 0 && tmax.x > bmax.x)
		{
			_aabb._position += new Vector3(bmax.x - tmax.x, 0, 0);
		}
		else if (_dir < 0 && tmin.x > bmin.x && _offsetLeftTime > 0)
		{
			_aabb._position += new Vector3(bmin.x - tmin.x, 0, 0);
		}
		
		// The new bounds go to the collision object, and both timers then count down.
		_collision.SetBounds(tmin, tmax);
		
		_offsetRightTime -= dt;
		_offsetLeftTime -= dt;
	}
	
	// item usage
	public bool CanUseItem(BackpackItem.Type type)
	{
		// No items can be used while a script controls the player.
		if(_currentState == PlayerStateID.Control)
			return false;
		
		BackpackItem item = _backpack.GetByType(type);
		
		if(item != null && item._isAquired)
		{
			// An item is usable if it is acquired and either infinite or still in stock. A type
			// the backpack lacks returns false.
			if(item._isInfinite || item._count > 0)
				return true;
		}
		
		return false;
	}
	
	// grape
	public bool CanThrowGravityGrape()
	{
		return _backpackGravityBeam._isAquired;
	}

	public bool IsDownwardThrow()
	{
		// The dot product with down equals -v.y, so this holds when the stick y is below -0.5. For
		// example, (0.9, -0.6) counts as downward.
		Vector3 v = GetInput().GetDirection();
		return (v.y <= -0.1f && Vector3.Dot(v, Vector3.up * -1) > 0.5f);
	}

	public bool ThrowGrape(bool down)
	{
		// No grape throw while the slingshot is held.
		if (_isThrowing)
			return false;
		
		float time = PidTimer._time;
		
		if (time - _throwTimeStamp >= THROW_DELAY)
		{
			_throwTimeStamp = PidTimer._time;
			
			_aimDir = Vector3.right * _dir;
			_aimAngle = 0f;
			
			// The stick must push more than 0.3 against the facing to throw backward. For example,
			// facing right, -0.5 throws left and -0.2 still throws right.
			float dir = Mathf.Sign(GetInput().GetAxis(InputLayout.Axis.HORIZONTAL) + _dir * 0.3f);
			
			GameObject newGrape = (GameObject)Instantiate(_gravityGrape, _aabb._position, transform.rotation);
			newGrape.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
			
			GravityGrape grape = newGrape.GetComponent<GravityGrape>();
			
			grape._standardSpeed *= _grapeSpeedMod;
			grape._gravityMod = _grapeGravityMod;
			
			grape.Initialize(_currentBeamType, this, dir, false, down, false, _aimDir);
			
			_sound.Play(PlayerSound.Action.THROW_BEAM, false, false);
			
			return true;
		}
		
		return false;
	}
	
	// slingshot
	public bool SlingshotBegin(int keyIndex)
	{
		// The slingshot needs the gravity beam item and shares the grape throw delay.
		if(!_backpackGravityBeam._isAquired)
			return false;
		
		if (_isThrowing)
			return false;
		
		float time = PidTimer._time;
		
		if (time - _throwTimeStamp < THROW_DELAY)
			return false;
		
		_slingshotBeginTimestamp = time;
		_slingshotKeyIndex = keyIndex;
		
		_isThrowing = true;
		_biceBiceBice = true;
		// Entering OnGround resets the pose for aiming, while the guard flag keeps SlingshotEnd
		// from firing during the switch.
		setState(PlayerStateID.OnGround);
		_biceBiceBice = false;
		
		_showAim = true;
		// The starting aim is raised on a positive slope. Lerp clamps its factor, so _groundDir =
		// 0.5 gives 0.375 radians and anything at or above 1 gives 0.75.
		_aimAngle = (_groundDir != 0f && Mathf.Sign(_groundDir) == 1f) ? Mathf.Lerp(0f, 0.75f, _groundDir) : 0f;
		
		blendInAnimPlusRedirect("slingshot_enter", "slingshot_loop", 0.1f, 0.1f);
		_slingshot.SetActiveRecursively(true);
		
		_slingshotAnimation.blendInAnimPlusRedirect("sling_shoot_enter", "sling_shoot_loop", 0f, 0f);
		
		_slingshotSound = _sound.Play(PlayerSound.Action.SLINGSHOT_STRETCH, false, false);
		
		// Stopping by name works because HideSlingshot is started by name, so a pending hide is
		// cancelled.
		StopCoroutine("HideSlingshot");
		
		return true;
	}
	
	public void SlingshotEnd(bool playAnimations)
	{
		// Does nothing unless aiming, or while SlingshotBegin is switching state.
		if (!_isThrowing || _biceBiceBice)
			return;
		
		// The cancel timer keeps UpdateAnimationGroups blending the slingshot clips for 0.5
		// seconds after aiming stops.
		_slingshotCancelledTimer = 0.5f;
		_showAim = false;
		_isThrowing = false;
		
		_aimDir = Vector3.right * _dir;
		
		StartCoroutine("HideSlingshot");
		
		if (playAnimations)
		{
			// The cancel path sets _slingshotCancelled, so Update will not restart the aim until
			// the input is released.
			_slingshotCancelled = true;
			blendInAnimPlusRedirect("slingshot_out", "temp_idle", 0.1f, 0.1f);
			
			_slingshotAnimation.blendInAnimPlusRedirect("sling_shoot_out", "sling_shoot_loop", 0f, 0f);
			
			AudioObject.Release(ref _slingshotSound);
		}
	}
	
	IEnumerator HideSlingshot()
	{
		// The hide waits one second of Unity scaled time, giving the exit clip time to finish.
		yield return new WaitForSeconds(SLINGSHOT_ANIMATION_DELAY * 2f);
		_slingshot.SetActiveRecursively(false);
	}
	
	public bool SlingshotUpdate()
	{
		// Returns true on the frame the slingshot ends, by firing or cancelling.
		float dt = PidTimer._deltaTime;
		
		// Aim limits in radians: -70 to 90 degrees on flat ground, -45 to 80 on a negative slope,
		// and -40 to 90 on a positive one.
		float minAimAngle = -70 / 180f * Mathf.PI;
		float maxAimAngle = 90 / 180f * Mathf.PI;
		
		if(_groundDir != 0f)
		{
			if(Mathf.Sign(_groundDir) == -1f)
			{
				minAimAngle = -45 / 180f * Mathf.PI;
				maxAimAngle = 80 / 180f * Mathf.PI;
			}
			
			else
			{
				minAimAngle = -40 / 180f * Mathf.PI;
				maxAimAngle = 90 / 180f * Mathf.PI;
			}
		}
		
		Vector3 input = GetInput().GetDirection();
		// Stick input counts as aiming unless it pushes hard (0.9 or more) against the facing.
		// Such a push cancels the shot.
		bool isAimingCorrectDir = Mathf.Abs(input.x) < float.Epsilon || Mathf.Sign(input.x) == Mathf.Sign(_dir) || Mathf.Abs(input.x) < 0.9f;
		
		if(isAimingCorrectDir)
		{
			// Vertical input beyond 0.15 turns the aim at 0.95 radians per second at full
			// deflection. For example, holding up for 1 second adds about 54 degrees before the
			// clamp.
			_aimAngle = (Mathf.Abs(input.y) > 0.15f) ? _aimAngle + input.y * dt * 0.95f : _aimAngle;
			_aimAngle = Mathf.Clamp(_aimAngle, minAimAngle, maxAimAngle);
			
			_aimDir = new Vector3(Mathf.Cos(_aimAngle), Mathf.Sin(_aimAngle), 0f);
		}
		
		else if(!isAimingCorrectDir && Mathf.Abs(input.x) > 0.3f)
		{
			SlingshotEnd(true);
			return true;
		}
		
		// The aim's x is mirrored to the facing side, so the aim always points forward.
		_aimDir.x = Mathf.Abs(_aimDir.x) * Mathf.Sign(_dir);
		
		// Release is checked only after two thirds of SLINGSHOT_ANIMATION_DELAY, so a tap still
		// shows the stretch.
		if (PidTimer._time - _slingshotBeginTimestamp > SLINGSHOT_ANIMATION_DELAY * 0.666f)
		{
			bool released = false;
			
			// Each slot is released when its button is up and the ITEMS axis is back inside 0.3 on
			// that slot's side.
			if(_slingshotKeyIndex == 0)
				released = !GetInput().GetButton(InputLayout.Button.ITEM1) && GetInput().GetAxis(InputLayout.Axis.ITEMS) <= 0.3f;
			
			else
				released = !GetInput().GetButton(InputLayout.Button.ITEM2) && GetInput().GetAxis(InputLayout.Axis.ITEMS) >= -0.3f;
			
			if(released)
			{
				blendInAnimPlusRedirect("slingshot_exit", "temp_idle", 0.1f, 0.1f);
				_animation["slingshot_exit"].time = 0f;
				
				_slingshotAnimation.blendInAnimPlusRedirect("sling_shoot_exit", "sling_shoot_loop", 0f, 0f);
				
				Vector3 spawnPosition = _handTransform.position;
				// The grape spawns at the hand but on the z = 0 plane.
				spawnPosition.z = 0;
				
				GameObject newGrape = (GameObject)Instantiate(_gravityGrape, spawnPosition, Quaternion.identity);
				newGrape.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
				
				GravityGrape grape = newGrape.GetComponent<GravityGrape>();
				
				grape.Initialize(_currentBeamType, this, _dir, false, false, true, _aimDir);
				
				// Firing restarts the shared throw delay.
				_throwTimeStamp = PidTimer._time;
				
				_sound.Play(PlayerSound.Action.SLINGSHOT_RELEASE, false, false);
				
				SlingshotEnd(false);
				return true;
			}
		}
		
		return false;
	}
	
	public bool CanStand()
	{
		return CanStand(0f);
	}
	
	public bool CanStand(float extraDistance)
	{		
		// Ceiling check: rays go up from both ends of the box, inset by 0.1 and 0.3 above the
		// transform, with their start raised or lowered by the floor slope.
		Vector3 floorNormal = _collision.GetFloorNormal();
		Vector3 bmin = -_aabb._extents + _collision.GetOffset();
		Vector3 bmax = _aabb._extents + _collision.GetOffset();
		
		Vector3 tl = transform.position + new Vector3(bmin.x + 0.1f, 0.3f - floorNormal.x * bmin.x, 0f);
		Vector3 tr = transform.position + new Vector3(bmax.x - 0.1f, 0.3f - floorNormal.x * bmax.x, 0f);
		
		Vector3 tc = (tr + tl) * 0.5f;
		
		RaycastHit rhit;
		// A centre ray is added only when the box is wider than 0.9, so a narrow gap cannot slip
		// between the two end rays.
		bool longCheck = (tr.x - tl.x) > 0.9f;
		float checkLength = 1.19f;
		
		// Rays are 1.19 long, or 1.3 on slopes whose normal y is below 0.9, plus extraDistance.
		// Any hit on a Collidable layer means the player cannot stand.
		if(floorNormal.y < 0.9f)
			checkLength =  1.3f;
		
		checkLength += extraDistance;
		
		int mask = Masks.Get("Collidable");
		
		return !(
			Physics.Raycast(tl, Vector3.up, out rhit, checkLength, mask)
			|| Physics.Raycast(tr, Vector3.up, out rhit, checkLength, mask)
			|| (longCheck && Physics.Raycast(tc, Vector3.up, out rhit, checkLength, mask))
		);
	}
	
	public Quaternion getGroundRotation(bool crouch)
	{
		Quaternion groundRotation = Quaternion.identity;
		Vector3 floorNormal = Vector3.up;
		
		// When crouched, the two floor normals are chosen by facing, and their angle becomes
		// _backBend. The sign follows which normal leans further, and the result is clamped to
		// -80..75 degrees.
		if(crouch)
		{
			if(_dir > 0)
			{
				floorNormal = _collision._floorNormal3;
				Vector3 normal2 = _collision._floorNormal2;
				
				_backBend = Vector3.Angle(floorNormal, normal2);
				if(floorNormal.x > normal2.x)
					_backBend = -_backBend;
			}
			
			else
			{
				floorNormal = _collision._floorNormal2;
				Vector3 normal3 = _collision._floorNormal3;
				
				_backBend = Vector3.Angle(floorNormal, normal3);
				if(floorNormal.x < normal3.x)
					_backBend = -_backBend;
			}
			
			_backBend = Mathf.Clamp(_backBend, -80f, 75f);
		}
		
		else
		{
			// Standing uses a single floor normal and no spine bend.
			floorNormal = _collision.GetFloorNormal();
			
			_backBend = 0f;
		}

		// The body pitches about x by the slope angle. For example, a normal of (0.5, 0.866) gives
		// +30 facing right and -30 facing left; flat ground gives identity.
		float angle = Vector3.Angle(floorNormal, Vector3.up);
		
		if(floorNormal.x * _dir > 0)
		{
			groundRotation = Quaternion.AngleAxis(angle, Vector3.right);
		}
		
		else if(floorNormal.x * _dir < 0)
		{
			groundRotation = Quaternion.AngleAxis(-angle, Vector3.right);
		}
		
		return groundRotation;
	}
	
	void UpdateFloatAnimations(float t, float dt)
	{
		float w = _animation["float"].weight;
		
		// With no float weight, the levitation clips are stopped rather than kept at zero weight.
		if(w <= 0.0f)
		{
			_animation.Stop("levitate_up");
			_animation.Stop("levitate_forward");
			_animation.Stop("levitate_idle");
			_animation.Stop("levitate_down");
			_animation.Stop("levitate_back");
			
			return;
		}
		
		float horizontal = GetInput().GetAxis(InputLayout.Axis.HORIZONTAL);
		float vertical = GetInput().GetAxis(InputLayout.Axis.VERTICAL);
		
		float vertU = Mathf.Max(vertical, 0f);
		float vertD = -Mathf.Min(vertical, 0f);
		
		// Forward is half stick along the facing and half beam direction along the facing. Back is
		// nonzero only when the beam points against the facing.
		float horizF = Mathf.Min(horizontal * _dir, 1f) * 0.5f + Mathf.Min(_beamDir.x * _dir, 1f) * 0.5f;
		float horizB = (Mathf.Min(horizontal * _dir, 1f) * 0.5f + 0.5f) * Mathf.Clamp(-_beamDir.x * _dir, 0f, 1f);
		
		// Targets are smoothed at PLAYER_CARRY_WALK_SPEED per second.
		_currentFloatAnim = Vector4.Lerp(_currentFloatAnim, new Vector4(vertU, vertD, horizF, horizB), dt * PLAYER_CARRY_WALK_SPEED);
		
		vertU = _currentFloatAnim.x;
		vertD = _currentFloatAnim.y;
		horizF = _currentFloatAnim.z;
		horizB = _currentFloatAnim.w;
		
		// Idle takes whatever weight the four directions leave. For example, converged full up
		// input gives up = 1 and idle = 0. All weights are scaled by the float weight.
		float idle = 1f - vertU - vertD - horizF - horizB;
		
		_animation.Blend("levitate_up", vertU * w, 0.01f);
		_animation.Blend("levitate_forward", horizF * w, 0.01f);
		_animation.Blend("levitate_idle", idle * w, 0.01f);
		_animation.Blend("levitate_down", vertD * w, 0.01f);
		_animation.Blend("levitate_back", horizB * w, 0.01f);
	}
	
	void UpdateAnimationGroups(float t, float dt)
	{
		// The slope factor is smoothed at 5 per second, then split into positive p, negative n and
		// flat c. For example, 0.4 gives p = 0.4, n = 0 and c = 0.6.
		_tempGroundDir = Mathf.Clamp(_groundDir, _tempGroundDir - dt * 5f, _tempGroundDir + dt * 5f);
		
		float n = Mathf.Clamp(-_tempGroundDir, 0f, 1f);
		float p = Mathf.Clamp(_tempGroundDir, 0f, 1f);
		float c = 1f - p - n;
		
		// p, c and n are passed in that order to every angled group.
		foreach(AngledAnimationGroup g in _animationGroups)
			g.SetWeight(p, c, n);
		
		float landRunWeight = _animation["temp_land_run"].weight;
		_animation.Blend("land_run", landRunWeight, 0.01f);
		
		// land_run's time follows the temp copy, so the two clips stay in sync.
		if(landRunWeight > 0f)
			_animation["land_run"].time = _animation["temp_land_run"].time;
		
		// slingshot blending
		Vector3 slingshot = new Vector3(
			_animation["slingshot_enter"].weight,
			_animation["slingshot_loop"].weight,
			_animation["slingshot_exit"].weight
		);
		float slingshotOut = _animation["slingshot_out"].weight;
		
		// Slingshot blending runs only while aiming or during the half-second cancel window.
		if(!_showAim && _slingshotCancelledTimer == 0f)
			return;
		
		// Normalizing while the loop is weighted makes the enter, loop and exit weights sum to
		// one.
		if(slingshot.y > 0)
			slingshot.Normalize();
		
		float weight;
		float weightSum;
		
		// Each phase's weight is split across the flat, up and down clip sets by c, p and n, with
		// times copied from the driving slingshot_* clip.
		weight = slingshot.x;
		weightSum = weight;
		_animation.Blend("sling_shoot_enter", weight * c, 0.001f);
		_animation["sling_shoot_enter"].time = _animation["slingshot_enter"].time;
		_animation.Blend("sling_shoot_up_enter", weight * p, 0.001f);
		_animation["sling_shoot_up_enter"].time = _animation["slingshot_enter"].time;
		_animation.Blend("sling_shoot_down_enter", weight * n, 0.001f);
		_animation["sling_shoot_down_enter"].time = _animation["slingshot_enter"].time;
		
		weight = slingshot.y;
		weightSum += weight;
		_animation.Blend("sling_shoot_loop", weight * c, 0.001f);
		_animation["sling_shoot_loop"].time = _animation["slingshot_loop"].time;
		_animation.Blend("sling_shoot_up_loop", weight * p, 0.001f);
		_animation["sling_shoot_up_loop"].time = _animation["slingshot_loop"].time;
		_animation.Blend("sling_shoot_down_loop", weight * n, 0.001f);
		_animation["sling_shoot_down_loop"].time = _animation["slingshot_loop"].time;
		
		weight = slingshot.z;
		weightSum += weight;
		_animation.Blend("sling_shoot_exit", weight * c, 0.001f);
		_animation["sling_shoot_exit"].time = _animation["slingshot_exit"].time;
		_animation.Blend("sling_shoot_up_exit", weight * p, 0.001f);
		_animation["sling_shoot_up_exit"].time = _animation["slingshot_exit"].time;
		_animation.Blend("sling_shoot_down_exite", weight * n, 0.001f);
		_animation["sling_shoot_down_exite"].time = _animation["slingshot_exit"].time;
		
		weight = slingshotOut;
		weightSum += weight;
		_animation.Blend("sling_shoot_out", weight * c, 0.001f);
		_animation["sling_shoot_out"].time = _animation["slingshot_out"].time;
		_animation.Blend("sling_shoot_up_out", weight * p, 0.001f);
		_animation["sling_shoot_up_out"].time = _animation["slingshot_out"].time;
		_animation.Blend("sling_shoot_down_out", weight * n, 0.001f);
		_animation["sling_shoot_down_out"].time = _animation["slingshot_out"].time;
		
		float timeNorm = 0f;
		
		// Aim limits here are fractions of pi used to map the aim angle onto the additive clip's
		// time.
		float maxAimAngle = 0.52f;
		float minAimAngle = 0.4f;
		
		if(_groundDir != 0f)
		{
			if(Mathf.Sign(_groundDir) == -1f)
			{
				maxAimAngle = 0.47f;
				minAimAngle = 0.35f;
			}
			
			else if(Mathf.Sign(_groundDir) == 1f)
			{
				minAimAngle = 0.225f;
			}
		}
		
		// Angles of 0 or more map to times 0..0.467 and negative angles to 0.5..0.967. For
		// example, 0.5 radians with the 0.52 limit gives 0.5 / 1.634 * 0.467, about 0.143.
		if(_aimAngle >= 0f)
			timeNorm = Mathf.Clamp((Mathf.Abs(_aimAngle / (Mathf.PI * maxAimAngle))) * (0.7f / 1.5f), 0f, (0.7f / 1.5f));
		
		else
			timeNorm = Mathf.Clamp((Mathf.Abs(_aimAngle / (Mathf.PI * minAimAngle))) * (0.7f / 1.5f), 0f, (0.7f / 1.5f)) + 0.5f;
		
		// The aim pose is weighted by the total slingshot weight, so it fades with the slingshot
		// clips.
		_animation.Blend("sling_shoot_aim", weightSum * c, 0.001f);
		_animation["sling_shoot_aim"].time = timeNorm;
		_animation.Blend("sling_shoot_up_aim", weightSum * p, 0.001f);
		_animation["sling_shoot_up_aim"].time = timeNorm;
		_animation.Blend("sling_shoot_down_aim", weightSum * n, 0.001f);
		_animation["sling_shoot_down_aim"].time = timeNorm;
	}
	
	public void setGroundAngle(float angle)
	{
		// Degrees above 180 wrap to negative. The result is -angle/45, so 20 gives -0.44 and 340
		// gives +0.44.
		if(angle > 180f)
			angle -= 360f;
		_groundDir = -angle / 45f;
	}
	
	public void TurnToDirection(float newDir)
	{
		TurnToDirection(newDir, true);
	}
	
	public void TurnToDirection(float newDir, bool depth)
	{
		// The turn sound plays only when the facing changes.
		if (newDir != _dir)
			_sound.Play(PlayerSound.Action.TURN, false, false);
		
		_dir = newDir;
		
		// The two formulas agree for a facing of +1 or -1. For fractional values they differ: 0.5
		// gives 45 degrees when depth is true and 135 when false.
		if (depth)
			_targetRot = Quaternion.AngleAxis(_dir * 90, Vector3.up);
		else
			_targetRot = Quaternion.AngleAxis(180 - _dir * 90, Vector3.up);
	}
	
	public void TurnTowards(Transform t)
	{
		if (t != null)
		{
			// Facing becomes the normalized x toward the target. depth is true when the target's z
			// is 0 or more.
			float newDir = Vector3.Normalize(t.position - _aabb._position).x;
			TurnToDirection(newDir, t.position.z >= 0);
		}
	}
	
	public void StandUp()
	{
		((PlayerOnGroundState)(_states[(int)PlayerStateID.OnGround])).StandUp();
	}
	
	public void ResetGroundRotation()
	{
		// Collision is rerun, and the player is grounded if touching. setState may leave Control,
		// so Control is re-entered at the end.
		bool isInControl = _currentState == PlayerStateID.Control;
		
		_collision.WorldCollision();
		
		if(_collision.IsTouchingGround())
		{
			setState(PlayerStateID.OnGround);
		}
		
		Quaternion qrot = getGroundRotation(false);
		
		// The target collision width is scaled by the cosine of the ground pitch. For example, 30
		// degrees multiplies both x bounds by 0.866.
		float cos = Mathf.Cos(qrot.eulerAngles.x * (Mathf.PI / 180f));
		_targetCollisionMin.x *= cos;
		_targetCollisionMax.x *= cos;
		
		setGroundAngle(qrot.eulerAngles.x);
		
		if(isInControl)
			ControlStart(null);
	}
	
	public void CopyCollision(PlayerBase pb)
	{
		// Copies pose, collision size, tuning and grape modifiers from another player, so the two
		// behave alike.
		_falling = pb._falling;
		_isDucking = pb._isDucking;
		_isRunning = pb._isRunning;
		_isWalking = pb._isWalking;
		
		_aabb._extents = pb._aabb._extents;
		_tightAABB._extents = pb._tightAABB._extents;
		_targetCollisionMin = pb._targetCollisionMin;
		_targetCollisionMax = pb._targetCollisionMax;
		
		INTERNAL_JUMP_SPEED = pb.INTERNAL_JUMP_SPEED;
		INTERNAL_GRAVITY = pb.INTERNAL_GRAVITY;
		INTERNAL_GRAVITY_2 = pb.INTERNAL_GRAVITY_2;
		INTERNAL_AIR_FRICTION = pb.INTERNAL_AIR_FRICTION;
		INTERNAL_MAX_FALL_SPEED = pb.INTERNAL_MAX_FALL_SPEED;
		INTERNAL_PLAYER_JUMP_BTN_HOLD_TIME = pb.INTERNAL_PLAYER_JUMP_BTN_HOLD_TIME;
		
		_grapeGravityMod = pb._grapeGravityMod;
		_grapeSpeedMod = pb._grapeSpeedMod;
	}
	
	public void Teleport(Vector3 pos, float dir)
	{
		// pos is the collision centre. The transform sits at pos minus the collision offset, and
		// all stored positions are set so nothing interpolates.
		transform.position = pos - _collision.GetOffset();
		_position = _newPosition = _aabb._position = pos;
		UpdateColliders();
		_targetDepth = pos.z;
		// A dir of 0 keeps the current facing. The rotation is snapped, not slerped.
		if(dir != 0)
			_dir = dir;
		transform.rotation = _targetRot = Quaternion.AngleAxis(_dir * 90, Vector3.up);
	}
	
	public void ReviveReset(bool fold)
	{
		if(fold)
			_fold.ForceFoldOut();
		
		// Stopping by name cancels a pending DelayedDisable, which Die starts by name.
		StopCoroutine("DelayedDisable");
		
		foreach(string s in _deathAnimations)
			_animation.Stop(s);
		
		_animation.Play("temp_idle");
	}
	
	public void Teleport(Vector3 pos, float dir, bool useTransform)
	{
		if(useTransform)
		{
			// Here pos is the transform position, so the collision centre is pos plus the offset.
			_aabb._position = pos + _collision.GetOffset();
			_newPosition = _position = _aabb._position;
			UpdateColliders();
			transform.position = pos;
			_targetDepth = pos.z;
			if(dir != 0)
				_dir = dir;
			transform.rotation = _targetRot = Quaternion.AngleAxis(_dir * 90, Vector3.up);
		}
		
		else
			Teleport(pos, dir);
	}
	
	public void SlowTeleport(Vector3 pos, float dir)
	{
		_slowTeleport = true;
		StartCoroutine(PlayerFoldTeleport(pos, dir, false));
	}
	
	public void SlowTeleport(Vector3 pos, float dir, bool useTransform)
	{
		_slowTeleport = true;
		StartCoroutine(PlayerFoldTeleport(pos, dir, useTransform));
	}
	
	IEnumerator PlayerFoldTeleport(Vector3 pos, float dir, bool useTransform)
	{
		// The teleport happens only after a 0.3-second fold-in reaches zero, and the fold-out
		// takes 0.3 seconds. Update skips a living player during both folds.
		_fold._foldInSeconds = 0.3f;
		_fold.Fold();
		while(_fold.GetT() != 0)
		{
			yield return 0;
		}
		Teleport(pos, dir, useTransform);
		ResetGroundRotation();
		_fold._foldOutInSeconds = 0.3f;
		_fold.FoldOut();
	}
	
	public bool WasSlowTeleported()
	{
		return _slowTeleport;
	}
	
	public void MoveToGround()
	{
		RaycastHit hit;
		
		// The ray starts 1 above the body and reaches 4 down. On a hit, the centre is placed half
		// the box height above the hit point.
		if(Physics.Raycast(_position + Vector3.up * 1f, Vector3.down, out hit, 4f, Masks.Get("Collidable")))
			_position = _newPosition = hit.point + Vector3.up * Mathf.Abs(_aabb._extents.y);
	}
	
	public Vector3 GetInBeamInput()
	{
		Vector3 dir = GetInput().GetDirection();
		
		// Stick input is capped at length 1, and input below length 0.3 (0.09 squared) becomes
		// zero. For example, (0.2, 0.2) has 0.08 squared length and is zeroed.
		if (dir.sqrMagnitude > 1f)
		{
			dir.Normalize();
		}
		else if (dir.sqrMagnitude < 0.09f)
		{
			dir = Vector3.zero;
		}
		
		return dir;
	}
	
	public bool IsOnGround()
	{
		// Carrying counts as being on the ground.
		return _currentState == PlayerStateID.OnGround || _currentState == PlayerStateID.CarryObject;
	}
	
	public bool IsInAir()
	{
		return _currentState == PlayerStateID.InAir;
	}
	
	public bool IsInBeam()
	{
		return _currentBeam != null;
	}
	
	public bool IsFalling()
	{
		return IsInAir() && !IsInBeam();
	}
	
	public bool IsMoving()
	{
		return IsOnGround() && (_isWalking || _isRunning);
	}
	
	public bool IsSneaking()
	{
		return IsOnGround() && (_isWalking || _isDucking || !IsMoving());
	}
	
	public bool IsCrouching()
	{
		return IsOnGround() && _isDucking;
	}
	
	public bool IsCarrying()
	{
		return _currentState == PlayerStateID.CarryObject;
	}
	
	public bool IsControlledByScript()
	{
		return _currentState == PlayerStateID.Control;
	}
	
	public bool IsInteracting()
	{
		// A stale interacting object that no longer reports InUse is cleared here as a side
		// effect.
		if (_interactingObject != null)
		{
			if (_interactingObject.InUse(this))
				return true;
			
			_interactingObject = null;
		}
		
		if (_currentState == PlayerStateID.ObjInteraction || _currentState == PlayerStateID.CarryObject)
			return true;
		
		return false;
	}
	
	public bool IsCanInteract()
	{
		// Interaction is refused while falling, already interacting, or crouched under a ceiling.
		if (IsFalling() || IsInteracting() || (IsCrouching() && !CanStand()))
			return false;
		
		foreach (InteractableObject io in _interactableObjects)
		{
			if (io.CanInteract(this))
				return true;
		}
		
		return false;
	}
	
	public bool IsCanUseItem()
	{
		return _currentState != PlayerStateID.Control && !IsInteracting() && !_isThrowing;
	}
	
	public void CheckInteractions()
	{
		if (IsCanInteract() && _currentState != PlayerStateID.Control)
		{
			if(GetInput().GetButtonDown(InputLayout.Button.INTERACT))
				BeginInteraction();
		}
	}
	
	void BeginInteraction()
	{
		// A crouching player stands up first, or cannot interact at all if there is no room to
		// stand.
		if(IsCrouching())
		{
			if(CanStand())
			{
				StandUp();
			}
			
			else return;
		}
		
		InteractableObject io = GetClosestInteractableObject();
		
		if(io != null && io.CanInteract(this))
		{
			_interactingObject = io;
			
			switch(io.GetInteractionType())
			{
			case InteractableObject.InteractionType.Activate:
				io.Interact(this);
				setState(PlayerStateID.ObjInteraction);
				break;
			
			case InteractableObject.InteractionType.Carry:
				
				// Pickup side is +1 or -1 from the object's right vector, multiplied by the
				// facing.
				_pickupDir = -1f;
				if(io.transform.right.x > 0f)
					_pickupDir = 1f;
				
				_pickupDir *= _dir;
				
				io.Interact(this);
				_carriedObject = (CarryableObject)io;
				
				if(!IsOnGround())
				{
					// A carry started in the air waits 0.5 seconds before lifting.
					_liftDelay = 0.5f;
				}
				
				setState(PlayerStateID.CarryObject);
				break;
				
			default:
				io.Interact(this);
				break;
			}
		}
	}
	
	private InteractableObject GetClosestInteractableObject()
	{
		// The player's x is rounded to the nearest 10. For example, 23 becomes 20 and 27 becomes
		// 30.
		float sx = Mathf.Round(_position.x * 0.1f) * 10;
		float bestScore = float.NegativeInfinity;
		InteractableObject bestObject = null;
		
		foreach(InteractableObject io in _interactableObjects)
		{
			// The score adds priority times 10000, then 1000 if the object is on the facing side,
			// then up to 500 for closeness. Priority dominates and side comes next.
			float distanceScore = 500 - Mathf.Min(500f, Mathf.Abs(io.GetPosition().x - sx));
			float side = ((Mathf.Sign(io.GetPosition().x - sx) == Mathf.Sign(_dir) ? 1 : 0) * 1000);
			float score = io.Priority() * 10000f + side + distanceScore;
			
			// A strict comparison keeps the first best object found. HashSet order is unspecified,
			// so ties can go either way. An empty set returns null.
			if(score > bestScore)
			{
				bestScore = score;
				bestObject = io;
			}
		}
		
		return bestObject;
	}
	
	public bool CheckIsHighestPriorityInteractableObject(InteractableObject obj)
	{
		if (obj == GetClosestInteractableObject()) return true;
		return false;
	}
	
	public void PushInteractableObject(InteractableObject obj)
	{
		_interactableObjects.Add(obj);
	}
	
	public bool CheckInteractableObject(InteractableObject obj)
	{
		if (_interactableObjects.Contains(obj)) return true;
		return false;
	}
	
	public void PopInteractableObject(InteractableObject obj)
	{
		// Leaving the object being interacted with also clears the interaction link.
		if(_interactingObject == obj)
			_interactingObject = null;
		
		_interactableObjects.Remove(obj);
	}
	
	public void SetVisible(bool v)
	{
		SetVisibleRecursive(gameObject, v);
	}
	
	void SetVisibleRecursive(GameObject go, bool v)
	{
		// Renderers are toggled on this object and all its children; the objects themselves stay
		// active.
		Renderer r = go.GetComponent<Renderer>();
		if (r)
			r.enabled = v;
		
		SkinnedMeshRenderer smr = go.GetComponent<SkinnedMeshRenderer>();
		if (smr)
			smr.enabled = v;
		
		foreach (Transform t in go.transform)
			SetVisibleRecursive(t.gameObject, v);
	}
	
	public void SetActive(bool b)
	{
		
		// Turns off the component and object as well as both colliders.
		enabled = b;
		
		gameObject.active = b;
		
		_capsuleCollider.enabled = b;
		_boxCollider.enabled = b;
	}
	
	// script controlling
	public ScriptQueue Control()
	{
		return _controlScript;
	}

	public void ControlEnqueue(ScriptEvent se)
	{
		_controlScript.Enqueue(se);
	}

	public void ControlClearQueue()
	{
		// A new queue replaces the old one, so anyone still holding the old queue keeps its
		// events.
		_controlScript = new ScriptQueue();
	}

	public void ControlStart(ScriptQueue externalScript)
	{
		ControlStart(externalScript, true);
	}
	
	public void ControlStart(ScriptQueue externalScript, bool hideHUD)
	{
		// Entering Control happens once. Repeated calls while already in Control do nothing.
		if (_currentState != PlayerStateID.Control)
		{
			setState(PlayerStateID.Control);
			if(hideHUD)
			{
				_hud.SetVisible(false);
			}
		}
	}
	
	public void ControlSetCallback(ScriptQueue externalScript, ScriptEvent.ScriptEventCallback callback)
	{
		// A null queue means the player's own _controlScript. The same rule holds for every
		// Control method below.
		externalScript = externalScript ?? _controlScript;
		externalScript.SetListener(callback);
	}
	
	public void ControlJumpOutOfVent(ScriptQueue externalScript, Vector3 ventPosition, Vector3 teleportTo)
	{
		externalScript = externalScript ?? _controlScript;
		IEnumerable update = ((PlayerControlState)_states[(int)PlayerStateID.Control]).JumpOutOfVent(ventPosition, teleportTo);
		externalScript.Enqueue(new UpdateEvent(update));
	}
	
	public void ControlEnd(ScriptQueue externalScript)
	{
		externalScript = externalScript ?? _controlScript;
		externalScript.Enqueue(new ActionEvent(delegate() {
			((PlayerControlState)_states[(int)PlayerStateID.Control]).ExitState();
		}));
		// The HUD is shown at once, not when the queued exit event runs.
		_hud.SetVisible(true);
	}
	
	public void ControlStop(ScriptQueue externalScript)
	{
		externalScript = externalScript ?? _controlScript;
		externalScript.Enqueue(new ActionEvent(delegate() {
			((PlayerControlState)_states[(int)PlayerStateID.Control]).Stop();
		}));
		_hud.SetVisible(true);
	}
	
	public void ControlRunTo(ScriptQueue externalScript, Vector3 to)
	{
		externalScript = externalScript ?? _controlScript;
		IEnumerable update = ((PlayerControlState)_states[(int)PlayerStateID.Control]).RunTo(to);
		externalScript.Enqueue(new UpdateEvent(update));
	}
	
	public void ControlPlayAnimation(ScriptQueue externalScript, string _animationName)
	{
		externalScript = externalScript ?? _controlScript;
		IEnumerable update = ((PlayerControlState)_states[(int)PlayerStateID.Control]).PlayAnimation(_animationName);
		externalScript.Enqueue(new UpdateEvent(update));
	}
	
	public void ControlCrawlTo(ScriptQueue externalScript, Vector3 to)
	{
		externalScript = externalScript ?? _controlScript;
		IEnumerable update = ((PlayerControlState)_states[(int)PlayerStateID.Control]).CrawlTo(to);
		externalScript.Enqueue(new UpdateEvent(update));
	}
	
	public void ControlIdle(ScriptQueue externalScript, float idleTime)
	{
		externalScript = externalScript ?? _controlScript;
		IEnumerable update = ((PlayerControlState)_states[(int)PlayerStateID.Control]).Idle(idleTime);
		externalScript.Enqueue(new UpdateEvent(update));
	}

	public void ControlIdleCrawl(ScriptQueue externalScript, float idleTime)
	{
		externalScript = externalScript ?? _controlScript;
		IEnumerable update = ((PlayerControlState)_states[(int)PlayerStateID.Control]).IdleCrawl(idleTime);
		externalScript.Enqueue(new UpdateEvent(update));
	}

	public void ControlFallTo(ScriptQueue externalScript, Vector3 to, Quaternion targetRot)
	{
		externalScript = externalScript ?? _controlScript;
		IEnumerable update = ((PlayerControlState)_states[(int)PlayerStateID.Control]).FallTo(to, targetRot);
		externalScript.Enqueue(new UpdateEvent(update));
	}
	
	public void ControlWaitForInteract(ScriptQueue externalScript, InteractableObject io)
	{
		externalScript = externalScript ?? _controlScript;
		externalScript.Enqueue(new ActionEvent(delegate() {
			((PlayerControlState)_states[(int)PlayerStateID.Control]).WaitForInteract(io);
		}));
	}
	
	// comfort functions
	public ScriptEvent ControlEnd()
	{
		// These helpers return events for the caller to enqueue. ControlEnd still shows the HUD
		// immediately.
		_hud.SetVisible(true);
		return new ActionEvent(delegate() {
			((PlayerControlState)_states[(int)PlayerStateID.Control]).ExitState();
		});
	}
	
	public ScriptEvent ControlRunTo(Vector3 to)
	{
		return new UpdateEvent(((PlayerControlState)_states[(int)PlayerStateID.Control]).RunTo(to));
	}
	
	public ScriptEvent ControlIdle(float idleTime)
	{
		return new UpdateEvent(((PlayerControlState)_states[(int)PlayerStateID.Control]).Idle(idleTime));
	}

	public ScriptEvent ControlIdleCrawl(float idleTime)
	{
		return new UpdateEvent(((PlayerControlState)_states[(int)PlayerStateID.Control]).IdleCrawl(idleTime));
	}
	
	public ScriptEvent ControlCrawlTo(Vector3 to)
	{
		return new UpdateEvent(((PlayerControlState)_states[(int)PlayerStateID.Control]).CrawlTo(to));
	}
	
	public ScriptEvent ControlStop()
	{
		return new ActionEvent(delegate() {
			((PlayerControlState)_states[(int)PlayerStateID.Control]).Stop();
		});
	}

	public ScriptEvent ControlFallTo(Vector3 to, Quaternion targetRot)
	{
		IEnumerable update = ((PlayerControlState)_states[(int)PlayerStateID.Control]).FallTo(to, targetRot);
		return new UpdateEvent(update);
	}
	
	public ScriptEvent ControlJumpOutOfVent(Vector3 ventPosition, Vector3 teleportTo)
	{
		IEnumerable update = ((PlayerControlState)_states[(int)PlayerStateID.Control]).JumpOutOfVent(ventPosition, teleportTo);
		return new UpdateEvent(update);
	}
	
	public ScriptEvent ControlWaitForInteract(InteractableObject io)
	{
		return new UpdateEvent(((PlayerControlState)_states[(int)PlayerStateID.Control]).WaitForInteract(io));
	}
	
	public void Push(Vector3 velocity)
	{
		// The impulse is added to the current speed and forces the air state with the jump
		// animation.
		_speed += velocity;
		setState(PlayerStateID.InAir);
		blendInAnimPlusRedirect("enter_jump", "jump_loop", 0.1f, 0.1f);
	}
	
	public void OnSpottedByLightCone(LightCone lightCone)
	{
		// Ignored while in the damage state, in immortal mode, or within 0.5 seconds of the last
		// damage.
		if(_currentState != PlayerStateID.TakingDamage && !EditorInterface.Get._isImmortal && PidTimer._time - _takingDamageStateTimestamp > 0.5f)
		{
			Die();
			_animation.Stop();
			StartCoroutine(FoldAndDeactivate());
			
			enabled = false;
		}
	}
	
	IEnumerator FoldAndDeactivate()
	{
		// The fold starts 0.25 seconds after being spotted and takes 0.1 seconds. The player is
		// then hidden and disabled.
		yield return new WaitForSeconds(0.25f);
		
		_fold._foldInSeconds = 0.1f;
		_fold.Fold();
		
		while(_fold.GetT() != 0f)
			yield return 0;
		
		SetVisible(false);
		SetActive(false);
	}
	
	void GetAudioEnvironment()
	{
		// A thin capsule spanning 80% of the width is cast down for half the height plus 0.3, on
		// the collision mask.
		Vector3 capsuleA = _aabb._position;
		Vector3 capsuleB = _aabb._position;
		capsuleA.x -= _aabb._extents.x * 0.8f;
		capsuleB.x += _aabb._extents.x * 0.8f;
		
		float rayLength = _aabb._extents.y + 0.3f;
		
		_audioEnvironment = AudioEnvironment.Type.DEFAULT;
		
		RaycastHit hitInfo;
		
		if(Physics.CapsuleCast(capsuleA, capsuleB, 0.01f, Vector3.down, out hitInfo, rayLength, _collision._mask))
		{
			// A ThemeScript on the hit collider's grandparent takes precedence. Otherwise an
			// AudioEnvironment on the collider is used, and DEFAULT applies if neither exists.
			Transform root = hitInfo.collider.transform.parent;
			
			if(root != null && root.parent != null)
			{
				ThemeScript themeScript = root.parent.GetComponent<ThemeScript>();
				
				if(themeScript != null)
				{
					_audioEnvironment = themeScript._audioEnvironmentType;
					return;
				}
			}
			
			AudioEnvironment audioEnv = hitInfo.collider.GetComponent<AudioEnvironment>();
			
			if(audioEnv != null)
			{
				_audioEnvironment = audioEnv._type;
			}
		}
	}
	
	public void LeaveStage()
	{
		GetInput().SetAllInputDisabled(true);
		_hud.SetVisible(false);
	}
	
	public void LeaveStage(float dir)
	{
		// All beams are cancelled and grapes removed, and the player manager is made invincible
		// before the player runs off stage.
		foreach(GravityBeam beam in GravityBeam._ALL_BEAMS)
			beam.Cancel();
		
		foreach(GravityGrape grape in GravityGrape._ALL_GRAPES)
			grape.RemoveOverTime();
		
		MM.Get._playerManager.SetInvincible(true);

		StartCoroutine(RunOut(dir));
		
		GetInput().SetAllInputDisabled(true);
		_hud.SetVisible(false);
	}
	
	IEnumerator RunOut(float dir)
	{
		// The run waits until the player is grounded and not already moving faster than run speed
		// in the exit direction.
		while(!IsOnGround() || (Mathf.Abs(_speed.x) > PLAYER_RUN_SPEED && Mathf.Sign(dir) == Mathf.Sign(_speed.x)))
			yield return 0;
		
		ControlClearQueue();
		ControlStart(null);
		if(_dir != dir)
			ControlEnqueue(new ActionEvent(delegate() {
				TurnToDirection(dir);
			}));
		
		// A scripted run takes the player 20 units in the exit direction.
		ControlRunTo(null, _aabb._position + dir * Vector3.right * 20f);
	}
	
	public void Die()
	{
		Die(false);
	}
	
	public void Die(bool forced)
	{
		// Immortal mode blocks unforced deaths only. A second call after death does nothing.
		if(EditorInterface.Get._isImmortal && !forced)
			return;
		
		if(!_alive)
			return;
		
		if(forced)
			_sound.Play(PlayerSound.Action.FALLING_DEATH, false, false);
		
		// A forced death keeps the body falling, because LateUpdate still commits positions while
		// _falling is set.
		_falling = forced;

		_alive = false;
		GetInput().SetAllInputDisabled(true);
		
		// SetActive(false) turns off both colliders. The component and object are then re-enabled,
		// so Update keeps running the fold timer and death animation.
		SetActive(false);
		enabled = true;
		gameObject.active = true;
		
		if(_slingshotAim != null)
			Destroy(_slingshotAim.gameObject);
		_slingshotAim = null;
		
		if(_shield != null)
			Destroy(_shield);
		_shield = null;
		
		AudioObject.Release(ref _bootsLoop, 0.1f);
		
		if(_carriedObject)
		{
			_carriedObject.OnPlayerDied();
			_carriedObject = null;
		}

		// These objects are moved to the "Player" layer on death.
		_glovesGlow.layer = LayerMask.NameToLayer("Player");
		_glovesNoGlow.layer = LayerMask.NameToLayer("Player");
		
		Transform glassBubble = transform.Find("_Fold/_Graphics/Player_Root/Player_Hips/Player_Spine/Player_Spine1/Player_Spine2/Player_Neck/Player_Head/glass_bubble_outside");
		if(glassBubble)
			glassBubble.gameObject.layer = LayerMask.NameToLayer("Player");
		
		// Collision is cleared and switched off, so the body no longer collides.
		_collision.SetStartupValues();
		_collide = false;
		
		MM.Get._playerManager.OnPlayerDied(this);
		
		// In co-op with the other player alive, the body folds 0.2 seconds later and is disabled
		// after 0.8 seconds.
		if (MM.Get._gameManager.IsCoop() && MM.Get._playerManager.IsAlive())
		{
			_sound.Play(PlayerSound.Action.COOP_DEATH, false, false);
			
			_foldTimer = 0.8f;
			
			StartCoroutine("DelayedDisable");
			
			PlayerManager pm = MM.Get._playerManager;
			int otherPlayerNum = _playerNum == 0 ? 1 : 0;
			PlayerBase otherPlayer = pm.GetPlayer(otherPlayerNum);
			
			// Normal beams are handed to the surviving player.
			foreach (GravityBeam beam in GravityBeam._ALL_BEAMS)
			{
				if (beam._type == GravityGrape.Type.NormalBeam)
				{
					beam._ownerID = otherPlayer._playerNum;
				}
			}
		}
	}
	
	IEnumerator DelayedDisable()
	{
		// Waits 0.8 seconds of Unity time. ReviveReset can stop it by name.
		yield return new WaitForSeconds(0.8f);
		SetActive(false);
		SetVisible(false);
	}
	
	public bool IsAlive()
	{
		return _alive;
	}
	
	public void HurtDuringInteract()
	{
		// Only the interacting object or, failing that, the dispenser is aborted. Any queued
		// script is cleared and Control exits.
		if(_interactingObject)
			_interactingObject.Abort(this);
		
		else if(_currentDispenser)
			_currentDispenser.Abort(this);
		
		ControlClearQueue();
		ControlEnd(null);
		
		_currentDispenser = null;
	}
	
	public void SetCanTakeDamage(bool value)
	{
		_canTakeDamage = value;
	}
	
	public void SetDamageState()
	{
		setState(PlayerStateID.TakingDamage);
	}
	
	public override void TakeDamage(Damage damage)
	{
		// No damage while disabled by SetCanTakeDamage, inactive, or already dead.
		if(!_canTakeDamage || !gameObject.active || !_alive)
			return;
		
		// Non-spotlight damage counts only outside the damage state and more than 0.8 seconds
		// after the last hit. Spotlights take the branch at the end.
		if(_currentState != PlayerStateID.TakingDamage && damage._type != Damage.DamageFlags.SpotLight)
		{
			if((PidTimer._time - _takingDamageStateTimestamp) > 0.8f)
			{
				if(damage._amount > 0f)
				{
					// special takings
					if(damage._type == Damage.DamageFlags.Laser && _inSmokeBomb == 0f)
					{
						// Lasers kill outright, ignoring the vest, unless the player is in smoke.
						_sound.Play(PlayerSound.Action.DEATH, false, false);
						Die();
					}
					
					// smokebomb ignores damge
					else if(_inSmokeBomb == 0f)
					{
						bool useLifeVest = _backpackVest._isAquired && _backpackVest._count > 0;
						bool destroyedLifeVest = false;
						// Damage is truncated to an integer and capped at 100. For example, 0.5
						// damage becomes 0, which does not touch the vest but still triggers the
						// hurt state below.
						int takenDamage = (int)damage._amount;
						
						if(damage._amount > 100f)
						{
							takenDamage = 100;
						}
						
						// The vest absorbs damage up to its count. For example, a count of 3
						// against 5 damage leaves 2 and kills; a count of 5 against 2 leaves 3.
						if(useLifeVest)
						{
							if(takenDamage >= _backpackVest._count)
							{
								takenDamage -= _backpackVest._count;
								_backpackVest._count = 0;
							}
							
							else
							{
								_backpackVest._count -= takenDamage;
								takenDamage = 0;
							}
							
							// The bar jumps to the new fraction and is shown for the lifebar fade
							// time.
							_backpackLifebar._value = (float)(_backpackVest._count) / (float)(_backpackVest._maxCount);
							_backpackLifebar._target = 0f;
							_backpackLifebarAlpha = 2f;
							
							// An emptied vest spawns the broken vest effect at the spine.
							if(_backpackVest._count == 0)
							{
								GameObject brokenVestGO = (GameObject)Instantiate(_brokenVest, _spineTransform.position, _spineTransform.rotation);
								brokenVestGO.transform.localScale = Vector3.one * 1.5f;
								brokenVestGO.transform.Rotate(Vector3.forward * 90f);
								brokenVestGO.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
								destroyedLifeVest = true;
							}
							
							else
								destroyedLifeVest = false;
						}
						
						if(takenDamage > 0)
						{
							_sound.Play(PlayerSound.Action.DEATH, false, false);
							Die();
						}
						
						else if(useLifeVest)
						{
							if(destroyedLifeVest)
								_sound.Play(PlayerSound.Action.VEST_DESTROY, false, false);
							else
								_sound.Play(PlayerSound.Action.VEST_HIT, false, false);
						}
					}
				}
				
				// reset variables
				if (_inSmokeBomb == 0f)
				{
					// Outside smoke, every accepted hit, including one of zero damage, resets
					// aiming, can abort an interaction, and records the hit time.
					bool shouldTriggerHurtState = true;
					
					// A hit while aiming or just after keeps the cancel window open for another
					// 0.5 seconds.
					if (_showAim || _slingshotCancelledTimer > 0f)
					{
						_slingshotCancelledTimer = 0.5f;
					}
					
					// HurtDuringInteract runs first, and the hurt state is then skipped if the
					// object can no longer be aborted.
					if(IsInteracting())
					{
						HurtDuringInteract();
						shouldTriggerHurtState = _interactingObject == null || _interactingObject.CanAbort();
					}
					
					// A living player crouched under a ceiling is not put into the hurt state.
					if(IsCrouching() && !CanStand() && _alive)
					{
						shouldTriggerHurtState = false;
					}
					
					((PlayerTakingDamageState)_states[(int)PlayerStateID.TakingDamage]).SetDamage(damage);
					
					// The damage is stored in the damage state before it is entered, so it is
					// ready on entry.
					if(shouldTriggerHurtState)
						SetDamageState();
					
					// This timestamp starts the 0.8-second window against further hits.
					_takingDamageStateTimestamp = PidTimer._time;
					
					if(damage._amount > 0f)
					{
						GameObject hurtEffect = (GameObject)Instantiate(_hurtEffect, _aabb._position, Quaternion.identity);
						hurtEffect.transform.parent = transform.parent;
					}
				}
			}
		}
		
		else if (damage._type == Damage.DamageFlags.SpotLight && _inSmokeBomb == 0f)
		{
			OnSpottedByLightCone(null);
		}
		
		// Item visuals and the lifebar are refreshed after every call, including ignored ones.
		UpdateItemStatus();
	}
	
	public void ThrowCarriedObject(Vector3 speedMultiplier)
	{
		// Throw velocity is 2 times the facing times the x multiplier horizontally, and the y
		// multiplier vertically.
		_carriedObject.Throw(new Vector3(_dir * 2f * speedMultiplier.x, 1f * speedMultiplier.y, 0f));
		_carriedObject = null;
		_sound.Play(PlayerSound.Action.THROW, false, false);
	}
	
	public void CarriedObjectDisabled()
	{
		_carriedObject = null;
	}
	
	public void UpdateItemStatus()
	{
		UpdateItemStatus(true);
	}
	
	public void UpdateItemStatus(bool lifebar)
	{
		// Vest visuals show only when the backpack has a vest and this component is enabled, so a
		// disabled or dead player hides them.
		bool lifeveist = _backpack.HasItem(BackpackItem.Type.LifeVest) && enabled;
		_vestSkinnedMeshRenderer.enabled = lifeveist;
		_vestTransform.gameObject.SetActiveRecursively(lifeveist);
		
		if(!_challengePlayer)
			_vestGlowTransform.gameObject.SetActiveRecursively(lifeveist);
		
		if (lifeveist)
		{
			// Bar delimiters are rebuilt whenever the vest's maximum count differs from the one
			// they were built for.
			if(!_backpackLifebar._useDelimiter || _backpackVest._maxCount != _backpackLifebar._delimiterMaxValue)
			{
				_backpackLifebar.CreateDelimiters(_backpackVest._maxCount);
			}
			
			// A gain animates the bar from the old count to the new one. For example, 1 to 3 of 4
			// sets the value to 0.25 and the target to 0.75.
			if(_backpackVest._count > _backpackVestCount)
			{
				_backpackLifebar._value = _backpackLifebar._echo = (float)_backpackVestCount / (float)(_backpackVest._maxCount);
				_backpackLifebar._target = (float)(_backpackVest._count) / (float)(_backpackVest._maxCount);
				
				// The bar is shown only when the caller asks. OnEnable and Reset pass false.
				if(lifebar)
					_backpackLifebarAlpha = 2f;
				_backpackVestCount = _backpackVest._count;
			}
			
			else
			{
				// A loss or no change shows the current fraction directly.
				_backpackLifebar._value = (float)(_backpackVest._count) / (float)(_backpackVest._maxCount);
				_backpackLifebar._target = 0f;
				_backpackVestCount = _backpackVest._count;
			}
		}
		
		// Hand and glove glow show only while the gravity beam is held and this component is
		// enabled.
		bool glow = _backpack.HasItem(BackpackItem.Type.GravityBeam) && enabled;
		_handGlowLeft.SetActiveRecursively(glow);
		_handGlowRight.SetActiveRecursively(glow);
		_glovesGlow.SetActiveRecursively(glow);
		_glovesNoGlow.SetActiveRecursively(!glow);
	}
	
	public void AnimateGlowyHands()
	{
		StartCoroutine(AnimateGlowyHandsCoroutine());
	}
	
	IEnumerator AnimateGlowyHandsCoroutine()
	{
		float t = 0;
		// Runs for 5 seconds of PidTimer time. The scale pulses between 1 and 2 four times, then
		// returns to 1.
		while (t < 1)
		{
			t += PidTimer._deltaTime * 0.2f;
			float tt = Mathf.Abs(Mathf.Sin(t * 4 * Mathf.PI)) * 1f + 1f;
			_handGlowLeft.transform.localScale = Vector3.one * tt;
			_handGlowRight.transform.localScale = Vector3.one * tt;
			yield return null;
		}
		_handGlowLeft.transform.localScale = Vector3.one;
		_handGlowRight.transform.localScale = Vector3.one;
	}
	
	public override void OnTouch (ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		base.OnTouch (icb, args);
		
		// Touching a dispenser shows the HUD star count.
		if(icb._type == CollisionBehavior.Type.dispenser)
		{
			_hud.ShowStarCount(0f);
		}
	}
}
