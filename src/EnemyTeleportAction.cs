/*
 * Instantly moves an enemy to a command's target: Enter stops it and hides its light cone, the
 * first Update places it and returns DONE, and Exit shows the cone again.
 */
using UnityEngine;

public class EnemyTeleportAction : EnemyAction 
{
	private IntelligentEnemy 		_enemy;
	private EnemyTeleportCommand	_command;

	public EnemyTeleportAction(IntelligentEnemy enemy)
	{
		_enemy = enemy;
	}

	public override EnemyCommand.ID GetCommandID()
	{
		return EnemyCommand.ID.TELEPORT;
	}

	public override void SetCommand(EnemyCommand command)
	{
		_command = (EnemyTeleportCommand)command;
	}

	public override void Enter(float time, float deltaTime, EnemyCommand oldCommand)
	{
		// Clears ground state, animation, redirect and speed so nothing carries over through the
		// jump in position.
		_enemy._collision._ongroundState = false;
		_enemy.animation.Stop();
        _enemy._redirect.enable = false;
        _enemy._speed = Vector3.zero;
		_enemy.SetLightConeActive( false );
	}

	public override void Exit(float t, float dt, EnemyCommand newCommand)
	{
		_enemy.SetLightConeActive( true );		
	}

	public override Status Update(float t, float dt)
	{
		// The position is set directly, with no travel, and the facing is applied without the
		// usual turn.
		_enemy._aabb._position = _command._target;
		
        _enemy.SetDirectionImmediately( _command._direction);
        return Status.DONE;
	}
}
