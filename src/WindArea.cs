/*
 * Pushes players inside an oriented box in a fixed direction each frame, with separate speeds for
 * crouching, standing on ground, and being in the air. Start builds the box from the transform,
 * with its axes flattened into the XY plane. Update moves each intersecting player's position
 * directly rather than changing its speed.
 */
using UnityEngine;
using System;

public class WindArea : MonoBehaviour 
{
	private BVOBB _obb;
	public float _angle = 90;
	public float _airSpeed = 3;
	public float _groundSpeed = 3;
	public float _crouchSpeed = 3;
	
	public void Start()
	{
		_obb = new BVOBB();
		_obb._position = transform.position;
		// The local scale serves as the box's half-size, matching the gizmo, which draws ±scale
		// from the centre.
		_obb._extents = transform.localScale;
		
		Vector3 right = transform.right;
		right.z = 0;
		right.Normalize();
		Vector3 up = transform.up;
		up.z = 0;
		up.Normalize();
		
		_obb.SetAxes(right, up);
	}
	public void Update() 
	{
		float dt = PidTimer._deltaTime;
		
		// _angle is measured clockwise from up, and 450 minus it gives the usual counter-clockwise
		// angle from X. For example, 90 gives 360°, direction (1,0), a push to the right; 0 gives
		// straight up.
		float a = (450-_angle) *Mathf.Deg2Rad;
		
		Vector3 v = Vector3.zero;
		v.x = Mathf.Cos(a);
		v.y = Mathf.Sin(a);
		
		foreach(PlayerBase pb in MM.Get._playerManager.GetPlayers())
		{
			if(pb._aabb.Intersects(_obb))
			{	
				float speed = 0.0f;
				
				// Crouching takes priority over the ground check.
				if(pb.IsCrouching())
				{
					speed = _crouchSpeed;
				}
				else if(pb.IsOnGround())
				{
					speed = _groundSpeed;
				}
				else
				{
					speed = _airSpeed;
				}
			
				pb._aabb._position += v*speed*dt;
			}
		}
		
		if(EditorInterface.Get._layerGameplay)
		{
			_obb.RenderWireframe(Color.green);
		}  
	}
	
    void OnDrawGizmos()
    {
		if(EditorInterface.Get._layerGameplay)
		{
			Vector3 right	= transform.right*transform.localScale.x;
			Vector3 up		= transform.up*transform.localScale.y;

			Gizmos.color = Color.green;

			Gizmos.DrawLine(transform.position + right + up, 	transform.position - right + up);
			Gizmos.DrawLine(transform.position + right - up, 	transform.position - right - up);
			Gizmos.DrawLine(transform.position - right - up, 	transform.position - right + up);
			Gizmos.DrawLine(transform.position + right - up, 	transform.position + right + up);

			Gizmos.color = Color.white;
		}
	}
}
