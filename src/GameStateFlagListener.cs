/*
 * Fires the Activate event connections once, on the first frame the named game-state flag reads
 * true.
 */
using UnityEngine;

public class GameStateFlagListener : MonoBehaviour
{
	public string 	_flag;
	bool			_isTriggered;
	
	public void Update()
	{
		if(!_isTriggered && MM.Get._gameState.GetFlag(_flag))
		{
			_isTriggered = true;	
			SendMessage("TriggerEventConnections", new EventAction(EventAction.EventActionType.Activate, null, gameObject));
		}
	}
}
