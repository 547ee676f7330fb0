/*
 * Fires once, either when one of a listed set of damage, beam and item types touches it on enter,
 * or when any gravity beam's box overlaps its own. It then plays a scream, sends an Activate event
 * to connected objects and a second later calls GameOver. The bounding box is built once in Start
 * from the position and collider extents.
 */
using UnityEngine;
using System.Collections;

public class NoiseTrigger : CollisionBehavior, ICollisionBehaviour {
	public AudioClip _screamSound;
	private bool _triggered;
	BVAABB _aabb;
	
	
	public override void Start () {
		RegisterListner(this);
		_aabb = new BVAABB();
		_aabb._position = transform.position;
		_aabb._extents = collider.bounds.extents;
	}
	
	void TriggerEvents () {
		_triggered = true;
		MM.Get._audioManager.PlaySound(_screamSound, false, transform.position);
		EventAction ea = new EventAction(EventAction.EventActionType.Activate);
		SendMessage("TriggerEventConnections", ea);
		StartCoroutine (LoadAgain ());
	}
	
	public override void Update () {
		base.Update();
		// _triggered stops further beam checks once the events have fired.
		if(PidTimer._isPaused || _triggered) {
			return;
		}
		foreach (GravityBeam beam in GravityBeam._ALL_BEAMS) {
			if( _aabb.Intersects(beam.OBB))
				TriggerEvents ();
		}
	}
	
	//Love taking from dev beta... This is better than the previous implementation *DOES NOT PREFORM LOAD OPERATIONS*
	IEnumerator LoadAgain () {
		// WaitForSeconds follows Unity's scaled time, not PidTimer.
		yield return new WaitForSeconds (1);
		MM.Get._gameManager.GameOver(0.05f);
	}

	public CollisionBehavior.Type _type { 
		get { return CollisionBehavior.Type.noType; } 
	}
	public void OnTouch(ICollisionBehaviour icb, CollisionArgs args) {
		if(_triggered || args._collisionType != CollisionType.enter) {
			return;
		}
		if (icb is InstantDamage || icb is StaticDamage || icb is SmokeBombDeployed
			|| icb is BurstBeam || icb is GravityBeam || icb is LaserBeam || icb is MusicBox) {
			TriggerEvents ();
		}
	}
}
