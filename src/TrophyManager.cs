/*
 * Tracks a fixed set of achievements locally and, on Steam builds, keeps them in step with Steam's
 * achievement state. Initialize fills two dictionaries keyed by TrophyId: display data with
 * localized text, and a backend record of whether an unlock was requested and still awaits
 * confirmation. UnlockTrophy marks a trophy locally, flags it pending and asks Steam to unlock it.
 * InternalUpdate pumps Steam, loads Steam's unlock states once stats become available, re-sends
 * pending unlocks, and clears each pending entry once Steam reports it unlocked. IsReady gates
 * unlocks and the public queries until stats load or the status goes offline.
 */
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class TrophyManager : StaticManager
{
    /// <summary>
    /// Member names are also sent to Steam through ToString as achievement keys, so renaming one
    /// changes the key used.
    /// </summary>
    public enum TrophyId // MUST MATCH DATABASE
    {
        BOTHERSOME_GUEST = 0,
        LITTLE_GUEST,
        GOODBYE_LITTLE_GUEST,
        YOU_CALL_THIS_A_CHALLENGE,
        YOUNG_CARTOGRAPHER,
        MASTER_CARTOGRAPHER,
        THE_FIRST_MEMORY,
        MEMORY_COLLECTOR,
        BAG_LADY,
        JUNIOR_EXPLORER,
        SENIOR_EXPLORER,
        MASTER_EXPLORER,

        /// <summary>
        /// Initialize still gives _INVALID_ entries in both dictionaries, with the fallback text;
        /// the Steam-facing loops skip it.
        /// </summary>
        _INVALID_
    }

    /// <summary>
    /// Progress of loading Steam stats; NOT_READY, the enum default, is the starting value, and
    /// IsReady accepts READY and OFFLINE alike.
    /// </summary>
    private enum PCStatus
    {
        NOT_READY,
        OFFLINE,
        READY
    }

    /// <summary>
    /// Per-trophy display data; instances are shared by reference with anything that got them
    /// through Trophies or GetTrophyData.
    /// </summary>
    public class TrophyData
    {
        public string _name;
        public string _description;
        public bool _hidden;

        private bool _unlockedState;

        // local image
        public Texture2D _picture;

        /// <summary>
        /// The parameterless form starts hidden with empty text; Initialize uses the other
        /// constructor, so its trophies are all visible.
        /// </summary>
        public TrophyData()
        {
            this._name = String.Empty;
            this._description = String.Empty;
            this._unlockedState = false;
            this._hidden = true;
            this._picture = null;
        }

        public TrophyData(string name, string desc, bool state)
        {
            this._name = name;
            this._description = desc;
            this._unlockedState = state;
            this._hidden = false;
            this._picture = null;
        }

        public bool IsUnlocked()
        {
            return this._unlockedState;
        }

        public void SetUnlocked(bool b)
        {
            _unlockedState = b;
        }
    }

    /// <summary>
    /// Sync bookkeeping: (false,false) nothing requested, (true,true) unlock requested but not yet
    /// confirmed by Steam, (true,false) Steam reports it unlocked.
    /// </summary>
    public struct TrophyBackendItem
    {
        public bool _unlocked;
        public bool _sync;

        public TrophyBackendItem(bool unlocked, bool sync)
        {
            this._unlocked = unlocked;
            this._sync = sync;
        }
    }

    // MUST MATCH PICTURE ID
    public enum GamerPicture
    {
        GAMER_PICTURE_KURT,
        GAMER_PICTURE_BRICE
    }

    public delegate void OnReadyCallback();

    private Dictionary<TrophyId, TrophyBackendItem> _trophyBackend = null;

    private Dictionary<TrophyId, TrophyData> _trophies = null;

    private PCStatus _pcStatus;

    /// <summary>
    /// Ids whose unlock was sent to Steam; InternalUpdate polls them until Steam confirms each one.
    /// </summary>
    private List<TrophyId> _unlocking;

    public OnReadyCallback _onReadyCallback = null;

    /// <summary>
    /// Indexes directly, so Initialize must have filled the dictionary; an id without an entry
    /// throws KeyNotFoundException.
    /// </summary>
    public TrophyBackendItem GetThrophyBackend(TrophyId id)
    {
        return _trophyBackend[id];
    }

    public void SetThrophyBackend(TrophyId id, TrophyBackendItem item)
    {
        _trophyBackend[id] = item;
    }

    /// <summary>
    /// Returns a fresh dictionary, so callers can't add or remove entries, but the TrophyData
    /// values are the same objects; before Initialize or after OnDestroy it is empty.
    /// </summary>
    public Dictionary<TrophyId, TrophyData> Trophies
    {
        get
        {
            if (null != this._trophies)
                return new Dictionary<TrophyId, TrophyData>(this._trophies);
            else
                return new Dictionary<TrophyId, TrophyData>();
        }
    }

    /// <summary>
    /// Maps each valid id to a fixed number, e.g. BOTHERSOME_GUEST (0) gives 3 and MASTER_EXPLORER
    /// (11) gives 14; _INVALID_ or any other value throws.
    /// </summary>
    private static uint AchivementIdToSPA(TrophyId id)
    {
        switch (id)
        {
        case TrophyId.BOTHERSOME_GUEST: return 3;
        case TrophyId.LITTLE_GUEST: return 4;
        case TrophyId.GOODBYE_LITTLE_GUEST: return 5;
        case TrophyId.YOU_CALL_THIS_A_CHALLENGE: return 6;
        case TrophyId.YOUNG_CARTOGRAPHER: return 7;
        case TrophyId.MASTER_CARTOGRAPHER: return 8;
        case TrophyId.THE_FIRST_MEMORY: return 9;
        case TrophyId.MEMORY_COLLECTOR: return 10;
        case TrophyId.BAG_LADY: return 11;
        case TrophyId.JUNIOR_EXPLORER: return 12;
        case TrophyId.SENIOR_EXPLORER: return 13;
        case TrophyId.MASTER_EXPLORER: return 14;
        default:
            throw new Exception("Unknown Achievement Id");
        }
    }

    /// <summary>
    /// Maps the other way through the SPAConfig enum; unlike the method above, an unmatched number
    /// yields _INVALID_ instead of throwing.
    /// </summary>
    private static TrophyId SPAIdToAchievement(uint spaID)
    {
        SPAConfig spa = (SPAConfig)spaID;
        switch (spa)
        {
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_1: return TrophyId.BOTHERSOME_GUEST;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_2: return TrophyId.LITTLE_GUEST;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_3: return TrophyId.GOODBYE_LITTLE_GUEST;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_4: return TrophyId.YOU_CALL_THIS_A_CHALLENGE;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_5: return TrophyId.YOUNG_CARTOGRAPHER;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_6: return TrophyId.MASTER_CARTOGRAPHER;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_7: return TrophyId.THE_FIRST_MEMORY;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_8: return TrophyId.MEMORY_COLLECTOR;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_9: return TrophyId.BAG_LADY;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_10: return TrophyId.JUNIOR_EXPLORER;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_11: return TrophyId.SENIOR_EXPLORER;
        case SPAConfig.ACHIEVEMENT_ACHIEVEMENT_12: return TrophyId.MASTER_EXPLORER;
        default:
            return TrophyId._INVALID_;
        }
    }

    /// <summary>
    /// Looks up the title by key in the Achievements localization table; ids without a case,
    /// _INVALID_ included, get the fixed unlocalized text.
    /// </summary>
    private static string GetTrophyName(TrophyId id)
    {
        switch (id)
        {
        case TrophyId.BOTHERSOME_GUEST: return Localize.Get("ach_bothersome_guest_title", Localize.Type.Achievements);
        case TrophyId.LITTLE_GUEST: return Localize.Get("ach_little_guest_title", Localize.Type.Achievements);
        case TrophyId.GOODBYE_LITTLE_GUEST: return Localize.Get("ach_goobye_little_guest_title", Localize.Type.Achievements);
        case TrophyId.YOU_CALL_THIS_A_CHALLENGE: return Localize.Get("ach_you_call_this_a_challenge_title", Localize.Type.Achievements);
        case TrophyId.YOUNG_CARTOGRAPHER: return Localize.Get("ach_young_cartographer_title", Localize.Type.Achievements);
        case TrophyId.MASTER_CARTOGRAPHER: return Localize.Get("ach_master_cartographer_title", Localize.Type.Achievements);
        case TrophyId.THE_FIRST_MEMORY: return Localize.Get("ach_the_first_memory_title", Localize.Type.Achievements);
        case TrophyId.MEMORY_COLLECTOR: return Localize.Get("ach_memory_collector_title", Localize.Type.Achievements);
        case TrophyId.BAG_LADY: return Localize.Get("ach_bag_lady_title", Localize.Type.Achievements);
        case TrophyId.JUNIOR_EXPLORER: return Localize.Get("ach_junior_explorer_title", Localize.Type.Achievements);
        case TrophyId.SENIOR_EXPLORER: return Localize.Get("ach_senior_explorer_title", Localize.Type.Achievements);
        case TrophyId.MASTER_EXPLORER: return Localize.Get("ach_master_explorer_title", Localize.Type.Achievements);
        default:
            return "UNKNOWN_ACHIEVEMENT";
        }
    }

    /// <summary>
    /// Same lookup as GetTrophyName but with description keys and the same fallback.
    /// </summary>
    private static string GetTrophyDesc(TrophyId id)
    {
        switch (id)
        {
        case TrophyId.BOTHERSOME_GUEST: return Localize.Get("ach_bothersome_guest_desc", Localize.Type.Achievements);
        case TrophyId.LITTLE_GUEST: return Localize.Get("ach_little_guest_desc", Localize.Type.Achievements);
        case TrophyId.GOODBYE_LITTLE_GUEST: return Localize.Get("ach_goobye_little_guest_desc", Localize.Type.Achievements);
        case TrophyId.YOU_CALL_THIS_A_CHALLENGE: return Localize.Get("ach_you_call_this_a_challenge_desc", Localize.Type.Achievements);
        case TrophyId.YOUNG_CARTOGRAPHER: return Localize.Get("ach_young_cartographer_desc", Localize.Type.Achievements);
        case TrophyId.MASTER_CARTOGRAPHER: return Localize.Get("ach_master_cartographer_desc", Localize.Type.Achievements);
        case TrophyId.THE_FIRST_MEMORY: return Localize.Get("ach_the_first_memory_desc", Localize.Type.Achievements);
        case TrophyId.MEMORY_COLLECTOR: return Localize.Get("ach_memory_collector_desc", Localize.Type.Achievements);
        case TrophyId.BAG_LADY: return Localize.Get("ach_bag_lady_desc", Localize.Type.Achievements);
        case TrophyId.JUNIOR_EXPLORER: return Localize.Get("ach_junior_explorer_desc", Localize.Type.Achievements);
        case TrophyId.SENIOR_EXPLORER: return Localize.Get("ach_senior_explorer_desc", Localize.Type.Achievements);
        case TrophyId.MASTER_EXPLORER: return Localize.Get("ach_master_explorer_desc", Localize.Type.Achievements);
        default:
            return "UNKNOWN_ACHIEVEMENT";
        }
    }

    /// <summary>
    /// Must run before the other members, since both dictionaries and _unlocking start null.
    /// </summary>
    public override void Initialize()
    {
        MM.Get._userManager.OnUserStatusUpdate += OnUserStatusChanged;

        this._trophies = new Dictionary<TrophyId, TrophyData>();

        this._trophyBackend = new Dictionary<TrophyId, TrophyBackendItem>();

        _unlocking = new List<TrophyId>();

        // local trophies
        foreach(TrophyId id in Enum.GetValues(typeof(TrophyId)))
        {
            // Text is resolved once here and stored, so later reads return these strings without
            // calling Localize again.
            this._trophies[id] = new TrophyData(GetTrophyName(id), GetTrophyDesc(id), false);

            this._trophyBackend[id] = new TrophyBackendItem(false, false);
        }
    }

    void OnUserStatusChanged(int index, UserManager.LoginProgress status)
    {
        // Only updates for the user at index 0 are considered.
        if (index != 0)
            return;

        switch (status)
        {
        case UserManager.LoginProgress.LoggedIn: break;
        case UserManager.LoginProgress.LoggedOut: break;
        }
    }

    public void InitializeTrophies()
    {

    }

    public void UnlockGamerPicture(GamerPicture picture)
    {

    }

    /// <summary>
    /// Builds one multi-line string, a line per trophy with id, name, description, hidden flag and
    /// unlocked state, and logs it in a single call.
    /// </summary>
    private void LogAchievements()
    {
        string debugText = "----------- ACHIEVEMENTS: ----------\n";
        foreach (KeyValuePair<TrophyId, TrophyData> kv in this._trophies)
        {
            debugText += string.Format("[{0}] [{1}] [{2}] [{3}] [{4}]\n", kv.Key, kv.Value._name, kv.Value._description, kv.Value._hidden, kv.Value.IsUnlocked()); 
        }
        Debug.Log(debugText);
    }

    public override void Reset()
    {

    }

    public void UnlockTrophy(TrophyId index)
    {
        // Trial users only get a log line, and before IsReady nothing is recorded, so such calls
        // are dropped rather than queued.
        if (MM.Get._userManager.IsTrial()) {
            Debug.Log("Unlock trophy: " + index);
            return;
        }

        if (!IsReady())
        {
            Debug.LogError("TrophyManager has not been initialized yet.");
            return;
        }

        // Off Steam nothing further happens; an already unlocked trophy is left alone, so repeat
        // calls send nothing.
        if ( (Platform.IsSteam) &&
            (index != TrophyId._INVALID_) &&
            !_trophies[index].IsUnlocked() )
        {
            // State is recorded before the stats check, so if stats aren't ready the (true,true)
            // record stays and the next stats load in InternalUpdate sends it again.
            _trophyBackend[index] = new TrophyBackendItem(true, true);
            _trophies[index].SetUnlocked(true);
            if (Steam.StatsReady())
            {
                Debug.Log("Steam Ready - Unlocking trophy: " + index);
                // Added before the request so InternalUpdate can poll for Steam's confirmation.
                _unlocking.Add(index);
                Steam.AchievementUnlock(index.ToString());
            }
        }
    }

    public override void InternalUpdate(float time, float deltaTime)
    {
        if (Platform.IsSteam)
        {
            Steam.Update();

            string debugOutput = string.Empty;
            // Drains queued debug messages, logging each one until an empty string comes back.
            while (true)
            {
                IntPtr ptr = Steam.GetNextDebugOutput();
                debugOutput = Marshal.PtrToStringAnsi(ptr);
                if (debugOutput == string.Empty)
                    break;
                Debug.Log("Steam: " + debugOutput);
            }

            if (Steam.StatsReady())
            {
                // The full load runs on each move into READY: from the starting NOT_READY, or
                // again after a spell of OFFLINE.
                if (_pcStatus == PCStatus.NOT_READY || _pcStatus == PCStatus.OFFLINE)
                {
                    // Set before the loop so the UnlockTrophy calls inside it pass their IsReady
                    // check.
                    _pcStatus = PCStatus.READY;

                    foreach (TrophyId id in Enum.GetValues(typeof(TrophyId)))
                    {
                        if (id != TrophyId._INVALID_)
                        {
                            bool unlocked = Steam.AchievementUnlocked(id.ToString());
                            // Steam's state overwrites the local flag; for a locked trophy this
                            // resets it to false, which lets UnlockTrophy's not-yet-unlocked check
                            // pass.
                            _trophies[id].SetUnlocked(unlocked);

                            if (!unlocked)
                            {
                                // Example: an unlock made while OFFLINE left (true,true); Steam
                                // still reports it locked, so it is sent again now.
                                if (_trophyBackend[id]._unlocked && _trophyBackend[id]._sync)
                                {
                                    UnlockTrophy(id);
                                }
                            }
                            else
                            {
                                // Already unlocked on Steam, so it is recorded as confirmed with
                                // nothing pending.
                                _trophyBackend[id] = new TrophyBackendItem(true, false);
                            }
                        }
                    }

                    Debug.Log("Trophies Loaded!!!");
                }
            }
            else if (Steam.StatsState() == 4)
            {
                // Stats not ready and the reported state equals 4: IsReady still accepts OFFLINE,
                // so unlocks are recorded locally and sent on the next load.
                _pcStatus = PCStatus.OFFLINE;
            }

            // Walks backwards so RemoveAt(i) doesn't shift entries still to be checked.
            for (int i = _unlocking.Count - 1; 0 <= i; --i)
            {
                TrophyId id = _unlocking[i];

                Debug.Log("Waiting for Unlocked: " + id.ToString());

                bool unlocked = Steam.AchievementUnlocked(id.ToString());
                
                if (unlocked)
                {
                    // Confirmed ids leave the poll list and become (true,false); unconfirmed ones
                    // are checked again on the next update.
                    _unlocking.RemoveAt(i);
                    _trophyBackend[id] = new TrophyBackendItem(true, false);
                    Debug.Log("Trophy Unlocked: " + id.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Returns null while not ready, after calling InitializeTrophies, and also for ids with no
    /// entry.
    /// </summary>
    public TrophyData GetTrophyData(TrophyId index)
    {
        if (IsReady())
        {
            if (null != this._trophies && this._trophies.ContainsKey(index))
                return this._trophies[index];
            else
                return null;
        }
        else
        {
            InitializeTrophies();
            return null;
        }
    }

    /// <summary>
    /// Counts every entry, _INVALID_ included, so 13 after Initialize; 0 while not ready or once
    /// the dictionary is null.
    /// </summary>
    public int GetTrophyCount()
    {
        if (IsReady())
        {
            if (null != this._trophies)
                return this._trophies.Count;
            else return 0;
        }
        else
        {
            return 0; // not ready yet
        }
    }

    /// <summary>
    /// Off Steam this is always true; on Steam it stays false until InternalUpdate first sees stats
    /// ready or the offline state.
    /// </summary>
    public bool IsReady()
    {
        return _pcStatus == PCStatus.READY || _pcStatus == PCStatus.OFFLINE || !Platform.IsSteam;
    }

	/// <summary>
	/// Only the display dictionary is dropped; afterwards Trophies is empty and GetTrophyCount
	/// returns 0.
	/// </summary>
	public override void OnDestroy()
	{
		this._trophies = null;
	}
}
