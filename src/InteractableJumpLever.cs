using UnityEngine;

/// <summary>
/// Lever that flips on, runs a timer sound, then springs back over _resetTime and flips off again,
/// all driven by one ScriptQueue stepped from UpdateActive.
/// </summary>
public class InteractableJumpLever : InteractableTriggerObj
{
	public AudioClip	_audioStart;
	public AudioClip	_audioTimer;
	
	private AudioObject	_audioObjectTimer;
	
	private ScriptQueue	_script = new ScriptQueue();
	
	public override bool CanInteract (PlayerBase p)
	{
		// Also refuses while _active, so a second press cannot queue another cycle before the
		// current one finishes.
		return !InUse() && !_active;
	}
	
	private void TriggerEvent(bool activate)
	{
		EventAction ea = new EventAction(EventAction.EventActionType.Activate, null, this.gameObject);
		if (activate == false)
		{
			ea.eventType = EventAction.EventActionType.Deactivate;
		}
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
		// Returns true even when refused, so the caller treats the press as handled rather than as
		// an invalid interaction.
		if (InUse() || _active) return true;
		
		_active = true;
		
		SetInUse(p, true);
		return true;
	}

	public override void Abort(PlayerBase pb)
	{
		// Only a dead player is released early; a live one stays locked in, which matches CanAbort
		// returning false.
		if (pb.IsAlive() == false)
		{
			SetInUse(pb, false);
			
			pb._animation.Stop(_playerActivateAnimation);
			pb._animation.Stop(_playerDeactivateAnimation);
			
			pb.SetDamageState();
			
			// Lifts the body by the hip's offset above 0.347, scaled by 1.5, so it is not left
			// below the ground once the hip parent is dropped. Example: hip y 0.547 raises the
			// player by 0.3.
			pb._position = pb._newPosition = pb._aabb._position = pb._position + (pb.Hip.localPosition.y - 0.347f) * 1.5f * Vector3.up;
		}
	}
	
	public override void StartInteracting(PlayerBase p)
	{
		// Swap the Levers states
		_script.AddIf(_activated == false, new ScriptList()
			// Do the switch animation
			.Add(new PlayAnimationEvent(animation, _activateAnimation))
			// At the same time, wait for the delay, and do the toggle
			.Add(new ScriptQueue()
				.Add(new ActionEvent(() => {
					MM.Get._audioManager.PlaySound(_audioStart, false, transform.position);
				}))
				.Add(new WaitSecondsEvent(TRIGGER_DELAY))				
				.Add(new ActionEvent(() => {
					toggle();
				}))
				.Add(new ActionEvent(() => {
					_audioObjectTimer = MM.Get._audioManager.PlaySound(_audioTimer, false, transform.position);
					// Seeks into the timer clip so it ends as the lever returns. Example: a 5 s
					// clip, _resetTime 2 and TRIGGER_DELAY 0.5 start playback at 2.5 s. A negative
					// result happens if the clip is shorter than the two delays.
					_audioObjectTimer._source.time = _audioObjectTimer._source.clip.length - _resetTime - TRIGGER_DELAY;
				}))
			)
		);
		// Both conditions are checked now, while the steps are being built, so exactly one of the
		// two branches is added.
		_script.AddIf(_activated == true, new ScriptList()
			// Do the switch animation
			.Add(new PlayAnimationEvent(animation, _deactivateAnimation, true))			
			// At the same time, wait for the delay and then do the toggle
			.Add(new ScriptQueue()
				.Add(new WaitSecondsEvent(DEACTIVATE_TRIGGER_DELAY, true))
				.Add(new ActionEvent(() => {
					toggle();
				}))
			)
		);
		
		// Remove this object from the player's interactions
		_script.Add(
			new ActionEvent(() => {
				if (p != null)
				{
					p.PopInteractableObject( this );
				}
			})	
		);
		
		// Play the lever's return animation over _resetTime
		_script.Add(
			new PlayAnimationEvent(animation, _deactivateAnimation, 1f / _resetTime, true)
		);
		
		// Swap state back
		_script.Add(
			new ActionEvent(() => {
				// Second toggle undoes the first, so each cycle sends an Activate followed by a
				// Deactivate.
				toggle();
			})
		);
		
		// Set collision, switch to player not in use
		_script.Add(
			new ActionEvent(() => {
				_active = false;
				if ( p != null )
				{
					SetInUse(p, false);
				}
			})
		);
		
		// Post condition: _active is false, the player is not using the lever, and the lever isn't in use
	}

	private void toggle()
	{
		if (GetComponent<SwitchLamp>())
			GetComponent<SwitchLamp>().Toggle();		
		
		_activated = !_activated;
		TriggerEvent(_activated);
	}
	
	protected override void UpdateActive()
	{
		// Play the audio of the timer faster when the music mod is speeded up
		if (_audioObjectTimer)
		{
			// Keeps the timer sound in step with the music speed-up.
			_audioObjectTimer._source.pitch = MM.Get._enemyManager.GetMusicMod;
		}
		
		_script.Update();
	}
	
	public override InteractableObject.InteractionType GetInteractionType()
	{
		return InteractableObject.InteractionType.Activate;
	}
	
	public override string getPlayerAnimation(PlayerBase pb)
	{
		if (_activated)
			return _playerDeactivateAnimation;
		return _playerActivateAnimation;
	}

	public override void SetInUse(PlayerBase p, bool b)
	{
		base.SetInUse(p, b);

		if (b == true)
			p._collisionTransform.parent = p.Hip;
		else
		{
			p._collisionTransform.parent = p._fold.transform;
			p._collisionTransform.localPosition = Vector3.zero;
			p._collisionTransform.localEulerAngles = Vector3.up * -90f;
		}
	}

	public override void OnDestroy()
	{
		AudioObject.Release( ref _audioObjectTimer );
	}

	public override bool CanAbort()
	{
		return false;
	}
}
