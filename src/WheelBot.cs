/*
 * An enemy that tilts with the floor and eases its turns. Start wires up its inner damage collider
 * and outer pressure collider, its collision bounds and animation layers, and an optional funnel
 * that grows in from zero scale. It then enters PatrolState. Each unpaused Update orients the
 * body, runs the base update, and rides any attached platform. It hands in-air frames to the
 * in-air state and idles while a music box is active. It also decays burst-beam speed, switches to
 * InAirState when a beam touches it, refits the outer collider, and dies once the funnel is full.
 */
using UnityEngine;

public class WheelBot : IntelligentEnemy 
{
	public enum WheelbotStateID
	{
		NoState = -1,
		PatrolState = 1,
		InAirState = 3
	}
	
	public Funnel			_funnel;
	public bool				_isSmart;
	public bool 			_isHeightDifferenceSensitive;
	public float 			_walkSpeed = 2.0f;
	public float 			_shootFrequency = 2.0f;
	public bool				_canShoot = true;
	public BulletBuilder.BulletType _bulletType = BulletBuilder.BulletType.FLOATING;

	/// <summary>
	/// Smoothed yaw in degrees: 0 when facing right, 180 when facing left.
	/// </summary>
	private float			_yAngle				= 0.0f;
	[HideInInspector] public Vector3			_burstBeamSpeed;
	[HideInInspector] public Transform 		_bulletAlignTransform;
	private Transform 		_outerCollisionTransform;
	private BoxCollider 	_outerCollisionBoxCollider;
	private SphereCollider	_innerCollisionSphere;
	private BVAABB			_beamAABB;
	
	#region RollEffect
	public Transform 		_rollEffect;
	
	private Transform		_rolling;
	
	// Hurt
	private float 			_hurtTimer = 0.0f;
	#endregion
	
	#region Sounds
	public AudioClip 		_audioWalk;
	public AudioClip 		_audioTurn;
	public AudioClip 		_audioLevitate;
	public AudioClip 		_audioLand;
	#endregion
	
	#region Scale up in
	[HideInInspector] public bool _scaleUpFunnel;
	private float _scaleFunnel;
	private float _funnelScale;
	#endregion
	
	public override void Start( )
	{
		base.Start( );
		
		_graphics = transform.FindChild( "_Graphics" );
		
		// Uniform scale taken from x; it scales the funnel triggers and the collision bounds.
		var s = transform.localScale.x;
		
		// The funnel's full z-scale is remembered and it starts at zero size; Update grows it to
		// full over 0.5 seconds.
		if (( _funnel ) && ( _scaleUpFunnel ))
		{
			_funnel._triggerDistance 		*= s;
			_funnel._triggerRadius 			*= s;
			
			
			_funnelScale = _funnel.transform.localScale.z;
			_funnel.transform.localScale = Vector3.zero;
		}
		
		
		CollisionBehavior cb = null;
		// inner collision
		cb = transform.FindChild( "_Collision" ).GetComponent<CollisionBehavior>( );
		cb.RegisterListner( this );
		// The inner sphere is registered as the damage collider and the outer box as the pressure
		// collider.
		cb._categoryFlag = CollisionBehavior.Category.damage;
		
		_innerCollisionSphere = cb.gameObject.GetComponent<SphereCollider>( );
		
		UpdateCollisionSphere( false );
		
		// outer
		_outerCollisionTransform = transform.FindChild ( "_CollisionOuter" );
		cb = _outerCollisionTransform.GetComponent<CollisionBehavior>( );
		cb.RegisterListner( this );
		cb._categoryFlag = CollisionBehavior.Category.pressure;
		
		_outerCollisionBoxCollider = _outerCollisionTransform.GetComponent<BoxCollider>( );
		
		// At scale 1 the bounds are 1 wide and 1.05 tall, starting 0.05 above the base.
		_targetCollisionMin = new Vector3( -0.5f, 0.05f, -1.0f ) * s;
		_targetCollisionMax = new Vector3( 0.5f, 1.1f, 1.0f ) * s;
		_collision.SetBounds( _targetCollisionMin, _targetCollisionMax );
		
		// Setup animations
		_animation = _graphics.gameObject.animation;
		// Chained assignments give both turn clips the same settings. In the legacy Animation
		// system higher layers take weight first, so land and levitate override hurt, which
		// overrides turning.
		_animation["turn_left"].wrapMode = 	
		_animation["turn_right"].wrapMode = WrapMode.Once;
		_animation["turn_left"].layer = 	
		_animation["turn_right"].layer = 1;
		
		_animation["hurt"].wrapMode = 	
		_animation["hurt_in_air"].wrapMode = WrapMode.Once;
		_animation["hurt"].layer = 	
		_animation["hurt_in_air"].layer = 2;
		
		_animation["land"].wrapMode = 	WrapMode.Once;
		_animation["land"].layer = 3;
		
		_animation["levitate"].layer = 3;
		//--
		
		_speed			= Vector3.zero;
		
		_burstBeamSpeed 		= Vector3.zero;
		_beamAABB				= new BVAABB( );
		
		
		// The bullet alignment point falls back to the head end bone when no BulletAlign child
		// exists.
		_bulletAlignTransform = _graphics.FindChild( "Wheelbot_Root/Wheelbot_Head/BulletAlign" );
		if ( _bulletAlignTransform == null )
			_bulletAlignTransform  = _graphics.FindChild( "Wheelbot_Root/Wheelbot_Head/Wheelbot_Head_End" );
		
		SetStartupValues( );
	

		// The root starts unrotated and the graphics start yawed 90°; Update builds all later
		// rotation from these.
		transform.rotation = Quaternion.identity;
		_graphics.transform.localEulerAngles = Vector3.up * 90.0f;
		SetState( EnemyStateID.PatrolState );
	}
	

	public override void Update( )
	{
		// While paused nothing runs, including base.Update.
		if ( PidTimer._isPaused )
		{
			return; 
		}
			
		
		float deltaTime = PidTimer._deltaTime;
		
		if (( _funnel ) && ( _scaleUpFunnel ) && ( _scaleFunnel < 1.0f ))
		{
			_scaleFunnel = Mathf.Min( _scaleFunnel + deltaTime * 2.0f, 1.0f );
			_funnel.transform.localScale = Vector3.one * Mathf.Lerp( 0.0f, _funnelScale, _scaleFunnel );
		}
		
		
		_hurtTimer 			= Mathf.Max( _hurtTimer - deltaTime, 0.0f );
		
		_rotationSpeed 		= 0.0f;
		
		Vector3 floorNormal = _collision.GetFloorNormal( );
		// Tilt from the floor: a flat floor, whose normal is up, gives 0°. A normal leaning 20°
		// toward +x gives 20°.
		float yAngle 		= -Vector3.Angle( floorNormal, Vector3.right ) + 90;
		
		// Exponential easing toward the target yaw: at deltaTime 0.02, 8% of the remaining gap
		// closes per frame.
		_yAngle = _yAngle * (1.0f - 4.0f * deltaTime) + ( 90.0f - _direction * 90.0f ) * 4.0f * deltaTime;
		
		Quaternion q = 	Quaternion.AngleAxis( -yAngle, Vector3.forward  ) * 
						Quaternion.AngleAxis( _yAngle, Vector3.up );
		
		
		// Rotation follows 15 times more slowly while in the air.
		transform.rotation = Quaternion.Slerp( transform.rotation, q , _currentStateID == EnemyStateID.InAirState ? deltaTime : deltaTime * 15.0f );
		
		// _directionMesh moves toward _direction by at most 3 per second, so a full flip from 1 to
		// -1 takes about 0.67 s. The walk and jump actions wait for this.
		_directionMesh = Mathf.Clamp( _direction, _directionMesh - deltaTime * 3.0f, _directionMesh + deltaTime * 3.0f );
		
		base.Update( );
		
		if ( _attachablePlatform != null )
		{
			// Adds the platform's movement measured at the bottom of the box.
			_aabb._position += _attachablePlatform.GetDeltaMovement( _aabb._position + _aabb._extents.y * Vector3.down );
		}
		
		if ( _currentStateID == EnemyStateID.InAirState )
		{
			var state = GetCurrentState( ) as WheelbotInAirState;
			state.LateUpdate( PidTimer._time, deltaTime );
		}
		else if ( MM.Get._enemyManager.ActiveMusicBox )
		{
			// While a music box is active the enemy stands still and plays idle, outside the
			// in-air state.
			_speed.x = 0.0f;
			
			if ( !_animation.IsPlaying( "idle" ) )
				_animation.Play( "idle" );
		}
		else
		{
			// Nothing
		}
		
		// Clamping 0 into the window around each value moves it toward zero by at most 15 per
		// second. For example, x 3 with dt 0.1 becomes 1.5.
		_burstBeamSpeed.x = Mathf.Clamp( 0.0f, _burstBeamSpeed.x - deltaTime * 15.0f, _burstBeamSpeed.x + deltaTime * 15.0f );
		_burstBeamSpeed.y = Mathf.Clamp( 0.0f, _burstBeamSpeed.y - deltaTime * 15.0f, _burstBeamSpeed.y + deltaTime * 15.0f );
		_burstBeamSpeed.z = Mathf.Clamp( 0.0f, _burstBeamSpeed.z - deltaTime * 15.0f, _burstBeamSpeed.z + deltaTime * 15.0f );
		
		// A positive-signed horizontal collision removes negative x burst speed and a
		// negative-signed one removes positive x. Vertical collisions do the same for y, except
		// that the negative case caps y at 5.
		if ( _collision.GetHorizontalCollision( ) > 0.0f )
			_burstBeamSpeed.x = Mathf.Max( 0.0f, _burstBeamSpeed.x ); 
		
		if ( _collision.GetHorizontalCollision( ) < 0.0f )
			_burstBeamSpeed.x = Mathf.Min( 0.0f, _burstBeamSpeed.x );
		
		if ( _collision.GetVerticalCollision( ) > 0.0f )
			_burstBeamSpeed.y = Mathf.Max( 0.0f, _burstBeamSpeed.y );
		
		if ( _collision.GetVerticalCollision( ) < 0.0f )
			_burstBeamSpeed.y = Mathf.Min( 5.0f, _burstBeamSpeed.y );
		
		_beamAABB._position = _aabb._position;
		_beamAABB._extents = _aabb._extents;
		
		// On floors whose normal leans more than 0.3 in x, the beam test box is shortened to 75%
		// height.
		if ( Mathf.Abs( _collision.GetFloorNormal( ).x ) > 0.3f )
		{
			_beamAABB._extents.y *= 0.75f;
		}
		
		CheckBeams( _beamAABB );
		
		
		// Contact with either kind of beam moves the enemy into the in-air state.
		if ( _currentBeam != null || _currentBurstBeam != null )
		{
			if ( _currentStateID != EnemyStateID.InAirState )
				SetState( EnemyStateID.InAirState );
		}
		
		// Outer collision repositioning
		_outerCollisionTransform.position 	= _aabb._position;
		_outerCollisionTransform.rotation 	= Quaternion.identity;
		// The outer pressure box stays 0.05 larger than the collision box on every axis and never
		// rotates.
		_outerCollisionBoxCollider.extents	= _aabb._extents + Vector3.one * 0.05f;
		
		if (( _funnel != null ) && ( _funnel.IsFull( )))
		{
			Kill( );
		}
	}
	
	public override void Destroy()
	{
		base.Destroy();
	}
	
	// Decides what damage the enemy takes and, if his health reaches 0, that the enemy should die.
	// Also plays hurt effect.
	public override void TakeDamage(Damage damage)
    {
		// Invincible enemies ignore damage entirely, including the hurt animation.
		if ( _invincible )
			return;
		
        base.TakeDamage(damage);
		
		// The hurt clip is chosen by ground state and _hurtTimer is set to its length; it is
		// skipped when health is zero after base damage.
		if (_health != 0)
        {
            if(_onGround)
            {
                _animation.Play("hurt");
                _hurtTimer = _animation["hurt"].length;
            }
            else
            {
                _animation.Play("hurt_in_air");
                _hurtTimer = _animation["hurt_in_air"].length;
            }
        }
    }
	
	protected override void SetupStates()
	{
		// Registers the two states Start and Update switch between.
		AddState(new WheelbotPatrolState(this));
        AddState(new WheelbotInAirState(this));
    }
	
	protected override void SetupActions()
	{
	}
	
	public void UpdateCollisionSphere( bool isLevitating )
	{
		// Levitating uses a larger sphere (radius 0.5) centered higher (0.8) than the grounded one
		// (0.4 at 0.5).
		if ( isLevitating )
		{	
			_innerCollisionSphere.radius = 0.5f;
			_innerCollisionSphere.center = Vector3.up * 0.8f;
		}
		else
		{
			_innerCollisionSphere.radius = 0.4f;
			_innerCollisionSphere.center = Vector3.up * 0.5f;
		}
	}
}
