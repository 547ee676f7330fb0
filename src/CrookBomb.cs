/*
 * A bomb that pulses in size and ignores touches for its first second. After that it explodes on
 * touching a Crook, any bullet, or a player when _explodeOnImpactWithPlayer is set.
 */
using UnityEngine;

public class CrookBomb : Bomb {

private float _hurtSelf = 1.0f;

public override void Start() {
	base.Start();
	_aabb._extents = Vector3.one * 0.5f;
}

protected override float GetWobbleScale() {
	// Sin is clamped to 0..1, so the scale rises to 1.25 and back over the first half of each unit
	// of _time and stays at 1 for the second half.
	float interpPoint = Mathf.Clamp01(Mathf.Sin(_time * Mathf.PI * 2));
	return Mathf.Lerp(1.0f, 1.25f, interpPoint);
}

public override void Update() {
	base.Update();
	
	_hurtSelf = Mathf.Max(_hurtSelf - PidTimer._deltaTime, 0.0f);
}

public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
	if (_hurtSelf > 0.0f) {
		return;
	}
	
	if (args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage)) {
		if (icb._type == CollisionBehavior.Type.enemy && icb is Crook || 
				icb._type == CollisionBehavior.Type.bullet || 
				icb._type == CollisionBehavior.Type.player && _explodeOnImpactWithPlayer) {
			GameObject explosion = null;
			if (args._collision != null) {
				// Points the explosion's up axis along the first contact normal; touches with no
				// collision use the identity rotation.
				explosion = Explode(transform.position, Quaternion.LookRotation(Vector3.forward, args._collision.contacts[0].normal));
			} else {
				explosion = Explode(transform.position, Quaternion.identity);
			}
			if (explosion != null && !_explodeOnImpact) {
				InstantDamage instantDamage = explosion.GetComponentInChildren<InstantDamage>();
				if (instantDamage != null) {
					instantDamage._crookBombHack = true;
				}
			}
		}
	}
}

}
