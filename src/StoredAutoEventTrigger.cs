/*
 * Stores whether this trigger is activated as a game-state flag named after the object's save ID.
 * Start reapplies that flag to the event connections, and each activate, deactivate or toggle
 * event updates the flag before changing the connections.
 */
using UnityEngine;

public class StoredAutoEventTrigger : EventTrigger {

	string GetFlagName(){
		SaveObjectScript so = GetComponent<SaveObjectScript>();
		if (so == null){
			// Without a SaveObjectScript, the flag name is empty.
			return string.Empty;
		}

		return "StoredAutoEventTrigger_" + so._uniqueID.ToString();
	}

	public void Start(){
	
		// Check if already triggerd

		if (MM.Get._gameState.GetFlag(GetFlagName())){
			ActivateEventConnections();
		}
		else{
			DeactivateEventConnections();
		}
	}

	public void OnActivateEvent(EventAction ea) {

		// Triggered
		if (ea.eventType == EventAction.EventActionType.Activate){

			MM.Get._gameState.SetFlag(GetFlagName(), true);
			ActivateEventConnections();
		}
		else if (ea.eventType == EventAction.EventActionType.Deactivate){

			MM.Get._gameState.SetFlag(GetFlagName(), false);
			DeactivateEventConnections();
		}
		else if (ea.eventType == EventAction.EventActionType.Toggle){

			// The stored flag is read before it is written, so it flips to match
			// ToggleEventConnections.
			MM.Get._gameState.SetFlag(GetFlagName(), !MM.Get._gameState.GetFlag(GetFlagName()));
			ToggleEventConnections();

		}
	}
}
