/*
 * Applies its Damage on every touch reported to it, without filtering by collision type, to
 * damageable objects whose collider accepts damage. Unless the damage is player-only, it passes on
 * a copy built with the first contact normal, or a zero vector when there is no collision or
 * contact.
 */
using UnityEngine;

public class StaticDamage : CollisionBehavior, ICollisionBehaviour 
{
	public Damage _damage;
	public CollisionBehavior.Type _type = new Type();



	CollisionBehavior.Type ICollisionBehaviour._type { 
		get { return _type; } 
	}
	void ICollisionBehaviour.OnTouch(ICollisionBehaviour icb, CollisionArgs args) {
		// Laser damage never reaches an ElectricBot.
		if(icb is ElectricBot && _damage._type == Damage.DamageFlags.Laser) {
			return;
		}
		if(icb is IDamageable && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage)) {
			// A MovableObject is hurt only when this collider's own behaviour has _devourBeam set.
			if(icb is MovableObject && !args._myCollisionBehavior._devourBeam) {
				return;
			}
			if(_damage._onlyPlayer) {
				if(icb is PlayerBase) { //Cannot comapare objects its actually a script...
					(icb as IDamageable).TakeDamage(_damage);
				}
			}
			else {
				if(_damage._ignorePlayer) {
					if(icb is PlayerBase == false) {
						
						Vector3 n = Vector3.zero;
						if(args._collision != null && args._collision.contacts.Length > 0) {
							n = args._collision.contacts[0].normal;
						}
						(icb as IDamageable).TakeDamage(new Damage(_damage, n));
					}
				}
				else {
					Vector3 n = Vector3.zero;
					if(args._collision != null && args._collision.contacts.Length > 0) {
						n = args._collision.contacts[0].normal;
					}
					(icb as IDamageable).TakeDamage(new Damage(_damage, n));
				}
			}
		}
	}

	void Awake () {
		RegisterListner(this);
	}
}
