/*
 * A platform whose rotation is driven from outside. Each LateUpdate it measures how far its
 * transform moved and how much its chosen axis turned within the XY plane, and reports those as
 * the frame's delta to riders.
 */
using UnityEngine;

public class FreeRotationPlatform : DynamicPlatform {
	
	public enum Direction {
		X_Axis,
		Y_Axis,
		Z_Axis
	};

	public Direction _direction;
	
	private CollisionBehavior _collision;

	public override void Start ()
	{
		base.Start ();
		_collision = GetComponent<CollisionBehavior>();
		_collision.RegisterListner(this);
		_collision._categoryFlag = CollisionBehavior.Category.attach;
	}

	/// <summary>
	/// Reduces the platform's orientation to a turn about Z by flattening the chosen local axis
	/// onto XY and taking its angle. Example: an axis along (0,1,0) gives 90°. An axis parallel to
	/// Z flattens to zero and gives 0°.
	/// </summary>
	protected Quaternion Bice(Quaternion q) {
		var dir = Vector3.zero;

		if(Direction.X_Axis == _direction) {
			dir = transform.right;
		}
		if(Direction.Y_Axis == _direction) {
			dir = transform.up;
		}
		if(Direction.Z_Axis == _direction) {
			dir = transform.forward;
		}

		dir.z = 0.0f;
		dir.Normalize();
		
		float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		
		return Quaternion.AngleAxis(angle, Vector3.forward);
	}

	public override void LateUpdate() {
		base.LateUpdate();
		_deltaPosition = transform.position - _position;
		_position = transform.position;

		// Change since last frame, from the stored previous flat rotation to the current one.
		_deltaRotation = Quaternion.Inverse(_rotation) * Bice(transform.rotation);
		_rotation = Bice(transform.rotation);
	}
	
	/// <summary>
	/// Unlike the base, the offset is measured from the transform and no parent motion is added.
	/// </summary>
	public override Vector3 GetDeltaMovement(Vector3 point) {
		Vector3 globalOffset = point - transform.position;
		
		Vector3 rotOffset = GetDeltaRotation(point) * globalOffset;
		
		return _deltaPosition + (rotOffset - globalOffset);
	}
	
	public override Quaternion GetDeltaRotation(Vector3 point) {
		return _deltaRotation;
	}
}
