/*
 * Runs a wall-mounted laser turret whose beam reaches from its emitter to the first Collidable
 * surface, capped at a reach that eases up or down. Start caches the beam's child transforms,
 * locks the stick rotation and can snap the turret onto a dynamic platform. Each unpaused Update
 * eases width, reach and vibration toward the on or off state, follows the platform, raycasts the
 * beam length and rescales the beam graphic and its collider. OnActivateEvent flips the state and
 * swaps the start, loop and stop sounds.
 */
using UnityEngine;

public class EnemyLaserTurret : EnemyBase {
	
	public bool _active = true;
	public float _maxLength = 10.0f;
	/// <summary>
	/// Beam thickness factor, eased toward 1 or 0 at 2 per second in Update and multiplied into the
	/// beam graphic's x and y scale.
	/// </summary>
	private float _width = 1.0f;
	
	public DynamicPlatform _dynamicPlatform;
	
	public Transform _stick;
	private Transform _beamBase;
	/// <summary>
	/// Local rotation of _stick taken in Start; SetLook writes it back so the stick keeps this
	/// pose.
	/// </summary>
	private Quaternion _stickRotation;
	private int _mask;
	/// <summary>
	/// Current beam length in local units, which is the world distance divided by lossyScale.z;
	/// RaycastLaser hands it back unchanged when its two rays disagree.
	/// </summary>
	private float _length;
	private float _time;
	/// <summary>
	/// Reach the raycasts may use, eased toward _maxLength or 0 so the beam grows or retracts over
	/// time instead of snapping.
	/// </summary>
	private float _internalMaxLength;
	
	private Transform _laser;
	private Transform _laserBase;
	private Transform _laserCtrl;
	private Transform _laserCollision;
	
	public AudioClip _audioLaserStart;
	public AudioClip _audioLaserLoop;
	public AudioClip _audioLaserStop;
	private AudioObject _audioObjectLaserLoop;
	public float _audioVolumeModifier = 1.0f;
	
	public virtual void OnActivateEvent(EventAction ea) {
		if (ea.eventType == EventAction.EventActionType.Activate) {
			_active = true;
		} else if (ea.eventType == EventAction.EventActionType.Deactivate) {
			_active = false;
		} else if (ea.eventType == EventAction.EventActionType.Toggle) {
			_active = !_active;
		}
		
		// Any other event type leaves _active as it was but still replays the start or stop sound
		// for the current state.
		if (_active == true) {
			AudioObject ao = MM.Get._audioManager.PlaySound(_audioLaserStart, false, transform.position);
			ao.MultiplyVolume(_audioVolumeModifier);
			ao._immuneToMusicBox = true;
			// Releasing the old loop first keeps a single looping handle in _audioObjectLaserLoop,
			// even when Activate arrives while already active.
			AudioObject.Release(ref _audioObjectLaserLoop);
			_audioObjectLaserLoop = MM.Get._audioManager.PlaySound(_audioLaserLoop, true, transform.position);
			_audioObjectLaserLoop.MultiplyVolume(_audioVolumeModifier);
			_audioObjectLaserLoop._immuneToMusicBox = true;
		} else {
			AudioObject ao = MM.Get._audioManager.PlaySound(_audioLaserStop, false, transform.position);
			ao.MultiplyVolume(_audioVolumeModifier);
			ao._immuneToMusicBox = true;
			AudioObject.Release(ref _audioObjectLaserLoop);
		}
	}
	
	// Use this for initialization
	public override void Start () {
		MM.Get._enemyManager.AddEnemy(this);
		
		Transform child = transform.Find("_Collision");
		CollisionBehavior ch_collisionBehavior = child.GetComponent<CollisionBehavior>();
		ch_collisionBehavior.RegisterListner(this);
		ch_collisionBehavior._categoryFlag = CollisionBehavior.Category.damage;
		
		_stickRotation = _stick.localRotation;
		
		_animation = transform.FindChild("_Graphics").GetComponent<Animation>();
		_animation["vibration"].wrapMode = WrapMode.Loop;
		_animation["hurt"].wrapMode = WrapMode.Once;
		_animation["hurt"].layer = 1;
		_animation.Play("vibration");
		
		_laser = transform.Find("_Graphics/wallbot_Hip/wallbot_Camera/laserBeam");
		_laserBase = _laser.Find("_Graphics/ctrl_beamLaserOuter");
		_laserCtrl = _laserBase.Find("ctrl_top");
		_laserCtrl.localPosition = Vector3.zero;
		
		_laserCollision = _laser.Find("_Collision");
		_laserCollision.localScale = Vector3.zero;
		
		_health = _startHealth;
		
		_aabb._position = transform.position;
		
		FindLifebar();
		
		// Initial raycasting
		_mask = Masks.Get("Collidable");
		// _internalMaxLength still holds its default 0 here, so RaycastLaser returns 0 and _length
		// starts at float.Epsilon; Update then grows the beam.
		_length = Mathf.Max(float.Epsilon, RaycastLaser());
		
		// Stops the beam's own collider from colliding with the turret body.
		Physics.IgnoreCollision(child.collider, _laserCollision.collider);
		
		SetLook();
		
		RaycastHit hit;
		// With a platform set, a short linecast along the up axis on the Dynamic layer moves the
		// turret onto the surface it hits; after the 180-degree turn about forward, its up axis
		// points opposite the hit normal.
		if(_dynamicPlatform && Physics.Linecast(transform.position - transform.up * 0.125f, transform.position + transform.up, out hit, 1 << LayerMask.NameToLayer("Dynamic"))) {
			transform.position = hit.point;
			transform.up = hit.normal;
			transform.Rotate(Vector3.forward * 180.0f);
		}
		if (_active == true) {
			_internalMaxLength = _maxLength;
			_audioObjectLaserLoop = MM.Get._audioManager.PlaySound(_audioLaserLoop, true, transform.position);
			_audioObjectLaserLoop.MultiplyVolume(_audioVolumeModifier);
		} else {
			_internalMaxLength = 0.0f;
		}
	}
	
	public override void OnDestroy() {
		base.OnDestroy();
		AudioObject.Release(ref _audioObjectLaserLoop);
	}
	
	/// <summary>
	/// Casts two parallel rays and returns the beam length, 0 when the reach has shrunk to nothing,
	/// or the previous _length when the rays disagree by 0.05 or more.
	/// </summary>
	private float RaycastLaser() {
		if(_internalMaxLength <= float.Epsilon) {
			return _internalMaxLength;
		}
		// The rays sit 0.001 on either side of the beam axis and start 0.4 behind the emitter, so
		// the 0.4 is subtracted from each hit distance.
		Ray ray = new Ray(_laser.position + transform.right * 0.001f - _laser.up * 0.4f, _laser.up);
		Ray ray2 = new Ray(_laser.position - transform.right * 0.001f - _laser.up * 0.4f, _laser.up);
		RaycastHit hit;
		float length = _internalMaxLength;
		if(Physics.Raycast(ray, out hit, _internalMaxLength + 0.4f, _mask) && hit.distance - 0.4f < length) {
			length = Mathf.Max(0.0f, hit.distance - 0.4f);
		}
		length /= transform.lossyScale.z;
		float lastLength = length;
		
		length = _internalMaxLength;
		if(Physics.Raycast(ray2, out hit, _internalMaxLength + 0.4f, _mask) && hit.distance - 0.4f < length) {
			length = Mathf.Max(0.0f, hit.distance - 0.4f);
		}
		length /= transform.lossyScale.z;
		// Example at unit scale: hits at 5.4 and 5.42 give 5.0 and 5.02, which differ by 0.02, so
		// 5.02 is used; a ray grazing an edge that gives a bigger gap keeps the old length.
		return Mathf.Max(lastLength, length) - Mathf.Min(lastLength, length) < 0.05f ? length : _length;
	}
	
	public override void Update () {
		if(PidTimer._isPaused) {
			return;
		}
		
		float dt = PidTimer._deltaTime;
		_time += dt;
		
		if (_active == false) {
			// When inactive, the reach shrinks at 4 × _maxLength per second, so a full beam of 10
			// retracts in 0.25 s.
			_animation["vibration"].speed = Mathf.MoveTowards(_animation["vibration"].speed, 0.0f, dt * 4.0f);
			_width = Mathf.MoveTowards(_width, 0.0f, dt * 2.0f);
			_internalMaxLength = Mathf.MoveTowards(_internalMaxLength, 0.0f, dt * _maxLength * 4.0f);
			if (_laserCollision && _laserCollision.collider.enabled) {
				_laserCollision.collider.enabled = false;
			}
		} else {
			_animation["vibration"].speed = Mathf.MoveTowards(_animation["vibration"].speed, 1.0f, dt * 4.0f);
			_width = Mathf.MoveTowards(_width, 1.0f, dt * 2.0f);
			_internalMaxLength = Mathf.MoveTowards(_internalMaxLength, _maxLength, dt * _maxLength * 4.0f);
			if (_laserCollision && !_laserCollision.collider.enabled) {
				_laserCollision.collider.enabled = true;
			}
		}
		
		if(_dynamicPlatform != null) {
			transform.position += _dynamicPlatform.GetDeltaMovement(transform.position);
			transform.rotation *= _dynamicPlatform.GetDeltaRotation(transform.position);
		}
		
		float oldLength = _length;
		_length = Mathf.Max(0.01f, RaycastLaser());
		
		// The base size reaches its cap of 10 after 0.5 s; the two sines convert degrees per
		// second to radians and make it flicker between 0.86 and 1.14 of that.
		float size = _time * 20.0f;
		size = Mathf.Clamp(size, 0.0f, 10.0f);
		size *= 1.0f 
			+ 0.06f * Mathf.Sin(_time * (50000.0f * 2.0f * Mathf.PI / 360.0f))
			+ 0.08f * Mathf.Sin(_time * (5000.0f * 2.0f * Mathf.PI / 360.0f));
		
		_laserBase.localScale = new Vector3(size/10.0f * _width, size/10.0f * _width, 1);
		
		// The tip and collider are moved only when the length changes from the last frame.
		if (_length != oldLength) {
			_laserCtrl.localPosition = Vector3.forward * _length;
			
			if (_laserCollision.gameObject.active) {
				// The collision box is _length tall and centred at half that length, so it spans
				// from the emitter to the tip.
				_laserCollision.localScale = new Vector3(0.2f, _length, 3.0f);
				_laserCollision.localPosition = new Vector3(0.0f, _length * 0.5f, 0.0f);
			}
		}
	}
	
	/// <summary>
	/// Runs after the frame's animation, so the stick is back at its Start pose each frame.
	/// </summary>
	public override void LateUpdate() {
		SetLook();
	}
	
	public void SetLook() {
		_stick.localRotation = _stickRotation;
	}
	
	public override void TakeDamage(Damage damage) {
		base.TakeDamage(damage);
		// Hurt plays on layer 1, over the looping vibration, and only while health is nonzero.
		if(_health != 0.0f) {
			_animation.Blend("hurt");
		}
	}
}
