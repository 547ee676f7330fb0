using UnityEngine;

/* Description:
 * This class contains methods callable through the editor buttons.
 * Depending on how this scripted is used the prefix should be replaced.
 * Current prefixes: Event
 * used for editor event scripts.
 */
public class EventTrigger : MonoBehaviour
{
	public void ActivateEvent()
	{
		// Each method builds a fresh action with the parent set to this object and sends it by
		// message to the EventScript on the same GameObject; SendMessage without options logs an
		// error if no receiver exists.
		EventAction ea = new EventAction(EventAction.EventActionType.Activate);
		ea.parent = gameObject;
		SendMessage("TriggerEvent", ea);
	}

	public void DeactivateEvent()
	{
		EventAction ea = new EventAction(EventAction.EventActionType.Deactivate);
		ea.parent = gameObject;
		SendMessage("TriggerEvent", ea);
	}

	public void ToggleEvent()
	{
		EventAction ea = new EventAction(EventAction.EventActionType.Toggle);
		ea.parent = gameObject;
		SendMessage("TriggerEvent", ea);
	}

	public void ActivateEventConnections()
	{
		EventAction ea = new EventAction(EventAction.EventActionType.Activate);
		ea.parent = gameObject;
		SendMessage("TriggerEventConnections", ea);
	}

	public void DeactivateEventConnections()
	{
		EventAction ea = new EventAction(EventAction.EventActionType.Deactivate);
		ea.parent = gameObject;
		SendMessage("TriggerEventConnections", ea);
	}

	public void ToggleEventConnections()
	{
		EventAction ea = new EventAction(EventAction.EventActionType.Toggle);
		ea.parent = gameObject;
		SendMessage("TriggerEventConnections", ea);
	}
}
