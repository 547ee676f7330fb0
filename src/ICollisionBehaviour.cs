using UnityEngine;

public interface ICollisionBehaviour {
	
	/*Trigger's type. Not too creative.*/
	CollisionBehavior.Type _type {get;}
	
	/*Take effect from collider contact.*/
	void OnTouch( ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args );
}
