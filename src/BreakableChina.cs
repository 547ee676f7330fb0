/*
 * Runs a pile of china that grows in after a respawn, falls under gravity, floats upward inside a
 * gravity beam, stacks on the floor and shatters piece by piece. Update does all the work each
 * frame with PidTimer._deltaTime: it resizes the box collider and AABB from the animation time,
 * moves the pile, clamps it against the floor and against "Dynamic" objects above, and breaks off
 * mesh children that sink below _floorY. Brake, reached from Update, TakeDamage or a bomb touch,
 * spawns shatter effects, deactivates the object and sends "OnChinaWasBroken" to _listener.
 * Respawn only sets a flag that the next Update consumes.
 */
using UnityEngine;

public class BreakableChina : EntityBase
{
	public string _animationName = "DishPile";
	public float _maximumHeightInPercent = 1.50f;
	public float _rotationSpeed = 0.50f;
	public float _brakeingLimit = 9.00f;
	/// <summary>
	/// Hidden from the inspector, so the floor height has to be assigned from code; PutOnGround,
	/// landing and shattering all compare against it.
	/// </summary>
	[HideInInspector]
	public float _floorY = 1.00f;
	public GameObject _shatterEffect;
	public GameObject _landEffect;
	public GameObject _listener; // listener that gets an callback when china was broken
	public AudioClip _audioCrashHigh = null;
	public AudioClip _audioCrashLow = null;
	public AudioClip _audioFloat = null;
	public AudioClip _audioStack1 = null;
	public AudioClip _audioStack2 = null;
	/// <summary>
	/// Looping float sound that plays while the pile is in a beam; it is released on leaving the
	/// beam, on Brake and on destroy.
	/// </summary>
	private AudioObject _audioObjectFloat = null;

	private MeshRenderer[] _meshChildren;
	private BVAABB _aabb;

	private float _speed;
	private Vector3 _startScale;
	/// <summary>
	/// Grow-in progress from 0 to 1; Start sets it to 1, so only a respawn triggers the grow-in.
	/// </summary>
	private float _scaling;
	private bool _isBroken;
	private bool _partlyBroken;
	private AnimationState _animationState;
	/// <summary>
	/// Normalized 0..1 position in the pile animation, which drives both the clip time and the
	/// collider height.
	/// </summary>
	private float _animationTime;
	private float _animationTimePrevious;
	private BoxCollider _boxCollider;
	private float _boxColliderHeight;
	private GameObject _graphics;
	private GravityBeam _currentBeam;
	private float _uniformScale;
	private float _rotationAmount;
	private bool _justRespawned;
	private bool _wasInBeam = false;
	/// <summary>
	/// Set when the pile leaves a beam; while it is set the beam search is skipped, so the pile
	/// keeps falling until it lands.
	/// </summary>
	private bool _wasInBeam2 = false;
	private bool _respawn = false;
	private bool _crashSoundPlayed = false;

	public override void Start()
	{
		// The animation speed is set to 0, so the clip never advances by itself and Update sets
		// its time by hand instead.
		_graphics = transform.FindChild( "_Graphics" ).gameObject;
		_animationState = _graphics.GetComponent<Animation>()[ _animationName ];
		_animationState.enabled = true;
		_animationState.wrapMode = WrapMode.ClampForever;
		_animationState.weight = 1.00f;
		_animationState.time = 0.00f;
		_animationState.speed = 0.00f;
		_animationTime = 0.00f;
		_animationTimePrevious = 0.00f;
		_boxCollider = GetComponent<BoxCollider>();
		_boxColliderHeight = _boxCollider.size.y;
		_boxCollider.isTrigger = false;
		_aabb = new BVAABB();
		_currentBeam = null;
		_startScale = transform.localScale;
		// The larger of x and z is used as one uniform scale for the AABB, so a non-square
		// footprint still gets a box that covers it.
		_startScale.x = Mathf.Max( _startScale.x, _startScale.z );
		_uniformScale = _startScale.x;
		_isBroken = false;
		_partlyBroken = false;
		_speed = 0.00f;
		_scaling = 1.00f;
		_rotationAmount = 0.00f;
		_justRespawned = false;
		_crashSoundPlayed = false;
		_meshChildren = GetComponentsInChildren<MeshRenderer>();

		GameObject collisionGameObject = transform.FindChild( "_Collision" ).gameObject;
		CollisionBehavior cb = collisionGameObject.GetComponent<CollisionBehavior>();
		// Registers this pile with the "_Collision" child's CollisionBehavior under the damage
		// category.
		cb.RegisterListner( (ICollisionBehaviour)this, CollisionBehavior.Category.damage );
	}

	/// <summary>
	/// Snaps the pile's height to _floorY and leaves x and z unchanged.
	/// </summary>
	public void PutOnGround()
	{
		Vector3 position = transform.position;
		position.y = _floorY;
		transform.position = position;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		AudioObject.Release( ref _audioObjectFloat );
	}

	public override void Update()
	{
		float dt = PidTimer._deltaTime;

		// The respawn is applied here rather than in Respawn, so the reset happens at the start of
		// a frame; _scaling at 0 restarts the grow-in.
		if( _respawn )
		{
			_respawn = false;
			_speed = 0.00f;
			_scaling = 0.00f;
			_isBroken = false;
			_partlyBroken = false;
			_animationTime = 0.00f;
			_rotationAmount = 0.00f;
			_animationState.enabled = true;
			_animationState.weight = 1.00f;
			_boxCollider.isTrigger = false;
			_justRespawned = true;
		}

		// Stretches the collider with the animation, e.g. height 2, _maximumHeightInPercent 1.5,
		// _animationTime 0.5 gives 2 × 1.25 = 2.5.
		float newBoxColliderHeight = _boxColliderHeight * Mathf.Lerp( 1.00f, _maximumHeightInPercent, _animationTime );

		// update the AABB for this pile
		Vector3 size = _boxCollider.size;
		size.y = newBoxColliderHeight;
		_boxCollider.size = size;
		Vector3 center = _boxCollider.center;
		center.y = newBoxColliderHeight * 0.50f;
		_boxCollider.center = center;
		_aabb._position = transform.position + Vector3.up * _boxCollider.size.y * 0.5f * _uniformScale;
		_aabb._extents = _boxCollider.size * 0.5f * _uniformScale;
		// Only x is narrowed, so beams and the other code that reads the AABB see a thinner pile
		// than the collider.
		_aabb._extents.x *= 0.65f; // thinner

		if( EditorInterface.Get._layerCollision )
		{
			_aabb.RenderWireframe( Color.green );
		}

		// scale from zero to one
		if( _scaling < 1.00f )
		{
			// The grow-in takes 0.5 s, since _scaling rises by 2 per second; falling and all beam
			// logic wait until it is done.
			_scaling = Mathf.Clamp01( _scaling + dt * 2.00f );
			Vector3 scale = _startScale;
			scale.x *= Mathf.SmoothStep( 0.00f, 1.00f, _scaling );
			transform.localScale = scale;
		}
		else
		{
			// fall
			_speed += -16.0f * dt;
			// Gravity of 16 units/s² with the fall speed capped at -30, which is reached after
			// about 1.9 s of free fall.
			_speed = Mathf.Max( _speed, -30.0f );

			// check if we are inside a gravity beam
			GravityBeam oldBeam = _currentBeam;
			_currentBeam = null;
			if( !_wasInBeam2 ) // one frame after the beam was left, the pile should fall
			{
				// When several beams contain the AABB, the last one in _ALL_BEAMS wins.
				foreach( GravityBeam beam in GravityBeam._ALL_BEAMS )
				{
					if( beam.IsInBeam( _aabb ) )
					{
						_currentBeam = beam;
					}
				}
			}

			// inside a gravity beam
			if( _currentBeam != null )
			{
				_wasInBeam = true;
			}

			// just left a beam
			if( _wasInBeam && _currentBeam == null )
			{
				_wasInBeam2 = true;
			}

			// just left a beam
			if( oldBeam != null && _currentBeam == null )
			{
				AudioObject.Release( ref _audioObjectFloat );
			}

			if( _currentBeam != null )
			{
				// Gives how far along the beam the pile is, from 0 to 1; the next line fades the
				// lift over the last 20%, e.g. 0.9 gives 1 - 0.1/0.2 = 0.5 and anything below 0.8
				// gives 1.
				float forwardPosition = Mathf.Clamp01( Vector3.Dot( transform.position - _currentBeam.GetSourceSpot(), _currentBeam._dir ) / _currentBeam._length );
				forwardPosition = 1.00f - Mathf.Clamp01( ( forwardPosition - 0.80f ) / 0.20f ); // start fading near the end of the beam
				// Moves the speed toward the lift max(0, dir.y × 2.5) by at most 71 × dt per
				// frame, then scales it by the fade; a beam pointing straight up targets 2.5.
				_speed = Mathf.Clamp( Mathf.Max( 0.00f, _currentBeam._dir.y * 2.50f ), _speed - dt * 71.00f, _speed + dt * 71.00f ) * forwardPosition;
				
				// softly iron out the animation
				Vector3 sourceSpot = _currentBeam.GetTopPoint();
				sourceSpot.y -= 0.10f;
				// A pile 10 or more units below the point 0.1 under the beam top gets 0 and grows
				// at 0.4 per second; a pile at that point gets 1 and shrinks at 0.4 per second.
				float heightInPercent = Mathf.Clamp01( 1.00f - ( sourceSpot.y - transform.position.y ) / 10.00f ); // 1.00 is default height; 0.00 to pile is as close as possible
				_animationTime += dt * Mathf.Lerp( 0.40f, -0.40f, heightInPercent ); // get taller
				
				if( _audioObjectFloat == null )
				{
					_audioObjectFloat = MM.Get._audioManager.PlaySound( _audioFloat, true, transform.position );
				}
			}

			// lerp in rotation
			_rotationAmount = Mathf.Clamp( _currentBeam == null ? 0.00f : 1.00f /* fade-in */, _rotationAmount - dt * 3.00f /* fade-out */, _rotationAmount + dt * 3.00f /* fade-in */ );
			_graphics.transform.RotateAround( Vector3.up, dt * _rotationSpeed * _rotationAmount );
			
			// update position
			transform.position = transform.position + Vector3.up * _speed * dt;

			// collide only when approx. falling
			bool isFalling = _speed < -_brakeingLimit || _animationTime > 0.15f; // when pile has iron out, fall to the ground
			_boxCollider.isTrigger = isFalling;

			// stack on the ground if desired
			if( isFalling == false && _partlyBroken == false )
			{
				if( transform.position.y <= _floorY )
				{
					Vector3 position = transform.position;
					position.y = _floorY;
					transform.position = position;

					// put down
					if( _wasInBeam || _justRespawned )
					{
						// spawn dust effect
						GameObject go = Instantiate( _landEffect, transform.position + Vector3.up * 2.20f, Quaternion.identity ) as GameObject;
						go.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
						_justRespawned = false;
						_wasInBeam = false;
						_wasInBeam2 = false;
						// Shrinks the pile a little on landing and records the new time as the
						// previous one, so the ceiling clamp below restores the shrunk value.
						_animationTime = Mathf.Max( 0.00f, _animationTime - 0.05f );
						_animationTimePrevious = _animationTime;
						MM.Get._audioManager.PlaySound( Random.Range( 0, 2 ) == 0 ? _audioStack1 : _audioStack2, false, transform.position );
					}
					_speed = 0.00f;
				}
			}

			// collide with ground plane or floor
			float minimumHeight = float.MaxValue;
			// Casts upward from the collider top at the centre and at both x edges, up to 100
			// units against the "Dynamic" layer; the lowest hit sets the highest allowed position,
			// 0.1 below contact.
			int layerMask = 1 << LayerMask.NameToLayer( "Dynamic" );
			Vector3 colliderHeight = Vector3.up * ( ( _boxCollider.extents.y * 2.00f ) * transform.localScale.y + float.Epsilon );
			Vector3 position1 = transform.position + colliderHeight;
			Vector3 offset = Vector3.right * ( ( _boxCollider.extents.x ) * transform.localScale.x );
			RaycastHit rh;
			if( Physics.Raycast( new Ray( position1 + offset, Vector3.up ), out rh, 100.00f, layerMask ) )
			{
				minimumHeight = Mathf.Min( minimumHeight, rh.point.y - colliderHeight.y - 0.10f /* small offset */ );
			}
			if( Physics.Raycast( new Ray( position1 - offset, Vector3.up ), out rh, 100.00f, layerMask ) )
			{
				minimumHeight = Mathf.Min( minimumHeight, rh.point.y - colliderHeight.y - 0.10f /* small offset */ );
			}
			if( Physics.Raycast( new Ray( position1, Vector3.up ), out rh, 100.00f, layerMask ) )
			{
				minimumHeight = Mathf.Min( minimumHeight, rh.point.y - colliderHeight.y - 0.10f /* small offset */ );
			}
			// When blocked from above, the pile is pushed down, cannot keep rising, and loses this
			// frame's growth by going back to the previous animation time.
			if( transform.position.y > minimumHeight )
			{
				Vector3 position = transform.position;
				position.y = minimumHeight;
				transform.position = position;
				_speed = Mathf.Min( _speed, 0.00f );
				_animationTime = _animationTimePrevious;
			}

			// brake any enabled shatter particle that fell below the floor
			bool hasActiveShatterParticles = false;
			// Every active mesh child counts as an unbroken piece; a piece under _floorY spawns a
			// shatter effect 0.25 above the floor and is turned off, and the crash sound plays
			// once.
			foreach( MeshRenderer meshRenderer in _meshChildren )
			{
				if( meshRenderer.gameObject.active == true )
				{
					hasActiveShatterParticles = true;
					if( meshRenderer.transform.position.y < _floorY )
					{
						_boxCollider.isTrigger = true;
						Vector3 spawnPosition = meshRenderer.transform.position;
						spawnPosition.y = _floorY + 0.25f;
						GameObject go = Instantiate( _shatterEffect, spawnPosition, Quaternion.identity ) as GameObject;
						go.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
						meshRenderer.gameObject.SetActiveRecursively( false );
						_partlyBroken = true;
						if( _crashSoundPlayed == false )
						{
							// With the default limit of 9, the high crash plays below -13.5
							// units/s and the low crash otherwise.
							bool inHighSpeed = _speed < -_brakeingLimit * 1.5f;
							MM.Get._audioManager.PlaySound( inHighSpeed ? _audioCrashHigh : _audioCrashLow, false, transform.position );
						}
						_crashSoundPlayed = true;
					}
				}
			}

			// completely broken due to horizontal forces
			if( !hasActiveShatterParticles )
			{
				Brake();
				return;
			}
		}

		// update animation time
		_animationTime = Mathf.Clamp01( _animationTime );
		_animationState.time = _animationTime * _animationState.length;
		_animationTimePrevious = _animationTime;
	}

	/// <summary>
	/// Runs only once thanks to _isBroken; it plays the high crash unless a crash already played,
	/// then spawns an effect for each piece still active.
	/// </summary>
	private void Brake()
	{
		if( _isBroken )
		{
			return;
		}

		if( _crashSoundPlayed == false )
		{
			MM.Get._audioManager.PlaySound( _audioCrashHigh, false, transform.position );
		}
		_crashSoundPlayed = true;

		foreach( MeshRenderer meshRenderer in _meshChildren )
		{
			if( meshRenderer.gameObject.active == true )
			{
				GameObject go = Instantiate( _shatterEffect, meshRenderer.transform.position, Quaternion.identity ) as GameObject;
				go.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
			}
		}
		_isBroken = true;
		AudioObject.Release( ref _audioObjectFloat );
		// Deactivating the object stops further Updates.
		gameObject.SetActiveRecursively( false );

		if( _listener != null )
		{
			_listener.SendMessage( "OnChinaWasBroken", this );
		}
	}

	/// <summary>
	/// Zeroes the x scale at once so the pile is invisible until the next Update starts the
	/// grow-in.
	/// </summary>
	public void Respawn()
	{
		_respawn = true;
		Vector3 startSize = transform.localScale;
		startSize.x = 0.00f;
		transform.localScale = startSize;
	}

	/// <summary>
	/// Returns the AABB centre as of the last Update, which sits half the scaled collider height
	/// above the pivot.
	/// </summary>
	public Vector3 GetPosition()
	{
		return _aabb._position;
	}

	public bool IsBroken()
	{
		return _isBroken;
	}

	public override void TakeDamage( Damage damage )
	{
		Brake();
	}

	/// <summary>
	/// Only bombs matter: one that collides as a rigidbody explodes at the first contact point,
	/// facing against the contact normal, and any other bomb explodes at its own position.
	/// </summary>
	public override void OnTouch( ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args )
	{
		Bomb bomb = icb as Bomb;
		if( bomb != null )
		{
			if( args._collision != null ) // GameCube bomb or any other rigidbody object
			{
				bomb.Explode( args._collision.contacts[ 0 ].point, Quaternion.LookRotation( Vector3.forward, -args._collision.contacts[ 0 ].normal ) );
			}
			else
			{
				bomb.Explode( bomb.gameObject.transform.position, Quaternion.identity );
			}

			// destroy only if it was a bomb
			Brake();
		}
	}
}
