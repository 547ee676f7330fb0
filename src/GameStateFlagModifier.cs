/*
 * Counts Activate events minus Deactivate events and sets the named flag true while the count
 * reaches the threshold.
 */
using UnityEngine;

public class GameStateFlagModifier : MonoBehaviour
{
	public string	_flagName 		= string.Empty;
	public int 		_activeThreshold = 1;
	int				_activeCount;
	
	public virtual void OnActivateEvent(EventAction ea) 
	{
		if(_flagName.Equals(string.Empty)) return;
		
		if(ea.eventType == EventAction.EventActionType.Activate)
			++_activeCount;
		
		if(ea.eventType == EventAction.EventActionType.Deactivate)
			--_activeCount;	
				
		// With threshold 2, two Activates give true, and one Deactivate after that gives a count
		// of 1, so false.
		MM.Get._gameState.SetFlag(_flagName, (_activeCount >= _activeThreshold));
	}
}
