/*
 * Keeps a sitting enemy in place for the command's duration while blending the look up, front and
 * down clips through one weight. Positive weight shows up, negative shows down, and zero shows
 * front. If the command faces the other way, the enemy first finishes its current fade, turns with
 * the look reset to front, then fades to the commanded look. The duration only counts once the
 * enemy faces the right way, and it is extended by twice the fade time. Look sounds start when a
 * fade begins and stop when it completes. The looping sound is held on the enemy so Exit can
 * release it.
 */
using UnityEngine;

public class SlybotIdleAction : EnemyAction
{
	private Slybot _enemy;
	private EnemyIdleCommand _command;
	
	private float _time;
	private bool _hasTurned;
	
	private float _fadeTime;
	private float _animationWeightTime;
	private float _animationStartWeight;
	private float _animationTargetWeight;

	private AnimationState _animationLookUp;
	private AnimationState _animationLookFront;
	private AnimationState _animationLookDown;

	//-------------------------------------
	public SlybotIdleAction(Slybot enemy)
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
		_enemy._speed = Vector3.zero;
		_time = 0;
		_hasTurned = false;
		_enemy._collision._ongroundState = _enemy._onGround;

		_animationWeightTime = 0;
		_fadeTime = 0;
		_animationStartWeight = 0;

		if(oldCommand != null && oldCommand.GetID() == EnemyCommand.ID.IDLE)
		{
			EnemyIdleCommand idleCommand = oldCommand as EnemyIdleCommand;
			if(idleCommand._direction == _command._direction)
			{
				// The fade time is the distance between the two look weights. For example, going
				// from weight 1 to -1 gives 2, which Update spreads over 4 seconds.
				_fadeTime = Mathf.Abs((int) _command._lookDirection - (int) idleCommand._lookDirection);
				_animationTargetWeight = (int) _command._lookDirection;
			}
			else
			{
				// A change of facing first fades back to the front pose, which the turn in Update
				// waits for.
				_fadeTime = Mathf.Abs((0) - (int) idleCommand._lookDirection);
				_animationTargetWeight = 0;
			}
			
			_animationStartWeight = (int) idleCommand._lookDirection;
		}
		else
		{
			_fadeTime = 0f;
			// The first command, or one after a non-idle command, snaps straight to its pose with no
			// fade.
			_animationTargetWeight = _animationStartWeight = (int) _command._lookDirection;
			// Marking the fade as finished lets Update turn at once if needed.
			_animationWeightTime = 1f;
		}
		
		//Targetting
		_enemy._targetCollisionMin.x = -0.5f;
		_enemy._targetCollisionMin.y = 0.0f;
		
		_enemy._targetCollisionMax.x = 0.5f;
		_enemy._targetCollisionMax.y = 1.4f;
		
		
		//Animation
		_animationLookUp 	= _enemy._animation["look_up"];
		_animationLookFront 	= _enemy._animation["look_front"];
		_animationLookDown 	= _enemy._animation["look_down"];
		
		// All three look clips run together from time 0, so only their weights decide the pose.
		_animationLookUp.enabled 	= _animationLookFront.enabled 	= _animationLookDown.enabled 	= true;
		_animationLookUp.time 		= _animationLookFront.time 		= _animationLookDown.time 		= 0;

	}
	//-------------------------------------
	public override void Exit(float t, float dt, EnemyCommand newCommand)
	{
		//Release idle sound
		AudioObject.Release(ref _enemy._audioObjectLookLoop);

	}
	//-------------------------------------
	public override Status Update(float t, float dt)
	{
		if(_command._direction != _enemy._direction)
		{
			// Turning waits until the current fade is complete.
			if(!_hasTurned && _animationWeightTime >= 1)
			{
				_hasTurned = true;
				_enemy.Turn(Slybot.TurnStyle.SITTING);
				// With both weights at zero, the front pose is held during the turn.
				_animationTargetWeight = _animationStartWeight = 0;
				_animationWeightTime = 0;
				_fadeTime = 0;
				
			}
		}
		else
		{
			// Once the turn is over, a new fade starts from front toward the commanded look.
			if(_hasTurned && !_enemy._isTurning)
			{
				_hasTurned = false;

				_animationWeightTime = 0;
				_animationStartWeight = 0;
				_animationTargetWeight = (int) _command._lookDirection;
				_fadeTime = Mathf.Abs(_animationTargetWeight - _animationStartWeight);
				
				_animationLookUp.enabled 	= _animationLookFront.enabled 	= _animationLookDown.enabled 	= true;
				_animationLookUp.time 		= _animationLookFront.time 		= _animationLookDown.time 		= 0;
			}
			else
			{
				_time += dt;
				if(_time >= _command._duration + _fadeTime * 2)
				{
					return Status.DONE;
				}
			}
		}

		// The weights stay frozen while the enemy is turning.
		if(!_enemy._isTurning)
		{
			float previousWeightTime = _animationWeightTime;
			
			// Fade to target animation
			if(_fadeTime > 0)
				_animationWeightTime += dt / (_fadeTime * 2);
			else
				_animationWeightTime = 1f;
			
			// Smoothstep eases the blend in and out instead of moving at a constant rate.
			float weightTimeHermite = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_animationWeightTime));
			
			float weight = Mathf.Lerp(_animationStartWeight, _animationTargetWeight, weightTimeHermite);
			_animationLookUp.weight = Mathf.Clamp01(weight);
			_animationLookFront.weight = Mathf.Clamp01(1 - Mathf.Abs(weight));
			_animationLookDown.weight = Mathf.Clamp01(-weight);

			// A previous weight time of 0 marks the first frame of a fade.
			if(previousWeightTime == 0)
			{
				MM.Get._audioManager.PlaySound(_enemy._audioLookStart, false, _enemy._graphics.position);
				_enemy._audioObjectLookLoop = MM.Get._audioManager.PlaySound(_enemy._audioLookLoop, true, _enemy._graphics.position);
			}
			// This fires only on the frame the fade crosses completion.
			if (previousWeightTime < 1 && _animationWeightTime >= 1)
			{
				AudioObject.Release(ref _enemy._audioObjectLookLoop);
				MM.Get._audioManager.PlaySound(_enemy._audioLookStop, false, _enemy._graphics.position);
			}
		}

		return Status.PENDING;
	}
	//-------------------------------------
}
