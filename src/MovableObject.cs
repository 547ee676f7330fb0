/*
 * Simulates a carryable, beam-driven physics box on the XY plane: each Update builds velocity from
 * the gravity or burst beams, or from gravity and friction, moves a BVAABB, resolves it against
 * the world and the players, then bounces or breaks on impact. LateUpdate copies the resolved
 * position to the transform unless the object is carried. Kill resets physics and starts the
 * RespawnUpdate coroutine, which waits, picks the first spawn point where the box is not crushed
 * and scales the box back in. Other objects can ride it through GetDeltaMovement, and it can ride
 * platforms it lands on.
 */
using UnityEngine;
using System.Collections;

public class MovableObject : EntityBase, IAttachablePlatform, ICollisionBehaviour {

        /** PUBLIC **/
	public GameObject _breakEffect;

	public float RESET_TIME;

	public float _breakSpeed;

	/// <summary>
	/// Used by the idle reset in Update and by Kill.
	/// </summary>
	private Vector3 _startPosition;

	private Quaternion _startRotation;

	public bool _collideWithPlayer;

	public Transform[] _possibleSpawnLocations;

	/// <summary>
	/// Filled in Start with the optional spawn transforms first and the start position last, so the
	/// start position is tried only after every custom spawn point fails.
	/// </summary>
	private Vector3[] _spawnLocations;

	[HideInInspector]
	public CollisionAABB _collision;

	[HideInInspector]
	public BVAABB _aabb;

	[HideInInspector]
	public Vector3 _beamDir;

	private float _resetTimer;

	public bool _isDamagable;

	private Vector3 _speed;

	private GravityBeam _currentBeam;

	private BurstBeam _currentBurstBeam;

	private bool _onGround;

	private Vector3 _lastPos;

	public float _beamSpeed = 2.0f;

	public bool _snapToGrid;

	private int _standardLayer;

	private int _carriedLayer;

	private bool _carried;

	public float GRAVITY = 20.0f;

	public float MAX_FALL_SPEED = 13.0f;

	public float _tAngle;

	/// <summary>
	/// Seconds left after a throw before the box's layers return to the standard layer; while above
	/// zero, PlayerCollision ignores overlapping players.
	/// </summary>
	private float _collisionDelay;

	public bool _moveVertical = true;

	public bool _moveHorizontal = true;

	public float _bounciness = 0.3f;

	public bool _floatBehavior = true;

	public float _floatAmount = 0.01f;

	public float _floatAnimationSpeed = 2.0f;

	public bool _collide = true;

	public float AIRFRICTION = 0.2f;

	public bool _affectedByBeams = true;

	private bool _useGravity = true;

	protected GameObject _collider;

		/** PUBLIC **/
	public float _respawnTime = 1.0f;

	public AudioClip _breakSound;

	public AudioClip _bounceSound;

	private CarryableObject _co;

	CollisionBehavior.Type ICollisionBehaviour._type
	{
		get
		{
			return CollisionBehavior.Type.movableObject;
		}
	}

	/// <summary>
	/// Attaches to the touching platform when the contact normal's y is above 0.6 (Dot with down
	/// below -0.6, about 53° from vertical), or at any angle for a conveyor belt; exit events and
	/// touches without collision data are ignored.
	/// </summary>
	void ICollisionBehaviour.OnTouch (ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		IAttachablePlatform attachablePlatform = icb as IAttachablePlatform;

		if(attachablePlatform != null)
		{
			if(args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.attach))
			{
					if(args._collisionType != CollisionBehavior.CollisionType.exit &&
						args._collision != null)
					{
						
						float yDif = Vector3.Dot(args._collision.contacts[0].normal, Vector3.down);				
						if(yDif < -0.6f || icb as ConveyorBelt != null)
						{
							this._attachablePlatform = attachablePlatform;
						}
					}
			}
		}
	}

	override public void Start() 
	{
		Transform collision = transform.FindChild("_Collision");
		CollisionBehavior cb = collision.GetComponent<CollisionBehavior>();
		cb.RegisterListner(this);
		cb._categoryFlag = CollisionBehavior.Category.pressure | CollisionBehavior.Category.attach;
		if(_isDamagable)
		{
			cb._categoryFlag |= CollisionBehavior.Category.damage;
		}

		Rigidbody r = collision.GetComponent<Rigidbody>();
		_collider = r.gameObject;

		BoxCollider box = collision.GetComponent<BoxCollider>();

		// Bounds are read before the collider is grown by 0.01, so the physics box keeps the
		// original size while the trigger collider is a little larger.
		Vector3 minPoint = box.center - box.extents;
		Vector3 maxPoint = box.center + box.extents;
		box.extents += Vector3.one * 0.01f;
		
		_speed = Vector3.zero;

		_aabb = new BVAABB();
		_aabb._position = transform.position;
		_lastPos = transform.position;
		_position = _newPosition = _aabb._position;
		_rotation = _newRotation = transform.rotation;

		_collision = new CollisionAABB(this.gameObject, _aabb);
		_collision.SetBounds(minPoint, maxPoint);

		_startPosition = transform.position;
		_startRotation = transform.rotation;

		_standardLayer = _collider.layer;
		// Carried and freshly thrown boxes use this layer; Update restores _standardLayer once
		// _collisionDelay runs out.
		_carriedLayer = LayerMask.NameToLayer("CollisionBehaviour");

		if(_possibleSpawnLocations == null || _possibleSpawnLocations.Length == 0)
		{
			_spawnLocations = new Vector3[1];
			_spawnLocations[0] = _aabb._position;
		}
		else
		{
			_spawnLocations = new Vector3[1 + _possibleSpawnLocations.Length];
			for(int i = 0; i < _possibleSpawnLocations.Length; i++)
			{
				_spawnLocations[i] = _possibleSpawnLocations[i].position;
			}
			_spawnLocations[_possibleSpawnLocations.Length] = _aabb._position;
		}
	}
	
	override public void Update() 
	{
		// While carried the holder drives the transform, so the AABB simply follows it and no
		// physics runs.
		if(_carried)
		{
			_newPosition = _aabb._position = transform.position;
			_lastPos = transform.position;
			return;
		}

		_aabb._position.z = 0.0f;

		// rotation lerp
		float rotAngle = 0.0f;
		// Eases yaw to 0 or 180, whichever side the object faces: eulerAngles.y in (90, 270) picks
		// 180, e.g. 200 gives 180 and 300 gives 0.
		Vector3 rot = transform.eulerAngles;
		if(Mathf.Abs(rot.y) > 90.0f)
		{
			Vector3 vrot = transform.eulerAngles;
			if(Mathf.Abs(vrot.y) < 270.0f)
			{
				rotAngle = 180.0f;
			}
		}
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, rotAngle, 0), PidTimer._deltaTime * 25);

		if(_collider != null)
		{
			_collider.transform.rotation = this.transform.rotation;
		}

		if(_collisionDelay > 0.0f)
		{
			_collisionDelay -= PidTimer._deltaTime;

			if(_collisionDelay <= 0.0f)
			{
				gameObject.layer = _standardLayer;
				if(_collider)
				{
					_collider.layer = _standardLayer;
				}
			}
		}

		if(_affectedByBeams) {
			CheckBeams();
		}

		bool b = false;
		if(_currentBeam != null || _currentBurstBeam != null)
		{
			_resetTimer = 0;
			b = true;

			// A burst beam overrides the gravity beam and sets speed outright to three quarters of
			// the burst velocity.
			if(_currentBurstBeam != null) {
				// from burst beam
				_speed = _currentBurstBeam._dir * _currentBurstBeam._speed * 0.75f;
			} else if(_currentBeam != null) {
				// from normal beam
				_speed = Vector3.zero;

				// A gravity beam moves the box directly and replaces its speed with the beam's
				// speed scaled by _beamSpeed, so gravity does not build up while in a beam.
				_aabb._position += _currentBeam.GetMovement(_aabb._position);

				_speed += _currentBeam.GetBeamSpeed(_aabb._position) * _beamSpeed;
			}
		}
		else
		{
			if(_onGround)
			{
				// Clamp(0, v - a, v + a) moves v toward zero by at most a: with v = 5 and a = 10 *
				// 0.02 = 0.2 it gives 4.8, and with v = 0.1 it gives 0.
				_speed.x = Mathf.Clamp(0.0f, _speed.x - 10.0f * PidTimer._deltaTime, _speed.x + 10.0f * PidTimer._deltaTime);
			}
			else
			{
				_speed.x = Mathf.Clamp(0.0f, _speed.x - AIRFRICTION * PidTimer._deltaTime, _speed.x + AIRFRICTION * PidTimer._deltaTime);
			}

			// Zero gravity counts as floating, like being in a beam, so the bob below also
			// applies.
			if(GRAVITY == 0)
			{
				b = true;
			}
			if(_useGravity)
			{
				if(GRAVITY > 0) {
					_speed.y -= GRAVITY * PidTimer._deltaTime;
				} else {
					// A gravity of zero or less does not pull; it only decays vertical speed
					// toward zero at 1 unit/s².
					_speed.y = Mathf.Clamp(0.0f, _speed.y - 1.0f * PidTimer._deltaTime, _speed.y + 1.0f * PidTimer._deltaTime);
				}
			}

			// The idle timer only grows outside beams; RESET_TIME of zero or less disables the
			// reset.
			_resetTimer += PidTimer._deltaTime;
		}

		// The bob is a sine of period _floatAnimationSpeed seconds and amplitude _floatAmount,
		// applied only while vertical speed is at most half _beamSpeed.
		if(_floatBehavior && b && Mathf.Abs(_speed.y) <= _beamSpeed * .5f)
		{
			_aabb._position += Vector3.up * Mathf.Sin(PidTimer._time * Mathf.PI * 2 / _floatAnimationSpeed) * _floatAmount;
		}

		if(_resetTimer > RESET_TIME && RESET_TIME > 0)
		{
			transform.position = _startPosition;
			transform.rotation = _startRotation;
			_aabb._position = _startPosition;
			_speed = Vector3.zero;
			_resetTimer = 0;
		}

		if(!_moveHorizontal)
		{
			_speed.x = 0;
		}
		if(!_moveVertical)
		{
			_speed.y = 0;
		}

		_aabb._position += _speed * PidTimer._deltaTime;

		if(_snapToGrid)
		{
			UpdateSnap();
		}

		if(_attachablePlatform != null)
		{
			// Platform movement is sampled at the bottom centre of the box.
			_aabb._position += _attachablePlatform.GetDeltaMovement(_aabb._position +
					_aabb._extents.y * Vector3.down);
		}

		_collision.SetStartupValues();
		if(_collide)
		{
			this._collision.WorldCollision();
		}

		// Being squeezed between colliders destroys the box through Kill.
		if(_collision.IsGettingCrushed())
		{
			this.Kill();
		}

		if(_collideWithPlayer == true)
		{
			PlayerCollision();
		}

		// Recorded before the bounce and used by PlayerCollision next frame and by
		// GetDeltaMovement to get per-frame displacement.
		_lastPos = transform.position;

		// bounce

		_speed.y = Mathf.Max(_speed.y, -MAX_FALL_SPEED);
		if(!_moveVertical)
		{
			_speed.y = 0;
		}

		// A negative product means the box moves into the surface it touches. Example with
		// bounciness 0.3: landing at -10 gives 3 and it rebounds; landing at -1 gives 0.3, below
		// 0.5, so it settles and counts as on the ground.
		if(_collision.GetVerticalCollision() * _speed.y < 0.0f)
		{
			if(_breakSpeed > 0.0f && Mathf.Abs(_speed.y) > _breakSpeed)
			{
				Kill();
				return;
			}

			if(_bounceSound)
			{
				// The bounce sound needs an impact above 3 units/s toward the touched side.
				if((_collision.GetVerticalCollision() > 0 && _speed.y < -3) ||
				   (_collision.GetVerticalCollision() < 0 && _speed.y > 3) ||
				   (_collision.GetHorizontalCollision() > 0 && _speed.x < -3) ||
				   (_collision.GetHorizontalCollision() < 0 && _speed.x > 3))
				{
					MM.Get._audioManager.PlaySound(_bounceSound, false, transform.position);
				}
			}

			_speed.y *= -_bounciness;

			if(_collision.GetVerticalCollision() > 0.0f && _speed.y < 0.5)
			{
				_speed.y = 0.0f;
				_onGround = true;
			}
		}
		else if(Mathf.Abs(_speed.y) > 0.0f)
		{
			_onGround = false;
		}
		
		if(!_moveHorizontal)
		{
			_speed.x = 0;
		}

		// Horizontal impacts faster than _breakSpeed also break the box; slower ones reflect
		// scaled by _bounciness.
		if(_collision.GetHorizontalCollision() * _speed.x < 0.0f)
		{
			if(_breakSpeed > 0.0f && Mathf.Abs(_speed.x) > _breakSpeed)
			{
				Kill();
				return;
			}

			_speed.x *= -_bounciness;
		}

		_position = _newPosition = _aabb._position;
	}

	public bool IsInteractable()
	{
		return(_onGround || _currentBeam != null);	
	}

	override public void LateUpdate()
	{
		if(PidTimer._isPaused) { return; }
		if(_carried)
		{
			return;
		}

		base.LateUpdate();

		// The collision offset is taken off, so the transform sits where the collider's box
		// matches _newPosition.
		transform.position = _newPosition - _collision.GetOffset();

		if(EditorInterface.Get._layerCollision)
		{
			_aabb.RenderWireframe(Color.green);
		}
	}

	private void UpdateSnap()
	{
		// Pulls an axis toward the nearest whole unit at 1 unit/s only while that axis is slower
		// than 0.5: x = 2.3 with dt = 0.02 becomes 2.28.
		if(Mathf.Abs(_speed.x) < 0.5f)
		{
			float target = Mathf.Round(_aabb._position.x);
			_aabb._position.x = Mathf.Clamp(target, _aabb._position.x - PidTimer._deltaTime * 1.0f, _aabb._position.x + PidTimer._deltaTime * 1.0f);
		}
		if(Mathf.Abs(_speed.y) < 0.5f)
		{
			float target = Mathf.Round(_aabb._position.y);
			_aabb._position.y = Mathf.Clamp(target, _aabb._position.y - PidTimer._deltaTime * 1.0f, _aabb._position.y + PidTimer._deltaTime * 1.0f);
		}
	}

	/// <summary>
	/// Rebuilt every frame: the last matching gravity beam becomes _currentBeam while _beamDir is
	/// the normalized sum of all matching beam directions, and a beam whose _attachablePlatform is
	/// this object is skipped. The last matching burst beam wins.
	/// </summary>
	public void CheckBeams() {
		_currentBeam = null;
		_beamDir = Vector3.zero;
		foreach(GravityBeam beam in GravityBeam._ALL_BEAMS)
		{
			if(beam.IsInBeam(_aabb) && (object)beam._attachablePlatform != (object)this.gameObject)
			{
				_currentBeam = beam;
				_beamDir += beam._dir;
			}
		}
		_beamDir.Normalize();

		_currentBurstBeam = null;
		foreach(BurstBeam beam in BurstBeam._ALL_BEAMS)
		{
			if(beam.IsInBeam(_aabb))
			{
				_currentBurstBeam = beam;
			}
		}
	}

	protected void PlayerCollision()
	{
		foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
		{
			if(p._aabb.Intersects(_aabb))
			{
				// A freshly thrown box ignores players and holds the delay at 0.1 s or more while
				// still overlapping one, so it cannot collide with the thrower as it leaves their
				// hands.
				if(_collisionDelay > 0.0f)
				{
					_collisionDelay = Mathf.Max(_collisionDelay, 0.1f);
					return;
				}

				// The player counts as beside the box when the two overlap by less than 0.2
				// horizontally and their vertical spans overlap by more than 0.01 at each edge.
				if(((p._aabb._position.x + p._aabb._extents.x - 0.2f) < (_aabb._position.x - _aabb._extents.x)) ||
				   	((p._aabb._position.x - p._aabb._extents.x + 0.2f) > (_aabb._position.x + _aabb._extents.x)))
				{
					if((p.transform.position.y < _aabb._position.y + _aabb._extents.y - 0.01f) &&
						(p._aabb._position.y + p._aabb._extents.y > _aabb._position.y - _aabb._extents.y + 0.01f))

					{
						if(p.transform.position.x < _aabb._position.x)
						{
							// The box is pushed out of the player but never past where it was last
							// frame, and its speed toward the player is removed, so the player
							// blocks the box instead of shoving it.
							float pos = p._aabb._position.x + p._aabb._extents.x + _aabb._extents.x;
							pos = Mathf.Min(_lastPos.x, pos);
							_aabb._position.x = Mathf.Max(_aabb._position.x, pos);
							_speed.x = Mathf.Max(_speed.x, 0.0f);
						}
						else
						{							
							float pos = p._aabb._position.x - p._aabb._extents.x - _aabb._extents.x;
							pos = Mathf.Max(_lastPos.x, pos);
							_aabb._position.x = Mathf.Min(_aabb._position.x, pos);
							_speed.x = Mathf.Min(_speed.x, 0.0f);
						}

						continue;
					}
				}

				// With the player below, the box rests on top of the player; otherwise the box is
				// only pushed down below the player when a capsule cast from the player upward
				// hits the collision mask.
				if(p.transform.position.y < _aabb._position.y)
				{
					float pos = p._aabb._position.y + p._aabb._extents.y + _aabb._extents.y;
					pos = Mathf.Min(_lastPos.y, pos);
					_aabb._position.y = Mathf.Max(_aabb._position.y, pos);
					_speed.y = Mathf.Max(_speed.y, 0.0f);
				}
				else
				{
					Vector3 bottom = p._aabb._position + new Vector3(-p._aabb._extents.x + 0.05f, 0, 0);
					Vector3 top = p._aabb._position + new Vector3(p._aabb._extents.x - 0.05f, 0, 0);

					if(Physics.CapsuleCast(bottom, top, 0.03f, Vector3.up, p._aabb._extents.y, _collision._mask))
					{
						float pos = p._aabb._position.y - p._aabb._extents.y - _aabb._extents.y;
						pos = Mathf.Max(_lastPos.y, pos);
						_aabb._position.y = Mathf.Min(_aabb._position.y, pos);
						_speed.y = Mathf.Min(_speed.y, 0.0f);
					}
				}
			}
		}
	}

	/** PICKUP AND THROW **/

	public void PlayerPickup()
	{
		// The layer change keeps the carried box out of normal collision until the post-throw
		// delay restores it.
		_carried = true;
		gameObject.layer = _carriedLayer;
		if(_collider)
		{
			_collider.layer = LayerMask.NameToLayer("CollisionBehaviour");
		}
	}

	public void PlayerThrow(Vector3 speed)
	{
		// Teleport is set so the next collision pass treats the jump from the carry position as a
		// teleport.
		_collision.Teleport = true;
		_carried = false;
		_tAngle = 0.0f;

		_speed = speed;

		_collisionDelay = 0.4f;
	}

	public IEnumerator RespawnUpdate()
	{
		// The box is flattened to zero width while it waits to respawn.
		Vector3 oldScale = transform.localScale;
		Vector3 scale = new Vector3(0, oldScale.y, oldScale.z);
		transform.localScale = scale;

		// respawn

		while(true) {
			yield return new WaitForSeconds(_respawnTime);

			int safe = -1;

			// Each spawn point is tested by moving there and running world collision; the first
			// uncrushed one wins, and if all are crushed the coroutine waits another _respawnTime
			// and retries.
			for(int i = 0; i < _spawnLocations.Length; i++)
			{
				transform.position = _aabb._position = _lastPos = _spawnLocations[i];
				_collision.Teleport = true;
				_collision.WorldCollision();
				if(!_collision.IsGettingCrushed())
				{
					safe = i;
					break;
				}
			}

			if(safe != -1)
			{
				transform.position = _aabb._position = _lastPos = _spawnLocations[safe];
				break;
			}
		}

		float acc = 0.5f;
		float speed = 0.0f;
		float t = 0.0f;

		// The grow rate accelerates: speed gains 0.5·dt each frame and t gains speed; Lerp clamps
		// t at 1, so the loop ends once the old width is reached.
		while(transform.localScale.x < oldScale.x)
		{
			transform.localScale = Vector3.Lerp(scale, oldScale, t);
			speed += acc * PidTimer._deltaTime;
			t += speed;

			yield return 0;
		}

		CarryableObject co = GetComponent<CarryableObject>();
		if(co) {
			co.EnableObject();
		}

		// Gravity was off since Kill, so the box hangs at its spawn point until it has fully
		// reappeared.
		_useGravity = true;
	}

	override public void TakeDamage(Damage damage) {
		// Only spike damage on an uncarried box destroys it.
		if(damage._type == Damage.DamageFlags.Spike) {
			if(!_carried) {
				Kill();
			}
		}
	}

	public virtual void Kill() {
		_collision.Teleport = true;
		_aabb._position = _startPosition;
		transform.rotation = _startRotation;
		_speed = Vector3.zero;
		// Gravity stays off until RespawnUpdate finishes, and the carryable part is disabled and
		// detached so a holder lets go.
		_useGravity = false;

		_carried = false;

		CarryableObject co = GetComponent<CarryableObject>();
		if(co) {
			co.DisableObject();
			co.Detach();
		}

		if(_breakSound)
		{
			MM.Get._audioManager.PlaySound(_breakSound, false, transform.position);
		}

		StartCoroutine("RespawnUpdate");
	}

	public void Destroy()
	{
		if(_breakEffect)
		{
			// The break effect comes from the prefab pool before this object is destroyed
			// outright.
			MM.Get._prefabPoolManager.GetInstance(_breakEffect, transform.position, Quaternion.identity);
		}

		GameObject.Destroy(gameObject);
	}

	public virtual Vector3 GetDeltaMovement(Vector3 position)
	{
		// Riders receive this frame's displacement: the resolved position minus the transform
		// position recorded during Update.
		return _newPosition - _lastPos;
	}

	public virtual Quaternion GetDeltaRotation(Vector3 position)
	{
		return Quaternion.identity;
	}

	public float GetDotLimit()
	{
		return 0.6f;
	}
}
