/*
 * Moves players between two linked vent shafts. Interact either starts a player crawling into this
 * shaft or starts an exit. Once everyone required is inside, the door closes and every occupant is
 * teleported to _link, and their VentState entries move to _link's list. At _link, the next
 * interaction makes the player jump or fall out. Door motion and follow-up actions run through
 * _script, which UpdateActive advances each frame. The two ActivationControls are referenced on
 * entry and released on exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VentShaftScript : InteractableObject , IInstanceReferencee
{
	enum VentType
	{
		DEPTH			= 0, 
		LEFT			= 1, 
		RIGHT			= 2, 
		TOP				= 3, 
		TOPDEPTH		= 4
	};

	[System.Serializable]
	class VentState
	{
		public PlayerBase player;
		public bool _inVentshaft;
		
		public VentState( PlayerBase pb, bool entering, bool invent, bool exiting )
		{
			player = pb;
			_inVentshaft = invent;
		}
	};

	/// <summary>
	/// Seconds after the last player leaves (_lastExit, set in DisableVentshaft) before CanInteract
	/// allows use again.
	/// </summary>
	const float ExitDelay = 2;
	
	/// <summary>
	/// Used when the entering player is not the camera controller: UpdateActive waits COOP_TIME,
	/// then keeps the camera on this shaft for CAM_TIME before teleporting.
	/// </summary>
	const float COOP_TIME = 0.75f;
	const float CAM_TIME = 1.25f;
	
	public VentShaftScript _link;
	
	Transform _ctrl;
	bool _open;
	public bool _doorInUse;
	
	CameraMutatorStatic _ventFocusMutator;
	CameraMutatorTimed _ventMoveMutator;
	
	public AudioClip _audioEnter;
	public AudioClip _audioExit;
	public AudioClip _audioCrawl;
	public AudioClip _audioCrawlStop;
	
	AudioObject _audioObjectCrawl;

	GameObject _blocker;

	VentType ventType;

	ScriptQueue _script = new ScriptQueue();
	float _lastExit;
	/// <summary>
	/// Entries are removed on exit and handed over to _link's list in TeleportPlayer.
	/// </summary>
	List<VentState> _playersInVentshaft = new List<VentState>();

	Vector3 _cameraLockPos;

	public void Awake()
	{
		if( GetComponent<ActivationControl>() != null )
		{
			GetComponent<ActivationControl>().AddLinks<VentShaftScript>( new VentShaftScript[] { _link } );
		}
	}

	public override bool CanInteract( PlayerBase p )
	{
		return ( InUse(p) == false && p.IsOnGround() && Time.time - _lastExit > ExitDelay );
	}

	float _crawlTime;
	float _crawlTimeMax;

	public override void Update()
	{
		base.Update();

		if( PidTimer._isPaused )
		{
			return;
		}

		if( _crawlTime > -1 )
		{
			_crawlTime -= PidTimer._deltaTime;
		}

		if( _audioObjectCrawl != null )
		{
			// The ratio falls from 1 to 0, so the looping crawl sound moves from _link, where the
			// crawl started, to this shaft.
			_audioObjectCrawl.transform.position = Vector3.Lerp( transform.position, _link.transform.position, Mathf.Clamp01( _crawlTime / _crawlTimeMax ) );
			if( _crawlTime <= 0 )
			{
				_forceShowGUI = true;
				if( _audioObjectCrawl != null )
				{
					MM.Get._audioManager.PlaySound( _audioCrawlStop, false, transform.position );
				}
				AudioObject.Release( ref _audioObjectCrawl );
			}
		}
	}

	float _coopTimer;
	float _cameraTimer;

	protected override void UpdateActive()
	{
		_script.Update();

		// Occupancy is cleared and rebuilt every frame from the current list.
		SetNotInUse();
		
		foreach( VentState vs in _playersInVentshaft )
		{
			SetInUse( vs.player, true );
		}

		bool shouldTeleport = true;

		// With both co-op players alive, teleporting waits until exactly two players are listed
		// and both are inside. Otherwise one listed player is enough, subject to the camera delay.
		if( MM.Get._gameManager.IsCoop() && MM.Get._playerManager.AllAlive() )
		{
			if( _playersInVentshaft.Count == 2 )
			{
				foreach( VentState vs in _playersInVentshaft )
				{
					if( vs._inVentshaft == false )
					{
						shouldTeleport = false;
					}
				}
			}
			else
			{
				shouldTeleport = false;
			}
		}
		else
		{
			if( _playersInVentshaft.Count == 1 )
			{
				if( _cameraTimer > 0 && MM.Get._gameManager.IsCoop() )
				{
					// The co-op timer counts down first. Only then is the camera focused while the
					// camera timer runs down, and teleporting stays blocked throughout.
					_coopTimer = Mathf.Max( _coopTimer - PidTimer._deltaTime, 0 );

					shouldTeleport = false;
					if( _coopTimer == 0 )
					{
						CameraFocus();
						_cameraTimer = Mathf.Max( _cameraTimer - PidTimer._deltaTime, 0 );
					}
				}
				else
				{
					foreach( VentState vs in _playersInVentshaft )
					{
						if( vs._inVentshaft == false )
						{
							shouldTeleport = false;
						}
					}
				}
			}
			else
			{
				shouldTeleport = false;
			}
		}

		if( shouldTeleport == true )
		{
			_script.Add( new UpdateEvent( CloseShaft() ) ).Add( new ActionEvent( delegate { Teleport(); } ) );		
		}

		// With nobody inside, the door is closed and the shaft stops receiving UpdateActive.
		if( _playersInVentshaft.Count == 0 )
		{
			_script.Add( new UpdateEvent( CloseShaft() ) ).Add( new ActionEvent( delegate { _active=false; } ) );
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		AudioObject.Release( ref _audioObjectCrawl );
	}

	public override void OnDisable()
	{
		base.OnDisable();
			
		if( Application.isPlaying )
		{
			if( _ventFocusMutator != null )
			{
				_ventFocusMutator.Deactivate();
			}
			if( _ventMoveMutator != null )
			{
				_ventMoveMutator.Deactivate();
			}
			
			List<VentState> enumeratedContainer = new List<VentState>( _playersInVentshaft );
			foreach( VentState vs in enumeratedContainer )
			{
				if( vs._inVentshaft == true && vs.player != null )
				{
					Debug.Log( "move out player: " + vs.player.gameObject );
					// The player is put back at its current x and y with z set to 0.
					vs.player.Teleport( new Vector3( vs.player._aabb._position.x, vs.player._aabb._position.y, 0 ), 0 );
					vs.player.ControlEnd().Update();
					vs.player.Control().Reset();
					_script.Reset();
				}
			}
			
			_playersInVentshaft.Clear();
		}

	}

	
	public override bool Interact( PlayerBase p )
	{
		if( _link )
		{
			if( _doorInUse == false || _open == false )
			{
				if( _crawlTime <= 0 )	// nothing inside that we want to crawl to
				{
					VentState vs = null;

					_forceShowGUI = false;

					// Any crawl sound still playing stops before a new entry or exit begins.
					if( _audioObjectCrawl != null )
					{
						MM.Get._audioManager.PlaySound( _audioCrawlStop, false, transform.position );
					}
					AudioObject.Release( ref _audioObjectCrawl );
	
					bool foundPlayer = false;
					foreach( VentState nvs in _playersInVentshaft )
					{
						if( nvs.player == p )
						{
							foundPlayer = true;
							vs = nvs;
							break;
						}
					}

					if( !foundPlayer )
					{
						vs = new VentState( p, false, false, false );
						_playersInVentshaft.Add( vs );
					}
	
					_active = true;
	
					// The same interaction toggles: a player outside enters, and a player already
					// inside exits.
					if( vs._inVentshaft == false )
					{
						StartEnteringPlayer( vs );
					}
					else
					{
						StartExitingPlayer( vs );
					}
					return true;
				}
			}
		}
		
		return false;
	}

	public override InteractableObject.InteractionType GetInteractionType()
	{
		return InteractableObject.InteractionType.Use;
	}	
	
	public override void Start()
	{
		base.Start();

		_ctrl = transform.Find( "ventilatoinShaft" + "/" + "ctrl_hinge" );

		// The shaft's local back direction in world space picks the type, using a dot product
		// above 0.7. An unrotated shaft gives DEPTH. If no test matches, ventType keeps its
		// default, DEPTH.
		Vector3 ventDir = transform.rotation * Vector3.back;
		if( Vector3.Dot( Vector3.back, ventDir ) > 0.7f )
		{
			ventType = VentType.DEPTH;
		}
		else if( Vector3.Dot( Vector3.left, ventDir ) > 0.7f )
		{
			ventType = VentType.RIGHT;
		}
		else if( Vector3.Dot( Vector3.right, ventDir ) > 0.7f )
		{
			ventType = VentType.LEFT;
		}
		else if( Vector3.Dot( Vector3.down, ventDir ) > 0.7f )
		{
			ventType = VentType.TOP;
		}

		_crawlTime = _crawlTimeMax = 0;
		if( _link != null )
		{
			// The crawl lasts a third of a second per unit of distance, capped at 1 s. For
			// example, 2 units gives about 0.67 s and 6 units gives 1 s.
			_crawlTimeMax = ( _link.transform.position - transform.position ).magnitude * 0.333f;
		}
		_crawlTimeMax = Mathf.Min( _crawlTimeMax, 1 );

		_positionOffset = transform.up * 0.75f + transform.forward;

		_aabb._position = _aabb._position + _positionOffset;

		// The extents are rotated and then made absolute, so the interaction box stays
		// axis-aligned while covering the shaft's turned size.
		Vector3 invRot = transform.rotation * new Vector3( 0.75f, 0.75f, 2 );
		_aabb._extents = new Vector3( Mathf.Abs( invRot.x ), Mathf.Abs( invRot.y ), Mathf.Abs( invRot.z ) );
		
		_doorClosedPos = _ctrl.position;
		// The open position sits straight up from the closed one by twice 0.6471863, about 1.29
		// units.
		_doorOpenPos = _ctrl.position + Vector3.up * 0.6471863f * 2.0f;

		if( ventType == VentType.TOP )
		{
			// TOP shafts cannot be interacted with directly; players only fall out of them.
			_disabled = true;
		}
	}

	public IEnumerable OpenShaft()
	{
		return OpenCloseShaft( true, false );
	}
	
	public IEnumerable CloseShaft()
	{
		return OpenCloseShaft( false, false );
	}

	Vector3 _doorClosedPos;
	Vector3 _doorOpenPos;

	/// <summary>
	/// The door starts from its current position, accelerates at 10 units/s², and snaps to the
	/// target once it is within 0.1. It also snaps if the distance grows, which handles
	/// overshooting or already being past the target. For example, with a 0.02 s frame the first
	/// step is 0.004 units.
	/// </summary>
	public IEnumerable OpenCloseShaft( bool openDoor, bool force )
	{
		float acceleration = 10;
		float speed = 0;

		Vector3 doorPos = _ctrl.position;
		
		Vector3 dir = Vector3.up;

		Vector3 doorDestination = _doorOpenPos;
		if( !openDoor )
		{
			dir = Vector3.down;
			doorDestination = _doorClosedPos;
		}
		
		float lastDistMagnitude = ( doorDestination - doorPos).magnitude;

		while( true )
		{
			speed += acceleration * PidTimer._deltaTime;
			
			doorPos += dir * speed * PidTimer._deltaTime;
			
			float distMagnitude = ( doorDestination - doorPos).magnitude;
			if( distMagnitude < 0.1f || lastDistMagnitude < distMagnitude )
			{
				_ctrl.position = doorDestination;
				break;
			}
			
			lastDistMagnitude = distMagnitude;
			
			_ctrl.position = doorPos;
			
			yield return new ContinueEvent();
		}

		_open = openDoor;
		_doorInUse = false;
	}

	void ActivateEvent( EventAction.EventActionType eventActionType, GameObject activator )
	{
		EventScript es = GetComponent<EventScript>();

		es.TriggerEventConnections( new EventAction( eventActionType, activator, gameObject ) );
	}

	void StartEnteringPlayer( VentState vs )
	{
		// These references are released again in DisableVentshaft.
		_link.GetComponent<ActivationControl>().AddRef();
		GetComponent<ActivationControl>().AddRef();
		
		if( MM.Get._playerManager.GetCameraController() == vs.player )
		{
			CameraFocus();
		}
		MM.Get._audioManager.PlaySound( _audioEnter, false, transform.position );

		// _script opens the door and then fires Activate. Meanwhile the player's own queue walks
		// it in, crawls it inward, and calls StopEnteringPlayer.
		_script.Reset().Add( new UpdateEvent( OpenShaft() ) ).Add( new ActionEvent( delegate { ActivateEvent( EventAction.EventActionType.Activate, vs.player.gameObject ); } ) );

		vs.player.ControlEnqueue(
			new ScriptQueue()
				.Add( vs.player.ControlRunTo( transform.position ) )
				.Add( vs.player.ControlIdle( 0 ) )
				.Add( vs.player.ControlCrawlTo( getGoal(vs) + ( transform.position - vs.player.transform.position ) ) )
				.Add( vs.player.ControlIdleCrawl( 0 ) )
				.Add( vs.player.ControlStop() )
				.Add( new ActionEvent( delegate { StopEnteringPlayer( vs ); } ) )
			);

		vs.player.ControlStart(null);
		// Damage stays off until DisableVentshaft.
		vs.player.SetCanTakeDamage( false );
	}
	
	void StopEnteringPlayer( VentState vs )
	{
		vs._inVentshaft = true;

		// The player waits for an interaction with this shaft.
		vs.player.ControlEnqueue( vs.player.ControlWaitForInteract( this ) );
		bool shouldTeleport = true;
		if( MM.Get._gameManager.IsCoop() && MM.Get._playerManager.IsAlive() )
		{
			// Only the player who does not hold the camera triggers the delayed camera focus in
			// UpdateActive.
			if( MM.Get._playerManager._cameraController != vs.player._playerNum )
			{
				_coopTimer = COOP_TIME;
				_cameraTimer = CAM_TIME;
			}
			else
			{
				_coopTimer = 0;
				_cameraTimer = 0;
			}

			if( _playersInVentshaft.Count == 2 )
			{
				foreach( VentState v in _playersInVentshaft )
				{
					if( v._inVentshaft == false )
					{
						shouldTeleport = false;
					}
				}
			}
			else
			{
				shouldTeleport = false;
			}
		}
		if( shouldTeleport == true )
		{
			_script.Add( new UpdateEvent( CloseShaft() ) ).Add( new ActionEvent( delegate { Teleport(); } ) );		
		}

	}

	void CameraFocus()
	{
		if( _ventFocusMutator == null )
		{
			_ventFocusMutator = new CameraMutatorStatic( new CameraEffectFixedLocation( transform.position ), 1, 1, _cameraOperatorPriority );
		}
		_ventFocusMutator.Activate( transform.position );
	}

	void CameraUnfocus()
	{
		if( _ventFocusMutator != null )
		{
			_ventFocusMutator.Deactivate();
		}
	}

	public float _cameraOperatorPriority = 400001;

	/// <summary>
	/// Over 2.1 s the camera blends from this shaft to a corner point and on to _link. It runs at
	/// one priority above the focus mutator, and _link then holds the camera in place.
	/// </summary>
	void CameraMove()
	{
		CameraUnfocus();

		if( _ventMoveMutator == null )
		{
			Transform a = transform;
			Transform b = _link.transform;
			if( b.position.x < a.position.x )
			{
				Transform c = a;
				a = b;
				b = c;
			}

			// The corner takes x from the leftmost shaft and y from the other. For example, shafts
			// at (0,0,0) and (10,5,4) give (0,5,2).
			Vector3 middle = new Vector3( a.position.x, b.position.y, ( a.position.z + b.position.z ) * 0.5f );

			_ventMoveMutator = new CameraMutatorTimed(
				new CameraEffectMultiBlendLinear( 
					new CameraEffectMultiBlendLinear.BlendTarget[]
					{
						new CameraEffectMultiBlendLinear.BlendTarget( new CameraEffectFixedLocation( transform.position ), 1 ),
						new CameraEffectMultiBlendLinear.BlendTarget( new CameraEffectFixedLocation( middle ), 1 ),
						new CameraEffectMultiBlendLinear.BlendTarget( new CameraEffectFixedLocation( _link.transform.position ), 1 ),
						new CameraEffectMultiBlendLinear.BlendTarget( new CameraEffectFixedLocation( _link.transform.position ), 0 ),
					}
					),
			2.1f, 0, 0, _cameraOperatorPriority+1 );

		}
		_ventMoveMutator.Activate( transform.position );

		_link.CameraFocus();

	}

	void Teleport()
	{
		if( _playersInVentshaft.Count > 0 )
		{
			CameraMove();
		}
		// The list is copied because TeleportPlayer removes entries while the loop runs.
		List<VentState> enumeratedContainer = new List<VentState>( _playersInVentshaft );
		{
			foreach( VentState vs in enumeratedContainer )
			{
				// The player's controls now wait for _link, so the next interaction there makes it
				// exit.
				vs.player.Control().Reset().Add( new ScriptEvent[] { vs.player.ControlWaitForInteract( _link ) } );
				TeleportPlayer( vs, false );
				// PlayCrawl starts the sound only once, however many players are teleported.
				_link.PlayCrawl();
			}
		}
	}
	
	void PlayCrawl()
	{
		if( _audioObjectCrawl == null )
		{
			_audioObjectCrawl = MM.Get._audioManager.PlaySound( _audioCrawl, true, _link.transform.position );

			_crawlTime = _crawlTimeMax;
		}
	}

	void TeleportPlayer( VentState vs, bool toSelf )
	{
		VentShaftScript dest = _link;

		if( toSelf )
		{
			dest = this;
		}
		
		Vector3 position = dest.transform.position;
		
		Vector3 outside = dest.transform.rotation * Vector3.back * 2.5f;
		
		// rotation*back is minus forward, so the player lands 2.5 units along the destination's
		// forward, raised by 0.15.
		position += -outside;
		position.y += 0.15f;

		vs.player.Teleport( position, -1, true );
		
		_playersInVentshaft.Remove( vs );
		dest._playersInVentshaft.Add( vs );
	}
	
	void StartExitingPlayer( VentState vs )
	{
		MM.Get._audioManager.PlaySound( _audioExit, false, transform.position );

		vs._inVentshaft = false;

		// TOP shafts drop the player out; other types jump it out toward the player_align point.
		if( ventType == VentType.TOP )
		{
			ScriptQueue sq = 
			new ScriptQueue()
				.Add( new UpdateEvent( OpenShaft() ) )
				.Add( vs.player.ControlFallTo( transform.position, Quaternion.AngleAxis( 180, Vector3.up ) ) )
				.Add( vs.player.ControlEnd() )
				.Add( new ActionEvent( delegate { StopExitingPlayer( vs ); } ) );
			
			vs.player.ControlEnqueue( sq );
		}
		else
		{
			ScriptQueue sq = 
			new ScriptQueue()	
				.Add( new UpdateEvent( OpenShaft() ) )
				.Add( new ActionEvent( delegate { ActivateEvent( EventAction.EventActionType.Activate, vs.player.gameObject ); } ) )
				.Add( vs.player.ControlJumpOutOfVent( transform.position, transform.FindChild( "ventilatoinShaft/" + "player_align" ).position ) )
				.Add( vs.player.ControlEnd() )
				.Add( new ActionEvent( delegate { StopExitingPlayer( vs ); } ) );

			vs.player.ControlEnqueue( sq );

			// need to clear the script right now
			_script.Reset();
		}
	}
	
	void StopExitingPlayer( VentState vs )
	{
		DisableVentshaft( vs );
	}

	void DisableVentshaft( VentState vs )
	{
		_link.GetComponent<ActivationControl>().Release();
		GetComponent<ActivationControl>().Release();

		_playersInVentshaft.Remove( vs );

		if( vs.player == MM.Get._playerManager.GetCameraController() )
		{
			CameraUnfocus();
		}

		vs.player.SetCanTakeDamage( true );

		// The last player out records the exit time for ExitDelay, then the door closes and the
		// shaft deactivates.
		if( _playersInVentshaft.Count == 0 )
		{
			_lastExit = Time.time;
			_script.Add( new UpdateEvent( CloseShaft() ) ).Add( new ActionEvent( delegate { _active=false; } ) );
		}
	}

	Vector3 getGoal( VentState vs )
	{		
		// The player's position is snapped onto the shaft along one axis, then pushed 3 units
		// along the shaft's forward. LEFT and RIGHT both snap x.
		Vector3 outside = -( transform.rotation * Vector3.back ) * 3;
		
		Vector3 position = vs.player._aabb._position;
		
		if( ventType == VentType.DEPTH )
		{
			position.z = transform.position.z;
		}
		else if( ventType == VentType.RIGHT )
		{
			position.x = transform.position.x;
		}
		else if( ventType == VentType.LEFT )
		{
			position.x = transform.position.x;
		}
		else if( ventType == VentType.TOP )
		{
			position.y = transform.position.y;
		}

		position += outside;
		
		return position;
	}

	public void ResolveReferences()
	{
		_link = ActivationControl.ResolveReference<VentShaftScript>( _link );
	}
}
