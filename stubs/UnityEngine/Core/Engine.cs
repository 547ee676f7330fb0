// Stand-in for the Unity engine: the player's frame loop, scenes, message dispatch and object cloning.
// The host and the tests drive it: RegisterScene, Start, RunFrame, Press/Hold keys, Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		/// <summary>The fixed length of a frame: every run is repeatable.</summary>
		public const float FrameTime = 1f / 60f;

		static readonly List<KeyValuePair<string, Action>> _scenes = new List<KeyValuePair<string, Action>>();
		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<WeakReference<Object>> _others = new List<WeakReference<Object>>();
		static readonly List<Component> _pendingAwake = new List<Component>();
		static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<KeyValuePair<string, AsyncOperation>> _loads = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly List<bool> _loadAdditive = new List<bool>();
		static readonly Dictionary<string, MethodInfo[]> _methods = new Dictionary<string, MethodInfo[]>();
		static int _suspend;
		static bool _quitRequested;
		static float _fixedAccumulator;

		/// <summary>Errors and exceptions logged since the last Reset.</summary>
		public static readonly List<string> Errors = new List<string>();
		/// <summary>True once Application.Quit has ended the run (after OnApplicationQuit).</summary>
		public static bool HasQuit { get; private set; }
		public static int SceneCount { get { return _scenes.Count; } }

		public static void RegisterScene(string name, Action build)
		{
			_scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		/// <summary>Loads the first registered scene, as the player does before its first frame.</summary>
		public static void Start()
		{
			if (_scenes.Count > 0) LoadNow(_scenes[0].Key, false, new AsyncOperation());
		}

		/// <summary>Forgets every object, scene, pending load and the clock: a fresh player.</summary>
		public static void Reset()
		{
			_objects.Clear();
			_others.Clear();
			_pendingAwake.Clear();
			_destroyQueue.Clear();
			_loads.Clear();
			_loadAdditive.Clear();
			_scenes.Clear();
			_suspend = 0;
			_quitRequested = false;
			HasQuit = false;
			_fixedAccumulator = 0f;
			Errors.Clear();
			Time.Reset();
			Input.Reset();
			Physics.Reset();
			Random.Reset(0);
			Screen.SetResolution(1280, 720, false);
			OnBeginGUI();
			QualitySettings.SetQualityLevel(0);
			Application._loadedLevelName = string.Empty;
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count && !HasQuit; ++i) RunFrame();
		}

		public static void RunFrame()
		{
			if (HasQuit) return;
			Time.Advance();
			Input.NextFrame();
			ApplyLoads();
			StartPending();
			float step = Time.fixedDeltaTime;
			_fixedAccumulator += Time.deltaTime;
			// The number of fixed steps per frame has no cap here; Unity limits how much time one
			// frame may catch up on.
			while (step > 0f && _fixedAccumulator >= step)
			{
				_fixedAccumulator -= step;
				Time._fixedTime += step;
				Time._inFixedStep = true;
				CallAll("FixedUpdate");
				OnPhysicsStep();
				Time._inFixedStep = false;
			}
			CallAll("Update");
			RunInvokes();
			StepCoroutines(false);
			foreach (GameObject o in SceneObjects())
				foreach (Component c in o._components.ToArray())
					if (c.Running) Guard(() => c.EngineFrame(Time.deltaTime));
			CallAll("LateUpdate");
			OnBeginGUI();
			// OnGUI runs once per frame here; Unity calls it several times a frame, once for each
			// GUI event such as layout, repaint and input.
			CallAll("OnGUI");
			StepCoroutines(true);
			// Objects destroyed this frame go after the end-of-frame coroutines here; Unity
			// removes them before rendering, so ahead of WaitForEndOfFrame.
			ProcessDestroys();
			if (_quitRequested)
			{
				foreach (GameObject o in SceneObjects()) Send(o, "OnApplicationQuit", null, false);
				HasQuit = true;
			}
		}

		/// <summary>A new object outside the scene, as a prefab asset is: its scripts do not run, and Instantiate makes
		/// live copies of it (its children are made the same way and parented under it).</summary>
		public static GameObject Prefab(string name) { return new GameObject(name, true); }

		/// <summary>Presses keys for the next frame only.</summary>
		public static void Press(params KeyCode[] keys) { Input.Press(keys); }
		/// <summary>Holds a key down (or lets it go) from the next frame on.</summary>
		public static void Hold(KeyCode key, bool down) { Input.Hold(key, down); }

		static partial void OnBeginGUI();
		/// <summary>The physics part of a fixed step: contacts found and reported.</summary>
		static partial void OnPhysicsStep();

		internal static void RequestQuit() { _quitRequested = true; }

		#region objects

		internal static void RegisterObject(Object o)
		{
			if (!(o is GameObject) && !(o is Component))
			{
				_others.Add(new WeakReference<Object>(o));
				if (_others.Count > 4096) _others.RemoveAll(w => !w.TryGetTarget(out Object t) || t._destroyed);
			}
		}

		internal static void Reidentify(Object copy) { copy.NewIdentity(); RegisterObject(copy); }

		internal static void AddGameObject(GameObject o) { if (!o._isAsset) _objects.Add(o); }

		internal static List<GameObject> SceneObjects() { return new List<GameObject>(_objects); }

		internal static IEnumerable<GameObject> Hierarchy(GameObject root)
		{
			if (!root._active) yield break;
			yield return root;
			foreach (Transform child in root.transform.Children())
				foreach (GameObject o in Hierarchy(child.gameObject)) yield return o;
		}

		internal static string PathOf(GameObject o)
		{
			string path = o.name;
			for (Transform t = o.transform._parent; t != null; t = t._parent) path = t.name + "/" + path;
			return path;
		}

		internal static Array Typed(Type elementType, IList items)
		{
			Array array = Array.CreateInstance(elementType, items.Count);
			items.CopyTo(array, 0);
			return array;
		}

		internal static Object[] FindObjects(Type type, bool all)
		{
			List<Object> found = new List<Object>();
			List<GameObject> objects = SceneObjects();
			if (all) foreach (Object asset in Resources.LoadedAssets()) if (asset is GameObject) AddWithChildren((GameObject)asset, objects);
			foreach (GameObject o in objects)
			{
				if (o._destroyed || (!all && !o._active)) continue;
				if (type.IsInstanceOfType(o)) found.Add(o);
				foreach (Component c in o._components)
					if (!c._destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
			{
				foreach (WeakReference<Object> w in _others.ToArray())
					if (w.TryGetTarget(out Object o) && !o._destroyed && type.IsInstanceOfType(o)) found.Add(o);
			}
			return (Object[])Typed(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found);
		}

		static void AddWithChildren(GameObject o, List<GameObject> list)
		{
			list.Add(o);
			foreach (Transform t in o.transform._children) AddWithChildren(t.gameObject, list);
		}

		internal static void KeepOnLoad(Object o)
		{
			GameObject go = o is Component ? ((Component)o).gameObject : o as GameObject;
			if (go != null) go._keep = true;
		}

		static bool Kept(GameObject o)
		{
			for (Transform t = o.transform; t != null; t = t._parent)
				if (t.gameObject._keep) return true;
			return false;
		}

		#endregion

		#region life cycle

		internal static void Suspend() { ++_suspend; }

		internal static void Resume()
		{
			if (--_suspend > 0) return;
			List<Component> pending = new List<Component>(_pendingAwake);
			_pendingAwake.Clear();
			foreach (Component c in pending) Wake(c);
		}

		internal static void ComponentAdded(Component c)
		{
			if (_suspend > 0) _pendingAwake.Add(c);
			else Wake(c);
		}

		/// <summary>Awake once the object is active, then OnEnable while it runs.</summary>
		static void Wake(Component c)
		{
			if (c._destroyed || c.gameObject._isAsset || !c.gameObject._active) return;
			if (!c._awoken)
			{
				c._awoken = true;
				if (c is MonoBehaviour) Call(c, "Awake", null);
			}
			if (c.Running && !c._enabledCalled)
			{
				c._enabledCalled = true;
				c.EngineEnabled();
				if (c is MonoBehaviour) Call(c, "OnEnable", null);
			}
		}

		static void Sleep(Component c)
		{
			if (!c._enabledCalled) return;
			c._enabledCalled = false;
			c.EngineDisabled();
			if (c is MonoBehaviour) Call(c, "OnDisable", null);
		}

		internal static void ActiveChanged(GameObject o)
		{
			if (o._isAsset || o._destroyed) return;
			foreach (Component c in o._components.ToArray())
			{
				if (o._active)
				{
					if (_suspend > 0) { if (!_pendingAwake.Contains(c)) _pendingAwake.Add(c); }
					else Wake(c);
				}
				else
				{
					Sleep(c);
					MonoBehaviour m = c as MonoBehaviour;
					if (m != null) m.StopAllCoroutines();
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b._gameObject == null || !b._gameObject._active || b._gameObject._isAsset || !b._awoken) return;
			if (b._enabled) Wake(b);
			else Sleep(b);
		}

		static void StartPending()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (GameObject o in SceneObjects())
					foreach (Component c in o._components.ToArray())
					{
						MonoBehaviour m = c as MonoBehaviour;
						if (m == null || m._started || !m._awoken || !m.Running) continue;
						m._started = true;
						any = true;
						Call(m, "Start", null);
					}
			}
		}

		static void CallAll(string message)
		{
			foreach (GameObject o in SceneObjects())
				foreach (Component c in o._components.ToArray())
				{
					MonoBehaviour m = c as MonoBehaviour;
					if (m != null && m._started && m.Running) Call(m, message, null);
				}
		}

		internal static void Destroy(Object o, float delay)
		{
			if (ReferenceEquals(o, null)) return;
			_destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
		}

		static void ProcessDestroys()
		{
			List<KeyValuePair<Object, float>> due = _destroyQueue.FindAll(d => d.Value <= Time.time);
			_destroyQueue.RemoveAll(d => d.Value <= Time.time);
			foreach (KeyValuePair<Object, float> d in due) DestroyNow(d.Key);
		}

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o._destroyed) return;
			if (o is GameObject) DestroyGameObject((GameObject)o);
			else if (o is Component) DestroyComponent((Component)o, true);
			else o._destroyed = true;
		}

		static void DestroyGameObject(GameObject o)
		{
			if (o._destroyed) return;
			foreach (Transform child in o.transform.Children()) DestroyGameObject(child.gameObject);
			// As in the engine, every component is disabled before any is destroyed.
			foreach (Component c in o._components.ToArray()) Sleep(c);
			foreach (Component c in o._components.ToArray()) DestroyComponent(c, false);
			o.transform.SetParentRaw(null);
			_objects.Remove(o);
			o._destroyed = true;
		}

		static void DestroyComponent(Component c, bool remove)
		{
			if (c._destroyed) return;
			if (c is Transform && remove) { DestroyGameObject(c.gameObject); return; }
			Sleep(c);
			MonoBehaviour m = c as MonoBehaviour;
			if (m != null)
			{
				m.StopAllCoroutines();
				if (m._awoken) Call(m, "OnDestroy", null);
			}
			c._destroyed = true;
			if (remove) c.gameObject._components.Remove(c);
		}

		#endregion

		#region scenes

		internal static AsyncOperation QueueLoad(string name, bool additive)
		{
			if (_scenes.FindIndex(s => s.Key == name) < 0)
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			// A queued load completes all at once at the start of the next frame (ApplyLoads);
			// Unity's asynchronous load runs in the background over several frames.
			_loads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			_loadAdditive.Add(additive);
			return op;
		}

		internal static AsyncOperation QueueLoad(int index)
		{
			if (index < 0 || index >= _scenes.Count)
			{
				Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			return QueueLoad(_scenes[index].Key, false);
		}

		static void ApplyLoads()
		{
			while (_loads.Count > 0)
			{
				KeyValuePair<string, AsyncOperation> load = _loads[0];
				bool additive = _loadAdditive[0];
				_loads.RemoveAt(0);
				_loadAdditive.RemoveAt(0);
				LoadNow(load.Key, additive, load.Value);
			}
		}

		static void LoadNow(string name, bool additive, AsyncOperation op)
		{
			if (!additive)
			{
				foreach (GameObject o in SceneObjects())
					if (!o._destroyed && o.transform._parent == null && !Kept(o)) DestroyGameObject(o);
				Application._loadedLevelName = name;
			}
			Suspend();
			try { Guard(_scenes.Find(s => s.Key == name).Value); }
			finally { Resume(); }
			op._isDone = true;
		}

		#endregion

		#region messages and coroutines

		static MethodInfo[] Methods(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo[] found;
			if (_methods.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition() && x.GetParameters().Length == m.GetParameters().Length))
						list.Add(m);
			found = list.ToArray();
			_methods[key] = found;
			return found;
		}

		/// <summary>Calls a message on one object, whatever its access (the most derived class's first, as the engine does); a returned IEnumerator runs as a coroutine.</summary>
		internal static object Call(object target, string name, object value)
		{
			bool found;
			return Invoke(target, name, value, out found);
		}

		static object Invoke(object target, string name, object value, out bool found)
		{
			found = false;
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in Methods(target.GetType(), name))
			{
				ParameterInfo[] p = m.GetParameters();
				if (p.Length == 0) { if (none == null) none = m; }
				else if (one == null && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value))) one = m;
			}
			MethodInfo chosen = value == null ? none ?? one : one ?? none;
			if (chosen == null) return null;
			found = true;
			object result = null;
			object[] args = chosen.GetParameters().Length == 1 ? new object[] { value } : null;
			Guard(() => result = chosen.Invoke(target, args));
			MonoBehaviour mb = target as MonoBehaviour;
			if (result is IEnumerator && mb != null) return StartCoroutine(mb, (IEnumerator)result, name);
			return result;
		}

		internal static bool Send(GameObject o, string name, object value, bool includeDisabled)
		{
			bool received = false;
			foreach (Component c in o._components.ToArray())
			{
				if (!(c is MonoBehaviour) || c._destroyed) continue;
				bool found;
				Invoke(c, name, value, out found);
				received |= found;
			}
			return received;
		}

		/// <summary>Runs an engine callback into game code; an exception is logged, as the engine does, and the frame goes on.</summary>
		internal static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e)
			{
				while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				Debug.LogException(e);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine c = new Coroutine();
			c._owner = owner;
			c._methodName = name;
			c._startFrame = Time.frameCount;
			c._stack.Push(routine);
			owner._coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			while (!c._done)
			{
				IEnumerator top = c._stack.Peek();
				bool more = false;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c._done = true; return; }
				if (!more)
				{
					c._stack.Pop();
					if (c._stack.Count == 0) c._done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { c._stack.Push((IEnumerator)y); continue; }
				c._waitFor = y;
				if (y is WaitForSeconds) c._resumeTime = Time.time + ((WaitForSeconds)y)._seconds;
				return;
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object y = c._waitFor;
			if (y is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || c._startFrame == Time.frameCount) return false;
			if (y is WaitForSeconds) return Time.time >= c._resumeTime;
			if (y is Coroutine) return ((Coroutine)y)._done;
			if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
			// Any other yielded value, including null, resumes on the next frame here; Unity
			// resumes a WaitForFixedUpdate after the fixed step and a WWW when its download ends.
			return true;
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (GameObject o in SceneObjects())
				foreach (Component comp in o._components.ToArray())
				{
					MonoBehaviour m = comp as MonoBehaviour;
					if (m == null || m._coroutines.Count == 0) continue;
					foreach (Coroutine c in m._coroutines.ToArray())
					{
						if (c._done || m._destroyed || !o._active) continue;
						if (Ready(c, endOfFrame)) Step(c);
					}
					m._coroutines.RemoveAll(c => c._done);
				}
		}

		static void RunInvokes()
		{
			foreach (GameObject o in SceneObjects())
				foreach (Component comp in o._components.ToArray())
				{
					MonoBehaviour m = comp as MonoBehaviour;
					if (m == null || m._invokes.Count == 0 || m._destroyed || !o._active) continue;
					foreach (KeyValuePair<float, string> i in m._invokes.ToArray())
					{
						if (i.Key > Time.time) continue;
						m._invokes.Remove(i);
						Call(m, i.Value, null);
					}
				}
		}

		#endregion
	}
}
