/*
 * Fills a lifebar while active, at a rate set by the current difficulty, sends an Activate event
 * once it reaches full, then fades the bar out; before that the bar fades in. It also plays sounds
 * timed to two animation clips, and can fold away, move to another transform with a new anchor,
 * and fold back out. Update uses PidTimer's pause flag and delta time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class KenKeyMan : MonoBehaviour
{
	public bool _active = true;
	
	public float _secondsToUnlock;
	public float _secondsToUnlockHard;
	public float _barFadeAwayTime;
	
	public Transform _teleportTo;
	public Anchor _secondaryAnchor;

	
	Animation _animation;
	Lifebar _lifebar;
	float _time;
	bool _hasUnlocked;
	float _alpha;
	float _prevTime;
	float _prevTime2;
	
	public AudioClip _audioHernestSentMe;
	public AudioClip _audioUnlock;
	public AudioClip _audioOpened;
	public AudioClip[] _audioShuffle;
	
	
	void Start() 
	{
		_animation = transform.FindChild("_Graphics").GetComponent<Animation>();
		_lifebar = transform.FindChild("_Lifebar").GetComponent<Lifebar>();
		_lifebar._value = 0f;
		
		_time = 0;
		_hasUnlocked = false;
		_alpha = _active ? 1 : 0;
		
		// 999 is above any sampled clip time, so the first frame a clip is checked counts as a
		// loop wrap.
		_prevTime = 999;
		_prevTime2 = 999;
		
		if (!_active)
		{
			_lifebar._hideFirstFame = true;
			_alpha = 0;
		}
	}
	

	public void Activate()
	{
		_active = true;
	}
	

	public void OnHernestSentMe()
	{
		MM.Get._audioManager.PlaySound(_audioHernestSentMe, false, this.transform.position);
	}

	
	public void Teleport()
	{
		StartCoroutine(FoldAndTeleport());
	}
	
	
	IEnumerator FoldAndTeleport()
	{
		yield return new WaitForSeconds(1);
		
		FoldBehavior fb = GetComponent<FoldBehavior>();
		fb.Fold();
		// Graphics are hidden only after the fold parameter has nearly reached zero.
		while (fb.GetT() > 0.01f)
			yield return 0;
		
		Transform graphics = transform.FindChild("_Graphics");
		graphics.gameObject.SetActiveRecursively(false);
		
		
		yield return new WaitForSeconds(2);
		
		transform.position = _teleportTo.position;
		
		GetComponent<Actor>()._anchor = _secondaryAnchor;
		
		fb.FoldOut();
		
		graphics.gameObject.SetActiveRecursively(true);
	}

	
	void Update() 
	{
		if (PidTimer._isPaused || !_active)
			return;
		
		float dt = PidTimer._deltaTime;
		// Progress per second is the reciprocal of the unlock time; with 4 seconds it rises 0.25
		// per second and the clamp holds it at 1.
		_time = Mathf.Clamp01(_time + dt * 1/(MM.Get._gameManager.CurrentDifficulty==GameManager.Difficulty.Hard?_secondsToUnlockHard:_secondsToUnlock));
		
		_lifebar._value = _time;
		
		if (_time >= 1f && !_hasUnlocked)
		{
			MM.Get._audioManager.PlaySound(_audioUnlock, false, this.transform.position);
			BroadcastState(EventAction.EventActionType.Activate);

			_hasUnlocked = true;
		}
		
		if (_hasUnlocked && _animation.IsPlaying("normal_idle_dialog"))
		{
			AnimationState s = _animation["normal_idle_dialog"];
			float t = s.time % s.length;
			
			// A time lower than last frame's means the clip looped, so the opened sound plays once
			// per loop.
			if (t < _prevTime)
				MM.Get._audioManager.PlaySound(_audioOpened, false, this.transform.position);
			
			_prevTime = t;
		}
		
		if (_animation.IsPlaying("normal_listen_dialog"))
		{
			AnimationState s = _animation["normal_listen_dialog"];
			float t = s.time % s.length;
			
			// Frame numbers at 30 fps, so frame 69 is 2.3 seconds; a sound plays when a keyframe
			// is crossed or when the loop wraps.
			int[] keyFramesShuffleSounds = {2, 69, 130, 200};
			foreach(int keyFrame in keyFramesShuffleSounds)
			{
				if (t >= keyFrame/30f)
				{
					if (_prevTime2 < keyFrame/30f || _prevTime2 > t)
					{
						if (_audioShuffle.Length > 0)
							MM.Get._audioManager.PlaySound(_audioShuffle[Random.Range(0, _audioShuffle.Length)], false, this.transform.position);
					}
				}
			}
			
			_prevTime2 = t;
		}
		
		if (_hasUnlocked)
			_alpha = Mathf.Clamp01(_alpha - dt * 1/_barFadeAwayTime);
		else
			_alpha = Mathf.Clamp01(_alpha + dt * 1/_barFadeAwayTime);
		_lifebar.SetAlpha(_alpha);
	}
	
	private void BroadcastState(EventAction.EventActionType e)
	{
		EventAction ea = new EventAction(e);
		ea.parent = this.gameObject;
		// Sends to TriggerEventConnections on this GameObject's own components.
		this.SendMessage("TriggerEventConnections", ea);
	}
}
