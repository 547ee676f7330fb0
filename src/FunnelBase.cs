/*
 * While not full, each unpaused frame finds every GravityGrape within radius of the exit point
 * with no Collidable geometry in between, and hands it this funnel. It also keeps one looping idle
 * sound playing, which is released when the funnel is full or destroyed. All distances scale with
 * localScale.x.
 */
using UnityEngine;

public abstract class FunnelBase : PidBehaviour {
	public float _HOLE_DISTANCE = .6f;
	public float _triggerRadius = 1.1f;
	public float _triggerDistance = .6f;
	public bool _eatsGrapes = true;
	public bool _distanceCheckIs2D;
	public AudioClip[] _idleSound;
	
	AudioObject _idleObject;
	
	public override void Update () {
		if(PidTimer._isPaused) return;
		
		Vector3 exit = GetExitPoint();
		float radius = GetRadius();
		
		if(!IsFull()) {
			foreach(GravityGrape grape in GravityGrape._ALL_GRAPES) {
				Vector3 diff = exit - grape.transform.position;
				
				if(_distanceCheckIs2D) {
					// The 2D mode ignores depth when measuring distance.
					diff.z = 0;
				}
				
				// It compares squared lengths, avoiding a square root per grape.
				if(diff.sqrMagnitude < radius * radius && !Physics.Linecast(grape.transform.position, exit, Masks.Get("Collidable"))) {
					grape.SetFunnel(this);
				}
			}
			
			if(!_idleObject && _idleSound.Length > 0) {
				_idleObject = MM.Get._audioManager.PlaySound(_idleSound[Random.Range(0, _idleSound.Length)], true, transform);
			}
		} else {
			AudioObject.Release(ref _idleObject);
		}
	}
	
	public override void OnDestroy() {
		AudioObject.Release(ref _idleObject);
	}
	
	public virtual bool IsFull() {
		return !_eatsGrapes;
	}
	
	public Vector3 GetCenter() {
		return transform.position + transform.forward * _HOLE_DISTANCE;
	}
	
	public float GetRadius() {
		return _triggerRadius * GetScale();
	}
	
	public float GetScale() {
		return transform.localScale.x;
	}
	
	public Vector3 GetExitPoint() {
		// Example: a distance of 0.6, a radius of 1.1 and scale 1 put the exit point 1.7 units
		// forward.
		return transform.position + transform.forward * (_triggerDistance  + _triggerRadius) * GetScale();
	}
}
