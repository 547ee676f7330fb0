/*
 * Holds one node of a rail network and picks the connected node that best matches an input
 * direction.
 */
using System;
using UnityEngine;

public class RailPoint : PidBehaviour {

	public RailPoint[] _connectedPoints;

	public Vector3 Position {
		get { return transform.position; }
	}


	public RailPoint GetPointAtAngle(Vector2 angle)
	{
		// Starts with this point as the answer, so with no allowed connected point the caller
		// stays here.
		RailPoint _nextPoint = this;
		float smallestAngle = float.PositiveInfinity;
		for(int i = 0; i < _connectedPoints.Length; i++)
		{
			Vector3 _direction = Vector3.Normalize(_connectedPoints[i].Position - Position);
			float _angleDiff = Vector3.Angle(_direction, angle);

			if(_angleDiff < smallestAngle && CheckDiff(angle, _direction))
			{
				_nextPoint = _connectedPoints[i];
				smallestAngle = _angleDiff;
			}
		}
		return _nextPoint;
	}

	private bool CheckDiff(Vector2 angle, Vector3 dir)
	{
		// Rejects exact perpendiculars: input (1, 0) never picks a point straight above or below,
		// nor does vertical input pick one level with it.
		bool ret = true;
		if(angle.y == 0.0f && dir.x == 0.0f)
		{
			ret = false;
		}
		else if(angle.x == 0.0f && dir.y == 0.0f)
		{
			ret = false;
		}
		return ret;
	}

	public override void Update()
	{
		if(EditorInterface.Get._layerNavigation)
		{
			for (int i = 0; i < _connectedPoints.Length; i++)
			{
			}
		}
	}

	public void OnDrawGizmos()
	{
		if(EditorInterface.Get._layerNavigation)
		{
			for (int i = 0; i < _connectedPoints.Length; i++)
			{
			}
		}
	}
}
