/*
 * Abstract base for per-command enemy behaviours: Enter, repeated Update returning a Status, then
 * Exit; SetCommand defaults to nothing.
 */
using UnityEngine;

public abstract class EnemyAction 
{
	public enum Status
	{
		PENDING,
		DONE,
		FAILED
	}

	public abstract void Enter(float t, float dt, EnemyCommand oldCommand);
	public abstract void Exit(float t, float dt, EnemyCommand newCommand);
	public abstract Status Update(float t, float dt);
	public abstract EnemyCommand.ID GetCommandID();

	public virtual void SetCommand(EnemyCommand command)
	{
	}
}
