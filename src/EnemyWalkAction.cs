/*
 * Walks an IntelligentEnemy horizontally to a walk command's target. Each grounded frame it faces
 * the target, waits for the mesh to finish turning, then walks at a speed tied to the walk
 * animation's playback speed. It fails on a horizontal collision or after more than 1 second of
 * falling. It finishes, or fails on a large height gap, by the same fraction-of-step test as the
 * Boxbot walk.
 */
using UnityEngine;
#pragma warning disable

public class EnemyWalkAction : EnemyAction 
{
	private IntelligentEnemy	_enemy;
	private EnemyWalkCommand	_command;

	private float 				_fallTimer;
	private bool				_startedWalking;
	
	public EnemyWalkAction(IntelligentEnemy enemy)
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
		_startedWalking = false;
		_enemy.animation.Play("idle");
		_enemy._speed = Vector3.zero;
        // Turning speed is set here for the duration of the walk.
        _enemy._rotationSpeed = 5.0f;
		    
		_enemy._fallSpeed = 0.0f;
		_fallTimer = 0;
    }

	public override void Exit(float t, float dt, EnemyCommand newCommand)
	{
        // Only when no command follows does the enemy stop and blend back to idle.
        if (newCommand == null)
        {
            _enemy._speed = Vector3.zero;
            _enemy.animation.CrossFade("idle");
        }
	}

	public override Status Update(float t, float dt)
	{
        _enemy._speed = Vector3.zero;
        _enemy.Fall(19.6f, 9.8f);

        if (_enemy._onGround)
		{
			Vector3 d = (_command._target - _enemy._aabb._position);
			// Facing is re-aimed at the target every grounded frame, so overshooting makes the
			// enemy turn back.
			_enemy._direction = Mathf.Sign(d.x);
            if (Mathf.Abs(_enemy._direction - _enemy._directionMesh) > 0.01f)
            {

            }
            else
            {
                 if (!_startedWalking) {
					_startedWalking = true;
					_enemy.animation.CrossFade("walk");
				}
	
				 // Ground speed scales with the walk clip's playback speed: at speed 1 the enemy
				 // moves 5.0478 units per second.
				 _enemy.Walk( _enemy._direction * 5.0478f * _enemy.animation["walk"].speed);
            }
			
			// Any horizontal collision while grounded ends the walk as failed.
			if(_enemy._collision.GetHorizontalCollision() != 0.0f)
			{
				return EnemyAction.Status.FAILED;
			}
		}
        
		if (_enemy._onGround)
		{
			_fallTimer = 0;
		}
		else
		{
			_fallTimer += dt;
			// Unlike the Boxbot walk, the fall timer uses raw dt and a 1-second limit.
			if(_fallTimer > 1)
			{
				return Status.FAILED;
			}
		}
		
		
		Vector3 d2 = _enemy._speed * dt;

        // (target.x - pos.x) / d.x is the fraction of this frame's step needed to reach the
        // target's x; a value in 0–1 means arrival this frame.
        float intersection = Vector3.Dot(Vector3.left, _enemy._aabb._position - _command._target) / (
		                                         Vector3.Dot(Vector3.right, d2) 
		                                         + float.Epsilon);
        if (intersection >= 0.0f && intersection <= 1.0f)
        {
            _enemy._speed *= intersection;
			
			if(Mathf.Abs(_command._target.y -_enemy._aabb._position.y) > 2.0f)
			{
				return EnemyAction.Status.FAILED;
			}

			return EnemyAction.Status.DONE;

        }
		
		return EnemyAction.Status.PENDING;
	}
}
