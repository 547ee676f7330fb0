/*
 * Runs the boss introduction as a chain of coroutines started by two player triggers. "Look" plays
 * a peek animation. "Shoot" stores the player and moves the Crook along a spline while it aims,
 * ending in a flash, a camera shake and boss music. After that, a demo build fades out and shows
 * an end notice; otherwise the dialog runs. In the dialog, players are revived and placed, a
 * wake-up clip plays, and talk and listen animations follow the speaker until combat starts. The
 * crook_dialog and crook_active flags let Start resume at the dialog or skip the whole sequence.
 */
using UnityEngine;
using System.Collections;

public class CrookCinematic : PidBehaviour, ICollisionBehaviour, IInstanceReferencee {

public Crook _crook;
public DialogController _dialog;
public Transform _lookPosition;
public Transform _playerPosition;
public Spline _shootSpline;
public CameraModifier _shootShake;
public CameraModifier _wakeUpMod;
public AnimationClip _wakeUpClip;
public AudioClip _peekSound;
public AudioClip _aimSound;
public AudioClip _bossMusic;
public AudioClip _bossMusicLoop;

public bool _isDemo;

private bool _hasLooked;
private bool _hasShot;

private Actor _actor;

private PlayerBase _interactingPlayer;

public override void Start() {
	CollisionBehavior cb1 = transform.Find("_Collision1").GetComponent<CollisionBehavior>();
	cb1.RegisterListner(this);
	CollisionBehavior cb2 = transform.Find("_Collision2").GetComponent<CollisionBehavior>();
	cb2.RegisterListner(this);
	
 	// ClampForever holds the last frame, so the Crook keeps its pose after these intros end.
 	_crook._animation["looking_intro"].wrapMode = WrapMode.ClampForever;
	_crook._animation["loading_intro_1"].wrapMode = WrapMode.ClampForever;
	
	// With crook_active set, the sequence is skipped entirely; with crook_dialog set, the look and
	// shoot steps are skipped and the dialog starts at once.
	if (MM.Get._gameState.GetFlag("crook_active")) {
		_hasLooked = true;
		_hasShot = true;	
	} else if (MM.Get._gameState.GetFlag("crook_dialog")) {
		_hasLooked = true;
		_hasShot = true;
		_crook.transform.eulerAngles = Vector3.zero;
		_crook.transform.localScale = Vector3.one * 15;
		StartDialog();
	}
}

private void PlayFirstLook() {
	_hasLooked = true;
	_crook.transform.position = _lookPosition.position;
	

	
	_crook._animation.Play("looking_intro");
	MM.Get._audioManager.PlaySound(_peekSound, false, _crook.transform);
	StartCoroutine(DuringLook());
}

private void PlayShootPlayer() {
	_hasShot = true;
	
	_crook._animation.Play("loading_intro_1");
	MM.Get._audioManager.PlaySound(_aimSound, false, _crook.transform);
	StartCoroutine(DuringShoot());
}

private void StartDialog() {
	StartCoroutine(DuringDialog());
}

private IEnumerator DuringLook() {
	// Scale is 20 only while the look intro plays, then returns to the normal 15.
	_crook.transform.localScale = Vector3.one * 20;
	yield return new WaitForSeconds(_crook._animation["looking_intro"].length);
	_crook.transform.localScale = Vector3.one * 15;
}

public float Sinerp(float start, float end, float value) {
	// Eases out: a value of 0.5 gives sin(π/4) ≈ 0.707 of the way from start to end.
	return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
}

private IEnumerator DuringShoot() {
	float timer = 0;
	_crook.transform.localScale = Vector3.one * 20;
	while (timer < _crook._animation["loading_intro_1"].length) {
		timer = Mathf.Min(timer + PidTimer._deltaTime, _crook._animation["loading_intro_1"].length);
		
		// Spline progress eases out and stops at 0.999 rather than 1.
		float time = Sinerp(0, 0.999f, Mathf.Min(timer / _crook._animation["loading_intro_1"].length, 1.0f));

		Vector3 pos, tangent;
		_shootSpline._Spline.Evaluate(time, out pos, out tangent);
		
		_crook.transform.position = pos + Vector3.up * Mathf.Sin(PidTimer._time * 0.5f) * 1.5f;
		// The Crook faces along the flattened direction from the player to itself, then turns a
		// further 7.5 degrees.
		Vector3 dir = Vector3.Normalize(_crook.transform.position - _interactingPlayer.transform.position);
		dir.y = 0.0f;
		_crook.transform.forward = dir;
		_crook.transform.Rotate(Vector3.up * -7.5f);

		// True on exactly one frame, the one where the timer crosses 0.1 s before the end, so the
		// shake and music start once.
		if (timer > _crook._animation["loading_intro_1"].length - 0.1f &&
			timer - PidTimer._deltaTime <= _crook._animation["loading_intro_1"].length - 0.1f) {
			_shootShake.Trigger();
			MM.Get._audioManager.PlayMusic(_bossMusic, _bossMusicLoop, 0.0f, true);
		}
		MM.Get._fade._flashColor = Color.white;
		// The flash ramps from 0 to 1 over the last 0.1 s; for example, 0.05 s before the end it
		// is 0.5.
		MM.Get._fade.Flash = Mathf.Max((timer - _crook._animation["loading_intro_1"].length + 0.1f) * 10, 0);
		
		yield return 0;
	}
	
	_crook.transform.eulerAngles = Vector3.zero;
	_crook.transform.localScale = Vector3.one * 15;
	_interactingPlayer = null;
	
	if (_isDemo) {
		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers()) {
			pb.GetInput().SetAllInputDisabled(true);	
		}
		// With all input disabled, the flash colour fades from white to the GUI background over 4
		// s, since the timer advances at a quarter of real time.
		timer = 0.0f;
		while (timer < 1.0f) {
			timer = Mathf.Min(timer + PidTimer._deltaTime * 0.25f, 1.0f);
			MM.Get._fade._flashColor = Color.Lerp(Color.white, PidGUI.BackgroundColor, timer);
			MM.Get._fade.Flash = 1.0f;
			yield return 0;	
		}
		
		yield return new WaitForSeconds(2.5f);
		
		MM.Get._menuManager.PushMenu(new SimpleNotificationMenu("this is the end of our demo. thank you for playing and we hope you enjoyed our game."), EndDemo);
	} else {
		StartDialog();	
	}
}

private static void EndDemo(MenuBase mb) {
	MM.Get.LeaveGameState();	
}

private IEnumerator DuringDialog() {
	MM.Get._playerManager.ReviveAllPlayers();
	
	PlayerBase player = MM.Get._playerManager.GetPlayer(0);
	PlayerBase playerTwo = null;
	if (MM.Get._gameManager.IsCoop() && MM.Get._playerManager.AllAlive()) {
		playerTwo = MM.Get._playerManager.GetPlayer(1);
	}
	player._speed = Vector2.zero;
	player._newPosition = player._position = _playerPosition.position + Vector3.up *0.75f;
	
	_crook.SetStartPos();
	_crook._animation.Play("normal_listen_dialog");
	_crook.StartShakeSound();
	_crook.StartIdleSound();
	
	if (playerTwo != null) {
		playerTwo._speed = Vector2.zero;
		playerTwo._newPosition = playerTwo._position = _playerPosition.position + Vector3.up * 0.75f + Vector3.right * 1.5f;
		playerTwo.ControlClearQueue();
		playerTwo.ControlStart(null);
	}
	
	_wakeUpMod.Activate();
	player.ControlClearQueue();
	player.ControlStart(null);
	player._animation.AddClip(_wakeUpClip, "wakeUp");
	AnimationState state = player._animation["wakeUp"];
	state.wrapMode = WrapMode.ClampForever;
	player.PlayAnim("wakeUp");
	
	// The flag is read before it is set, so the white flash-out plays only the first time the
	// dialog starts; after that the timer begins at 1 and the fade loop is skipped.
	bool hasFlashed = MM.Get._gameState.GetFlag("crook_dialog");
	MM.Get._gameState.SetFlag("crook_dialog", true);
	MM.Get._gameState.SetCheckPoint(_playerPosition.position + Vector3.up * 0.75f, 1.0f);
	
	yield return new WaitForSeconds(2);
	
	float timer = 0;
	if (hasFlashed) {
		timer = 1.0f;	
	}
	while (timer < 1.0f) {
		timer = Mathf.Min(timer + PidTimer._deltaTime * 3, 1.0f);
		MM.Get._fade._flashColor = Color.white;
		MM.Get._fade.Flash = 1.0f - timer;
		yield return 0;
	}
	
	// Together with the 2 s wait above, this waits roughly the length of the wake-up clip before
	// control returns; the fade loop adds up to a third of a second.
	yield return new WaitForSeconds(state.length - 2);
	
	if (playerTwo != null) {
		playerTwo.ControlClearQueue();
		playerTwo.ControlEnd(null);
	}
	player.ControlClearQueue();
	player.ControlEnd(null);
	player._animation.RemoveClip("wakeUp");
	
	_actor = _dialog._npcs[0];
	_dialog.ActivateScene();
	
	// Each frame cross-fades the Crook between talk and listen animations to match whether the
	// first NPC actor is speaking.
	while (_dialog.DialogActive) {
		if (_actor._talking && !_crook._animation.IsPlaying("normal_talk_dialog")) {
			_crook._animation.CrossFade("normal_talk_dialog");
		} else if (!_actor._talking && !_crook._animation.IsPlaying("normal_listen_dialog")) {
			_crook._animation.CrossFade("normal_listen_dialog");
		}
		yield return 0;
	}
		
	// Setting this flag makes Start skip the whole sequence next time, and the checkpoint places
	// players at the arena start.
	MM.Get._gameState.SetFlag("crook_active", true);
	MM.Get._gameState.SetCheckPoint(_playerPosition.position + Vector3.up * 0.75f, 1.0f);
	
	_crook._animation.CrossFade("idle");
	_crook.StopShakeSound();
	_crook.StartCombat();
}

#region ICollisionBehaviour implementation
public CollisionBehavior.Type _type {
	get {
		return CollisionBehavior.Type.noType;
	}
}

public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
	// Only enter events count, so staying inside a trigger does not fire it again.
	if (args._collisionType != CollisionBehavior.CollisionType.enter) {
		return;	
	}
		
	if (icb._type == CollisionBehavior.Type.player) {
		// Each trigger fires once, because PlayFirstLook and PlayShootPlayer set the flags checked
		// here.
		if (args._myCollisionBehavior._id == "Look" && !_hasLooked) {
			PlayFirstLook();
		} else if (args._myCollisionBehavior._id == "Shoot" && !_hasShot){
			_interactingPlayer = icb as PlayerBase;
			PlayShootPlayer();
		}
	}
}
#endregion

#region IInstanceReferencee implementation
public void ResolveReferences() {
	// Replaces four referenced components with what ActivationControl.ResolveReference returns for
	// them.
	_crook = ActivationControl.ResolveReference(_crook);
	_dialog = ActivationControl.ResolveReference(_dialog);
	_wakeUpMod = ActivationControl.ResolveReference(_wakeUpMod);
	_shootShake = ActivationControl.ResolveReference(_shootShake);
}
#endregion
	
}
