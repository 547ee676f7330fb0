/*
 * Data for a shooting step: where to stand, bullet type, facing, look direction, shot count and
 * frequency. The first constructor defaults the frequency to 1.25, while the second takes it as an
 * argument; otherwise they set the same fields.
 */
using UnityEngine;

public class EnemyShootCommand : EnemyCommand 
{
	public enum LookDirection
	{
		/// <summary>
		/// Same values as the idle command's look directions: 1, 0 and -1.
		/// </summary>
		UP = 1,
		FRONT = 0,
		DOWN = -1
	}
	
	public Vector3 _position;
	public BulletBuilder.BulletType _bulletType;
	public float _direction;
	public LookDirection _lookDirection;
	public int _numberOfShots;
	public float _shootFrequency;
	
	public EnemyShootCommand(NavigationNode node, BulletBuilder.BulletType bulletType, float direction, LookDirection lookDirection, int numberOfShots)
	{
		_position = node.transform.position;
		_bulletType = bulletType;
		_direction = direction;
		_lookDirection = lookDirection;
		_numberOfShots = numberOfShots;
		_shootFrequency = 1.25f;
	}
	
	public EnemyShootCommand(NavigationNode node, BulletBuilder.BulletType bulletType, float direction, LookDirection lookDirection, int numberOfShots, float frequency)
	{
		_position = node.transform.position;
		_bulletType = bulletType;
		_direction = direction;
		_lookDirection = lookDirection;
		_numberOfShots = numberOfShots;
		_shootFrequency = frequency;
	}
	
	public override ID GetID()
	{
		return ID.SHOOT;
	}
}
