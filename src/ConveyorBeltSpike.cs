/*
 * Moves a damaging spike along a circular conveyor belt and hurts damageable things it touches.
 * ResolveReferences turns the spike's world position into a distance along the belt and snaps the
 * spike onto it. LateUpdate then advances that distance by the belt's actual speed each frame and
 * places the spike there.
 */
using UnityEngine;

public class ConveyorBeltSpike : PidBehaviour, ICollisionBehaviour, IInstanceReferencee {
	public ConveyorBelt _conveyorBelt;
	public Damage _damage;
	float _distance;

	float _delayDamage;

	#region ICollisionBehaviour members
	public CollisionBehavior.Type _type {
		get { return CollisionBehavior.Type.spikes; }
	}
	#endregion

#region PidBehaviour members
	public override void Start() {
		base.Start();
		Transform _collisionTransform = transform.FindChild("_Collision");
		if (_collisionTransform != null)
		{
			CollisionBehavior cb = _collisionTransform.GetComponent<CollisionBehavior>();
			cb.RegisterListner(this);
		}
		ActivationControl ac = GetComponent<ActivationControl>();

		// Links this spike's ActivationControl and the belt's ActivationControl to each other in
		// both directions.
		if (ac != null && _conveyorBelt != null) {
			ac.AddLinks(new GameObject[] { _conveyorBelt.gameObject });
			ActivationControl otherAc = _conveyorBelt.GetComponent<ActivationControl>();
			if (otherAc != null) {
				otherAc.AddLinks(new GameObject[] { gameObject });
			}
		}
	}

	public void DelayDamage(float seconds) {
		_delayDamage = seconds;
	}

	public void ResolveReferences() {
		_conveyorBelt = ActivationControl.ResolveReference<ConveyorBelt>(_conveyorBelt);
		_distance = _conveyorBelt.WorldPointToDistance(transform.position);
		Vector3 point;
		Quaternion rot;
		_conveyorBelt.DistanceToTransform(_distance, out point, out rot);
		transform.position = point;
		transform.rotation = rot;
	}

	public override void LateUpdate() {
		base.LateUpdate();

		//We know this ConveyorBelt is circular, so we're just gonna do that
		_distance = (_distance + (_conveyorBelt.GetActualSpeed() * PidTimer._deltaTime) + (_conveyorBelt.GetCircumference() * 10000.0f)) % _conveyorBelt.GetCircumference();
		// The distance above adds ten thousand circumferences before the modulo, so a negative
		// belt speed cannot leave a negative remainder. With circumference 20, distance 1 and a
		// step of -3, (1 - 3 + 200000) % 20 gives 18.
		Vector3 position;
		Quaternion rotation;
		_conveyorBelt.DistanceToTransform(_distance, out position, out rotation);
		transform.position = position;
		transform.rotation = rotation;

		// The damage pause set by DelayDamage counts down in game time and stops at zero.
		if (_delayDamage > 0) { _delayDamage = Mathf.Max(_delayDamage - PidTimer._deltaTime, 0); }
	}
#endregion

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
		// A touched object takes damage only if all of these hold: it is damageable, and its
		// collider accepts the damage category. When _onlyPlayer is set it must be a player, and
		// when _ignorePlayer is set it must not be a PlayerBase.
		if (_delayDamage > 0) { return; }
		if (icb is IDamageable && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage)) {
			if (!_damage._onlyPlayer || icb._type == CollisionBehavior.Type.player) {
				if (!_damage._ignorePlayer || !(icb is PlayerBase)) {
					(icb as IDamageable).TakeDamage(_damage);
				}
			}
		}
	}
}
