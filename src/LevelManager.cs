/*
 * Drives scene changes and freezes scene objects around them. LoadLevel only records a target
 * name. InternalUpdate runs each tick, sees the mismatch and starts the leave sequence. Its
 * callback shows a loading menu. It then either loads the target scene at once, when both names
 * share a quick-load set, or first tears the old scene down in 50 ms slices before loading the
 * empty scene. When a scene's LevelRoot reports through OnLevelLoadInternal, controls are
 * initialized and other behaviours are disabled and recorded. OnLevelEntered re-enables them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class LevelManager : StaticManager
{
    /// <summary>
    /// Scene names handed to the scene loader. EmptyLevel is also the value of _currentLevel while
    /// a transition is under way, which stops InternalUpdate from starting a second unload.
    /// </summary>
    public const string MainMenu = "Level_0_0_0_MainMenu";
    public const string EmptyLevel = "Level_0_0_1_Empty";
    /// <summary>
    /// Seconds of real time between the Resources.UnloadUnusedAssets calls made while nothing is
    /// pending. The timer restarts with a full period each time a level finishes loading.
    /// </summary>
    private const float UnloadAssetFrequency = 1800.0f;
    /// <summary>
    /// Cap on objects destroyed in one teardown pass. Together with the 50 ms budget it bounds the
    /// work done in a single frame.
    /// </summary>
    private const int REMOVE_LIMIT = 100000;
    /// <summary>
    /// When true, each teardown pass stops once 0.05 s of real time have passed since the pass
    /// began. When false, only REMOVE_LIMIT ends a pass early.
    /// </summary>
    private bool TIME_LIMITED = true;

    /// <summary>
    /// A deactivated object held for later spawning, with the parent it had before RegisterTemplate
    /// moved it under the RespawnTemplates root.
    /// </summary>
    public struct SpawnTemplate
    {
        public GameObject _objectToSpawn;
        public Transform _parentTransform;
    }

    /// <summary>
    /// Real-time deadline for the next periodic asset unload in InternalUpdate.
    /// </summary>
    private float _nextUnloadAsset = 0.0f;

    /// <summary>
    /// Callback for a same-level reload: after leaving, the current level is entered again without
    /// any scene being loaded.
    /// </summary>
    private void OnReloadLevelLeftPreviousLevel()
    {
        MM.Get.EnterLevel(_currentLevel, null);
    }

    /// <summary>
    /// Set by LoadLevel when the current level is requested again in game state. The next idle
    /// InternalUpdate consumes it.
    /// </summary>
    private bool _reloadLevel = false;
    private string _desiredLevel = string.Empty;
    private string _currentLevel = string.Empty;

    /// <summary>
    /// Root passed to the last OnLevelLoadInternal call; GetAreaName reads its area.
    /// </summary>
    private LevelRoot _levelRoot;

    public string CurrentLevel
    {
        get
        {
            return _currentLevel;
        }
    }

    /// <summary>
    /// True while _loadingLevel is set or the requested name differs from the current one.
    /// LoadLevel ignores requests while it holds, so only one transition runs at a time.
    /// </summary>
    public bool IsLoadingLevel
    {
        get
        {
            return _loadingLevel || _currentLevel != _desiredLevel;
        }
    }

    private GameObject _respawnRootInt = null;
    /// <summary>
    /// Created on first use. Unity's overloaded null check also reports a destroyed object as null.
    /// So after OnLevelUnloadInternal destroys the root, the next access builds a fresh one.
    /// </summary>
    private GameObject _respawnRoot
    {
        get
        {
            if (_respawnRootInt == null)
            {
                _respawnRootInt = new GameObject("RespawnTemplates");
            }
            return _respawnRootInt;
        }
    }

    /// <summary>
    /// Behaviours switched off by DisableAllBehaviors that are waiting to be re-enabled. The slow
    /// teardown also destroys their objects. The list is set to null during teardown and rebuilt in
    /// OnLevelLoadInternal.
    /// </summary>
    private List<MonoBehaviour> _behaviors = new List<MonoBehaviour>();
    /// <summary>
    /// Templates grouped by the SpawnControl they were registered with. A key exists only after at
    /// least one template was added for it.
    /// </summary>
    private Dictionary<ActivationControl.SpawnControl, List<SpawnTemplate>> _spawnTemplates =
        new Dictionary<ActivationControl.SpawnControl, List<SpawnTemplate>>();

    /// <summary>
    /// Returns the live list, or null when nothing was registered for this control.
    /// </summary>
    public List<SpawnTemplate> GetSpawnTemplates(ActivationControl.SpawnControl control)
    {
        if (_spawnTemplates.ContainsKey(control))
        {
            return _spawnTemplates[control];
        }
        return null;
    }

    /// <summary>
    /// Types are matched exactly through GetType, so subclasses are not covered. Behaviours of
    /// these types stay enabled in DisableAllBehaviors, and a childless object carrying any of them
    /// survives the teardown sweep.
    /// </summary>
    private static HashSet<System.Type> _disableExclusions = new HashSet<System.Type>()
    {
        typeof(ThemeNodeScript),
        typeof(ThemeScript),
        typeof(MasterManagerObjectScript),
        typeof(LevelRoot),
        typeof(LevelLoader),
        typeof(AudioObject),
        typeof(StaticDamage),
        typeof(DebugRenderTrigger),
        typeof(PoolSpecification),
        typeof(Anchor),
        typeof(SceneAudioSettings),
        typeof(GravityProof),
        typeof(EditorInterface),
        typeof(MainMenuLevelScript),
        typeof(AudioListener),
        typeof(FramerateIndicator),
        typeof(LoadingIndicator)
    };

    /// <summary>
    /// Types whose coroutines keep running when behaviours are frozen. AudioObject is in both sets,
    /// so it is neither disabled nor stopped. A type only in _disableExclusions stays enabled but
    /// still has its coroutines stopped.
    /// </summary>
    private static HashSet<System.Type> _coroutineExclusions = new HashSet<System.Type>()
    {
        typeof(CutsceneRocket),
        typeof(AudioObject)
    };

    /// <summary>
    /// Subscribes to the enter and leave events; OnDestroy removes the same two handlers.
    /// </summary>
    public override void Initialize()
    {
        MM.Get.OnLevelEntered += OnLevelEntered;
        MM.Get.OnLevelLeaving += OnLevelLeaving;
    }

    public override void OnDestroy()
    {
        MM.Get.OnLevelEntered -= OnLevelEntered;
        MM.Get.OnLevelLeaving -= OnLevelLeaving;
    }

    /// <summary>
    /// Requests the main menu, which has no effect while a transition is already running.
    /// </summary>
    public override void Reset()
    {
        LoadLevel(MainMenu);
    }

    public string GetCurrentLevel()
    {
        return _currentLevel;
    }

    public string GetLevelToLoad()
    {
        return _desiredLevel;
    }

    /// <summary>
    /// Only records the request; InternalUpdate acts on it. A different name replaces
    /// _desiredLevel. The same name marks a reload, but only in game state; otherwise it is
    /// ignored.
    /// </summary>
    public void LoadLevel(string level)
    {
        if (IsLoadingLevel)
        {
            return;
        }

        if ( level != _currentLevel )
        {
            _desiredLevel = level;
        }
        else if ( MM.Get.InGameState() )
        {
            _reloadLevel = true;
        }
    }

    private LoadingMenu _loadingMenu = null;

    /// <summary>
    /// End of a transition. The loading menu finishes with a shorter 0.25 s appear time, recorded
    /// behaviours come back on, and _loadingLevel clears so InternalUpdate accepts the next
    /// request.
    /// </summary>
    private void OnLevelEntered(string level)
    {
        if (_loadingMenu != null)
        {
            _loadingMenu.AppearTime = 0.25f;
            _loadingMenu.Complete();
            _loadingMenu = null;
        }

        ReenableAllBehaviors();
        _loadingLevel = false;
    }

    /// <summary>
    /// Freezes the scene before it is left, so its behaviours stop running during the unload.
    /// </summary>
    private void OnLevelLeaving(string level)
    {
        DisableAllBehaviors();
    }

    private bool _loadingLevel = false;
    private bool _loadEmptyLevel = false;
    private AsyncOperation _asyncUnloadAssets = null;

    /// <summary>
    /// Per-tick state machine. The first branch runs while a slow teardown is in progress. The
    /// second starts an unload, a reload, or the periodic asset unload, in that order of priority.
    /// </summary>
    public override void InternalUpdate(float t0, float dt)
    {
        if (_loadEmptyLevel || _asyncUnloadAssets != null)
        {
            // Teardown work waits until the loading text fully covers the view, so the destruction
            // happens behind it.
            if (!LoadingMenu.IsLoadingTextFullyVisible)
            {
                return;
            }

            // A new pass starts only when no asset unload from the previous pass is still running.
            if (_asyncUnloadAssets == null)
            {
                int numRemoved = 0;
                float startClearTime = Time.realtimeSinceStartup;

                if (_behaviors != null)
                {
                    for (int b = _behaviors.Count - 1; b >= 0; --b)
                    {
                        // Ends the loop once 50 ms of real time have passed in this pass (only
                        // when TIME_LIMITED) or more than REMOVE_LIMIT objects have been
                        // destroyed. The same test guards every loop of the pass.
                        if ((Time.realtimeSinceStartup - startClearTime > 0.05f && TIME_LIMITED) || numRemoved > REMOVE_LIMIT)
                        {
                            break;
                        }

                        MonoBehaviour behavior = _behaviors[b];
                        // The whole GameObject is destroyed, not just the behaviour. Entries whose
                        // object is already gone are simply dropped without counting.
                        if (behavior != null && behavior.gameObject != null)
                        {
                            UnityEngine.Object.Destroy(behavior.gameObject);
                            numRemoved++;
                        }
                        _behaviors.RemoveAt(b);
                    }
                    _behaviors.Clear();
                    // Null marks the list as consumed, so later passes skip this loop;
                    // OnLevelLoadInternal creates a new one.
                    _behaviors = null;
                }

                // Iterates over a copy of the keys because entries are removed from the dictionary
                // inside the loop.
                foreach (ActivationControl.SpawnControl control in new List<ActivationControl.SpawnControl>(_spawnTemplates.Keys))
                {
                    for (int t = _spawnTemplates[control].Count - 1; t >= 0; --t)
                    {
                        if ((Time.realtimeSinceStartup - startClearTime > 0.05f && TIME_LIMITED) || numRemoved > REMOVE_LIMIT)
                        {
                            break;
                        }

                        SpawnTemplate template = _spawnTemplates[control][t];
                        if (template._objectToSpawn != null)
                        {
                            // Only templates whose object still exists count toward numRemoved.
                            UnityEngine.Object.Destroy(template._objectToSpawn);
                            numRemoved++;
                        }
                        _spawnTemplates[control].RemoveAt(t);
                    }

                    if ((Time.realtimeSinceStartup - startClearTime > 0.05f && TIME_LIMITED) || numRemoved > REMOVE_LIMIT)
                    {
                        break;
                    }

                    _spawnTemplates[control].Clear();
                    if (_spawnTemplates[control] == null ||
                        _spawnTemplates[control].Count == 0)
                    {
                        // Drops the key once its list is empty, so a later pass does not revisit
                        // it.
                        _spawnTemplates.Remove(control);
                    }
                }

                // Having cleared respawn templates, some gameobjects might have no children anymore (they could
                // have been templates after all). So if that has happened, destroy those gameobjects since they
                // are now entirely empty.
                foreach(GameObject go in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[])
                {
                    if ((Time.realtimeSinceStartup - startClearTime > 0.05f && TIME_LIMITED) || numRemoved > REMOVE_LIMIT)
                    {
                        break;
                    }

                    // Unity's Destroy takes effect after the current update. So a parent whose
                    // last child was destroyed earlier in this pass still reports a child here,
                    // and a later pass catches it.
                    if (go != null && go.transform.GetChildCount() == 0)
                    {
                        bool hasExcludedProperty = false;
                        // Every component type is checked, not only behaviours; a single excluded
                        // type keeps the object alive.
                        Component[] components = go.GetComponents<Component>();
                        foreach(Component component in components)
                        {
                            if (_disableExclusions.Contains(component.GetType()))
                            {
                                hasExcludedProperty = true;
                            }
                        }

                        if (!hasExcludedProperty)
                        {
                            UnityEngine.Object.Destroy(go);
                            numRemoved++;
                        }
                    }
                }

                // Starts the asset unload. The else-if below waits for it to finish before the
                // next pass or the scene load.
                _asyncUnloadAssets = Resources.UnloadUnusedAssets();

                // A pass that destroyed nothing ends the teardown. Example: passes removing 800,
                // then 40, then 0 objects take three rounds, each waiting for its unload. Only
                // after the third pass's unload finishes is EmptyLevel loaded.
                if (numRemoved == 0)
                {
                    _loadEmptyLevel = false;
                }
            }
            else if (_asyncUnloadAssets.isDone)
            {
                _asyncUnloadAssets = null;

                if (!_loadEmptyLevel)
                {
                    Application.LoadLevelAsync(LevelManager.EmptyLevel);
                }
            }
        }
        else
        {
            // Nothing new starts while a transition is in flight; OnLevelEntered clears the flag.
            if (_loadingLevel)
            {
                return;
            }

            // A pending request starts the unload. While _currentLevel is EmptyLevel a transition
            // is already under way, so no second unload begins.
            if (_desiredLevel != _currentLevel && _currentLevel != EmptyLevel)
            {
                OnLevelUnloadInternal();
            }
            else if (_reloadLevel)
            {
                _reloadLevel = false;
                // Reload path: the level is left and then re-entered, with no scene load in
                // between.
                MM.Get.LeaveLevel(OnReloadLevelLeftPreviousLevel);
            }
            else if (_nextUnloadAsset < Time.realtimeSinceStartup)
            {
                // Only reached when idle, so this unload never overlaps a transition.
                _nextUnloadAsset = Time.realtimeSinceStartup +  UnloadAssetFrequency;
                // This is at least partially pointless (unless we happen to be able to 100% clean up the memory
                // on our own) because Unity seems to have some internally managed concept of frames behind on
                // garbage collection.
                Resources.UnloadUnusedAssets();
            }
        }
    }

    public LevelRoot GetLevelRoot()
    {
        return _levelRoot;
    }

    /// <summary>
    /// o must carry an ActivationControl. The object is deactivated along with its children and
    /// moved under the RespawnTemplates root. Its previous parent is kept in the template so it can
    /// be put back later.
    /// </summary>
    public void RegisterTemplate(GameObject o, ActivationControl.SpawnControl spawnControl)
    {
        ActivationControl control = o.GetComponent<ActivationControl>();
        control.Deactivate();
        o.SetActiveRecursively(false);
        SpawnTemplate template = new SpawnTemplate();
        template._objectToSpawn = o;
        template._parentTransform = o.transform.parent;
        o.transform.parent = _respawnRoot.transform;

        if (!_spawnTemplates.ContainsKey(spawnControl))
        {
            _spawnTemplates[spawnControl] = new List<SpawnTemplate>();
        }
        _spawnTemplates[spawnControl].Add(template);
    }

    /// <summary>
    /// Called with the LevelRoot of a freshly loaded scene. An empty _desiredLevel means no request
    /// was made, so the root's name is taken as the target. Fresh collections replace any left from
    /// the previous level before controls initialize and behaviours are frozen.
    /// </summary>
    public void OnLevelLoadInternal(LevelRoot root)
    {
        if (_desiredLevel == string.Empty)
        {
            _desiredLevel = root.name;
        }

        // Returning here skips reinitializing controls and freezing behaviours a second time.
        if (_currentLevel == _desiredLevel)
        {
            Debug.LogError("Loaded same level again???");
            return;
        }

        _behaviors = new List<MonoBehaviour>();
        _spawnTemplates = new Dictionary<ActivationControl.SpawnControl, List<SpawnTemplate>>();
        _currentLevel = _desiredLevel;
        _levelRoot = root;

        // Every ActivationControl in the scene initializes before behaviours are frozen.
        // DisableAllBehaviors then leaves alone anything below an object that carries one.
        ActivationControl[] ctrls = UnityEngine.Object.FindObjectsOfType(typeof(ActivationControl)) as ActivationControl[];
        foreach (ActivationControl c in ctrls)
        {
            c.Initialize();
        }
        DisableAllBehaviors();

        _nextUnloadAsset = Time.realtimeSinceStartup + UnloadAssetFrequency;

        // In game state the level is entered. Otherwise, if a loading menu is showing,
        // OnLevelEntered runs directly so the menu closes and behaviours come back on.
        if (MM.Get.InGameState())
        {
            MM.Get.EnterLevel(_currentLevel, null);
        }
        else if (_loadingMenu != null)
        {
            OnLevelEntered(_currentLevel);
        }
    }

    private void OnLoadingScreenClosed(MenuBase menu)
    {
        if (MM.Get.InGameState())
        {
            MM.Get.EnterLevel(_currentLevel, null);
        }
    }

    /// <summary>
    /// Starts a transition. _loadingLevel blocks further requests until OnLevelEntered. The
    /// template root and its children are destroyed at once rather than at frame end. Leaving then
    /// continues in OnUnloadLevelLeftPreviousLevel.
    /// </summary>
    private void OnLevelUnloadInternal()
    {
        _loadingLevel = true;
        UnityEngine.Object.DestroyImmediate(_respawnRoot);
        MM.Get.LeaveLevel(OnUnloadLevelLeftPreviousLevel);
    }

    /// <summary>
    /// Runs after the old level is left. It shows the loading menu with a 1 s appear time, then
    /// picks the load path. A quick load goes straight to the target scene when one quick-load set
    /// holds both names; otherwise the slow teardown runs through InternalUpdate.
    /// </summary>
    private void OnUnloadLevelLeftPreviousLevel()
    {
        if (EditorInterface.Get._showFPS)
        {
            GameObject loadingIndicatorObject = new GameObject("Loading Indicator");
            MM.Get._loadingIndicator = loadingIndicatorObject.AddComponent<LoadingIndicator>();
        }

        _loadingMenu = new LoadingMenu();
        _loadingMenu.AppearTime = 1.0f;
        MM.Get._menuManager.PushMenu(_loadingMenu);

        bool useQuickLoad = false;

        foreach (HashSet<string> loadSet in _quickLoadLevels)
        {
            // Example: going from Level_0_2_Cave_a to Level_0_3_Attic_b finds both names in the
            // set and loads quickly. Going to or from MainMenu, which the set does not hold, takes
            // the slow path.
            if (loadSet.Contains(_currentLevel) && loadSet.Contains(_desiredLevel))
            {
                useQuickLoad = true;
                break;
            }
        }

        string oldLevel = _currentLevel;
        // EmptyLevel marks the transition as under way for InternalUpdate and IsLoadingLevel.
        _currentLevel = EmptyLevel;
        if (useQuickLoad)
        {
            // Avoids calling unity's unload for loading new levels.
            foreach (List<SpawnTemplate> templates in _spawnTemplates.Values)
            {
                templates.Clear();
            }
            _spawnTemplates.Clear();
            // Both collections are left null for OnLevelLoadInternal to recreate when the new
            // scene reports in.
            _spawnTemplates = null;
            _behaviors.Clear();
            _behaviors = null;

            Application.LoadLevelAsync(_desiredLevel);
        }
        else
        {
            // Hands over to the teardown branch of InternalUpdate, which ends by loading
            // EmptyLevel.
            _loadEmptyLevel = true;
        }
        Debug.Log("Loading level " + _desiredLevel + " (from " + oldLevel + ", " + (useQuickLoad ? "quick" : "slow") +")");
    }

    /// <summary>
    /// Walks up the parent chain. Callers pass an object's parent, so only an ActivationControl on
    /// an ancestor counts, not one on the object itself.
    /// </summary>
    private static bool ActivationControlInHierarchy(Transform t)
    {
        if (t == null)
        {
            return false;
        }

        if (t.gameObject.GetComponent<ActivationControl>() != null ||
            ActivationControlInHierarchy(t.parent))
        {
            return true;
        }
        return false;
    }

    private MonoBehaviour DoDebugOut(Transform t, HashSet<System.Type> exclusions)
    {
        return null;
    }

    /// <summary>
    /// Brings back anything still recorded before rebuilding the list. This way the list ends up
    /// holding just the behaviours this call turned off.
    /// </summary>
    private void DisableAllBehaviors()
    {
        if (_behaviors.Count > 0)
        {
            ReenableAllBehaviors();
        }

        foreach (GameObject o in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[])
        {
            // Objects with an ActivationControl on an ancestor are skipped entirely: they are
            // neither disabled nor coroutine-stopped.
            if (ActivationControlInHierarchy(o.transform.parent))
            {
                continue;
            }

            MonoBehaviour[] behaviors = o.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviors)
            {
                // Only enabled behaviours are recorded, so ones already off stay off when
                // ReenableAllBehaviors runs.
                if (b != null && b.enabled)
                {
                    System.Type componentType = b.GetType();
                    if (!_disableExclusions.Contains(componentType))
                    {
                        _behaviors.Add(b);
                        b.enabled = false;
                    }
                    if (!_coroutineExclusions.Contains(componentType))
                    {
                        b.StopAllCoroutines();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroyed behaviours, which compare equal to null in Unity, are skipped; the list is emptied
    /// either way.
    /// </summary>
    private void ReenableAllBehaviors()
    {
        foreach (MonoBehaviour b in _behaviors)
        {
            if (b != null)
            {
                b.enabled = true;
            }
        }
        _behaviors.Clear();
    }

    /// <summary>
    /// Builds the localization key from the area's integer value. For area value 3, shortForm gives
    /// "name_short_3" and otherwise "name_3". With no level root set, it logs a warning and returns
    /// an empty string.
    /// </summary>
    public string GetAreaName(bool shortForm)
    {
        if (_levelRoot == null)
        {
            Debug.LogWarning("GetAreaName, no level root set.");
            return string.Empty;
        }

        return Localize.Get("name_" + (shortForm ? @"short_" : string.Empty) + ((int)_levelRoot._area).ToString(), Localize.Type.Levels);
    }

    /// <summary>
    /// Groups of scene names. Moving between two names in the same group loads the target directly,
    /// without the teardown passes. Only one group is defined, so any move between listed names is
    /// quick.
    /// </summary>
    private static List<HashSet<string>> _quickLoadLevels = new List<HashSet<string>>
	{
        new HashSet<string>
		{
			// Level_0
			"Level_0_0_Landing",
			"Level_0_1_Reception_a",
			"Level_0_1_Reception_b",
			"Level_0_1_Reception_c",
			"Level_0_2_Cave_a",
			"Level_0_2_Cave_b",
			"Level_0_2_Cave_c",
			"Level_0_2_Cave_d",
			"Level_0_2_Cave_e",
			"Level_0_3_Attic_a0",
			"Level_0_3_Attic_a1",
			"Level_0_3_Attic_b",
			"Level_0_3_Attic_c",
			"Level_0_3_Attic_d",
			"Level_0_3_Attic_e",
			"Level_0_3_Attic_f",
			"Level_0_3_Attic_g",
			"Level_0_3_Attic_h",
			"Level_0_4_Halls_a",
			"Level_0_4_Halls_b",
			"Level_0_4_Halls_c",
			"Level_0_4_Halls_d",
			"Level_0_4_Halls_e",
			"Level_0_5_Boss",
            "Level_0_5_Boss2"

            // Level_1
            , "Level_1_1_SittingRoom_hub"
            , "Level_1_1_SittingRoom_a"
            , "Level_1_1_SittingRoom_b"
            , "Level_1_1_SittingRoom_c"
            , "Level_1_1_SittingRoom_d"
            , "Level_1_1_SittingRoom_e"
            , "Level_1_1_SittingRoom_f"
            , "Level_1_2_Dormatory_a"
            , "Level_1_2_Dormatory_b"
            , "Level_1_2_Dormatory_c"

            , "Level_1_3_Library_a"
            , "Level_1_3_Library_a2"
            , "Level_1_3_Library_b"

            // Level_2
            , "Level_2_1_Dawn_a"
            , "Level_2_2_RoofTop_a"
            , "Level_2_2_RoofTop_boss"            
            , "Level_2_2_RoofTop_busstop"
            , "Level_2_3_Sunset_a"
            , "Level_2_4_Midnight_a"
            , "Level_2_4_Midnight_b"

            // Level_4
            , "Level_4_1_Factory_a1"
            , "Level_4_1_Factory_a2"
            , "Level_4_1_Factory_b1"
            , "Level_4_1_Factory_b2"
            , "Level_4_1_Factory_b3"
            , "Level_4_1_Factory_b4"
            , "Level_4_1_Factory_c1"
            , "Level_4_1_Factory_c2"
            , "Level_4_1_Factory_d1"
            , "Level_4_1_Factory_d2"
            , "Level_4_1_Factory_d3"
            , "Level_4_1_Factory_d4"
            , "Level_4_1_Factory_d5"
            , "Level_4_1_Factory_e1"
            , "Level_4_1_Factory_e2"
            , "Level_4_1_Factory_e3"
            , "Level_4_1_Factory_f1"
            , "Level_4_1_Factory_f2"
            , "Level_4_1_Factory_f3"
            , "Level_4_1_Factory_f4"
            , "Level_4_1_Factory_f5"
            , "Level_4_1_Factory_f7"

            , "Level_4_2_Workshop_hub"
            , "Level_4_2_Workshop_b"
            , "Level_4_2_Workshop_b1"
            , "Level_4_2_Workshop_b2"
            , "Level_4_2_Workshop_c"
            , "Level_4_2_Workshop_c2"
            , "Level_4_2_Workshop_d"
            , "Level_4_2_Workshop_d2"
            , "Level_4_3_Maze_a"
            , "Level_4_3_Maze_b"
            , "Level_4_3_Maze_c"
            , "Level_4_4_Kitchens_a"
            , "Level_4_4_Kitchens_b"
            , "Level_4_4_Kitchens_c"
            
            // Level_5
            , "Level_5_1_Catacombs_a"
            , "Level_5_1_Catacombs_b"
            , "Level_5_1_Catacombs_c"
            , "Level_5_1_Catacombs_d"
            , "Level_5_1_Catacombs_e"

            , "Level_5_2_Backstage_a"
            , "Level_5_2_Backstage_b"
            , "Level_5_2_Backstage_c"
            , "Level_5_2_Backstage_d"

            , "Level_5_3_Stages_a"
            , "Level_5_3_Stages_a2"
            , "Level_5_3_Stages_a3"
            , "Level_5_3_Stages_a4"
            , "Level_5_3_Stages_b"
            , "Level_5_3_Stages_c"
            , "Level_5_3_Stages_c2"
            , "Level_5_3_Stages_c3"
            , "Level_5_3_Stages_d"
            , "Level_5_3_Stages_d2"
            , "Level_5_3_Stages_d3"

            // Level_6
            , "Level_6_1_Mountains_a"
            , "Level_6_2_BreakingTheAtmosphere_a"       
            , "Level_5_4_CastleExit_a"
            , "Level_5_4_CastleExit_b"
            , "Level_5_4_CastleExit_c"
            
            // Level_7
            , "Level_7_1_YellowGrounds_a"
            , "Level_7_1_YellowGrounds_b"
            , "Level_7_1_YellowGrounds_c"
            , "Level_7_1_YellowGrounds_d"
            , "Level_7_1_YellowGrounds_e"
            , "Level_7_1_YellowGrounds_f"
            , "Level_7_1_YellowGrounds_g"
            , "Level_7_2_PlaygroundStronghold_a"
            , "Level_7_2_PlaygroundStronghold_b"
            , "Level_7_2_PlaygroundStronghold_c"
            , "Level_7_2_PlaygroundStronghold_d"
            , "Level_7_2_PlaygroundStronghold_e"
            , "Level_7_2_PlaygroundStronghold_f"
            , "Level_7_2_PlaygroundStronghold_g"
            , "Level_7_3_InsideTheMoon_a"
            , "Level_7_3_InsideTheMoon_a2"
            , "Level_7_3_InsideTheMoon_b"
            , "Level_7_3_InsideTheMoon_c"

            // DemoLevels
            ,"01_Demo_Cave_01"
            ,"02_Demo_Cave_02"
            ,"03_Demo_SittingRoom_01"
            ,"04_Demo_SittingRoom_02"
            ,"05_Demo_RoofTop_01"
            ,"06_Demo_Factory_01"
            ,"07_Demo_Factory_02"
            ,"08_Demo_Factory_03"
            ,"09_Demo_Catacombs_01"
            ,"10_Demo_Butler_01"

            // PAX Levels
            , "Level_0_5_Boss1KenCutscene"
        }
    };
}
