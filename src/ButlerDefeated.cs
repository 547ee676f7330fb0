/*
 * Runs the scene with the defeated butler. Begin reactivates the object, turns its sound back on
 * and spawns one enemy, scaled up 1.75 times, at the _EnemySpawnPoint child. Each frame, Update
 * waits for any player to pass _lastWordTriggerX, then plays the last-word animation and sound
 * once. It also copies both players' positions onto the _playerOne and _playerTwo transforms.
 * While a dialog animation plays and DialogEnd has not yet been called, it snaps every player down
 * onto collidable ground.
 */
using UnityEngine;

public class ButlerDefeated : EntityBase
{
	public float		_lastWordTriggerX;
	public GameObject	_enemy;
	public DropItemsObject _dropItem;
	
	private Transform _graphics;

	private bool _lastWordTriggered;
	public Transform _playerOne;
	public Transform _playerTwo;

	private bool _dialogDone;
	
	public AudioClip _audioLastWord;
	private AudioObject _audioObjectLastWord;

	public void Awake()
	{
		_graphics = transform.FindChild("_Graphics");

		_animation = _graphics.animation;
		
		// The idle dialog loops, while the last word plays once and is then redirected back to
		// idle.
		_animation["normal_idle_dialog"].wrapMode = WrapMode.Loop;
		_animation["lastword"].wrapMode = WrapMode.Once;

		_dialogDone = false;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		AudioObject.Release(ref _audioObjectLastWord);
	}

	public void SetVisible(bool b)
	{
		if(!b)
		{
			GetComponentInChildren<SceneAudio>().TurnOffSound();
		}
		gameObject.SetActiveRecursively(b);
	}

	public void Begin()
	{
		// Clearing both flags lets a later Begin call replay the last word and turn the ground
		// snapping on again.
		_lastWordTriggered = false;
		_dialogDone = false;
		gameObject.SetActiveRecursively(true);

		GetComponentInChildren<SceneAudio>().TurnOnSound();

		Vector3 spawnPosition = transform.FindChild("_EnemySpawnPoint").position;
		GameObject go = (GameObject)Instantiate(_enemy, spawnPosition, Quaternion.AngleAxis(270, Vector3.up));
		go.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;

		SpawnOnDestroy sod =  go.GetComponent<SpawnOnDestroy>();
			sod._dropItem = _dropItem;

		ActivationControl ac = go.GetComponent<ActivationControl>();
		ac._deactivateGameObject = false;
		ac._deactivateMonoBehavior = false;
		ac._deactivateAnimation = false;

		go.transform.localScale = go.transform.localScale * 1.75f;
	}

	public override void Update()
	{
		// While paused, nothing updates, including the base class update.
		if(PidTimer._isPaused)
		{
			return;
		}
		
		base.Update();

		if(!_lastWordTriggered)
		{
		foreach(PlayerBase pb in MM.Get._playerManager.GetPlayers())
		{
			if(pb._aabb._position.x > _lastWordTriggerX)
			{
				_lastWordTriggered = true;
				blendInAnimPlusRedirect("lastword", "normal_idle_dialog", 0.2f, 0);
				_audioObjectLastWord = MM.Get._audioManager.PlaySound(this._audioLastWord, false, transform.position + Vector3.up * 5);	    
				break;
			}
		}
		}

	    PlayerBase p0 = MM.Get._playerManager.GetPlayer(0);
	    PlayerBase p1 = MM.Get._playerManager.GetPlayer(1);
	    
	    if(p0 != null)
	    {
	        _playerOne.position = p0._aabb._position;
	    }
	    if(p1 != null)
	    {
	        _playerTwo.position = p1._aabb._position;
	    }

		bool dialog = _animation.IsPlaying("normal_enter_dialog") ||
					_animation.IsPlaying("normal_listen_dialog") ||
					_animation.IsPlaying("dialog_normal_talk");

		if(dialog && !_dialogDone)
		{
			foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
			{
				RaycastHit hit;
				// The ray starts 2 units above the player's box center and reaches 5 units down,
				// so it finds ground up to 3 units below the center. The hit point plus half the
				// box height becomes the center, position and next position, so the box rests on
				// the surface.
				if(Physics.Raycast(p._aabb._position + Vector3.up * 2, Vector3.down, out hit, 5, Masks.Get("Collidable")))
				{
					p._aabb._position = p._position = p._newPosition = (Vector3)hit.point + Vector3.up * p._aabb._extents.y;
				}
			}
		}
	}

	public void DialogStart()
	{
	}

	public void DialogEnd()
	{
		// Turns off the ground snapping in Update until Begin resets the flag.
		_dialogDone = true;
	}

	public void OnDrawGizmos()
	{
		// Draws a 100-unit red vertical line at the trigger x, so the threshold can be seen in the
		// scene view.
		Debug.DrawLine(new Vector3(_lastWordTriggerX, 0.0f, 0.0f), new Vector3(_lastWordTriggerX, 100.0f, 0.0f), Color.red);
	}
}
