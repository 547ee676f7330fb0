/*
 * Recycles GameObjects per prefab instead of creating and destroying them. GetInstance takes a
 * parked instance from the prefab's queue or instantiates a new one, then runs activation
 * callbacks; ReturnInstance parks an instance under a root object and queues it, and the next
 * InternalUpdate resets its components and puts it into the pool. _poolLoockup mirrors the pooled
 * instances, so IsInPool becomes true only after that deferred step has run.
 */
using System.Collections.Generic;

using UnityEngine;

public class PrefabPoolManager : TempManager
{
	/// <summary>
	/// A returned instance waiting for its deferred reset; the stack trace taken at return is
	/// logged if the instance is destroyed before then.
	/// </summary>
	private struct ResetObjectEntry
	{
		public GameObject	_instance;
		public GameObject	_prefab;
		public string		_debugString;
	}
	
	private GameObject							_prefabPoolRoot;
	private Queue<ResetObjectEntry>				_resetQueue			= new Queue<ResetObjectEntry>();
	
	private HashSet<GameObject>					_poolLoockup		= new HashSet<GameObject>();
	private Dictionary<GameObject, 				// Key is prefab
		Queue<GameObject>>						_pools				= new Dictionary<GameObject, Queue<GameObject>>();
	
	public bool IsInPool(GameObject o)
	{
		if (_poolLoockup.Contains(o))
		{
			return true;
		}
		
		return false;
	}
	
	public override void Initialize(string levelName)
	{
		_prefabPoolRoot = new GameObject("prefab_pool_root");
	}
	
	public override void InternalUpdate (float time, float deltaTime)
	{
		while(_resetQueue.Count > 0)
		{
			// Drains the whole queue each update. An entry without a prefab is destroyed instead
			// of pooled.
			ResetObjectEntry objectEntry = _resetQueue.Dequeue();
			
			if(objectEntry._instance != null)
			{
				if(objectEntry._prefab != null)
				{
					ReturnInstanceInternal(objectEntry._instance, objectEntry._prefab);
				}
				else
				{
					Object.Destroy(objectEntry._instance);
				}
			}
			else
			{
				Debug.LogError("Object (" + objectEntry._prefab + ") destroyed after returned to pool, trace of return: " + objectEntry._debugString);
			}
		}
	}
	
	public GameObject GetInstance(GameObject prefab, Vector3 position, Quaternion orientation)
	{
		GameObject obj = GetInstance(prefab);
		
		obj.transform.localPosition = position;
		obj.transform.localRotation = orientation;
		// The parent is null here, so local position and rotation act as world values; scale comes
		// from the prefab.
		obj.transform.localScale = prefab.transform.localScale;
		
		return obj;
	}
	
	public GameObject GetInstance(GameObject prefab)
	{
		Queue<GameObject> instances = GetPrefabInstanceList(prefab);
		
		if(instances.Count > 0)
		{
			// GetPrefabInstanceList has already dropped destroyed instances from the head, so the
			// dequeued one still exists.
			GameObject gameObject = instances.Dequeue();
			gameObject.SetActiveRecursively(true);
			gameObject.transform.parent = null;
			
			TriggerActivate(gameObject);
			
			// Leaving the pool clears the lookup entry.
			_poolLoockup.Remove(gameObject);
			
			return gameObject;
		}
		else
		{
			GameObject instance = (GameObject)Object.Instantiate(prefab);
			instance.SetActiveRecursively(true);
			instance.transform.parent = null;
			
			TriggerInitialActivate(instance, prefab);
			
			return instance;
		}
	}
	
	/// <summary>
	/// Root components get the prefab through SetPrefab; the recursion passes null, so child
	/// components are only reset and have their references resolved.
	/// </summary>
	private void TriggerInitialActivate(GameObject o, GameObject prefab)
	{
		foreach(Component c in o.GetComponents<Component>())
		{
			if(c is IPrefabPoolObject)
			{
				if(prefab != null)
				{
					((IPrefabPoolObject)c).SetPrefab(prefab);
				}
				
				((IPrefabPoolObject)c).Reset();
			}

			if(c is IInstanceReferencee)
			{
				((IInstanceReferencee)c).ResolveReferences();
			}
		}
		
		for(int k = 0; k < o.transform.GetChildCount(); ++k)
		{
			TriggerInitialActivate(o.transform.GetChild(k).gameObject, null);
		}
	}
	
	/// <summary>
	/// Reused instances only re-resolve references here; their reset already ran when they were
	/// returned.
	/// </summary>
	private void TriggerActivate(GameObject o)
	{
		foreach(Component c in o.GetComponents<Component>())
		{
			if(c is IInstanceReferencee)
			{
				((IInstanceReferencee)c).ResolveReferences();
			}
		}
		
		for(int k = 0; k < o.transform.GetChildCount(); ++k)
		{
			TriggerActivate(o.transform.GetChild(k).gameObject);
		}
	}
	
	public void ReturnInstance(GameObject instance, GameObject prefab)
	{
		// The prefab's transform values are restored now; the component reset waits for the next
		// update.
		instance.transform.localPosition = prefab.transform.localPosition;
		instance.transform.localRotation = prefab.transform.localRotation;
		instance.transform.localScale = prefab.transform.localScale;
		
		instance.transform.parent = _prefabPoolRoot.transform;
		instance.SetActiveRecursively(false);
		
		ResetObjectEntry newEntry;
		newEntry._instance		= instance;
		newEntry._prefab		= prefab;
		// Kept only for the error logged when the instance is gone before its reset.
		newEntry._debugString	= StackTraceUtility.ExtractStackTrace();
		
		_resetQueue.Enqueue(newEntry);
	}
	
	private void ReturnInstanceInternal(GameObject instance, GameObject prefab)
	{
		// Activated so GetComponentsInChildren, which skips inactive objects by default, finds
		// every component; it is deactivated again before queueing.
		instance.SetActiveRecursively(true);
		
		Queue<GameObject> instances = GetPrefabInstanceList(prefab);
		
		foreach(Component c in instance.GetComponentsInChildren<Component>())
		{
			if(c is IPrefabPoolObject)
			{
				((IPrefabPoolObject)c).Reset();
			}
			else if (c is Rigidbody)
			{
				Rigidbody rb = (Rigidbody) c;
				
				if(rb.isKinematic == false)
				{
					rb.velocity = Vector3.zero;
					rb.angularVelocity = Vector3.zero;
					// Non-kinematic bodies have their velocities zeroed and isKinematic toggled on
					// and off; kinematic ones are left as they are.
					rb.isKinematic = true;
					rb.isKinematic = false;
				}
			}
			else if (c is TrailRenderer)
			{
				// Trail renderers are replaced by a fresh component with the same settings, so no
				// old trail remains.
				TrailRendererResetter.ResetTrailRenderer((TrailRenderer) c);
			}
		}
		
		instance.SetActiveRecursively(false);
		instances.Enqueue(instance);
		
		_poolLoockup.Add(instance);
	}
	
	private Queue<GameObject> GetPrefabInstanceList(GameObject prefab)
	{
		Queue<GameObject> instances = null;
		
		// A prefab seen for the first time gets an empty queue.
		if(_pools.ContainsKey(prefab) == false)
		{
			_pools.Add(prefab, new Queue<GameObject>());
		}
		
		if(_pools.ContainsKey(prefab))
		{
			_pools.TryGetValue(prefab, out instances);
		}
		else
		{
			throw new System.Exception("Pool does not contain list that it should");
		}
		
		// Only destroyed instances at the head are discarded: a queue of a destroyed then a live
		// instance yields the live one, while a destroyed one further back stays until it reaches
		// the head.
		while(instances.Count > 0 && instances.Peek() == null)
		{
			instances.Dequeue();			
		}
		
		return instances;
	}
	
	public override void OnDestroy ()
	{
		// Destroys every pooled instance and then the root; objects still waiting in _resetQueue
		// are children of the root and are destroyed with it.
		foreach(Queue<GameObject> o in _pools.Values)
		{
			while(o.Count > 0)
			{
				if(o.Peek() != null)
				{
					Object.Destroy(o.Peek());
				}
				
				o.Dequeue();
			}
			
			o.Clear();
		}
		
		_pools.Clear();
		
		Object.Destroy(_prefabPoolRoot);
	}
}
