/*
 * Walk data: the positions of the node to leave and the node to reach.
 */
using UnityEngine;

public class EnemyWalkCommand : EnemyCommand 
{
	public Vector3 _target;
	public Vector3 _start;
	
	public EnemyWalkCommand(NavigationNode from, NavigationNode to)
	{
        _start = from.transform.position;
        _target = to.transform.position;
    }

	public override ID GetID()
	{
		return ID.WALK;
	}
}
