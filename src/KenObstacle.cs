/*
 * Obstacle whose rigidbody stays frozen until a collider with id "ken" touches it. Ken is then
 * notified, the obstacle's collision child is disabled, and it is flung back and down with a small
 * random push. Update then adds downward force and destroys it below y -30.
 */
using System;
using UnityEngine;

public class KenObstacle : CollisionBehavior, ICollisionBehaviour {

	private Transform _collisionTransform;
	
	private bool _isDead;

	override public void Start () {
		_isDead = false;
		
		RegisterListner(this);
		
		_collisionTransform = transform.FindChild("_Collision");
		
		rigidbody.constraints = RigidbodyConstraints.FreezeAll;

		rigidbody.centerOfMass = Vector3.zero;
	}
	
	override public void Update () {
		if( PidTimer._isPaused )
			return;
		
		if(_isDead) {
			// Extra downward force, scaled by frame time.
			rigidbody.AddForce(Vector3.down * PidTimer._deltaTime * 80f);
			if(transform.position.y < -30f)
				Destroy();
		}
	}
	
	public void Kill() {
		if(!_isDead) {
			
			_isDead = true;
			
			_collisionTransform.gameObject.SetActiveRecursively(false);
			
			rigidbody.constraints = RigidbodyConstraints.None;
		}
	}
	
	public void Destroy() {
		GameObject.Destroy(gameObject);
	}
	
	public CollisionBehavior.Type _type {
		get { return CollisionBehavior.Type.noType; }
	}
	
	public void OnTouch (ICollisionBehaviour icb, 
	                     CollisionBehavior.CollisionArgs args)
	{
		if (args._collisionBehavior._id.Equals("ken") && !_isDead) {
			(icb as Ken).OnHitObstacle(transform.position);
			
			Kill();
			
			// The impulse lands two Y-scales above the pivot, so the off-centre push spins it.
			Vector3 position = transform.position + Vector3.up * transform.localScale.y * 2f;
			
			Vector3 force = Vector3.zero;
			force += args._collision.contacts[0].normal * 3f;
			force += Vector3.back * 12f;
			force += Vector3.down * 5f;

			Vector3 randomDir = UnityEngine.Random.onUnitSphere;
			// The random part always points toward -Z, like the back push.
			randomDir.z = Mathf.Abs(randomDir.z) * -1f;
			force += randomDir * 1.5f;

			rigidbody.velocity = Vector3.zero;
			rigidbody.AddForceAtPosition(force, position, ForceMode.Impulse);
		}
	}
}
