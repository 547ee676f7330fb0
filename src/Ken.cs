/*
 * Drives a walking enemy through a state machine. First comes an intro, during which its eyes are
 * pulled out and every player's input and HUD are off. After that it loops: walk a random
 * distance, fold away, stay hidden, then reappear near a player. Update samples a root-motion
 * curve at the looping walk clip's phase and turns the change into horizontal movement, so
 * position follows the animation rather than a fixed speed. SetState runs entry actions when a
 * state is entered, while the step from INTRO to SEARCH is done inline in Update. Touching a
 * player deals damage unless every corner of the player is behind Block geometry.
 */
using System;
using System.Linq;
using UnityEngine;

public class Ken : EntityBase, ICollisionBehaviour, IInstanceReferencee {
	private enum State {
		NONE,
		INTRO,
		TELEPORT_IN,
		SEARCH,
		TELEPORT_OUT,
		TELEPORTING,
	}

	/// <summary>
	/// Name of the looping walk clip; its normalized time is the phase Update feeds into the
	/// root-motion curve.
	/// </summary>
	private const string TAKE_NAME = "Take 003";

	/// <summary>
	/// Minimum seconds between smash-dialog lines started from SEARCH; OnHitObstacle can start one
	/// sooner if none is playing.
	/// </summary>
	public float _smashDialogInterval = 3f;

	public Damage _damage;

	public KensEye[] _eyes;
	public Transform _meshEyeL;
	public Transform _meshEyeR;

	public GameObject _sparksGameObject;

	public AudioClip[] _audioPullOutEyes;
	public AudioClip[] _audioSteps;
	public AudioClip[] _audioSmashDialog;
	public AudioClip _audioSmash;
	public AudioClip _audioTeleportIn;
	public AudioClip _audioTeleportOut;
	private AudioObject _audioObjectSmashDialog;
	/// <summary>
	/// Start sets this to -999, so the first SEARCH frame may play a dialog line at once.
	/// </summary>
	private float _audioSmashTimestamp;


	private Transform _graphics;
	private Transform _collision;
	private Transform _rotate;
	private FoldBehavior _foldBehaior;
	private RootMotionCurve _rootMotionCurve;

	private State _state;

	/// <summary>
	/// Previous sample of the root-motion X curve; Update subtracts it from the current sample to
	/// get this frame's movement.
	/// </summary>
	private float _rootMotionDelta;
	private int _collisionLayer;

	/// <summary>
	/// Sign of walking direction along X: -1 after the intro, then set by Teleport from the
	/// target's side.
	/// </summary>
	private float _direction;
	private float _walkDistance;

	private float _teleportTimer;
	/// <summary>
	/// Counts teleport searches where all ten tries failed. Above 10, in coop with every player
	/// alive, the minimum spawn distance drops from 5 to 2.5. Reset when TELEPORTING is entered.
	/// </summary>
	private int _antiCheatTimer;

	/// <summary>
	/// Ramp from 0 to 1 that multiplies walk speed in SEARCH; only INTRO sets it back to 0.
	/// </summary>
	private float _animationSpeed;

	CollisionBehavior.Type ICollisionBehaviour._type {
		get { return CollisionBehavior.Type.enemy; }
	}
	void ICollisionBehaviour.OnTouch (ICollisionBehaviour icb, 
	                     CollisionBehavior.CollisionArgs args) {

		// Only the first contact frame with a player is handled.
		if (args._collisionType == CollisionBehavior.CollisionType.enter && icb is PlayerBase) {

			int layerBlock = 1<<LayerMask.NameToLayer("Block");
			PlayerBase playerBase = icb as PlayerBase;
			bool enableCollision = false;

			// A nonzero smoke-bomb value skips the corner tests, so the player takes no damage.
			if (playerBase._inSmokeBomb == 0f) {
				// Tests the four corners of the player's tight box, each pulled 0.2 inward: i=0
				// bottom-left, 1 bottom-right, 2 top-left, 3 top-right. A clear line from 4 units
				// toward -Z to any corner means that corner is exposed, which is enough for
				// damage.
				for (int i = 0; i < 4; i++) {
					Vector3 position = playerBase._tightAABB._position;
					if (i % 2 == 0) {
						position.x -= playerBase._tightAABB._extents.x - 0.2f;
					} else {
						position.x += playerBase._tightAABB._extents.x - 0.2f;
					}

					if (i < 2) {
						position.y -= playerBase._tightAABB._extents.y - 0.2f;
					} else {
						position.y += playerBase._tightAABB._extents.y - 0.2f;
					}
					if (!Physics.Linecast(position - Vector3.forward * 4f, position, layerBlock)) {
						enableCollision = true;
						break;
					}
				}
			}

			if (enableCollision) {
				playerBase.TakeDamage(new Damage(_damage, Vector3.zero));
			}
		}
	}

	public void ResolveReferences(){
		for(int i=0; i<_eyes.Length; ++i){
			_eyes[i] = ActivationControl.ResolveReference(_eyes[i]);
		}
		_sparksGameObject = ActivationControl.ResolveReference(_sparksGameObject);
	}

	override public void Start () {
		base.Start();

		// The chained lookups assume _Fold/_Rotate with _Graphics and _Collision children exist.
		_rotate = transform.FindChild("_Fold/_Rotate");
		_graphics = _rotate.FindChild("_Graphics");
		_collision = _rotate.FindChild("_Collision");
		_foldBehaior = transform.FindChild("_Fold").GetComponent<FoldBehavior>();
		_animation = _graphics.GetComponent<Animation>();
		_rootMotionCurve = _graphics.GetComponent<RootMotionCurve>();
		_collision.GetComponent<CollisionBehavior>().RegisterListner(this);

		// Seeds the previous sample at curve time 0, so the first Update delta is measured from
		// the clip start.
		_rootMotionDelta = _rootMotionCurve._positionX.Evaluate(0f);
		_collisionLayer = Masks.Get("Collidable");
		_direction = 0f;
		_teleportTimer = 0f;
		_antiCheatTimer = 0;
		_audioSmashTimestamp = -999f;

		_animation[TAKE_NAME].wrapMode = WrapMode.Loop;
		_animation["eye_off"].wrapMode = WrapMode.Once;

		// Players stay frozen with the HUD hidden until Update sees the walk clip take over from
		// eye_off.
		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers()) {
			pb.GetInput().SetAllInputDisabled(true);
			pb._hud.SetVisible(false);
		}

		_state = State.NONE;
		SetState(State.INTRO);
	}

	/// <summary>
	/// Runs the entry actions of newState, then stores it; the old state is not read. SEARCH
	/// restores normal clip speed, TELEPORT_OUT starts folding and freezes the clip, TELEPORTING
	/// resets both timers and hides the body, and TELEPORT_IN shows it.
	/// </summary>
	private void SetState(State newState) {

		switch(newState) {
		case State.INTRO:
			SetVisible(true);
			// eye_off plays once and then redirects to the walk clip; Update's INTRO branch
			// detects that switch.
			blendInAnimPlusRedirect("eye_off", TAKE_NAME, 0f, 0.4f);
			_animationSpeed = 0f;
			MM.Get._audioManager.PlaySound(_audioPullOutEyes[UnityEngine.Random.Range(0, _audioPullOutEyes.Length)], false, transform.position);
			// Sparks stay off during the intro and are turned on when the walk begins.
			_sparksGameObject.GetComponent<ParticleSystem>().enableEmission = false;
			break;
		case State.SEARCH:
			_animation[TAKE_NAME].speed = 1f;
			break;
		case State.TELEPORT_OUT:
			_foldBehaior.ForceFold();
			MM.Get._audioManager.PlaySound(_audioTeleportIn, false, transform.position);
			_animation[TAKE_NAME].speed = 0f;
			break;
		case State.TELEPORTING:
			_teleportTimer = 0f;
			_antiCheatTimer = 0;
			SetVisible(false);
			break;
		case State.TELEPORT_IN:
			SetVisible(true);
			break;
		}

		_state = newState;
	}
	
	override public void Update() {
		if( PidTimer._isPaused )
			return;
		
		base.Update();

		float detlaTime = PidTimer._deltaTime;
		float deltaRootMotionX = 0f;

		// Calculate root motion delta
		float currentRootMotionX = _rootMotionCurve._positionX.Evaluate(_animation[TAKE_NAME].normalizedTime % 1f);
		deltaRootMotionX = currentRootMotionX - _rootMotionDelta;
		// A negative delta means the clip wrapped. The delta is then the rest of the curve up to
		// time 1 plus the part from time 0 to now. Example: curve 0 to 10, last sample 9.5,
		// current 0.5 gives (10 - 9.5) + (0.5 - 0) = 1.
		if( deltaRootMotionX < 0f)
			deltaRootMotionX = _rootMotionCurve._positionX.Evaluate(1f) - _rootMotionDelta + (currentRootMotionX - _rootMotionCurve._positionX.Evaluate(0f));

		_rootMotionDelta = currentRootMotionX;

		switch(_state) {
		case State.INTRO:
			if(_animation.IsPlaying("eye_off")) {
				float t = _animation["eye_off"].time;
				// Past 4.9 s into eye_off, each eye is begun on the left mesh if its _nr is 0,
				// otherwise on the right; this repeats every frame until the clip ends.
				if( t > 4.9f) {
					foreach(KensEye eye in _eyes) {
						if(eye._nr == 0)
							eye.Begin(_meshEyeL);
						else
							eye.Begin(_meshEyeR);
					}
				}

			}else if(_animation.IsPlaying(TAKE_NAME)) {
				// The walk clip has taken over: face -X, pick a walk distance, start sparks, hand
				// control back, and enter SEARCH without going through SetState.
				_direction = -1f;
				_rotate.localEulerAngles = new Vector3(0f, 180f, 0f);
				_walkDistance = GetWalkDistance();
				_sparksGameObject.GetComponent<ParticleSystem>().enableEmission = true;

				foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers()) {
					pb.GetInput().SetAllInputDisabled(false);
					pb._hud.SetVisible(true);
				}
				_state = State.SEARCH;
			}

			foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers()) {
				pb.TurnHat();
			}

			break;
		case State.TELEPORT_OUT: {
			// Hiding waits until the fold has finished.
			if (!_foldBehaior.IsFolding()) {
				SetState(State.TELEPORTING);

			}

			break;
		}
		case State.TELEPORTING: {

			_teleportTimer += detlaTime;
			// After 0.5 s hidden, a position is tried every frame until one succeeds and Teleport
			// leaves this state.
			if (_teleportTimer > 0.5f) {
				
				// Set target position
				PlayerBase targetPlayerBase = null;
				// Half the time the target is the player nearest a point 1.5 above Ken; otherwise
				// it is a random player.
				if(UnityEngine.Random.value < 0.5f) {
					targetPlayerBase = MM.Get._playerManager.GetClosestPlayer(transform.position + Vector3.up * 1.5f);
				}else {
					targetPlayerBase = MM.Get._playerManager.GetRandomPlayer();
				}

				if(targetPlayerBase != null) {

					// Floors sit at y = -2, -6, -10 and -14, and the first one below the target's
					// box centre is used; for example, a player at y -5 gets floor -6. A failed
					// search there still ends the loop, so lower floors are not tried.
					for(int i=0; i<4; ++i ) {

						float floor = -2f - 4 * i;

						if(targetPlayerBase._aabb._position.y > floor) {
							
							Vector3 position;
							if( GetNewTeleportPosition( targetPlayerBase, floor, out position)) {

								position.z = transform.position.z;
								// Ken faces toward the target.
								float direction = Mathf.Sign(targetPlayerBase._aabb._position.x - position.x);

								Teleport(position, direction);
							}

							break;
						}
					}
				}
			}

			break;
		}
		case State.TELEPORT_IN: {
			
			if( ! _foldBehaior.IsFolding()) {
				SetState(State.SEARCH);
			}
			
			break;
		}
		case State.SEARCH: {

			// Blend in animation speed to avoid instant speed blast when PlayerBase gets closer
			_animationSpeed = Mathf.Clamp01( _animationSpeed + detlaTime * 2f);

			// Closest playerbase
			PlayerBase closestPlayerBase = MM.Get._playerManager.GetClosestPlayer(transform.position);
			if(closestPlayerBase != null ) {
				// Clip speed rises from 0.75 at 2 units from the nearest player to 1.5 at 7 or
				// more, scaled by the ramp. Example: 4.5 units gives 0.75 + 0.75 × (2.5 / 5) =
				// 1.125.
				_animation[TAKE_NAME].speed = (0.75f + 0.75f * Mathf.Clamp01( ((closestPlayerBase._aabb._position - transform.position).magnitude - 2f) / 5f)) * _animationSpeed;
			}

			Vector3 p = transform.position;
			// The curve delta is scaled by the graphics X scale and signed by the walking
			// direction.
			float deltaX = deltaRootMotionX * _graphics.localScale.x * _direction;
			p.x += deltaX;
			transform.position = p;

			_walkDistance -= Mathf.Abs(deltaX);

			// A collidable within 2 units ahead at height 1.5, or a used-up walk budget, ends the
			// walk.
			bool wall = Physics.Raycast(p + Vector3.up * 1.5f, Vector3.right * _direction, 2f, _collisionLayer );
			if( wall || _walkDistance <= 0f ) {
				SetState( State.TELEPORT_OUT);
			}

			if(PidTimer._time - _audioSmashTimestamp > _smashDialogInterval) {

				if( _audioObjectSmashDialog == null || ! _audioObjectSmashDialog._source.isPlaying ) {
					_audioObjectSmashDialog = MM.Get._audioManager.PlaySound(_audioSmashDialog[UnityEngine.Random.Range(0, _audioSmashDialog.Length)], false, transform.position);
					_audioSmashTimestamp = PidTimer._time;
				}
			}

			break;
		}
		}

		updateAnimRedirects();
	}

	/// <summary>
	/// TELEPORT_IN is entered first so the body becomes visible. Ken is then placed and faced along
	/// direction (rotation 0 for +1, 180 for -1), and the walk clip starts frozen at a random phase
	/// while the fold opens. SEARCH restores clip speed once fold-out ends.
	/// </summary>
	private void Teleport( Vector3 position, float direction) {
		
		SetState(State.TELEPORT_IN);

		transform.position = position;
		
		_direction = Mathf.Sign(direction);
		_rotate.localEulerAngles = new Vector3(0f, _direction > 0.5f ? 0 : 180, 0f);
		PlayAnim(TAKE_NAME);
		_animation[TAKE_NAME].normalizedTime = UnityEngine.Random.value;
		_animation[TAKE_NAME].speed = 0f;
		_foldBehaior.ForceFoldOut();

		MM.Get._audioManager.PlaySound(_audioTeleportOut, false, transform.position);

		_walkDistance = GetWalkDistance();
	}

	private float GetWalkDistance() {
		return UnityEngine.Random.Range(8f, 12f);
	}

	/// <summary>
	/// Rays cast left and right at floor+1 from the player's X measure the room on each side: 2
	/// less than the hit distance, or 12 if clear. A side is chosen with odds proportional to its
	/// room beyond the minimum distance. Example: right hit at 8 gives 6, usable 1; left clear
	/// gives 12, usable 7; left is chosen with odds 7/8. A random X is then taken between the
	/// minimum distance and the wall. Ten tries are made; on failure, position stays zero.
	/// </summary>
	private bool GetNewTeleportPosition( PlayerBase targetPlayer, float floor, out Vector3 position) {

		position = Vector3.zero;

		float minTeleportDistance = 5f;

		if(MM.Get._gameManager.IsCoop() && MM.Get._playerManager.AllAlive() && _antiCheatTimer > 10) {
			minTeleportDistance = 2.5f;
		}

		// Trace ideal position
		float distanceLeft = 12f;
		float distanceRight = 12f;
		
		Vector3 traceFloor = targetPlayer._aabb._position;
		traceFloor.y = floor + 1f;

		RaycastHit hit;
		if(Physics.Raycast(traceFloor, Vector3.right, out hit, 12f, _collisionLayer)) {
			distanceRight = hit.distance - 2f;
		}
		
		if(Physics.Raycast(traceFloor, Vector3.left, out hit, 12f, _collisionLayer) ) {
			distanceLeft = hit.distance - 2f;
		}

		float distanceLeftUsable = Mathf.Max(0f, distanceLeft - minTeleportDistance);
		float distanceRightUsable = Mathf.Max(0f, distanceRight - minTeleportDistance);

		if( distanceLeftUsable > 0f || distanceRightUsable > 0f) {
			for(int i=0; i<10; ++i) {

				float x0 = 0f;
				float x1 = 0f;

				bool left = UnityEngine.Random.value < distanceLeftUsable / (distanceLeftUsable + distanceRightUsable);

				if( left) {
					x0 = targetPlayer._aabb._position.x - distanceLeft;
					x1 = targetPlayer._aabb._position.x - minTeleportDistance;
				}else {
					x0 = targetPlayer._aabb._position.x + minTeleportDistance;
					x1 = targetPlayer._aabb._position.x + distanceRight;
				}

				// The far end is capped at x 17 on either side.
				x1 = Mathf.Min(x1, 17f);

				Vector3 newPosition = new Vector3();
				newPosition.x = Mathf.Lerp(x0, x1, UnityEngine.Random.value);
				newPosition.y = floor;
				// Z is set to 0 here; the caller replaces it with Ken's own Z.
				newPosition.z = 0f;

				// A null result from the ranged closest-player query accepts the spot.
				if( MM.Get._playerManager.GetClosestPlayer(newPosition, minTeleportDistance) == null) {
					position = newPosition;
					return true;
				}
			}
			// Counted only when there was usable room and all ten tries failed.
			_antiCheatTimer++;
		}

		return false;
	}

	/// <summary>
	/// Called by KenObstacle on impact. Plays the smash at the obstacle and starts a dialog line if
	/// none is playing, without checking _smashDialogInterval.
	/// </summary>
	public void OnHitObstacle(Vector3 position) {
		MM.Get._audioManager.PlaySound(_audioSmash, false, position);

		if( _audioObjectSmashDialog == null || ! _audioObjectSmashDialog._source.isPlaying ) {
			_audioObjectSmashDialog = MM.Get._audioManager.PlaySound(_audioSmashDialog[UnityEngine.Random.Range(0, _audioSmashDialog.Length)], false, transform.position);
			_audioSmashTimestamp = PidTimer._time;
		}
	}

	/// <summary>
	/// Footstep sound, reached through KenAnimationCallback.StepCallback.
	/// </summary>
	public void OnStep() {
		MM.Get._audioManager.PlaySound(_audioSteps[UnityEngine.Random.Range(0, _audioSteps.Length)], false, transform.position);
	}

	/// <summary>
	/// Graphics and collision are toggled together, so a hidden Ken has no active collision either.
	/// </summary>
	private void SetVisible(bool b) {
		_graphics.gameObject.SetActiveRecursively(b);
		_collision.gameObject.SetActiveRecursively(b);
	}
}
