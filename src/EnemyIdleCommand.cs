/*
 * Data for an idle step: the node's position, the facing direction, the look direction and how
 * long to idle.
 */
using UnityEngine;

public class EnemyIdleCommand : EnemyCommand 
{
	public enum LookDirection
	{
		/// <summary>
		/// Values 1, 0 and -1 mirror the signs used for look direction.
		/// </summary>
		UP = 1,
		FRONT = 0,
		DOWN = -1
	}

	public Vector3 _position;
	public float _duration;
	public LookDirection _lookDirection;
	public float _direction;
	
	public EnemyIdleCommand(NavigationNode node, float direction, LookDirection lookDirection, float duration)
	{
		_position = node.transform.position;
		_direction = direction;
		_lookDirection = lookDirection;
		_duration = duration;
	}

	public override ID GetID()
	{
		return ID.IDLE;
	}
}
