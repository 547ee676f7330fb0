/*
 * Works out a ballistic jump in Enter, from a start point to a target point both snapped onto the
 * floor below them. Update waits for any turn, plays a 0.3-second wind-up, launches with the
 * solved velocity, and switches to the fall clips near the peak. On touching ground it checks the
 * landing against the target. Gravity is applied by hand every frame, scaled by the music
 * modifier. It fails if it lands off target, stays against a roof for over 0.5 seconds, or stays
 * airborne longer than the flight time plus 5 seconds. Exit stops movement, re-enables the light
 * cone and spawns the landing effect.
 */
using UnityEngine;

public class SlybotJumpAction : EnemyAction
{

	/// <summary>
	/// The same gravity is used to solve the launch velocity and to slow the enemy each frame, so
	/// the flight follows the solved arc.
	/// </summary>
	private const float GRAVITY = 19.6f;
	
	private Slybot _enemy;
	private EnemyJumpCommand _command;
	
	private Vector3 _startPosition;
	private Vector3 _targetPosition;
	private Vector3 _initialVelocity;
	
	private float _flightTime;
	
	private bool _hasJumped;
	private float _startJumpWaitTime;
	
	private bool _hasPeaked;
	
	private float _touchRoofTime;
	
	private float _fallTimer;
	
	//-------------------------------------
	public SlybotJumpAction(Slybot enemy)
	{
		_enemy = enemy;
		_initialVelocity = Vector3.zero;
	}
	//-------------------------------------
	public override EnemyCommand.ID GetCommandID()
	{
		return EnemyCommand.ID.JUMP;
	}
	//-------------------------------------
	public override void SetCommand(EnemyCommand command)
	{
		_command = (EnemyJumpCommand) command;
	}
	//-------------------------------------
	public override void Enter(float time, float deltaTime, EnemyCommand oldCommand)
	{
		_enemy._collision._ongroundState = true;

		_enemy._targetCollisionMin.x = -0.9f;
		_enemy._targetCollisionMin.y = 0;
		
		_enemy._targetCollisionMax.x = 0.9f;
		_enemy._targetCollisionMax.y = 1.4f;
		
		_enemy._speed = Vector3.zero;
		_startJumpWaitTime = 0;
		_hasPeaked = false;
		_touchRoofTime = 0;
		_fallTimer = 0;
		
		_startPosition = _enemy._aabb._position;
		_targetPosition = _command._target;
		
		RaycastHit hit;
		// A downward ray reaching half the height plus 3 moves the point so the box's center sits
		// that half-height above the floor.
		if(Physics.Raycast(_startPosition, Vector3.down, out hit, _enemy._aabb._extents.y + 3f, _enemy._collision._mask))
		{
			_startPosition = hit.point + Vector3.up * _enemy._aabb._extents.y;
		}
		
		if(Physics.Raycast(_targetPosition, Vector3.down, out hit, _enemy._aabb._extents.y + 3f, _enemy._collision._mask))
		{
			_targetPosition = hit.point + Vector3.up * _enemy._aabb._extents.y;
		}
		
		Vector3 delta = _targetPosition - _startPosition;
		// The horizontal distance is shortened by 0.6 but keeps its sign and at least 0.01. For
		// example, 3 becomes 2.4 and 0.4 becomes 0.01.
		if (delta.x > 0)
			delta.x = Mathf.Max(0.01f, delta.x - 0.6f);
		else
			delta.x = Mathf.Min(-0.01f, delta.x + 0.6f);

		//Calculate launch angle based on slope normal (override angle given by command has priority)
		float angle = 0;
		if(_command._overrideAngle > 0)
		{
			// An out-of-range angle only logs a warning, then it is clamped.
			if(_command._overrideAngle < 30f || _command._overrideAngle > 85f)
			{
				Debug.LogWarning("Slybot Jump Command, override angle must be between 30 and 85 degrees.");
			}
			
			angle = Mathf.Clamp(_command._overrideAngle, 30, 85) * Mathf.Deg2Rad;
		}
		else
		{
			// This is the upward perpendicular to the line from start to target in the XY plane.
			// For a flat delta of (1, 0, 0) it is (0, 1, 0), and the same holds for (-1, 0, 0).
			Vector3 groundNormal = Vector3.Cross(delta, Vector3.back * Mathf.Sign(delta.x)).normalized;
			
			//Get delta based automatically
			float per = 1 - Mathf.Clamp01((Vector3.Dot(groundNormal, Vector3.up) - 0.85f) / (1f - 0.85f));
			// per is 0 on flat ground and reaches 1 once the normal's dot with up falls to 0.85. A
			// downward jump is scaled by 0.8, so it tops out at 71 degrees instead of 75.
			if(delta.y < 0)
			{
				per *= 0.8f;
			}
			
			angle = Mathf.Lerp(55, 75, per) * Mathf.Deg2Rad;
		}
		
		//Calculate initial velocity
		// If the target lies higher than the launch line can reach, the angle is raised halfway
		// between the line to the target and vertical.
		if(Mathf.Tan(angle) * Mathf.Abs(delta.x) <= delta.y)
		{
			// For example, a delta of (1, 2) gives atan2 of about 63.4 degrees, which averaged
			// with 90 becomes about 76.7 degrees.
			angle = (Mathf.Atan2(delta.y, Mathf.Abs(delta.x)) + Mathf.PI * 0.5f) * 0.5f;
		}
		// r·sin(angle) equals |dx|·tan(angle), which the check above keeps above delta.y, so the
		// square root stays real. For example, dx 2, dy 0 and 55 degrees give a flight time of
		// about 0.54 and a speed of about 6.46.
		float r = Mathf.Abs(delta.x) / Mathf.Cos(angle);
		float flightTime = Mathf.Sqrt((r * Mathf.Sin(angle) - delta.y) / (GRAVITY * 0.5f)) ;
		float velocity = Mathf.Abs(delta.x) / (flightTime * Mathf.Cos(angle));
		
		_initialVelocity.x = Mathf.Cos(angle) * velocity * Mathf.Sign(delta.x);
		_initialVelocity.y = Mathf.Sin(angle) * velocity;
		_initialVelocity.z = 0;
		_flightTime = flightTime;
		
		_hasJumped = false;
		
		float dir = Mathf.Sign(delta.x);
		// If a turn is needed, Update holds the jump until the facing matches the path.
		if(dir != _enemy._direction)
		{
			_enemy.Turn(Slybot.TurnStyle.STANDING);
		}
		
		GameObject jumpVFX = (GameObject)GameObject.Instantiate(_enemy._jumpEffect);
		jumpVFX.transform.position = _enemy.transform.position;
	}
	//-------------------------------------
	public override void Exit(float t, float dt, EnemyCommand newCommand)
	{
		_enemy._speed = Vector3.zero;
		
		_enemy.SetLightConeActive(true);
		
		_enemy._isLanding = true;
		if (newCommand != null && newCommand.GetID() == EnemyCommand.ID.WALK)
		{
			_enemy.CrossFadeAnim("landing", 0);
		}
		
		GameObject landingVFX = (GameObject)GameObject.Instantiate(_enemy._landEffect);
		landingVFX.transform.position = _enemy.transform.position;
	}
	//-------------------------------------
	public override Status Update(float t,float dt)
	{
		_enemy._speed.y -= GRAVITY * dt * MM.Get._enemyManager.GetMusicMod;
		
		//If direction doesn't match the jump path, wait until the turn is over
		if(_enemy._direction != Mathf.Sign((_targetPosition - _startPosition).x))
		{
		}
		else if(!_hasJumped)
		{
			if(_enemy._onGround)
			{
				// On the first grounded frame the wind-up starts and the target box becomes
				// narrower and taller.
				if(_startJumpWaitTime <= 0)
				{
					_enemy.blendInAnimPlusRedirect("enter_jump", "jump_loop", 0.2f, 0.2f);
					_startJumpWaitTime = 0.3f;
					
					_enemy._targetCollisionMin.x = -0.4f;
					_enemy._targetCollisionMin.y = 0;
					
					_enemy._targetCollisionMax.x = 0.4f;
					_enemy._targetCollisionMax.y = 2.2f;
				}
				else
				{
					_startJumpWaitTime -= dt * MM.Get._enemyManager.GetMusicMod;
					// During the last 0.1 seconds of the wind-up, the horizontal speed is already
					// applied.
					if(_startJumpWaitTime <= 0.1f)
					{
						//Preemptively move in the X axis, to make sure we dont hit walls
						_enemy._speed.x = _initialVelocity.x;
					}
					
					if(_startJumpWaitTime <= 0)
					{
						_hasJumped = true;
						_enemy._speed = _initialVelocity;
						_hasPeaked = false;
						_enemy._collision._ongroundState = false;
						
						MM.Get._audioManager.PlaySound(_enemy._audioJump, false, _enemy._graphics.position);
					}
				}
			}
		}
		else
		{	
			//Jump done, falling
			if(!_hasPeaked && _enemy._speed.y <= 8)
			{
				if(!_enemy._animation.IsPlaying("enter_jump"))
				{
					_hasPeaked = true;
					_enemy.blendInAnimPlusRedirect("enter_fall","fall_loop", 0.2f,0.1f);
				}
			}
			
			if(_enemy._onGround)
			{
				_enemy._speed = Vector3.zero;
				
				_enemy._collision._ongroundState = true;
				
				//Check landing position
				Vector3 mtd = _targetPosition - _enemy._aabb._position;
				// The 0.6 horizontal tolerance matches the 0.6 taken off the distance in Enter.
				if(Mathf.Abs(mtd.x) > 0.6f || Mathf.Abs(mtd.y) > 1f)
				{
					Debug.LogWarning("Slybot landed at wrong position (delta " + mtd + ").");
					return Status.FAILED;
				}
				
				_enemy._isLanding = true;
				
				MM.Get._audioManager.PlaySound(_enemy._audioLand, false, _enemy._graphics.position);
				
				return Status.DONE;
			}
			else
			{
				//Check roof collision
				if(_enemy._collision.GetVerticalCollision() < 0)
				{
					_touchRoofTime += dt * MM.Get._enemyManager.GetMusicMod;
					if(_touchRoofTime > 0.5f)
					{
						Debug.LogError("Slybot, touched roof while jumping.");
						return Status.FAILED;
					}
				}
				else
					_touchRoofTime = 0;
			}	
		}
		
		//If we fell for too long, we failed our command
		if(_enemy._onGround)
		{
			_fallTimer = 0;
		}
		else
		{
			_fallTimer += dt * MM.Get._enemyManager.GetMusicMod;
			// The airborne limit grows with the solved flight time, so longer jumps get more time.
			if(_fallTimer > _flightTime + 5)
			{
				Debug.LogWarning("Action JUMP failed, fell too long.");
				return Status.FAILED;
			}
		}
		
		
		return Status.PENDING; //pending
	}
	//-------------------------------------
}
