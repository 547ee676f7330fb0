using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns a level's objects over several frames: queued templates, then scene-wide reference
/// lookup, asset unload, prefab preload, and finally one pass that enables components and resolves
/// references. Leaving the level destroys every registered object, a bounded number per frame.
/// </summary>
public class SpawnManager : TempManager
{
	public override void Initialize(String levelName)
	{
		MM.Get.OnLevelEntered += OnLevelEntered;
		MM.Get.OnLevelLeaving += OnLevelLeaving;

		// The state must be SPAWNING before SpawnAll fills the queue so the next update starts
		// draining it.
		_state = STATE.SPAWNING;
		SpawnAll();
	}

	public override void OnDestroy()
	{
		MM.Get.OnLevelEntered -= OnLevelEntered;
		MM.Get.OnLevelLeaving -= OnLevelLeaving;
		// Only the registry is cleared; objects still in it are not destroyed here.
		if (null != _respawnedObjects) {
			_respawnedObjects.Clear();
		}
	}

	/// <summary>
	/// One frame at 60 Hz (1/60 s, about 16.7 ms); each batch loop stops once this much real time
	/// has passed since the update began.
	/// </summary>
	private const float MaxFrameTime = 16.666668E-3f;
	private const int SPAWNS_PER_FRAME = 100;
	private const int DESPAWNS_PER_FRAME = 100;

	// Objects that should be spawned but dormant until some event happens.
	private static HashSet<ActivationControl.SpawnControl> PrespawnTypes = new HashSet<ActivationControl.SpawnControl> { 
		ActivationControl.SpawnControl.BoyEnabled, // because player control obj is the boy object
		ActivationControl.SpawnControl.GirlEnabled // because of the challenge tiles effect on the girl
	}; 

	// Resources to be preloaded, listed by path.
	private static string[] PreloadResources = new string[] {
		"_Prefabs/_Bullets/BulletNormal",
		"_Prefabs/_Bullets/BulletNormalBig",
		"_Prefabs/_Bullets/BulletHoming",
		"_Prefabs/_Bullets/BulletHomingBig",
		"_Prefabs/_Bullets/BulletHomingWeak",
		"_Prefabs/_Bullets/BulletHomingQuickturn",
		"_Prefabs/_Bullets/BulletFloating",
		"_Prefabs/Dialog/AngryTalk",
		"_Prefabs/Dialog/NormalTalk",
		"_Prefabs/Items/Decoy",
		"_Prefabs/Items/LaserGrape",
		"_Prefabs/Items/MusicBox",
		"_Prefabs/Items/Bomb",
		"_Prefabs/Items/BombTimed",
		"_Prefabs/Items/SmokeBomb",
		"_Prefabs/Items/Gravel",
		"_Prefabs/AudioObject",
		"_Prefabs/BackpackItemPickup",
		"_Prefabs/BackpackItemPickup",
		"_Prefabs/BackpackItemPickupAdd",
		"_Prefabs/CollectableConnection",
		"_Prefabs/EnemyBulletImpact",
		"_Prefabs/EnemeyBulletSpawn",
		"_Prefabs/RocketFlare",
		"_Prefabs/GlowTextCamera"
	};

	// Optional separated spawning / despawning callbacks.
	public MM.BasicDelegate OnSpawnComplete;
	public MM.BasicDelegate OnDespawnComplete;

	// The STATE of the current Manager.
	private enum STATE
	{
		INITIALIZE_RESOURCES,
		SPAWNING,
		FIND_REFERENCEES,
		UNLOAD_UNUSED_ASSETS,
		INITIALIZING,
		NOTIFY,
		DONE,
		DESPAWNING,
		NOTIFY_DESPAWN
	}

	// Used during the spawning process
	private AsyncOperation _unloadUnusedOp;
	private int _preloadIndex = 0;
	private STATE _state;

	// Track what objects have been spawned by this manager.
	private HashSet<GameObject> _respawnedObjects = new HashSet<GameObject>();

	// Track what objects are spawned but currently disabled
	private Dictionary<ActivationControl.SpawnControl, List<GameObject>> _preSpawns =
		new Dictionary<ActivationControl.SpawnControl, List<GameObject>>();

	// Queues used during initial spawning
	private Queue<LevelManager.SpawnTemplate> _pendingSpawns = new Queue<LevelManager.SpawnTemplate>();
	private Queue<MonoBehaviour> _pendingActivation = new Queue<MonoBehaviour>();
	private Queue<IInstanceReferencee> _pendingResolutions = new Queue<IInstanceReferencee>();

	/// <summary>
	/// Called by individual spawners to add an object to the registry.
	/// </summary>
	/// <param name='o'>
	/// The instance.
	/// </param>
	public void RegisterSpawnedObject(GameObject o)
	{
		_respawnedObjects.Add(o);
	}

	/// <summary>
	/// Called by individual spawners to take an object out of the registry, for instance if it was destroyed before the
	/// manager got a chance to despawn it.
	/// </summary>
	/// <param name='o'>
	/// The instance.
	/// </param>
	public void FreeSpawnedObject(GameObject o)
	{
		_respawnedObjects.Remove(o);
	}

	/* Initial spawning strategy depends on several facts:
	 * Interface resolution MUST be left to the end.
	 * Components have to be enabled when asked.
	 * In a single frame we will run out of time.
	 */
	public override void InternalUpdate(float time, float deltaTime)
	{
		// Never incremented in the preload loop and reset every update, so there only the time
		// budget limits each batch.
		int spawncount = 0;
		float haltTime = Time.realtimeSinceStartup;

		switch (_state) {
		case STATE.SPAWNING:
			// Stops at 100 spawns, an empty queue, or the frame budget, whichever comes first; the
			// rest waits for the next update.
			while (spawncount < SPAWNS_PER_FRAME &&
				   _pendingSpawns.Count > 0 &&
			       Time.realtimeSinceStartup < (haltTime + MaxFrameTime)) {
				LevelManager.SpawnTemplate template = _pendingSpawns.Dequeue();
				// Spawn may return null; the template still counts toward the per-frame limit.
				GameObject spawned = template._objectToSpawn.GetComponent<ActivationControl>().Spawn();
				if (null != spawned) {
					spawned.transform.parent = template._parentTransform;
					template._objectToSpawn.GetComponent<ActivationControl>().CurrentInstance = spawned;
				
					// Make sure the spawned object runs initialiation in the following orde:
					// _levelScripts -> _interfaceReferences -> _scriptReferences (game logic)
					ActivationControl.SpawnControl stype = spawned.GetComponent<ActivationControl>()._spawnControl;
					// Prespawn types are parked inactive and grouped by type until SpawnImmediate
					// asks for them; their components are not queued for activation or resolution.
					if (PrespawnTypes.Contains(stype)) {
						spawned.SetActiveRecursively(false);
						List<GameObject> spawn = null;
						if (!_preSpawns.ContainsKey(stype)) {
							var lgo = new List<GameObject>();
							_preSpawns[stype] = lgo;
							spawn = lgo;
						} else {
							spawn = _preSpawns[stype];
						}
						spawn.Add(spawned);
					} else {
						// Every MonoBehaviour is disabled now and re-enabled only in
						// ActivateAndResolve, so no game logic runs before all references exist.
						Component[] components = spawned.GetComponentsInChildren(typeof(Component));
						foreach (Component c in components) {
							if (c is IInstanceReferencee) {
								_pendingResolutions.Enqueue(c as IInstanceReferencee);
							}
							if (c is MonoBehaviour) {
								_pendingActivation.Enqueue(c as MonoBehaviour);
								(c as MonoBehaviour).enabled = false;
							}
						}
					}
				}
				spawncount++;
			}
			// Moves on only after an update that spawned nothing with the queue empty, so the
			// state changes one update after the last spawn.
			if (0 == spawncount &&
			    0 == _pendingSpawns.Count) {
				_state = STATE.FIND_REFERENCEES;
			}
			break;
		case STATE.FIND_REFERENCEES:
			// Searches the whole scene, so references on objects not spawned here are also
			// resolved. Components of spawned objects are queued again; ActivateAndResolve
			// resolves them a second time.
			GameObject[] gobs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
			foreach (GameObject go in gobs) {
				Component[] components = go.GetComponents(typeof(Component));
				foreach (Component c in components) {
					if (c is IInstanceReferencee) {
						_pendingResolutions.Enqueue(c as IInstanceReferencee);
					}
				}
			}
			_state = STATE.UNLOAD_UNUSED_ASSETS;
			break;
		case STATE.UNLOAD_UNUSED_ASSETS:
			// The first update starts the unload and later updates poll it, so the state machine
			// never blocks on it.
			if (null == _unloadUnusedOp) {
				_unloadUnusedOp = Resources.UnloadUnusedAssets();
			} else if (_unloadUnusedOp.isDone) {
				_unloadUnusedOp = null;
				_state = STATE.INITIALIZE_RESOURCES;
			}
			break;
		case STATE.INITIALIZE_RESOURCES:
			while (spawncount < SPAWNS_PER_FRAME &&
			       _preloadIndex < PreloadResources.Length &&
			       Time.realtimeSinceStartup < (haltTime + MaxFrameTime)) {
				Resources.Load(PreloadResources[_preloadIndex]);
				_preloadIndex++;
			}
			// spawncount is always zero here, so this depends only on every path having been
			// loaded; the index is reset so the next level preloads again.
			if (0 == spawncount &&
			    _preloadIndex >= PreloadResources.Length) {
				_preloadIndex = 0;
				_state = STATE.INITIALIZING;
			}
			break;
		// All components are enabled before any reference is resolved, and the whole step runs
		// within a single frame.
		case STATE.INITIALIZING:
			ActivateAndResolve();
			if (null != OnSpawnComplete) {
				OnSpawnComplete();
			}
			_state = STATE.DONE;
			break;
		case STATE.DESPAWNING:
			while (spawncount < DESPAWNS_PER_FRAME &&
			       _respawnedObjects.Count > 0 &&
			       Time.realtimeSinceStartup < (haltTime + MaxFrameTime)) {
				// Destroys an arbitrary member each pass; removing it from the set right away
				// keeps the next enumerator from returning it again.
				var e = _respawnedObjects.GetEnumerator();
				e.MoveNext();
				var o = e.Current;
				UnityEngine.Object.Destroy(o);
				_respawnedObjects.Remove(o);
			}
			// spawncount is never incremented in this loop, so only the empty set and the time
			// budget limit it.
			if (0 == spawncount &&
			    0 == _respawnedObjects.Count) {
				_state = STATE.NOTIFY_DESPAWN;
			}
			break;
		case STATE.NOTIFY_DESPAWN:
			if (null != OnDespawnComplete) {
				OnDespawnComplete();
			}
			_state = STATE.DONE;
			break;
		}
	}

	/// <summary>
	/// Issue a spawn of everything needed for a level.
	/// </summary>
	private void SpawnAll()
	{
		// Enqueue order is the spawn order: boy, girl, co-op, difficulty-specific, then Default
		// last.
		Spawn(ActivationControl.SpawnControl.BoyEnabled);
		Spawn(ActivationControl.SpawnControl.GirlEnabled);
		if (MM.Get._gameManager.IsCoop()) {
			Spawn(ActivationControl.SpawnControl.CoopOnly);
		}
		// Difficulties other than Normal and Hard add no difficulty-specific spawns.
		switch (MM.Get._gameManager.CurrentDifficulty) {
		case GameManager.Difficulty.Normal:
			Spawn(ActivationControl.SpawnControl.NormalOnly);
			if (MM.Get._gameManager.IsCoop()) {
				Spawn(ActivationControl.SpawnControl.CoopNormalOnly);
			}
			break;
		case GameManager.Difficulty.Hard:
			Spawn(ActivationControl.SpawnControl.HardOnly);
			if (MM.Get._gameManager.IsCoop()) {
				Spawn(ActivationControl.SpawnControl.CoopHardOnly);
			}
			break;
		}
		Spawn(ActivationControl.SpawnControl.Default);
	}

	/// <summary>
	/// Activates all the components with references to be resolved.
	/// </summary>
	private void ActivateAndResolve()
	{
		while (_pendingActivation.Count > 0) {
			MonoBehaviour mb = _pendingActivation.Dequeue();
			if (null != mb) {
				mb.enabled = true;
			}
		}
		while(_pendingResolutions.Count > 0) {
			IInstanceReferencee reference = _pendingResolutions.Dequeue();
			if (null != reference) {
				reference.ResolveReferences();
			}
		}
	}

	/// <summary>
	/// Spawn all templates for a spawn type.
	/// </summary>
	/// <param name='type'>
	/// The spawn template type.
	/// </param>
	private void Spawn(ActivationControl.SpawnControl type)
	{
		// A null or empty template list adds nothing to the queue.
		var templates = MM.Get._levelManager.GetSpawnTemplates(type);
		if (null != templates &&
		    templates.Count > 0) {
			foreach(var template in templates) {
				_pendingSpawns.Enqueue(template);
			}
		}
	}

	/// <summary>
	/// This method starts the "greedy" spawning of all objects, possibly within a non-interactive frame (this will cause
	/// the program to not be responsive until it gets through). This is useful for cut scenes where we need to spawn a
	/// bunch of objects at the start.
	/// </summary>
	/// <param name='type'>
	/// Type.
	/// </param>
	public GameObject[] SpawnImmediate(ActivationControl.SpawnControl type)
	{
		// A type that was prespawned is activated and handed back once; removing the entry makes
		// the next call spawn fresh copies from the templates.
		if (_preSpawns.ContainsKey(type)) {
			GameObject[] preSpawns = _preSpawns[type].ToArray();
			_preSpawns.Remove(type);
			foreach (GameObject go in preSpawns) {
				go.SetActiveRecursively(true);
			}
			return preSpawns;
		}
		// This path spawns synchronously; results are not registered for despawn or queued for
		// activation or resolution.
		var templates = MM.Get._levelManager.GetSpawnTemplates(type);
		if (null != templates &&
		    templates.Count > 0) {
			GameObject[] final = new GameObject[templates.Count];
			int index = 0;
			foreach (var template in templates) {
				GameObject spawned = template._objectToSpawn.GetComponent<ActivationControl>().Spawn();
				if (null != spawned) {
					spawned.transform.parent = template._parentTransform;
					template._objectToSpawn.GetComponent<ActivationControl>().CurrentInstance = spawned;
				}
				// Failed spawns leave null slots, so the array length always equals the template
				// count.
				final[index++] = spawned;
			}
			return final;
		}
		// Null when the type was not prespawned and has no templates.
		return null;
	}

	private void OnLevelEntered(string level)
	{
	}
	
	private void OnLevelLeaving(string level)
	{
		Despawn();
	}

	private void Despawn()
	{
		// Deactivate everything first so nothing keeps running during the frames it takes to
		// destroy it all.
		foreach (GameObject go in _respawnedObjects) {
			go.SetActiveRecursively(false);
		}
		// Parked prespawns join the registry so they are destroyed too. _preSpawns itself is not
		// cleared here.
		foreach (ActivationControl.SpawnControl control in _preSpawns.Keys) {
			GameObject[] gos = _preSpawns[control].ToArray();
			foreach (GameObject o in gos) {
				_respawnedObjects.Add(o);
			}
		}
		_state = STATE.DESPAWNING;
	}

}
