/*
 * Makes its collider absorb the gravity beam on every attach by always reporting devourBeam as
 * true.
 */
using UnityEngine;

public class GravityProof : CollisionBehavior {
	public override void OnAttachGravityBeam(RaycastHit hit, out bool devourBeam) {
		devourBeam = true;
	}
}
