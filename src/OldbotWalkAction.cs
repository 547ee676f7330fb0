/*
 * Moves the enemy toward the command's target one frame at a time. Enter resets the timers and
 * picks a starting state: falling, finishing a landing, or blending straight from idle into a
 * walk. Update applies gravity, waits out landing timers, turns to face the target, walks, and
 * switches to slope walk clips based on the floor normal. It returns DONE once this frame's step
 * would reach the target's x. It fails after more than one second of falling, after 30 seconds in
 * total, or after moving less than one unit in a 3-second window. All timers are scaled by the
 * enemy manager's music modifier.
 */
using UnityEngine;

public class OldbotWalkAction : EnemyAction
{

	/// <summary>
	/// Floor normals whose x magnitude is at or below this count as flat, so the plain walk clip is
	/// used.
	/// </summary>
	private const float MIN_FLOOR_NORM = 0.2f;

	private Oldbot _enemy;
	private EnemyWalkCommand _command;

	private float _actionStartTimer;
	private bool _startedWalking;
	private bool _wasInAir;
	private float _fallTimer;
	private float _waitTime;
	private bool _isMoving;
	
	private bool _inSlopeUp;
    private bool _inSlopeDown;

	private float _stayTooLongTimer;
	private Vector3 _stayTooLongPosition;

	//-------------------------------------
	public OldbotWalkAction(Oldbot enemy)
	{
		_enemy = enemy;
	}
	//-------------------------------------
	public override EnemyCommand.ID GetCommandID()
	{
		return EnemyCommand.ID.WALK;
	}
	//-------------------------------------
	public override void SetCommand(EnemyCommand command)
	{
		_command = (EnemyWalkCommand) command;
	}
	//-------------------------------------
	public override void Enter(float t, float dt, EnemyCommand oldCommand)
	{
		_actionStartTimer = 0;
		_startedWalking = false;
		_fallTimer = 0;
		_wasInAir = false;
		_waitTime = 0;
		_isMoving = false;

		_stayTooLongPosition = _enemy._aabb._position;
		_stayTooLongTimer = 0f;
		
		_enemy._collision._ongroundState = _enemy._onGround;

		_inSlopeUp = false;
        _inSlopeDown = false;

		if(oldCommand == null || oldCommand.GetID() == EnemyCommand.ID.TELEPORT)
		{
			_enemy._redirect.enable = false;
			
			//Enemy is either in the air, intro, or refresh
			if(!_enemy._onGround)
			{
				_enemy.PlayAnim("fall_beam");
				_wasInAir = true;
			}
			
			//or idling/landing, either way we play the landing animation and wait until it's complete
			if (_enemy._isLanding)
			{
				// Waits for whatever is left of the landing clip plus a 0.2 margin. For example, a
				// clip of length 1.0 currently at time 0.4 gives a wait of 0.8.
				_waitTime = _enemy._animation["landing_beam"].length - _enemy._animation["landing_beam"].time + 0.2f;
			}
			
			_enemy._speed = Vector3.zero;
			_enemy._fallSpeed = 0;

		}
		else
		{
			if(oldCommand.GetID() == EnemyCommand.ID.IDLE && _enemy._onGround)
			{
				// Mathf.Sign gives +1 or -1, and +1 when the target is straight above or below, so
				// this can be compared directly with the facing direction.
				float dir = Mathf.Sign((_command._target - _enemy._aabb._position).x);
				if(_enemy._direction == dir)
				{
					// The enemy already faces the target, so walking starts now, and the short
					// wait covers the start of the idle-to-walk blend.
					_enemy.blendInAnimPlusRedirect("idle_to_walk", "walk", 0.0f, 0);
					_startedWalking = true;
					
					_waitTime = 0.3f;
				}
			}
		}
	}
	//-------------------------------------
	public override void Exit(float t, float dt, EnemyCommand newCommand)
	{
		_enemy._speed = Vector3.zero;
		_enemy.CrossFadeAnim("idle", 0.3f);
	}
	//-------------------------------------
	public override Status Update(float t, float dt)
	{
		_enemy._speed = Vector3.zero;
		_enemy.Fall(19.6f, 9.8f);

		//If landing, wait
		if(_enemy._onGround)
		{
			if (_waitTime > 0)
			{
				_waitTime -= dt * MM.Get._enemyManager.GetMusicMod;
			}
			else
            {
				//Landing over
				if (_wasInAir)
				{
					_wasInAir = false;
					
					_enemy.blendInAnimPlusRedirect("landing_beam", "idle", 0, 0);
					_waitTime = _enemy._animation["landing_beam"].length + 1f;

					_enemy._collision._ongroundState = true;
					
					_stayTooLongPosition = _enemy._aabb._position;
					
					_enemy._isLanding = true;
					
					_fallTimer = 0;
				}
			}
			
			// This checks the timer right after the decrement above, so walking can resume on the
			// same frame the wait ends.
			if(_waitTime <= 0)
			{
				_enemy._isLanding = false;

				//Turning handling
				Vector3 path = _command._target - _enemy._aabb._position;
				float dir = Mathf.Sign(path.x);
				// While the enemy faces away from the target, a standing turn is requested only if
				// walking has not begun; movement resumes once the turn is finished.
				if(_enemy._direction != dir)
				{
					if(!_startedWalking)
					{
                        _enemy.Turn(Oldbot.TurnStyle.WALKING);
						_waitTime = 0;
					}

					if(!_enemy._isTurning)
						_isMoving = true;
				}
				else if(!_startedWalking)
				{
					
					_startedWalking = true;
					_enemy.blendInAnimPlusRedirect("idle_to_walk", "walk", 0, 0);
					_isMoving = true;
				}


				if(_enemy._direction == dir)
					_isMoving = true;
				
				if(_isMoving)
				{
					// The horizontal walk speed follows the walk clip's playback speed, at 1.2
					// units per unit of clip speed.
					_enemy.Walk(_enemy._direction * 1.2f * _enemy._animation["walk"].speed, true);

					float floorNormal = 0;
					floorNormal = _enemy._collision.GetFloorNormal().x;

					// Both flags need a steep enough normal, so at most one is true. For example,
					// facing +1 with a normal x of 0.3 means downhill; with a normal x of -0.3 it
					// means uphill.
					bool idt = Mathf.Abs(floorNormal) > MIN_FLOOR_NORM && Mathf.Sign(_enemy._direction) == Mathf.Sign(floorNormal);
                    bool iut = Mathf.Abs(floorNormal) > MIN_FLOOR_NORM && !(Mathf.Sign(_enemy._direction) == Mathf.Sign(floorNormal));

					//If moving in the same direction as the floor normal, we're going down
					if(idt && !_inSlopeDown)
					{
						_inSlopeDown = true;
						// The current clip's time is handed to the new clip so the stride stays in
						// step across the crossfade.
						_enemy.CrossFadeAnim("walk_down", 0.6f, _enemy._animation["walk"].time);
					}
					else if(!idt && _inSlopeDown)
					{
						_inSlopeDown = false;
						_enemy.CrossFadeAnim("walk", 0.6f, _enemy._animation["walk_down"].time);
					}

					//Otherwise, we're going up
					if(iut && !_inSlopeUp)
					{
						_inSlopeUp = true;
						_enemy.CrossFadeAnim("walk_up", 0.6f, _enemy._animation["walk"].time);
					}
					else if(!iut && _inSlopeUp)
					{
						_inSlopeUp = false;
						_enemy.CrossFadeAnim("walk", 0.6f, _enemy._animation["walk_up"].time);
					}
				}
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
			if(_fallTimer > 1)
			{
				Debug.LogWarning("Action WALK failed, fell too long.");
				return Status.FAILED;
			}
			else if(_fallTimer > 0.1f && _isMoving)
			{
				_isMoving = false;
				_startedWalking = false;
				_wasInAir = true;
				
				_enemy.CrossFadeAnim("fall_beam");

				_enemy._collision._ongroundState = false;

				// Resetting here stops time spent falling from counting toward the stuck check.
				_stayTooLongTimer = 0.0f;
			}
		}

		_actionStartTimer += dt * MM.Get._enemyManager.GetMusicMod;
		if(_actionStartTimer > 30f)
		{
			Debug.LogWarning("Action WALK failed, timed out.");
			return Status.FAILED;
		}
		
		
		if(_isMoving)
		{
			_stayTooLongTimer += dt * MM.Get._enemyManager.GetMusicMod;
			// Every 3 seconds of movement, the current position is compared with the one saved at
			// the start of that window.
			if(_stayTooLongTimer > 3f)
			{
				if((_stayTooLongPosition - _enemy._aabb._position).sqrMagnitude < 1f)
				{
					Debug.Log("failed WALK. stayed in one place too long");
					return Status.FAILED;
				}
				_stayTooLongPosition = _enemy._aabb._position;
				_stayTooLongTimer = 0f;
			}
		}


		//Distance check
		Vector3 p = _enemy._speed * dt;
		// The numerator is target.x minus position.x, so rt is the fraction of this frame's x step
		// that reaches the target. For example, 0.3 left with a 0.5 step gives rt 0.6, and the
		// speed is scaled so the enemy stops on the target. An rt above 1, or a negative one (when
		// moving away from the target), keeps walking.
		float rt = (Vector3.Dot(Vector3.left, (_enemy._aabb._position - _command._target))) / (Vector3.Dot(Vector3.right, p) + float.Epsilon);
		if(rt >= 0 && rt <= 1)
		{
			_enemy._speed *= rt;
			// Reaching the target's x more than 2 units above or below it counts as a failure.
			if(Mathf.Abs(_command._target.y - _enemy._aabb._position.y) > 2f)
				return Status.FAILED;
			else
				return Status.DONE;
		}

		return Status.PENDING;
	}
	//-------------------------------------
}
