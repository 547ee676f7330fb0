/*
 * Runs the chest-opening cutscene. On use, every player is revived and frozen, the other players
 * are moved to a dialog marker, and the user walks to the chest through a queue of control
 * actions. The last queued action starts a borrowed opening clip on the player and the chest's own
 * clip. While that clip plays, UpdateActive drives the player's position from the RootMotionCurve,
 * tells the cutscene once partway through, and calls Exit when the clip ends. Exit gives control
 * back to all players and leaves the chest disabled. SetOpen puts the chest straight into its
 * opened state without the cutscene.
 */
using UnityEngine;

public class InteractableChest : InteractableObject {
	public CutsceneCave _cutscene;
	public AudioClip _audio;
	
	private PlayerBase _interactingPlayer;
	private RootMotionCurve _rmc;
	private Vector3 _delta;
	/// <summary>
	/// Becomes true only once the player's opening clip has been seen playing, so the frames before
	/// the clip starts never call Exit.
	/// </summary>
	private bool _bice = false;
	private bool _float = false;
	private bool _chestOpened = false;

	public override void Start() {
		base.Start();
		SetInteractCollision();

		_rmc = GetComponent<RootMotionCurve>();
	}

	public override bool Interact(PlayerBase p) {
		
		_active = true;
		
		MM.Get._playerManager.ReviveAllPlayers();
		_interactingPlayer = p;
		Vector3 chestPos = transform.position;
		// The chest position is flattened to z 0 to serve as the run target for the player.
		chestPos.z = 0.0f;
		_cutscene.OnInteract(p);
		
		// Move players
		foreach (PlayerBase player in MM.Get._playerManager.GetPlayers()){
			if (player != _interactingPlayer){		
				// Each other player takes on the interacting player's collision settings and moves
				// to the second dialog target, facing along that target's right x.
				player.CopyCollision(_interactingPlayer);
				player.SlowTeleport(_cutscene._dialog.GetTargetTransform(1).position, _cutscene._dialog.GetTargetTransform(1).right.x, true);
			}
			player._speed = Vector3.zero;			
			player.ControlStart(null);
		}		

		// Collision stays off for the whole cutscene; only Exit turns it back on.
		_interactingPlayer._collide = false;
		_interactingPlayer.ControlClearQueue();
		_interactingPlayer.ControlRunTo(null, chestPos);
		_interactingPlayer.ControlIdle(null, 0.25f);
		// The queued actions run in order: run to the chest, wait 0.25 s, face +x, wait 0.75 s,
		// then open the chest.
		_interactingPlayer.ControlEnqueue(new ActionEvent(delegate() {
			_interactingPlayer.TurnToDirection(1.0f);
		}));

		// Open chest
		_interactingPlayer.ControlIdle(null, 0.75f);
		_interactingPlayer.ControlEnqueue(new ActionEvent(OnPlayerIsReadyToOpenChest));

		
		return true;
		
	}

	void OnPlayerIsReadyToOpenChest () {
		
		// The chest's own clip is copied onto the player under a new name; Exit removes it again.
		_interactingPlayer._animation.AddClip(animation.GetClip("opend_chest"), "cave_chest_open");
		AnimationState anim = _interactingPlayer._animation["cave_chest_open"];
		anim.wrapMode = WrapMode.Once;
		
		_interactingPlayer.CrossFadeAnim ("cave_chest_open", 0.6f);
		
		_delta.x = _rmc._positionX.Evaluate(0.0f)*1.5f;
		_delta.y = _rmc._positionY.Evaluate(0.0f)*1.5f;
		_delta.z = 0.0f;
		
		// Storing curve(0)*1.5 minus the start position makes the player start exactly where they
		// stand. Example: curve(0) = 0 and player at (5,2) gives _delta (-5,-2); a later curve
		// value of 1 in x places the player at 1.5 - (-5) = 6.5, y 2.
		_delta = _delta - _interactingPlayer._aabb._position;

		// Open chest animation
		Animation chestAnim = transform.FindChild("_Graphics/chest").animation;
		chestAnim["opend_chest"].wrapMode = WrapMode.Once;
		chestAnim.Play("opend_chest");
		
		Vector3 pos = transform.position;
		pos.z = 0.0f;
		MM.Get._audioManager.PlaySound(_audio, false, pos);
		
		_bice = _float = false;
	}

	protected override void UpdateActive() {

		if (_interactingPlayer._animation.IsPlaying("cave_chest_open")){
			
			AnimationState anim = _interactingPlayer._animation["cave_chest_open"];
			
			// The position is driven only before the clip's last instant; the time is normalised
			// to 0..1 before the curves are sampled.
			if (anim.time < anim.length - float.Epsilon){
				
				float dTime = anim.time/anim.length;
				Vector3 deltaV = Vector3.zero;
				deltaV.x = _rmc._positionX.Evaluate(dTime)*1.5f;
				deltaV.y = _rmc._positionY.Evaluate(dTime)*1.5f;
				deltaV.z = 0.0f;
				
				// Move player
				_interactingPlayer._aabb._position = deltaV-_delta;
				_interactingPlayer._position = _interactingPlayer._newPosition = _interactingPlayer._aabb._position;
			}
			
			// _chestOpened makes the cutscene callback fire only once, after the clip passes this
			// fixed time.
			if (_chestOpened == false && anim.time > 1.8666667f){
				_chestOpened = true;
				_cutscene.OnChestOpened();
			}
			
			if (!_float && _interactingPlayer._animation.IsPlaying("float")){
			}

			
			_bice = true;
			
		}
		else if (_bice){
			_bice = false;
			// The clip has stopped after playing, so the sequence is wound up exactly once.
			Exit();
		}
	}
	
	public void Exit () {
		
		if (_active && _interactingPlayer != null){
			// _disabled is set before control is released; SetOpen sets the same flag.
			_disabled = true;		
			_interactingPlayer._collide = true;
			
			_interactingPlayer._animation.RemoveClip("cave_chest_open");


			_active = false;
		
			foreach (PlayerBase player in MM.Get._playerManager.GetPlayers()){
				player.ControlClearQueue();
				player.ControlEnd(null);
			}
		}
	}



	public void SetOpen ()
	{
		Animation chestAnim = transform.FindChild("_Graphics/chest").animation;
		chestAnim["opend_chest"].wrapMode = WrapMode.Once;
		chestAnim.Play("opend_chest");
		// The clip time is pushed far past its start right after Play.
		chestAnim["opend_chest"].time = 999.0f;
		
		_disabled = true;
	}

	
	

	public override InteractableObject.InteractionType GetInteractionType(){
		return InteractableObject.InteractionType.Use;
	}
}
