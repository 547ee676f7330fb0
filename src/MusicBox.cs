/*
 * Spawns a thrown music box that scales in, flies as a gravity-affected sphere of radius 0.3 with
 * sweep-and-push-out collision and bounces, then folds up and destroys itself after a fixed
 * lifetime. Init must come before Start, because Start sweeps from the Init start position to the
 * spawn position so the box does not begin inside a wall.
 */
using UnityEngine;

public class MusicBox : EntityBase {

	public const float _GRAVITY = 20.0f;
	public const float _MAX_SPEED = 15.0f;
	public const float _airFriction = 10.0f;
	public const float _BOUNCE = 0.6f;
	public const float _SMALL_NUMBER = 0.0001f;

	private Vector3 _standardSpeed = new Vector3(3.0f, 3.0f, 0.0f);
	[HideInInspector]
	public float _gravityMod = 1.0f;

	public Vector3 _speed;

	float _timeToDeath = 10.0f;

	BVAABB _aabb;
	protected float _radius;

	Transform _particles;
	FoldBehavior _fold;
	Vector3 _startPosition;

	protected int _mask;
	protected Vector3 _collisionNormal;

	public AudioClip _throwSound;
	public AudioClip _landSound;
	public AudioClip _foldInSound;

	public override void Start() 
	{
		CollisionBehavior cb = transform.Find("_BoxCollision").GetComponent<CollisionBehavior>();
		cb.RegisterListner(this);

		_aabb = new BVAABB();
		_aabb._position = transform.position;
		_radius = 0.3f;

		_animation = transform.Find("_Graphics").animation;
		_animation.Play("musicBoxOpen");

		_particles = transform.Find("_Graphics/_Activate");

		_collisionNormal = Vector3.up;

		_fold = GetComponent<FoldBehavior>();

		_mask = Masks.Get("Collidable");

		transform.localScale = Vector3.zero;

		MM.Get._enemyManager.RegisterMusicBox(this);

		MM.Get._audioManager.PlaySound(_throwSound, false, transform);

		Vector3 diff = transform.position - _startPosition;
		RaycastHit hit;
		Ray ray = new Ray(_startPosition, diff.normalized);

		// If the path from the thrower to the spawn point is blocked, the box starts just short of
		// the hit.
		if(Physics.SphereCast(ray, _radius, out hit, diff.magnitude, _mask)) {
			_aabb._position = 
				_startPosition + 
				diff.normalized * (hit.distance - _SMALL_NUMBER);
		}
	}

	/// <summary>
	/// Thrower speed against the throw direction counts half: throwDir 1 with speed (-2, 4) gives
	/// mod -1, so speed is (2, 5). A downward throw ignores this and drops at -9 plus the thrower's
	/// vertical speed.
	/// </summary>
	virtual public void Init(Vector3 startPosition, Vector3 speed, float throwDir, bool scaleUpOnStart, bool throwDown) {
		_startPosition = startPosition;

		float mod = speed.x;
		if(Mathf.Sign(mod) != Mathf.Sign(throwDir)) {
			mod *= 0.5f;
        }

		_speed = new Vector3(throwDir * _standardSpeed.x + mod, _standardSpeed.y + speed.y * 0.5f, 0.0f);

		if(throwDown) {
			_speed = new Vector3(0, -9 + speed.y, 0);
		}
	}

	public void FastForward() {
		// Cuts the remaining life to the fold duration so the fold-in begins at once.
		_timeToDeath = Mathf.Min(_timeToDeath, _fold._foldInSeconds);
	}

	public override void Update()
	{
		if(PidTimer._isPaused) { return; }

		if(!_animation.isPlaying)
		{
			_animation.Play("musicBoxRotate");
		}

		float dt = PidTimer._deltaTime;
		if(transform.localScale.magnitude != 3) {
			transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one, dt * 5.0f);
        }

		// Death code

		bool wasContracting = _timeToDeath >= _fold._foldInSeconds;

		_timeToDeath = Mathf.Max(_timeToDeath - dt, 0.0f);
		if(_timeToDeath == 0.0f)
		{
			MM.Get._enemyManager.DeregisterMusicBox();
			GameObject.Destroy(gameObject);
		}
		else if(_timeToDeath < _fold._foldInSeconds) 
		{
			if(wasContracting) {
				MM.Get._audioManager.PlaySound(_foldInSound, false, transform);
			}

			// Width shrinks in proportion to the time left: with a 1 s fold and 0.25 s remaining,
			// x scale is 0.25.
			transform.localScale = new Vector3(_timeToDeath / _fold._foldInSeconds, 1.0f, 1.0f);

			if(_particles != null) 
			{
				// Particles are moved off the box, stopped and set to autodestruct so they fade on
				// their own; clearing _particles keeps this a one-time step.
				_particles.parent = transform.parent;
				ParticleEmitter[] e = _particles.GetComponentsInChildren<ParticleEmitter>();
				foreach(ParticleEmitter pe in e) {
					pe.emit = false;
					pe.GetComponent<ParticleAnimator>().autodestruct = true;
				}
				_particles = null;
			}
		}

		// physics
		_speed.y -= _GRAVITY * _gravityMod * dt;

		// Horizontal speed beyond 3 decays at 10 units/s² but never below 3, so throws keep a base
		// drift.
		if(_speed.x > _standardSpeed.x)
		{
			_speed.x = Mathf.Max(_speed.x - dt * _airFriction, _standardSpeed.x);
		}
		if(_speed.x < -_standardSpeed.x)
		{
			_speed.x = Mathf.Min(_speed.x + dt * _airFriction, -_standardSpeed.x);
		}

		if(_speed.magnitude > _MAX_SPEED)
		{
			_speed = _speed.normalized * _MAX_SPEED;
		}

		bool collision = false;
		Vector3 tempSpeed = _speed * dt;

		// are we already collided
		RaycastHit hit;

		if(Physics.CheckSphere(_aabb._position, _radius, _mask))
		{
			Vector3 min = Vector3.zero;
			float bestDis = float.PositiveInfinity;

			// When already overlapping, 16 rays 22.5° apart find the nearest contact and the
			// sphere is pushed out along the contact-to-centre line: a hit at 0.1 moves it 0.2001.
			for(float t = 0; t < Mathf.PI * 2; t += Mathf.PI * 2 / 16)
			{
				Vector3 dir = new Vector3 (Mathf.Sin(t), Mathf.Cos(t), 0);
				if(Physics.Raycast(new Ray(_aabb._position, dir), out hit, _radius, _mask))
				{
					if(hit.distance < bestDis)
					{
						bestDis = hit.distance;
						min = hit.point;
					}
				}
			}

			if(float.IsInfinity(bestDis) == false)
			{
				_collisionNormal = (_aabb._position - min).normalized;
				
				_aabb._position += _collisionNormal * (_radius - bestDis + _SMALL_NUMBER);
				collision = true;
			}
		}

		//if moving
		if(Physics.SphereCast(_aabb._position, _radius, tempSpeed.normalized, out hit, tempSpeed.magnitude, _mask))
		{
			// The sweep stops just short of the hit; the land sound plays only when it moved more
			// than 0.005 before hitting.
			float hitDis = Mathf.Max(0.0f, hit.distance - _SMALL_NUMBER);
			if(hitDis > 0.005f) {
				MM.Get._audioManager.PlaySound(_landSound, false, transform.position);
			}
			_aabb._position += tempSpeed.normalized * hitDis;

			_collisionNormal = hit.normal;

			collision = true;
		}
		else
		{	
			_aabb._position += tempSpeed;
		}

		if(_attachablePlatform != null)
		{
			_aabb._position += _attachablePlatform.GetDeltaMovement(_aabb._position +
			                                                        _aabb._extents.y * Vector3.down);
		}

		// collision response
		if(collision)
		{
			// Only impacts faster than 0.5 along the normal respond. On floors vertical speed
			// becomes max(-vy·0.6 - 1, 0): -10 gives 5, -1.5 gives 0 and then horizontal speed
			// brakes at 15 units/s².
			if((_collisionNormal.y * _speed.y) < -0.5)
			{
				if(_collisionNormal.y > 0.0f)
				{
					_speed.y = Mathf.Max(-_speed.y * _BOUNCE - 1.0f, 0.0f);

					if(_speed.y > 0)
					{
						_speed.x *= _BOUNCE;
					}
					else
					{
						_speed.x = Mathf.Clamp(0.0f, _speed.x - dt * _MAX_SPEED, _speed.x + dt * _MAX_SPEED);
					}
				}
				else
				{
					_speed.y *= -0.9f;
				}
			}

			if((_collisionNormal.x * _speed.x) < -0.5)
			{
				_speed.x *= -0.9f;
			}
		}

		// update model
		transform.position = _aabb._position - Vector3.up * 0.25f;

		if(EditorInterface.Get._layerCollision)
		{
		}
	}

	public override void OnTouch (ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		// Only touches on the box collision reach the base handler.
		if(args._myCollisionBehavior._id == "BoxCollision")
		{
			base.OnTouch(icb, args);
		}
	}
}
