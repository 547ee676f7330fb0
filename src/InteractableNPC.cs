/*
 * Runs a talkable NPC that walks the interacting player to a marker in front of it, plays talk
 * animations, shows its main text and then returns to idle chatter. Every step runs as events on
 * one ScriptQueue held in _script, which each phase replaces with a new queue, dropping whatever
 * the old one still held. Dialogue, idle lines, animation clip names and crossfade times come from
 * a Hashtable fetched as "CommonNPC/" plus _name. IdleSay is where every path ends: it clears the
 * interaction flags and queues a random idle line that calls IdleSay again, so idle chatter loops
 * until the next interaction.
 */
using UnityEngine;
using System.Collections;

// A class for interacting with NPC characters.
// While this can be used even for things not technically an NPC, NPC behaviours adds un-needed overhead for non-NPCs.
public class InteractableNPC : InteractableObject
{
	[HideInInspector]
	public string	_name = string.Empty;
	/// <summary>
	/// Passed to TurnToDirection once the player has reached the target position.
	/// </summary>
	public float	_playerDirection = -1;
	/// <summary>
	/// Passed to StartShowText only for the main text; idle lines use the text script's own timing.
	/// </summary>
	public float	_textWaitTime = 2f;
	
	public GameObject	_graphics			= null;
	
	/// <summary>
	/// Values are strings or, for "IdleText", an ArrayList of strings, and are read through
	/// GetBehaviourAnimation and GetBehaviourFloat.
	/// </summary>
	private Hashtable	_behaviour;
	
	private ScriptQueue	_script				= null;
	private TextMeshScript	_text				= null;
	
	private PlayerBase	_interactingPlayer	= null;
	private EntityBase	_entityBase			= null;
	
	/// <summary>
	/// Tells CancelInteraction whether the NPC has already left its idle pose and must play the
	/// talk-to-idle transition back.
	/// </summary>
	private bool		_startedTalking		= false;
	/// <summary>
	/// Keeps CancelInteraction from running twice in one interaction; IdleSay clears it again.
	/// </summary>
	private bool		_cancelInteraction	= false;
	
	// Idle animations
	private bool		_isIdling				= false;
	private float		_idleAnimationTimer		= 0;
	private float		_idleAnimationFrequency	= 0;
	
	// Stool animated along with the NPC
	public Animation _HACK_STOOL;
	
	public override InteractableObject.InteractionType GetInteractionType()
	{
		return InteractableObject.InteractionType.Talk;
	}
	
	public override void Start()
	{
		base.Start();
		
		_startedTalking = false;
		_cancelInteraction = false;
		_isIdling = true;
		_idleAnimationTimer = 0;
		
		// EntityBase is added at runtime so its blend-and-redirect helpers can drive the graphics'
		// Animation.
		_entityBase = _graphics.AddComponent<EntityBase>();
		_entityBase._animation = _graphics.GetComponent<Animation>();
		
		// Set up behaviours
		if (_name == string.Empty || _name == "None")
		{
			Debug.LogError("No name was set for NPC (\"" + name +  "\").");
		}

		// Set all behaviours to be non-mixing
		_behaviour = (Hashtable)MM.Get._behaveManager.GetBehaviour("CommonNPC/" + _name);
		AnimationState an = null;
		// The transitions play once, while the talk and idle clips loop until something else is
		// crossfaded in.
		an = GetBehaviourAnimation("IdleToTalkAnimation");	if (an)	an.wrapMode = WrapMode.Once;
		an = GetBehaviourAnimation("TalkToIdleAnimation");	if (an)	an.wrapMode = WrapMode.Once;
		an = GetBehaviourAnimation("TalkAnimation");		if (an) an.wrapMode = WrapMode.Loop;
		an = GetBehaviourAnimation("IdleAnimation");		if (an) an.wrapMode = WrapMode.Loop;
		
		
		SetInteractCollision();
		
		Transform t = transform.Find("InteractGUIText");
		if (t)	_text = t.GetComponent<TextMeshScript>();
		
		_script = new ScriptQueue();
		// Starts the idle chatter loop at once.
		_script.Enqueue(new ActionEvent(IdleSay));
		
		_idleAnimationFrequency = GetBehaviourFloat("IdleAnimationExtraFrequency", 5);
		
		if(_HACK_STOOL )
		{
			_HACK_STOOL.Play("stoolSpinIn");
		}
	}
	
	/// <summary>
	/// Replaces the base Update entirely, so there is no pause check and no SearchPlayers; this
	/// method does its own player search.
	/// </summary>
	public override void Update()
	{
		// A cancel press returns early, so _script does not advance on that frame.
		if( _interactingPlayer != null && _interactingPlayer.GetInput().GetButtonDown(InputLayout.Button.CANCEL) )
		{
			CancelInteraction();
			return;
		}
		
		// Make sure text is hidden when aborting the interaction
		if (_cancelInteraction)
			_text.Disable();
		
		// Find out which players intersect this object
		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
		{
			// While _active, the NPC is popped from every player, so it is not offered again
			// mid-conversation.
			if (pb._aabb.Intersects(_aabb) && _active == false)
			{
				// If the player doesn't already have the object in his list of interactions, push it
				if (!pb.CheckInteractableObject(this))
					pb.PushInteractableObject(this);

				// Show GUI
				if (_guiObject != null)
					_guiObject.Show();
			}
			else if (pb.CheckInteractableObject(this))
			{
				// If he did, pop it
				pb.PopInteractableObject(this);

				// Hide GUI
				if (_guiObject != null)
					_guiObject.Hide();
			}
		}

		if (_script != null)
			_script.Update();		
		
		if (_isIdling)
			UpdateIdleAnimations();
		
		// Advances the chained animations queued by blendInAnimPlusRedirect.
		_entityBase.updateAnimRedirects();
	}
	
	/// <summary>
	/// Left empty because this class never calls the base Update that would call it.
	/// </summary>
	protected override void UpdateActive()
	{
	}
	
	public override bool Interact(PlayerBase p)
	{
		// If this NPC isn't currently active, start interaction from scratch
		if (_active == false)
		{
			_active = true;
			_isIdling = false;
			
			_text.Disable();
			
			_interactingPlayer = p;
			_cancelInteraction = false;
			_startedTalking = false;
			// Zeroes horizontal speed so the player stops before the scripted walk takes over.
			_interactingPlayer._speed.x = 0f;
		
			_script = new ScriptQueue();
			
			if (_guiObject != null)
				_guiObject.Hide();
			
			Vector3 targetPos = transform.FindChild("PlayerTargetPosition").position;
			// Only x and y come from the marker; z stays at the player's own depth.
			targetPos.z = p._aabb._position.z;
			
			// Make the player walk towards the PlayerTargetPosition object in front of this NPC
			_interactingPlayer.ControlClearQueue();
			
			_interactingPlayer.ControlStart(null);
			_interactingPlayer.ControlIdle(null, 0.25f);			
			_interactingPlayer.ControlRunTo(null, targetPos);
			_interactingPlayer.ControlIdle(null, 0.25f);

			_interactingPlayer.ControlEnqueue( new ActionEvent( () => {
				_interactingPlayer = p;
				_interactingPlayer.TurnToDirection(_playerDirection);
			} ) );
			
			_interactingPlayer.ControlIdle(null, 0.25f);
			// Talking starts only after the walk, turn and short idles in the player's control
			// queue have finished.
			_interactingPlayer.ControlEnqueue( new ActionEvent( StartNPCInteraction ));
		}
		
		return true;
	}
	
	// Function for when player walks off, or otherwise cancels the interaction
	private void CancelInteraction()
	{
		if (_cancelInteraction == false)
		{
			_cancelInteraction = true;
			
			_interactingPlayer.PopInteractableObject(this);
			
			if (_guiObject != null)
				_guiObject.Hide();
			
			_interactingPlayer.ControlClearQueue();
			_interactingPlayer.ControlEnd(null);
			_interactingPlayer.CrossFadeAnim("temp_idle", 0.1f);
			
			// If this is not an instant cancel (i.e. the player didn't even walk to the NPC, only interact))
			_script = new ScriptQueue();
			// A cancel before StartNPCInteraction ran goes straight to IdleSay; after it ran,
			// connections fire and the NPC blends back to idle first.
			if (_startedTalking)
			{
				AnimationState idleToTalkState = GetBehaviourAnimation("IdleToTalkAnimation");
				AnimationState talkToIdleState = GetBehaviourAnimation("TalkToIdleAnimation");
				float idleToTalkStateLength = idleToTalkState ? idleToTalkState.length : 0;
				float talkToIdleStateLength = talkToIdleState ? talkToIdleState.length : 0;

				_script.Enqueue( new ActionEvent( Trigger ) );
				_script.Enqueue( new WaitSecondsEvent(idleToTalkStateLength) );
				_script.Enqueue( new ActionEvent( StartIdling ) );
				_script.Enqueue( new WaitSecondsEvent(talkToIdleStateLength) );
			}
			
			_script.Enqueue( new ActionEvent( IdleSay ) );
		}
	}
	
	private void StartNPCInteraction()
	{
		AnimationState idleToTalkState = GetBehaviourAnimation("IdleToTalkAnimation");
		AnimationState talkToIdleState = GetBehaviourAnimation("TalkToIdleAnimation");
		float talkToIdleStateLength = 0;
		if (talkToIdleState)
			talkToIdleStateLength = talkToIdleState.length;
		
		_script = new ScriptQueue();
		_script.Enqueue( new ActionEvent(() => { _startedTalking = true; }) );
		_script.Enqueue( new ActionEvent(StartTalking) );
		// Waits for the idle-to-talk clip plus a margin, with at least 0.2 seconds: a 0.05 s clip
		// waits 0.2 s, a 1.2 s clip waits 1.3 s.
		_script.Enqueue( new WaitSecondsEvent(Mathf.Max(0.1f, idleToTalkState.length)+0.1f));
		_script.Enqueue( _text.StartShowText((string)_behaviour["MainText"], 0, _interactingPlayer, _textWaitTime) );
		_script.Enqueue( new ActionEvent( () => {
			_interactingPlayer.ControlEnd(null);
		}));
		// Event connections fire only after the main text has been shown and control is back with
		// the player.
		_script.Enqueue( new ActionEvent( Trigger ) );
		_script.Enqueue( new ActionEvent( StartIdling ) );
		_script.Enqueue( new WaitSecondsEvent(talkToIdleStateLength) );
		_script.Enqueue( new ActionEvent( IdleSay ) );
	}
	
	private void Trigger()
	{
		EventScript es = GetComponent<EventScript>();
		
		if (es)
			es.TriggerEventConnections();
	}
	
	private void IdleSay()
	{
		// Clears every interaction flag, so this also ends a cancelled or finished conversation.
		_active = false;
		_interactingPlayer = null;
		_startedTalking = false;
		_cancelInteraction = false;
		_isIdling = true;
		
		ArrayList a = (ArrayList)_behaviour["IdleText"];
		// With no "IdleText" entry, no new queue is created and the chatter loop stops.
		if (a != null)
		{
			// Random.Range with int arguments excludes the upper bound, so the index stays within
			// 0 to Count-1.
			string s = (string)a[Random.Range(0, a.Count)];
			
			_script = new ScriptQueue();
			_script.Enqueue( new WaitSecondsEvent(Random.Range(2f, 10f)));
			_script.Enqueue( _text.StartShowText(s, 1, null ));
			_script.Enqueue( new ActionEvent( IdleSay ) );
		}
	}
	
	private void StartTalking()
	{
		AnimationState idleToTalkState = GetBehaviourAnimation("IdleToTalkAnimation");
		AnimationState talkState = GetBehaviourAnimation("TalkAnimation");
		
		if (idleToTalkState == null)
		{
			Debug.LogError("NPC missing idle-to-talk animation.");
		}
		
		if (talkState == null)
		{
			Debug.LogError("NPC missing talk animation.");
		}
		
		float blendInTime = GetBehaviourFloat("IdleToTalkAnimationCrossfade", 0);
		float blendOutTime = GetBehaviourFloat("TalkAnimationCrossfade", 0);

		// Plays idle-to-talk and then hands over to the looping talk clip, with separate blend
		// times for each step.
		_entityBase.blendInAnimPlusRedirect(idleToTalkState.name, talkState.name, blendInTime, blendOutTime);	
		
		if( _HACK_STOOL )
		{
			_HACK_STOOL.CrossFade("stoolSpinOut", 0.0f);
		}
	}
	
	private void StartIdling()
	{
		AnimationState idleState = GetBehaviourAnimation("IdleAnimation");
		AnimationState talkToIdleState = GetBehaviourAnimation("TalkToIdleAnimation");
		
		if (idleState == null)
		{
			Debug.LogError("NPC missing idle animation.");
		}
		
		float blendInTime = GetBehaviourFloat("TalkToIdleAnimationCrossfade", 0);
		float blendOutTime = GetBehaviourFloat("IdleAnimationCrossfade", 0);
		
		if( talkToIdleState)
		{
			_entityBase.blendInAnimPlusRedirect(talkToIdleState.name, idleState.name, blendInTime, blendOutTime);	
		}
		else
		{
			// Without a transition clip, crossfades straight to the idle loop.
			_entityBase.CrossFadeAnim(idleState.name, blendOutTime);	
		}
		
		if( _HACK_STOOL )
		{
			_HACK_STOOL.CrossFade("stoolSpinIn", 0.0f);
		}
	}
	
	// Plays occasional variations on the idle animation.
	private void		UpdateIdleAnimations()
	{
		// The timer restarts each time it passes the frequency, which defaults to 5 seconds.
		_idleAnimationTimer += PidTimer._deltaTime;
		if (_idleAnimationTimer > _idleAnimationFrequency)
		{
			_idleAnimationTimer = 0;

			string s = (string)_behaviour["IdleAnimationExtra"];
			if (s != null)
			{
			}
		}
	}

	// Returns an AnimationState specified by the value in the behaviour array
	private AnimationState GetBehaviourAnimation(string name)
	{
		object o = _behaviour[name];
		
		// Returns null when the graphics have no Animation or the key is missing.
		return (_entityBase._animation != null && o != null ? _entityBase._animation[(string)o] : null);
	}
	
	// Returns a float-parsed string value in the behaviour array
	private float GetBehaviourFloat(string id, float defaultValue)
	{
		object o = _behaviour[id];
		// A missing key gives the default; a value that is present must be a numeric string, or
		// float.Parse throws.
		return (o != null ? float.Parse((string)o) : defaultValue);
	}
}
