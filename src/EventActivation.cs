/*
 * Shows, hides or flips the whole object tree, children included, according to the event's action
 * type; any other type is ignored.
 */
using UnityEngine;

public class EventActivation : MonoBehaviour
{
	public void OnActivateEvent(EventAction ea)
	{
		if (ea.eventType == EventAction.EventActionType.Toggle)
		{
			gameObject.SetActiveRecursively(!gameObject.active);
		}
		else if (ea.eventType == EventAction.EventActionType.Activate)
		{
			gameObject.SetActiveRecursively(true);
		}
		else if (ea.eventType == EventAction.EventActionType.Deactivate)
		{
			gameObject.SetActiveRecursively(false);
		}
	}
}
