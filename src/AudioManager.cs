/*
 * Runs the game's audio: pooled sound-effect objects, music and ambience objects, menu and
 * backpack pausing and low-pass muffling, category volumes, and music that carries over between
 * levels. Initialize fills _clips from the audio XML, builds the root and listener, seeds one
 * pooled object and decodes per-level values, and it must run before any PlaySound call. Effects
 * go from _availableSources into _currentSources through MakeUnavailable, while music and ambience
 * live in _currentMASources and crossfade through Interpolate. InternalUpdate ticks every source
 * each frame, destroys finished ones, moves the listener and eases filter cutoffs. The static
 * counters _inMenu and _inBackpack are shared state, so SetInMenu and SetInBackpack calls must
 * come in true/false pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : StaticManager 
{
	private float _musicVolume = 1f;
	private float _soundVolume = 1f;
	private float _kurtVolume = 1f;
	
	public float MusicVolume { get { return _musicVolume; } set { _musicVolume = value; } }
	public float SoundVolume { get { return _soundVolume; }	set { _soundVolume = value; } }
	/// <summary>
	/// Read-only outside; OnLoad sets it from the level's "KurtVolume" config entry and falls back
	/// to 1.
	/// </summary>
	public float KurtVolume { get { return _kurtVolume; } }

	private bool _allowMusic = true;
	public void SetAllowMusic(bool b)
	{
		_allowMusic = b;
	}
	/// <summary>
	/// In the editor, music also needs the EditorInterface _music flag; in a build only _allowMusic
	/// counts.
	/// </summary>
	public bool GetAllowMusic ()
	{
		return _allowMusic && (!Application.isEditor || EditorInterface.Get._music);
	}

	/// <summary>
	/// A nesting counter: each SetInMenu(true) adds one and each SetInMenu(false) subtracts one, so
	/// sounds resume only when every open menu has closed and the count is back to 0.
	/// </summary>
	private static int _inMenu = 0;
	public static int InMenu { get { return _inMenu; } }

	/// <summary>
	/// True while any menu is open, except for Interface, Ambience and UpsellMusic sounds, which
	/// keep playing over menus.
	/// </summary>
	public static bool RegularSoundsPaused (AudioObject ao)
	{
		return _inMenu > 0 && (ao.Category != AudioType.Category.Interface &&
		                       ao.Category != AudioType.Category.Ambience &&
		                       ao.Category != AudioType.Category.UpsellMusic);
	}

	public static void SetInMenu (bool a)
	{
		// The counter is updated before the null check, so the menu state stays correct even when
		// no manager exists yet.
		_inMenu += a ? 1 : -1;
		if (MM.Get._audioManager == null)
		{
			Debug.Log ("Null Audiomanager");
			return;
		}
		List<AudioObject> l = MM.Get._audioManager._currentMASources;
		for (int i = 0; i < l.Count; i++)
		{
			if (l[i].Category == AudioType.Category.UpsellMusic) continue;
			if (_inMenu > 0)
			{
				// Only objects not already flagged get MenuPause, so a second nested menu does not
				// pause them twice; the flag is still set even when the clip is null.
				if (l[i]._source.clip != null && !l[i]._isPaused)
				{
					l[i].MenuPause ();
				}
				l[i]._isPaused = true;
			}
			else if (_inMenu == 0)
			{
				// The isPlaying check keeps a source that is already running from being restored a
				// second time. Example: two menus open gives 2; closing one gives 1 and restores
				// nothing.
				if (l[i]._source.clip != null && !l[i]._source.isPlaying && l[i]._isPaused)
				{
					l[i].MenuRestore();
				}
				l[i]._isPaused = false;
			}
			
		}

		l = MM.Get._audioManager._currentSources;
		for (int i = 0; i < l.Count; i++)
		{
			if (l[i].Category == AudioType.Category.UpsellMusic) continue;
			if (_inMenu > 0)
			{
				if (l[i]._source.clip != null && !l[i]._isPaused)
				{
					l[i].MenuPause ();
				}
				l[i]._isPaused = true;
			}
			else
			{
				// Effects also stay paused while the backpack counter is nonzero, so closing a
				// menu over an open backpack leaves them silent.
				if (_inMenu == 0 && _inBackpack == 0)
				{
					if (l[i]._source.clip != null && l[i]._isPaused)
					{
						l[i].MenuRestore();
					}
					l[i]._isPaused = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Second nesting counter, paired with _filtersExist so low-pass filters are added only once
	/// per backpack session.
	/// </summary>
	private static int _inBackpack = 0;
	private static bool _filtersExist = false;
	public static void SetInBackpack (bool b)
	{
		_inBackpack += b ? 1 : -1;
		// Filters are added when the count first reaches 1 and removed when it drops back to 0;
		// the cutoff itself is animated in InternalUpdate.
		if (_inBackpack == 1 && !_filtersExist)
		{
			MM.Get._audioManager.AddFilters();
			_filtersExist = true;
		}
		else if(_inBackpack == 0)
		{
			MM.Get._audioManager.RemoveFilters();
			_filtersExist = false;
		}
	}

	/// <summary>
	/// Pauses or resumes effects, skipping Interface, Ambience and UpsellMusic. On resume, a source
	/// is restored and unflagged only when no menu is open, so a source stays flagged paused until
	/// SetInMenu restores it.
	/// </summary>
	public static void SetPaused (bool b)
	{
		List<AudioObject> l = MM.Get._audioManager._currentSources;
		for (int i = 0; i < l.Count; i++)
		{
			if (l[i].Category == AudioType.Category.Interface || 
			    l[i].Category == AudioType.Category.Ambience ||
			    l[i].Category == AudioType.Category.UpsellMusic) continue;
			
			if (b)
			{
				if ((Application.isEditor || l[i]._source != null) &&  
				        (l[i]._source.clip != null && !l[i]._isPaused))
				{
					l[i].MenuPause();
				}
				l[i]._isPaused = true;
			}
			else
			{
				if ((Application.isEditor || l[i]._source != null) && 
				         (InMenu == 0 && l[i]._source.clip != null && l[i]._isPaused))
				{
					l[i].MenuRestore();
					l[i]._isPaused = false;
				}
			}
		}
	}

	/// <summary>
	/// Puts one AudioLowPassFilter on each music or ambience object, starting at CUTOFF, and
	/// records it in _filters so InternalUpdate can drive every cutoff together.
	/// </summary>
	private void AddFilters ()
	{
		foreach (AudioObject ao in _currentMASources)
		{
			_filters.Add(ao.gameObject.AddComponent<AudioLowPassFilter>());
			_filters[_filters.Count - 1].enabled = true;
			_filters[_filters.Count - 1].cutoffFrequency = CUTOFF;
		}
	}

	/// <summary>
	/// Looks up each object's filter, drops it from _filters and destroys it immediately.
	/// </summary>
	private void RemoveFilters ()
	{
		foreach (AudioObject ao in _currentMASources)
		{
			AudioLowPassFilter filter = ao.GetComponent<AudioLowPassFilter>();
			MM.Get._audioManager._filters.Remove(filter);
			GameObject.DestroyImmediate(filter);
		}
	}

	/// <summary>
	/// CUTOFF is the resting frequency in Hz. CUTOFF_SPEED is the rate in Hz per unit of
	/// PidTimer._pausedDeltaTime: moving from 4000 to 350 (3650 Hz) takes about 0.073 time units.
	/// </summary>
	private const int CUTOFF = 4000;
	private const float CUTOFF_SPEED = 50000.0f;
	private float _currentCutoff = CUTOFF;
	GameObject _audioRoot;
	AudioListener _listener;
	AudioLowPassFilter _listenerLowPass;
	
	List<AudioObject> _availableSources; //Contains SFX waiting to be played
	List<AudioObject> _currentSources; 	//Contains SFX currently being played
	List<AudioLowPassFilter> _filters;				//Contains all instances of filters on the above
	List<AudioObject> _currentMASources;  //Contains music
	
	
	/// <summary>
	/// Recently started one-shots; each entry is dropped once its _time reaches 0.03 in
	/// InternalUpdate. CheckListForClip uses the list to mute duplicates.
	/// </summary>
	List<OneShotClip> _playedThisFrame;
	
	public class OneShotClip
	{
		public AudioObject _ao = null;
		public float _time = 0f;
	};
	
	SceneAudioSettings _settings;
	Dictionary<string, AudioType> _clips;
	
	/// <summary>
	/// Effect categories whose sources OnLevelLeaving releases; other categories in _currentSources
	/// survive the level exit.
	/// </summary>
	AudioType.Category[] _categories = new AudioType.Category[]{
		AudioType.Category.AmbientEffect,
		AudioType.Category.Effect,
		AudioType.Category.Enemy,
		AudioType.Category.ItemsKurt,
		AudioType.Category.DynamicObjects,
		AudioType.Category.Foley
	};

	/// <summary>
	/// Decoded from Config/MusicLooping and keyed by level name; each level's table may hold
	/// OverallVolume and KurtVolume. _overallVolume is an offset added to every category volume.
	/// </summary>
	Hashtable _audioValues;
	float _overallVolume;
	
	/// <summary>
	/// Starts from 0.8, or from the scene settings value when a settings object exists, then adds
	/// the _overallVolume offset without clamping. Example: settings 0.6 and offset -0.1 gives 0.5.
	/// Music returns 0 outright when music is disallowed.
	/// </summary>
	public float GetCategoryVolume (AudioType.Category c)
	{
		float t = .8f;
		
		if (_settings)
		{
			t = _settings.GetByCategory(c);
		}
		if (c == AudioType.Category.Music)
		{
			t = GetAllowMusic() ? t + _overallVolume : 0;
		}
		else
		{
			t += _overallVolume;
		}
		return t;
	}
	
	/// <summary>
	/// Needs _settings to be assigned, which OnLoad does.
	/// </summary>
	public void SetCategoryVolumes (AudioType.Category[] categories, float value)
	{
		foreach (AudioType.Category c in categories)
			_settings.SetCategory(c, value);
	}

	/// <summary>
	/// Rebuilds an existing listener, reads per-level volume values, then adopts the scene's
	/// AudioSettings object. JSON numbers arrive as double, hence the double-then-float casts. The
	/// level name from MM.Get._levelManager.CurrentLevel is the lookup key.
	/// </summary>
	public void OnLoad ()
	{
		if (_listener)
		{
			GameObject.Destroy (_listener.gameObject);
			_listener = null;
			CreateListener();
		}
		
		if (_audioValues.ContainsKey(MM.Get._levelManager.CurrentLevel) && (_audioValues[MM.Get._levelManager.CurrentLevel] as Hashtable).ContainsKey("OverallVolume"))
		{
			_overallVolume = (float)(double)(_audioValues[MM.Get._levelManager.CurrentLevel] as Hashtable)["OverallVolume"];
		}
		else
		{
			_overallVolume = 0;
		}
		
		if (_audioValues.ContainsKey(MM.Get._levelManager.CurrentLevel) && (_audioValues[MM.Get._levelManager.CurrentLevel] as Hashtable).ContainsKey("KurtVolume"))
		{
			_kurtVolume = (float)(double)(_audioValues[MM.Get._levelManager.CurrentLevel] as Hashtable)["KurtVolume"];
		}
		else
		{
			_kurtVolume = 1f;
		}
		
		
		SceneAudioSettings n = SetUpCategories();
		// When the scene's settings object is already the one held, nothing else is needed.
		if (_settings != null && _settings == n) return;

		// A new settings object is kept across loads and receives a copy of the old values before
		// the old one is destroyed, so volume choices survive level changes.
		n.transform.parent = _audioRoot.transform;
		GameObject.DontDestroyOnLoad(n.gameObject);
		if (_settings)
		{
			SceneAudioSettings.CopySettings(_settings, n);
			GameObject.Destroy(_settings.gameObject);
		}
		_settings = n;
	}
	
	/// <summary>
	/// Finds the object by the name "AudioSettings"; CreateCategories uses that same name, so later
	/// lookups find the object it created.
	/// </summary>
	private SceneAudioSettings SetUpCategories ()
	{
		GameObject m = GameObject.Find ("AudioSettings");
		if (m)
		{
			return m.GetComponent<SceneAudioSettings>();
		}
		else
		{
			return CreateCategories ();
		}
	}
	
	private SceneAudioSettings CreateCategories ()
	{
		GameObject g = new GameObject ("AudioSettings");
		SceneAudioSettings audioSettings = g.AddComponent<SceneAudioSettings>();
		g.transform.parent = _audioRoot.transform;
		return audioSettings;
	}

	/// <summary>
	/// Order matters: ReadFile fills _clips before any name lookup, and _audioRoot must exist
	/// before CreateListener and SetUpList parent objects under it.
	/// </summary>
	public override void Initialize ()
	{
			MM.Get.OnLevelLeaving += OnLevelLeaving;
			MM.Get.OnLevelEntered += OnLevelEntered;
			
			ReadFile();
		
			_availableSources = new List<AudioObject>();
			_currentSources = new List<AudioObject>();
			_currentMASources = new List<AudioObject>();
			_playedThisFrame = new List<OneShotClip>();
			_filters = new List<AudioLowPassFilter>();
			
			_audioRoot = new GameObject();
			_audioRoot.name = "AudioRoot";
			GameObject.DontDestroyOnLoad (_audioRoot);
			
			CreateListener();
			
			SetUpList(_availableSources, 1);
			
			_audioValues = JSON.Decode((Resources.Load("Config/MusicLooping", typeof(TextAsset)) as TextAsset).bytes);
		
	}
	
	/// <summary>
	/// Only _inMenu is reset here; _inBackpack and _filtersExist keep their values.
	/// </summary>
	public override void Reset () 
	{
		_inMenu = 0;
		Clear();
	}
	private void DoDestroyImmediate (AudioObject o)
	{
		GameObject.DestroyImmediate (o.gameObject);
	}
	private void DoDestroy (AudioObject o)
	{
		GameObject.Destroy(o.gameObject);
	}
	/// <summary>
	/// Cuts music and ambience with a zero-time fade, removes filters, releases playing effects,
	/// destroys the pool and reseeds it with one object, then destroys every music and ambience
	/// object.
	/// </summary>
	public void Clear ()
	{
		SetUpCategories();
		TurnOffCategory (AudioType.Category.Music, 0);
		TurnOffCategory (AudioType.Category.Ambience, 0);

		RemoveFilters();
		AudioObject o;
		int i = 0;
		for (; i < _currentSources.Count; i++)
		{
			o = _currentSources[i];
			AudioObject.Release (ref o);
		}
		i = 0;
		for (; i < _availableSources.Count; i++)
		{
			DoDestroyImmediate (_availableSources[i]);
		}
		_availableSources.Clear();
		SetUpList(_availableSources, 1);
		
		List<AudioObject> l = _currentMASources;
		for (i=0; i < l.Count; i++)
		{
			DoDestroyImmediate (l[i]);
		}
		l.Clear();
	}

	/// <summary>
	/// Places the listener at the last stored _listenerPos, so a recreated listener starts where
	/// the old one was.
	/// </summary>
	public void CreateListener ()
	{
		GameObject g = new GameObject ("AudioListener");
		GameObject.DontDestroyOnLoad (g);
		_listener = g.AddComponent<AudioListener>();
		_listener.transform.parent = _audioRoot.transform;
		_listener.transform.position = _listenerPos;
	}
	private Vector3 _listenerPos = Vector3.zero;
	/// <summary>
	/// Parses Config/AudioEditor through XmlManager into AudioType records keyed by name, casting
	/// numbers through double. A duplicate name makes Dictionary.Add throw.
	/// </summary>
	public void ReadFile ()
	{
		_clips = new Dictionary<string, AudioType>();
		
		TextAsset Asset = Resources.Load("Config/AudioEditor") as TextAsset;
		Hashtable data = XmlManager.LoadAudio(Asset.text);
		foreach (Hashtable t in data.Values)
		{
			AudioType nt = new AudioType();
			nt._name = t["name"] as string;
			nt._category = (AudioType.Category)(int)(double)t["category"];
			nt._priority = (int)(double)t["priority"];
			nt._minDistance = (float)(double)t["minDistance"];
			nt._maxDistance = (float)(double)t["maxDistance"];
			nt._pitchOffset = (float)(double)t["pitchOffset"];
			_clips.Add(nt._name , nt);
		}
	}
	
	/// <summary>
	/// Despite its name, this does not return the object to the pool: it stops and resets the
	/// object, removes it from _currentSources and destroys it. Callers that loop over
	/// _currentSources must step their index back.
	/// </summary>
	public void MakeAvailable (AudioObject ao)
	{
		ao._source.Stop();
		ao._parent = null;
		ao._source.clip = null;
		ao._source.priority = 255;
		ao._isPaused = false;
		ao._immuneToMusicBox = false;
		_currentSources.Remove (ao);
		DoDestroy (ao);
	}
	
	/// <summary>
	/// Registers a started object once. Non-looping sounds outside the Music, Ambience and
	/// Interface categories go through duplicate checking.
	/// </summary>
	public void MakeUnavailable (AudioObject ao)
	{
		if (!_currentSources.Contains (ao))
		{
			
			if (_availableSources.Contains (ao))
			{
				_availableSources.Remove(ao);
			}
			_currentSources.Add(ao);
			
			if (ao.Category != AudioType.Category.Music &&
				ao.Category != AudioType.Category.Ambience &&
				ao.Category != AudioType.Category.Interface &&
				ao._source.loop == false)
			{
				OneShotClip osc = new OneShotClip();
				osc._ao = ao;
				CheckListForClip(osc);
			}
		}
	}
	
	/// <summary>
	/// Compares the clip reference against recent one-shots and purges entries whose object has
	/// been destroyed. Example: two identical impact clips started in the same frame leave the
	/// second one running at volume 0.
	/// </summary>
	private void CheckListForClip (OneShotClip newOsc)
	{
		//If it should be played, this variable is used to add it to the list of sounds played.
		//If not, the sound is muted but left to run its course
		bool shouldPlay = true;
		
		for (int i = 0; i < _playedThisFrame.Count; i++)
		{
			if (_playedThisFrame[i]._ao == null)
			{
				_playedThisFrame.RemoveAt(i);
				i--;
				continue;
			}
			if (_playedThisFrame[i]._ao._source.clip == newOsc._ao._source.clip)
			{
				shouldPlay = false;
				break;
			}
		}
		
		if (shouldPlay)
		{
			_playedThisFrame.Add(newOsc);
		}
		else
		{
			newOsc._ao.SetVolume(0);
		}
		
	}
	private void SetUpList (List<AudioObject> list, int n)
	{
		for (int i = 0; i < n; i++)
		{
			AddNewAudioObject(list, true);
		}
	}
	
	private AudioObject GetAudioObject (List<AudioObject> list)
	{
		return GetAudioObject(list, true);
	}
	/// <summary>
	/// Returns the first object in the list with no clip, or instantiates a new one. With addToList
	/// false, a new object stays out of the pool, and PlaySound registers it in _currentSources
	/// through MakeUnavailable instead.
	/// </summary>
	private AudioObject GetAudioObject (List<AudioObject> list, bool addToList)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i]._source.clip == null) return list[i];
		}

		return AddNewAudioObject (list, addToList);
	}
	
	/// <summary>
	/// Instantiates the AudioObject prefab from Resources and parents it under _audioRoot, so
	/// OnDestroy removes it with the root.
	/// </summary>
	private AudioObject AddNewAudioObject (List<AudioObject> list, bool addToList)
	{
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("_Prefabs/AudioObject"), Vector3.zero, Quaternion.identity);
		go.name = ("_AudioSource");
		go.transform.parent = this._audioRoot.transform;
		
		AudioObject b = go.GetComponent<AudioObject>();
		if (addToList)
		{
			list.Add (b);
		}
		return b;
	}
	
	/// <summary>
	/// Starts the sound, then sets its starting position once.
	/// </summary>
	public AudioObject PlaySound (AudioClip clip, bool loop, Vector3 pos)
	{
		AudioObject a = PlaySound (clip, loop);
		if (a != null)
		{
			a.transform.position = pos;
			return a;
		}
		return null;
	}
	
	public AudioObject PlaySound (AudioClip clip, bool loop, Vector3 pos, out AudioType type)
	{
		AudioObject a = PlaySound (clip, loop, out type);
		if (a)
		{
			a.transform.position = pos;
			return a;
		}
		return null;
	}
	
	/// <summary>
	/// Sets _parent on the object and starts it at the parent's position.
	/// </summary>
	public AudioObject PlaySound(AudioClip clip, bool loop, Transform parent)
	{
		AudioObject a = PlaySound (clip, loop);
		a._parent = parent;
		if (a)
		{
			a.transform.position = parent.position;
			return a;
		}
		return null;
	}
	
	public AudioObject PlaySound(AudioClip clip, bool loop, Transform parent, out AudioType type)
	{
		AudioObject a = PlaySound (clip, loop, out type);
		a._parent = parent;
		if (a)
		{
			return a;
		}
		return null;
	}
	
	/// <summary>
	/// Unknown clip names get a default AudioType. Pitch is 1 plus a random offset within the
	/// type's _pitchOffset; for example, an offset of 0.1 gives a pitch between 0.9 and 1.1. While
	/// a menu is open the sound is paused and flagged at once, so SetInMenu restores it later.
	/// </summary>
	public AudioObject PlaySound (AudioClip clip, bool loop = false)
	{
		AudioObject ao = GetAudioObject (_availableSources, false);
		AudioType at = null;
		_clips.TryGetValue(clip.name, out at);
		if (at == null)
		{
			at = new AudioType();
		}
		if (ao != null)
		{
			ao._source.pitch = 1 + UnityEngine.Random.Range (-at._pitchOffset, at._pitchOffset);
			ao.PlaySound (clip, at, loop);
			if (RegularSoundsPaused(ao))
			{
				ao._isPaused = true;
				ao._source.Pause();
			}
			MakeUnavailable(ao);
			return ao;
		}
		return null;
		
	}
	/// <summary>
	/// Same flow as the overload above, but hands the looked-up or default AudioType back to the
	/// caller.
	/// </summary>
	public AudioObject PlaySound (AudioClip clip, bool loop, out AudioType type)
	{
		AudioObject ao = GetAudioObject (_availableSources, false);
		_clips.TryGetValue(clip.name, out type);
		if (type == null)
		{
			type = new AudioType();
		}
		if (ao != null)
		{
			ao._source.pitch = 1 + UnityEngine.Random.Range (-type._pitchOffset, type._pitchOffset);
			ao.PlaySound (clip, type, loop);
			if (RegularSoundsPaused(ao))
			{
				ao._isPaused = true;
				ao._source.Pause();
			}
			MakeUnavailable(ao);
			return ao;
		}
		return null;
		
	}
	
	public AudioObject PlaySoundWithType (AudioClip clip, AudioType type, bool loop, Vector3 pos)
	{
		AudioObject a = PlaySoundWithType(clip, type, loop);
		if (a)
		{
			a.transform.position = pos;
		}
		return a;
	}
	
	/// <summary>
	/// The caller supplies the type, so the _clips lookup is skipped.
	/// </summary>
	public AudioObject PlaySoundWithType (AudioClip clip, AudioType type, bool loop)
	{
		AudioObject ao = GetAudioObject (_availableSources, false);
		if (ao != null)
		{
			ao._source.pitch = 1 + UnityEngine.Random.Range (-type._pitchOffset, type._pitchOffset);
			ao.PlaySound (clip, type, loop);
			if (RegularSoundsPaused(ao))
			{
				ao._isPaused = true;
				ao._source.Pause();
			}
			MakeUnavailable(ao);
			return ao;
		}
		return null;
		
	}

	/// <summary>
	/// Builds a standalone object outside every list, looping and paused, for ReplayMusic to swap
	/// in later. The type is looked up by the clip name minus its first two characters, so names
	/// need at least two characters.
	/// </summary>
	public AudioObject GetReplayMusic (AudioClip clip)
	{
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("_Prefabs/AudioObject"), Vector3.zero, Quaternion.identity);
		go.name = ("_AudioSource");
		go.transform.parent = this._audioRoot.transform;
		
		AudioObject ao = go.GetComponent<AudioObject>();
		AudioType type;
		_clips.TryGetValue(clip.name.Substring(2, clip.name.Length - 2), out type);
		if (type == null)
		{
			type = new AudioType();
		}
		ao._source.pitch = 1 + UnityEngine.Random.Range (-type._pitchOffset, type._pitchOffset);
		ao.PlaySoundMusic (clip, type, null);
		ao._source.loop = true;
		ao._source.Pause();
		return ao;
	}
	
	/// <summary>
	/// Copies the filter settings onto next so the muffling stays continuous, destroys current,
	/// files next in the list that matches its category (UpsellMusic goes with effects), and starts
	/// it.
	/// </summary>
	public AudioObject ReplayMusic (AudioObject current, AudioObject next)
	{
		AudioLowPassFilter filter = current.GetComponent<AudioLowPassFilter>();
		if(filter)
		{
			AudioLowPassFilter newFilter = next.gameObject.AddComponent<AudioLowPassFilter>();
			newFilter.enabled = filter.enabled;
			newFilter.cutoffFrequency = filter.cutoffFrequency;
			newFilter.lowpassResonaceQ = filter.lowpassResonaceQ;
			_filters.Remove(filter);
			GameObject.Destroy(filter);
			_filters.Add(newFilter);
		}

		if (current.Category != AudioType.Category.UpsellMusic) _currentMASources.Remove (current);
		else _currentSources.Remove(current);
		DoDestroy (current);

		if (next.Category != AudioType.Category.UpsellMusic) _currentMASources.Add(next);
		else _currentSources.Add(next);
		next._source.Play();
		return next;
	}
	
	/// <summary>
	/// When current had a filter, the filter on next is the one recorded in _filters; current is
	/// destroyed immediately.
	/// </summary>
	public void CopyAudioSource (AudioObject current, AudioObject next)
	{
		AudioLowPassFilter filter = current.GetComponent<AudioLowPassFilter>();
		if(filter)
		{
			_filters.Remove(filter);
			GameObject.DestroyImmediate(filter);
			_filters.Add(next.GetComponent<AudioLowPassFilter>());
		}
		
		_currentMASources.Remove (current);
		DoDestroyImmediate (current);
		
		_currentMASources.Add (next);
	}
	
	public AudioObject PlayAndTurnOff (AudioClip clip)
	{
		return PlayAndTurnOff (clip, 2f, false);
	}
	
	public AudioObject PlayAndTurnOff (AudioClip clip, float interpolationTime)
	{
		return PlayAndTurnOff (clip, interpolationTime, false);
	}
	
	public AudioObject PlayAndTurnOff (AudioClip clip, bool replay)
	{
		return PlayAndTurnOff (clip, 2f, replay);
	}
	
	/// <summary>
	/// Crossfades looping audio: every object of the same category fades to 0 over
	/// interpolationTime, and the new clip fades in from 0. When nothing of that category is
	/// playing, the time is forced to 0 so the clip starts at full level. If the same clip name is
	/// already playing and replay is false, that object is reused and faded up to 1 instead.
	/// </summary>
	public AudioObject PlayAndTurnOff (AudioClip clip, float interpolationTime, bool replay)
	{
		AudioObject ao = GetAudioObject (_currentMASources);
		
		AudioType type;
		_clips.TryGetValue(clip.name, out type);
		if (type == null)
		{
			type = new AudioType();
		}
		
		if (interpolationTime > 0 && 
		    ((type._category == AudioType.Category.Music && GetCurrentMusic() == null) ||
		(type._category == AudioType.Category.Ambience && GetCurrentAmbience() == null)))
		{			
			interpolationTime = 0;
		}
		
		bool sameAudio = false;
		if (ao != null)
		{
			
			//Turns off music that is currently playing.
			for (int i = 0; i < _currentMASources.Count; i++)
			{
				if (_currentMASources[i].Category == type._category)
				{
					//If the clip has the same name, doesn't replay and is currently playing, just interp it to max
					if (!replay && _currentMASources[i]._source.isPlaying && _currentMASources[i]._source.clip != null && _currentMASources[i]._source.clip.name == clip.name)
					{
						ao = _currentMASources[i];
						if (ao.InterpolationValue < 1)
						{
							ao.Interpolate(1f, interpolationTime);
						}
						sameAudio = true;
					}
					else
					{
						_currentMASources[i].Interpolate (0f, interpolationTime);
					}
				}
			}
			//Plays the new audio
			if (!sameAudio)
			{
				ao._source.pitch = 1 + UnityEngine.Random.Range (-type._pitchOffset, type._pitchOffset);
				ao.PlaySound (clip, type, true);
				ao.SetInterpolation(0f);
				ao.Interpolate (1f, interpolationTime);
			}
			
			if (InMenu > 0)
			{
				ao._isPaused = true;
				ao._source.Pause();
			}
			
			return ao;
			
		}
		return null;
	}
	/// <summary>
	/// Names beginning with "1_" or "2_" are looked up without that prefix, so "1_Theme" uses the
	/// entry "Theme". The clip starts at once with clip2 passed to PlaySoundMusic.
	/// </summary>
	public AudioObject RecreateMusic(AudioClip clip, AudioClip clip2)
	{
		AudioObject ao = GetAudioObject (_currentMASources);
		string track = clip.name.Substring(0, 2);
		bool set = track == "1_" || track == "2_";
		AudioType type;
		if(set)
		{
			_clips.TryGetValue(clip.name.Substring(2, clip.name.Length - 2), out type);
		}
		else
		{
			_clips.TryGetValue(clip.name, out type);
		}
		if (type == null)
		{
			type = new AudioType();
		}
		
		if (ao != null)
		{
			ao._source.pitch = 1 + UnityEngine.Random.Range (-type._pitchOffset, type._pitchOffset);
			ao.PlaySoundMusic (clip, type, clip2);
			return ao;
		}
		return null;
	}
	
	public AudioObject PlayMusic (AudioClip clip, AudioClip clip2, float interpolationTime, bool replay)
	{
		return PlayMusic (clip, clip2, interpolationTime, replay, false);
	}
	
	/// <summary>
	/// Works like PlayAndTurnOff, but the fade-time shortcut covers only music, and names are
	/// compared after the "1_"/"2_" prefix is stripped from both. Here sameAudio true means a new
	/// play is needed. With upsellHack the object comes from _currentSources and ignores the menu
	/// pause.
	/// </summary>
	public AudioObject PlayMusic (AudioClip clip, AudioClip clip2, float interpolationTime, bool replay, bool upsellHack)
	{
		AudioObject ao = null;
		if (!upsellHack)
			ao = GetAudioObject (_currentMASources);
		else
			ao = GetAudioObject (_currentSources);
		
		AudioType type;
		string track = clip.name.Substring(0, 2);
		bool set = track == "1_" || track == "2_";
		if(set)
		{
			_clips.TryGetValue(clip.name.Substring(2, clip.name.Length - 2), out type);
		}
		else
		{
			_clips.TryGetValue(clip.name, out type);
		}
		
		if (type == null)
		{
			type = new AudioType();
		}
		
		if (interpolationTime > 0 && type._category == AudioType.Category.Music && GetCurrentMusic() == null)
		{
			interpolationTime = 0;
		}
		bool sameAudio = true;
		if (ao != null)
		{
			
			//Turns off music that is currently playing.
			for (int i = 0; i < _currentMASources.Count; i++)
			{
				if (_currentMASources[i].Category == type._category	&& _currentMASources[i]._source.clip != null)
				{
					string clipName = clip.name;
					string sourceName = _currentMASources[i]._source.clip.name;
					if(set)
					{
						clipName = clipName.Substring(2, clipName.Length - 2);
					}
					track = sourceName.Substring(0, 2);
					bool check = track == "1_" || track == "2_";
					if(check)
					{
						sourceName = sourceName.Substring(2, sourceName.Length - 2);
					}
					//If the clip has the same name, doesn't replay and is currently playing, just interp it to max
					if (!replay && _currentMASources[i]._source.isPlaying && sourceName == clipName)
					{
						ao = _currentMASources[i];
						if (ao.InterpolationValue < 1)
						{
							ao.Interpolate(1f, interpolationTime);
						}
						sameAudio = false;
					}
					else
					{
						_currentMASources[i].Interpolate (0f, interpolationTime);
					}
				}
			}
			//Plays the new audio
			if (sameAudio)
			{
				ao._source.pitch = 1 + UnityEngine.Random.Range (-type._pitchOffset, type._pitchOffset);
				ao.PlaySoundMusic (clip, type, clip2);
				ao.SetInterpolation(0f);
				ao.Interpolate (1f, interpolationTime);
			}
			
			if (InMenu > 0 && !upsellHack)
			{
				ao._isPaused = true;
				ao._source.Pause();
			}
			return ao;
		}
		return null;
		
	}
	/// <summary>
	/// Returns the first playing music clip, or null when none plays; the play methods use this to
	/// skip the fade-in.
	/// </summary>
	public AudioClip GetCurrentMusic ()
	{
		for (int i = 0; i < _currentMASources.Count; i++)
		{
			if (_currentMASources[i].Category == AudioType.Category.Music && _currentMASources[i]._source.isPlaying)
			{
				return _currentMASources[i]._source.clip;
			}
		}
		return null;
	}
	public AudioClip GetCurrentAmbience ()
	{
		for (int i = 0; i < _currentMASources.Count; i++)
		{
			if (_currentMASources[i].Category == AudioType.Category.Ambience && _currentMASources[i]._source.isPlaying)
			{
				return _currentMASources[i]._source.clip;
			}
		}
		return null;
	}
	
	public void TurnOffCategory (AudioType.Category category)
	{
		TurnOffCategory (category, 2f);
	}
	
	/// <summary>
	/// Fades matching objects in both lists to 0; the one-argument overload uses 2 seconds.
	/// </summary>
	public void TurnOffCategory (AudioType.Category category, float interpolationTime)
	{
		foreach (AudioObject ao in _currentSources) //Effects will be managed by the levels
		{
			if (ao.Category == category)
			{
				ao.Interpolate (0f, interpolationTime);
			}
		}
		
		foreach (AudioObject ao in _currentMASources)
		{
			if (ao.Category == category)
			{
				ao.Interpolate (0f, interpolationTime);
			}
		}
	}
	/// <summary>
	/// Destroying the root also destroys the listener and every audio object parented under it.
	/// </summary>
	public override void OnDestroy () 
	{
		GameObject.Destroy( _audioRoot);
	}
	
	/// <summary>
	/// Releases effect sources in the _categories list. MakeAvailable removes the element, so the
	/// index steps back, and break stops checking other categories for an element that is already
	/// gone.
	/// </summary>
	public void OnLevelLeaving (string s)
	{
		for (int i = 0; i < _currentSources.Count; i++)
		{
			foreach (AudioType.Category cc in _categories)
			{
				if (cc == _currentSources[i].Category)
				{
					MakeAvailable(_currentSources[i]);
					i--;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Destroys every effect and rebuilds the pool with one object. It then keeps the first music
	/// object and the first ambience object as _lastMusic and _lastAmbiance and destroys the rest.
	/// Fresh objects for the same clips start at volume 0, and InternalUpdate copies the old state
	/// into them on the next update.
	/// </summary>
	public void OnLevelEntered (string s)
	{
		int i = 0;
		while (_currentSources.Count > 0)
		{
			MakeAvailable(_currentSources[_currentSources.Count - 1]);
		}
		
		i = 0;
		for (; i < _availableSources.Count; i++)
		{
			DoDestroyImmediate (_availableSources[i]);
		}
		_availableSources.Clear();
		
		_currentSources.Clear();
		_playedThisFrame.Clear();
		
		SetUpList(_availableSources, 1);
		
		AudioClip ambClip = null;
		AudioClip musClip = null;
		AudioClip music2Clip = null;
		
		for (i=0; i < _currentMASources.Count; i++)
		{
			if (musClip == null && _currentMASources[i].Category == AudioType.Category.Music  && _currentMASources[i]._source.clip != null)
			{
				if(_currentMASources[i]._aoInQueue)
				{
					music2Clip = _currentMASources[i]._aoInQueue._source.clip;
				}
				musClip = _currentMASources[i]._source.clip;
				_lastMusic = _currentMASources[i];
				_currentMASources.RemoveAt(i);
				i--;
			}
			else if (ambClip == null && _currentMASources[i].Category == AudioType.Category.Ambience && _currentMASources[i]._source.clip != null)
			{
				ambClip = _currentMASources[i]._source.clip;
				_lastAmbiance = _currentMASources[i];
				
				_currentMASources.RemoveAt(i);
				i--;
			}
			else
			{
				DoDestroyImmediate(_currentMASources[i]);
			}
		}
		
		// The list is cleared before the fresh objects are made, so the new music and ambience are
		// its only entries.
		_currentMASources.Clear();
		
		if (musClip != null)
		{
			_newMusic = RecreateMusic (musClip, music2Clip);
			_newMusic.SetVolume(0);
		}
		
		if (ambClip != null)
		{
			_newAmbiance = PlayAndTurnOff(ambClip, 0);
			_newAmbiance.SetVolume(0);
		}
		
	}
	AudioObject _lastMusic;
	AudioObject _lastAmbiance;
	
	AudioObject _newMusic;
	AudioObject _newAmbiance;
	
	public override void InternalUpdate (float time, float deltaTime)
	{
		// Hands over state from the old level's music, then destroys the old object. Unity's
		// destroyed-object check makes _lastMusic false afterwards, so this runs once per handoff.
		if (_lastMusic)
		{
			_newMusic.CopyAudioObject(_lastMusic);
			_newMusic = null;
			if (_lastMusic._aoInQueue)
			{
				DoDestroyImmediate (_lastMusic._aoInQueue);
			}
			DoDestroyImmediate (_lastMusic);
		}
		if (_lastAmbiance)
		{
			_newAmbiance.CopyAudioObject(_lastAmbiance);
			_newAmbiance = null;
			DoDestroyImmediate (_lastAmbiance);
		}

		
		//Updates the audio this frame.
		for (int i = 0; i < _playedThisFrame.Count; i++)
		{
			// Each entry expires after 0.03 units of accumulated deltaTime.
			_playedThisFrame[i]._time += deltaTime;
			if (_playedThisFrame[i]._time >= .03f)
			{
				_playedThisFrame.RemoveAt(i);
				i--;
			}
		}
		
		//Updates the listener
		
		if (MM.Get._cameraManager != null && MM.Get._cameraManager.GetCurrentCamera() != null && MM.Get.InLevel())
		{
			_listener.transform.position = MM.Get._cameraManager.GetCurrentCamera().transform.position;
			_listener.transform.rotation = MM.Get._cameraManager.GetCurrentCamera().transform.rotation;
			_listenerPos = _listener.transform.position;
			_listenerPos.z = -4;
			_listener.transform.position = _listenerPos;
		}
		else if (_listener)
		{
			_listener.transform.position = _listenerPos;
		}
		
		//Updates the cuttoff frequency
		
		_currentCutoff = Mathf.MoveTowards (_currentCutoff, _inBackpack > 0 ? (350) : CUTOFF, PidTimer._pausedDeltaTime * CUTOFF_SPEED);
		
		//Should be no cuttoff when inbackpack is 0.
		for (int i = 0; i < _filters.Count; i++)
		{
			_filters[i].cutoffFrequency = _currentCutoff;
		}
		
		//Updates the sound objects
		for (int i = 0; i < _currentSources.Count; i++)
		{
			AudioObject aoi = _currentSources[i];
			float dt = deltaTime;
			if (MM.Get.InGameState() && aoi.Category != AudioType.Category.Ambience)
			{
				dt = PidTimer._deltaTime;
			}

			if (PidTimer._isPaused && MM.Get.InLevel())
			{
				if (aoi._source.isPlaying && !aoi._isPaused)
				{
						aoi.UpdateSound (dt);
				}
				else if (!aoi._source.isPlaying && !aoi._isPaused)
				{
					MakeAvailable(aoi);
					i--;
				}
			}
			else
			{
				aoi.UpdateSound (dt);
				if (!aoi._source.isPlaying && !aoi._isPaused)
				{
					MakeAvailable(aoi);
					i--;
				}
			}
		}
		
		//Updates the MA objects
		for (int i = 0; i < _currentMASources.Count; i++)
		{
			AudioObject aoi = _currentMASources[i];
			float dt = deltaTime;
			if (MM.Get.InGameState())
			{
				dt = PidTimer._deltaTime;
			}
				aoi.UpdateSound (dt);

			//Removes the MA objs if not in use and gets rid of them
			if (!aoi._source.isPlaying && !aoi._isPaused && aoi._source.clip != null)
			{
				AudioLowPassFilter filter = aoi.GetComponent<AudioLowPassFilter>();
				if(filter)
				{
					_filters.Remove(filter);
					GameObject.Destroy(filter);
				}
				if (aoi._aoInQueue)
					DoDestroy(aoi._aoInQueue);
				DoDestroy(aoi);
				_currentMASources.RemoveAt(i);
				i--;
			}
		}
	}
}
