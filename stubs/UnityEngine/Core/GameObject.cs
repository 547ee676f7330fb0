// Stand-in for the Unity engine: GameObject, with Unity 3's own active flag per object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _active = true;
		internal bool _isAsset;
		internal bool _keep;
		readonly Transform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			base.name = name;
			_isAsset = asset;
			Engine.AddGameObject(this);
			_transform = new Transform();
			_transform.Attach(this);
			_components.Add(_transform);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is stored as the layer here, while Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is kept as the tag here, while Unity throws when the tag is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool active
		{
			get { return _active; }
			set
			{
				if (_active == value) return;
				_active = value;
				Engine.ActiveChanged(this);
			}
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in _transform.Children())
				child.gameObject.SetActiveRecursively(state);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Engine.FillSerialized(c, 0);
			c.Attach(this);
			_components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
				if (type.IsInstanceOfType(c) && !c._destroyed) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in _components)
				if (c.GetType().Name == type && !c._destroyed) return c;
			return null;
		}
		public Component[] GetComponents(Type type) { return (Component[])Engine.Typed(ComponentType(type), Matching(type, false, false)); }
		public T[] GetComponents<T>() { return (T[])Engine.Typed(typeof(T), Matching(typeof(T), false, false)); }
		public T GetComponentInChildren<T>()
		{
			List<Component> all = Matching(typeof(T), true, false);
			return all.Count > 0 ? (T)(object)all[0] : default(T);
		}
		public Component[] GetComponentsInChildren(Type type) { return (Component[])Engine.Typed(ComponentType(type), Matching(type, true, false)); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return (T[])Engine.Typed(typeof(T), Matching(typeof(T), true, includeInactive)); }

		static Type ComponentType(Type type) { return typeof(Component).IsAssignableFrom(type) ? type : typeof(Component); }

		internal List<Component> Matching(Type type, bool children, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			Collect(type, children, includeInactive, result);
			return result;
		}

		void Collect(Type type, bool children, bool includeInactive, List<Component> result)
		{
			if (children && !includeInactive && !_active) return;
			foreach (Component c in _components)
				if (type.IsInstanceOfType(c) && !c._destroyed) result.Add(c);
			if (children)
				foreach (Transform child in _transform.Children())
					child.gameObject.Collect(type, true, includeInactive, result);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Send(this, methodName, value, true) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject o in Engine.Hierarchy(this))
				received |= Engine.Send(o, methodName, parameter, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject o in Engine.SceneObjects())
			{
				if (!o._active) continue;
				if (name.IndexOf('/') < 0 ? o.name == name : Engine.PathOf(o).EndsWith(name.TrimStart('/')) && (name[0] != '/' || o.transform.parent == null))
					return o;
			}
			return null;
		}
	}
}
