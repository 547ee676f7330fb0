/*
 * Swaps an armless NPC for an armed one once the arms are collected. ActivateArms folds away the
 * armless model, unfolds the armed one, opens the door, sets the flag and a checkpoint, then
 * destroys this object. When the flag is already set on Start, the same end state is reached one
 * frame later without animation. FinalChange gives the first dialog actor the armed model's
 * animation and sets it to Happy.
 */
using UnityEngine;
using System.Collections;

public class SittingRoomArmlessNPC : MonoBehaviour, IInstanceReferencee
{
	public FoldBehavior									_armFold;
	public FoldBehavior									_armLessFold;
	public DialogController								_dialog;
	public LivingroomDoorLight							_door;
	public AudioClip									_foldInOut;
	
	private void Start() {
		_armFold.animation.Play("happy_idle_dialog");
		_armFold.animation["happy_idle_dialog"].time = 0.1f;
		_armFold.gameObject.SetActiveRecursively( false );
		
		// Standard
		_armFold.animation["happy_idle_dialog"].wrapMode = WrapMode.Loop;
		_armFold.animation["happy_talk_dialog"].wrapMode = WrapMode.Loop;
		_armFold.animation["happy_listen_dialog"].wrapMode = WrapMode.Loop;
		_armFold.animation["happy_enter_dialog"].wrapMode = WrapMode.ClampForever;
		_armFold.animation["happy_exit_dialog"].wrapMode = WrapMode.ClampForever;
		
		// Returning with the arms already collected skips the animated sequence.
		if (MM.Get._gameState.GetFlag("sittingroom_arms_collected")) {
			StartCoroutine( WaitFirstFrame() );
		}
	}
	
	private IEnumerator WaitFirstFrame() {
		yield return 0; // Guarantee that the dialog controller initializes the arm full with animation.
		_armLessFold.gameObject.SetActiveRecursively( false );
		FinalChange( true );
		
		_door.OpenDoor();
		
		Destroy( gameObject );
	}
	
	public void ActivateArms() {
		StartCoroutine( ArmAnimation() );
		MM.Get._gameState.SetFlag( "sittingroom_arms_collected", true );
		
		// The checkpoint uses player 0's position, or player 1's when GetPlayer(0) returns null.
		PlayerBase player = MM.Get._playerManager.GetPlayer(0);
		if (player == null ) {
			player = MM.Get._playerManager.GetPlayer(1);
		}
		MM.Get._gameState.SetCheckPoint( player._position, player._dir );
	}
	
	private IEnumerator ArmAnimation() {
		MM.Get._audioManager.PlaySound( _foldInOut, false, transform.position);
		
		_armLessFold.Fold();
		// The door opens after the armless fold-in time, plus one second, plus the armed fold-out
		// time.
		yield return new WaitForSeconds( _armLessFold._foldInSeconds );
		_armLessFold.gameObject.SetActiveRecursively( false );
		yield return new WaitForSeconds( 1.0f );
		FinalChange( false );
		yield return new WaitForSeconds( _armFold._foldOutInSeconds  );
		_door.OpenDoor();
		Destroy( gameObject );
	}
	
	private void FinalChange( bool force ) {
		_armFold.gameObject.SetActiveRecursively( true );
		_armFold.FoldOut();
		if (force) {
			// With force set, the fold is jumped straight to fully unfolded instead of animating.
			_armFold.SetT( 1.0f );
		}
		
		_dialog._npcs[0]._animation = _armFold.animation;
		_dialog._npcs[0].SetState( Actor.ActorState.Happy );
	}

	public void ResolveReferences()
	{
		_armFold = ActivationControl.ResolveReference(_armFold);
		_armLessFold = ActivationControl.ResolveReference(_armLessFold);
		_dialog = ActivationControl.ResolveReference(_dialog);
		_door = ActivationControl.ResolveReference(_door);
	}
}
