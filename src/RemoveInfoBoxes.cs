/*
 * A one-shot trigger: when the player touches its _Collision child, all info boxes held by the
 * player manager are cleared and the trigger destroys itself.
 */
using UnityEngine;

public class RemoveInfoBoxes : MonoBehaviour, ICollisionBehaviour {
	void Start () {
		transform.Find("_Collision").GetComponent<CollisionBehavior>().RegisterListner(this);
	}
	
	public CollisionBehavior.Type _type { 
		get { return CollisionBehavior.Type.noType; } 
	}
	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
		if(icb._type != CollisionBehavior.Type.player) {
			return;
		}
		MM.Get._playerManager.ClearBoxes();
		Destroy(gameObject);
	}
}
