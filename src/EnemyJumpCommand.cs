/*
 * Jump data: the node positions to jump between and an optional launch angle.
 */
using UnityEngine;

public class EnemyJumpCommand : EnemyCommand
{
	public Vector3 _target;
	public Vector3 _start;
	public float _overrideAngle;
	
	public EnemyJumpCommand(NavigationNode from, NavigationNode to)
	{
		_target = to.transform.position;
		_start = from.transform.position;
		// -1 means EnemyJumpAction picks the angle from the slope.
		_overrideAngle = -1;
	}

	public override ID GetID()
	{
		return ID.JUMP;
	}
}
