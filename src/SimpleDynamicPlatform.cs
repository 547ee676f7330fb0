/*
 * Turns whatever moves this object into platform deltas: each LateUpdate compares the transform
 * with the pose stored last frame and publishes the difference, optionally dropping x and y
 * rotation so only the z turn counts.
 */
using UnityEngine;

public class SimpleDynamicPlatform : DynamicPlatform {

	public bool	_computeDeltaPosition = true;
	public bool	_computeDeltaRotation = true;
	public bool _contrainRotationToZ = true;
	
	public override void Start() 
	{
		base.Start();
		GetComponent<CollisionBehavior>().RegisterListner(
		this, 
		CollisionBehavior.Category.attach);
	}


	public override void LateUpdate()
	{
		base.LateUpdate();

		if(_computeDeltaPosition)
		{
			Vector3 pos = transform.position;
			_deltaPosition = pos - _position;
			_position = pos;
		}

		if(_computeDeltaRotation)
		{
			Quaternion rot = transform.rotation;
			if(_contrainRotationToZ) {
				Vector3 euler = rot.eulerAngles;
				euler.x = euler.y = 0;
				rot.eulerAngles = euler;
			}
			_deltaRotation = Quaternion.Inverse( _rotation ) * rot;
			_rotation = rot;
		}
	}

}
