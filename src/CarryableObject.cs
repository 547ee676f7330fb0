/*
 * Lets a player pick up this object, carry it in the right hand, and later drop or throw it.
 * Interact records the carrier, finds the hand attachment bone and starts a 0.3 second delay.
 * UpdateActive parents the object to the hand when that delay ends, then eases it into a fixed
 * hand pose each frame. Detach undoes the pickup by restoring the parent saved in Start, and both
 * Throw and OnPlayerDied go through it. SearchPlayers adds this object to, or removes it from,
 * each player's interactable list and shows or hides the prompt.
 */
using UnityEngine;

public class CarryableObject : InteractableObject {
	public AudioClip _pickUpSound;
	
	/// <summary>
	/// Parent at Start time; Detach puts the object back under it, so a dropped object returns to
	/// its original place in the hierarchy.
	/// </summary>
	private Transform _startParent;
	private PlayerBase _player;
	private float _pickupDir;
	private Transform _parent = null;
	/// <summary>
	/// Countdown until the object is parented to the hand; Interact sets it to 0.3 and it stays at
	/// -1 before any pickup.
	/// </summary>
	private float _pickupDelay = -1f;

	public override int Priority(){
		return 1;
	}

	public override void Start() {
		base.Start ();
		_startParent = transform.parent;
	}

	protected override void UpdateActive(){
		
		if (_disabled){
			return;
		}

		float dt = PidTimer._deltaTime;
		
		
		// Pickup animation
		if (_pickupDelay > 0.0f){
			
			_pickupDelay -= dt;
			
			if (_pickupDelay <= 0.0f){
				// The object is parented only when the countdown crosses zero, so it stays in
				// place while the carrier reaches for it.
				transform.parent = _parent;
			}
			
		}
		else{
			// Each frame closes 6*dt of the remaining gap; at dt 0.02 that is 12 percent, so the
			// object eases toward a small offset in hand space rather than snapping to it.
			transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(0, 0, 0.05f), 6f * dt);
			// The target pose depends on _pickupDir: with -1 it is Euler(-90, 90, 0) and with +1
			// it is Euler(90, -90, 0).
			transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.Euler(_pickupDir*90.0f, -_pickupDir*90.0f, 0.0f), 6f * dt);
		}
	}
	
	public override bool Interact(PlayerBase p) {
		
		if (_disabled){
			return true;
		}
		
		_active = true;
		_player = p;
		
		// Hand bone on the carrier's skeleton; UpdateActive parents the object to it once
		// _pickupDelay runs out.
		_parent = _player._graphics.FindChild("Player_Root/Player_Hips/Player_Spine/Player_Spine1/Player_Spine2/Player_RightShoulder/Player_RightArm/Player_RightForeArm/Player_RightForeArmRoll/Player_RightHand/box_align");
		_pickupDelay = 0.3f;
		

		if (gameObject.GetComponent<MovableObject>()){
			gameObject.GetComponent<MovableObject>().PlayerPickup();
		}
		
		// Example: if the object's right axis points to +x (so +1) and the player faces -1,
		// _pickupDir is -1.
		_pickupDir = -1.0f;
		if (transform.right.x > 0){
			_pickupDir = 1.0f;
		}
		_pickupDir *= _player._dir;
		
		SetInUse(_player, true);

		if (_pickUpSound != null){
			MM.Get._audioManager.PlaySound(_pickUpSound, false, transform);
		}

		return true;
		
	}

	public override bool CanInteract(PlayerBase p) {
		
		// An attached MovableObject can veto the pickup before the base class checks are run.
		if (gameObject.GetComponent<MovableObject>() && !gameObject.GetComponent<MovableObject>().IsInteractable()){
			return false;
		}

		return base.CanInteract (p);
	}

	public void Throw (Vector3 speed) {

		// Detaching first returns the object to its start parent before MovableObject receives the
		// throw speed.
		Detach();

		if (gameObject.GetComponent<MovableObject>()){
			gameObject.GetComponent<MovableObject>().PlayerThrow(speed);
		}
	}

	public void Detach () {

		_active = false;
		_player = null;

		gameObject.transform.parent = _startParent;

		SetNotInUse();
	}

	public void OnPlayerDied () {
		// A zero speed turns the throw into a plain drop.
		Throw (Vector3.zero);
	}

	public void EnableObject () {
		_disabled = false;
	}

	public void DisableObject () {
		// Only the current carrier is told; after Detach _player is null, so no player is
		// notified.
		if (_player){		
			_player.CarriedObjectDisabled();
		}
		_disabled = true;
	}

	public override InteractableObject.InteractionType GetInteractionType(){
		return InteractableObject.InteractionType.Carry;
	}

	public override void SearchPlayers (){
	
		bool foundAny = false;
		foreach (PlayerBase player in MM.Get._playerManager.GetPlayers()){

			if (CanInteract(player)){

				// The object counts as in front if it lies ahead of the player's centre, or at
				// most half of the player's x extent behind it. Example: player at x 0, _dir 1,
				// extent 1, object at -0.4 gives -0.4 + 0.5 = 0.1 > 0.
				if (player._aabb.Intersects(_aabb) && 
					player._dir * (_aabb._position.x - player._aabb._position.x)  + player._aabb._extents.x*0.5f > 0){
				
					// Is front
				
					// Add if not yet added
					if (!player.IsInteracting()){
						
						// This check keeps the same object from being pushed twice onto one
						// player's list.
						if (!player.CheckInteractableObject(this)){
							player.PushInteractableObject(this);
						}
				
						// The prompt is wanted only when this object is the player's top-priority
						// candidate and the player can interact at all.
						foundAny = player.CheckIsHighestPriorityInteractableObject(this) && player.IsCanInteract();
					}
				}
				else{
					// Not front
					// Remove from list
				
					if (player.CheckInteractableObject(this)){
						// An object that leaves the overlap, or falls behind the player, is
						// removed from that player's list.
						player.PopInteractableObject(this);
					}
				}
			}
		}

		// Show gui?
		if (_guiObject != null){
		
			if (foundAny){
				_guiObject.Show();
			}
			else{
				_guiObject.Hide();
			}
		}
	}
}
