using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// EventAction carries an action type plus activator and parent objects. Each override flag marks a
/// field that combine copies onto another action; fields without the flag are left as they are on
/// the target.
/// </summary>
[Serializable]
public class EventAction
{
	public enum EventActionType
	{
		Toggle,
		Activate,
		Deactivate,
		Nothing
	};
	public bool eventTypeOverride = false;
	public EventActionType eventType = EventActionType.Toggle;
	public bool activatorOverride = false;
	public GameObject activator = null;
	public bool parentOverride = false;
	public GameObject parent = null;

	/// <summary>
	/// The copy constructor does not copy this field, so a forwarded copy starts with null here.
	/// </summary>
	public object result = null;

	public EventAction()
	{
	}
	public EventAction(EventAction inEa)
	{
		this.eventTypeOverride = inEa.eventTypeOverride;
		this.eventType = inEa.eventType;
		this.activatorOverride = inEa.activatorOverride;
		this.activator = inEa.activator;
		this.parentOverride = inEa.parentOverride;
		this.parent = inEa.parent;
	}
	public EventAction(EventActionType inEat)
	{
		this.eventType = inEat;
	}
	public EventAction(EventActionType inEat, GameObject inActivator, GameObject inParent)
	{
		this.eventType = inEat;
		this.activator = inActivator;
		this.parent = inParent;
	}

	/// <summary>
	/// Copies a field from ea only where ea's matching override flag is set. For example, an ea
	/// with only parentOverride true changes parent and nothing else.
	/// </summary>
	public void combine(EventAction ea)
	{
		if (ea.eventTypeOverride)
		{
			this.eventType = ea.eventType;
		}
		if (ea.activatorOverride)
		{
			this.activator = ea.activator;
		}
		if (ea.parentOverride)
		{
			this.parent = ea.parent;
		}
	}
}

public class EventScript : MonoBehaviour, IInstanceReferencee
{
	public EventAction eventAction = new EventAction();
	public int triggersRequired = 1;
	public bool activateOnce = true;
	public bool _broadCast = false;
	public bool reactToAll = true;
	public EventAction.EventActionType[] reactTo;
	public bool triggerConnections = false;
	public List<EventScript> connections = new List<EventScript>();
	public EnemyBase _listenTo = null;
	private bool _listensToEnemy = false;

	// Dynamic values
	public int activationCount = 0;
	private bool activated = false;

	/// <summary>
	/// A serialized activationCount above zero makes the script start in the activated state.
	/// </summary>
	void Awake()
	{
		if (_listenTo)
			_listensToEnemy = true;
		if (activationCount > 0)
			activated = true;

		ActivationControl ac = GetComponent<ActivationControl>();
		if (ac)
		{
			ac.AddLinks<EventScript>(connections);
		}
	}

	/// <summary>
	/// Fills a missing parent or activator with this GameObject. It then waits until the end of the
	/// first frame, and if the threshold is zero it sends the action once without being triggered.
	/// </summary>
	IEnumerator Start()
	{
		if (eventAction.parent == null)
			eventAction.parent = gameObject;
		if (eventAction.activator == null)
			eventAction.activator = gameObject;
		yield return new WaitForEndOfFrame();
		if (triggersRequired == 0)
		{
			if (_broadCast)
				BroadcastMessage("OnActivateEvent", eventAction, SendMessageOptions.DontRequireReceiver);
			else
				SendMessage("OnActivateEvent", eventAction, SendMessageOptions.DontRequireReceiver);
			activated = true;
		}
	}

	/***** METHODS *****/
	public virtual void TriggerMe(EventAction ea)
	{
		TriggerEvent(ea);
	}

	/// <summary>
	/// Returns false when the type is filtered out, when a one-shot script has already fired, or
	/// when the count change does not cross the threshold. Example with triggersRequired 2: the
	/// first Activate makes the count 1 and only sends OnReactivateEvent. The second makes it 2,
	/// sets activated and sends OnActivateEvent. A Deactivate then drops it to 1, below 2, so
	/// activated clears and OnActivateEvent goes out again carrying Deactivate.
	/// </summary>
	public virtual bool TriggerEvent(EventAction ea)
	{
		if (!reactToAll)
		{
			bool reactsto = false;
			foreach (EventAction.EventActionType et in reactTo)
			{
				if (ea.eventType == et)
				{
					reactsto = true;
				}
			}
			if (!reactsto)
				return false;
		}
		// This check comes after the filter but before counting, so a one-shot script that has
		// fired stops counting as well.
		if(activateOnce && activated)
			return false;

		// Modify count
		if (ea.eventType == EventAction.EventActionType.Activate)
			activationCount++;
		else if (ea.eventType == EventAction.EventActionType.Deactivate)
			activationCount = Math.Max(0, activationCount - 1);
		// Decide whether we should react and modify state
		bool react = triggersRequired == 0 || ea.eventType == EventAction.EventActionType.Toggle;
		// Toggle and a zero threshold always react. Otherwise only a count that lands exactly on
		// the threshold while inactive, or falls below it while active, causes a reaction.
		react |= !activated && activationCount == triggersRequired;
		react |= activated && activationCount < triggersRequired;
		if (!react)
		{
			if (_broadCast)
				BroadcastMessage("OnReactivateEvent", ea, SendMessageOptions.DontRequireReceiver);
			else
				SendMessage("OnReactivateEvent", ea, SendMessageOptions.DontRequireReceiver);
			return false;
		}
		// Toggle flips activated without touching the count, so mixing Toggle with Activate or
		// Deactivate can leave the count and the state out of step.
		if (ea.eventType == EventAction.EventActionType.Activate)
			activated = true;
		else if (ea.eventType == EventAction.EventActionType.Deactivate)
			activated = false;
		else // Toggle
			activated = !activated;

		if (_broadCast)
			BroadcastMessage("OnActivateEvent", ea, SendMessageOptions.DontRequireReceiver);
		else
			SendMessage("OnActivateEvent", ea, SendMessageOptions.DontRequireReceiver);

		return true;
	}

	/// <summary>
	/// Receives the OnActivateEvent that TriggerEvent sends to this same GameObject. This is what
	/// lets an action travel on down the connection chain.
	/// </summary>
	public void OnActivateEvent(EventAction ea)
	{
		if (triggerConnections)
		{
			Debug.Log("Activate Event");
			TriggerEventConnections(ea);
		}
	}

	/// <summary>
	/// Each connection whose object ActivationControl resolves is replaced by the EventScript on
	/// the resolved object. Entries that resolve to null are kept as they are.
	/// </summary>
	public void ResolveReferences()
	{
		for (int i = 0; i < connections.Count; i++)
		{
			if (connections[i] != null)
			{
				GameObject ia = ActivationControl.ResolveReference(connections[i].gameObject);
				if (ia != null)
					connections[i] = ia.GetComponent<EventScript>();
			}
		}
		_listenTo = ActivationControl.ResolveReference<EnemyBase>(_listenTo);
	}

	public virtual bool TriggerEventConnections(EventAction ea)
	{
		// combine works on a copy, so the caller's action keeps its own fields.
		ea = new EventAction(ea);
		ea.combine(eventAction);
		// Each connection's result overwrites this value, so the method returns the result of the
		// last non-null connection, not whether any connection reacted.
		bool reaction = false;
		foreach (EventScript es in connections)
		{
			if (es != null)
			{
				reaction = es.TriggerEvent(ea);
			}
		}
		return reaction;
	}

	public virtual bool TriggerEventConnections()
	{
		return TriggerEventConnections(eventAction);
	}

	/// <summary>
	/// Clears the runtime state so the threshold counting starts from zero again.
	/// </summary>
	public virtual void SetStartupValues()
	{
		activated = false;
		activationCount = 0;
	}

	public void Update()
	{
		if (!_listensToEnemy) // if there is no reference in awake found then do nothing
			return;

		if (_listenTo == null || _listenTo.IsDead())	// if this fails or its null then trigger 
		{
			TriggerMe(eventAction);
			_listensToEnemy = false;	// then update will not run anymore
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(this.transform.position, "eventScript.png");
	}
}
