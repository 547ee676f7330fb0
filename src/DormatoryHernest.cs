using UnityEngine;
using System.Collections;

/**
 * At the beginning of the game Hernest is standing in the Dormatory and teleports away. We use this script to
 * destroy hernest is the player actually teleported. We also don't activate him when the player has already been in
 * the Dormatory.
 */
public class DormatoryHernest : MonoBehaviour {
	
	private const string HERNEST_FLAG = "hernest_spoken_dormatory";
	private FoldBehavior _fold;

	/// <summary>
	/// A returning visit finds the flag already set, so Hernest is hidden at once instead of
	/// waiting for a teleport.
	/// </summary>
	private void Start() {
		if (MM.Get._gameState.GetFlag(HERNEST_FLAG)) {
			gameObject.SetActiveRecursively( false );
			
			// Clearing these keeps ActivationControl from switching the object back on after it
			// was hidden here.
			ActivationControl activationControl_ = GetComponent<ActivationControl>();
			activationControl_._deactivateMonoBehavior = false;
			activationControl_._deactivateAnimation = false;
			activationControl_._deactivateGameObject = false;
		} else {
			_fold = GetComponent<FoldBehavior>();
		}
	}
	
	public void TeleportAway() {
		MM.Get._gameState.SetFlag(HERNEST_FLAG, true);
		_fold.ForceFold();
		StartCoroutine( Deactivate() );
	}
	
	private IEnumerator Deactivate() {
		// Waits until the fold has fully closed (T reaches exactly 0) so the object does not
		// vanish mid-animation.
		while (_fold.GetT() != 0.0f) {
			yield return 0;
		} 
		gameObject.SetActiveRecursively( false );
		
		ActivationControl activationControl_ = GetComponent<ActivationControl>();
		activationControl_._deactivateMonoBehavior = false;
		activationControl_._deactivateAnimation = false;
		activationControl_._deactivateGameObject = false;
	}
}
