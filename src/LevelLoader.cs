/*
 * A loader object that persists across scene loads and drives the game's per-frame update and GUI
 * while a level loads. With memory leak detection on, it first forces a garbage collection and
 * unloads unused assets, then dumps an object list. Next it starts an asynchronous load of the
 * level named by the level manager, or scene 0 if none, and destroys itself when that load
 * finishes. The static helpers diff texture, mesh, material and animation clip instances between
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelLoader : MonoBehaviour
{
	private AsyncOperation _asyncUnloadUnused;
	private AsyncOperation _asyncOperation;
	
	
	//! Debug section
	
	static System.Type[] TypesToDetect = {
		typeof(Texture),
		typeof(Mesh),
		typeof(Material),
		typeof(AnimationClip),
	};
	
	static Dictionary<int,string>[] _leakDetectDatabase = null;
	
	/// <summary>
	/// Stores description strings rather than objects, so removed entries can still be described
	/// later.
	/// </summary>
	static Dictionary<int, string>[] GetOldObjectList(Dictionary<int, Object>[] list)
	{
		Dictionary<int, string>[] result = new Dictionary<int, string>[TypesToDetect.Length];
		for(int i = 0; i < TypesToDetect.Length; ++i)
		{
			result[i] = new Dictionary<int, string>();
			foreach(KeyValuePair<int, Object> pair in list[i])
			{
				result[i].Add(pair.Key, MakeString(TypesToDetect[i], pair.Value));
			}
		}

		return result;
	}
	
	/// <summary>
	/// Each slot matches the TypesToDetect entry at the same index and is keyed by instance ID.
	/// </summary>
	static Dictionary<int, Object>[] GetCurrentObjectList()
	{
		Dictionary<int, Object>[] result = new Dictionary<int, Object>[TypesToDetect.Length];
		int i = 0;
		foreach(System.Type type in TypesToDetect)
		{
			result[i] = new Dictionary<int, Object>();
			foreach(Object item in Resources.FindObjectsOfTypeAll(type))
			{
				result[i].Add(item.GetInstanceID(), item);
			}
			++i;
		}
		return result;
	}
	
	static string MakeString(System.Type t, Object o)
	{
		// Dispatches on the full type name; AnimationClip and any other type fall through to the
		// generic form.
		switch (t.ToString())
		{
		case "UnityEngine.Texture":
			Texture tex = (Texture)o;
			return t.ToString() + " \"" + tex.name + "\" size: " + tex.width + "/" + tex.height + " f: " + tex.filterMode + " #" + tex.GetInstanceID();
		case "UnityEngine.Mesh":
			Mesh mesh = (Mesh)o;
			return t.ToString() + " \"" + mesh.name + "\" vertices: " + mesh.vertexCount + " triangles: " + (mesh.triangles.Length/3) + " #" + mesh.GetInstanceID();
		case "UnityEngine.Material":
			Material mat = (Material)o;
			return t.ToString() + " \"" + mat.name + "\" shader: " + mat.shader + " #" + mat.GetInstanceID();	
		default:
			return t.ToString() +  " \"" + o.name + "\" #" + o.GetInstanceID();
		}
	}
	
	
	static void CheckLeakDatabase()
	{
		// The first call only records a baseline. Each later call logs the difference from the
		// previous snapshot and then replaces it.
		if (_leakDetectDatabase == null)
		{
			Dictionary<int, Object>[] newlist0 = GetCurrentObjectList();
			_leakDetectDatabase = GetOldObjectList(newlist0);
			return;
		}
		
		Dictionary<int, Object>[] list = GetCurrentObjectList();
		
		Dictionary<int, string>[] oldlist = _leakDetectDatabase;
		
		Dictionary<int, string>[] newlist = GetOldObjectList(list);
		
		_leakDetectDatabase = newlist;
		
		for(int i = 0; i < TypesToDetect.Length; ++i)
		{
			foreach(KeyValuePair<int, string> pair in oldlist[i])
			{
				if (!newlist[i].ContainsKey(pair.Key))
				{
					Debug.Log("Removed " + pair.Value);
				}
			}
			
			foreach(KeyValuePair<int, string> pair in newlist[i])
			{
				if (!oldlist[i].ContainsKey(pair.Key))
				{
					Debug.Log("Added " + pair.Value);
				}
			}
		}
	}

	//! Debug section end
	
	private void Awake()
	{
		//! DestroyProtect
		DontDestroyOnLoad(gameObject);
	}
		
	public float GetLoadingProgress()
	{
		if (_asyncOperation != null)
		{
			return _asyncOperation.progress;
		}
		
		return 0;
	}
	
	private void OnGUI()
	{
		MM.Get.OnGUI();
	}
	
	private void Update()
	{
		MM.Get.InternalUpdate(PidTimer._time, PidTimer._deltaTime);
		
		// Leak-detection path: collect and start the unload once, then wait for it to finish
		// before the level load begins.
		if (_asyncUnloadUnused == null && EditorInterface.Get._memoryLeakDetection)
		{
			System.GC.Collect();
			_asyncUnloadUnused = Resources.UnloadUnusedAssets();
		}
		else if (!EditorInterface.Get._memoryLeakDetection || _asyncUnloadUnused.isDone)
		{
			if (_asyncOperation == null)
			{
				if (EditorInterface.Get._memoryLeakDetection)
				{
					DebugMenu.DumpObjectList();
				}
				
				string levelToLoad = MM.Get._levelManager.GetLevelToLoad();

				// An empty level name falls back to the scene at build index 0.
				if (levelToLoad == string.Empty)
				{
					_asyncOperation = Application.LoadLevelAsync(0);
				}
				else
				{
					_asyncOperation = Application.LoadLevelAsync(levelToLoad);
				}
			}
			else
			{
				if (_asyncOperation.isDone)
				{
					Destroy(gameObject);
				}
			}
		}
		else if (_asyncOperation != null && _asyncOperation.isDone)
		{
			Destroy(gameObject);
		}
	}
}
