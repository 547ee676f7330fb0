/*
 * A funnel with health. Damage lowers life and updates the lifebar; when life first reaches zero,
 * it stops the spinner animation and removes its effects. Once life is at or below zero, IsFull is
 * true, so FunnelBase stops pulling grapes. The last damaging owner is kept for
 * GetLastPlayerAffecting.
 */
using UnityEngine;

public class Funnel : FunnelBase {
	public float _life = 1;
	float _lifeMaximum;
	
	public Lifebar _lifebar;
	public GameObject _listener;
	
	int _ownerID;
	
	public override void Start () {
		_lifeMaximum = _life;
	}
	
	public override bool IsFull () {
		return _life <= 0;
	}
	
	public void Damage(float damage, int ownerID) {
		if(_life > 0) {
			float prevLife = _life;
			_ownerID = ownerID;
			_life -= damage;
		
			if(_lifebar) {
				_lifebar._value = Mathf.Clamp01(_life / _lifeMaximum);
			}
		
			// "Suckeffect" is only looked up and removed when the "funnel" child exists.
			if(_life <= 0 && prevLife >= 0) {
				Transform spinner = this.transform.FindChild("funnel");
				if(spinner != null) {
					Animation anim = spinner.GetComponent<Animation>();
					if(anim != null) {
						anim.Stop();
					}
					
					foreach(Transform child in spinner) {
						Destroy(child.gameObject);
					}
					
					spinner = this.transform.FindChild("Suckeffect");
					if(spinner != null) {
						Destroy(spinner.gameObject);
					}
				}
			}
			
			if(_listener) {
				// The listener is notified on every hit while alive, not only the fatal one.
				// RequireReceiver makes Unity log an error if no method handles the message.
				_listener.SendMessage("OnFunnelTriggered", this, SendMessageOptions.RequireReceiver);
			}
		}
	}
	
	public PlayerBase GetLastPlayerAffecting() {
		return MM.Get._playerManager.GetPlayer(_ownerID);
	}
}
