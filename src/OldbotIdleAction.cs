using UnityEngine;

/// <summary>
/// Idle behaviour for Oldbot: lands if needed, turns to the commanded direction, then blends into a
/// look pose for the command's duration before blending back to idle.
/// </summary>
public class OldbotIdleAction : EnemyAction
{

	private Oldbot _enemy;
	private EnemyIdleCommand _command;

	private float _waitTime;
	private float _time;
	private bool _inAir;
	private bool _isIdling;
	private bool _hasTurned;
	
	private bool _bice;
	private bool _isExiting;

	//-------------------------------------
	public OldbotIdleAction(Oldbot enemy)
	{
		_enemy = enemy;
	}
	//-------------------------------------
	public override EnemyCommand.ID GetCommandID()
	{
		return EnemyCommand.ID.IDLE;
	}
	//-------------------------------------
	public override void SetCommand(EnemyCommand command)
	{
		_command = (EnemyIdleCommand) command;
	}
	//-------------------------------------
	public override void Enter(float t, float dt, EnemyCommand oldCommand)
	{
		_waitTime = 0;
		_time = 0;
		_inAir = false;
		_isIdling = false;
		_hasTurned = false;
		_bice = false;
		_isExiting = false;

		_enemy._collision._ongroundState = _enemy._onGround;
		
		if(oldCommand == null)
		{
			if(!_enemy._onGround)
			{
				_enemy.PlayAnim("fall_beam");
				_inAir = true;
			}
		}
		else
		{
			// Chaining from an idle facing the same way skips the turn and goes straight into the
			// look phase with no wait.
			if(oldCommand.GetID() == EnemyCommand.ID.IDLE && ((EnemyIdleCommand) oldCommand)._direction == _command._direction)
			{
				_isIdling = true;
			}
			else if(oldCommand.GetID() == EnemyCommand.ID.WALK)
			{
				_waitTime = 0;
			}
		}

	}
	//-------------------------------------
	public override void Exit(float t, float dt, EnemyCommand newCommand)
	{
		if(newCommand == null)
			_enemy.CrossFadeAnim("idle");
	}
	//-------------------------------------
	public override Status Update(float t, float dt)
	{
		_enemy._speed = Vector3.zero;
		// Gravity is applied every frame even when idle, so a robot spawned in the air falls and
		// then lands.
		_enemy.Fall(19.6f, 9.8f);

		//If landing, the idle animation starts playing after landing animation
		//then we wait until landing animation is complete before turning the enemy
		if(_enemy._onGround)
		{
			if(_inAir)
			{
				_inAir = false;
				_enemy.blendInAnimPlusRedirect("landing_beam", "idle", 0.2f, 0);
				// Turning waits for the landing clip to end; the 0.1 second trim lets the turn
				// start just before the clip finishes.
				_waitTime = _enemy._animation["landing_beam"].length - 0.1f;
				_enemy._collision._ongroundState = true;
				
				_enemy._isLanding = true;
			}
			else if(_isExiting)
			{
				// Waits are scaled by the music modifier, so all timings follow the tempo rather
				// than real seconds.
				_waitTime -= dt * MM.Get._enemyManager.GetMusicMod;
				if(_waitTime <= 0)
					return Status.DONE;
			}
			else if(_isIdling)
			{
				//If idling, we don't wait, we start all animations right away
				_waitTime -= dt * MM.Get._enemyManager.GetMusicMod;
				if(_waitTime <= 0)
				{
					if (!_bice)
					{
						_enemy.PlayBendSound();
						_bice = true;
						
						if (_command._lookDirection == EnemyIdleCommand.LookDirection.UP)
						{
							_enemy.CrossFadeAnim("look_up", 2f);
						}
                        if (_command._lookDirection == EnemyIdleCommand.LookDirection.FRONT)
                        {
							_enemy.CrossFadeAnim("look_front", 2f);
						}
						if (_command._lookDirection == EnemyIdleCommand.LookDirection.DOWN)
						{
							_enemy.CrossFadeAnim("look_down", 2f);
						}
					
					}

					_time += dt * MM.Get._enemyManager.GetMusicMod;
					// The extra 2 seconds matches the 2 second crossfade into the look pose, so
					// the pose is held for the full duration after it settles.
					if(_time >= _command._duration + 2f)
					{
						//Time's up, check if a new command is the next command
						EnemyCommand nextCommand = _enemy._commandState.GetNextCommand();
						// A following idle facing the same way continues the look pose, so the
						// exit blend and stretch sound are skipped.
						if(nextCommand != null && nextCommand.GetID() == EnemyCommand.ID.IDLE && ((EnemyIdleCommand) nextCommand)._direction == _command._direction)
						{
							return Status.DONE;
						}

						//No new command or new command different from current, play animations before exiting
						_enemy.PlayStretchSound();
						
						_isExiting = true;
						_enemy.blendInAnimPlusRedirect("look_to_idle", "idle", _enemy._animation["look_to_idle"].length, 0);
						_waitTime = _enemy._animation["look_to_idle"].length + 0.2f;
					}
				}
			}
			else
			{
				//If not landing, the idle animation starts playing right away
				//so we don't wait before turning the enemy
				_waitTime -= dt * MM.Get._enemyManager.GetMusicMod;
				if(_waitTime <= 0)
				{
					_enemy._isLanding = false;
					if(_command._direction != _enemy._direction)
					{
						// The turn is issued only once; without the flag it would restart every
						// frame until the direction flips.
						if(!_hasTurned)
						{
							_hasTurned = true;
							_enemy.Turn(Oldbot.TurnStyle.STANDING);
						}
					}
					else
					{
						//We're facing the right direction, starts idling
						
						_enemy.blendInAnimPlusRedirect("idle_to_look", "look_front", 0.5f, 0);
						// Wait covers the idle_to_look clip plus the 0.5 second blend and a 0.2
						// second margin before the look countdown starts.
						_waitTime = _enemy._animation["idle_to_look"].length + 0.5f + 0.2f; 
						_isIdling = true;
					}
				}
			}
		}

		return Status.PENDING;
	}
	//-------------------------------------
}
