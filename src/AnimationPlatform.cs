/*
 * Tracks how an animated platform moved in each frame so that attached objects can follow it. Each
 * LateUpdate pins the local position back to its starting value. It then samples the world
 * position and a z-only rotation, and stores the change since the previous frame. GetDeltaMovement
 * adds that translation to the shift a point gets from rotating its offset around the platform.
 */
using UnityEngine;

public class AnimationPlatform : DynamicPlatform
{
	CollisionBehavior _collision;
	Vector3 _deltaPos = Vector3.zero;
	Quaternion _deltaRot;

	Vector3 _originalPosition = Vector3.zero;

	public override void Start()
	{
		base.Start();
		_collision = GetComponent<CollisionBehavior>();
		_collision.RegisterListner(this);
		_collision._categoryFlag = CollisionBehavior.Category.attach;

		_position = transform.position;
		_rotation = transform.rotation;
		_originalPosition = transform.localPosition;
		
	}

	public override void LateUpdate()
	{
		base.LateUpdate();

		// Resetting the local position undoes any local offset, so the world position changes only
		// through the parent's motion.
		transform.localPosition = _originalPosition;

		Vector3 newPosition = transform.position;
		Quaternion newRotation = transform.rotation;

		Vector3 euler = newRotation.eulerAngles;
		// Zeroing x and y keeps only rotation about z in the stored rotation and its delta.
		euler.x = 0.0f;
		euler.y = 0.0f;
		newRotation.eulerAngles = euler;

		_deltaPos = newPosition - _position;
		_deltaRot = Quaternion.Inverse(_rotation) * newRotation;

		_position = newPosition;
		_rotation = newRotation;

	}

	public override float GetDotLimit()
	{
		return -1.0f;
	}

	public override Vector3 GetDeltaMovement(Vector3 point)
	{
		Vector3 pointDisplacement = point - transform.position; 
		Vector3 newPdisp =  GetDeltaRotation(point) * pointDisplacement;

		return _deltaPos + (newPdisp-pointDisplacement);
	}

	public override Quaternion GetDeltaRotation(Vector3 point)
	{
		return _deltaRot;
	}
}
