/*
 * Teleport data: the source and destination node positions and the facing to take on arrival.
 */
using UnityEngine;

public class EnemyTeleportCommand : EnemyCommand 
{
    public Vector3 _target;
    public Vector3 _start;
	public float _direction;

	public EnemyTeleportCommand(NavigationNode from, NavigationNode to, float direction)
	{
		_start = from.transform.position;
		_target = to.transform.position;
		_direction = direction;
    }

	public override ID GetID()
	{
		return ID.TELEPORT;
	}
}
