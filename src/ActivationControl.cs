using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches a level object off while it is out of the camera's view and on again when it comes back,
/// and makes the level's respawn templates: every outermost control of a loaded scene becomes a
/// template that SpawnManager copies each time the level is entered.
/// </summary>
public class ActivationControl : MonoBehaviour
{
	public enum SpawnControl
	{
		Default,
		BoyEnabled,
		GirlEnabled,
		CoopOnly,
		NormalOnly,
		CoopNormalOnly,
		HardOnly,
		CoopHardOnly
	}

	/// <summary>
	/// Half extents of the box around the activation location that must touch the view; negative is
	/// unset and counts as 0.
	/// </summary>
	public Vector2 _activationDistance = new Vector2(-1.0f, -1.0f);
	public bool _deactivateGameObject = false;
	public bool _deactivateMonoBehavior = true;
	public bool _deactivateAnimation = true;
	public bool _disableAutoActivate = false;
	public GameObject[] _linkedObjects;
	public SpawnControl _spawnControl = SpawnControl.Default;

	/// <summary>
	/// The live copy of this template, set by SpawnManager after each Spawn.
	/// </summary>
	public GameObject CurrentInstance { get; set; }

	// Every control that has woken, for the per-frame pass that LevelRoot runs.
	private static List<ActivationControl> _controls = new List<ActivationControl>();

	private bool _template = false;
	private bool _spawned = false;
	private bool _active = true;
	private bool _wanted = false;
	private bool _hasLocation = false;
	private Vector2 _location;
	private float _minDeactivationTime = 0.0f;
	private int _refCount = 0;
	private List<GameObject> _inactive;
	private List<Behaviour> _switchedOff = new List<Behaviour>();
	private List<GameObject> _switchedOffObjects = new List<GameObject>();

	void Awake()
	{
		_controls.Add(this);
	}

	void OnDestroy()
	{
		_controls.Remove(this);
		if (_spawned)
		{
			MM.Get._spawnManager.FreeSpawnedObject(gameObject);
		}
	}

	/// <summary>
	/// Called by LevelManager on every control of a newly loaded scene. The outermost control of a
	/// hierarchy registers it as a respawn template; controls inside it go with it.
	/// </summary>
	public void Initialize()
	{
		for (Transform t = transform.parent; t != null; t = t.parent)
		{
			if (t.GetComponent<ActivationControl>() != null)
			{
				return;
			}
		}

		// The template is deactivated as a whole, so the objects placed inactive are remembered for
		// the copies.
		_inactive = new List<GameObject>();
		foreach (Transform t in GetComponentsInChildren<Transform>(true))
		{
			if (!t.gameObject.active)
			{
				_inactive.Add(t.gameObject);
			}
		}
		_template = true;
		MM.Get._levelManager.RegisterTemplate(gameObject, _spawnControl);
	}

	/// <summary>
	/// Makes a live copy of this template, placed and activated as the template was in the scene,
	/// and registers it with SpawnManager so that leaving the level removes it.
	/// </summary>
	public GameObject Spawn()
	{
		GameObject instance = (GameObject)Instantiate(gameObject);
		instance.name = name;

		// What Deactivate switched off on the template is on in the copy.
		foreach (Behaviour b in _switchedOff)
		{
			((Behaviour)Counterpart(b, transform, instance.transform)).enabled = true;
		}
		ActivateAsPlaced(transform, instance.transform);

		instance.GetComponent<ActivationControl>()._spawned = true;
		MM.Get._spawnManager.RegisterSpawnedObject(instance);
		return instance;
	}

	/// <summary>
	/// Children first, so that a script waking up finds the objects below it already active.
	/// </summary>
	private void ActivateAsPlaced(Transform template, Transform instance)
	{
		for (int i = 0; i < template.childCount; ++i)
		{
			ActivateAsPlaced(template.GetChild(i), instance.GetChild(i));
		}
		instance.gameObject.active = !_inactive.Contains(template.gameObject);
	}

	public void Deactivate()
	{
		SetActive(false);
	}

	public void AddLinks(GameObject[] objects)
	{
		List<GameObject> links = new List<GameObject>();
		if (_linkedObjects != null)
		{
			links.AddRange(_linkedObjects);
		}
		links.AddRange(objects);
		_linkedObjects = links.ToArray();
	}

	public void AddLinks<T>(IEnumerable<T> objects) where T : Component
	{
		List<GameObject> links = new List<GameObject>();
		foreach (T o in objects)
		{
			links.Add(o == null ? null : o.gameObject);
		}
		AddLinks(links.ToArray());
	}

	/// <summary>
	/// Keeps the object active until the matching Release, whatever its range.
	/// </summary>
	public void AddRef()
	{
		_refCount++;
	}

	public void Release()
	{
		_refCount--;
	}

	/// <summary>
	/// Applies the activation rules now instead of at the next pass.
	/// </summary>
	public void CheckRange()
	{
		CameraBase camera = MM.Get._cameraManager.GetCurrentCamera();
		SetActive(WantsActive(camera != null, camera != null ? camera.GetVisibleRect() : new Rect()));
	}

	public void SetActivationLocation(Vector2 location)
	{
		_location = location;
		_hasLocation = true;
	}

	/// <summary>
	/// Keeps the object active for at least this many seconds from now.
	/// </summary>
	public void SetMinDeactivationTime(float seconds)
	{
		_minDeactivationTime = Time.time + seconds;
	}

	/// <summary>
	/// The pass over all controls, once a frame: each one that runs is active while it wants to be,
	/// and an active one keeps the objects it links active too.
	/// </summary>
	public static void UpdateControls()
	{
		CameraBase camera = MM.Get._cameraManager.GetCurrentCamera();
		if (camera == null)
		{
			return;
		}
		Rect view = camera.GetVisibleRect();

		ActivationControl[] controls = _controls.ToArray();
		foreach (ActivationControl c in controls)
		{
			c._wanted = c.WantsActive(true, view);
		}
		foreach (ActivationControl c in controls)
		{
			if (!c._wanted || !c.Culled() || c._linkedObjects == null)
			{
				continue;
			}
			foreach (GameObject o in c._linkedObjects)
			{
				GameObject linked = ResolveReference(o);
				if (linked != null)
				{
					ActivationControl other = linked.GetComponent<ActivationControl>();
					if (other != null)
					{
						other._wanted = true;
					}
				}
			}
		}
		foreach (ActivationControl c in controls)
		{
			if (c.Culled())
			{
				c.SetActive(c._wanted);
			}
		}
	}

	/// <summary>
	/// A control takes part in the pass while it is enabled and its object is active or was switched
	/// off by it; templates and objects parked by others are left alone.
	/// </summary>
	private bool Culled()
	{
		return !_template && enabled && (gameObject.active || _switchedOffObjects.Contains(gameObject));
	}

	private bool WantsActive(bool hasView, Rect view)
	{
		if (_refCount > 0)
		{
			return true;
		}
		if (_disableAutoActivate)
		{
			return false;
		}
		if (Time.time < _minDeactivationTime)
		{
			return true;
		}
		if (!hasView)
		{
			return false;
		}

		Vector2 location = _hasLocation ? _location : new Vector2(transform.position.x, transform.position.y);
		float dx = Mathf.Max(_activationDistance.x, 0.0f);
		float dy = Mathf.Max(_activationDistance.y, 0.0f);
		return location.x + dx >= view.xMin && location.x - dx <= view.xMax &&
			location.y + dy >= view.yMin && location.y - dy <= view.yMax;
	}

	/// <summary>
	/// Switches off what the _deactivate flags name, remembering it, or switches it back on.
	/// </summary>
	private void SetActive(bool active)
	{
		if (active == _active)
		{
			return;
		}
		_active = active;

		if (active)
		{
			foreach (GameObject o in _switchedOffObjects)
			{
				if (o != null)
				{
					o.active = true;
				}
			}
			foreach (Behaviour b in _switchedOff)
			{
				if (b != null)
				{
					b.enabled = true;
				}
			}
			_switchedOffObjects.Clear();
			_switchedOff.Clear();
			return;
		}

		if (_deactivateMonoBehavior)
		{
			foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>())
			{
				if (b != this && b.enabled)
				{
					b.enabled = false;
					_switchedOff.Add(b);
				}
			}
		}
		if (_deactivateAnimation)
		{
			foreach (Animation a in GetComponentsInChildren<Animation>())
			{
				if (a.enabled)
				{
					a.enabled = false;
					_switchedOff.Add(a);
				}
			}
		}
		if (_deactivateGameObject)
		{
			foreach (Transform t in GetComponentsInChildren<Transform>())
			{
				_switchedOffObjects.Add(t.gameObject);
			}
			foreach (GameObject o in _switchedOffObjects)
			{
				o.active = false;
			}
		}
	}

	/// <summary>
	/// Maps a reference to an object inside a respawn template to the same object in the template's
	/// live copy. Anything else is returned as it is.
	/// </summary>
	public static T ResolveReference<T>(T reference)
	{
		Object o = reference as Object;
		if (o == null)
		{
			return reference;
		}
		GameObject go = o is Component ? ((Component)o).gameObject : o as GameObject;
		if (go == null)
		{
			return reference;
		}

		for (Transform t = go.transform; t != null; t = t.parent)
		{
			ActivationControl control = t.GetComponent<ActivationControl>();
			if (control != null && control._template)
			{
				if (control.CurrentInstance == null)
				{
					return default(T);
				}
				return (T)(object)Counterpart(o, t, control.CurrentInstance.transform);
			}
		}
		return reference;
	}

	public static GameObject ResolveReference(GameObject reference)
	{
		return ResolveReference<GameObject>(reference);
	}

	public static T[] ResolveReferences<T>(T[] references)
	{
		if (references == null)
		{
			return null;
		}
		T[] resolved = new T[references.Length];
		for (int i = 0; i < references.Length; ++i)
		{
			resolved[i] = ResolveReference<T>(references[i]);
		}
		return resolved;
	}

	public static GameObject[] ResolveReferences(GameObject[] references)
	{
		return ResolveReferences<GameObject>(references);
	}

	/// <summary>
	/// The object at the same place under instance as o is under root: the same child indices down
	/// the hierarchy and, for a component, the same index among the components of its type.
	/// </summary>
	private static Object Counterpart(Object o, Transform root, Transform instance)
	{
		GameObject go = o is Component ? ((Component)o).gameObject : (GameObject)o;
		List<int> path = new List<int>();
		for (Transform t = go.transform; t != root; t = t.parent)
		{
			int index = 0;
			while (t.parent.GetChild(index) != t)
			{
				index++;
			}
			path.Insert(0, index);
		}

		Transform found = instance;
		foreach (int index in path)
		{
			if (index >= found.childCount)
			{
				return null;
			}
			found = found.GetChild(index);
		}
		if (o is GameObject)
		{
			return found.gameObject;
		}

		int position = System.Array.IndexOf(go.GetComponents(o.GetType()), o);
		Component[] there = found.GetComponents(o.GetType());
		return position < there.Length ? there[position] : null;
	}
}
