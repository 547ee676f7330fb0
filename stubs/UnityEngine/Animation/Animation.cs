// Part of a stand-in for the Unity engine: the legacy Animation component and its states. States run their time,
// fade their weights, end by their wrap mode and fire their clip's events; nothing is posed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }

	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1, BasedOnClipBounds = 2, BasedOnUserBounds = 3 }

	public sealed class AnimationState : TrackedReference
	{
		internal Animation _animation;
		internal AnimationClip _clip;
		internal string _name;
		/// <summary>For a clone made by CrossFadeQueued: the name of the state it copies, and its fade.</summary>
		internal string _queuedFrom;
		internal float _queuedFade;
		internal bool _queuedStarted;
		/// <summary>Kept in double so that a state ends on the frame its length is reached.</summary>
		internal double _time;
		internal float _weight;
		internal bool _enabled;
		/// <summary>Set when the state starts or its time is set: events at the start time fire on the next step.</summary>
		internal bool _fresh;
		internal float _fadeTarget, _fadeSpeed;
		internal bool _stopWhenFaded;
		internal List<Transform> _mixing = new List<Transform>();

		internal AnimationState() { }

		internal AnimationState(Animation animation, AnimationClip clip, string name)
		{
			_animation = animation;
			_clip = clip;
			_name = name;
			wrapMode = clip == null ? WrapMode.Default : clip.wrapMode;
		}

		public string name { get { return _name; } }
		public AnimationClip clip { get { return _clip; } }
		public float length { get { return _clip == null ? 0f : _clip.length; } }
		public float speed { get; set; } = 1f;
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }

		public float time
		{
			get { return (float)_time; }
			set { _time = value; _fresh = true; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public float weight
		{
			get { return _weight; }
			set { _weight = value; _fadeSpeed = 0f; }
		}

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (value && !_enabled) _fresh = true;
				_enabled = value;
			}
		}

		public void AddMixingTransform(Transform mix) { AddMixingTransform(mix, true); }
		public void AddMixingTransform(Transform mix, bool recursive) { if (!_mixing.Contains(mix)) _mixing.Add(mix); }

		/// <summary>The wrap mode in effect: Default reads the Animation's, and Default there plays once.</summary>
		internal WrapMode Wrap
		{
			get
			{
				WrapMode w = wrapMode == WrapMode.Default ? _animation.wrapMode : wrapMode;
				return w == WrapMode.Default ? WrapMode.Once : w;
			}
		}

		internal bool Cyclic { get { return (Wrap == WrapMode.Loop || Wrap == WrapMode.PingPong) && length > 0f; } }

		/// <summary>Seconds until the state ends (or ends its current cycle).</summary>
		internal float Remaining
		{
			get
			{
				if (speed == 0f) return float.PositiveInfinity;
				float left = Cyclic ? length - Mathf.Repeat(time, length) : length - time;
				return left / Mathf.Abs(speed);
			}
		}
	}

	/// <summary>
	/// The states of an Animation, by name. A playing state advances its time by deltaTime × speed; Once (and Default,
	/// Clamp) stops and rewinds at the end, ClampForever holds its last frame and plays on, Loop and PingPong run on
	/// (time keeps growing, normalizedTime past 1, as the engine's does). Fades move weights linearly.
	/// </summary>
	public sealed class Animation : Behaviour, IEnumerable
	{
		WrapMode _wrapMode;
		List<AnimationState> _states = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		internal bool playAutomatically { get; set; } = true;
		/// <summary>The clips a prefab gives it: a state each, named after its clip.</summary>
		internal AnimationClip[] animations { set { foreach (AnimationClip c in value) AddClip(c, c.name); } }
		public AnimationCullingType cullingType { get; set; }

		/// <summary>Sets the wrap mode of every state, as the engine does.</summary>
		public WrapMode wrapMode
		{
			get { return _wrapMode; }
			set
			{
				_wrapMode = value;
				foreach (AnimationState s in _states) s.wrapMode = value;
			}
		}

		public AnimationState this[string name] { get { return _states.Find(s => s._name == name); } }

		public bool isPlaying { get { return _states.Exists(s => s._enabled); } }

		public bool IsPlaying(string name) { return _states.Exists(s => s._enabled && (s._name == name || s._queuedFrom == name)); }

		public IEnumerator GetEnumerator() { return new List<AnimationState>(_states).GetEnumerator(); }

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s == null ? null : s._clip;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			_states.Add(new AnimationState(this, clip, newName));
		}

		public void RemoveClip(string name) { _states.RemoveAll(s => s._name == name || s._queuedFrom == name); }

		public bool Play()
		{
			if (clip == null) return false;
			AnimationState s = this[clip.name] ?? _states.Find(x => x._clip == clip);
			if (s == null)
			{
				AddClip(clip, clip.name);
				s = this[clip.name];
			}
			return Play(s._name);
		}

		/// <summary>Stops the other states of its layer; a state that is already playing is not rewound.</summary>
		public bool Play(string animation)
		{
			AnimationState s = Named(animation);
			if (s == null) return false;
			foreach (AnimationState other in _states.ToArray())
				if (other != s && other.layer == s.layer && other._enabled) StopState(other);
			s.weight = 1f;
			s.enabled = true;
			return true;
		}

		public void CrossFade(string animation) { CrossFade(animation, 0.3f); }
		public void CrossFade(string animation, float fadeLength)
		{
			AnimationState s = Named(animation);
			if (s != null) FadeIn(s, fadeLength);
		}

		public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
		public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState s = Named(animation);
			if (s == null) return;
			s.enabled = true;
			Fade(s, targetWeight, fadeLength, false);
		}

		/// <summary>A copy of the state that cross-fades in once the other states of its layer have finished.</summary>
		public AnimationState CrossFadeQueued(string animation) { return CrossFadeQueued(animation, 0.3f); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength)
		{
			AnimationState s = Named(animation);
			if (s == null) return null;
			AnimationState q = new AnimationState(this, s._clip, animation + " - Queued Clone");
			q.speed = s.speed;
			q.layer = s.layer;
			q.wrapMode = s.wrapMode;
			q.blendMode = s.blendMode;
			q._queuedFrom = animation;
			q._queuedFade = fadeLength;
			_states.Add(q);
			return q;
		}

		public void Stop() { foreach (AnimationState s in _states.ToArray()) StopState(s); }
		public void Stop(string name)
		{
			foreach (AnimationState s in _states.ToArray())
				if (s._name == name || s._queuedFrom == name) StopState(s);
		}

		public void Rewind() { foreach (AnimationState s in _states) s.time = 0f; }
		public void Rewind(string name)
		{
			AnimationState s = this[name];
			if (s != null) s.time = 0f;
		}

		/// <summary>Poses the object at the states' times: there is no pose to apply.</summary>
		public void Sample() { }

		/// <summary>Keeps the states of a layer in step: the stand-in's states have no pose, so there is nothing to sync.</summary>
		public void SyncLayer(int layer) { }

		AnimationState Named(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
			return s;
		}

		void FadeIn(AnimationState s, float fadeLength)
		{
			foreach (AnimationState other in _states.ToArray())
				if (other != s && other.layer == s.layer && other._enabled) Fade(other, 0f, fadeLength, true);
			s.enabled = true;
			Fade(s, 1f, fadeLength, false);
		}

		void Fade(AnimationState s, float target, float fadeLength, bool stop)
		{
			if (fadeLength <= 0f || s._weight == target)
			{
				s.weight = target;
				if (stop && target == 0f) StopState(s);
				return;
			}
			s._fadeTarget = target;
			s._fadeSpeed = Mathf.Abs(target - s._weight) / fadeLength;
			s._stopWhenFaded = stop;
		}

		void StopState(AnimationState s)
		{
			s._enabled = false;
			s._time = 0f;
			s._weight = 0f;
			s._fadeSpeed = 0f;
			if (s._queuedFrom != null) _states.Remove(s);
		}

		internal override void EngineEnabled()
		{
			if (playAutomatically && clip != null) Play();
		}

		internal override void EngineFrame(float deltaTime)
		{
			foreach (AnimationState q in _states.ToArray())
				if (q._queuedFrom != null && !q._queuedStarted && QueueReady(q))
				{
					q._queuedStarted = true;
					FadeIn(q, q._queuedFade);
				}
			foreach (AnimationState s in _states.ToArray())
				if (s._enabled && _states.Contains(s)) Step(s, deltaTime);
		}

		bool QueueReady(AnimationState q)
		{
			foreach (AnimationState other in _states)
			{
				if (other == q || other.layer != q.layer || !other._enabled || (other._fadeSpeed > 0f && other._stopWhenFaded)) continue;
				if (other._queuedFrom != null && !other._queuedStarted) continue;
				if (other.Remaining > q._queuedFade) return false;
			}
			return true;
		}

		void Step(AnimationState s, float deltaTime)
		{
			if (s._fadeSpeed > 0f)
			{
				s._weight = Mathf.MoveTowards(s._weight, s._fadeTarget, s._fadeSpeed * deltaTime);
				if (s._weight == s._fadeTarget)
				{
					s._fadeSpeed = 0f;
					if (s._stopWhenFaded && s._fadeTarget == 0f)
					{
						StopState(s);
						return;
					}
				}
			}
			double start = s._time, end = start + (double)deltaTime * s.speed;
			bool fresh = s._fresh;
			s._time = end;
			s._fresh = false;
			FireEvents(s, (float)start, (float)end, fresh);
			if (!s._enabled || s._time != end || s.Wrap != WrapMode.Once) return;
			if (s.speed > 0f ? s.time >= s.length : s.speed < 0f && s.time <= 0f) StopState(s);
		}

		/// <summary>Sends each event whose time the state passed in this step (at the start time too when the state just started).</summary>
		void FireEvents(AnimationState s, float from, float to, bool fresh)
		{
			if (s._clip == null || s._clip.Events.Count == 0) return;
			float lo = Mathf.Min(from, to), hi = Mathf.Max(from, to), length = s.length;
			foreach (AnimationEvent e in s._clip.Events.ToArray())
			{
				int count;
				if (s.Cyclic)
				{
					float first = fresh ? Mathf.Ceil((lo - e.time) / length) : Mathf.Floor((lo - e.time) / length) + 1f;
					count = (int)(Mathf.Floor((hi - e.time) / length) - first + 1f);
				}
				else count = (fresh ? e.time >= lo : e.time > lo) && e.time <= hi ? 1 : 0;
				for (int i = 0; i < count; ++i)
				{
					if (!s._enabled || s.time != to) return;
					gameObject.SendMessage(e.functionName, e.Parameter, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
