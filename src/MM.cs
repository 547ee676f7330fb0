/*
 * Central singleton that owns every game manager, grouped by base class: static managers live for
 * the whole run, stateful managers exist only while a game state is entered, and temp managers
 * only while a level is loaded. Managers are found by reflection, built with their parameterless
 * constructors and wired into MM's matching public fields. Level enters and leaves are queued and
 * run one at a time from InternalUpdate, finishing when the spawn manager reports spawn or despawn
 * completion. Game-state changes ride on a queued level leave, so they complete on a later update,
 * not on return. OnGUI runs registered GUI hooks in priority order and draws debug overlays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using UnityEngine;

public class MM
{
	#region GUI priorities

	/// <summary>
	/// Standard priority, executed after scene and before hud
	/// </summary>
	public const int GUI_PRIORITY_STANDARD = 0;
	
	/// <summary>
	/// Low priority for rendering the scene
	/// </summary>
	public const int GUI_PRIORITY_SCENE = -100;
	
	/// <summary>
	/// A high priority, higher than default, but below debug stuff
	/// </summary>
	public const int GUI_PRIORITY_HUD = 100;
	
	/// <summary>
	/// High priority for debug stuff
	/// </summary>
	public const int GUI_PRIORITY_DEBUG = 1000;

	#endregion
	
    /// <summary>
    /// Get assigns this before calling Initialize, so managers built during Initialize that read
    /// MM.Get receive this same instance instead of creating another.
    /// </summary>
    private static MM _instance = null;

    private PidTimer _timer;

    public const bool DebugOptionsEnabled = true;

    // MANAGERS !
    private List<System.Type> _staticManagerTypes;
    private List<System.Type> _statefulManagerTypes;
    private List<System.Type> _tempManagerTypes;

    /// <summary>
    /// Flat list of every live manager across all three categories, kept in step with the
    /// dictionaries by InstantiateTypes and RemoveTypes; InternalUpdate, GetManager and
    /// PrintManagerSizes walk it.
    /// </summary>
    private List<BaseManager> _managers = new List<BaseManager>();
    /// <summary>
    /// Registered GUI callbacks keyed by priority; only UpdateHooks changes it, so a hook that
    /// registers or frees hooks never alters this collection while OnGUI iterates it.
    /// </summary>
    private Multimap<int, CallbackWrapper> _guiHooks = new Multimap<int, CallbackWrapper>();

    /// <summary>
    /// Live managers per category keyed by concrete type; a non-empty stateful dictionary means a
    /// game state is active, and a non-empty temp dictionary means a level is loaded.
    /// </summary>
    private Dictionary<System.Type,StaticManager> _staticManagers = new Dictionary<System.Type, StaticManager>();
    private Dictionary<System.Type,StatefulManager> _statefulManagers = new Dictionary<System.Type, StatefulManager>();
    private Dictionary<System.Type,TempManager> _tempManagers = new Dictionary<System.Type, TempManager>();
	
	/// <summary>
	/// InstantiateTypes assigns each new manager to whichever public field has exactly its concrete
	/// type, and RemoveTypes sets it back to null, so these are null while their manager's category
	/// is not live.
	/// </summary>
	public GameState _gameState;
	public AudioManager _audioManager;
    public DialogManager _dialogManager;
	public PlayerManager _playerManager;
    public SavegameManager _savegameManager;
	public CameraManager _cameraManager;
	public LevelManager _levelManager;
	public GameManager _gameManager;
	public EnemyManager _enemyManager;
	public BehaveManager _behaveManager;
	public MenuManager _menuManager;
    public UserManager _userManager;
    public ControllerManager _controllerManager;
	public PrefabPoolManager _prefabPoolManager;
	public TrophyManager _trophyManager;
	public SpawnManager _spawnManager;
	public PresenceManager _presenceManager;
	public LeaderboardManager _leaderboardManager;
	public DebugManager _debugManager;
	
	public FadeManager _fade;

	public Steam _steamInterface;

	private FramerateIndicator _fpsCounter;

    public LoadingIndicator _loadingIndicator;

	// persistent states
	private bool _inChangingGameState;
	/// <summary>
	/// True from when InternalUpdate starts the head command of _queuedLevelChanges until that
	/// command's completion path clears it; while set, no other queued command starts and InLevel
	/// reports false.
	/// </summary>
	private bool _inChangingLevelState;
    private string _currentLevel = string.Empty;
	
    #region delegates
    public delegate void BasicDelegate();
    public delegate void StateDelegate(StateMetaData stateMetaData);
    public delegate void LevelDelegate(string levelName);

    /// <summary>
    /// Public delegate fields rather than events, so any caller can invoke or replace the whole
    /// list; each is checked for null before being raised.
    /// </summary>
    public StateDelegate OnStateEntered;
    public StateDelegate OnStateLeaving;
    public LevelDelegate OnLevelEntered;
    public LevelDelegate OnLevelLeaving;
    #endregion

    #region level change queue
    private struct LevelChangeCommand
    {
        public bool _enter;
        public string _level;
        public BasicDelegate _callback;
    }
    /// <summary>
    /// A started command stays at the head until its completion path dequeues it and runs its
    /// callback.
    /// </summary>
    private Queue<LevelChangeCommand> _queuedLevelChanges = new Queue<LevelChangeCommand>();
    #endregion

    #region extended callbacks
    /// <summary>
    /// Used to pass additional data to level change callback
    /// </summary>
    private class LevelChangeForwarding
    {
        public string _level;
        public BasicDelegate _callback;
		
        /// <summary>
        /// Callback of the leave that InternalUpdate queues when an enter arrives while a level is
        /// loaded; it queues the original enter again at the back, behind any commands already
        /// waiting.
        /// </summary>
        public void LeaveLevelComplete()
        {
            MM.Get.EnterLevel(_level, _callback);
        }
    }
    /// <summary>
    /// Used to pass additional data to enter game state callback
    /// </summary>
    private class EnterGameStateForward
    {
        public StateMetaData _meta;
        public Dictionary<System.Type, byte[]> _data;
        public BasicDelegate _callback;
        public delegate void LeaveLevelCompleteCallback(StateMetaData meta, Dictionary<System.Type, byte[]> data, BasicDelegate callback);
        public LeaveLevelCompleteCallback OnLeaveLevelComplete;
        /// <summary>
        /// Used as the LeaveGameState callback, so it fires only after the queued level leave and
        /// the stateful teardown, then hands the stored arguments on.
        /// </summary>
        public void LeftLevel()
        {
            if ( OnLeaveLevelComplete != null )
                OnLeaveLevelComplete(_meta, _data, _callback);
        }
    }
    /// <summary>
    /// Used to pass additional data to leave game state callback
    /// </summary>
    private class LeaveGameStateForward
    {
        public BasicDelegate _callback;
        public delegate void LeaveLevelCompleteCallback(BasicDelegate callback);
        public LeaveLevelCompleteCallback OnLeaveLevelComplete;
        public void LeftLevel()
        {
            if ( OnLeaveLevelComplete != null )
                OnLeaveLevelComplete(_callback);
        }
    }
    #endregion

    public static MM Get
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MM();
                _instance.Initialize();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Scans only the assembly declaring T and returns every concrete class deriving from T,
    /// directly or indirectly, in the order that assembly lists its types.
    /// </summary>
    private List<System.Type> GetSubclasses<T>() where T : BaseManager
    {
        List<System.Type> types = new List<System.Type>();
        foreach (var type in Assembly.GetAssembly(typeof(T)).GetTypes())
        {
            if (type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(T)))
                types.Add(type);
        }
        return types;
    }

    /// <summary>
    /// Rough reflection-based byte estimate for debugging, not the real heap size; each call starts
    /// its own visited set.
    /// </summary>
    private long EstimateObjectSize(object o)
    {
        return EstimateObjectSize(o, new HashSet<object>());
    }

    /// <summary>
    /// A reference already visited, a Unity object or null costs 4 bytes; primitives use their
    /// marshalled size, enums 4, strings length plus 1, arrays 8 plus their elements, anything else
    /// 4 (reference types only) plus its fields. Example: an object with an int field and a string
    /// field holding "abc" gives 4 + 4 + (3 + 1) = 12.
    /// </summary>
    private long EstimateObjectSize(object o, HashSet<object> countedObjects)
    {
        if (countedObjects.Contains(o) || o is UnityEngine.Object || o == null)
        {
            // we don't count objects references twice
            return sizeof(int);
        }

        // otherwise calculate the size
        if (o.GetType().IsPrimitive)
        {
            return Marshal.SizeOf(o.GetType());
        }
        else if (o.GetType().IsEnum)
        {
            return sizeof(int);
        }
        else if (o is string)
        {
            return ((string)o).Length + 1;
        }
        else if (o is Array)
        {
            // Arrays are not recorded in countedObjects, so an array reached through two fields is
            // summed both times.
            long size = sizeof(int) * 2;
            foreach (object element in (Array)o)
            {
                size += EstimateObjectSize(element, countedObjects);
            }
            return size;
        }
        else
        {
            // Recorded before its fields are walked, so a cycle back to this object costs 4 bytes
            // instead of recursing forever; the set uses each object's own Equals, so an equal
            // struct met again also counts 4.
            countedObjects.Add(o);
   
            long size = o.GetType().IsValueType ? 0 : sizeof(int);
            // DeclaredOnly limits this to fields declared on the runtime type itself; fields
            // inherited from base classes are not counted.
            foreach (FieldInfo fInfo in o.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance))
            {
                var fieldSize = EstimateObjectSize(fInfo.GetValue(o), countedObjects);
                size += fieldSize;
            }
            return size;
        }
    }

    /// <summary>
    /// Each manager is measured with its own visited set, so data shared between managers is
    /// counted once per manager, and the total can exceed what they really hold together.
    /// </summary>
    public void PrintManagerSizes()
    {
        string summary = "CURRENT MANAGER SIZE ESTIMATION:\n";
        summary += "********************************\n";
        long wholeSum = 0;
        foreach (var manager in _managers)
        {
            long size = EstimateObjectSize(manager);
            summary += manager.GetType() + " : " + size + " bytes\n";
            wholeSum += size;
        }

        summary += "*** total: " + (wholeSum/1024.0f) + " kb\n";
        // A fresh visited set here means MM's figure includes the managers again through its own
        // fields, list and dictionaries.
        summary += "*** MM: " + (EstimateObjectSize(this)/1024.0f) + " kb\n";
        summary += "********************************\n";
        Debug.Log(summary);
    }

    /// <summary>
    /// Clears objects, creates one instance per type, records it in objects and _managers, and
    /// assigns it to every public MM field whose declared type equals that type exactly, so a field
    /// typed as a base class is not filled. _managers is not cleared, so the previous set of that
    /// category has to be removed with RemoveTypes first.
    /// </summary>
    private void InstantiateTypes<T>(ref Dictionary<System.Type,T> objects, List<System.Type> types) where T : BaseManager
    {
        objects.Clear();
        foreach (var type in types)
        {
            // CreateInstance throws for a type without a public parameterless constructor, ending
            // the loop with the earlier instances already registered.
            object instance = System.Activator.CreateInstance(type);
            objects.Add(type, (T)instance);
            _managers.Add((BaseManager)instance);
			
            // connect with MM
            foreach ( var mmField in typeof(MM).GetFields() )
            {
                if ( mmField.FieldType.Equals(type) )
                    mmField.SetValue(this, instance); // set property in this (MM) instance
            }
        }
    }

    /// <summary>
    /// Takes each instance out of _managers and nulls every public MM field of exactly its type,
    /// then empties the dictionary; the shown callers run OnDestroy on the managers before this.
    /// </summary>
    private void RemoveTypes<T>(ref Dictionary<System.Type,T> objects) where T : BaseManager
    {
        foreach ( var objectInstance in objects.Values )
        {
            _managers.Remove(objectInstance);
			
            // disconnect from MM
            foreach ( var mmField in typeof(MM).GetFields() )
            {
                // This compares a field's Type to the manager instance's type.
                if ( mmField.FieldType.Equals(objectInstance.GetType()) )
                    mmField.SetValue(this, null);
            }
        }
		
        objects.Clear();
    }

	// delete everything in MM and MMObject, resetting the state
	public void ResetGame()
	{
		ResetGame(null);	
	}
	
	/// <summary>
	/// Localize.Destroy runs at once, but the rest goes through the queued leave and continues in
	/// ResetGameLeftGame on a later InternalUpdate.
	/// </summary>
	public void ResetGame(BasicDelegate callback)
	{
		Localize.Destroy();
		LeaveGameStateForward fwd = new LeaveGameStateForward();
		fwd._callback = callback;
		fwd.OnLeaveLevelComplete += ResetGameLeftGame; // after left level this game continues in the event below
		LeaveGameState(fwd.LeftLevel);
	}
	
	/// <summary>
	/// Runs after the level and the stateful managers are gone; static managers are reset in place,
	/// not recreated.
	/// </summary>
	private void ResetGameLeftGame(BasicDelegate callback)
	{
		foreach ( var staticManager in _staticManagers.Values )
		{
			staticManager.Reset();
		}
	GameManager.SetHardUnlock(false);

		// apply pc settings from savegame if restored previously, see internalUpdate()
		if ( Platform.IsPc() )
		{
			_savegameManager.RestoreSettings();	
		}
		
		// forget all queued level changes
		_queuedLevelChanges.Clear();

        // The leave command was already dequeued by its completion path before this chain ran, so
        // the clear above drops only commands queued behind it; the callback may then queue new
        // ones.
        if (callback != null)
        {
            callback();
        }
    }

    public bool InGameState()
    {
        return _statefulManagers.Count > 0;
    }

    /// <summary>
    /// Linear search by exact runtime type across all categories; a subclass does not match, and
    /// null is returned when nothing matches.
    /// </summary>
    public BaseManager GetManager(System.Type t)
    {
        foreach (var manager in _managers)
        {
            if (manager.GetType() == t)
                return manager;
        }
        return null;
    }
	
    /// <summary>
    /// Leaves any current level and game state through the level queue, then
    /// EnterGameStateLeftGameState builds the new stateful managers; the callback runs only after
    /// that, on a later InternalUpdate.
    /// </summary>
    public void EnterGameState(StateMetaData meta, Dictionary<System.Type, byte[]> data, BasicDelegate callback)
    {
        // wait for level changes to finish
        EnterGameStateForward fwd = new EnterGameStateForward();
        fwd._meta = meta;
        fwd._data = data;
        fwd._callback = callback;
        fwd.OnLeaveLevelComplete += EnterGameStateLeftGameState;
		LeaveGameState(fwd.LeftLevel); // after left level this game continues in the event below
    }

    public void EnterGameState(StateMetaData meta, Dictionary<System.Type, byte[]> data)
    {
        EnterGameState(meta, data, null);
    }

    /// <summary>
    /// Creates fresh stateful managers and initializes each with the byte array stored under its
    /// type in data; managers without an entry, or all of them when data is null, receive null.
    /// </summary>
    private void EnterGameStateLeftGameState(StateMetaData meta, Dictionary<System.Type, byte[]> data, BasicDelegate callback)
    {
        _inChangingGameState = true;
        InstantiateTypes<StatefulManager>(ref _statefulManagers, _statefulManagerTypes);

        // initialize from data
        foreach (var managerInstance in _statefulManagers)
        {
            if ( data != null && data.ContainsKey(managerInstance.Key) )
            {
                managerInstance.Value.Initialize(meta, data[managerInstance.Key]);
            }
            else
            {
                managerInstance.Value.Initialize(meta, null);
            }
        }

        // notify 
        if (OnStateEntered != null)
            OnStateEntered(meta);

        _inChangingGameState = false;
        
        // forward callbacks
        if ( callback != null )
        {
            callback();
        }
    }
	
	/// <summary>
	/// saves the current game state, but does not close the state. load current level from data
	/// </summary>
    public bool SaveGameState(out StateMetaData meta, out Dictionary<System.Type, byte[]> data)
    {
        // Without a game state or a GameManager there is nothing to save: false is returned with a
        // default meta and null data.
        if (_statefulManagers.Count == 0 || _gameManager == null)
        {
            meta = new StateMetaData();
            data = null;
            return false;
        }

        // make sure we don't look at save state while changes are happening
        _inChangingGameState = true;

        // save meta data
        meta = _gameManager.GetMetaData();

        // Keyed by each manager's concrete type, the same key EnterGameStateLeftGameState looks up
        // when restoring.
        data = new Dictionary<System.Type, byte[]>();

        // save data
        foreach (var managerInstance in _statefulManagers)
        {
            byte[] byteData = managerInstance.Value.SaveState();
            // A manager returning null or an empty array gets no entry, so on restore it is
            // initialized with null.
            if (byteData != null && byteData.Length > 0)
            {
                data.Add(managerInstance.Key, byteData);
            }
        }

        // enable change of gamestate
        _inChangingGameState = false;

        return true;
    }

    public void LeaveGameState()
    {
        LeaveGameState(null);
    }

    /// <summary>
    /// Only queues a level leave; the stateful managers are torn down when a later InternalUpdate
    /// finishes that leave.
    /// </summary>
    public void LeaveGameState(BasicDelegate callback)
    {
        LeaveGameStateForward fwd = new LeaveGameStateForward();
        fwd._callback = callback;
        fwd.OnLeaveLevelComplete += LeaveGameStateLeftLevel;
        LeaveLevel(fwd.LeftLevel);
    }

    /// <summary>
    /// Raises OnStateLeaving while the stateful managers still exist, destroys and unregisters
    /// them, then runs the callback; the callback also runs when there is no game state, so chained
    /// work such as EnterGameState or ResetGame still proceeds.
    /// </summary>
    private void LeaveGameStateLeftLevel(BasicDelegate callback)
    {
        if (_statefulManagers.Count == 0 || _gameManager == null)
        {
			// callback anyway, maybe called by ExitToMenu to cleanup...
			if ( callback != null )
			{
				callback();
			}
            return;
        }

        _inChangingGameState = true;

        // notify 
        if (OnStateLeaving != null)
            OnStateLeaving( _gameManager.GetMetaData() );

        // Every OnDestroy runs before any manager is unregistered, so they can still reach each
        // other through MM's fields during teardown.
        foreach (var managerInstance in _statefulManagers.Values)
        {
            managerInstance.OnDestroy();
        }

        RemoveTypes<StatefulManager>(ref _statefulManagers);

        _inChangingGameState = false;

        // forward callbacks
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// False throughout a level change, including both the unload of the old level and the load of
    /// the next.
    /// </summary>
    public bool InLevel()
    {
        return _tempManagers.Count > 0 && !_inChangingLevelState;
    }

    /// <summary>
    /// queue enter of level
    /// </summary>
    public void EnterLevel(string level, BasicDelegate callback)
    {
        // Only queues the request; InternalUpdate starts it once earlier commands finish, and
        // throws if no game state exists by then.
        LevelChangeCommand cmd;
        cmd._enter = true;
        cmd._level = level;
        cmd._callback = callback;
        _queuedLevelChanges.Enqueue(cmd);
    }

    /// <summary>
    /// queue leave of level
    /// </summary>
    public void LeaveLevel(BasicDelegate callback)
    {
        // Only queues the request; if no level is loaded when it reaches the head, its callback
        // runs within that InternalUpdate.
        LevelChangeCommand cmd;
        cmd._enter = false;
        cmd._level = string.Empty;
        cmd._callback = callback;
        _queuedLevelChanges.Enqueue(cmd);
    }

    /// <summary>
    /// Completes an enter: subscribed in InternalUpdate and unsubscribed here, so later spawn
    /// completions do not call it again; the enter is still the queue head, so its callback is
    /// taken from there.
    /// </summary>
    private void NotifySpawnManagerReady()
    {
        // remove event from spawnmanager
        _spawnManager.OnSpawnComplete -= NotifySpawnManagerReady;

        // notify audiomanager to switch sounds
        _audioManager.OnLoad();

        // send event
        if (OnLevelEntered != null)
            OnLevelEntered(_currentLevel);

        // forward callback
		BasicDelegate del = _queuedLevelChanges.Dequeue()._callback;
        if (del != null )
        {
            del();
        }

        // Cleared after the callback; until then InLevel stays false and no other queued command
        // can start.
        _inChangingLevelState = false;
    }

    /// <summary>
    /// Completes a leave, subscribed to OnDespawnComplete in InternalUpdate: destroys and
    /// unregisters the temp managers, then dequeues the leave command at the head and runs its
    /// callback.
    /// </summary>
    public void NotifySpawnManagerDespawned()
    {
        foreach (var managerInstance in _tempManagers.Values)
        {
            managerInstance.OnDestroy();
        }

        RemoveTypes<TempManager>(ref _tempManagers);
		
        // forward callback
        BasicDelegate del = _queuedLevelChanges.Dequeue()._callback;
		if ( del != null )
		{
			del();
		}
		
        _inChangingLevelState = false;
    }
	
    /// <summary>
    /// _savegameManager is read right after the static managers are created, so it must be filled
    /// by that instantiation.
    /// </summary>
    public void Initialize()
    {
		_instance = this;
	
        _tempManagerTypes = GetSubclasses<TempManager>();
        _staticManagerTypes = GetSubclasses<StaticManager>();
        _statefulManagerTypes = GetSubclasses<StatefulManager>();

        _timer = new PidTimer();
		_timer.SetStartupValues();

        _steamInterface = new Steam();
		
        // All static managers are constructed before any Initialize runs, so initialization can
        // reach other static managers through MM's fields.
        InstantiateTypes<StaticManager>(ref _staticManagers, _staticManagerTypes);

        foreach (var type in _staticManagers)
        {
            type.Value.Initialize();
        }

        Screen.showCursor = false;

		// apply pc settings from savegame if restored previously, see internalUpdate()
		if ( Platform.IsPc() )
		{
			_savegameManager.RestoreSettings();	
		}
	
        // debug stuff
        _debugObjectCounts = new int[8];
        _debugObjectsTimer = 0;
    }

    public void Start()
    {

    }

    #region hook codes
    /// <summary>
    /// A fresh wrapper per registration makes each one its own entry, so a delegate registered
    /// twice runs twice and needs two FreeGUIHook calls.
    /// </summary>
    private class CallbackWrapper
    {
        public BasicDelegate _delegate;
        public CallbackWrapper(BasicDelegate del)
        {
            _delegate = del;
        }
    }

    private struct HookChange
    {
        public int _priority;
        public CallbackWrapper _callback;

        public HookChange(int prio, CallbackWrapper callback)
        {
            _priority = prio;
            _callback = callback;
        }
    }

    /// <summary>
    /// Pending changes, so hooks can be registered or freed while OnGUI is iterating _guiHooks.
    /// </summary>
    private List<HookChange> _addHooks = new List<HookChange>();
    private List<HookChange> _removeHooks = new List<HookChange>();
    #endregion

    /// <summary>
    /// Adds a new GUI callback that is executed in OnGUI
    /// </summary>
    public void RegisterGUIHook( int priority, BasicDelegate callback )
    {
        // each update put the hooks from these arrays into the _guiHooks dictionary so it can be iterated fast (not while iterating it)
        _addHooks.Add( new HookChange(priority, new CallbackWrapper(callback)) );
    }

    /// <summary>
    /// Removes a GUI callback
    /// </summary>
    public void FreeGUIHook( BasicDelegate callback )
    {
        // Searches only hooks already applied, so one still waiting in _addHooks is not found and
        // the error is logged; freeing twice before the next UpdateHooks schedules the same
        // wrapper twice.
        foreach ( var pri in _guiHooks.Keys )
        {
            foreach ( var hook in _guiHooks[pri] )
            {
                if ( hook._delegate == callback )
                {
                    _removeHooks.Add( new HookChange(pri,hook) );
                    return;
                }
            }
        }
        Debug.LogError("Could not remove hook: " + callback + " at call");
    }

    /// <summary>
    /// Runs at the start of each repaint before any hook is called, so changes made by hooks take
    /// effect on the next repaint.
    /// </summary>
    private void UpdateHooks()
    {
        foreach ( HookChange hook in _addHooks )
        {
            _guiHooks.Add( hook._priority, hook._callback );
        }
        foreach ( HookChange hook in _removeHooks )
        {
            _guiHooks.Remove( hook._priority, hook._callback );
        }
        _addHooks.Clear();
        _removeHooks.Clear();
    }

    /// <summary>
    /// NaN marks that InternalUpdate has not run yet; the first call then sees a real delta of 0.
    /// </summary>
    private float _lastTime = float.NaN;

    /// <summary>
    /// The time and deltaTime arguments are unused; managers get unscaled real time measured here,
    /// so Time.timeScale does not affect them. At most one queued level command is started per
    /// call.
    /// </summary>
    public void InternalUpdate(float time, float deltaTime)
    {
        if ( float.IsNaN(_lastTime) )
            _lastTime = Time.realtimeSinceStartup;

        float realTime = Time.realtimeSinceStartup;
        float realDelta = realTime - _lastTime;
        _lastTime = realTime;
		
        // update all managers, make a copy of _managers in case they spawn or destroy objects (which spawn/destroy a manager)
        BaseManager[] managers = _managers.ToArray();
        foreach (BaseManager manager in managers )
        {
            manager.InternalUpdate(realTime, realDelta);
        }

        if (_queuedLevelChanges.Count > 0 && !_inChangingLevelState)
        {
            _inChangingLevelState = true;

            // Peek rather than Dequeue, because NotifySpawnManagerReady and
            // NotifySpawnManagerDespawned take the callback from the head.
            LevelChangeCommand cmd = _queuedLevelChanges.Peek();
            if ( cmd._enter )
            {
                // entering a level is only allowed during a game
                if ( _statefulManagers.Count == 0 )
                {
                    throw new Exception("Tried to enter level without a game state!");
                }

                // we're already in a level, forward the enter level command 
                if ( _tempManagers.Count > 0 )
                {
                    // Example: with level A loaded, queue [enter B] becomes [leave]; once A is
                    // unloaded the leave's callback queues [enter B], which then loads B with the
                    // original callback.
                    LevelChangeForwarding fwd = new LevelChangeForwarding();
                    fwd._level = cmd._level;
                    fwd._callback = cmd._callback;
					LeaveLevel(fwd.LeaveLevelComplete); // after left level execute this entering level coroutine
					_queuedLevelChanges.Dequeue();
					_inChangingLevelState = false;
                }
                else
                {
                    // Set before the temp managers initialize, so OnLevelEntered later reports
                    // this name.
                    _currentLevel = cmd._level;

                    // temp managers are user created here
                    InstantiateTypes<TempManager>(ref _tempManagers, _tempManagerTypes);

                    foreach (var managerInstance in _tempManagers)
                    {
                        managerInstance.Value.Initialize(cmd._level);
                    }
                    
                    // Loading finishes later: the command stays queued and _inChangingLevelState
                    // stays true until OnSpawnComplete fires, so _spawnManager must be set at this
                    // point.
                    _spawnManager.OnSpawnComplete += NotifySpawnManagerReady;
                }
            }
            else
            {
                // already not in level, just forward callback
                if ( _tempManagers.Count == 0 )
                {
                    // Nothing to unload, so this leave completes within the same call.
                    BasicDelegate del = _queuedLevelChanges.Dequeue()._callback;
                    if ( del != null )
                    {
                        del();
                    }
					
                    _inChangingLevelState = false;
                }
                else
                {
                    // Subscribed before OnLevelLeaving is raised, so a despawn that completes
                    // during that notification is still caught.
                    Get._spawnManager.OnDespawnComplete += NotifySpawnManagerDespawned;
					
                    // notify 
                    if ( OnLevelLeaving != null )
                        OnLevelLeaving(_currentLevel);
                }
            }
        }
    }

    public void LateUpdate()
    {
        _timer.LateUpdate();
    }

    /// <summary>
    /// Unity calls OnGUI for several event types each frame; hooks and overlays here run only for
    /// Repaint.
    /// </summary>
    public void OnGUI()
    {
        if (Event.current.type != EventType.Repaint)
            return;

        // update gui scale calculation
        PidGUI.UpdateHUDScaling();

        UpdateHooks();

        // call _guiHook delegates sorted by keys from lowest to highest
        // note: all delegates must complete before we throw any exception
        Exception exception = null;
        // When several hooks throw, only the last caught exception is rethrown below.
        foreach (int pri in _guiHooks.Keys)
        {
            foreach (CallbackWrapper callback in _guiHooks[pri])
            {
                if ( callback != null && callback._delegate != null )
                    try
                    {
                        callback._delegate();
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
            }
        }
        if (exception != null)
            throw exception;

        // Reuses a FramerateIndicator already in the scene or creates one; the cached reference
        // means this search runs only while it is null.
        if ( EditorInterface.Get._showFPS && _fpsCounter == null )
        {
            _fpsCounter = UnityEngine.Object.FindObjectOfType(typeof(FramerateIndicator)) as FramerateIndicator;
            if ( _fpsCounter == null )
            {
                GameObject fps = new GameObject("Framerate Indicator");
                _fpsCounter = fps.AddComponent<FramerateIndicator>();
            }
        }

        if (EditorInterface.Get._showObjectCount)
        {
            // The timer advances ten times _pausedDeltaTime and wraps at 1, split into eight
            // slices of 0.125, one per count. Count i refreshes on each repaint whose step starts
            // at or below (i+1)/8 and ends above i/8. Example: a step from 0.10 to 0.30 refreshes
            // counts 0, 1 and 2; from 0.30 to 0.31 only count 2.
            const float delta = 10.0f;
            const float max = 1.0f; // max number of operations
            float old = _debugObjectsTimer;

            _debugObjectsTimer += PidTimer._pausedDeltaTime * delta;

            if ( old <= max*1.0f/8.0f && _debugObjectsTimer > 0.0f )
                _debugObjectCounts[0] = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object)).Length;
            if ( old <= max*2.0f/8.0f && _debugObjectsTimer > max*1.0f/8.0f )
                _debugObjectCounts[1] = Resources.FindObjectsOfTypeAll(typeof(Texture)).Length;
            if ( old <= max*3.0f/8.0f && _debugObjectsTimer > max*2.0f/8.0f )
                _debugObjectCounts[2] = Resources.FindObjectsOfTypeAll(typeof(AudioClip)).Length;
            if ( old <= max*4.0f/8.0f && _debugObjectsTimer > max*3.0f/8.0f )
                _debugObjectCounts[3] = Resources.FindObjectsOfTypeAll(typeof(Mesh)).Length;
            if ( old <= max*5.0f/8.0f && _debugObjectsTimer > max*4.0f/8.0f )
                _debugObjectCounts[4] = Resources.FindObjectsOfTypeAll(typeof(Material)).Length;
            if ( old <= max*6.0f/8.0f && _debugObjectsTimer > max*5.0f/8.0f )
                _debugObjectCounts[5] = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Length;
            if ( old <= max*7.0f/8.0f && _debugObjectsTimer > max*6.0f/8.0f )
                _debugObjectCounts[6] = Resources.FindObjectsOfTypeAll(typeof(Component)).Length;
            if ( old <= max*8.0f/8.0f && _debugObjectsTimer > max*7.0f/8.0f )
                _debugObjectCounts[7] = Resources.FindObjectsOfTypeAll(typeof(Renderer)).Length;
            // Subtracting keeps the overshoot, so the next cycle starts where this step ended.
            if ( _debugObjectsTimer > max*8.0f/8.0f )
                _debugObjectsTimer -= max*1.0f;      

            string debug = string.Empty;
            debug += "All " + _debugObjectCounts[0] + "\n";
            debug += "Textures " + _debugObjectCounts[1] + "\n";
            debug += "AudioClips " + _debugObjectCounts[2] + "\n";
            debug += "Meshes " + _debugObjectCounts[3] + "\n";
            debug += "Materials " + _debugObjectCounts[4] + "\n";
            debug += "GameObjects " + _debugObjectCounts[5] + "\n";
            debug += "Components " + _debugObjectCounts[6] + "\n";
            debug += "Renderers " + _debugObjectCounts[7] + "\n";
            // GC.GetTotalMemory(false) returns "the size in bytes of the estimated number of bytes currently allocated on the garbage-collected heap "
            debug += "GCMemoryUsed " + string.Format("{0:F2} MB", System.GC.GetTotalMemory(false) / (1024.0*1024.0)) + "\n";

            PidGUI.Label(new Rect(10, 200, 500, 200), debug);
        }

        // draw letter box at the end, so everything else is overdrawn if needed
        // (e.g. after vhs) but before slideout color and displayloading, which is drawn over letterbox
        PidGUI.DrawLetterBox(Color.black);
        
        // dim whole ui to simulate interactivity loss 
        // note: when fade would be overdrawn this would need to be moved!
        if ( Platform.IsPs3() && _userManager.InTransparentUI && !InGameState() )
        {
            PidGUI.DrawRect( PidGUI.ScreenArea, PidGUI.UIDimColor );
        }
    }

    /// <summary>
    /// Only static managers are told about focus changes.
    /// </summary>
    public void OnApplicationFocus(bool focus)
    {
        foreach (var staticManager in _staticManagers.Values)
        {
            staticManager.OnApplicationFocus(focus);
        }
    }

    /// <summary>
    /// Only queues a level leave; the rest of shutdown runs in CleanUpLeftLevel once InternalUpdate
    /// processes it.
    /// </summary>
    public void CleanUp()
    {
        LeaveLevel(CleanUpLeftLevel);
    }

    private void CleanUpLeftLevel()
    {
        if (_statefulManagers.Count > 0)
        {
            // LeaveGameState only queues another leave, so the stateful managers are torn down on
            // a later InternalUpdate, after the static managers below are already destroyed and
            // removed.
            LeaveGameState();
        }

        foreach (var managerInstance in _staticManagers.Values)
        {
            managerInstance.OnDestroy();
        }

        RemoveTypes<StaticManager>(ref _staticManagers);
    }

    #region debug variables
    /// <summary>
    /// Eight counts in the order Object, Texture, AudioClip, Mesh, Material, GameObject, Component,
    /// Renderer, refreshed slice by slice in OnGUI.
    /// </summary>
    private int[] _debugObjectCounts;
    private float _debugObjectsTimer;

    #endregion
}
