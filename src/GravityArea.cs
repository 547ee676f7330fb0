/*
 * A box region that overrides player movement constants while a player overlaps it. Start builds
 * an oriented box from position and scale, with its axes flattened into the XY plane. Each frame,
 * every player whose AABB intersects the box gets the jump, gravity, friction, fall speed, hold
 * time and grape modifiers copied onto it. This class only writes those values; it never restores
 * them.
 */
using UnityEngine;

public class GravityArea : MonoBehaviour {
	private BVOBB _obb;
	
	public float _JumpSpeed = 7;
	public float _Gravity = 10;
	public float _Gravity2 = 1.5f;
	public float _AirFriction = 1.25f;
	public float _MaxFallSpeed = 7;
	public float _PlayerJumpBtnHoldTime = .8f;
	public float _grapeSpeedMod = 1;
	public float _grapeGravityMod = 1;
	
	public void Start () {
		_obb = new BVOBB();
		_obb._position = transform.position;
		// Scale serves as half-extents, matching the gizmo, which draws edges at plus and minus
		// scale.
		_obb._extents = transform.localScale;
		
		Vector3 xAxis = transform.right;
		Vector3 yAxis = transform.up;
		// The axes are projected onto XY and renormalized, so any tilt toward depth is ignored.
		xAxis.z = 0;
		xAxis.Normalize();
		
		yAxis.z = 0;
		yAxis.Normalize();
		_obb.SetAxes(xAxis, yAxis);
	}
	
	public void Update () {
		foreach(PlayerBase player in MM.Get._playerManager.GetPlayers()) {
			if(player._aabb.Intersects(_obb)) {
				player.INTERNAL_JUMP_SPEED = _JumpSpeed;
				player.INTERNAL_GRAVITY = _Gravity;
				player.INTERNAL_GRAVITY_2 = _Gravity2;
				player.INTERNAL_AIR_FRICTION = _AirFriction;
				player.INTERNAL_MAX_FALL_SPEED = _MaxFallSpeed;
				player.INTERNAL_PLAYER_JUMP_BTN_HOLD_TIME = _PlayerJumpBtnHoldTime;
				player._grapeGravityMod = _grapeGravityMod;
				player._grapeSpeedMod = _grapeSpeedMod;
			}
		}

		// In play, the box outline is drawn only while the gameplay layer is on.
		if(EditorInterface.Get._layerGameplay) {
			_obb.RenderWireframe(Color.green);		
		}
	}
	
	private void OnDrawGizmos() {
		if(!EditorInterface.Get._layerGameplay) {
			return;
		}
		
		Vector3 right = transform.right * transform.localScale.x;
		Vector3 up = transform.up * transform.localScale.y;
		
		Gizmos.color = Color.green;
		// These four lines form the rectangle's top, bottom, left and right edges.
		Gizmos.DrawLine(transform.position + right + up, transform.position - right + up);
		Gizmos.DrawLine(transform.position + right - up, transform.position - right - up);
		Gizmos.DrawLine(transform.position - right - up, transform.position - right + up);
		Gizmos.DrawLine(transform.position + right - up, transform.position + right + up);
		Gizmos.color = Color.white;
	}
}
