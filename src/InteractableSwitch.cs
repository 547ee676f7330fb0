using UnityEngine;
using System.Collections;

public class InteractableSwitch : InteractableTriggerObj
{
	public AudioClip	_audioInteractPull;
	public AudioClip	_audioInteractPush;
	
	private PlayerBase _interactingPlayer;
	
	private ScriptQueue _script = new ScriptQueue();
	
	public void OnActivateEvent(EventAction ea)
	{
		// Activate disables the switch and Deactivate re-enables it, so connected events can lock
		// it out.
		if (ea.eventType == EventAction.EventActionType.Activate)
			_disabled = true;
		else if (ea.eventType == EventAction.EventActionType.Deactivate)
			_disabled = false;
		else if (ea.eventType == EventAction.EventActionType.Toggle)
			_disabled = !_disabled;
	}
	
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
		
		if (_activated)
		{
			if (_audioInteractPush != null)
				StartCoroutine(PlaySoundWithDelay(_audioInteractPush, 0.8f));
		}
		else
		{
			if (_audioInteractPull != null)
				StartCoroutine(PlaySoundWithDelay(_audioInteractPull, 0.0f));
		}
		
		return true;
	}

	private IEnumerator PlaySoundWithDelay(AudioClip clip, float delay)
	{
		yield return new WaitForSeconds(delay);
		MM.Get._audioManager.PlaySound(clip, false, transform.position);
	}
	
	
	public override void StartInteracting(PlayerBase p)
	{
		ScriptList mainlist = new ScriptList();

		ScriptQueue queue = new ScriptQueue();
		// The queue holds the delay and the toggle; the enqueued in-use release runs after
		// mainlist is done.
		mainlist.Enqueue( queue, true );
		
		if (_activated == false)
		{
			// Set up delay - for playing animation before toggling.
			queue.Enqueue(new WaitSecondsEvent(TRIGGER_DELAY));
			// Play the attached animation
			animation.Play(_activateAnimation);
		}
		else
		{
			// Set up delay - for playing animation before toggling.
			queue.Enqueue(new WaitSecondsEvent(DEACTIVATE_TRIGGER_DELAY));
			// Play the attached animation
			animation.Play(_deactivateAnimation);
		}
		
		// Make the animation speeds match the players'
		animation[_deactivateAnimation].speed = p._animation[_playerDeactivateAnimation].speed;
		animation[_activateAnimation].speed = p._animation[_playerActivateAnimation].speed;
		
		// Have the player play the correct animation
		p.blendInAnimPlusRedirect(getPlayerAnimation(p), "temp_idle", 0f, 0f);
		
		// Turn towards the object, in case an animation moved the player out of alignment
		p.TurnToDirection(1);
		// Snaps rotation at once and samples, so the first frame already shows the new pose.
		p.transform.rotation = p._targetRot;
		p._animation.Sample();
		
		// After waiting the delay, toggle the switch between the two states
		queue.Enqueue(new ActionEvent(()  => {
				toggle();
		}));
		
		_script.Enqueue(mainlist);
		
		// Stop this objects interactions, and switch to player not in use
		_script.Enqueue(new ActionEvent(() => { 
			_active = false;
			SetInUse(p, false);
		}));
	}

	private void toggle()
	{
		if (GetComponent<SwitchLamp>())
			GetComponent<SwitchLamp>().Toggle();
		
		_activated = !_activated;
		TriggerEvent(_activated);
	}

	// Called if player's action is aborted by something else
	public override void Abort (PlayerBase pb)
	{
		// Clears only this player's slot; _active and the queued script are left as they are.
		_inUseBy[pb._playerNum] = false;
		
		// Stop the player animation
		pb._animation.Stop(_playerActivateAnimation);
		pb._animation.Stop(_playerDeactivateAnimation);
	}
	
	protected override void UpdateActive ()
	{
		_script.Update();
	}
	
	public override InteractionType GetInteractionType()
	{
		return InteractionType.Activate;
	}
	
	public override bool hasTargetRotation()
	{
		return true;
	}
	
	public override Quaternion getTargetRotation()
	{
		if (_activated)
			return Quaternion.LookRotation(Vector3.left, Vector3.up);
		return Quaternion.LookRotation(Vector3.right, Vector3.up);
	}
	
	public override string getPlayerAnimation(PlayerBase pb)
	{
		if (_activated)
			return _playerDeactivateAnimation;
		return _playerActivateAnimation;
	}
}
