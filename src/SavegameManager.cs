/*
 * Keeps in-memory game states, encodes them into a binary save format with optional LZMA
 * compression, and moves them to and from three disk slots through a queue that InternalUpdate
 * drains one operation at a time. Public calls check the slot and the user, then either answer at
 * once through their callback or enqueue a DiskOperation. InternalUpdate peeks at the head of the
 * queue, runs the matching Platform method, invokes the callback and dequeues only when that
 * method reports completion. _storedStates holds decoded states by StateId, _currentSlot picks
 * where SaveGameStateToDisk writes, and _criticalOperationPending blocks new games and loads while
 * a load is queued. Settings such as volume, resolution, key mappings and Steam trophy flags are
 * kept separately through PidPlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SevenZip;
using SevenZip.Compression.LZMA;

public class SavegameManager: StaticManager
{
	/// <summary>
	/// The int slot passed to these callbacks is the Slot value cast to int, so SaveGameStateToDisk
	/// can report -1 or -2 for the memory-only and debug slots.
	/// </summary>
	public delegate void OnGameLoaded(LoadResult result, StateId id, int slot);
	public delegate void OnGameSaved(SaveResult result, int slot);
	public delegate void OnGameMetaDataRetrieved(LoadResult result, StateMetaData meta, int slot);
	public delegate void OnGameDeleted(bool result, int slot);
	public delegate void OnStorageDeviceChanged();

	/// <summary>
	/// LOAD_BUSY and LOAD_USER_NOT_LOGGED_IN are reported synchronously by the calling method;
	/// not-found, corrupt and failed results come from the queued operation inside InternalUpdate.
	/// </summary>
	public enum LoadResult
	{
		LOAD_SUCCESS,
		LOAD_FILE_NOT_FOUND,
		LOAD_FILE_CORRUPT,
		LOAD_USER_NOT_LOGGED_IN,
		LOAD_BUSY,
		LOAD_FAILED,
		LOAD_ACCESS_DENIED,
	}

	/// <summary>
	/// SAVE_USER_NOT_LOGGED_IN, SAVE_BUSY and encoding failures (SAVE_FAILED) are reported
	/// synchronously; SAVE_COULD_NOT_CREATE and SAVE_WRITE_ERROR come from PlatformSaveGame during
	/// InternalUpdate.
	/// </summary>
	public enum SaveResult
	{
		SAVE_SUCCESS,
		SAVE_COULD_NOT_CREATE,

		SAVE_WRITE_ERROR,
		SAVE_USER_NOT_LOGGED_IN,
		SAVE_BUSY,
		SAVE_NO_SPACE,
		SAVE_FAILED,
	}


	/// <summary>
	/// Keys of _storedStates; disk loads always decode into DEFAULT, while SaveGameStateToDisk
	/// writes whichever id it is given into the current slot.
	/// </summary>
	public enum StateId
	{
		TEMPORARY,
		DEFAULT,
	}

	// should never get this big
	private const int TOTAL_SAVE_FILE_SIZE_IN_BYTES = 1024 * 1024 + 512;

	/// <summary>
	/// Numeric values match the public int slots: 0..2 name files on disk, SLOT_NONE (-1) keeps a
	/// game only in memory, and SLOT_DEBUG (-2) accepts saves without writing; GetSaveFileName
	/// throws for both negative values.
	/// </summary>
	private enum Slot
	{
		SLOT_DEBUG = -2,
		SLOT_NONE = -1,
		SLOT_1 = 0,
		SLOT_2 = 1,
		SLOT_3 = 2,
	}

	/// <summary>
	/// Written as an int into every save file right after the metadata, so existing members must
	/// keep their numbers for older saves to decode.
	/// </summary>
	private enum Compression
	{
		UNCOMPRESSED = 0,
		LZMA = 1,
	}

	/// <summary>
	/// A state as held in memory: metadata plus one opaque blob per Type, in the form
	/// SerializeManagerData writes and DeserializeManagerData returns.
	/// </summary>
	private struct DecodedSavegame
	{
		public StateMetaData				_metaData;
		public Dictionary<Type, byte[]>		_managerData;
	}

	private enum DiskOperationType
	{
		SAVE,
		LOAD,
		READ_META,
		DELETE,
	}

	/// <summary>
	/// One queued request. _callback holds the delegate type that matches _type and is cast back
	/// with as in InternalUpdate; _data carries the already-encoded bytes for SAVE and receives the
	/// file contents for LOAD.
	/// </summary>
	private struct DiskOperation
	{
		public DiskOperationType		_type;
		public Slot						_slot;
		public byte[]					_data;
		public StateMetaData			_metaData;
		public System.Object			_callback;
	}

	public OnStorageDeviceChanged OnNewStorageDevice;

	#region Platform specific functionality
	/// <summary>
	/// Relative folder for non-Steam saves; RestoreSettings creates it on PC.
	/// </summary>
	private static readonly string SAVE_DIRECTORY = "Saves/";
	#endregion

	/// <summary>
	/// Set only when a load is queued, and cleared when that load completes or on Reset; while it
	/// is set, StartNewGameState and LoadGameFromDisk answer BUSY. Saves, deletes and metadata
	/// reads do not check it.
	/// </summary>
	private bool _criticalOperationPending = false;
	/// <summary>
	/// Target slot for SaveGameStateToDisk; set by StartNewGameState, LoadGameFromDisk and the
	/// debug and challenge starts.
	/// </summary>
	private Slot _currentSlot;
	private Dictionary<StateId, DecodedSavegame> _storedStates = new Dictionary<StateId, DecodedSavegame>();
	/// <summary>
	/// FIFO of disk work; only the head is processed in each InternalUpdate, so operations complete
	/// in the order they were requested.
	/// </summary>
	private Queue<DiskOperation> _pendingOperations = new Queue<DiskOperation>();

	#region Platform independent savegame manager API
	public override void Initialize()
	{
		_currentSlot = Slot.SLOT_NONE;

		// On consoles RestoreSettings runs only from OnPlayerStatusChange, so it depends on this
		// subscription.
		MM.Get._userManager.OnUserStatusUpdate += OnPlayerStatusChange;
		
		PlatformInitialize();
	}
	
	/// <summary>
	/// Only user 0 reaching LoggedIn triggers a restore, and only on Xbox 360 or PS3.
	/// </summary>
	private void OnPlayerStatusChange(int user, UserManager.LoginProgress progress)
    {
		if (user == 0 && progress == UserManager.LoginProgress.LoggedIn)
		{
			if (Platform.IsXbox360() ||  Platform.IsPs3())
			{
				// Xbox users are only known after log-in so we restore after that has happend
 		   		RestoreSettings();
			}
		}
    }
	public override void OnDestroy()
	{
	}
	
	private static readonly string MUSIC_KEY 		= "MUSIC";
	private static readonly string SOUND_KEY 		= "SOUND";
	private static readonly string VIBRATE_KEY 		= "VIBRATE";
	private static readonly string XRES_KEY 		= "XRES";
	private static readonly string YRES_KEY 		= "YRES";
	private static readonly string FULLSCREEN_KEY 	= "FULLSCREEN";
	private static readonly string QUALITY_KEY 		= "QUALITY";
	private static readonly string[] PLAYER_KEY		= new string[] {"PLAYER_1_", "PLAYER_2_" };
	private static readonly string STEAMID_KEY 		= "STEAMID";

	private static readonly string THROPHYUNLOCKED_KEY 		= "TROPHYSTATEUNLOCKED_";
	private static readonly string THROPHYSYNCED_KEY 		= "TROPHYSTATESYNCED_";

	/// <summary>
	/// Writes under fixed keys, e.g. PLAYER_1_VIBRATE for player 0, or PLAYER_2_ followed by an
	/// input event name for each mapping. RestoreSettings reads the same keys back, so renaming a
	/// key orphans the values already stored.
	/// </summary>
	public void SaveSettings()
	{
		if (Platform.IsXbox360())
		{
			for (int player = 0; player < 2; player++)
			{
				PidPlayerPrefs.Get.SetInt(PLAYER_KEY[player] + VIBRATE_KEY, MM.Get._controllerManager.GetVibrationEnabled(player) ? 1 : 0);
			}
		}

		PidPlayerPrefs.Get.SetFloat(MUSIC_KEY, MM.Get._audioManager.MusicVolume);
		PidPlayerPrefs.Get.SetFloat(SOUND_KEY, MM.Get._audioManager.SoundVolume);
		
		if (Platform.IsPc())
		{
			PidPlayerPrefs.Get.SetInt(FULLSCREEN_KEY, UnityEngine.Screen.fullScreen ? 1 : 0);
			PidPlayerPrefs.Get.SetInt(XRES_KEY, UnityEngine.Screen.width);
			PidPlayerPrefs.Get.SetInt(YRES_KEY, UnityEngine.Screen.height);
			PidPlayerPrefs.Get.SetInt(QUALITY_KEY, UnityEngine.QualitySettings.GetQualityLevel());

			// Stored as the enum's integer and cast back to UnityEngine.SystemLanguage in
			// RestoreSettings.
			PidPlayerPrefs.Get.SetInt("LANGUAGE", (int)Localize.language);
			
			for(int player=0; player<2; player++)
			{
				CustomController c = MM.Get._controllerManager.GetCustomController(player);
				foreach(InputLayout.InputEvent e in Enum.GetValues(typeof(InputLayout.InputEvent)))
				{
					// Each mapping is stored in its ToString form, which RestoreSettings parses
					// with KeyAxisMapping.ParseString.
					PidPlayerPrefs.Get.SetString(PLAYER_KEY[player]+e.ToString(), c.GetMapping(e).ToString());
				}
			}
			
			if(Platform.IsSteam)
			{
				// The user id is stored so that RestoreSettings can ignore trophy flags written
				// under another Steam account.
				PidPlayerPrefs.Get.SetString(STEAMID_KEY, Convert.ToString(Steam.SteamUserIDStatic()));

				// Trophy keys append the numeric id, e.g. TROPHYSTATEUNLOCKED_3, and store each
				// flag as 0 or 1.
				foreach(TrophyManager.TrophyId e in Enum.GetValues(typeof(TrophyManager.TrophyId)))
				{
					PidPlayerPrefs.Get.SetInt(THROPHYUNLOCKED_KEY+(int)e , Convert.ToInt32(MM.Get._trophyManager.GetThrophyBackend(e)._unlocked));
					PidPlayerPrefs.Get.SetInt(THROPHYSYNCED_KEY+(int)e , Convert.ToInt32(MM.Get._trophyManager.GetThrophyBackend(e)._sync));
				}
			}
		}
		
		PidPlayerPrefs.Get.Save();
	}

	/// <summary>
	/// Reads back what SaveSettings wrote and falls back where a key is missing: full music and
	/// sound volume, vibration on, screen values taken from Unity, and quality level 2.
	/// </summary>
	public void RestoreSettings ()
	{
		
		if (PidPlayerPrefs.Get.HasKeyFloat(MUSIC_KEY))
		{
			MM.Get._audioManager.MusicVolume = PidPlayerPrefs.Get.GetFloat(MUSIC_KEY);
		}
		else
		{
			MM.Get._audioManager.MusicVolume = 1f;
		}
		
		if (PidPlayerPrefs.Get.HasKeyFloat(SOUND_KEY))
		{
			MM.Get._audioManager.SoundVolume = PidPlayerPrefs.Get.GetFloat(SOUND_KEY);
		}
		else
		{
			MM.Get._audioManager.SoundVolume = 1f;
		}
		
		
		if (Platform.IsXbox360())
		{
			for (int player = 0; player < 2; player++)
			{
				if (PidPlayerPrefs.Get.HasKeyInt(PLAYER_KEY[player] + VIBRATE_KEY))
				{
					MM.Get._controllerManager.SetVibrationEnabled(player, PidPlayerPrefs.Get.GetInt(PLAYER_KEY[player] + VIBRATE_KEY) == 0 ? false : true);
				}
				else
				{
					MM.Get._controllerManager.SetVibrationEnabled(player, true);
				}
			}
		}

		if (Platform.IsPc())
		{
			if (!Directory.Exists(SAVE_DIRECTORY))
			{
				Directory.CreateDirectory(SAVE_DIRECTORY);
			}
			
			// Stored resolution and fullscreen values override these starting values key by key,
			// and SetResolution runs only when the result differs from the current screen.
			int xRes = UnityEngine.Screen.width;
			int yRes = UnityEngine.Screen.height;
			bool fullscreen = false;
			
			if (!UnityEngine.Screen.fullScreen)
			{
				xRes = UnityEngine.Screen.currentResolution.width;
				yRes = UnityEngine.Screen.currentResolution.height;
				fullscreen = true;
			}
			if (PidPlayerPrefs.Get.HasKeyInt(XRES_KEY))
			{
				xRes = PidPlayerPrefs.Get.GetInt(XRES_KEY);
			}
			if (PidPlayerPrefs.Get.HasKeyInt(YRES_KEY))
			{
				yRes = PidPlayerPrefs.Get.GetInt(YRES_KEY);
			}
			if (PidPlayerPrefs.Get.HasKeyInt(FULLSCREEN_KEY))
			{
				fullscreen = (PidPlayerPrefs.Get.GetInt(FULLSCREEN_KEY) == 0 ? false : true);
			}

			if (PidPlayerPrefs.Get.HasKeyInt("LANGUAGE"))
			{
				Localize.language = (UnityEngine.SystemLanguage)PidPlayerPrefs.Get.GetInt("LANGUAGE");
			}	
			
			if (xRes != UnityEngine.Screen.width || yRes != UnityEngine.Screen.height || fullscreen != UnityEngine.Screen.fullScreen)
			{
				UnityEngine.Screen.SetResolution(xRes, yRes, fullscreen);
			}
			
			if (PidPlayerPrefs.Get.HasKeyInt(QUALITY_KEY))
			{
				UnityEngine.QualitySettings.SetQualityLevel(PidPlayerPrefs.Get.GetInt(QUALITY_KEY), true);
			}
			else
			{
				UnityEngine.QualitySettings.SetQualityLevel(2, true);
			}
			
			// Key mappings and trophy flags are skipped entirely when _overrideStartGame is set; a
			// mapping that does not parse as Valid leaves the controller's current mapping in
			// place.
			if (!EditorInterface.Get._overrideStartGame)
			{
				for(int player=0; player<2; player++)
				{
					CustomController c = MM.Get._controllerManager.GetCustomController(player);
					foreach(InputLayout.InputEvent e in Enum.GetValues(typeof(InputLayout.InputEvent)))
					{
						if(PidPlayerPrefs.Get.HasKeyString(PLAYER_KEY[player]+e.ToString()))
						{
							string s = PidPlayerPrefs.Get.GetString(PLAYER_KEY[player]+e.ToString());
							KeyAxisMapping m = KeyAxisMapping.ParseString(s);
							if(m.Valid)
							{
								c.SetMapping(e, m);
							}
						}
					}
				}
		
				if(Platform.IsSteam)
				{
					UnityEngine.Debug.Log("Prefs Loaded!!!");
					// Trophy flags are applied only when the stored Steam id equals the current
					// one; a missing trophy key reads as 0, meaning not unlocked and not synced.
					if(Convert.ToString(Steam.SteamUserIDStatic()) == PidPlayerPrefs.Get.GetString(STEAMID_KEY))
					{
						foreach(TrophyManager.TrophyId e in Enum.GetValues(typeof(TrophyManager.TrophyId)))
						{
							var unlocked = Convert.ToBoolean(PidPlayerPrefs.Get.GetInt(THROPHYUNLOCKED_KEY+(int)e, 0));
							var sync = Convert.ToBoolean(PidPlayerPrefs.Get.GetInt(THROPHYSYNCED_KEY+(int)e, 0));
							MM.Get._trophyManager.SetThrophyBackend( e , new TrophyManager.TrophyBackendItem(unlocked , sync) );
						}
					}
				}
			}
		}		
	}
	
	/// <summary>
	/// Replaces every stored state with a blank DEFAULT state for the given slot and writes it.
	/// Valid slots are -1..2, and -1 reports SAVE_SUCCESS without touching disk. The checks run in
	/// order: range (throws), user ready, busy.
	/// </summary>
	public void StartNewGameState(int slot, StateMetaData meta, OnGameSaved callback)
	{
		if (slot > (int) Slot.SLOT_3 ||
			slot < (int) Slot.SLOT_NONE)
		{
			throw new InvalidOperationException();
		}

		if (!MM.Get._userManager.IsUserReady(0))
		{
			callback(SaveResult.SAVE_USER_NOT_LOGGED_IN, slot);
			return;
		}
		
		if (_criticalOperationPending)
		{
			callback(SaveResult.SAVE_BUSY, slot);
			return;
		}

		// Stored states are discarded only after all checks pass, so a rejected call leaves the
		// current game intact.
		_storedStates.Clear();
		_currentSlot = (Slot) slot;
		
		DecodedSavegame blankGame = new DecodedSavegame ();
		blankGame._metaData = meta;
		blankGame._managerData = new Dictionary<Type, byte[]> ();
		_storedStates.Add(StateId.DEFAULT, blankGame);
		
		if(slot != (int) Slot.SLOT_NONE)
		{
			SaveGameStateToDisk (StateId.DEFAULT, callback);
		}
		else
		{
			callback(SaveResult.SAVE_SUCCESS, slot);
		}
	}

	/// <summary>
	/// Queues a load of slot 0..2 (any other value throws) and returns before the file is read; the
	/// result arrives through callback from InternalUpdate, and until then
	/// _criticalOperationPending blocks further loads and new games.
	/// </summary>
	public void LoadGameFromDisk (int slot, OnGameLoaded callback)
	{
		if (slot > (int) Slot.SLOT_3 ||
			slot < (int) Slot.SLOT_1)
		{
			throw new InvalidOperationException();
		}
		
		if (!MM.Get._userManager.IsUserReady(0))
		{
			callback(LoadResult.LOAD_USER_NOT_LOGGED_IN, StateId.DEFAULT, slot);
			return;
		}
		
		if (_criticalOperationPending)
		{
			callback(LoadResult.LOAD_BUSY, StateId.DEFAULT, slot);
			return;
		}

		_currentSlot = (Slot) slot;
		// States are dropped now, before the load finishes, so after a failed or corrupt load
		// DEFAULT is absent and LoadGameState(DEFAULT) returns false unless it is set again in the
		// meantime.
		_storedStates.Clear();

		DiskOperation op;
		op._type = DiskOperationType.LOAD;
		op._slot = _currentSlot;
		op._data = null;
		op._metaData = null;
		op._callback = callback;

		_criticalOperationPending = true;
		_pendingOperations.Enqueue(op);
	}


	/// <summary>
	/// Encodes the state now and queues the bytes, so changes to _storedStates after this call do
	/// not affect what is written. The memory-only check comes first, so with SLOT_NONE even an
	/// unknown id reports success; otherwise an unknown id throws.
	/// </summary>
	public void SaveGameStateToDisk (StateId id, OnGameSaved callback)
	{
		if (_currentSlot == Slot.SLOT_NONE)
		{
			callback(SaveResult.SAVE_SUCCESS, (int) _currentSlot);
			return;
		}
	
		if (!_storedStates.ContainsKey(id))
		{
			throw new InvalidOperationException();
		}

		if (!MM.Get._userManager.IsUserReady(0))
		{
			callback(SaveResult.SAVE_USER_NOT_LOGGED_IN, (int) _currentSlot);
			return;
		}

		if (_currentSlot == Slot.SLOT_DEBUG)
		{
			// Allows scenes to enter states while debugging
			callback(SaveResult.SAVE_SUCCESS, (int) _currentSlot);
			return ;
		}
		byte[] data;
		try
		{
			// Disk saves always use LZMA; an encoding failure is logged and reported as
			// SAVE_FAILED, and then nothing is queued and settings are not saved.
			data = EncodeGameData(_storedStates[id], Compression.LZMA);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.Log(e);
			callback(SaveResult.SAVE_FAILED, (int) _currentSlot);
			return;
		}

		DiskOperation op;
		op._type = DiskOperationType.SAVE;
		op._slot = _currentSlot;
		op._metaData = _storedStates[id]._metaData;
		op._data = data;
		op._callback = callback;

		_pendingOperations.Enqueue(op);
		
		// Settings are written synchronously for each queued disk save, before the save itself has
		// reached disk.
		SaveSettings();
	}
	
	/// <summary>
	/// Accepts -1..2, but -1 has no file name: GetSaveFileName throws inside PlatformExecuteDelete,
	/// so the callback receives false once the operation runs.
	/// </summary>
	public void DeleteSaveSlot (int slot, OnGameDeleted callback)
	{
		if (slot > (int) Slot.SLOT_3 ||
			slot < (int) Slot.SLOT_NONE)
		{
			throw new InvalidOperationException();
		}
		
		if (!MM.Get._userManager.IsUserReady(0))
		{
			callback(false, slot);
			return;
		}

		DiskOperation op;
		op._type = DiskOperationType.DELETE;
		op._slot = (Slot) slot;
		op._data = null;
		op._metaData = null;
		op._callback = callback;
		
		_pendingOperations.Enqueue(op);
	}
	
	/// <summary>
	/// Queues one metadata read per slot, all sharing the same callback, which therefore fires
	/// three times in slot order 0, 1, 2. When the user isn't ready, all three calls happen at once
	/// with empty metadata.
	/// </summary>
	public void GetMetaData(OnGameMetaDataRetrieved callback)
	{
		if (!MM.Get._userManager.IsUserReady(0))
		{
			callback(LoadResult.LOAD_USER_NOT_LOGGED_IN, new StateMetaData(), 0);
			callback(LoadResult.LOAD_USER_NOT_LOGGED_IN, new StateMetaData(), 1);
			callback(LoadResult.LOAD_USER_NOT_LOGGED_IN, new StateMetaData(), 2);
			return;
		}

		DiskOperation op;
		op._type = DiskOperationType.READ_META;
		op._slot = Slot.SLOT_1;
		op._data = null;
		op._metaData = null;
		op._callback = callback;
		
		_pendingOperations.Enqueue(op);
		
		// DiskOperation is a struct, so each Enqueue stored a copy, and changing _slot here does
		// not alter the entry already queued.
		op._slot = Slot.SLOT_2;
		_pendingOperations.Enqueue(op);
		
		op._slot = Slot.SLOT_3;
		_pendingOperations.Enqueue(op);

	}

	public bool ClearGameState (StateId id)
	{
		if (!_storedStates.ContainsKey(id))
		{
			return false;
		}
		
		_storedStates.Remove(id);
		return true;
	}
	
	/// <summary>
	/// Returns false without doing anything when no state is stored under id.
	/// </summary>
	public bool LoadGameState (StateId id)
	{
		return LoadGameState (id, null);
	}
	
	public bool LoadGameState (StateId id, MM.BasicDelegate callback)
	{
		if (!_storedStates.ContainsKey(id))
		{
			return false;
		}
		
		MM.Get.EnterGameState(_storedStates[id]._metaData, _storedStates[id]._managerData, callback);
		return true;
	}
	
	/// <summary>
	/// Takes a fresh snapshot through out parameters and replaces any state already stored under
	/// id; it always returns true.
	/// </summary>
	public bool SaveGameState (StateId id)
	{
		DecodedSavegame saveState = new DecodedSavegame ();
		MM.Get.SaveGameState(out saveState._metaData, out saveState._managerData);
		
		if (_storedStates.ContainsKey(id))
		{
			ClearGameState(id);
		}
		_storedStates[id] = saveState;
		
		return true;
	}
	
	/// <summary>
	/// Starts a blank Normal-difficulty game in the debug slot without touching the disk.
	/// </summary>
	public void StartDebugGame(GameManager.PlayMode mode)
	{
		DecodedSavegame saveState = new DecodedSavegame ();
		saveState._metaData = new StateMetaData ();
		saveState._metaData._difficulty = GameManager.Difficulty.Normal;
		saveState._metaData._playMode = mode;
		saveState._metaData._debugStart = true;
		saveState._metaData._areaID = LevelRoot.Area.None;
		saveState._metaData._totalPlaytime = 0;
		saveState._managerData = new Dictionary<Type, byte[]> ();
		
		_storedStates[StateId.DEFAULT] = saveState;
			
		// Set before the state is entered, so every disk save requested from then on reports
		// success without writing.
		_currentSlot = Slot.SLOT_DEBUG;
		LoadGameState(StateId.DEFAULT);
	}	
	
	/// <summary>
	/// Same as StartDebugGame but with Challenge difficulty, a named level and _debugStart false;
	/// it also uses the debug slot, so its saves never reach disk.
	/// </summary>
	public void StartChallengeGame(GameManager.PlayMode mode, string level)
	{
		DecodedSavegame saveState = new DecodedSavegame ();
		saveState._metaData = new StateMetaData ();
		saveState._metaData._difficulty = GameManager.Difficulty.Challenge;
		saveState._metaData._playMode = mode;
		saveState._metaData._debugStart = false;
		saveState._metaData._level = level;
		saveState._metaData._areaID = LevelRoot.Area.None;
		saveState._metaData._totalPlaytime = 0;
		saveState._managerData = new Dictionary<Type, byte[]> ();
		
		_storedStates[StateId.DEFAULT] = saveState;
			
		_currentSlot = Slot.SLOT_DEBUG;
		LoadGameState(StateId.DEFAULT);
	}		
	
	/// <summary>
	/// Drops queued operations without calling their callbacks, so anyone waiting on a queued load,
	/// save, delete or metadata read never hears back.
	/// </summary>
	public override void Reset()
	{
		_storedStates.Clear();
		_currentSlot = Slot.SLOT_NONE;
		_pendingOperations.Clear();
		_criticalOperationPending = false;
		
		PlatformReset();
	}
	
	/// <summary>
	/// Handles only the head of the queue, at most one operation per call. A Platform method
	/// returns true when its operation has finished; only then is the callback invoked and the
	/// entry dequeued, otherwise it is retried on the next update. Every return in the Platform
	/// methods shown is true.
	/// </summary>
	public override void InternalUpdate(float time, float deltaTime)
	{
		if (_pendingOperations.Count > 0)
		{
			DiskOperation nextOp = _pendingOperations.Peek();
			
			bool done = false;
			switch (nextOp._type)
			{
				case DiskOperationType.READ_META:
				{
					StateMetaData meta = new StateMetaData ();
					LoadResult result = LoadResult.LOAD_FAILED;
					
					if (PlatformLoadReadMeta(nextOp._slot, ref meta, ref result))
					{
						done = true;
						(nextOp._callback as OnGameMetaDataRetrieved)(result, meta, (int)nextOp._slot);
					}
					break;
				}
				
				case DiskOperationType.LOAD:
				{
					LoadResult loadResult = LoadResult.LOAD_FAILED;
					
					// nextOp is a copy of the queued struct, so the file bytes land in the copy's
					// _data and are decoded straight from there.
					if (PlatformLoadGame(nextOp._slot, ref nextOp._data, ref loadResult))
					{
						done = true;
						_criticalOperationPending = false;
						
						OnGameLoaded load = nextOp._callback as OnGameLoaded;
						// Decoding happens here, outside PlatformLoadGame; any exception it throws
						// turns a successful read into LOAD_FILE_CORRUPT and leaves DEFAULT unset.
						if (loadResult == LoadResult.LOAD_SUCCESS)
						{
							try
							{
								DecodedSavegame decodedData;
								DecodeGameData (nextOp._data, out decodedData);
								_storedStates[StateId.DEFAULT] = decodedData;
								
							} 
							catch (System.Exception e)
							{
								UnityEngine.Debug.Log(e);
								loadResult = LoadResult.LOAD_FILE_CORRUPT;
							}
						}
						
						load(loadResult, StateId.DEFAULT, (int)nextOp._slot);
					}
					break;
				}
				
				case DiskOperationType.DELETE:
				{
					bool deleteResult = false;
					if (PlatformExecuteDelete (nextOp._slot, ref deleteResult))
					{
						done = true;
						
						OnGameDeleted delete = nextOp._callback as OnGameDeleted;
						delete(deleteResult, (int)nextOp._slot);
					}
					
					break;
				} 
				
				case DiskOperationType.SAVE:
				{
					SaveResult saveResult = SaveResult.SAVE_FAILED;
					if (PlatformSaveGame (nextOp._slot, nextOp._metaData, nextOp._data, ref saveResult))
					{
						done = true;
						
						OnGameSaved save = nextOp._callback as OnGameSaved;
						save(saveResult, (int)nextOp._slot);
					}
					break;
				}
			}
			
			if (done)
			{
				// Dequeued after the callback, so an operation that the callback enqueues waits
				// behind those already queued.
				_pendingOperations.Dequeue();
			}
		}
		else
		{
			// PlatformIdle runs only on updates with an empty queue.
			PlatformIdle();
		}
	}
	#endregion
	
	#region Basic data serialization routines
	/// <summary>
	/// Layout: an int count, then for each entry the type's assembly-qualified name as a
	/// length-prefixed string, an int byte count and the bytes. For example, one entry with a
	/// 50-character name and a 4-byte blob gives 4 + (1 + 50) + 4 + 4 = 63 bytes.
	/// </summary>
	static private byte[] SerializeManagerData (Dictionary<Type, byte[]> managerData)
	{		
		using (MemoryStream surrogate = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter (surrogate);
			writer.Write(managerData.Count);
			
			foreach (KeyValuePair<Type, byte[]> kvp in managerData)
			{
				writer.Write(kvp.Key.AssemblyQualifiedName);
				writer.Write(kvp.Value.Length);
				writer.Write(kvp.Value);
			}
		
			return surrogate.ToArray();
		}		
	}
	
	/// <summary>
	/// Type.GetType gives null for a name that no longer resolves, and Add then throws, as it also
	/// does for a repeated type. Reading a count or name past the end throws EndOfStreamException,
	/// while a short blob comes back shorter. On the load path these exceptions become
	/// LOAD_FILE_CORRUPT.
	/// </summary>
	static private Dictionary<Type, byte[]> DeserializeManagerData (byte[] data)
	{
		using (MemoryStream surrogate = new MemoryStream(data))
		{
			BinaryReader reader = new BinaryReader (surrogate);
			int totalBlobs = reader.ReadInt32();
					
			Dictionary<Type, byte[]> managerData = new Dictionary<System.Type, byte[]> ();
			for (int i = 0; i < totalBlobs; i++)
			{
				string typeName = reader.ReadString();
				int blobSize = reader.ReadInt32();
				Type type = Type.GetType(typeName);
				
				managerData.Add (type, reader.ReadBytes (blobSize));
			}
			
			return managerData;
		}
	}
	#endregion
	
	#region High level encoding / decoding
	/// <summary>
	/// File layout: int metadata length, metadata bytes, int Compression value, then either an int
	/// length plus the serialized manager data, or for LZMA three ints (compressed, uncompressed
	/// and properties length) followed by the coder properties and the compressed stream.
	/// DecodeGameData reads the fields in exactly this order.
	/// </summary>
	static private byte[] EncodeGameData (DecodedSavegame decoded, Compression compression)
	{
		using (MemoryStream surrogate = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter (surrogate);
			
			byte[] serializedMetaData = decoded._metaData.Serialize();

			writer.Write (serializedMetaData.Length);
			writer.Write (serializedMetaData);
	
			writer.Write((int)compression);
			switch (compression)
			{
				case Compression.UNCOMPRESSED:
				{
					byte[] serialized = SerializeManagerData (decoded._managerData);
					writer.Write (serialized.Length);
					writer.Write (serialized);
					break;
				}
				case Compression.LZMA:
				{
					MemoryStream rawInMemoryDevice = new MemoryStream(SerializeManagerData (decoded._managerData));
					try
					{
						rawInMemoryDevice.Seek(0, SeekOrigin.Begin);
											
						bool eos = false;
						CoderPropID[] propIDs =  {
							CoderPropID.DictionarySize,
							CoderPropID.PosStateBits,
							CoderPropID.LitContextBits,
							CoderPropID.LitPosBits,
							CoderPropID.Algorithm,
							CoderPropID.NumFastBytes,
							CoderPropID.MatchFinder,
							CoderPropID.EndMarker
							};
	
						// these are the default properties, keeping it simple for now:
						object[] properties = {
							(Int32)10,
							(Int32)2,
							(Int32)3,
							(Int32)0,
							(Int32)2,
							(Int32)128,
							"bt2",
							eos };
						
						// The three lengths are known only after encoding, so zeros reserve their
						// place and are overwritten after seeking back. Positions read from
						// surrogate include the writer's bytes because BinaryWriter writes
						// straight through to its stream.
						long initialDataBlockLocation = surrogate.Position;

						writer.Write((int)0);
						writer.Write((int)0);
						writer.Write((int)0);
						
						long positionAfterPropHeader = surrogate.Position;

						Encoder encoder = new Encoder();
						encoder.SetCoderProperties (propIDs, properties);
						encoder.WriteCoderProperties(surrogate);
						long positionAfterProps = surrogate.Position;
						// The compressed bytes follow the properties directly; their length is how
						// far the stream grew past positionAfterProps.
						encoder.Code (rawInMemoryDevice, surrogate, rawInMemoryDevice.Length, -1, null);
						
						long afterAll = surrogate.Position;
						
						// Seeking back leaves the position in the middle of the data; ToArray
						// below returns the whole buffer regardless of position.
						surrogate.Position = initialDataBlockLocation;
						writer.Write ((int)(afterAll - positionAfterProps));
						writer.Write ((int)rawInMemoryDevice.Length);
						writer.Write ((int)(positionAfterProps - positionAfterPropHeader));
					}
					finally
					{
						if (rawInMemoryDevice != null) ((IDisposable)rawInMemoryDevice).Dispose();
					}
					break;
				}
				default:
					throw new Exception("Unknown compression!");
			}
	
			// PS3 saves are zero-padded to 1,048,576 + 512 = 1,049,088 bytes; larger output is
			// left as it is. DecodeGameData reads only the declared lengths, so the padding is
			// ignored on load.
			if (Platform.IsPs3() && surrogate.Length < (long)TOTAL_SAVE_FILE_SIZE_IN_BYTES)
			{
				surrogate.SetLength(TOTAL_SAVE_FILE_SIZE_IN_BYTES);
			}
			
			byte[] result = surrogate.ToArray();
			return result;
		}
	}
	
	/// <summary>
	/// Reads the layout that EncodeGameData writes. It returns true or throws, never false, so
	/// callers detect failure by catching; an unknown compression value also throws.
	/// </summary>
	static private bool DecodeGameData (byte[] data, out DecodedSavegame decoded)
	{
		using (MemoryStream surrogate = new MemoryStream (data))
		{
			BinaryReader reader = new BinaryReader (surrogate);
		
			// This first int is the metadata length; the variable is reused for the uncompressed
			// block length below.
			int compressedBlockSize = reader.ReadInt32();
			
			byte[] serializedMetaData = reader.ReadBytes(compressedBlockSize);
			decoded._metaData = StateMetaData.Deserialize(serializedMetaData);
			
			Compression compression = (Compression)reader.ReadInt32();
			switch (compression)
			{
				case Compression.UNCOMPRESSED:
				{
					compressedBlockSize = reader.ReadInt32();
					byte[] uncompressedData = reader.ReadBytes (compressedBlockSize);
					decoded._managerData = DeserializeManagerData (uncompressedData);
					break;
				}
				case Compression.LZMA:
				{
					int lengthCompressed = reader.ReadInt32();
					int lengthUncompressed = reader.ReadInt32();
					int lengthProps = reader.ReadInt32();
					
					using (MemoryStream outputDevice = new MemoryStream (lengthCompressed))
					{
						using (MemoryStream decoderDevice = new MemoryStream(lengthUncompressed))
						{
							using (MemoryStream propsDevice = new MemoryStream(lengthProps))
							{
								// The properties precede the compressed stream in the file, so the
								// two copies must run in this order.
								CopyStream (surrogate, propsDevice, lengthProps);
								CopyStream (surrogate, outputDevice, lengthCompressed);
								
								propsDevice.Seek(0, SeekOrigin.Begin);
								outputDevice.Seek(0, SeekOrigin.Begin);
								
								SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();
								decoder.SetDecoderProperties (propsDevice.ToArray());
								
								// CopyStream stops early when the input ends, so a truncated file
								// appears here as a shorter stream and is reported as corrupt.
								if (outputDevice.Length != lengthCompressed) 
								{ 
									UnityEngine.Debug.Log("could not read compressed data: " + outputDevice.Length);
									throw new System.Exception("savegame corrupt!");
								}
								if (propsDevice.Length != lengthProps) 
								{ 
									UnityEngine.Debug.Log("could not read prop data: " + propsDevice.Length);
									throw new System.Exception("savegame corrupt!");
								}
								
								// The uncompressed length from the header bounds the output that
								// is passed on to DeserializeManagerData.
								decoder.Code(outputDevice, decoderDevice, lengthCompressed, lengthUncompressed, null);							
								decoderDevice.Seek(0, SeekOrigin.Begin);
								decoded._managerData = DeserializeManagerData (decoderDevice.ToArray());
							}
						}
					}
					
					break;
				}
				default:
					throw new Exception("Unknown compression!");
			}
			return true;
		}
	}
	
	/// <summary>
	/// Copies 8 KiB at a time until Read returns 0, that is, to the end of src.
	/// </summary>
	static private void CopyStream (Stream src, Stream dest)
	{
		byte[] buffer = new byte[8192];
		
		while (true)
		{
			int read = src.Read (buffer, 0, buffer.Length);
			if (read == 0)
				break;
			
			dest.Write (buffer, 0, read);	
		}
	}
	
	/// <summary>
	/// Copies at most bytes bytes: each read asks for the smaller of 8192 and what remains, so once
	/// total reaches bytes the request is 0 and the loop ends. For example, 20000 is read as 8192,
	/// 8192 and 3616. If the source ends early the copy stops short without an error.
	/// </summary>
	static private void CopyStream (Stream src, Stream dest, int bytes)
	{
		byte[] buffer = new byte[8192];
		
		int total = 0;
		while (true)
		{
			int read = src.Read (buffer, 0, UnityEngine.Mathf.Min (buffer.Length, bytes - total));
			if (read == 0)
				break;
			
			total += read;
			dest.Write (buffer, 0, read);	
		}
	}
	#endregion
	
	#region Platform specific implementasions
/// <summary>
/// Steam names use the enum name, so SLOT_2 becomes save_SLOT_2.sav; other platforms use the number
/// under SAVE_DIRECTORY, so SLOT_2 becomes Saves/slot1.sav. Any other slot throws.
/// </summary>
private static string GetSaveFileName(Slot slot)
{
	switch (slot)
	{
	case Slot.SLOT_1:
	case Slot.SLOT_2:
	case Slot.SLOT_3:
		if (Platform.IsSteam)
		{
			return "save_" + slot.ToString () + ".sav";
		}
		else
		{
			return SAVE_DIRECTORY + "slot" + (int)slot + ".sav";
		}
	default:
		throw new Exception("Illegal save slot!");
	}
}

	/// <summary>
	/// Always reports completion; result is true only when the delete call returned without
	/// throwing, and both catch branches log and report false.
	/// </summary>
	private bool PlatformExecuteDelete (Slot slot, ref bool result)
	{
		try
		{
			if (!Platform.IsSteam)
			{
				File.Delete(GetSaveFileName(slot));
			}
			else
			{
				Steam.FileDelete(GetSaveFileName(slot));
			}
			
		}
		catch (FileNotFoundException e)
		{
			UnityEngine.Debug.Log(e);
			result = false;
			return true;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.Log(e);
			result = false;
			return true;
		}
		
		result = true;
		return true;
	}
	
	/// <summary>
	/// Reads only the metadata at the head of the file, its length int and bytes, not the game
	/// data. A missing file is reported as LOAD_FILE_NOT_FOUND both by the existence check and by a
	/// FileNotFoundException when opening.
	/// </summary>
	private bool PlatformLoadReadMeta (Slot slot, ref StateMetaData resultState, ref LoadResult resultCode)
	{
		System.IO.Stream storageDevice = null;
				
		bool fileFound = false;
		
		if (Platform.IsSteam)
		{
			fileFound = Steam.FileExists(GetSaveFileName(slot));
		}
		else
		{
			fileFound = File.Exists (GetSaveFileName(slot));
		}

		if (!fileFound)
		{
			resultCode = LoadResult.LOAD_FILE_NOT_FOUND;
			return true;
		}
		
		try
		{
			if (Platform.IsSteam)
			{
				storageDevice = Steam.FileRead(GetSaveFileName(slot));
			}
			else
			{
				storageDevice = File.OpenRead (GetSaveFileName(slot));
			}
		}	
		catch (System.IO.FileNotFoundException e)
		{
			UnityEngine.Debug.LogError (e);
			resultCode = LoadResult.LOAD_FILE_NOT_FOUND;
			return true;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError (e);
			resultCode = LoadResult.LOAD_FAILED;
			return true;
		}

		try
		{
			BinaryReader reader = new BinaryReader (storageDevice);
			int compressedBlockSize = reader.ReadInt32();
			
			byte[] serializedMetaData = reader.ReadBytes (compressedBlockSize);
			// Any failure reading or deserializing the header becomes LOAD_FILE_CORRUPT, and the
			// finally closes the stream on both paths.
			resultState = StateMetaData.Deserialize(serializedMetaData);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.Log(e);
			resultCode = LoadResult.LOAD_FILE_CORRUPT;
			return true;
		}
		finally
		{
			storageDevice.Close ();
		}
		
		resultCode = LoadResult.LOAD_SUCCESS;
		return true;
		
	}
	
	/// <summary>
	/// Reads the whole file into data for InternalUpdate to decode; resultCode tells success from
	/// not found or failure.
	/// </summary>
	private bool PlatformLoadGame (Slot slot, ref byte[] data, ref LoadResult resultCode)
	{
		bool fileFound = false;
		
		if (Platform.IsSteam)
		{
			fileFound = Steam.FileExists(GetSaveFileName(slot));
		}
		else
		{
			fileFound =  File.Exists (GetSaveFileName(slot));
		}

		if (!fileFound)
		{
			resultCode = LoadResult.LOAD_FILE_NOT_FOUND;
			return true;
		}
		
		System.IO.Stream storageDevice = null;
		try
		{
			if (Platform.IsSteam)
			{
				storageDevice = Steam.FileRead(GetSaveFileName(slot));
			}
			else
			{
				storageDevice = File.OpenRead (GetSaveFileName(slot));
			}
		}
		catch (System.IO.FileNotFoundException e)
		{
			UnityEngine.Debug.Log(e);
			resultCode = LoadResult.LOAD_FILE_NOT_FOUND;
			return true;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.Log(e);
			resultCode = LoadResult.LOAD_FAILED;
			return true;
		}
		
		try
		{
			// The buffer is sized from the stream length up front and wrapped in a fixed-size
			// MemoryStream, so a source yielding more bytes than Length throws and is reported as
			// LOAD_FAILED.
			data = new byte[storageDevice.Length];
			using (MemoryStream surrogate = new MemoryStream (data))
			{
				CopyStream (storageDevice, surrogate);
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.Log(e);
			resultCode = LoadResult.LOAD_FAILED;
			return true;
		}
		finally
		{
			storageDevice.Close ();
		}
		
		resultCode = LoadResult.LOAD_SUCCESS;
		return true;
	}
	
	/// <summary>
	/// Writes the already-encoded bytes. On Steam the whole stream goes to Steam.FileWrite and no
	/// FileStream is opened, which is why storageDevice stays null and the finally checks the
	/// platform again.
	/// </summary>
	private bool PlatformSaveGame (Slot slot, StateMetaData metaData, byte[] data, ref SaveResult resultCode)
	{
		using (MemoryStream surrogate = new MemoryStream (data))
		{
			System.IO.FileStream storageDevice = null;		
			
			// A failure to open the file is reported as SAVE_COULD_NOT_CREATE, and a failure
			// during the copy as SAVE_WRITE_ERROR.
			try
			{
				if (!Platform.IsSteam)
				{
					storageDevice = File.OpenWrite (GetSaveFileName(slot));
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.Log (e);
				resultCode = SaveResult.SAVE_COULD_NOT_CREATE;
				return true;
			}
			
			try
			{					
				if (!Platform.IsSteam)
				{
					CopyStream (surrogate, storageDevice);
				}
				else
				{
					Steam.FileWrite(GetSaveFileName(slot), surrogate);
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.Log (e);
				resultCode = SaveResult.SAVE_WRITE_ERROR;
				return true;
			}
			finally
			{
				if (!Platform.IsSteam)
				{
					storageDevice.Close ();
				}
			}
			
			resultCode = SaveResult.SAVE_SUCCESS;

			return true;
		}
	}
	
	/// <summary>
	/// Empty hooks, called from Initialize, Reset and InternalUpdate when the queue is empty.
	/// </summary>
	private void PlatformInitialize()
	{
	}
	
	private void PlatformReset()
	{
	}

	private void PlatformIdle()
	{
	}
	#endregion

}
