using UnityEngine;
using System.Collections;

/// <summary>
/// Play the wake up clip on PlayerBase 0
/// </summary>
public class CutsceneLanding : MonoBehaviour
{
	/// <summary>
	/// The animation to play on the PlayerBase
	/// </summary>
	public AnimationClip _wakeUpClip;
	/// <summary>
	/// The audio to play when animation starts
	/// </summary>
	public AudioClip _wakeUpSound;
	/// <summary>
	/// Where to position the PlayerBase
	/// </summary>
	public Transform _playerPosition;

	private void Start()
	{
		// The flag makes the wake-up play only once per game state; later loads remove this object
		// at once.
		if (MM.Get._gameState.GetFlag("landing_wakeup_played"))
		{
			Destroy(gameObject);
			return;
		}

		MM.Get._gameState.SetFlag("landing_wakeup_played", true);

		StartCoroutine(WakeupAnimation());
	}

	/// <summary>
	/// Animation sequence for PlayerBase 0 wake up
	/// </summary>
	/// <returns></returns>
	private IEnumerator WakeupAnimation()
	{
		PlayerBase interactingPlayer = MM.Get._playerManager.GetPlayer(0); // always player 1
		interactingPlayer.transform.eulerAngles = Vector3.up * -90;
		interactingPlayer._dir = 2;
		interactingPlayer._collide = false;
		interactingPlayer.ControlClearQueue();
		interactingPlayer.ControlStart(null);
		// Internal position sits 0.75 above the marker while the transform sits on it.
		interactingPlayer._newPosition = interactingPlayer._position = _playerPosition.position + Vector3.up * 0.75f;
		interactingPlayer.transform.position = _playerPosition.position;

		interactingPlayer._animation.AddClip(_wakeUpClip, "wakeUp");
		AnimationState state = interactingPlayer._animation["wakeUp"];
		state.wrapMode = WrapMode.ClampForever;
		// Speed 0 holds the first frame; with ClampForever the pose stays after the clip ends
		// until the clip is removed.
		state.speed = 0;
		interactingPlayer.PlayAnim("wakeUp");

		// The player lies still for 4 seconds before the sound plays and the clip runs at normal
		// speed.
		yield return new WaitForSeconds(4);

		MM.Get._audioManager.PlaySound(_wakeUpSound, false, _playerPosition.position);
		state.speed = 1;
		yield return new WaitForSeconds(state.length);

		interactingPlayer.ControlClearQueue();
		interactingPlayer.ControlEnd(null);
		interactingPlayer._collide = true;
		interactingPlayer.transform.eulerAngles = Vector3.up * 90;
		interactingPlayer.TurnToDirection(1);
		interactingPlayer.PlayAnim("temp_idle");
		// The clip is removed only after idle replaces it, so it is added fresh each time.
		interactingPlayer._animation.RemoveClip("wakeUp");
	}
}
