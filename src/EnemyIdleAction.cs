/*
 * Idle action: keeps the enemy still under gravity for the command's duration, then reports DONE.
 */
using UnityEngine;

public class EnemyIdleAction : EnemyAction 
{
	private IntelligentEnemy _enemy;
	private float _time;

	public EnemyIdleAction(IntelligentEnemy enemy)
	{
		_enemy = enemy;
	}

	public override EnemyCommand.ID GetCommandID()
	{
		return EnemyCommand.ID.IDLE;
	}

	public override void SetCommand(EnemyCommand command)
	{
		var c = (EnemyIdleCommand)command;
		// SetCommand must run before Update, because it loads the countdown; a duration of zero or
		// less finishes on the first Update.
		_time = c._duration;
	}

	public override void Enter(float t, float dt, EnemyCommand oldCommand)
	{
		_enemy.animation.CrossFade("idle");
	}

	public override void Exit(float t, float dt, EnemyCommand newCommand)
	{
	}

	public override Status Update(float t, float dt)
	{
        _enemy._speed = Vector3.zero;
        // Zero horizontal speed with gravity still applied, using the same values as 9.8 * 2 and
        // 9.8 elsewhere.
        _enemy.Fall(19.6f, 9.8f);

		_time -= dt;
		if(_time <= 0)
			return Status.DONE;
		return Status.PENDING;
		
	}
}
