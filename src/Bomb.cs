using UnityEngine;

/// <summary>
/// Thrown bomb that flies and bounces like the music box. It explodes on impact (the ground, an
/// enemy, or a player when _explodeOnImpactWithPlayer is set), and in any case once its fuse runs
/// out. The explosion is the bomb's "_Explosion" child, kept hidden until then: a blast
/// (InstantDamage) that damages what is in its radius, or the cloud of a smoke bomb
/// (SmokeBombDeployed).
/// </summary>
public class Bomb : EntityBase {

	public const float _GRAVITY = 20.0f;
	public const float _MAX_SPEED = 15.0f;
	public const float _airFriction = 10.0f;
	public const float _BOUNCE = 0.6f;
	public const float _SMALL_NUMBER = 0.0001f;

	private Vector3 _standardSpeed = new Vector3(3.0f, 3.0f, 0.0f);
	[HideInInspector]
	public float _gravityMod = 1.0f;

	public Vector3 _speed;

	public bool _explodeOnImpact = true;
	public bool _explodeOnImpactWithPlayer;

	public float _fuseTime = 3.0f;
	/// <summary>
	/// Radius of the blast at scale 1; SetScale scales the blast with the bomb.
	/// </summary>
	public float _explosionRadius = 2.0f;
	public Damage _damage = new Damage(Damage.DamageFlags.Explosion, 1, Vector3.zero);

	public AudioClip _throwSound;
	public AudioClip _explodeSound;

	protected BVAABB _aabb;
	/// <summary>
	/// Seconds since the bomb started.
	/// </summary>
	protected float _time;
	protected float _radius;
	protected int _mask;
	protected Vector3 _collisionNormal;

	private float _scale = 1.0f;
	private bool _scaleUpOnStart;
	private Vector3 _startPosition;
	private GameObject _explosion;
	private bool _exploded;

	/// <summary>
	/// The explosion is taken out of the bomb and hidden before its own components wake, so it
	/// waits for Explode whatever is done to the bomb's hierarchy meanwhile.
	/// </summary>
	void Awake()
	{
		_explosion = transform.Find("_Explosion").gameObject;
		_explosion.transform.parent = null;
		_explosion.SetActiveRecursively(false);
	}

	/// <summary>
	/// A bomb removed before it explodes takes its explosion with it.
	/// </summary>
	public override void OnDestroy()
	{
		if(!_exploded) {
			Destroy(_explosion);
		}
	}

	public override void Start()
	{
		CollisionBehavior cb = transform.Find("_Collision").GetComponent<CollisionBehavior>();
		cb.RegisterListner(this);

		_aabb = new BVAABB();
		_aabb._position = transform.position;
		_radius = 0.3f * _scale;

		_collisionNormal = Vector3.up;

		_mask = Masks.Get("Collidable");

		// A bomb that scales up on start grows in from nothing.
		transform.localScale = _scaleUpOnStart ? Vector3.zero : Vector3.one * _scale;

		if(_throwSound) {
			MM.Get._audioManager.PlaySound(_throwSound, false, transform);
		}

		// Sweeps from the throw origin to the spawn point so the bomb does not start inside a wall.
		Vector3 diff = transform.position - _startPosition;
		RaycastHit hit;
		Ray ray = new Ray(_startPosition, diff.normalized);

		if(Physics.SphereCast(ray, _radius, out hit, diff.magnitude, _mask)) {
			_aabb._position = 
				_startPosition + 
				diff.normalized * (hit.distance - _SMALL_NUMBER);
		}
	}

	virtual public void Init(Vector3 startPosition, Vector3 speed, float throwDir, bool scaleUpOnStart, bool throwDown) {
		_startPosition = startPosition;
		_scaleUpOnStart = scaleUpOnStart;

		float mod = speed.x;
		// Thrower speed against the throw direction only counts half.
		if(Mathf.Sign(mod) != Mathf.Sign(throwDir)) {
			mod *= 0.5f;
		}

		_speed = new Vector3(throwDir * _standardSpeed.x + mod, _standardSpeed.y + speed.y * 0.5f, 0.0f);

		if(throwDown) {
			// A downward throw ignores horizontal speed and starts at -9 plus the thrower's
			// vertical speed.
			_speed = new Vector3(0, -9 + speed.y, 0);
		}
	}

	/// <summary>
	/// Size of the bomb and of its blast; 1 is the thrown item's size.
	/// </summary>
	public void SetScale(float s) {
		_scale = s;
	}

	/// <summary>
	/// The bomb's size is multiplied by this every frame; a plain bomb does not wobble.
	/// </summary>
	protected virtual float GetWobbleScale() {
		return 1.0f;
	}

	public override void Update()
	{
		if(PidTimer._isPaused) { return; }

		float dt = PidTimer._deltaTime;
		_time += dt;

		transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one * _scale * GetWobbleScale(), dt * 5.0f);

		if(_time >= _fuseTime) {
			Explode(_aabb._position, Quaternion.identity);
			return;
		}

		// physics
		_speed.y -= _GRAVITY * _gravityMod * dt;

		// Air friction only pulls horizontal speed back to the standard throw speed of 3, never
		// below it.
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
			float bestDis = _radius;

			// Sixteen rays around the bomb find the nearest surface to push out of when
			// overlapping.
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

			if(bestDis < _radius)
			{
				_collisionNormal = (_aabb._position - min).normalized;
				_aabb._position += _collisionNormal * (_radius - bestDis + _SMALL_NUMBER);
				collision = true;
			}
		}

		//if moving
		if(Physics.SphereCast(_aabb._position, _radius, tempSpeed.normalized, out hit, tempSpeed.magnitude, _mask))
		{
			_aabb._position += tempSpeed.normalized * Mathf.Max(0.0f, hit.distance - _SMALL_NUMBER);

			// An impact bomb goes off where it hits, the blast turned to the surface.
			if(_explodeOnImpact)
			{
				Explode(hit.point, Quaternion.LookRotation(Vector3.forward, hit.normal));
				return;
			}

			_collisionNormal = hit.normal;

			collision = true;
		}
		else
		{	
			_aabb._position += tempSpeed;
		}

		if(_attachablePlatform != null)
		{
			_aabb._position += _attachablePlatform.GetDeltaMovement(_aabb._position + _radius * Vector3.down);
		}

		// collision response
		if(collision)
		{
			if((_collisionNormal.y * _speed.y) < -0.5)
			{
				if(_collisionNormal.y > 0.0f)
				{
					// Each floor bounce keeps 60% of speed minus 1, so small bounces stop; once
					// stopped, horizontal speed brakes by 15 per second.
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
		transform.position = _aabb._position;
	}

	/// <summary>
	/// Touches that can deal damage set off an impact bomb: enemies, and players when
	/// _explodeOnImpactWithPlayer is set.
	/// </summary>
	public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		base.OnTouch(icb, args);

		if (args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage)) {
			if (icb._type == CollisionBehavior.Type.enemy && _explodeOnImpact ||
					icb._type == CollisionBehavior.Type.player && _explodeOnImpactWithPlayer) {
				Explode(transform.position, Quaternion.identity);
			}
		}
	}

	/// <summary>
	/// Sets the explosion off at position, in the bomb's place in the level, and removes the bomb. A
	/// blast damages at once every collision behaviour within its radius that takes damage. A bomb
	/// explodes only once: later calls return null.
	/// </summary>
	public GameObject Explode(Vector3 position, Quaternion rotation)
	{
		if(_exploded) {
			return null;
		}
		_exploded = true;

		_explosion.transform.parent = transform.parent;
		_explosion.transform.position = position;
		_explosion.transform.rotation = rotation;
		_explosion.transform.localScale = Vector3.one * _scale;
		_explosion.SetActiveRecursively(true);

		if(_explodeSound) {
			MM.Get._audioManager.PlaySound(_explodeSound, false, position);
		}

		InstantDamage instantDamage = _explosion.GetComponentInChildren<InstantDamage>();
		if(instantDamage != null) {
			instantDamage._damage = _damage;
			instantDamage.GetComponent<SphereCollider>().radius = _explosionRadius;

			foreach(Collider c in Physics.OverlapSphere(position, _explosionRadius * _scale)) {
				CollisionBehavior cb = c.GetComponent<CollisionBehavior>();
				if(cb != null && cb != instantDamage && !c.transform.IsChildOf(transform)) {
					instantDamage.TouchEachother(cb, CollisionBehavior.CollisionType.enter);
				}
			}
		}

		Destroy(gameObject);
		return _explosion;
	}
}
