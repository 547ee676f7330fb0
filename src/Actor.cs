/*
 * Runs one dialog participant. It plays enter, listen, talk, exit and idle animation clips picked
 * by its mood state, plays greeting, farewell and random voice clips, and reveals a text box one
 * unit at a time. Callers use Enter, then SetText, Skip or ClearText as lines change, then Exit.
 * Each frame, Update watches the enter and exit clips and holds all other work while entering. It
 * then advances the reveal every ADD_TIME seconds, animates the box opening, closing and resizing,
 * and passes the placed box to the dialog manager. _idle, _talking and _currentState together
 * decide which clip SetState and SetTalking pick.
 */
using System;
using System.Linq;
using UnityEngine;

public class Actor : MonoBehaviour, IInstanceReferencee
{
	public Transform _mouth;
	public Animation _animation;

	public AudioClip _helloSound;
	public AudioClip _goodbyeSound;
	public AudioClip[] _talkingSounds;
	public AudioClip[] _angryTalkingSounds;
	public AudioClip[] _sneakyTalkingSounds;
	public AudioClip[] _sadTalkingSounds;
	public AudioClip[] _happyTalkingSounds;
	public AudioClip[] _sounds;

	[HideInInspector]
	public AudioClip _boxOpenSound;
	[HideInInspector]
	public AudioClip _boxCloseSound;
	[HideInInspector]
	public AudioClip _boxResizeSound;
	
	private AudioObject _helloObject;
	private AudioObject _lastVoiceObject;

	/// <summary>
	/// Mood that picks both the clip set and the voice array; a state without its own clip or
	/// sounds uses the normal ones.
	/// </summary>
	public ActorState _currentState;

	[HideInInspector]
	public bool _talking;
	[HideInInspector]
	public bool _idle = true;


	/// <summary>
	/// Seconds per revealed unit of _textOnScreen, so a 40-unit line takes 40 * 0.125 = 5 seconds
	/// to show.
	/// </summary>
	public static float ADD_TIME = 0.125f;
	public static int DIALOG_CHAR_LIMIT = 42;

	[HideInInspector]
	public bool _lockPlayer = true;
	[HideInInspector]
	public float _shadowAlpha = 1;
	public Color _boxColor = (Color)new Color32(54, 54, 52, 255);

	public enum ActorState
	{
		Normal,
		Angry,
		Sneaky,
		Sad,
		Happy
	}

	public bool _isPlayer;

	[HideInInspector]
	public bool _overrideOverflow;

	[HideInInspector]
	public bool _releaseTrailerHack;

	[HideInInspector]
	public DialogController _controller;

	private DialogManager.DialogBox _currentBox;

	public Anchor _anchor;

	private LetterParticleSystem _currentParticles;

	/// <summary>
	/// Count of _textOnScreen units revealed so far; it equals Length when the line is fully shown.
	/// </summary>
	private int _currentWord;

	/// <summary>
	/// Seconds since the last unit was revealed; Update wraps it with modulo, and Skip sets it to
	/// ADD_TIME.
	/// </summary>
	private float _timer;

	/// <summary>
	/// Open/close progress of the box from 0 to 1; reveal starts only once it reaches 1.
	/// </summary>
	private float _lerp;
	private float _alpha;
	
	private int _lastPlayed = -1;

	/// <summary>
	/// Target size of the current box; zero means no box is shown, so the next SetText counts as
	/// opening.
	/// </summary>
	private Vector2 _rectSize = Vector2.zero;
	private Vector2 _lastSize;
	/// <summary>
	/// Blend from _lastSize to _rectSize, from 0 to 1; 1 means no resize is in progress.
	/// </summary>
	private float _lerpFromLast = 1;

	private AudioObject _currentSound;

	public const float ENTER_SPEED = 1.4f;
	public const float EXIT_SPEED = 2;

	// Use this for initialization
	void Start()
	{

		if (_animation == null)
		{
			return;

		}


		// Enter and exit hold their last frame so StateDone can see normalizedTime reach 1; the idle,
		// listen and talk loops repeat until replaced.
		SetWrapMode("normal_enter_dialog", WrapMode.ClampForever);
		SetWrapMode("normal_exit_dialog", WrapMode.ClampForever);
		SetWrapMode("angry_enter_dialog", WrapMode.ClampForever);
		SetWrapMode("angry_exit_dialog", WrapMode.ClampForever);
		SetWrapMode("sneaky_enter_dialog", WrapMode.ClampForever);
		SetWrapMode("sneaky_exit_dialog", WrapMode.ClampForever);
		SetWrapMode("sad_enter_dialog", WrapMode.ClampForever);
		SetWrapMode("sad_exit_dialog", WrapMode.ClampForever);
		SetWrapMode("happy_enter_dialog", WrapMode.ClampForever);
		SetWrapMode("happy_exit_dialog", WrapMode.ClampForever);

		SetWrapMode("normal_idle_dialog", WrapMode.Loop);
		SetWrapMode("normal_listen_dialog", WrapMode.Loop);
		SetWrapMode("normal_talk_dialog", WrapMode.Loop);
		SetWrapMode("angry_idle_dialog", WrapMode.Loop);
		SetWrapMode("angry_listen_dialog", WrapMode.Loop);
		SetWrapMode("angry_talk_dialog", WrapMode.Loop);
		SetWrapMode("sneaky_idle_dialog", WrapMode.Loop);
		SetWrapMode("sneaky_listen_dialog", WrapMode.Loop);
		SetWrapMode("sneaky_talk_dialog", WrapMode.Loop);
		SetWrapMode("sad_idle_dialog", WrapMode.Loop);
		SetWrapMode("sad_listen_dialog", WrapMode.Loop);
		SetWrapMode("sad_talk_dialog", WrapMode.Loop);
		SetWrapMode("happy_idle_dialog", WrapMode.Loop);
		SetWrapMode("happy_listen_dialog", WrapMode.Loop);
		SetWrapMode("happy_talk_dialog", WrapMode.Loop);

		// NPCs start on their idle loop. The player only gets faster enter (1.4x) and exit (2x)
		// clips and no idle clip here.
		if (!_isPlayer)
		{
			IdleAnimation();
		}
		else
		{
			SetSpeed("normal_enter_dialog", ENTER_SPEED);
			SetSpeed("normal_exit_dialog", EXIT_SPEED);
			SetSpeed("angry_enter_dialog", ENTER_SPEED);
			SetSpeed("angry_exit_dialog", EXIT_SPEED);
			SetSpeed("sneaky_enter_dialog", ENTER_SPEED);
			SetSpeed("sneaky_exit_dialog", EXIT_SPEED);
			SetSpeed("sad_enter_dialog", ENTER_SPEED);
			SetSpeed("sad_exit_dialog", EXIT_SPEED);
			SetSpeed("happy_enter_dialog", ENTER_SPEED);
			SetSpeed("happy_exit_dialog", EXIT_SPEED);
		}
	}

	/// <summary>
	/// OnEnable also runs before Start on the first enable, so an NPC starts its idle loop from
	/// both methods.
	/// </summary>
	void OnEnable()
	{
		if (!_isPlayer) 
		{
			if (_animation != null)
			{
				IdleAnimation();
			}
		}
	}

	private void Stop(string anim)
	{
		if (_animation[anim] != null && _animation.IsPlaying(anim))
		{
			_animation.Stop(anim);
		}
	}

	private void SetWrapMode(string anim, WrapMode wm)
	{
		if (_animation[anim] != null)
		{
			_animation[anim].wrapMode = wm;
		}
	}

	private void SetSpeed(string anim, float speed)
	{
		if (_animation[anim] != null)
		{
			_animation[anim].speed = speed;
		}
	}

	/// <summary>
	/// Finds a clip by case-insensitive substring, and the first match in array order wins. For
	/// example, "step" matches a clip named "FootStep_01".
	/// </summary>
	private AudioClip GetSoundClip(string name)
	{
		if (_sounds != null)
		{
			foreach (AudioClip clip in _sounds)
			{
				if (clip.name.ToUpper().Contains(name.ToUpper()))
				{
					return clip;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Replaces any sound from an earlier PlayAudio call with the matched clip, which follows this
	/// transform; if nothing matches, nothing plays.
	/// </summary>
	private void PlayAudio(string clipName)
	{
		if (_currentSound)
		{
			AudioObject.Release(ref _currentSound);
		}

		AudioClip clip = GetSoundClip(clipName);

		if (clip)
		{
			_currentSound = MM.Get._audioManager.PlaySound(clip, false, transform);
		}
	}

	/// <summary>
	/// Nulling the text makes Update fade the box out instead of dropping it at once. For the
	/// player it also stops the enter, exit, listen and talk clips and "temp_run", but not the idle
	/// loops.
	/// </summary>
	public void Reset()
	{
		_timer = 0;
		_talking = false;
		_idle = true;

		if (_currentBox != null)
		{
			_currentBox._textOnScreen = null;
		}

		if (_isPlayer)
		{
			if (_animation != null)
			{

				Stop("normal_enter_dialog");
				Stop("normal_exit_dialog");

				Stop("angry_enter_dialog");
				Stop("angry_exit_dialog");

				Stop("sneaky_enter_dialog");
				Stop("sneaky_exit_dialog");

				Stop("sad_enter_dialog");
				Stop("sad_exit_dialog");

				Stop("happy_enter_dialog");
				Stop("happy_exit_dialog");

				Stop("normal_listen_dialog");
				Stop("normal_talk_dialog");
				Stop("angry_listen_dialog");
				Stop("angry_talk_dialog");
				Stop("sneaky_listen_dialog");
				Stop("sneaky_talk_dialog");
				Stop("sad_listen_dialog");
				Stop("sad_talk_dialog");
				Stop("happy_listen_dialog");
				Stop("happy_talk_dialog");

				Stop("temp_run");
			}
		}
	}

	/// <summary>
	/// Full reveal time for the current line, ADD_TIME times its length, or 0 when there is no
	/// text.
	/// </summary>
	public float GetTime()
	{
		if (_currentBox != null && _currentBox._textOnScreen != null)
		{
			return ADD_TIME * _currentBox._textOnScreen.Length;
		}
		return 0f;
	}

	/// <summary>
	/// True with no text. Otherwise it is true only once the last unit is shown and one more
	/// ADD_TIME has passed, because _timer keeps growing after the last unit.
	/// </summary>
	public bool DialogFull
	{
		get
		{
			return (_currentBox == null || _currentBox._textOnScreen == null ||
					(_currentWord == _currentBox._textOnScreen.Length &&
					_timer >= ADD_TIME));
		}
	}

	/// <summary>
	/// Shows the whole line at once. Setting _timer to ADD_TIME makes DialogFull true right away,
	/// and the open and resize blends jump to their ends.
	/// </summary>
	public void Skip()
	{
		if (_currentBox == null || _currentBox._textOnScreen == null)
		{
			return;
		}

		_currentWord = _currentBox._textOnScreen.Length;
		_timer = ADD_TIME;
		_lerpFromLast = _lerp = _alpha = 1;

		SetTalking(false);
	}

	/// <summary>
	/// If a box is already shown, its size is kept so Update can blend from it with the resize
	/// sound. Otherwise the open sound plays, and _lerpFromLast at 1 means the box grows from the
	/// anchor with no size blend.
	/// </summary>
	public void SetText(string t, bool clear)
	{
		if (clear)
		{
			ClearText();
		}

		if (_rectSize != Vector2.zero)
		{
			_lastSize = _rectSize;
			_lerpFromLast = 0f;
			MM.Get._audioManager.PlaySound(_boxResizeSound, false);
		}
		else
		{
			_lerpFromLast = 1f;
			MM.Get._audioManager.PlaySound(_boxOpenSound, false);
		}

		_currentBox = DialogManager.GetTextBox(t, (_releaseTrailerHack ? "large tutorial style" : "dialog style"), DIALOG_CHAR_LIMIT, new Vector2(16f, 8f), false);
		// Stores the laid-out size before Update overwrites _rect every frame with the placed and
		// animated rect.
		_rectSize = new Vector2(_currentBox._rect.width, _currentBox._rect.height);
		_currentBox._color = _boxColor;

		SetTalking(true);
	}

	public void ClearText()
	{
		ClearText(false);
	}

	public void ClearText(bool sound)
	{
		if (_currentBox != null)
		{
			_currentBox._textOnScreen = null;
		}

		_timer = 0;
		_currentWord = 0;

		if (sound)
		{
			MM.Get._audioManager.PlaySound(_boxCloseSound, false);
		}
	}

	/// <summary>
	/// _talking is stored even when the early return skips animation, because Update also uses it
	/// to gate voice clips.
	/// </summary>
	public void SetTalking(bool t)
	{
		_talking = t;

		if (_animation == null || !_lockPlayer)
		{
			return;
		}

		if (_talking)
		{
			TalkAnimation();
			if (_mouth != null)
			{
				SpawnParticles();
			}
		}
		else
		{
			DialogIdleAnimation();
			if (_currentParticles != null)
			{
				_currentParticles.Kill();
			}
		}
	}

	/// <summary>
	/// Picks the loop for the current phase: talk while talking in a dialog, listen while in a
	/// dialog and silent, idle for an NPC outside a dialog, and nothing for the player outside one.
	/// </summary>
	public void SetState(ActorState state)
	{
		_currentState = state;

		if (_animation == null || !_lockPlayer)
		{
			return;
		}

		if (_talking && !_idle)
		{
			TalkAnimation();
		}
		else if (!_idle)
		{
			DialogIdleAnimation();
		}
		else if (!_isPlayer)
		{
			IdleAnimation();
		}
	}

	/// <summary>
	/// Only Angry has its own prefab; the other states spawn NormalTalk. The instance is parented
	/// to the mouth so it follows it, and the handle is kept so SetTalking(false) can kill it.
	/// </summary>
	private void SpawnParticles()
	{
		if (_mouth == null)
		{
			return;
		}

		Transform particles = null;

		switch (_currentState)
		{
			case ActorState.Normal:
				particles = (Transform)Instantiate(Resources.Load("_Prefabs/Dialog/NormalTalk", typeof(Transform)), _mouth.position, _mouth.rotation);
				break;
			case ActorState.Angry:
				particles = (Transform)Instantiate(Resources.Load("_Prefabs/Dialog/AngryTalk", typeof(Transform)), _mouth.position, _mouth.rotation);
				break;
			case ActorState.Sneaky:
				particles = (Transform)Instantiate(Resources.Load("_Prefabs/Dialog/NormalTalk", typeof(Transform)), _mouth.position, _mouth.rotation);
				break;
			case ActorState.Sad:
				particles = (Transform)Instantiate(Resources.Load("_Prefabs/Dialog/NormalTalk", typeof(Transform)), _mouth.position, _mouth.rotation);
				break;
			case ActorState.Happy:
				particles = (Transform)Instantiate(Resources.Load("_Prefabs/Dialog/NormalTalk", typeof(Transform)), _mouth.position, _mouth.rotation);
				break;
		}
		
		if (particles != null)
		{
			particles.parent = _mouth;
			_currentParticles = particles.GetComponent<LetterParticleSystem>();
		}
	}

	/// <summary>
	/// Clamps value to 0..1, then adds a decaying sine wobble and a scale that shrinks to 1. The
	/// end points hold (0 gives start, 1 gives end), but 0.5 maps to about 1.145 of the way, so the
	/// result overshoots before it settles.
	/// </summary>
	public float Berp(float start, float end, float value)
	{
		value = Mathf.Clamp01(value);
		value = (Mathf.Sin(value * Mathf.PI * (0.6f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
		return start + (end - start) * value;
	}

	void Update()
	{

		//update phase
		if (_lastVoiceObject)
		{
			if (!_lastVoiceObject._source.isPlaying)
			{
				AudioObject.Release(ref _lastVoiceObject);
			}
		}

		if (!_idle)
		{
			if (Entering() && EnteringDone())
			{
				DialogIdleAnimation();
				// The held enter clip is stopped at once: a cross-fade repeated every frame
				// would never let it fade out, and Entering() would stay true.
				Stop("normal_enter_dialog");
				Stop("angry_enter_dialog");
				Stop("sneaky_enter_dialog");
				Stop("sad_enter_dialog");
				Stop("happy_enter_dialog");
			}
			else if (Exiting() && ExitingDone())
			{
				_idle = true;
				if (!_isPlayer)
				{
					IdleAnimation();
				}
				else
				{
					if (_lockPlayer)
					{
						_animation.Play("temp_idle");
					}
					SetState(ActorState.Normal);
				}
			}
		}

		// Sound and text work waits until the enter clip finishes.
		if (Entering())
		{
			//wait until entering is done
			return;
		}

		if (_helloObject)
		{
			// The greeting handle is dropped once it stops or its source holds another clip. Voice
			// lines then wait for it.
			if (_helloObject._source.clip != _helloSound || !_helloObject._source.isPlaying)
			{
				AudioObject.Release(ref _helloObject);
			}
		}

		// Plays at most one voice clip at a time, and only while talking and while no greeting or
		// earlier voice clip is active.
		if (_talkingSounds != null && _talkingSounds.Length > 0 && _talking && _helloObject == null && _lastVoiceObject == null)
		{
			PlayRandomTalkingSound();
		}

		if (_currentBox == null)
		{
			return;
		}

		// Opening runs alpha at 6 per second and _lerp at 3 per second, so the box opens in about
		// a third of a second.
		if (_currentBox._textOnScreen != null && _lerp != 1f)
		{
			_alpha = Mathf.MoveTowards(_alpha, 1f, PidTimer._deltaTime * 6f);
			_lerp = Mathf.MoveTowards(_lerp, 1f, PidTimer._deltaTime * 3f);
		}
		else if (_currentBox._textOnScreen == null)
		{
			_alpha = Mathf.MoveTowards(_alpha, 0f, PidTimer._deltaTime * 3f);
			_lerp = Mathf.MoveTowards(_lerp, 0f, PidTimer._deltaTime * 3f);
			// Once fully closed, the box is dropped and both sizes reset, so the next SetText
			// plays the open sound.
			if (_lerp == 0)
			{
				_rectSize = _lastSize = Vector2.zero;
				_currentBox = null;
				return;
			}
		}
		else
		{
			_lerpFromLast = Mathf.MoveTowards(_lerpFromLast, 1f, PidTimer._deltaTime * 3f);
			// Reveals at most one unit per frame. For example, _timer 0.13 reveals one unit and
			// leaves 0.005. Reaching the end stops the talk animation.
			_timer += PidTimer._deltaTime;
			if (_currentWord < _currentBox._textOnScreen.Length && _timer > ADD_TIME)
			{
				_currentWord++;
				if (_currentWord == _currentBox._textOnScreen.Length)
				{
					SetTalking(false);
				}
				_timer %= ADD_TIME;
			}
		}

		if (_lerp == 0)
		{
			return;
		}

		// The box keeps one edge on the anchor's screen point. The y shift by half the missing
		// height keeps the growing box centred on its final place, moving down for bottom corners
		// and up for the others.
		Vector3 pos = PidGUI.WorldToScreenPoint(_anchor.transform.position);
		float height = DialogManager.GetBoxHeight(_lerp, _rectSize.y);

		if (_anchor._corner == Anchor.Corner.BOTTOM_LEFT || _anchor._corner == Anchor.Corner.BOTTOM_RIGHT)
		{
			pos.y -= (_rectSize.y - height) * 0.5f;
		}
		else
		{
			pos.y += (_rectSize.y - height) * 0.5f;
		}

		// Width and height blend from the previous box size. Bottom corners then move the rect up
		// by its height, and right corners move it left by its width. For example, a bottom-right
		// anchor at (500, 300) with a 200x80 box gives x 300 and y 220.
		Rect rect = new Rect(pos.x, pos.y, Mathf.Lerp(_lastSize.x, _rectSize.x, _lerpFromLast), Mathf.Lerp(_lastSize.y, height, _lerpFromLast));
		if (_anchor._corner == Anchor.Corner.BOTTOM_RIGHT || _anchor._corner == Anchor.Corner.BOTTOM_LEFT)
		{
			if (_anchor._corner == Anchor.Corner.BOTTOM_RIGHT)
			{
				rect.x -= rect.width;
			}
			rect.y -= rect.height;
		}
		else if (_anchor._corner == Anchor.Corner.TOP_RIGHT)
		{
			rect.x -= rect.width;
		}

		_currentBox._shadowAlpha = _alpha * _shadowAlpha;

		// Fraction from 0 to 1 of the next unit's reveal time that has passed.
		_currentBox._lastWordSize = _timer / ADD_TIME;
		_currentBox._rect = rect;
		_currentBox._currentWord = _currentWord;
		_currentBox._overflow = _overrideOverflow;
		MM.Get._dialogManager.AddBox(_currentBox);
	}

	void OnDestroy()
	{
		if (_currentSound)
		{
			AudioObject.Release(ref _currentSound);
		}
	}

	/// <summary>
	/// Picks an index in [0, length) and redraws while it repeats the previous one, up to times
	/// draws in all. With times 3, there are at most three draws, and a repeat can still stand.
	/// With length 1 the result is always 0.
	/// </summary>
	private static int GetRandom(ref int last, int length, int times)
	{
		times = times - 1;
		int lastsave = last;
		last = UnityEngine.Random.Range(0, length);
		if (times > 0 && last == lastsave)
		{
			GetRandom(ref last, length, times);
		}
		return last;
	}

	private void PlayRandomTalkingSound()
	{

		switch (_currentState)
		{
			case ActorState.Normal:
				PlaySoundWithFallback(_talkingSounds, _talkingSounds);
				break;
			case ActorState.Angry:
				PlaySoundWithFallback(_angryTalkingSounds, _talkingSounds);
				break;
			case ActorState.Sneaky:
				PlaySoundWithFallback(_sneakyTalkingSounds, _talkingSounds);
				break;
			case ActorState.Sad:
				PlaySoundWithFallback(_sadTalkingSounds, _talkingSounds);
				break;
			case ActorState.Happy:
				PlaySoundWithFallback(_happyTalkingSounds, _talkingSounds);
				break;
		}
	}

	//randomizations
	private void PlaySoundWithFallback(AudioClip[] sounds, AudioClip[] fallbackSounds)
	{
		if (sounds != null && sounds.Length > 0)
		{
			_lastVoiceObject = MM.Get._audioManager.PlaySound(sounds[GetRandom(ref _lastPlayed, sounds.Length, 3)], false, transform);
		}
		else
		{
			_lastVoiceObject = MM.Get._audioManager.PlaySound(fallbackSounds[GetRandom(ref _lastPlayed, fallbackSounds.Length, 3)], false, transform);
		}

		if (_isPlayer)
		{
			// Player voice clips are also scaled by the audio manager's KurtVolume.
			_lastVoiceObject.SetVolume(_lastVoiceObject.Volume * MM.Get._audioManager.KurtVolume);
		}
	}

	private void IdleAnimation()
	{
		switch (_currentState)
		{
			case ActorState.Normal:
				PlayWithFallback("normal_idle_dialog", "normal_idle_dialog");
				break;
			case ActorState.Angry:
				PlayWithFallback("angry_idle_dialog", "normal_idle_dialog");
				break;
			case ActorState.Sneaky:
				PlayWithFallback("sneaky_idle_dialog", "normal_idle_dialog");
				break;
			case ActorState.Sad:
				PlayWithFallback("sad_idle_dialog", "normal_idle_dialog");
				break;
			case ActorState.Happy:
				PlayWithFallback("happy_idle_dialog", "normal_idle_dialog");
				break;
		}
	}

	private void DialogIdleAnimation()
	{
		switch (_currentState)
		{
			case ActorState.Normal:
				PlayWithFallback("normal_listen_dialog", "normal_listen_dialog");
				break;
			case ActorState.Angry:
				PlayWithFallback("angry_listen_dialog", "normal_listen_dialog");
				break;
			case ActorState.Sneaky:
				PlayWithFallback("sneaky_listen_dialog", "normal_listen_dialog");
				break;
			case ActorState.Sad:
				PlayWithFallback("sad_listen_dialog", "normal_listen_dialog");
				break;
			case ActorState.Happy:
				PlayWithFallback("happy_listen_dialog", "normal_listen_dialog");
				break;
		}
	}

	private void TalkAnimation()
	{
		switch (_currentState)
		{
			case ActorState.Normal:
				PlayWithFallback("normal_talk_dialog", "normal_talk_dialog");
				break;
			case ActorState.Angry:
				PlayWithFallback("angry_talk_dialog", "normal_talk_dialog");
				break;
			case ActorState.Sneaky:
				PlayWithFallback("sneaky_talk_dialog", "normal_talk_dialog");
				break;
			case ActorState.Sad:
				PlayWithFallback("sad_talk_dialog", "normal_talk_dialog");
				break;
			case ActorState.Happy:
				PlayWithFallback("happy_talk_dialog", "normal_talk_dialog");
				break;
		}
	}

	/// <summary>
	/// _idle becomes false even when no clip plays, and the greeting sound is started first. The
	/// null-or-unlocked-player guard reads as _animation == null || (!_lockPlayer &amp;&amp;
	/// _isPlayer).
	/// </summary>
	public void Enter()
	{
		_idle = false;
		if (_helloSound != null)
		{
			_helloObject = MM.Get._audioManager.PlaySound(_helloSound, false, transform.position);
		}

		if (_isPlayer)
		{
			GetComponent<PlayerBase>()._sound.Play(PlayerSound.Action.LISTEN, false, false);
		}

		if (_animation == null || !_lockPlayer && _isPlayer)
		{
			return;
		}

		switch (_currentState)
		{
			case ActorState.Normal:
				PlayWithFallback("normal_enter_dialog", "normal_enter_dialog");
				break;
			case ActorState.Angry:
				PlayWithFallback("angry_enter_dialog", "normal_enter_dialog");
				break;
			case ActorState.Sneaky:
				PlayWithFallback("sneaky_enter_dialog", "normal_enter_dialog");
				break;
			case ActorState.Sad:
				PlayWithFallback("sad_enter_dialog", "normal_enter_dialog");
				break;
			case ActorState.Happy:
				PlayWithFallback("happy_enter_dialog", "normal_enter_dialog");
				break;
		}
	}

	/// <summary>
	/// Clearing the text with the close sound makes Update fade the box out while the exit clip
	/// plays.
	/// </summary>
	public void Exit()
	{
		ClearText(true);

		_idle = false;
		if (_goodbyeSound != null)
		{
			MM.Get._audioManager.PlaySound(_goodbyeSound, false, transform.position);
		}

		if (_animation == null || !_lockPlayer && _isPlayer)
		{
			return;
		}

		switch (_currentState)
		{
			case ActorState.Normal:
				PlayWithFallback("normal_exit_dialog", "normal_exit_dialog");
				break;
			case ActorState.Angry:
				PlayWithFallback("angry_exit_dialog", "normal_exit_dialog");
				break;
			case ActorState.Sneaky:
				PlayWithFallback("sneaky_exit_dialog", "normal_exit_dialog");
				break;
			case ActorState.Sad:
				PlayWithFallback("sad_exit_dialog", "normal_exit_dialog");
				break;
			case ActorState.Happy:
				PlayWithFallback("happy_exit_dialog", "normal_exit_dialog");
				break;
		}
	}

	/// <summary>
	/// Any sound from PlayAudio is released with a 0.5 argument, then the state clip is
	/// cross-faded, or the fallback if the state clip does not exist.
	/// </summary>
	public void PlayWithFallback(string anim, string fallback)
	{
		if (_currentSound)
		{
			AudioObject.Release(ref _currentSound, 0.5f);
		}

		if (_animation[anim] != null)
		{
			_animation.CrossFade(anim);
		}
		else if (_animation[fallback] != null)
		{
			_animation.CrossFade(fallback);
		}
	}

	public bool EnteringOrExiting()
	{
		return Entering() || Exiting();
	}

	private bool Entering()
	{
		if (_animation == null || (!_lockPlayer && _isPlayer))
		{
			return false;
		}

		switch (_currentState)
		{
			case ActorState.Normal:
				return _animation.IsPlaying("normal_enter_dialog");
			case ActorState.Angry:
				return GetStatePlaying("angry_enter_dialog", "normal_enter_dialog");
			case ActorState.Sneaky:
				return GetStatePlaying("sneaky_enter_dialog", "normal_enter_dialog");
			case ActorState.Sad:
				return GetStatePlaying("sad_enter_dialog", "normal_enter_dialog");
			case ActorState.Happy:
				return GetStatePlaying("happy_enter_dialog", "normal_enter_dialog");
		}
		return false;
	}

	private bool Exiting()
	{
		if (_animation == null || (!_lockPlayer && _isPlayer))
		{
			return false;
		}

		switch (_currentState)
		{
			case ActorState.Normal:
				return _animation.IsPlaying("normal_exit_dialog");
			case ActorState.Angry:
				return GetStatePlaying("angry_exit_dialog", "normal_exit_dialog");
			case ActorState.Sneaky:
				return GetStatePlaying("sneaky_exit_dialog", "normal_exit_dialog");
			case ActorState.Sad:
				return GetStatePlaying("sad_exit_dialog", "normal_exit_dialog");
			case ActorState.Happy:
				return GetStatePlaying("happy_exit_dialog", "normal_exit_dialog");
		}
		return false;
	}

	/// <summary>
	/// True if the state clip exists and is playing, or if the fallback clip is playing.
	/// </summary>
	private bool GetStatePlaying(string anim, string fallback)
	{
		if (_animation[anim] != null && _animation.IsPlaying(anim))
		{
			return true;
		}
		return _animation.IsPlaying(fallback);
	}

	private bool EnteringDone()
	{
		if (_animation == null || (!_lockPlayer && _isPlayer))
		{
			return true;
		}

		switch (_currentState)
		{
			case ActorState.Normal:
				return StateDone("normal_enter_dialog", "normal_enter_dialog");
			case ActorState.Angry:
				return StateDone("angry_enter_dialog", "normal_enter_dialog");
			case ActorState.Sneaky:
				return StateDone("sneaky_enter_dialog", "normal_enter_dialog");
			case ActorState.Sad:
				return StateDone("sad_enter_dialog", "normal_enter_dialog");
			case ActorState.Happy:
				return StateDone("happy_enter_dialog", "normal_enter_dialog");
		}
		return false;
	}

	private bool ExitingDone()
	{
		if (_animation == null || (!_lockPlayer && _isPlayer))
		{
			return true;
		}

		switch (_currentState)
		{
			case ActorState.Normal:
				return StateDone("normal_exit_dialog", "normal_exit_dialog");
			case ActorState.Angry:
				return StateDone("angry_exit_dialog", "normal_exit_dialog");
			case ActorState.Sneaky:
				return StateDone("sneaky_exit_dialog", "normal_exit_dialog");
			case ActorState.Sad:
				return StateDone("sad_exit_dialog", "normal_exit_dialog");
			case ActorState.Happy:
				return StateDone("happy_exit_dialog", "normal_exit_dialog");
		}
		return false;
	}

	/// <summary>
	/// Reads the same clip that PlayWithFallback would have chosen: the state clip if it exists,
	/// otherwise the fallback.
	/// </summary>
	private bool StateDone(string anim, string fallback)
	{
		if (_animation[anim] != null)
		{
			return _animation[anim].normalizedTime >= 1f;
		}
		return _animation[fallback].normalizedTime >= 1f;
	}

	/// <summary>
	/// Reassigns _animation and _mouth to whatever ActivationControl.ResolveReference returns for
	/// the current values.
	/// </summary>
	public void ResolveReferences()
	{
		_animation = ActivationControl.ResolveReference<Animation>(_animation);
		_mouth = ActivationControl.ResolveReference<Transform>(_mouth);
	}
}
