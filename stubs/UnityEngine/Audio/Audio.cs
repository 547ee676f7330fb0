// Part of a stand-in for the Unity engine: audio. Nothing sounds; a playing source runs its clip's time and ends.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		int _samples = 44100, _frequency = 44100;

		/// <summary>A placeholder clip: one second at 44100 Hz.</summary>
		internal AudioClip() { }

		/// <summary>A silent clip of the given length, as the engine makes one for generated sound.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip._samples = lengthSamples;
			clip._frequency = frequency;
			return clip;
		}

		public float length { get { return (float)_samples / _frequency; } }
		public int frequency { get { return _frequency; } }
	}

	/// <summary>
	/// A source plays its clip in real time (audio runs on while Time.timeScale is 0): time advances by the frame's
	/// length times the pitch; a clip that does not loop stops at its end, a looping one wraps.
	/// </summary>
	public sealed class AudioSource : Behaviour
	{
		AudioClip _clip;
		/// <summary>Kept in double so that a clip ends on the frame its length is reached.</summary>
		double _time;
		bool _playing, _paused;

		public AudioClip clip
		{
			get { return _clip; }
			set
			{
				if (_clip == value) return;
				_clip = value;
				_playing = _paused = false;
				_time = 0f;
			}
		}
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public int priority { get; set; } = 128;
		internal bool playOnAwake { get; set; } = true;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;

		public bool isPlaying { get { return _playing; } }

		public float time
		{
			get { return (float)_time; }
			set { _time = _clip == null ? 0f : Mathf.Clamp(value, 0f, _clip.length); }
		}

		public int timeSamples
		{
			get { return _clip == null ? 0 : (int)(_time * _clip.frequency); }
			set { time = _clip == null ? 0f : (float)value / _clip.frequency; }
		}

		/// <summary>Plays from the paused point after Pause, else from the start (or from a time set while stopped).</summary>
		public void Play()
		{
			if (!Running)
			{
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			if (_clip == null) return;
			if (_playing) _time = 0f;
			_playing = true;
			_paused = false;
		}

		public void Pause()
		{
			if (!_playing) return;
			_playing = false;
			_paused = true;
		}

		public void Stop()
		{
			_playing = _paused = false;
			_time = 0f;
		}

		internal override void EngineEnabled()
		{
			if (playOnAwake && _clip != null) Play();
		}

		internal override void EngineDisabled() { Stop(); }

		internal override void EngineFrame(float deltaTime)
		{
			float step = Engine.FrameTime * pitch;
			if (!_playing) return;
			float length = _clip.length;
			_time += step;
			if (_time < length) return;
			if (loop && length > 0f) _time %= length;
			else
			{
				_playing = false;
				_time = 0f;
			}
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000f;
		public float lowpassResonaceQ { get; set; } = 1f;
	}
}
