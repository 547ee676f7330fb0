/*
 * Drives a Boxbot toward a walk command's target along x. It turns to face the target first, then
 * walks at a fixed speed while gravity applies every frame. It reports DONE once this frame's step
 * would reach the target's x. It reports FAILED on a long fall, an overall timeout, staying near
 * one spot too long, or arriving more than 2 units off the target's height. All timers advance by
 * dt scaled by the enemy manager's GetMusicMod factor.
 */
using UnityEngine;

public class BoxbotWalkAction : EnemyAction 
{
	/// <summary>
	/// Checkpoint state for the stuck test: the position sampled at the last 5-second check and the
	/// scaled time since then.
	/// </summary>
	private Boxbot	_enemy;
	private EnemyWalkCommand	_command;
    private float				_actionStartTimer;
	private bool				_startedWalking;
	private float				_fallTimer;
	private bool				_isMoving;
	/// <summary>
	/// Counts scaled time since the last stuck check; reset together with _stayTooLongPosition.
	/// </summary>
	private float				_stayTooLongTimer;
	private Vector3				_stayTooLongPosition;

	public BoxbotWalkAction(Boxbot enemy)
	{
		_enemy = enemy;
	}

	public override EnemyCommand.ID GetCommandID()
	{
		return EnemyCommand.ID.WALK;
	}

	public override void SetCommand(EnemyCommand command)
	{
		_command = (EnemyWalkCommand)command;
	}

	public override void Enter(float t, float dt, EnemyCommand oldCommand)
	{
        _actionStartTimer 		= 0.0f;
		_startedWalking 		= false;
		_fallTimer				= 0.0f;
		_isMoving				= false;
		
		// The stuck test measures distance from where the action begins.
		_stayTooLongPosition	= _enemy._aabb._position;
		_stayTooLongTimer		= 0.0f;
		
		// Starts the collision's ground state from the enemy's current grounded flag.
		_enemy._collision._ongroundState = _enemy._onGround;
		
		
		// With no previous command, or right after a teleport, leftover motion is cleared so the
		// walk starts from rest.
		if ( oldCommand == null || oldCommand.GetID() == EnemyCommand.ID.TELEPORT )
		{
			_enemy._redirect.enable = false;
			_enemy._speed = Vector3.zero;
			_enemy._fallSpeed = 0.0f;
		}
		else if( oldCommand.GetID() == EnemyCommand.ID.WALK )
		{	 
			
		}
	}

	public override void Exit( float t, float dt, EnemyCommand newCommand )
	{
	}

	public override EnemyAction.Status Update( float t, float dt )
	{
        // Horizontal speed is rebuilt from zero each frame, so the enemy only moves when Walk runs
        // below.
        _enemy._speed = Vector3.zero;
        _enemy.Fall( 9.8f * 2.0f, 9.8f );
		
		if ( _enemy._onGround )
		{
			_enemy._isLanding = false;
			
            // Mathf.Sign returns 1 for zero, so a target straight above or below counts as being
            // to the right.
            Vector3 direction = _command._target - _enemy._aabb._position;
            float directionSign = Mathf.Sign( direction.x );
            if (_enemy._direction != directionSign)
            {
                if ( !_enemy._isTurning )
                    _enemy.Turn( );
			}
			else if ( !_startedWalking )
			{
				// The walk animation starts once, on the first grounded frame where facing
				// matches, with a 0.3 crossfade unless it is already playing.
				_startedWalking = true;
				_isMoving = true;
                if (!_enemy._animation.IsPlaying("_walk"))
                {
                    _enemy.CrossFadeAnim("_walk", 0.3f);
                }
            }
			
			if ( _enemy._direction == directionSign )
			{
				_isMoving = true;
			}
			
            // _isMoving is never cleared in Update, so once set the enemy keeps walking even
            // during later turns.
            if ( _isMoving )
            {
                if (_enemy._hurtWeight <= 0.0f)
                {
                    // Walking uses a narrower 1.4-wide, 1.2-tall collision box; no step is taken
                    // while _hurtWeight is positive.
                    _enemy._targetCollisionMin.x = -0.7f; _enemy._targetCollisionMin.y = 0.0f;
                    _enemy._targetCollisionMax.x = 0.7f; _enemy._targetCollisionMax.y = 1.2f;
                    _enemy.Walk(_enemy._direction * 1.6f, true);
                }
            }
		}
        
		if ( !_enemy._onGround )
		{
			_fallTimer += dt * MM.Get._enemyManager.GetMusicMod;
			// More than 5 scaled seconds without ground fails the action; any grounded frame
			// resets the count.
			if ( _fallTimer > 5.0f)
			{
				Debug.LogWarning("Action WALK failed, fell too long.");
				return EnemyAction.Status.FAILED;
			}
		}
		else
		{
			_fallTimer = 0.0f;
		}
		
		_actionStartTimer += dt * MM.Get._enemyManager.GetMusicMod;
		if(_actionStartTimer > 30.0f)
		{
			Debug.LogWarning("Action WALK failed, timed out.");
			return EnemyAction.Status.FAILED;
		}
		
		if ( _isMoving )
		{
			_stayTooLongTimer += dt * MM.Get._enemyManager.GetMusicMod;
			
			// Every 5 scaled seconds of moving, the enemy must have moved at least 1 unit (squared
			// distance 1) from the last checkpoint, or the action fails.
			if ( _stayTooLongTimer > 5.0f )
			{
				if ( ( _stayTooLongPosition - _enemy._aabb._position).sqrMagnitude < 1.0f )
				{
					Debug.LogWarning("failed WALK. stayed in one place too long");
					return EnemyAction.Status.FAILED;
				}
				else
				{
					_stayTooLongPosition = _enemy._aabb._position;
					_stayTooLongTimer = 0.0f;
				}
			}
		}

        // Works out what fraction of this frame's step d reaches the target's x: (target.x -
        // pos.x) / d.x. float.Epsilon keeps the division defined when d.x is 0. Example: target
        // 0.5 ahead, speed 1.6, dt 0.5, so d.x is 0.8 and the fraction is 0.625. Speed is scaled
        // to 1.0, which lands exactly on the target.
        Vector3 d = _enemy._speed * dt;

        float intersection = Vector3.Dot(Vector3.left, _enemy._aabb._position - _command._target) / (
		                                         Vector3.Dot(Vector3.right, d)
		                                         + float.Epsilon);
        if (intersection >= 0.0f && intersection <= 1.0f)
        {
            _enemy._speed *= intersection;
			
			// Reaching the target's x more than 2 units above or below it means the wrong ledge
			// was reached.
			if ( Mathf.Abs( _command._target.y -_enemy._aabb._position.y ) > 2.0f )
			{
				return EnemyAction.Status.FAILED;
			}	
			
			return EnemyAction.Status.DONE;
        }
		
		return EnemyAction.Status.PENDING;
	}
}
