/*
 * Runs a scripted chase scene. The object starts hidden with its root flattened on Z. On
 * activation it shows itself, freezes players, plays a chase sound and a button-press clip that
 * redirects into a long run-and-jump, spawns explosions, then returns control and starts music.
 * When the run ends, it opens a dialog, sets the ken_fall_exit flag, and may set a checkpoint. If
 * that flag is already set at Start, it jumps straight to the dialog pose and removes the tiles'
 * children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KenChase : EntityBase, ICollisionBehaviour, IInstanceReferencee {

	private AudioObject _sequenceObject;
	
	public Transform _explosions;
	
	public GameObject _explosionEffect;
	public Transform _checkPoint;
	public GameObject _tiles;
	public Damage _damage;
	public DialogController _dialog;

	public AudioClip _musicKen;
	public AudioClip _musicKenLoop;
	public AudioClip _musicBrice;
	public AudioClip _musicBriceLoop;
	public AudioClip[] _randomTalkSounds;
	public AudioClip _chaseSound;
	public AudioClip _dialogOne;
	public AudioClip _dialogTwo;
	public AudioClip _dialogThree;
	public AudioClip _fall;

	public FoldBehavior[] _folds;
	public Collider _checkPointCollider;
	private BVAABB _checkPointAABB;
	
	private Actor _actor;

	/// <summary>
	/// Set on activation, or at Start when the flag is set. It gates _foldT growth and contact
	/// damage.
	/// </summary>
	private bool _hasStarted;
	private bool _musicWasStopped;

	/// <summary>
	/// Lets BeginScene's music and input restore run only once.
	/// </summary>
	private bool _sceneHasBegun;
	
	private Transform _root;

	/// <summary>
	/// Grows 5 per second after start. LateUpdate uses its clamped smoothstep as the root's Z
	/// scale, so full depth is reached after 0.2 s.
	/// </summary>
	private float _foldT;

	override public void Start () {
		base.Start();
		
		_animation = GetComponent<Animation>();
		_root = transform.FindChild("Slybot_Root/Slybot_Hips");

		_actor = _dialog._npcs[0];

		// Held at speed 0 until Update sets 1.5 once _foldT passes 1.
		animation["push_the_button"].speed = 0f;
		animation["Ken_run_jump"].wrapMode = WrapMode.ClampForever;
		animation["normal_talk_dialog"].wrapMode = WrapMode.Loop;
		animation["normal_listen_dialog"].wrapMode = WrapMode.Loop;

		_hasStarted = false;
		_musicWasStopped = false;
		_sceneHasBegun = false;
		
		_foldT = 0f;

		MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, 1.5f);
		
		GetComponent<CollisionBehavior>().RegisterListner(this);
		// Deactivates the whole hierarchy, then reactivates only this object, so its Update runs
		// while the children stay hidden.
		gameObject.SetActiveRecursively(false);
		gameObject.active = true;
		
		foreach(FoldBehavior f in _folds) {
			f.gameObject.SetActiveRecursively(false);
		}
		
		// Set by an earlier run: skip to the dialog pose at full depth and destroy every object
		// under _tiles except _tiles itself.
		if( MM.Get._gameState.GetFlag("ken_fall_exit")) {
			_dialog._requireSkip = false;
			_dialog.ActivateObject();
			animation.Play("normal_listen_dialog");
			_hasStarted = true;
			_musicWasStopped = true;
			_sceneHasBegun = true;

			_foldT = 1f;

			gameObject.SetActiveRecursively(true);
			
			Transform[] transforms = _tiles.GetComponentsInChildren<Transform>();
			
			for(int i=0; i<transforms.Length; ++i) {
				if (transforms[i].gameObject != _tiles) {
					Destroy(transforms[i].gameObject);
				}
			}
		}

		// The trigger's position and extents are copied into a box before the collider is
		// destroyed; Update tests players against this box.
		_checkPointAABB = new BVAABB();
		_checkPointAABB._position = _checkPointCollider.transform.position;
		_checkPointAABB._extents = _checkPointCollider.bounds.extents;
		Destroy(_checkPointCollider.gameObject);
	}

	public void OnActivateEvent(EventAction ea) {
		StartCoroutine(SpawnIn());
	}
	

	override public void OnDestroy() {
		base.OnDestroy();
		AudioObject.Release( ref _sequenceObject );
	}
	
	/// <summary>
	/// After 2.5 s, one explosion is spawned at each direct child of _explosions and parented to
	/// this object's parent.
	/// </summary>
	IEnumerator SpawnIn() {
		_hasStarted = true;
		
		gameObject.SetActiveRecursively(true);
		
		_sequenceObject = MM.Get._audioManager.PlaySound(_chaseSound, false, _root);
		
		blendInAnimPlusRedirect("push_the_button", "Ken_run_jump", 0f, 0f);

		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers()) {
			pb.GetInput().SetAllInputDisabled(true);
			pb._hud.SetVisible(false);
		}

		MM.Get._audioManager.PlaySound(_randomTalkSounds[UnityEngine.Random.Range(0, _randomTalkSounds.Length)], false, transform);
		
		yield return new WaitForSeconds(2.5f);
		
		foreach(Transform t in _explosions) {
			if(t != _explosions) {	
				GameObject go = MM.Get._prefabPoolManager.GetInstance(_explosionEffect, t.position, Quaternion.identity);					
				go.transform.parent = transform.parent;	
			}
		}
	}

	/// <summary>
	/// Update calls this every frame of the run, but only the first call restores input and starts
	/// music.
	/// </summary>
	private void BeginScene() {
		if ( ! _sceneHasBegun ) {

			MM.Get._audioManager.PlayMusic(_musicKen, _musicKenLoop, 0f, false);

			GetComponent<EventScript>().TriggerEventConnections( new EventAction( EventAction.EventActionType.Activate ) );	// Resume follow
			foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers()) {
				pb.GetInput().SetAllInputDisabled(false);
				pb._hud.SetVisible(true);
			}
		}
		_sceneHasBegun = true;
	}

	public void BriceMusicStart() {
		MM.Get._audioManager.PlayMusic(_musicBrice, _musicBriceLoop, 3f, false);
	}
	
	/// <summary>
	/// Fades music only on the first call.
	/// </summary>
	private void StopMusic() {
		if(!_musicWasStopped) {
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, 2f);
		}
		_musicWasStopped = true;
	}

	public void Dialog() {
		StartCoroutine( DuringDialog() );
	}

	public void DialogEnd() {
		MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, 5f);
		MM.Get._audioManager.PlaySound(_fall, false, _root);	
	}

	/// <summary>
	/// While the dialog is active, the model switches each frame between the talk and listen loops
	/// according to the first NPC's talking flag. An aborted dialog ends in the listen pose;
	/// otherwise fall plays and every fold is shown and opened.
	/// </summary>
	IEnumerator DuringDialog() {
		while (_dialog.DialogActive) {
			if(_actor._talking && !animation.IsPlaying("normal_talk_dialog")) {
				animation.CrossFade("normal_talk_dialog");
			}else if(!_actor._talking && !animation.IsPlaying("normal_listen_dialog")) {
				animation.CrossFade("normal_listen_dialog");
			}
			yield return 0;
		}

		if ( _dialog.WasAborted ) {
			animation.Play("normal_listen_dialog");
			yield break;
		}

		animation.Play("fall");
		
		foreach (FoldBehavior fb in _folds) {
			fb.gameObject.SetActiveRecursively(true);
			fb.ForceFoldOut();
		}
	}

	override public void Update () {
		if( PidTimer._isPaused )
			return;
		
		base.Update();
		
		if( PidTimer._isPaused )
			return;
		
		if( _hasStarted) {
			_foldT += PidTimer._deltaTime * 5f;
			if(_foldT > 1f)
				animation["push_the_button"].speed = 1.5f;
		}

		if(animation.IsPlaying("push_the_button")) {
			float t = animation["push_the_button"].time;
			
			// About 1.93 s into push_the_button, the scene begins.
			if(t >= 1.9333333f) {
				BeginScene();
			}
		}
		
		if(animation.IsPlaying("Ken_run_jump")) {
			float t = animation["Ken_run_jump"].time;

			BeginScene();

			// Within the last 0.05 s of the run clip: open the dialog, switch to the listen pose,
			// set the flag, and set the checkpoint if any player overlaps the box.
			if( t >= animation["Ken_run_jump"].length - 0.05f ) {
				_dialog._requireSkip = false;
				_dialog.ActivateObject();
				animation.Play("normal_listen_dialog");

				MM.Get._gameState.SetFlag("ken_fall_exit", true);

				foreach(PlayerBase pb in MM.Get._playerManager.GetPlayers()) {
					if(_checkPointAABB.Intersects(pb._aabb)) {
						MM.Get._gameState.SetCheckPoint(_checkPoint.position, -1f);
						break;
					}
				}
			}
			// Music fades once the run passes about 30.57 s.
			if(t >= 30.566668f){
				StopMusic();
			}
		}

		updateAnimRedirects();
	}

	public override void LateUpdate() {
		base.LateUpdate();

		// Animation less snap at the end
		float f = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(_foldT));
		_root.localScale = new Vector3(1f, 1f, f);
	}

	public void PlayDialogOne() {
		MM.Get._audioManager.PlaySound(_dialogOne, false, _root);
	}
	
	public void PlayDialogTwo() {
		MM.Get._audioManager.PlaySound(_dialogTwo, false, _root);
	}
	
	public void PlayDialogThree() {
		MM.Get._audioManager.PlaySound(_dialogThree, false, _root);
	}

	override public CollisionBehavior.Type _type { 
		get { return CollisionBehavior.Type.noType; } 
	}
	
	/// <summary>
	/// Damages a touching player only after activation and once _foldT reaches 1.
	/// </summary>
	override public void OnTouch (ICollisionBehaviour icb, 
	                     CollisionBehavior.CollisionArgs args)
	{
		if(!_hasStarted)
			return;
		
		// if you're being run over
		if (icb._type == CollisionBehavior.Type.player && _foldT >= 1f) {
			PlayerBase pb = icb as PlayerBase;
			if (pb != null) {
				pb.TakeDamage(new Damage(_damage, Vector3.zero));
			}
		}
	}

	public void ResolveReferences(){
		_dialog = ActivationControl.ResolveReference(_dialog);
		_explosions = ActivationControl.ResolveReference(_explosions);

		_folds = ActivationControl.ResolveReferences(_folds);
		_checkPointCollider = ActivationControl.ResolveReference(_checkPointCollider);
	}
}
