// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject _gameObject;
		internal bool _awoken, _started, _enabledCalled;

		internal void Attach(GameObject go) { _gameObject = go; }

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject == null ? null : _gameObject.transform; } }
		public override string name { get { return _gameObject == null ? base.name : _gameObject.name; } set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return _gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type) { return _gameObject.GetComponentsInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { _gameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { _gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { _gameObject.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { _gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { _gameObject.BroadcastMessage(methodName, parameter, options); }

		/// <summary>Whether the engine runs this component now: its object is active and, for a Behaviour, it is enabled.</summary>
		internal virtual bool Running { get { return !_destroyed && _gameObject != null && _gameObject._active && !_gameObject._isAsset; } }

		/// <summary>The engine's own per-frame work of a component (audio and animation advance), after Update.</summary>
		internal virtual void EngineFrame(float deltaTime) { }
		/// <summary>The engine's own work when the component starts running (e.g. play on awake).</summary>
		internal virtual void EngineEnabled() { }
		/// <summary>The engine's own work when the component stops running (e.g. a playing sound stops).</summary>
		internal virtual void EngineDisabled() { }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				Engine.EnabledChanged(this);
			}
		}

		internal override bool Running { get { return _enabled && base.Running; } }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal MonoBehaviour _owner;
		internal string _methodName;
		internal object _waitFor;
		internal float _resumeTime;
		internal int _startFrame;
		internal bool _done;
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool _isDone;
		public bool isDone { get { return _isDone; } }
		/// <summary>
		/// Only 0 or 1 here, since a load completes in one step; Unity reports progress in between
		/// while loading.
		/// </summary>
		public float progress { get { return _isDone ? 1f : 0f; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal readonly List<KeyValuePair<float, string>> _invokes = new List<KeyValuePair<float, string>>();

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			return Engine.Call(this, methodName, value) as Coroutine;
		}
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in _coroutines)
				if (c._methodName == methodName) c._done = true;
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in _coroutines) c._done = true;
		}

		public void Invoke(string methodName, float time) { _invokes.Add(new KeyValuePair<float, string>(Time.time + time, methodName)); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.FillSerialized(o, 0);
			Engine.Call(o, "Awake", null);
			Engine.Call(o, "OnEnable", null);
			return o;
		}
	}
}
