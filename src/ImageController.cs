/*
 * Plays a scripted slideshow of images read from a JSON asset. Start parses the entries. The first
 * Update while _active pauses the game, locks player input and swaps in music, ambience and a
 * sound. Later Updates count down each image's timer, cross-fade consecutive images and hand
 * texture boxes to the dialog manager. When the last image expires, the previous music and
 * ambience are restored and the object destroys itself. A flag named in the JSON lets the
 * slideshow play only once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ImageController : PidBehaviour
{
	/// <summary>
	/// One slide. _timer counts down from _startTime and drives the zoom and anchor easing, a
	/// fade-in over the first _fade seconds and, on the final slide, a fade-out over the last ones.
	/// </summary>
	public class Image
	{
		public int _texture = 0;
		public Vector2 _startAnchor = Vector2.zero;
		public Vector2 _endAnchor = Vector2.zero;
		public float _startZoom = 1;
		public float _endZoom = 1;
		public float _timer = 2;
		public float _startTime = 2;
		public float _fade = 1;
	}
	
	public Texture2D[] _textures;
	public Texture2D[] _texturesCoop;
	public TextAsset _script;
	
	public AudioClip _music;
	public AudioClip _ambience;
	public AudioClip _sound;
	
	public bool _turnOffMusic = false;
	public bool _turnOffAmbience = false;
	
	private AudioClip _oldMusic;
	private AudioClip _oldAmbience;
	
	private AudioObject _imageSoundObject;
	private float _lastSoundTime;

	private bool _unpause = false;
	
	private List<Image> _images = new List<Image>();

	private bool _coop = false;
	
	[HideInInspector]
	public bool _ending = false;

	public bool _active = true;
	
	private bool _executed = false;
	/// <summary>
	/// True once the slideshow has run, or was skipped by its flag, and no longer holds the game
	/// paused.
	/// </summary>
	public bool Exiting { get { return _executed && !_unpause; } }

	string _flagName = string.Empty;
	
	private float _overallAlpha = 1;

	/// <summary>
	/// Releases the pause if the object is destroyed while still holding it.
	/// </summary>
	public override void OnDestroy()
	{
		if (_unpause)
		{
			MM.Get._gameManager.UnpauseGame();
			_unpause = false;
		}
	}
	
	public override void Start()
	{
		if (_script == null) return;

		// Coop textures are used only when that array is non-empty; the script's image indices
		// then address it instead.
		if (MM.Get._gameManager.IsCoop() && _texturesCoop != null && _texturesCoop.Length > 0)
		{
			_coop = true;
		}

		Hashtable scriptData = JSON.Decode(_script.bytes);

		if (scriptData.ContainsKey("flag"))
		{
			_flagName = (string)scriptData["flag"];
		}

		// An already-set flag marks the slideshow as executed with no images, so Update never
		// pauses the game.
		if (_flagName != string.Empty && MM.Get._gameState.GetFlag(_flagName))
		{
			_executed = true;
			return;
		}


		if (!scriptData.ContainsKey("script"))
		{
			Debug.LogError("No object named script found in JSON file.");
			return;
		}
		
		
		ArrayList list = (ArrayList)scriptData["script"];
		
		foreach(Hashtable table in list)
		{
			if (!table.ContainsKey("image")) continue;
				
			Image image = new Image();
			
			// JSON numbers decode as double, so each value is cast through double before
			// narrowing.
			image._texture = (int)(double)table["image"];
			
			if (table.ContainsKey("start anchor x")) image._startAnchor.x = (float)(double)table["start anchor x"];
			if (table.ContainsKey("start anchor y")) image._startAnchor.y = (float)(double)table["start anchor y"];
			if (table.ContainsKey("end anchor x")) image._endAnchor.x = (float)(double)table["end anchor x"];
			if (table.ContainsKey("end anchor y")) image._endAnchor.y = (float)(double)table["end anchor y"];
			
			if (table.ContainsKey("start zoom")) image._startZoom = (float)(double)table["start zoom"];
			if (table.ContainsKey("end zoom")) image._endZoom = (float)(double)table["end zoom"];
			if (table.ContainsKey("time")) image._timer = image._startTime = (float)(double)table["time"];
			
			// Time is read first, so fade is capped at half of it: time 3 with fade 5 gives 1.5.
			if (table.ContainsKey("fade")) image._fade = Mathf.Clamp((float)(double)table["fade"], 0, image._timer / 2);
			
			_images.Add(image);
		}
	}
	
	private void Execute()
	{
		if (_flagName != string.Empty)
		{
			MM.Get._gameState.SetFlag(_flagName, true);
		}

		if (_ambience)
		{
			_oldAmbience = MM.Get._audioManager.GetCurrentAmbience();
			MM.Get._audioManager.PlayAndTurnOff(_ambience, 0);
		}
		else if (_turnOffAmbience)
		{
			_oldAmbience = MM.Get._audioManager.GetCurrentAmbience();
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience, 0);
		}
		
		if (_music)
		{
			_oldMusic = MM.Get._audioManager.GetCurrentMusic();
			MM.Get._audioManager.PlayMusic(_music, null, 0, false);
		}
		else if (_turnOffMusic)
		{
			_oldMusic = MM.Get._audioManager.GetCurrentMusic();
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, 0);
		}
		
		if (_sound)
		{
			_imageSoundObject = MM.Get._audioManager.PlaySound(_sound, false, transform.position);
		}
		
		_executed = true;
		
		_unpause = true;
		
		// The pause and input lock last until Update reaches the final image, unless _ending is
		// set, or until OnDestroy.
		MM.Get._gameManager.PauseGame();

		foreach(PlayerBase player in MM.Get._playerManager.GetPlayers())
		{
			player.GetInput().SetAllInputDisabled(true);
		}
		
		if (_images.Count > 1)
		{
			MM.Get._dialogManager.ImageBG = 1.0f;
		}
	}
	
	public override void Update()
	{
		if (!_executed && _active)
		{
			Execute();
		}
		else if (_executed)
		{
			
			if (!MM.Get._menuManager.IsMenuOpen() && !MM.Get._userManager.InUI)
			{
				// While a sound plays, time advances by the sound's playback progress since last
				// frame, so images follow the audio. Otherwise the paused-game delta is used.
				float deltatime = _imageSoundObject ? _imageSoundObject._source.time - _lastSoundTime : PidTimer._pausedDeltaTime;
				
				if (MM.Get._userManager.InUI && !_imageSoundObject)
					deltatime = 0;

				if (_images.Count == 1)
				{
					// On reaching the last image, the game is unpaused and input restored once;
					// with _ending set, only the flag is cleared.
					if (_unpause)
					{
						if (!_ending)
						{
							MM.Get._gameManager.UnpauseGame();
							
							foreach(PlayerBase player in MM.Get._playerManager.GetPlayers())
							{
								player.GetInput().SetAllInputDisabled(false);
							}
						}
						
						_unpause = false;
					}
	
					
					if (!_ending)
					{
						// Overall alpha fades to zero over the last image's time, capped at 2
						// seconds, so a 5-second image fades in 2.
						_overallAlpha = Mathf.MoveTowards(_overallAlpha, 0, PidTimer._pausedDeltaTime / Mathf.Min(_images[0]._startTime, 2));
						
						MM.Get._dialogManager.ImageBG = _overallAlpha;
					}
				}
				
				if (_images.Count > 0)
				{
					_images[0]._timer -= deltatime;
					
					// With one image, it is dropped when its timer runs out. With several, the
					// front is dropped once the next has played past its fade-in; for example, a
					// next image with start 4 and fade 1 drops the front when its timer falls
					// below 3.
					if (_images.Count == 1 && (_images[0]._timer < 0) || 
						_images.Count > 1 && (_images[1]._timer < _images[1]._startTime - _images[1]._fade))
					{
						_images.RemoveAt(0);
						
						if (_images.Count == 0)
						{
							if (_oldAmbience)
							{
								MM.Get._audioManager.PlayAndTurnOff(_oldAmbience, 1, true);
							}
							
							if (_oldMusic)
							{
								MM.Get._audioManager.PlayAndTurnOff(_oldMusic, 1, true);
							}
							
							if (!_ending)
							{ 
								MM.Get._dialogManager.ImageBG = 0;
							}
							
							Destroy(gameObject);
						}
						else
						{
							// The new front image gets this frame's time here, because the
							// decrement above went to the removed one.
							_images[0]._timer -= deltatime;
						}
					}
				}
				

				// The next image starts counting only when the current one has at most the next
				// one's fade left, so the two overlap for that fade.
				if (_images.Count > 1 && _images[0]._timer <= _images[1]._fade)
				{
					_images[1]._timer -= deltatime;
				}
			}
			
			if (_images.Count > 0)
			{
				DialogManager.TextureBox tb = new DialogManager.TextureBox();
				if (!_coop) tb._image = _textures[_images[0]._texture];
				else tb._image = _texturesCoop[_images[0]._texture];
				
				tb._zoom = Sinerp(_images[0]._startZoom, _images[0]._endZoom, 1 - _images[0]._timer / _images[0]._startTime);
				tb._anchor = SinerpVector2(_images[0]._startAnchor, _images[0]._endAnchor, 1 - _images[0]._timer / _images[0]._startTime);
				
				// Alpha rises from 0 to 1 over the first _fade seconds; a zero fade shows the
				// image at full alpha at once.
				tb._alpha = (_images[0]._fade == 0 ? 1 : Mathf.Clamp01((_images[0]._startTime - _images[0]._timer) / _images[0]._fade)) * _overallAlpha;
				
				// The final image fades out over its last _fade seconds, mirroring its fade-in.
				if (_images.Count == 1 && _images[0]._timer < _images[0]._fade)
				{
					tb._alpha = Mathf.Clamp01(_images[0]._timer / _images[0]._fade) * _overallAlpha;
				}
				
				MM.Get._dialogManager.AddImage(tb);
				
				if (_images.Count > 1 && _images[0]._timer <= _images[1]._fade)
				{
					tb = new DialogManager.TextureBox();
					if (!_coop) tb._image = _textures[_images[1]._texture];
					else	  tb._image = _texturesCoop[_images[1]._texture];
					
					tb._zoom = Sinerp(_images[1]._startZoom, _images[1]._endZoom, 1 - _images[1]._timer / _images[1]._startTime);
					tb._anchor = SinerpVector2(_images[1]._startAnchor, _images[1]._endAnchor, 1 - _images[1]._timer / _images[1]._startTime);
					
					tb._alpha = Mathf.Clamp01((_images[1]._startTime - _images[1]._timer) / _images[1]._fade) * _overallAlpha;
					
					MM.Get._dialogManager.AddImage(tb);
				}
				
				if (_imageSoundObject != null)
				{
					_lastSoundTime = _imageSoundObject._source.time;
					
					if (!_imageSoundObject._source.isPlaying && !_imageSoundObject._isPaused)
					{
						// A sound that has finished on its own is released, and timing falls back
						// to the paused delta.
						AudioObject.Release(ref _imageSoundObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sine ease-out: a value of 0.5 maps to about 0.707, so most of the change happens early.
	/// </summary>
	public float Sinerp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}
	
	public Vector2 SinerpVector2(Vector2 start, Vector2 end, float value)
	{
		return Vector2.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}
}
