// Part of a stand-in for the Unity engine: animation clips, their events and animation curves.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; } = string.Empty;
		internal string stringParameter { get; set; } = string.Empty;
		internal float floatParameter { get; set; }
		internal int intParameter { get; set; }
		internal Object objectReferenceParameter { get; set; }

		/// <summary>The value the function receives: the parameter that was set, else the event itself.</summary>
		internal object Parameter
		{
			get
			{
				if (objectReferenceParameter != null) return objectReferenceParameter;
				if (!string.IsNullOrEmpty(stringParameter)) return stringParameter;
				if (floatParameter != 0f) return floatParameter;
				if (intParameter != 0) return intParameter;
				return this;
			}
		}
	}

	/// <summary>
	/// A clip keeps its length, wrap mode and events; its curves animate nothing. A clip with no curve (a placeholder)
	/// is one second long; SetCurve makes the clip as long as its longest curve, as the engine does.
	/// </summary>
	public sealed class AnimationClip : Object
	{
		float _length = 1f;
		bool _curved;
		List<AnimationEvent> _events = new List<AnimationEvent>();

		public float length { get { return _length; } }
		public WrapMode wrapMode { get; set; }

		public AnimationEvent[] events
		{
			get { return _events.ToArray(); }
			set
			{
				_events = new List<AnimationEvent>(value);
				_events.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public void AddEvent(AnimationEvent evt)
		{
			int i = 0;
			while (i < _events.Count && _events[i].time <= evt.time) ++i;
			_events.Insert(i, evt);
		}

		internal List<AnimationEvent> Events { get { return _events; } }

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			if (curve == null || curve.length == 0) return;
			float end = curve[curve.length - 1].time;
			_length = _curved ? Mathf.Max(_length, end) : end;
			_curved = true;
		}

		internal override Object CloneAsset()
		{
			AnimationClip copy = (AnimationClip)base.CloneAsset();
			copy._events = new List<AnimationEvent>(_events);
			return copy;
		}
	}

	internal struct Keyframe
	{
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	/// <summary>A curve of keys evaluated as the engine does: cubic Hermite between keys, held at the end values outside them.</summary>
	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] _keys;

		public AnimationCurve() : this(new Keyframe[0]) { }
		internal AnimationCurve(params Keyframe[] keys)
		{
			_keys = (Keyframe[])keys.Clone();
			Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
		}

		public int length { get { return _keys.Length; } }
		internal Keyframe this[int index] { get { return _keys[index]; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public float Evaluate(float time)
		{
			if (_keys.Length == 0) return 0f;
			if (time <= _keys[0].time) return _keys[0].value;
			if (time >= _keys[_keys.Length - 1].time) return _keys[_keys.Length - 1].value;
			int i = 1;
			while (_keys[i].time < time) ++i;
			Keyframe k0 = _keys[i - 1], k1 = _keys[i];
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float dt = k1.time - k0.time;
			float t = (time - k0.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt + (t3 - t2) * k1.inTangent * dt + (-2f * t3 + 3f * t2) * k1.value;
		}
	}
}
