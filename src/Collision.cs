/*
 * Holds per-object collision state: rigidbody, layer mask, floor normal, ground contact, crush
 * flag and horizontal and vertical collision values. Each constructor finds the body, then builds
 * a mask from the Static and Dynamic layers plus EtherealColliders if the body sits on that layer,
 * else MovableObject, then resets state through SetStartupValues. WorldCollision is an empty hook
 * whose overrides can update what the getters return.
 */
using UnityEngine;
using System;

[System.Serializable]
public abstract class Collision {
	
	public int _mask;
	protected Vector3 _floorNormal;
	protected bool _touchGround;
	protected int _colX, _colY;
	protected GameObject _gameObject;
	protected Rigidbody _body;
	protected bool _isCrushed;

	public Collision(GameObject o) { 
		_gameObject = o; 
		
		//Get needed Rigidbody for the collision
		if(o.rigidbody != null)
			_body = o.rigidbody;
		else {
			// Fallback when the object has no rigidbody; if neither is found, _body stays null and
			// the non-ethereal mask is used.
			Transform t = o.transform.FindChild("_Collision");

			if(t != null && t.rigidbody != null)
				_body = t.rigidbody;
		}

		//Set layermask depending on etherealness and staticness of the object
		if(_body != null && _body.gameObject.layer == LayerMask.NameToLayer("EtherealColliders"))
			_mask = 1 << LayerMask.NameToLayer("Static") | 1 << LayerMask.NameToLayer("Dynamic") | 1 << LayerMask.NameToLayer("EtherealColliders");
		else
			_mask = 1 << LayerMask.NameToLayer("Static") | 1 << LayerMask.NameToLayer("Dynamic") | 1 << LayerMask.NameToLayer("MovableObject");
		
		SetStartupValues();
	}

	public Collision(Rigidbody body) { 
		_body = body; 

		//Set layermask depending on etherealness and staticness of the object
		if(_body != null && _body.gameObject.layer == LayerMask.NameToLayer("EtherealColliders"))
			_mask = 1 << LayerMask.NameToLayer("Static") | 1 << LayerMask.NameToLayer("Dynamic") | 1 << LayerMask.NameToLayer("EtherealColliders");
		else
			_mask = 1 << LayerMask.NameToLayer("Static") | 1 << LayerMask.NameToLayer("Dynamic") | 1 << LayerMask.NameToLayer("MovableObject");

		SetStartupValues();
	}

	//Set startup values
	public virtual void SetStartupValues()
	{
		// Called from the constructors, so an override runs before the subclass constructor's
		// body.
		_floorNormal = Vector3.zero;
		_touchGround = false;
		_isCrushed = false;
		_colX = 0;
		_colY = 0;
	}

	//World Collision
	public virtual void WorldCollision() {}
	public float GetHorizontalCollision() {return _colX;}
	public float GetVerticalCollision() {return _colY;}
	public Vector3 GetFloorNormal() { return _floorNormal; }
	public bool IsTouchingGround() { return _touchGround; }
	public bool IsGettingCrushed() { return _isCrushed; }
}
