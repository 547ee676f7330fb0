/*
 * Makes a bot hop along the ground, arc under gravity, turn at walls, and get lifted or launched
 * by beams. Update works in a fixed order: gravity and horizontal damping, reactions to wall,
 * floor and ceiling contacts, beam velocities, facing rotation, moving the AABB, then world
 * collision and moving the transform. The contact checks near the top use results from before this
 * frame's move, because this method calls WorldCollision only at its end. Most rates are scaled by
 * the enemy manager's music modifier. The bot kills itself once its funnel reports full.
 */
using UnityEngine;

public class Jumpbot : EnemyBase
{
	public Funnel _funnel;
	
	private GameObject _graphics;
	private GameObject _rotationGO;
	private BoxCollider _boxCollider;
	private Vector3 _velocity;
	private float _direction;
	private float _turnCooldown;
	private float _groundTime;
	private bool _hasPeaked;
	private BVSphere _bvDamage;
	private float _jumpTimestamp;
	public AudioClip _audioLevitate;
	public AudioClip _audioWall;
	public AudioClip[] _audioJump;
	public AudioClip[] _audioContract;
	private AudioObject _audioObjectLevitate;
	
	public void Awake()
	{
		// Beam spin and leveling act on _Rotation, so the _Graphics and _Collision children under
		// it turn with it. Start reads _animation, so this lookup must run first.
		_rotationGO = transform.Find("_Rotation").gameObject;
		_graphics = _rotationGO.transform.Find("_Graphics").gameObject;
		_animation = _graphics.GetComponent<Animation>();
	}
	
	//
	// Start
	//
	public override void Start()
	{
		base.Start();
		
		// Uniform scale is taken from the x axis only. For example, scale 2 doubles the funnel's
		// trigger distance and radius.
		float scale = transform.localScale.x;
		if (_funnel)
		{
			_funnel._triggerDistance *= scale;
			_funnel._triggerRadius *= scale;
		}

		// Loop
		_animation["fall_loop"].wrapMode = WrapMode.Loop;
		_animation["jump_loop"].wrapMode = WrapMode.Loop;
		
		// Once
		_animation["enter_jump"].wrapMode = WrapMode.Once;
		_animation["enter_fall"].wrapMode = WrapMode.Once;

		// Once addittive
		_animation["hurt"].wrapMode = WrapMode.Once;
		_animation["hurt"].blendMode = AnimationBlendMode.Additive;
		_animation["hurt"].layer = 1;

        this.RegisterCollisionBehavior(this, CollisionBehavior.Category.damage | CollisionBehavior.Category.pressure);
        float sca = transform.localScale.x;
        // The box is 1.5 wide and 1.6 tall from the feet up. At scale 2 it spans -1.5..1.5 by
        // 0..3.2.
        _collision.SetBounds(new Vector3(-0.75f, 0f, 0f) * sca, new Vector3(0.75f, 1.6f, 0f) * sca);

		_bvDamage = new BVSphere();
		_bvDamage._radius = 0.6f;
		
		_boxCollider = _rotationGO.transform.FindChild("_Collision").GetComponent<BoxCollider>();
		_boxCollider.center = Vector3.zero;
		// The collider lives in the scaled object's local space, so the full world size (extents *
		// 2) is divided back by the scale.
		_boxCollider.size = _aabb._extents * 2 / sca;
		_velocity = Vector3.zero;
		// A yaw within 90 degrees of 0 faces +1, otherwise -1. For example, yaw 180 gives -1,
		// which matches the target yaw of 90 - 90 * dir used further down.
		_direction = Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.y, 0f)) < 90f ? 1f : -1f;
		_turnCooldown = 0f;
		_groundTime = 0f;
		_hasPeaked = false;
		// This lets the first ground contact jump without waiting out the one-second gap.
		_jumpTimestamp = float.MinValue;
		
		PlayAnim("fall_loop");
	}

    public override void OnDestroy() {
        base.OnDestroy();
		AudioObject.Release(ref _audioObjectLevitate);
    }
	
	//
	// Update
	//
	public override void Update()
	{
		// When paused, the method returns before base.Update, so nothing advances.
		if (PidTimer._isPaused)
			return;
		
		base.Update();
		float delta = PidTimer._deltaTime;
		
		// While _groundTime is positive, gravity, damping and movement are all skipped, so the bot
		// stays crouched for that long.
		_groundTime -= delta * MM.Get._enemyManager.GetMusicMod;
		
		// Gravity
		if (_currentBeam == null && _currentBurstBeam == null)
		{
			if (_groundTime <= 0f)
			{
				float prevSpeedY = _velocity.y;
				// Gravity is 15 units/s², and falling speed is capped at 15.
				_velocity.y = Mathf.Max(_velocity.y - delta * 15f * MM.Get._enemyManager.GetMusicMod, -15f);
				// Choose fall animation
				if (prevSpeedY >= 0f && _velocity.y < 0f && !_hasPeaked)
				{
					// When y velocity turns from non-negative to negative, that marks the peak.
					// _hasPeaked keeps the fall animation and sound to once per jump.
					float crossFadeTime = _animation.IsPlaying("fall_loop") ? 0.2f : 0f;
					blendInAnimPlusRedirect("enter_fall", "fall_loop", crossFadeTime, 0f);
					_hasPeaked = true;
					MM.Get._audioManager.PlaySound(_audioContract[Random.Range(0, _audioContract.Length)],
					                               false, transform.position);
				}
			}
		}
		// Move to a stop
		if (_groundTime <= 0f)
		{
			// This moves x toward 0 by at most delta per second. With v = 3.5, delta 0.1 and a
			// modifier of 1, it gives Clamp(0, 3.4, 3.6) = 3.4. Once |v| is smaller than the step,
			// it becomes 0.
			_velocity.x =  Mathf.Clamp(0f, _velocity.x - delta * 1f * MM.Get._enemyManager.GetMusicMod,
			                              _velocity.x + delta * 1f * MM.Get._enemyManager.GetMusicMod);
		}
		
		// Turning
		if (_collision.GetHorizontalCollision() * -_direction > 0.5f && _turnCooldown <= 0f)
		{
			_direction = Mathf.Sign(_collision.GetHorizontalCollision());
			_velocity.x = Mathf.Sign(_collision.GetHorizontalCollision()) * Mathf.Min(Mathf.Abs(_velocity.x), 3.5f);
			_turnCooldown = 0.5f;

			MM.Get._audioManager.PlaySound(_audioWall, false, transform.position);
		}
		_turnCooldown -= delta * MM.Get._enemyManager.GetMusicMod;
		
		// Floor/Ceiling
		if (_collision.GetVerticalCollision() < 0f)
			_velocity.y = Mathf.Min(0f, _velocity.y);
		if (_collision.GetVerticalCollision() > 0f)
		{
			if (_currentBeam == null && _currentBurstBeam == null)
			{
				// A jump needs both the crouch time finished and more than one second since the
				// last jump.
				if (_groundTime <= 0f && PidTimer._time - _jumpTimestamp > 1f)
				{
					// Choose jump animation
					blendInAnimPlusRedirect("enter_jump", "jump_loop", 0f, 0f);
					// Apply speed to normal state
					_velocity.x = 3.5f * _direction;
					_velocity.y = 11f;
					_velocity.z = 0f;
					// Apply speed multiplier
					_velocity *= 1f + (transform.localScale.x - 1f) * 0.4f;
					// Apply grounding time
					_groundTime = 1f / 15f * 2f;
					_hasPeaked = false;
					_jumpTimestamp = PidTimer._time;

					MM.Get._audioManager.PlaySound(_audioJump[Random.Range(0, _audioJump.Length)],
					                               false, transform.position);
				}
			}
			// Still apply up force
			else
				_velocity.y = Mathf.Max(_velocity.y, 0f);
		}
		
		// This is sampled before CheckBeams so that entering a beam can be told apart from staying
		// in one.
		bool wasGettingBeamed = _currentBeam != null || _currentBurstBeam != null;
		
		// Beam pull
		CheckBeams(_aabb);
		if (!wasGettingBeamed && (_currentBeam != null || _currentBurstBeam != null))
		{
			if (!_animation.IsPlaying("fall_loop"))
				CrossFadeAnim("fall_loop", 0.3f);
			if (_currentBeam != null && _audioObjectLevitate == null)
				_audioObjectLevitate = MM.Get._audioManager.PlaySound(_audioLevitate, true, transform);
		}
		if (_currentBeam == null)
			AudioObject.Release(ref _audioObjectLevitate);
		
		if (_currentBurstBeam != null)
		{
			// A burst beam replaces the velocity outright at 80% of its speed. Zeroing _groundTime
			// lets the move apply this frame.
			_velocity = _currentBurstBeam._dir * _currentBurstBeam._speed * 0.8f;
			_groundTime = 0f;
		}
		else if (_currentBeam != null)
		{
			Vector3 speed = Vector3.zero;
			speed += _currentBeam.GetBeamSpeed(_aabb._position, 2f, 2.5f);
			// Each axis steers toward the beam speed by at most 10 units/s per second. This is not
			// music-scaled.
			_velocity.x = Mathf.Clamp(speed.x, _velocity.x - delta * 10f, _velocity.x + delta * 10f);
			_velocity.y = Mathf.Clamp(speed.y, _velocity.y - delta * 10f, _velocity.y + delta * 10f);
			_velocity.z = Mathf.Clamp(speed.z, _velocity.z - delta * 10f, _velocity.z + delta * 10f);
			
			// Spin rotation
			Vector3 euler = _rotationGO.transform.localEulerAngles;
			euler.z += delta * 15f;
			euler.x += delta * 3f;
			_rotationGO.transform.localEulerAngles = euler;
		}
		else
		{
			// Level the bot
			_rotationGO.transform.localRotation = Quaternion.Slerp(
				_rotationGO.transform.localRotation, Quaternion.identity, delta * 3f * MM.Get._enemyManager.GetMusicMod);
		}
		
		// Rotation
		float rot = 90f - 90f * _direction;
		Vector3 angle = transform.localEulerAngles;
		angle.y = Mathf.Clamp(rot, angle.y - delta * 800f * MM.Get._enemyManager.GetMusicMod,
		                      angle.y + delta * 800f * MM.Get._enemyManager.GetMusicMod);
		transform.eulerAngles = angle;

		// Apply velocity
		if (_groundTime <= 0f)
		{
			// Movement inside a regular beam ignores the music modifier.
			_aabb._position += _velocity * delta * 
				(_currentBeam == null ? MM.Get._enemyManager.GetMusicMod : 1f);
		}

		// Handle collision
		_collision.SetStartupValues();
		_collision.WorldCollision();
		transform.position = _aabb._position - _collision.GetOffset();

        // The damage sphere stays centered on the AABB.
        _bvDamage._position = _aabb._position;
		
		if(EditorInterface.Get._layerCollision)
		{
			_aabb.RenderWireframe(Color.red);
			_bvDamage.RenderWireframe(Color.red);
		}
	
		// Update list
		updateAnimRedirects();
	
		// Processing done here
		if (_funnel != null && _funnel.IsFull())
			Kill();
	}
	
	public override void SetVisible(bool b)
	{
		// Hiding affects only the graphics and life bar; collision and movement keep running.
		_graphics.SetActiveRecursively(b);
		if (_lifeBar != null)
			_lifeBar.gameObject.SetActiveRecursively(b);
	}
	
	public override void TakeDamage(Damage damage)
	{
        if (_invincible)
            return;

		base.TakeDamage(damage);
		// The additive hurt clip on layer 1 plays over the current loop, but only if the hit left
		// health above zero.
		if (_health != 0f)
			_animation.Play("hurt");
	}
}
