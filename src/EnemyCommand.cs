/*
 * Base command; subclasses override GetID, which here returns NONE.
 */
using UnityEngine;

public class EnemyCommand 
{
	public enum ID
	{
		NONE,
		WALK,
		JUMP,
		IDLE,
		TELEPORT,
		SHOOT
	}

	public EnemyCommand()
	{
	}
	
	public virtual ID GetID()
	{
		return ID.NONE;
	}
}
