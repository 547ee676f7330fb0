/*
 * Kills or removes players, enemies, movable objects, grapes and beams that touch this volume, as
 * chosen by the public react flags. While enabled, it is registered as a collision listener, and
 * the collision system calls OnTouch with each touching behaviour and the collision phase.
 * Activate, Deactivate and Toggle events switch that registration.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DeathVolume : CollisionBehavior, ICollisionBehaviour
{
	public bool 	_reactOnPlayers		= true;
	
	public bool 	_reactOnEnemies		= true;
	public bool		_reactOnDisabledEnemies	= false;
	
	public bool 	_reactToMovableObjects	= true;
	public	bool	_reactOnDisabledMovableObjects	= false;
	
	public bool		_reactOnGrapes	= false;

	public bool		_reactOnBeams	= false;
	
	public bool		_onExit = true;
	public bool		_onEnter = true;
	public bool		_onStay = true;
	
	public bool		_startEnabled = true;
	bool			_isEnabled;
	
	public override void Start() 
	{
		// Starting from the opposite state makes the change check in SetEnabled pass, so the first
		// call really registers or unregisters.
		_isEnabled = !_startEnabled;
		SetEnabled(_startEnabled);
	}
	
	public void SetEnabled(bool b)
	{
		// Registration changes only on a real state change, so repeated Activate events do not
		// register the listener twice.
		if(b != _isEnabled)
		{
			_isEnabled = b;
			if(b)
				RegisterListner(this, CollisionBehavior.Category.none);
			else
				UnregisterListner(this);
		}
	}
	
	public void OnActivateEvent(EventAction ea) 
	{
		if(ea.eventType == EventAction.EventActionType.Activate)
			SetEnabled(true);
		else if(ea.eventType == EventAction.EventActionType.Deactivate)
			SetEnabled(false);
		else if(ea.eventType == EventAction.EventActionType.Toggle)
			SetEnabled(!_isEnabled);
	}

	void OnDrawGizmos()
	{
		if(EditorInterface.Get._layerGameplay)
			Gizmos.DrawIcon(transform.position, "skull.png");
	}

	public CollisionBehavior.Type _type
	{
		get {return CollisionBehavior.Type.noType;}
	}
	
	public void OnTouch(ICollisionBehaviour icb, CollisionArgs args)
	{
		// These checks for disabled objects run before the phase filter below. They act on enter,
		// stay and exit alike, even when those phases are turned off.
		if(_reactOnDisabledEnemies && icb._type == CollisionBehavior.Type.enemy)
		{
			if(!((MonoBehaviour)icb).enabled)
				((MonoBehaviour)icb).gameObject.SendMessage("Destroy");
		}
			
		if(_reactOnDisabledMovableObjects && icb._type == CollisionBehavior.Type.movableObject)
		{
			if(!((MonoBehaviour)icb).enabled)
				((MovableObject)icb).Kill();
		}
		
		// Returning here skips every remaining reaction. For example, with _onEnter false a player
		// entering is not killed, but is killed on a later stay if _onStay is true.
		switch(args._collisionType)
		{
		case CollisionBehavior.CollisionType.enter:
			if(!_onEnter) return;
			break;
		case CollisionBehavior.CollisionType.exit:
			if(!_onExit) return;
			break;
		case CollisionBehavior.CollisionType.stay:
			if(!_onStay) return;
			break;
		}
		
		if(_reactOnPlayers && icb._type == CollisionBehavior.Type.player)
			((PlayerBase)icb).Die(true);
		
		if(_reactOnEnemies && icb._type == CollisionBehavior.Type.enemy)
			((MonoBehaviour)icb).gameObject.SendMessage("Destroy");
		
		if(_reactToMovableObjects && icb._type == CollisionBehavior.Type.movableObject)
			((MovableObject)icb).Kill();
			
		if(_reactOnGrapes && icb._type == CollisionBehavior.Type.gravityGrape)
			((GravityGrape)icb).Remove();
			
		if(_reactOnBeams && icb._type == CollisionBehavior.Type.beam)
			((MonoBehaviour)icb).gameObject.SendMessage("Remove");
	}
}
