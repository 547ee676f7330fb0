using UnityEngine;

/**
 * Interactale class with the life span of one triggered event.
 */ 
public class InteractableTriggerObj : InteractableObject
{
	public bool			_toggle;
	protected bool			_activated;
	
	/// <summary>
	/// Seconds from interaction to toggle; zero or less toggles straight away in StartInteracting.
	/// </summary>
	public float TRIGGER_DELAY;
	public float DEACTIVATE_TRIGGER_DELAY;
	
	protected float		_triggerDelay;

	public string	_playerActivateAnimation 	= "base_ball_enter";
	public string	_activateAnimation			= "";
	public string	_playerDeactivateAnimation 	= "";
	public string	_deactivateAnimation		= "";
	
	public float	_resetTime = 2.0f; //Once the the switch has been pulled, how long is it active for?
	/// <summary>
	/// Starts far in the past so a reset check cannot fire before the first toggle.
	/// </summary>
	protected float _activateTime = -100;
	
	private void TriggerEvent(bool activate)
	{
		EventAction ea;
		if (activate == true)
			ea = new EventAction(EventAction.EventActionType.Activate);
		else
			ea = new EventAction(EventAction.EventActionType.Deactivate);
		ea.parent = gameObject;
		SendMessage("TriggerEventConnections", ea);
	}
	
	public override void Start()
	{
		base.Start();
		
		animation.wrapMode = WrapMode.Once;
		animation.Stop();
	}
	
	public override bool Interact(PlayerBase p)
	{
		if (InUse()) return true;
		
		_active = true;
		
		SetInUse(p, true);
		
		return true;
	}
	
	// Do necessary initializations for a player interacting with this switch.
	// Sets "_triggerDelay" to what it should be and plays the matching animation,
	// then toggles the switch right away when there is no delay.
	public virtual void StartInteracting(PlayerBase p)
	{
		if (_activated == true)
		{
			// Sets toggle when an animation has played
			_triggerDelay = DEACTIVATE_TRIGGER_DELAY;
		}
		else
		{
			_triggerDelay = TRIGGER_DELAY;
		}
		if (_activated == false)
		{
			// Play the attached animation
			if(_activateAnimation != "")
				animation.Play(_activateAnimation);
		}
		else
		{
			// Play the attached animation
			if(_deactivateAnimation != "")
				animation.Play(_deactivateAnimation);
		}
		if (_triggerDelay <= 0)
		{
			toggle();
		}
	}
	
	private void toggle()
	{
		// Toggle the attached lamp
		if (GetComponent<SwitchLamp>())
			GetComponent<SwitchLamp>().Toggle();
		
		//Prepare for stop
		_active = _activateAnimation != "" || _resetTime > 0f;
		if (_resetTime > 0f && _deactivateAnimation != "")
		{
			// Play animation
			animation.Play(_deactivateAnimation);
			// Set speed, so that the animation will last _resetTime seconds
			animation[_deactivateAnimation].speed = 1f / _resetTime;
		}
		else if (_resetTime == 0f)
		{
			// With no reset time the switch is released straight after toggling.
			SetNotInUse();	
		}
		
		_activated = !_activated;
		_activateTime = PidTimer._time;
		
		//One way trigger?
		if (!_toggle)
			_disabled = true;
		
		// Inform all those who are connected to the trigger action that we have been activated!
		TriggerEvent(_activated);
		
		// Stop the update loop
		if (!_activated)
			_active = false;
	}
	
	protected override void UpdateActive()
	{
		if (_triggerDelay > 0)
		{
			// Count down the delay and toggle once it has run out
			_triggerDelay -= PidTimer._deltaTime;
			if (_triggerDelay <= 0f)
			{
				toggle();
			}
		}
		else
		{
			if (_resetTime > 0)
			{
				// After _resetTime seconds the switch flips back on its own, sending the opposite
				// event first.
				if (PidTimer._time - _activateTime > _resetTime)
				{
					// Turn off the switch
					TriggerEvent(!_activated);
					
					if (_activated == false)
					{
						// Play the attached animation
						if(_activateAnimation != "")
							animation.Play(_activateAnimation);
					}
					else
					{
						// Play the attached animation
						if(_deactivateAnimation != "")
							animation.Play(_deactivateAnimation);
					}
					_activated = !_activated;
					if (GetComponent<SwitchLamp>())
						GetComponent<SwitchLamp>().Toggle();
					
					// Stop update loop
					_active = false;
					
					SetNotInUse();			
				}
			}
			else
			{
				// With no reset time, stays active until the activate animation finishes.
				if (!animation.IsPlaying(_activateAnimation))
				{
					_active = false;
				}
			}
		}
	}
	
	public override InteractionType GetInteractionType()
	{
		return InteractionType.Activate;
	}
	
	public virtual string getPlayerAnimation(PlayerBase pb)
	{
		if (_activated)
			return _playerDeactivateAnimation;
		return _playerActivateAnimation;
	}
	
	public virtual bool hasTargetRotation()
	{
		return true;
	}
	
	public virtual Quaternion getTargetRotation()
	{
		return transform.rotation;
	}
}
