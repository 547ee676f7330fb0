/*
 * Adds a sideways sine wobble to the base straight flight, perpendicular to the direction in the
 * XY plane, with phase advancing at _speed times _floatSpeed and size set by _scale times
 * _floatScale.
 */
using UnityEngine;

public class BulletFloating : BulletBase {
	public float _floatSpeed = 1.25f;
	public float _floatScale = 0.7f;
	
	private float _floatCycle;
	
	public override void Initialize (Vector3 direction)
	{
		base.Initialize (direction);
		
		_floatCycle = 0;
	}
	
	protected override void Move (float dt)
	{
		base.Move (dt);
		
		_floatCycle += _speed * _floatSpeed * dt;
		
		Vector3 delta = Vector3.Cross(_direction, Vector3.forward) * Mathf.Sin(_floatCycle) * _scale * _floatScale;
		transform.position += delta * dt;
	}
}
