/*
 * Waits _triggerTime seconds after an arming event, then sends _eventAction once through
 * TriggerEventConnections on this GameObject.
 */
using UnityEngine;


public class TimeTrigger : MonoBehaviour
{
	public float _triggerTime = 1.0f;
	public EventAction.EventActionType _eventAction;
	private float _time;
	public bool _active = false;
	
	// Use this for initialization
	void Start()
	{
		_time = 0.0f;
	}

	// Update is called once per frame
	void Update()
	{
		if (_active)
		{
			_time += PidTimer._deltaTime;
			if (_time >= _triggerTime)
			{
				activate();
				_active = false;
				_time = 0.0f;
			}
		}
	}
	
	public void activate()
	{
		Debug.Log("TriggerTimer");
		EventAction ea = new EventAction(_eventAction);
		ea.parent = gameObject;
		SendMessage("TriggerEventConnections", ea);
	}

	public bool OnActivateEvent(EventAction ea)
	{
		Debug.Log("Triggered TimeTrigger!");
		// Toggle arms the timer just like Activate. Deactivate pauses it without clearing _time,
		// so arming again resumes the count, and arming while it is already running does not
		// restart it.
		if (ea.eventType == EventAction.EventActionType.Toggle)
			_active = true;
		else if (ea.eventType == EventAction.EventActionType.Activate)
			_active = true;
		else if (ea.eventType == EventAction.EventActionType.Deactivate)
			_active = false;

		return true;
	}
}
