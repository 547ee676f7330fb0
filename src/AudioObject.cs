/*
 * Wraps one AudioSource whose volume is recomputed on each UpdateSound as base volume × fade
 * factor × the manager's category volume × its music or sound volume. Interpolate sets a fade
 * target that UpdateSound approaches at a fixed rate, and the source stops once the fade reaches
 * zero. A music clip given a loop clip plays its intro without looping and queues a second object
 * from the manager; UpdateSound hands over to it through ReplayMusic when the intro ends. Release
 * returns the object to the manager at once, or only starts a fade-out and drops the caller's
 * reference.
 */
using System;using System.Collections;using System.IO;using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using Object=UnityEngine.Object;
using Ionic.Zlib;
using GZipStream=Ionic.Zlib.GZipStream;
using CompressionMode=Ionic.Zlib.CompressionMode;


public class AudioObject : MonoBehaviour
{
	public Transform _parent;
	float _volume;
	float _minDist;
	float _maxDist;
	float _pitch = 1.0f;
	bool _loop;
	[HideInInspector]
	public bool _isPaused;
	[HideInInspector]
	public bool _immuneToMusicBox;
	AudioType.Category _category;
	public AudioSource _source;
	float _interpolationTime = 1.0f;
	/// <summary>
	/// Fade factor applied to volume, moved toward _interpolationEnd by UpdateSound; 1 means no
	/// fade.
	/// </summary>
	float _interpolationValue = 1.0f;
	float _interpolationEnd = 1.0f;
	[HideInInspector]
	public AudioObject _aoInQueue;
	int _timeSample;

	public float Volume { get { return _volume; } }
	public float InterpolationValue { get { return _interpolationValue; } }
	public AudioType.Category Category { get { return _category; } set { _category = value; } }

	void Awake()
	{
		_source = audio;
	}

	public void CopyAudioObject(AudioObject ao)
	{
		CopyAudioObject(ao, false);
	}

	public void CopyAudioObject(AudioObject ao, bool overrideEnd)
	{
		_source.timeSamples = ao._source.timeSamples;
		SetVolume(ao.Volume); // backwards so copying works correctly
		
		// Fade state is copied only while this object's target is 1 or overrideEnd is set, so a
		// different fade target already set here is kept.
		if (_interpolationEnd == 1.0f || overrideEnd)
		{
			_interpolationValue = ao._interpolationValue;
			_interpolationEnd = ao._interpolationEnd;
			_interpolationTime = ao._interpolationTime;
		}

		_isPaused = ao._isPaused;
		
		if (_isPaused)
			_source.Pause();
	}

	public void SetInterpolation(float value)
	{
		_interpolationValue = value;
	}

	public void Interpolate(float end, float time)
	{
		// Asking for the value already reached does nothing, except that a target of 0 stops the
		// source right away.
		if (_interpolationValue == end)
		{
			if (end == 0.0f)
			{
				_source.Stop();
			}
			return;
		}

		_interpolationEnd = end;
		// Stores distance × time, and UpdateSound steps dt / _interpolationTime per call. Example:
		// a fade from 1 to 0.5 with time 2 stores 1, moves 1 unit per second, and takes 0.5 s.
		_interpolationTime = Mathf.Abs(_interpolationEnd - _interpolationValue) * time;
	}

	public void SetVolume(float v)
	{
		_volume = v;

        // Example: volume 0.5, fade 1, category 0.8 and sound volume 1 give a source volume of
        // 0.4.
        _source.volume = _volume * _interpolationValue * MM.Get._audioManager.GetCategoryVolume(_category) * (_category == AudioType.Category.Music ? MM.Get._audioManager.MusicVolume : MM.Get._audioManager.SoundVolume);
	}

	public void PlaySoundMusic(AudioClip clip, AudioType type, AudioClip clip2)
	{
		_category = type._category;
		_source.clip = clip;

		// With a loop clip the intro plays once and the queued object does the looping. Without
		// one, the single clip loops on the source. _loop marks the hand-over path, not looping on
		// the source.
		if (clip2 != null)
		{
			_loop = true;
			_source.loop = false;
		}
		else
		{
			_loop = false;
			_source.loop = true;
		}

		_source.enabled = true;
		_source.Play();
		// Inverts priority for Unity, where 0 is most important, so a type priority of 255 becomes
		// 0.
		_source.priority = 255 - type._priority;

		SetMinMaxDistance(type._minDistance, type._maxDistance);
		
		SetVolume(type._volume);
		_pitch = _source.pitch;

		if (clip2 != null)
		{
			// The queued object loops on its own source and is not itself set up for a hand-over.
			_aoInQueue = MM.Get._audioManager.GetReplayMusic(clip2);
			_aoInQueue._loop = false;
			_aoInQueue._source.loop = true;
		}
	}

	public void PlaySound(AudioClip clip, AudioType type, bool loop)
	{
		_category = type._category;
		_source.clip = clip;

		_loop = false;
		_source.loop = loop;

		_source.enabled = true;
		_source.Play();
		_source.priority = 255 - type._priority;

		SetMinMaxDistance(type._minDistance, type._maxDistance);
		
		SetVolume(type._volume);
		_pitch = _source.pitch;
	}

	public void MultiplyVolume(float m)
    {
		_volume *= m;
    }

	public void SetMinMaxDistance(float min, float max)
	{
		_minDist = min;
		_maxDist = max;
		_source.minDistance = min;

		if (MM.Get._cameraManager.GetCurrentCamera())
		{
		float cameraZ = -MM.Get._cameraManager.GetCurrentCamera().transform.position.z;
		// Max distance grows by how far the camera's negated Z exceeds 34. Example: a camera at z
		// = -40 adds 6 to _maxDist; at z = -30 it adds nothing.
		_source.maxDistance = _maxDist + Mathf.Max(cameraZ - 34.0f/*magic number*/, 0.0f);
		}
		else
		{
			_source.maxDistance = _maxDist;
	}
	}

	public void LoopCopy()
	{
		GameObject go = (GameObject)Instantiate(gameObject, gameObject.transform.position, Quaternion.identity);
		go.name = "_AudioSource";
		go.transform.parent = transform.parent;
		AudioObject ao = go.GetComponent<AudioObject>();
		
		MM.Get._audioManager.CopyAudioSource(this, ao);

		ao._source.Play();
	}

	public void UpdateSound(float dt)
	{
		// While a level loads in game state, PidTimer._pausedDeltaTime replaces dt.
		if (MM.Get.InGameState() && MM.Get._levelManager.IsLoadingLevel)
			dt = PidTimer._pausedDeltaTime;

		if (_interpolationValue != _interpolationEnd)
		{
			if (_interpolationTime == 0.0f)
				_interpolationValue = _interpolationEnd;
			else
				_interpolationValue = Mathf.Clamp(_interpolationEnd, _interpolationValue - dt / _interpolationTime, _interpolationValue + dt / _interpolationTime);

            if (_interpolationValue == _interpolationEnd && _interpolationEnd == 0.0f)
            {
                _source.Stop();
                return;
            }
		}

		SetVolume(_volume);

		// is looping
		if (_loop && !_isPaused && _aoInQueue)
		{
			// Hands over when this frame would pass the clip's end or the source has already
			// stopped. A fade in progress is carried to the new object.
			if (_source.time + dt >= _source.clip.length || !_source.isPlaying)
			{
				AudioObject ao = MM.Get._audioManager.ReplayMusic(this, _aoInQueue);

				if (_interpolationValue != _interpolationEnd)
				{
					ao._interpolationValue = _interpolationValue;
					ao._interpolationEnd = _interpolationEnd;
					ao._interpolationTime = _interpolationTime;
				}

				_aoInQueue = null;
				return;
			}
		}

		// Pitch is rescaled from the pitch captured at play time, using enemy-manager modifiers
		// for the Music and Enemy categories, unless the object is immune.
		if (MM.Get.InLevel() && !_immuneToMusicBox)
		{
			if (_category == AudioType.Category.Music)
				_source.pitch = _pitch * MM.Get._enemyManager.GetSoundMod;
			else if (_category == AudioType.Category.Enemy)
				_source.pitch = _pitch * MM.Get._enemyManager.GetMusicMod;
		}

		if (_parent != null)
			transform.position = _parent.position;

		// Reapplied on every update so max distance follows the camera's Z.
		SetMinMaxDistance(_minDist, _maxDist);
	}

	/// <summary>
	/// Stops the source, clears its clip and flags, and hands it to the manager. The caller's
	/// reference is nulled either way, and the return value tells whether there was an object.
	/// </summary>
	public static bool Release(ref AudioObject ao)
	{
		bool ret = ao != null;

		if (ret)
		{
			ao._source.Stop();
			ao._source.clip = null;
			ao._parent = null;
			ao._isPaused = false;
			ao._immuneToMusicBox = false;
			MM.Get._audioManager.MakeAvailable(ao);
		}

		ao = null;
		return ret;
	}

	/// <summary>
	/// Only starts a fade to zero; UpdateSound stops the source when the fade ends. The object is
	/// not handed to the manager here.
	/// </summary>
	public static bool Release(ref AudioObject ao, float fadeTime)
	{
		bool ret = ao != null;

		if (ret)
		{
			ao.Interpolate(0.0f, fadeTime);
		}

		ao = null;
		return ret;
	}

	public void MenuPause()
	{
		_source.Pause();

		// MenuRestore writes this sample position back after Play, so playback continues from the
		// pause point.
		_timeSample = _source.timeSamples;
	}

	public void MenuRestore()
	{
		_source.Play();

		_source.timeSamples = _timeSample;
	}
}
