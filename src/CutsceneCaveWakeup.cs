/*
 * Plays a one-time wake-up scene. Start sets the "cave_wakeup_played" flag before starting the
 * coroutine, and destroys this object if the flag was already set. WakeupAnimation places player
 * 0, and in co-op player 1, on marker transforms and spawns debris. It holds both animations
 * frozen for 8 seconds, then runs them with a sound. Control returns one second before the clip
 * ends, and the clip is removed half a second later.
 */
using UnityEngine;
using System.Collections;

public class CutsceneCaveWakeup : MonoBehaviour
{
	public AudioClip _wakeUpSound;
	public AnimationClip _wakeUpClip;
	public Transform _caveDebris;
    public Transform _playerPosition;
    public Transform _player2Position;
	
	private void Start()
	{
		if (MM.Get._gameState.GetFlag("cave_wakeup_played"))
		{
			Destroy(gameObject);
			return;
		}
		
		MM.Get._gameState.SetFlag("cave_wakeup_played", true);
		StartCoroutine(WakeupAnimation());
	}
	
	private IEnumerator WakeupAnimation()
	{
		PlayerBase interactingPlayer = MM.Get._playerManager.GetPlayer(0);
		PlayerBase waitingPlayer = null;
		
		if (MM.Get._gameManager.IsCoop())
		{
			waitingPlayer = MM.Get._playerManager.GetPlayer(1);
			waitingPlayer._canSuperIdle = false;
			waitingPlayer.GetInput().SetAllInputDisabled(true);
			// The internal position pair is set 0.75 above the marker while the transform sits on
			// the marker, so both representations agree.
			waitingPlayer._newPosition = waitingPlayer._position = _player2Position.position + Vector3.up * 0.75f;
			waitingPlayer.transform.position = _player2Position.position;
		}
		
		interactingPlayer.transform.eulerAngles = Vector3.up * 90;
		interactingPlayer._dir = 1;
		interactingPlayer._collide = false;
		interactingPlayer.ControlClearQueue();
		// Taking control from the player's normal movement keeps the pose from being overridden
		// during the scene.
		interactingPlayer.ControlStart(null);
		interactingPlayer._newPosition = interactingPlayer._position = _playerPosition.position + Vector3.up * 0.75f;
		interactingPlayer.transform.position = _playerPosition.position;
		
		Transform debris = (Transform)Instantiate(_caveDebris, _playerPosition.position, interactingPlayer.transform.rotation);
		debris.parent = MM.Get._levelManager.GetLevelRoot().transform;
		debris.localScale = Vector3.one * 1.5f;
		
		ActivationControl ac = debris.gameObject.AddComponent<ActivationControl>();
		// All three deactivate options are turned off on the spawned debris.
		ac._deactivateAnimation = ac._deactivateGameObject = ac._deactivateMonoBehavior = false;
		
		interactingPlayer._animation.AddClip(_wakeUpClip, "wakeUpCave");
		AnimationState state = interactingPlayer._animation["wakeUpCave"];
		state.wrapMode = WrapMode.ClampForever;
		// Speed 0 holds the first frame during the 8-second wait, and ClampForever keeps the last
		// pose once the clip ends.
		state.speed = 0;
		
		// The debris' default clip is frozen too, so both animations start together when unfrozen
		// below.
		debris.animation[debris.animation.clip.name].speed = 0;
		interactingPlayer.PlayAnim("wakeUpCave");
		
		yield return new WaitForSeconds(8);
		
		state.speed = 1;
		debris.animation[debris.animation.clip.name].speed = 1;
		MM.Get._audioManager.PlaySound(_wakeUpSound, false, interactingPlayer._aabb._position);
		
		// Control returns one second before the clip ends; for example, a 5-second clip waits 4
		// seconds here.
		yield return new WaitForSeconds(state.length - 1);
		
		if(waitingPlayer != null)
		{
			waitingPlayer._canSuperIdle = true;
			waitingPlayer.GetInput().SetAllInputDisabled(false);
		}
		
		interactingPlayer.ControlClearQueue();
		interactingPlayer.ControlEnd(null);
		interactingPlayer._collide = true;
		interactingPlayer.transform.eulerAngles = Vector3.up * 90;
		interactingPlayer.TurnToDirection(1);
		// The one-second crossfade is still running when the clip is removed 0.5 seconds later.
		interactingPlayer._animation.CrossFade("temp_idle", 1);
		
		yield return new WaitForSeconds(0.5f);
		interactingPlayer._animation.RemoveClip("wakeUpCave");
	}
}
