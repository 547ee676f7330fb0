/*
 * Drives a rooftop elevator through a one-way sequence of states. WAIT lasts until every player
 * stands inside and a grounded player presses interact. WALK_INTO_ELEVATOR then scripts the
 * players in, and MOVE descends to _stopLimit. In JUMP_DOWN the elevator stops, and hard landings
 * by players push it down further. If the projected drop passes _fallLimit it enters FREE_FALL
 * until _floorLimit, then IMPACT, and after a delay the door loads the next level. Each frame's
 * movement is stored in _deltaMovement and applied on the next Update; attached players read the
 * same delta through GetDeltaMovement. OnTouch sets the per-player "inside" flags, and FixedUpdate
 * clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * The RooftopElevator is a moving platform script.
 */
public class RooftopElevator : MonoBehaviour, IAttachablePlatform, ICollisionBehaviour, IInstanceReferencee
{
	/// <summary>
	/// The elevator can be in different states. This states describe
	/// the behavior of the elevator.
	/// </summary>
	private enum State
	{
		NO_STATE,
		WAIT,
		WALK_INTO_ELEVATOR,
		MOVE,
		JUMP_DOWN,
		FREE_FALL,
		IMPACT
    }

	public float 				_stopLimit;
	public float 				_fallLimit;
	public float 				_floorLimit;

	public CameraModifier 		_modifierOnFreeFall;
	public GUIWorldScript		_guiScript;
	public Animation 			_doorAnimation;
	public Transform			_rotatingWheel;

	public GameObject			_effectStop;
	public GameObject			_effectFreefall;

	public DoorVolume			_door;

	/// <summary>
	/// Seconds elapsed since entering IMPACT; compared against _timeTilLevelLoadAfterImpact.
	/// </summary>
	private float 				_timer;
	private State 				_state;
	private Vector3	 			_newPosition;
	/// <summary>
	/// Movement computed in the previous Update that has not yet been applied to the transform. It
	/// is also the delta handed to attached players.
	/// </summary>
	private Vector3 			_deltaMovement;
	private float 				_speed;
	private PlayerBase 			_interactingPlayer;
	/// <summary>
	/// Set by OnTouch in WAIT for player numbers 0 and 1 and cleared in FixedUpdate, so each flag
	/// only reflects contacts since the last fixed step.
	/// </summary>
	private bool				_playerInsideA;
	private bool				_playerInsideB;

	public AudioClip			_audioAmb1;
	public AudioClip			_audioAmb2;
	public AudioClip			_audioStart;
	public AudioClip			_audioLoop;
	public AudioClip			_audioStop;
	public AudioClip			_audioCrash;
	public AudioClip[]			_audioJump;
	public AudioClip			_audioJumpFall;
	public AudioClip			_audioPushButton;
		
	private AudioObject			_audioObjectAmb1;
	private AudioObject			_audioObjectAmb2;
	private AudioObject			_audioObjectLoop;
	private AudioObject			_audioObjectFall;

	private Vector3				_oldPosition;
	/// <summary>
	/// Number of players whose scripted walk-in has finished. It is reset on entering WAIT, and
	/// reaching the player count triggers MOVE.
	/// </summary>
	private int					_playerCount;
	
	public float _timeTilLevelLoadAfterImpact = 3;

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	private void Start()
	{
		// Both child collision volumes report to this object's OnTouch, which is how it learns who
		// is standing inside.
		transform.FindChild("_Collision").GetComponent<CollisionBehavior>().RegisterListner(this, CollisionBehavior.Category.attach);
		transform.FindChild("_CollisionFloor").GetComponent<CollisionBehavior>().RegisterListner(this, CollisionBehavior.Category.attach);

		_audioObjectAmb1 = MM.Get._audioManager.PlaySound(_audioAmb1, true, transform);
		
		_speed = 0.0f;
		_newPosition = transform.position;
		_deltaMovement = Vector3.zero;
		
		// The wall stays off until MOVE, so players can walk in while waiting.
		transform.FindChild("_Collision/_Wall").gameObject.SetActiveRecursively(false);
		_doorAnimation["Take 001"].wrapMode = WrapMode.Once;
		// The door animation is frozen at speed 0 here and started by setting speed 1 on entering
		// MOVE.
		_doorAnimation["Take 001"].speed = 0.0f;

		_guiScript.Hide();
		SetControlsEnabled( true );
		
		_effectStop.SetActiveRecursively( false );
		_effectFreefall.SetActiveRecursively( false );
		
		SetState( State.WAIT );
	}

	/// <summary>
	/// Destroy this instance.
	/// </summary>
	public void OnDestroy()
	{
		// Release audio objects.
		AudioObject.Release(ref _audioObjectAmb1);
		AudioObject.Release(ref _audioObjectAmb2);
		AudioObject.Release(ref _audioObjectLoop);
		AudioObject.Release(ref _audioObjectFall);
		
		// It might be not save to leave controls disabled.
		SetControlsEnabled( true );
	}

	/// <summary>
	/// Sets the state.
	/// </summary>
	/// <param name="newState">New state.</param>
	private void SetState(State newState) {
		// Entering the current state again does nothing. Start still runs the WAIT branch, because
		// _state begins at NO_STATE.
		if (_state == newState) {
			return;
		}	
	
		_state = newState;
		switch (_state) {
			case State.WAIT: {				
				foreach (PlayerBase player_ in MM.Get._playerManager.GetPlayers()) {
					player_._hud.SetVisible( true );
					player_.ControlClearQueue();
					player_.ControlEnd( null );
					player_.PlayAnim( "temp_idle" );
					// Resets the walk-in count so that an interrupted walk-in starts counting from
					// zero again.
					_playerCount = 0;
				}
			} break;
			case State.WALK_INTO_ELEVATOR: {
				_guiScript.Hide();
				
				foreach (PlayerBase player_ in MM.Get._playerManager.GetPlayers()) {
					// The interacting player runs to one unit above the elevator origin, and every
					// other player to 1.5 units left of that. Airborne non-interacting players are
					// slow-teleported there with their speed zeroed instead of running.
					Vector3 target_ = transform.position + Vector3.up;
					bool teleport_ = false;
					if (player_ != _interactingPlayer) {
						target_ += Vector3.right * -1.5f;
						if (!player_.IsOnGround()) {
							teleport_ = true;
							player_.SlowTeleport( target_, 1.0f, true);
							player_._speed = Vector2.zero;
						}
					}
			
					player_.ControlClearQueue();
					player_.ControlStart( null );
				
					if (!teleport_) {
						player_.ControlRunTo( null, target_ );
						player_.ControlIdle( null, 0.5f );
						if (player_ == _interactingPlayer) {
							// The interacting player faces right, waits, then plays the push
							// animation while a coroutine times the button sound.
							player_.ControlEnqueue(new ActionEvent(delegate { _interactingPlayer.TurnToDirection( 1.0f ); }));
							player_.ControlIdle( null, 0.5f );
							player_.ControlEnqueue(new ActionEvent(delegate { StartCoroutine(PlayPushButtonSound( _interactingPlayer )); }));
							player_.ControlPlayAnimation( null, "kurt_push" );
							player_.ControlIdle( null, 0.5f );
						}
					}
					
					// Queued last, so it fires only after each player's scripted actions have
					// finished; OnPlayerIsInsideElevator switches to MOVE once all have reported.
					player_.ControlEnqueue(new ActionEvent(OnPlayerIsInsideElevator));
				}
			} break;
			case State.MOVE: {
				transform.FindChild("_Collision/_Wall").gameObject.SetActiveRecursively(true);
				transform.FindChild("_ShakeStart").GetComponent<CameraModifier>().Trigger();
				
				_doorAnimation["Take 001"].speed = 1.0f;
				
				// Starting slightly negative makes the elevator rise briefly before descending.
				// Speed climbs by 1 per second, so it reaches zero after 0.15 s and the 3.0 cap
				// after 3.15 s.
				_speed = -0.15f;
				
				MM.Get._audioManager.PlaySound(_audioStart, false, transform);
				_audioObjectLoop = MM.Get._audioManager.PlaySound(_audioLoop, true, transform);
				_audioObjectAmb2 = MM.Get._audioManager.PlaySound(_audioAmb2, true, transform);
				// The first ambience is replaced by the second ambience and the motor loop.
				AudioObject.Release(ref _audioObjectAmb1);
				
				foreach (PlayerBase player_ in MM.Get._playerManager.GetPlayers()) {
					player_.ControlClearQueue();
					player_.ControlEnd( null );
				}
			} break;
			case State.JUMP_DOWN: {
				// The elevator halts here; only player landings in OnTouch give it speed again,
				// which then decays at 25 units per second squared.
				_speed = 0.0f;
				
				AudioObject.Release(ref _audioObjectLoop);
				MM.Get._audioManager.PlaySound(_audioStop, false, transform);
				
				_effectStop.SetActiveRecursively( true );
				ParticleEmitter[] pes = _effectStop.GetComponentsInChildren<ParticleEmitter>();
				foreach (ParticleEmitter pe in pes) {
					pe.emit = true;
				}
			
				transform.FindChild("_ShakeStop").GetComponent<CameraModifier>().Trigger();
			} break;
			case State.FREE_FALL: {
				_audioObjectFall = MM.Get._audioManager.PlaySound(_audioJumpFall, false, transform);
				
				// The EventAction(Activate) does a force reset on the modifier, making it not smoothable ... even
				// then it was declared as smoothable. For sanity reasons we declare this modifier __NOT_AS__  smoothable
				// and perfom a force activate. This could result in a jittering camera.
				_modifierOnFreeFall.OnActivateEvent(new EventAction(EventAction.EventActionType.Activate));
				transform.FindChild("_ShakeFreeFall").GetComponent<CameraModifier>().Trigger();
				// Raises the camera smoother's speed limit so the camera can keep up with a fall
				// of up to 50 units per second.
				MM.Get._cameraManager.GetCurrentCamera()._cameraEffectTrackSmoother._maxSpeed = Vector3.one * 150.0f;
				
				SetControlsEnabled( false );
				
				_effectFreefall.SetActiveRecursively( true );
			} break;
			case State.IMPACT: {
				_speed = 0.0f;
				MM.Get._audioManager.PlaySound(_audioCrash, false, transform);
				SetControlsEnabled( true );
				
				// Restarts the countdown to the level load.
				_timer = 0;
			} break;
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() {
		if (PidTimer._isPaused) {
			return;	
		}
		
		float deltaTime_ = PidTimer._deltaTime;
	
		_newPosition = transform.position;
		switch (_state) {
			case State.WAIT: {
				
			} break;
			case State.WALK_INTO_ELEVATOR: {
				foreach (PlayerBase player in MM.Get._playerManager.GetPlayers()) {
					// If any player leaves scripted control during the walk-in, the sequence falls
					// back to WAIT.
					if (!player.IsControlledByScript()) {
						SetState( State.WAIT );
						break;
					}
				}
			} break;
			case State.MOVE: {
				_newPosition += Vector3.down * deltaTime_ * _speed;
				_speed = Mathf.Min( _speed + deltaTime_, 3.0f );
			
				if (_newPosition.y < _stopLimit) {
					SetState( State.JUMP_DOWN );
				}
			} break;
			case State.JUMP_DOWN: {
				_newPosition += Vector3.down * deltaTime_ * _speed;
				// Example: a push of speed 10 decays to zero in 0.4 s after covering 10 × 0.4 / 2
				// = 2 units.
				_speed = Mathf.Max( 0.0f, _speed - deltaTime_ * 25.0f );
			} break;
			case State.FREE_FALL: {
				_speed = Mathf.Min( _speed + deltaTime_ * 150.0f, 50.0f );
				_newPosition += Vector3.down * deltaTime_ * _speed;
				// The check adds the pending delta because the elevator's true next position is
				// _newPosition plus the unapplied _deltaMovement.
				if (_newPosition.y + _deltaMovement.y <= _floorLimit) {
					// Rewrites the pending delta so this frame's application lands exactly on
					// _floorLimit; _newPosition equals the current position, so the next delta
					// becomes zero.
					_deltaMovement.y = _floorLimit - transform.position.y;
					_newPosition = transform.position;
					SetState( State.IMPACT );
				}
				
				foreach (PlayerBase player_ in MM.Get._playerManager.GetPlayers() ) {
					player_._aabb._position = ClampPlayerPositionToInsideElevator( player_._aabb._position );
					player_._position = ClampPlayerPositionToInsideElevator( player_._position );
					player_._newPosition = ClampPlayerPositionToInsideElevator( player_._newPosition );
				}
				
				MM.Get._fade._flashColor = Color.black;
				// The black flash is 0 while the elevator is 3 or more units above the floor and
				// reaches full strength at 2.5 units. For example, at 2.75 units it is 0.5.
				MM.Get._fade.Flash = Mathf.Clamp01( (_floorLimit + 3.0f -_newPosition.y) / 0.5f );
			} break;
			case State.IMPACT: {
				_timer += deltaTime_;
				if (_timer > _timeTilLevelLoadAfterImpact) {
					_door.LoadLevel();
				}
			} break;
		}
		
		
		// The wheel turns slowly while moving, fast in free fall, and not at all otherwise.
		float wheelSpeed_ = 0.0f;
		if (_state == State.MOVE) {
			wheelSpeed_ = 0.3f;	
		} 
		if (_state == State.FREE_FALL) {
			wheelSpeed_ = 25.0f;
		}
		
		_rotatingWheel.RotateAround(Vector3.forward, wheelSpeed_ * deltaTime_);
		
		// The prompt is shown only while every player is counted inside, and hidden as soon as one
		// is not.
		bool allInside_ = IsAllPlayersInside();
		if (allInside_ && !_guiScript.IsShowing()) {
			_guiScript.Show();
		} else if (!allInside_ && _guiScript.IsShowing()) {
			_guiScript.Hide();
		}
		
		_oldPosition = transform.position;
		// Applies last frame's movement and then stores this frame's, so the transform lags the
		// computed position by one Update.
		transform.position = transform.position + _deltaMovement;
		_deltaMovement = _newPosition - _oldPosition;
	}

	private Vector3 ClampPlayerPositionToInsideElevator( Vector3 position ) {
		// Uses the position the elevator will have after its pending delta, and keeps each player
		// 4 to 7 units above it.
		Vector3 elevatorPosition_ = transform.position + _deltaMovement;
		position.y = Mathf.Clamp( position.y, elevatorPosition_.y + 4.0f, elevatorPosition_.y + 7.0f );
		
		return position;
	}
	
	private IEnumerator PlayPushButtonSound( PlayerBase pb )
	{
		AnimationState state_ = pb._animation["kurt_push"];
		
		// Waits until the push animation passes about 1.73 s before playing the button sound at
		// the player's position.
		while ( state_.time < 1.7333333f) {
			yield return null;
		}
		
		MM.Get._audioManager.PlaySound(_audioPushButton, false, pb._aabb._position);
	}
	
	private void SetControlsEnabled( bool b ) {
		foreach (PlayerBase player_ in MM.Get._playerManager.GetPlayers() ) {
			// Assumes each player's input is a StubController and toggles the buttons on the
			// controller it wraps.
			Controller ctrl_ = ((StubController)player_.GetInput()).ActualController;
			ctrl_.SetButtonEnabled( InputLayout.Button.INTERACT, b );
			ctrl_.SetButtonEnabled( InputLayout.Button.JUMP, b );
			ctrl_.SetButtonEnabled( InputLayout.Button.THROW, b );
		}	
	}
	
	private void OnPlayerIsInsideElevator() {
		_playerCount++;
		if (_playerCount >= MM.Get._playerManager.GetPlayers().Count) {
			SetState( State.MOVE );	
		}		
	}
	
	private bool IsAllPlayersInside() {
		int count_ = 0;
		if (_playerInsideA) {
			count_++;
		}
		if (_playerInsideB) {
			count_++;
		}
		// Only the flags for players 0 and 1 are counted. A single player needs one flag, two
		// players need both, and zero players yields false.
		return (count_ > 0 && count_ == MM.Get._playerManager.GetPlayers().Count);
	}

	/// <summary>
	/// Draw the debug lines.
	/// </summary>
	public void OnDrawGizmos() 
	{
		// Draws the three height limits as long horizontal lines when the gameplay layer is shown
		// in the editor.
		if (EditorInterface.Get._layerGameplay)
		{
			Gizmos.color = Color.green;
		    Gizmos.DrawLine(new Vector3(-1000, _stopLimit, 0), new Vector3(1000, _stopLimit, 0));
			Gizmos.DrawLine(new Vector3(-1000, _fallLimit, 0), new Vector3(1000, _fallLimit, 0));
			Gizmos.DrawLine(new Vector3(-1000, _floorLimit, 0), new Vector3(1000, _floorLimit, 0));
		}
	}

	/// <summary>
	/// The fixed update.
	/// </summary>
	private void FixedUpdate() {
		_playerInsideA = false;
		_playerInsideB = false;
	}


#region ICollisionBehaviour	
	public CollisionBehavior.Type _type {
		get { return CollisionBehavior.Type.noType; }
	}

	public void OnTouch( ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args ) {
		if (icb._type == CollisionBehavior.Type.player) {
			PlayerBase collider_ = icb as PlayerBase;
			switch (_state) {
				case State.WAIT: {
					if (collider_._playerNum == 0) {
						_playerInsideA = true;
					}
					if (collider_._playerNum == 1) {
						_playerInsideB = true;
					}
					
					if (collider_.IsOnGround() && collider_.GetInput().GetButtonDown(InputLayout.Button.INTERACT) && IsAllPlayersInside()) {
						_interactingPlayer = collider_;
						SetState( State.WALK_INTO_ELEVATOR );
					}
				} break;
				case State.JUMP_DOWN: {
					if (args._collisionType == CollisionBehavior.CollisionType.enter && args._myCollisionBehavior._id.Equals("inner") && collider_._speed.y < -2.0f) {
						// A landing only counts when entering the "inner" volume while falling
						// faster than 2. The new speed is 1.1 times the larger of the current
						// speed and the fall speed, at least 9, then scaled by 0.9 in co-op while
						// players are alive, which can lower it to 8.1.
						_speed = Mathf.Max( _speed, Mathf.Abs( collider_._speed.y ) ) * 1.1f;
						_speed = Mathf.Max( 9.0f, _speed );
						
						if (MM.Get._gameManager.IsCoop() && MM.Get._playerManager.IsAlive()) {
							_speed *= 0.9f;
						}
					
						// Subtracts the stopping distance v²/(2·25) at the JUMP_DOWN deceleration.
						// For example, a speed of 10 projects a drop of 2 units.
						float height_ = transform.position.y - 0.5f * _speed * _speed / 25.0f;
						if (height_ < _fallLimit) {
							// If the projected stop lies below _fallLimit, the speed is doubled
							// and the elevator switches to free fall. Otherwise the jump only
							// plays a random jump sound and a shake.
							_speed *= 2.0f;
							SetState( State.FREE_FALL );
						} else {
							MM.Get._audioManager.PlaySound(_audioJump[UnityEngine.Random.Range(0, _audioJump.Length)], false, transform);
							transform.FindChild("_ShakeJump").GetComponent<CameraModifier>().Trigger();
						}
					}	
				} break;
			}
		}
	}
#endregion

#region IAttachablePlatform
	
	public float GetDotLimit() {
		return -1.0f;
	}
	
	public Vector3 GetDeltaMovement( Vector3 point ) {
		if (_state == State.FREE_FALL) {
			// During free fall, attached players get an extra unit of downward movement on top of
			// the elevator's delta; the clamp in Update bounds their height.
			return _deltaMovement + Vector3.down * 1.0f;
		}
		
		return _deltaMovement;
	}
	
	public Quaternion GetDeltaRotation( Vector3 point ) {
		return Quaternion.identity;
	}

#endregion

	public void ResolveReferences()
	{
		// The door is resolved through ActivationControl along with the other instance references.
		_door = ActivationControl.ResolveReference(_door);
	}
}
