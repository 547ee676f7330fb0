/*
 * Projects a beam from the object's position along its up axis and keeps it alive on a shared
 * clock `_time`. Each frame, a raycast against the Static, Dynamic and AntiGravity layers sets the
 * beam's length, and the length grows or shrinks toward that hit at up to 40 units per second.
 * Update drives all visuals from `_time` and rebuilds an oriented box that the query methods test
 * against. Once `_time` passes `_lifeLength` plus 0.5, Update calls Remove, which hides the object
 * and destroys it three seconds later. Beams join a static registry in Awake and leave it in
 * OnDestroy, so the static helpers can cancel the oldest beam or destroy every beam.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GravityBeam : MonoBehaviour, ICollisionBehaviour
{
	/// <summary>
	/// Reports this component to the collision system as a beam; OnTouch at the bottom ignores
	/// every touch.
	/// </summary>
	CollisionBehavior.Type ICollisionBehaviour._type { get { return CollisionBehavior.Type.beam; } }
	
	/// <summary>
	/// Awake adds to this registry, OnDestroy removes from it and RemoveAll clears it. Start scans
	/// it to choose an ambient clip, and DisableOldestBeam scans it to find a beam to cancel.
	/// </summary>
	public static List<GravityBeam> _ALL_BEAMS = new List<GravityBeam>();
	
	public float _floatSpeed = 2.8f;
	public float _moveSpeed = 2f;
	public float _centralizeForceSpeed = 3f;
	/// <summary>
	/// IsDisabled is true once `_time` reaches this value. The beam's width then fades to zero over
	/// 0.3 s, and Update calls Remove after 0.5 s. A value above 9999 makes Cancel do nothing.
	/// </summary>
	public float _lifeLength = 5f;
	public bool _clampAtEdge = true;
	[HideInInspector] public bool _playSounds = true;
	public AudioClip _audioAmbient1;
	public AudioClip _audioAmbient2;
	public AudioClip _audioClose;
	public AudioClip _audioWildBeamErupt;
	public AudioClip _audioWildBeamClose;
	public AudioClip _audioWildBeamLoop;
	AudioObject _audioObjectWildBeamErupt;
	AudioObject _audioObjectWildBeamLoop;
	AudioObject _soundObject;
	public bool _centralizeForce;
	public bool _challenge;
	public bool _jumpOutOfBeam;
	public float _jumpOutOfBeamSpeed = 7f;
	public float _jumpOutOfBeamLockTime = 0.3f;
	public float _jumpOutOfBeamDelay = 0.8f;
	public float _jumpOutOfBeamFirstDelay = 0.25f;
	public CollisionBehavior _parentCB;
	public float _recatchTime = 20f;
	public bool _canDuck = true;
	/// <summary>
	/// When true, Start moves the beam to a random z between -0.03 and 0.03. SetInGravityPipe
	/// clears this flag.
	/// </summary>
	public bool _forceToZZero = true;
	
	public GravityGrape.Type _type;
	public int _typePriority;
	
	// wild beam
	public float _wildBeamOn = 5f;
	/// <summary>
	/// Phase lengths in seconds for a wild beam, measured as `_time` minus 10. Update flips `_isOn`
	/// when the elapsed part exceeds the current phase's length, then resets `_time` to 10.
	/// </summary>
	public float _wildBeamOff = 5f;
	/// <summary>
	/// These factors ease toward 1 while a wild beam is on and toward 0 while it is off. Only the
	/// wild beam branch changes them, so for other types they stay at 1 and leave the box and base
	/// scales unchanged.
	/// </summary>
	float _wildBeamWidth = 1f;
	float _wildBeamHeight = 1f;
	
	// pipe stuff
	GravityPipe _gravityPipe;
	
	// settings
	public float _maxLength = 10f;
	public float _width = 1f;
	
	// state
	bool _isOn;
	/// <summary>
	/// `_isOn` marks a wild beam's active phase; IsDisabled treats a wild beam as disabled while it
	/// is false. `_isOnAdvance` matches `_isOn` at each switch. During the on phase it is cleared
	/// one second before the phase ends; during the off phase it is set one second before the phase
	/// ends, and that is when the erupt sound and charge particles start.
	/// </summary>
	bool _isOnAdvance;
	/// <summary>
	/// The drawn length. Each frame Update moves it toward `_targetLength` by at most 40 times the
	/// frame's delta time.
	/// </summary>
	[HideInInspector] public float _length;
	/// <summary>
	/// Start sets this to float.MaxValue unless `_startWithFullLength` is set, so IsExpanded
	/// reports false until the first Update. Update then overwrites it each frame with the raycast
	/// distance, or `_maxLength` when nothing is hit.
	/// </summary>
	float _targetLength;
	public GameObject _endObj;
	bool _inGrapeSwitch;
	[HideInInspector] public Vector3 _dir;
	Quaternion _rot;
	/// <summary>
	/// Starts at 0, or at 10 for wild beams. A wild beam's `_time` then stays between 10 and 10
	/// plus its current phase length, so its `_lifeLength` must exceed that range for the beam to
	/// stay enabled.
	/// </summary>
	[HideInInspector] public float _time;
	/// <summary>
	/// `_pos` and `_rot` hold the origin and rotation captured in Start, shifted by an attached
	/// platform. DistFromCenter, GetTopPoint and GetMovement read these instead of the transform.
	/// </summary>
	Vector3 _pos;
	[HideInInspector] public int _ownerID;
	[HideInInspector] public float _throwTime;
	[HideInInspector] public float _startTime;
	/// <summary>
	/// A negative value means the beam is not being removed. Remove sets this to 3, and Update
	/// counts it down before destroying the object.
	/// </summary>
	float _destroyTimer = -1f;
	
	[HideInInspector] public float _firstBeamCentralizeForce;
	[HideInInspector] public float _firstBeamUpwardForce;
	
	public BVOBB OBB { get { return _obb; } }
	BVOBB _obb;
	
	int _mask;
	
	// controller beam attachment
	[HideInInspector] public IAttachablePlatform _attachablePlatform;
	
	BoxCollider _collision;
	
	// visual stuff
	Transform _beamBaseTransform, _beamBaseCtrlTransform;
	Material _beamBaseMaterial;
	Transform _beamBase2Transform, _beamBase2CtrlTransform;
	Material _beamBase2Material;
	Transform _ballTransform;
	
	// visual stuff wild beam
	Transform _beamIgnitionTransform;
	
	Transform _beamRaysTransform;
	Material _beamRaysMaterial;
	
	Transform _lightBall01Transform;
	Material _lightBall01Material;
	Transform _lightBall02Transform;
	Material _lightBall02Material;
	
	Material _wildBeamMaterial;
	Material _wildBeamMaterialInside;
	Material _wildBeamMaterialOutside;
	Transform _wildBeamScale;
	Transform _rootBone;
	ParticleEmitter _dust, _dustPillar, _gravel, _gravel2, _dustOneShot, _streak;
	Transform _chargeEffect;
	/// <summary>
	/// The challenge beam's original scale; Update lerps its x toward zero across each on phase.
	/// </summary>
	Vector3 _wildBeamChallengeStartScale;
	
	// hack
	public bool _isHack;
	
	// start preview with full length
	public bool _startWithFullLength;
	
	// gravity pipe beam
	public GravityPipe GravityPipe
	{
		get { return _gravityPipe; }
		set { _gravityPipe = value; }
	}
	
	/// <summary>
	/// Caches child transforms and materials by path and zeroes the depth of the base meshes. For
	/// wild beams it also switches off their particle emitters. It registers with the collision
	/// child, joins the registry, and sets the starting clock and box. It reads `_type` and
	/// `_challenge`, so those must already hold their serialized values.
	/// </summary>
	void Awake()
	{
		// activation control
		ActivationControl ac = GetComponent<ActivationControl>();
		if (ac != null)
		{
			// The activation centre is the far end of a full-length beam. The distance runs from
			// that centre to the lowest x and y among four corners offset by `_width` to either
			// side. Example: an unrotated beam at the origin with `_maxLength` 10 and `_width` 1
			// gives the centre (0,10) and the distance (1,10).
			Vector3 pos = transform.position + transform.up * _maxLength;
			Vector3[] pts =
			{
				transform.position - transform.right * _width,
				transform.position + transform.right * _width,
				transform.position + transform.up * _maxLength - transform.right * _width,
				transform.position + transform.up * _maxLength + transform.right * _width
			};
			
			ac.SetActivationLocation(new Vector2(pos.x, pos.y));
			ac._activationDistance = new Vector2(
				Mathf.Abs(Mathf.Min(pts[0].x, pts[1].x, pts[2].x, pts[3].x) - pos.x),
				Mathf.Abs(Mathf.Min(pts[0].y, pts[1].y, pts[2].y, pts[3].y) - pos.y));
		}
		
		// get beam base object
		_beamBaseTransform = transform.Find("beamBase");
		if (_beamBaseTransform != null)
		{
			// Zero depth keeps the base invisible until Update sets its scale.
			_beamBaseTransform.localScale = new Vector3(1, 1, 0);
		}
		_beamBaseCtrlTransform = transform.Find("beamBase/ctrl_top");
		if (_beamBaseCtrlTransform != null)
		{
			// Reading `.material` gives this renderer its own material instance, so the per-beam
			// offsets and colours set in Update do not spread to other beams.
			_beamBaseMaterial = transform.FindChild("beamBase/beam").GetComponent<SkinnedMeshRenderer>().material;
		}
		
		// get beam base 2 object
		_beamBase2Transform = transform.Find("beamBase2");
		if (_beamBase2Transform != null)
		{
			_beamBase2Transform.localScale = new Vector3(1, 1, 0);
		}
		_beamBase2CtrlTransform = transform.Find("beamBase2/ctrl_top");
		
		Transform beamBase2 = transform.FindChild("beamBase2/beam");
		if (beamBase2 != null)
		{
			_beamBase2Material = beamBase2.GetComponent<SkinnedMeshRenderer>().material;
		}
		
		// beam ball sphere/burst
		_ballTransform = transform.Find("ball");
		
		_beamIgnitionTransform = transform.Find("beamIgnition");
		
		// rays
		_beamRaysTransform = transform.FindChild("rays");
		if (_beamRaysTransform != null)
		{
			_beamRaysMaterial = _beamRaysTransform.GetComponent<MeshRenderer>().material;
		}
		
		// lightball
		_lightBall01Transform = transform.FindChild("LightBall01");
		if (_lightBall01Transform != null)
		{
			_lightBall01Material = _lightBall01Transform.GetComponent<MeshRenderer>().material;
		}
		
		_lightBall02Transform = transform.FindChild("LightBall02");
		if (_lightBall02Transform != null)
		{
			_lightBall02Material = _lightBall02Transform.GetComponent<MeshRenderer>().material;
		}
		
		// wild beam
		if (_type == GravityGrape.Type.WildBeam)
		{
			Transform graphic = transform.FindChild("_Graphics");

			_wildBeamScale = graphic.FindChild("_Active/_Scale");
			_rootBone = _wildBeamScale.FindChild("beamWild/RootBone");
			
			if (_challenge)
			{
				// A challenge wild beam replaces `_beamBase2Transform` with the copy under the
				// scale node and records that copy's starting scale.
				_beamBase2Transform = _wildBeamScale.Find("beamBase2");
				_wildBeamChallengeStartScale = _beamBase2Transform.localScale;
			}
			
			if (!_challenge)
			{
				// Only non-challenge wild beams fetch these three materials, which matches the
				// condition under which Update scrolls them.
				_wildBeamMaterial = _wildBeamScale.FindChild("beamWild/_BeamInner/beam").GetComponent<SkinnedMeshRenderer>().material;
				_wildBeamMaterialInside = _wildBeamScale.FindChild("beamWild/_BeamInner/beamInside").GetComponent<SkinnedMeshRenderer>().material;
				_wildBeamMaterialOutside = _wildBeamScale.FindChild("beamWild/beamOutside").GetComponent<SkinnedMeshRenderer>().material;
			}
			
			beamBase2 = graphic.FindChild("_Active/Dust");
			if (beamBase2 != null)
			{
				_dust = beamBase2.particleEmitter;
			}
			
			beamBase2 = graphic.FindChild("_Active/DustOneShot");
			if (beamBase2 != null)
			{
				_dustOneShot = beamBase2.particleEmitter;
			}
			
			beamBase2 = graphic.FindChild("_Active/Gravel");
			if (beamBase2 != null)
			{
				_gravel = beamBase2.particleEmitter;
			}
			
			beamBase2 = graphic.FindChild("_Active/Gravel2");
			if (beamBase2 != null)
			{
				_gravel2 = beamBase2.particleEmitter;
			}
			
			beamBase2 = graphic.FindChild("_Active/_Scale/Streaks");
			if (beamBase2 != null)
			{
				_streak = beamBase2.particleEmitter;
			}
			
			_chargeEffect = graphic.FindChild("_Active/Charge");
			
			// Every emitter starts off; a phase switch in Update sets them to follow `_isOn`.
			if (_dust != null) _dust.emit = false;
			if (_gravel != null) _gravel.emit = false;
			if (_gravel2 != null) _gravel2.emit = false;
			if (_dustOneShot != null) _dustOneShot.emit = false;
			if (_streak != null) _streak.emit = false;
			
			if (_chargeEffect != null)
			{
				foreach (Transform t in _chargeEffect)
				{
					if (t.gameObject.particleEmitter)
					{
						t.gameObject.particleEmitter.emit = false;
					}
				}
			}
		}
		
		// collision
		
		Transform collisionParent = transform.Find("_Collision");
		if (collisionParent)
		{
			_collision = collisionParent.GetComponent<BoxCollider>();
			if (_collision)
			{
				CollisionBehavior cb = _collision.GetComponent<CollisionBehavior>();
				// Registers this beam as the collider's listener and gives the collider no
				// category.
				cb.RegisterListner(this);
				cb._categoryFlag = CollisionBehavior.Category.none;
			}
		}
		
		_ALL_BEAMS.Add(this);
		
		if (_type == GravityGrape.Type.WildBeam)
		{
			_time = 10;
		}
		else
		{
			_time = 0;
		}
		
		_obb = new BVOBB();
		// Places the box far back on z until the first Update rebuilds it around the beam.
		_obb._position = Vector3.forward * -999999;
		_firstBeamCentralizeForce = 0;
		_firstBeamUpwardForce = 0;
	}
	
	void Start()
	{
		// The layer mask for RaycastBeam combines the three layers by bitwise OR.
		_mask = 1 << LayerMask.NameToLayer("Static") |
				1 << LayerMask.NameToLayer("Dynamic") |
				1 << LayerMask.NameToLayer("AntiGravity");
		
		_startTime = PidTimer._time;
		
		_dir = transform.up;
		_length = _maxLength;
		// The initial length is the nearest qualifying hit, or `_maxLength` when the ray hits
		// nothing.
		RaycastHit? hit = RaycastBeam();
		if (hit.HasValue)
		{
			_length = hit.Value.distance;
		}
		
		_pos = transform.position;
		if (_forceToZZero)
		{
			_pos.z = Random.Range(-0.03f, 0.03f);
		}
		
		transform.position = _pos;
		_rot = transform.rotation;
		
		if (_beamIgnitionTransform != null)
		{
			// The ignition mesh starts at zero width and full length; Update widens it and then
			// narrows it.
			_beamIgnitionTransform.localScale = new Vector3(0, 1, _length);
		}
		
		if (!_startWithFullLength)
		{
			_targetLength = float.MaxValue;
		}
		
		Transform ball = transform.FindChild("ball/plane1");
		if (ball != null)
		{
			Animation ani = ball.GetComponent<Animation>();
			// Plays one glow animation, then crossfades into a second one queued after it.
			ani.Play("beamGlow");
			ani.CrossFadeQueued("beamGlow3", 0.1f);
		}
		
		// Ambient sound plays only for types other than burst and wild beams, and only when sounds
		// are enabled.
		if (_type != GravityGrape.Type.BurstBeam && _type != GravityGrape.Type.WildBeam && _playSounds)
		{
			AudioClip clip = _audioAmbient1;
			
			if (_type == GravityGrape.Type.NormalBeam)
			{
				foreach (GravityBeam b in _ALL_BEAMS)
				{
					// A second Normal beam from the same owner uses the alternate ambient clip.
					if (b != this && b._type == GravityGrape.Type.NormalBeam && b._ownerID == _ownerID)
					{
						clip = _audioAmbient2;
					}
				}
			}
			
			// The handle is kept so Update can fade it after expiry, and so Remove and OnDestroy
			// can release it.
			_soundObject = MM.Get._audioManager.PlaySound(clip, false, transform.position);
		}
	}
	
	public void OnDestroy()
	{
		// Releases all three sound handles; Remove may already have released them.
		_ALL_BEAMS.Remove(this);
		AudioObject.Release(ref _soundObject);
		AudioObject.Release(ref _audioObjectWildBeamLoop);
		AudioObject.Release(ref _audioObjectWildBeamErupt);
	}
	
	/// <summary>
	/// RaycastAll returns hits in no set order, so the loop keeps the nearest hit whose collider
	/// has no CollisionBehavior or allows beams. It returns null when no hit qualifies.
	/// </summary>
	RaycastHit? RaycastBeam()
	{
		float dist = float.PositiveInfinity;
		RaycastHit[] hits = Physics.RaycastAll(transform.position, _dir, _maxLength, _mask);
		RaycastHit? hit = null;
		
		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].distance < dist)
			{
				CollisionBehavior hitCB = hits[i].collider.GetComponent<CollisionBehavior>();
				
				if (hitCB == null || hitCB._collideWithBeam)
				{
					dist = hits[i].distance;
					hit = hits[i];
				}
			}
		}
		
		return hit;
	}
	
	void LateUpdate()
	{
		// keep the beam upright around the z axis
		transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z);
	}
	
	void Update()
	{
		// While paused the clock, length and destroy countdown all freeze.
		if (PidTimer._isPaused)
		{
			return;
		}
		
		// remove animation
		if (_destroyTimer > 0)
		{
			// During the removal countdown, a pipe that does not eat grapes is released: the beam
			// clears the pipe's held object and drops its reference.
			if (_gravityPipe)
			{
				if (!_gravityPipe._eatsGrapes)
				{
					_gravityPipe.HeldObject = null;
					_gravityPipe = null;
				}
			}
			
			// The countdown uses the game timer's delta, so pausing delays destruction.
			_destroyTimer -= PidTimer._deltaTime;
			
			if (_destroyTimer <= 0)
			{
				GameObject.DestroyObject(gameObject);
			}
			
			return;
		}
		
		if (_gravityPipe && _gravityPipe._eatsGrapes)
		{
			PipeCancelEarly();
		}
		
		// attachment
		if (_attachablePlatform != null)
		{
			// Both the transform and the cached `_pos` and `_rot` take the platform's deltas,
			// keeping DistFromCenter and GetTopPoint aligned with the drawn beam.
			Vector3 deltaMovement = _attachablePlatform.GetDeltaMovement(_pos);
			Quaternion deltaRotation = _attachablePlatform.GetDeltaRotation(_pos);
			
			_pos = _pos + deltaMovement;
			transform.position = transform.position + deltaMovement;
			transform.rotation = transform.rotation * deltaRotation;
			_rot = _rot * deltaRotation;
		}
		
		// cancels
		if (_parentCB == null || !_parentCB._devourBeam)
		{
		}
		else
		{
			// A parent collision behaviour that devours beams cancels this one every frame.
			Cancel();
		}
		
		float dt = PidTimer._deltaTime;
		
		_dir = transform.up;
		
		_targetLength = _maxLength;
		_endObj = null;
		
		RaycastHit? hit = RaycastBeam();
		if (hit.HasValue)
		{
			_targetLength = hit.Value.distance;
			_endObj = hit.Value.collider.gameObject;
		}
		
		// Example: at dt 0.0167 the step limit is about 0.67, so a length of 2 with a target of 10
		// becomes about 2.67 this frame.
		_length = Mathf.Clamp(_targetLength, _length - 40 * dt, _length + 40 * dt);
		
		if (_type == GravityGrape.Type.ReverseBeam)
		{
			// The reverse flip happens after the raycast, so the length still follows
			// `transform.up`. GetBeamSpeed and GetTopPoint use the flipped direction.
			_dir *= -1;
		}
		
		// sounds
		if (_playSounds && !MM.Get._gameManager.IsLoadingALevel && _time + dt > _lifeLength && _time <= _lifeLength)
		{
			MM.Get._audioManager.PlaySound(_audioClose, false, transform.position);
		}
		
		float lastTime = _time;
		
		// The clock advances normally when there is no pipe, the pipe has no power beam, or the
		// pipe eats grapes. A beam following another power beam takes that beam's time but may run
		// at most 1.2 times dt ahead of its own clock: own 1.0, power 3.0, dt 0.1 gives 1.12. The
		// power beam itself does not advance here.
		if (!_gravityPipe || _gravityPipe.PowerBeam == null || _gravityPipe._eatsGrapes)
		{
			_time += dt;
		}
		else if (_gravityPipe.PowerBeam != this)
		{
			_time = Mathf.Clamp(_gravityPipe.PowerBeam._time, 0, _time + dt * 1.2f);
		}
		
		// While a level loads, a beam that was still alive last frame is held just below expiry.
		if (MM.Get._gameManager.IsLoadingALevel && lastTime < _lifeLength)
		{
			_time = Mathf.Clamp(_time, 0, _lifeLength - 0.1f);
		}
		
		// wild beam logic
		if (_type == GravityGrape.Type.WildBeam)
		{
			if (_dustOneShot != null)
			{
				// Cleared every frame, so a phase switch that enables one-shot dust emits for a
				// single frame.
				_dustOneShot.emit = false;
			}
			
			if (_challenge)
			{
				Vector3 zeroWidth = _wildBeamChallengeStartScale;
				zeroWidth.x = 0;
				// The lerp fraction is the part of the on phase already elapsed. Example: with
				// `_wildBeamOn` 5 and `_time` 12.5, the width is halved. While off, the fraction
				// is 1 and the width is zero.
				_beamBase2Transform.localScale = Vector3.Lerp(_wildBeamChallengeStartScale, zeroWidth, _isOn ? (_time - 10) / _wildBeamOn: 1);
			}
			
			// Full width changes take 1/6 s and full height changes take 1/4 s.
			_wildBeamWidth = Mathf.MoveTowards(_wildBeamWidth, _isOn ? 1 : 0, dt * 6);
			_wildBeamHeight = Mathf.MoveTowards(_wildBeamHeight, _isOn ? 1 : 0, dt * 4);
			
			// When the elapsed phase time exceeds the current phase's length, the beam toggles on
			// or off.
			if (_time - 10 > (_isOn ? _wildBeamOn : _wildBeamOff))
			{
				_isOn = !_isOn;
				
				_isOnAdvance = _isOn;
				
				if (_playSounds)
				{
					if (!_isOn)
					{
						MM.Get._audioManager.PlaySound(_audioWildBeamClose, false, transform.position);
						AudioObject.Release(ref _audioObjectWildBeamLoop);
					}
					else
					{
						_audioObjectWildBeamLoop = MM.Get._audioManager.PlaySound(_audioWildBeamLoop, true, transform.position);
					}
				}
				
				// `&&` binds tighter than `||`, so this block runs for challenge beams, or when
				// both dust and gravel emitters exist.
				if (_dust && _gravel || _challenge)
				{
					if (_dust) _dust.emit = _isOn;
					_gravel.emit = _isOn;
					if (_gravel2 != null) _gravel2.emit = _isOn;
					if (_dustOneShot != null) _dustOneShot.emit = _isOn;
					if (_streak != null) _streak.emit = _isOn;
					
					if (_isOn && _chargeEffect != null)
					{
						// Charge particles stop when the beam turns on; the advance step below
						// starts them before the next eruption.
						foreach (Transform t in _chargeEffect)
						{
							ParticleEmitter emitter = t.gameObject.particleEmitter;
							if (emitter != null)
							{
								emitter.emit = false;
							}
						}
					}
					
					if (!_challenge)
					{
						// swirl entire visual object around
						Animation anim = _wildBeamScale.FindChild("beamWild").animation;
						// Each eruption plays the swirl at a speed between 0.9 and 1.1 from a
						// random start point.
						anim["Take 001"].speed = 1 + Random.Range(-1f, 1f) * 0.1f;
						anim["Take 001"].normalizedTime = Random.Range(0f, 1f);
						anim.Play("Take 001");
					}
				}
				
				// Resets the phase clock for the new phase.
				_time = 10;
			}
			
			if (_isOn)
			{
				if (_isOnAdvance)
				{
					// Example: with `_wildBeamOn` 5, this clears once 4 seconds of the on phase
					// have passed.
					if (_time - 10 > _wildBeamOn - 1)
					{
						_isOnAdvance = false;
					}
				}
			}
			else if (!_isOnAdvance)
			{
				// Example: with `_wildBeamOff` 5, the erupt sound and charge particles begin 4
				// seconds into the off phase, one second before the beam turns on.
				if (_time - 10 > _wildBeamOff - 1)
				{
					if (_playSounds)
					{
						_audioObjectWildBeamErupt = MM.Get._audioManager.PlaySound(_audioWildBeamErupt, false, transform.position);
					}
					
					if (_chargeEffect != null)
					{
						foreach (Transform t in _chargeEffect)
						{
							ParticleEmitter emitter = t.gameObject.particleEmitter;
							if (emitter != null)
							{
								emitter.emit = true;
							}
						}
					}
					
					_isOnAdvance = true;
				}
			}
		}
		
		// Width rises by 20 per second and is later clamped to 10, so it is full after 0.5 s.
		// After expiry it falls by 40 per second and reaches 0 at `_lifeLength` plus 0.3. Example:
		// with `_lifeLength` 5 and `_time` 5.1, the width is 8.
		float beamColorWidth = _time * 20;
		if (_time > _lifeLength)
		{
			beamColorWidth = (_lifeLength + 0.3f - _time) * 40;
			
			// Normal beams hide their children once the width reaches zero. The root object is
			// reactivated afterwards so that Update keeps running.
			if (_type == GravityGrape.Type.NormalBeam && beamColorWidth < 0.001f && _beamBaseCtrlTransform != null && _beamBaseCtrlTransform.gameObject.active)
			{
				gameObject.SetActiveRecursively(false);
				gameObject.active = true;
			}
		}

		// beam ball
		beamColorWidth = Mathf.Clamp(beamColorWidth, 0, 10);
		if (!_challenge || _type == GravityGrape.Type.WildBeam)
		{
			// Flickers the width by up to 3% at 5000 degrees of phase per second and up to 4% at
			// 500.
			beamColorWidth *= 1 + 0.03f * Mathf.Sin(5 * 1000 * _time * Mathf.PI / 180f) + 0.04f * Mathf.Sin(0.5f * 1000 * _time * Mathf.PI / 180f);
		}
		
		// ball 'density'
		float textureDensity = _length > 3 ? 2 : _length / 1.5f;
		
		// Texture density is 2 for lengths over 3 and length/1.5 below that; both give 2 at length
		// 3. For wild beams the root bone stretches with length up to 20.
		if (_type == GravityGrape.Type.WildBeam && _wildBeamScale != null)
		{
			float wildBeamRootScale = Mathf.Clamp01(_length / 20);
			
			if (_rootBone)
			{
				_rootBone.localScale = new Vector3(1, wildBeamRootScale * 0.8f, 1);
			}
			
			float scaleMod = 0.05f * _length;
			_wildBeamScale.localScale = new Vector3(beamColorWidth / 10 * _wildBeamWidth, beamColorWidth / 10 * _wildBeamWidth * scaleMod, textureDensity * _wildBeamHeight * 0.1f);
		}
		
		if (_beamBaseCtrlTransform != null)
		{
			if (!_challenge)
			{
				// The top control sits at half the length, never below 1.5.
				_beamBaseCtrlTransform.localPosition = new Vector3(0, 0, Mathf.Max(_length, 3) / 2);
				_beamBaseTransform.localScale = new Vector3(beamColorWidth / 10 * _wildBeamWidth, beamColorWidth / 10 * _wildBeamWidth, textureDensity * _wildBeamHeight);
				
				_beamBase2CtrlTransform.localPosition = new Vector3(0, 0, Mathf.Max(_length, 3) / 2);
				// The second base narrows as `_time` nears `_lifeLength` and wobbles by 0.1 in
				// width. Here the remaining fraction is unclamped; the challenge branch clamps it
				// to 0–1.
				_beamBase2Transform.localScale = new Vector3((beamColorWidth / 10 * 0.8f + Mathf.Sin(_time * 20) * 0.1f) * (1 - _time / _lifeLength) * _wildBeamWidth, 0.1f + 0.8f * (1 - _time / _lifeLength) * _wildBeamWidth, textureDensity * _wildBeamHeight);
				
				// The ball shrinks from full size to zero over the first third of a second after
				// expiry.
				_ballTransform.localScale = Vector3.one * Mathf.Clamp(1 - (_time - _lifeLength) * 3, 0, 1);
			}
			else
			{
				_beamBaseCtrlTransform.localPosition = new Vector3(0, 0, Mathf.Max(_length, 3) / 2);
				_beamBaseTransform.localScale = new Vector3(beamColorWidth / 10 * _wildBeamWidth, beamColorWidth / 10 * _wildBeamWidth, textureDensity * _wildBeamHeight);
				
				_beamBase2CtrlTransform.localPosition = new Vector3(0, 0, Mathf.Max(_length, 3) / 2);
				_beamBase2Transform.localScale = new Vector3((beamColorWidth / 10 * 0.8f) * Mathf.Clamp01(1 - _time / _lifeLength) * _wildBeamWidth, 0.1f + 0.8f * Mathf.Clamp01(1 - _time / _lifeLength) * _wildBeamWidth, textureDensity * _wildBeamHeight);
				
				_ballTransform.localScale = Vector3.one * Mathf.Clamp(1 - (_time - _lifeLength) * 3, 0, 1);
			}
			
			if (!_challenge)
			{
				// The light ball's position and height follow the length. Its alpha peaks at
				// 27/255 at full width.
				_lightBall01Transform.localPosition = new Vector3(0, _length / 2.39808153f, 0);
				Vector3 scale = _lightBall01Transform.localScale;
				scale.y = _length / 8.3333f;
				_lightBall01Transform.localScale = scale;
				
				Color c = _lightBall01Material.GetColor("_MainColor");
				c.a = beamColorWidth / 10 * 27 / 255;
				_lightBall01Material.SetColor("_MainColor", c);
				
				c = _lightBall02Material.GetColor("_TintColor");
				c.a = beamColorWidth / 10 * 27 / 255;
				_lightBall02Material.SetColor("_TintColor", c);
			}
		}
		
		if (_inGrapeSwitch)
		{
			// Inside a grape switch the beam is forced tiny every frame, shrinking both the box
			// and the collider.
			transform.localScale = Vector3.zero;
			_width = 0.1f;
			_length = 0.1f;
		}
		
		// ignition transform
		if (_beamIgnitionTransform != null)
		{
			Vector3 scale = _beamIgnitionTransform.localScale;
			// Ignition width ramps to 1 over 0.1 s, then falls by 3 per second from 0.25 s.
			// Example: `_time` 0.4 gives 1 − 0.45 = 0.55, and the width reaches zero near 0.58 s.
			scale.x = Mathf.Clamp(Mathf.Clamp(_time * 10, 0, 1) - Mathf.Max(_time - 0.25f, 0) * 3, 0, 1);
			_beamIgnitionTransform.localScale = scale;
		}
		
		// build obb
		_obb._position = transform.position + transform.TransformDirection(Vector3.up) * _length * 0.5f * _wildBeamHeight;
		_obb.SetAxes(transform.right, transform.up);
		Vector3 extents = new Vector3(_width * _wildBeamWidth, _length * 0.5f * _wildBeamHeight, 1);
		extents.x *= transform.localScale.x;
		extents.y *= transform.localScale.y;
		extents.z *= transform.localScale.z;
		_obb._extents = extents;
		
		// build collider
		if (_collision)
		{
			Vector3 newExtents = extents;
			// The collider keeps an x extent of 1 and is shifted up by half its length so its base
			// sits at the beam origin.
			newExtents.x = 1;
			
			_collision.extents = newExtents;
			_collision.center = new Vector3(0, newExtents.y, 0);
		}
		
		if (EditorInterface.Get._layerCollision)
		{
			_obb.RenderWireframe(Color.green);
		}
		
		// Removal begins half a second after expiry; returning skips the texture animation for
		// that frame.
		if (_time > _lifeLength + 0.5f)
		{
			Remove();
			return;
		}
		
		// animate texture
		if (_beamBaseMaterial != null)
		{
			float wildBeamScrollSpeedFactor = 1;
			if (_type == GravityGrape.Type.WildBeam)
			{
				wildBeamScrollSpeedFactor = 5;
			}
			
			// The textures scroll along the beam at different rates, reversed for reverse beams;
			// wild beams scroll the subtractive texture five times faster.
			_beamBaseMaterial.SetTextureOffset("_AlphaAdd1Tex", new Vector2(0, -_time * 0.5f * (_type == GravityGrape.Type.ReverseBeam ? -1 : 1)));
			_beamBaseMaterial.SetTextureOffset("_AlphaAdd2Tex", new Vector2(0, -_time * 0.6f * (_type == GravityGrape.Type.ReverseBeam ? -1 : 1)));
			_beamBaseMaterial.SetTextureOffset("_AlphaSubTex", new Vector2(0, -_time * wildBeamScrollSpeedFactor * (_type == GravityGrape.Type.ReverseBeam ? -1 : 1)));
			
			_beamBase2Material.SetTextureOffset("_AlphaAdd1Tex", new Vector2(0, -_time * 0.5f * 1.5f * (_type == GravityGrape.Type.ReverseBeam ? -1 : 1)));
			_beamBase2Material.SetTextureOffset("_AlphaAdd2Tex", new Vector2(0, -_time * 0.6f * 1.5f * (_type == GravityGrape.Type.ReverseBeam ? -1 : 1)));
			_beamBase2Material.SetTextureOffset("_AlphaSubTex", new Vector2(0, -_time * 1.5f * wildBeamScrollSpeedFactor * (_type == GravityGrape.Type.ReverseBeam ? -1 : 1)));
		}
		
		if (_beamRaysMaterial != null)
		{
			_beamRaysMaterial.SetTextureOffset("_MainTex", new Vector2(0, -_time * 0.5f * 1.5f));
			_beamRaysTransform.localScale = new Vector3(beamColorWidth / 8, beamColorWidth / 8, 1);
			_beamRaysTransform.localRotation = Quaternion.Euler(new Vector3(270, 0, _time * 30));
		}
		
		// animate wild beam texture
		if (_type == GravityGrape.Type.WildBeam && !_challenge)
		{
			_wildBeamMaterial.SetTextureOffset("_AlphaAdd1Tex", new Vector2(0, -_time * 1.9f));
			_wildBeamMaterial.SetTextureOffset("_AlphaAdd2Tex", new Vector2(0, -_time * 2.0f));
			_wildBeamMaterial.SetTextureOffset("_AlphaSubTex", new Vector2(0, -_time * 2.1f));
			
			_wildBeamMaterialInside.SetTextureOffset("_AlphaAdd1Tex", new Vector2(0, -_time * 1.9f));
			_wildBeamMaterialInside.SetTextureOffset("_AlphaAdd2Tex", new Vector2(0, -_time * 2.0f));
			_wildBeamMaterialInside.SetTextureOffset("_AlphaSubTex", new Vector2(0, -_time * 2.1f));
			
			_wildBeamMaterialOutside.SetTextureOffset("_AlphaAdd1Tex", new Vector2(0, -_time * 1.9f));
			_wildBeamMaterialOutside.SetTextureOffset("_AlphaAdd2Tex", new Vector2(0, -_time * 2.0f));
			_wildBeamMaterialOutside.SetTextureOffset("_AlphaSubTex", new Vector2(0, -_time * 2.1f));
		}
		
		// fade out the ambient sound once the beam has expired
		if (_soundObject != null && _time > _lifeLength)
		{
			// After expiry the ambient volume falls by 2 per second, so full volume is silent
			// after 0.5 s.
			_soundObject.SetVolume(Mathf.MoveTowards(_soundObject.Volume, 0, dt * 2));
		}
	}
	
	/// <summary>
	/// Jumps the clock to `_lifeLength`, so the beam disables at once and runs through its fade and
	/// removal. It does nothing for wild beams, for beams with a life over 9999, or for beams
	/// already past expiry. When the beam belongs to a pipe that eats grapes, it also despawns that
	/// pipe's objects.
	/// </summary>
	public void Cancel()
	{
		if (_type == GravityGrape.Type.WildBeam || _lifeLength > 9999)
		{
			return;
		}
		
		if (_time <= _lifeLength)
		{
			if (!_gravityPipe || !_gravityPipe._eatsGrapes)
			{
				_time = _lifeLength;
			}
			else
			{
				_time = _lifeLength;
				_gravityPipe.DespawnObjects();
			}
		}
	}

	/// <summary>
	/// Disabled beams never report overlap.
	/// </summary>
	public bool IsInBeam(BoundingVolume boundingVolume)
	{
		if (IsDisabled())
		{
			return false;
		}
		
		return _obb.Intersects(boundingVolume);
	}
	
	public bool IsInBeam(Vector3 point)
	{
		if (IsDisabled())
		{
			return false;
		}
		
		return _obb.Contains(point);
	}

	/// <summary>
	/// Maps the point into the beam's frame using `_pos` and `_rot`, divides its x by `_width` and
	/// clamps the result to −1 to 1. The sign flips when `_dir.x` is at least 0.1. Example: with
	/// `_width` 1 and local x 0.5, the result is 0.5, or −0.5 when flipped.
	/// </summary>
	public float DistFromCenter(Vector3 centerPos)
	{
		centerPos = Quaternion.Inverse(_rot) * (centerPos - _pos);
		
		if (_dir.x >= 0.1)
		{
			return Mathf.Clamp(-centerPos.x / _width, -1f, 1f);
		}
		
		return Mathf.Clamp(centerPos.x / _width, -1f, 1f);
	}
	
	public bool IsDisabled()
	{
		return _time >= _lifeLength || (_type == GravityGrape.Type.WildBeam && !_isOn);
	}
	
	public Vector3 GetSourceSpot()
	{
		return transform.position;
	}
	
	public bool Intersects(Vector3 a, Vector3 b)
	{
		return _obb.Intersects(a, b);
	}

	public bool Intersects(Ray ray, float length)
	{
		return _obb.Intersects(ray, length);
	}
	
	/// <summary>
	/// Returns without acting if any exit pipe still holds an object, or if the clock has not
	/// passed that exit's converter and exit delays plus 0.05 (0 when there is no delay entry).
	/// Example: delays 0.5 and 1.0 allow cancelling only after 1.55. Otherwise it cancels the beam
	/// and detaches it from the pipe.
	/// </summary>
	void PipeCancelEarly()
	{
		for (int i = 0; i < _gravityPipe._exitPipes.Length; i++)
		{
			if (_time <= (i >= _gravityPipe._delays.Length ? 0 : _gravityPipe._delays[i]._toConverter + _gravityPipe._delays[i]._toExit + 0.05f) || _gravityPipe._exitPipes[i].HeldObject != null)
			{
				return;
			}
		}
		
		Cancel();
		_gravityPipe = null;
	}
	
	/// <summary>
	/// Runs once, guarded by the negative timer. It notifies the pipe, hides every child while
	/// keeping the root active so Update can count down three seconds, and stops all sounds.
	/// </summary>
	public void Remove()
	{
		if (_destroyTimer < 0)
		{
			_destroyTimer = 3;
			
			if (_gravityPipe)
			{
				_gravityPipe.BeamRemoved();
			}
			
			gameObject.SetActiveRecursively(false);
			gameObject.active = true;
			
			// okay lets stop playing these sounds when the beam despawns
			AudioObject.Release(ref _soundObject);
			AudioObject.Release(ref _audioObjectWildBeamLoop);
			AudioObject.Release(ref _audioObjectWildBeamErupt);
		}
	}
	
	public static bool DisableOldestBeam()
	{
		return DisableOldestBeam(-1);
	}

	/// <summary>
	/// A negative owner matches every beam. Among enabled beams that are not hacks, it picks the
	/// one with the smallest `_throwTime`; on ties the earliest in the list wins. It returns true
	/// whenever a candidate was found, even if Cancel leaves that beam unchanged.
	/// </summary>
	public static bool DisableOldestBeam(int ownerID)
	{
		GravityBeam  disableBeam = null;
		float throwTime = float.MaxValue;
		
		foreach (GravityBeam beam in _ALL_BEAMS)
		{
			if (ownerID < 0 || beam._ownerID == ownerID)
			{
				if (!beam.IsDisabled() && !beam._isHack && beam._throwTime < throwTime)
				{
					disableBeam = beam;
					throwTime = beam._throwTime;
				}
			}
		}
		
		if (disableBeam != null)
		{
			disableBeam.Cancel();
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Destroy takes effect later in the frame, so each OnDestroy removal happens after this Clear
	/// and the loop never sees the list change.
	/// </summary>
	public static void RemoveAll()
	{
		foreach (GravityBeam beam in _ALL_BEAMS)
		{
			GameObject.DestroyObject(beam.gameObject);
		}
		
		_ALL_BEAMS.Clear();
	}
	
	public Vector3 GetBeamSpeed(Vector3 pos)
	{
		return GetBeamSpeed(pos, 1, 1);
	}
	
	/// <summary>
	/// Adds a push along `_dir` to a pull toward the axis. For upward beams, the push fades from 1
	/// at 90% of `_maxLength` to 0 at 100%: at 95% it is 0.5. The pull points to the nearest axis
	/// point, scaled by a smoothstep of the distance from centre: 0.5 stays 0.5. The z component is
	/// zeroed.
	/// </summary>
	public Vector3 GetBeamSpeed(Vector3 pos, float centerFactor, float dirFactor)
	{
		Vector3 speed = Vector3.zero;
		
		// adding up
		float fraction = Vector3.Dot(_dir, pos - transform.position) / _maxLength;
		float factor = _dir.y > 0 ? 1 - Mathf.Clamp01((fraction - 0.9f) * 10) : 1;
		speed += _dir * factor * dirFactor;
		
		// adding in
		Vector3 proj = Vector3.Project(pos - transform.position, _dir);
		Vector3 line = transform.position + proj;
		Vector3 dir = (line - pos).normalized;
		float centerFraction = Mathf.Clamp01(Mathf.Abs(DistFromCenter(pos)));
		centerFraction = Mathf.SmoothStep(0, 1, centerFraction);
		speed += dir * centerFraction * centerFactor;

		speed.z = 0;
		
		return speed;
	}
	
	/// <summary>
	/// Combines the platform's translation with the shift of the point as its offset from the beam
	/// rotates. It returns zero when the beam is not attached to a platform.
	/// </summary>
	public Vector3 GetMovement(Vector3 pos)
	{
		Vector3 pm = Vector3.zero;
		Quaternion pr = Quaternion.identity;
		
		// attachment
		if (_attachablePlatform != null)
		{
			pm = _attachablePlatform.GetDeltaMovement(_pos);
			pr = _attachablePlatform.GetDeltaRotation(_pos);
		}
		
		Vector3 r = pos - transform.position;
		Vector3 rMoved = pr * r;
		return pm + rMoved - r;
	}
	
	/// <summary>
	/// Uses the current `_dir`, so a reverse beam's top point lies below its origin.
	/// </summary>
	public Vector3 GetTopPoint()
	{
		return _pos + _dir * _length;
	}
	
	/// <summary>
	/// Returns the full width: twice the half-width times the x scale.
	/// </summary>
	public float GetWidth()
	{
		return _width * transform.localScale.x * 2;
	}
	
	public void SetInGrapeSwitch(GameObject obj)
	{
		transform.position = obj.transform.position;
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.zero;
		_inGrapeSwitch = true;
	}
	
	/// <summary>
	/// Pushes the beam 5 units along z, collapses and silences it, and makes it the pipe's power
	/// beam. From then on Update stops advancing its clock unless the pipe eats grapes.
	/// </summary>
	public void SetInGravityPipe(GravityPipe gp)
	{
		transform.position = gp.transform.position + Vector3.forward * 5;
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.zero;
		_inGrapeSwitch = true;
		_playSounds = false;
		_forceToZZero = false;
		gp.PowerBeam = this;
	}
	
	/// <summary>
	/// True when the drawn length is within `delta` of the length the last raycast found.
	/// </summary>
	public bool IsExpanded(float delta)
	{
		return Mathf.Abs(_length - _targetLength) < delta;
	}
	
	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {}
}
