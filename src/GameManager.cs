/*
 * Keeps the session's game state: the difficulty and the easiest one used, the play mode, the
 * camera controller index and a table of float statistics. It also drives stage transitions,
 * pausing and the end-of-game statistics flow. Initialize fills the statistics dictionary from
 * saved bytes or with zeros, UpdateStatistic refreshes play time and souvenirs whenever they are
 * read, and SaveState writes the table back in the same binary layout. Transitions, restarts and
 * game overs set _targetStage, start a fade-out through MM.Get._fade and continue in
 * FadeOutCompleteTransition; OnLevelEntered finishes them with a fade-in and an unpause. The
 * statistics screen chains menus through callbacks until the game state is left and the main menu
 * loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GameManager : StatefulManager
{
   public enum Statistic
   {
      PLAY_TIME,
      PLAY_TIME_PERFECT,
      TIMES_DIED,
      ITEMS_USED,
      AIR_TIME,
      SECRET_CONSTELLATIONS,
      SECRET_ROOMS,
      SOUVENIRS_FOUND,
      STARS_COLLECTED
   }
   
   /// <summary>
   /// InsertStatistics copies only these keys; every other statistic in the target keeps its own
   /// value.
   /// </summary>
   public static readonly System.Collections.Generic.HashSet<GameManager.Statistic> PersistentStats = new System.Collections.Generic.HashSet<GameManager.Statistic>()
   {
      GameManager.Statistic.TIMES_DIED, 
      GameManager.Statistic.PLAY_TIME, 
      GameManager.Statistic.AIR_TIME
   };
   
   
   public enum Difficulty
   {
      Normal,
      Hard,
      Challenge
   }
   
   public enum PlayMode
   {
      BOY,
      GIRL,
      BOY_AND_GIRL
   }
   
   private const float FADE_OUT_SECONDS = 1.5f;
   private const float FADE_IN_SECONDS = 1.5f;
   private const float FADE_OUT_SECONDS_ON_DEATH = 1f;
   
   //Statistics / Accessors
   
   private  Dictionary<Statistic, float> _statistics = new Dictionary<Statistic, float>();

   /// <summary>
   /// Refreshes play time and souvenirs first, then returns a copy, so callers can change or keep
   /// it without touching the live table.
   /// </summary>
   public Dictionary<Statistic, float> Statistics
   {
      get
      {
         UpdateAllStatistics();
         
         return new Dictionary<Statistic, float>(_statistics);
      }
   }
   
   
   /// <summary>
   /// Throws KeyNotFoundException for a statistic that has no entry; Initialize adds every enum
   /// member with 0, so every key exists after initialization.
   /// </summary>
   public float GetStatistic(Statistic stat)
   {
      UpdateStatistic(stat);
      return _statistics[stat];
   }
   
   public void IncrementStatistic(Statistic stat)
   {
      AddStatistic(stat, 1);      
   }
   
   /// <summary>
   /// Reads through GetStatistic, so the value is refreshed before adding; for play time, the
   /// elapsed time is accrued first.
   /// </summary>
   public void AddStatistic(Statistic stat, float value)
   {
      SetStatistic(stat, GetStatistic(stat) + value);
   }
   
   public void SetStatistic(Statistic stat, float value)
   {
      _statistics[stat] = value;
   }
   
   
   
   /// <summary>
   /// Enum order is Normal &lt; Hard &lt; Challenge. _easiestDifficulty holds the lowest difficulty
   /// set during the session, and the setter only ever lowers it.
   /// </summary>
   private Difficulty _currentDifficulty = Difficulty.Hard;       
   private Difficulty _easiestDifficulty = Difficulty.Hard;

   public Difficulty CurrentDifficulty
   {
      set
      {
         // Checks both the difficulty being left and the new one, so both count toward the
         // easiest. Example: going from Hard (easiest Hard) to Normal sets easiest to Normal, and
         // going back to Hard keeps it at Normal.
         if (_currentDifficulty < _easiestDifficulty)
         {
            _easiestDifficulty = _currentDifficulty;
         }
         
         _currentDifficulty = value;
         
         if (value < _easiestDifficulty)
         {
            _easiestDifficulty = value;
         }
      }
      
      get { return _currentDifficulty; }
   }
   
   private int                 _cameraController = 0;
   
   
   /// <summary>
   /// Setting the same value does nothing; a change is passed to the current camera only while a
   /// level is loaded and a camera exists.
   /// </summary>
   public int CurrentCameraController
   {
      set 
      {
         if(value != _cameraController)
         {
            Debug.Log("Change camera controller!");
            _cameraController = value;
            if((MM.Get.InLevel()) && (MM.Get._cameraManager.GetCurrentCamera() != null)) MM.Get._cameraManager.GetCurrentCamera().OnCameraControllerChanged();
         }
      }
            
      get { return _cameraController; }
   }

   /// <summary>
   /// True from the start of a transition or a level leave until OnLevelEntered. It makes
   /// IsLoadingALevel true, so TransitionStage, the parameterless Restart and the parameterless
   /// GameOver are ignored meanwhile.
   /// </summary>
   private bool _inTransition     = false;
   
   
   private LevelRoot.Area      _currentAreaID     = LevelRoot.Area.None;     
   /// <summary>
   /// Name of a scene object at which the players are placed on the next level entry;
   /// OnLevelEntered consumes it and clears it.
   /// </summary>
   private string              _levelEnterCheckpoint = string.Empty;
   /// <summary>
   /// Non-empty while a transition is pending. "GameOver" and "RestartCheckpoint" are special
   /// values handled in FadeOutCompleteTransition; any other value is a level name.
   /// </summary>
   private string              _targetStage          = string.Empty;
   
   /// <summary>
   /// Real time at which play time was last accrued; the real time elapsed since then is added when
   /// statistics are read or the game pauses.
   /// </summary>
   private float               _lastPausetime = 0;
   
   /// <summary>
   /// Static, so it outlives any single GameManager instance; it is cleared once the hard-unlock
   /// notice is shown or the game state is left.
   /// </summary>
   private static bool         _unlockHard    = false;
   
   /// <summary>
   /// True only when the current and the easiest difficulty are both Hard, so any time spent on
   /// Normal disables it for the session.
   /// </summary>
   public bool HardRewardEnabled
   {
      get
      {
         if ((CurrentDifficulty == GameManager.Difficulty.Hard) &&
             (_easiestDifficulty == GameManager.Difficulty.Hard))
         {
            return true;
         }
         
         return false;
      }
   }
   
   private PlayMode            _playMode;
   
   public PlayMode CurrentPlayMode
   {
      set 
      { 
         if(_playMode != value)
         {
            _playMode = value;
            if(MM.Get.InLevel()) MM.Get._playerManager.SetPlayMode(_playMode); 
         }
      }
      
      get { return _playMode; }
   }
   
   public bool IsLoadingALevel
   {
      get { return (_inTransition || (MM.Get._levelManager.IsLoadingLevel)); }
   }
   
   public StateMetaData GetMetaData()
   {
      StateMetaData result = new StateMetaData();
      result._difficulty  = CurrentDifficulty;
      result._playMode    = CurrentPlayMode;
      result._debugStart  = false;
      result._areaID      = _currentAreaID;
      // Read through GetStatistic, so the saved total includes play time up to this call.
      result._totalPlaytime = GetStatistic(GameManager.Statistic.PLAY_TIME);
      
      return result;
   }
   
   
   public static bool UnlockHard
   {
      get { return _unlockHard; }
   }
   
   public static void SetHardUnlock(bool unlock)
   {
      _unlockHard = unlock;
   }

   public bool IsCoop()
   {
      return _playMode == PlayMode.BOY_AND_GIRL;
   }
      
   /// <inheritdoc/>
   public override void Initialize(StateMetaData meta, byte[] savedData)
   {
      // With saved bytes, the difficulties and statistics come from them; without, the difficulty
      // comes from the metadata and all statistics start at 0.
      if(savedData != null && savedData.Length > 0)
      {
         using(MemoryStream stream = new MemoryStream(savedData))
         {
            BinaryReader br = new BinaryReader(stream);

            int version = br.ReadInt32();
            // A version of 0 or below skips every field, leaving the defaults and zeroed
            // statistics.
            if (version > 0)
            {
               GameManager.Difficulty diff;
               diff = (GameManager.Difficulty)br.ReadInt32();
               // Easiest is read directly, then the setter applies the current difficulty. This
               // can lower easiest further if the default current value (Hard) or the loaded one
               // is easier.
               _easiestDifficulty = (GameManager.Difficulty) br.ReadInt32();
               
               CurrentDifficulty = diff;
               
               int numStatistics = br.ReadInt32();
               for (int s = 0; s < numStatistics; ++s)
               {
                  string statName = br.ReadString();
                  float statValue = br.ReadSingle();
                  
                  // Names come from Statistic.ToString in SaveState, so renaming an enum member
                  // makes old saves fail here: Enum.Parse throws ArgumentException on an unknown
                  // name, and Add throws on a duplicate.
                  GameManager.Statistic stat = (GameManager.Statistic)System.Enum.Parse(typeof(GameManager.Statistic), statName);
                  
                  _statistics.Add(stat, statValue);
               }
            }
         }
      }
      else
      {
         CurrentDifficulty = meta._difficulty;
      }
      
      // Fills in any statistic the save lacked, so later indexing never misses a key.
      foreach (Statistic s in System.Enum.GetValues(typeof(Statistic)))
      {
         if (!_statistics.ContainsKey(s))
         {
            _statistics[s] = 0;
         }
      }
      
      CurrentCameraController = 0;
      // Resets nesting before the PauseGame below, so this state starts paused with a count of 1;
      // the matching UnpauseGame is in OnLevelEntered.
      _pauseCount             = 0;
      
      CurrentPlayMode = meta._playMode;
      
      _currentAreaID = meta._areaID;
      
      // Set before PauseGame so that the pause accrues almost no play time.
      _lastPausetime = Time.realtimeSinceStartup;
      
      MM.Get.OnLevelEntered  += new MM.LevelDelegate(OnLevelEntered);
      MM.Get.OnLevelLeaving  += new MM.LevelDelegate(OnLevelLeaving);
      
      PauseGame();
      
      MM.Get.OnStateEntered  += new MM.StateDelegate(OnStageEntered);
      
      // A save to disk starts whenever the save manager reports a new storage device.
      MM.Get._savegameManager.OnNewStorageDevice += new SavegameManager.OnStorageDeviceChanged(InitiateSaveGameToDisk);
   }
   
   
   /// <inheritdoc/>
   public override void OnDestroy()
   {
      // Removal with a new delegate instance works because delegates compare equal by target and
      // method.
      MM.Get.OnStateEntered -= new MM.StateDelegate(OnStageEntered);
      MM.Get.OnLevelEntered -= new MM.LevelDelegate(OnLevelEntered);
      MM.Get.OnLevelLeaving -= new MM.LevelDelegate(OnLevelLeaving);
      
      MM.Get._savegameManager.OnNewStorageDevice -= new SavegameManager.OnStorageDeviceChanged(InitiateSaveGameToDisk);
   }
   
   /// <inheritdoc/>
   public override void InternalUpdate(float t, float dt)
   {
      if(PidTimer._isPaused) return;
   }
   
   /// <inheritdoc/>
   public override byte[] SaveState() 
   {
      using(MemoryStream stream = new MemoryStream())
      {
         BinaryWriter bw = new BinaryWriter(stream);
         
         const int version = 1;
         //DONT CHANGE ORDER!!
         bw.Write(version);
         // The order must match Initialize: version, then current and easiest difficulty as ints,
         // then the count, then a name and a float for each statistic.
         bw.Write((int)_currentDifficulty);
         bw.Write((int)_easiestDifficulty);
         
         // Uses the refreshing copy, so play time and souvenirs are current when written.
         var stats = Statistics;
         
         bw.Write(stats.Count);
         
         foreach (var stat in stats)
         {
            bw.Write(stat.Key.ToString());
            bw.Write(stat.Value);
         }
   
         return stream.ToArray();
      }
   }
   
   
   /// <summary>
   /// Ignored while a level loads or while another transition, restart or game over is pending; the
   /// real work happens once the fade-out finishes.
   /// </summary>
   public void TransitionStage(string targetStage, string targetCheckpoint)
   {
      if(IsLoadingALevel) return;
      
      if(_targetStage != string.Empty) return;
      
      _inTransition = true;
      _levelEnterCheckpoint = targetCheckpoint;
      _targetStage = targetStage;
      
      MM.Get._fade.StartFade(Fade.FadeState.FadeOut, FADE_OUT_SECONDS, FadeOutCompleteTransition);
   }
   
   
   private void FadeOutCompleteTransition(Fade f)
   {
      // The camera stays disabled until OnLevelEntered enables it again.
      MM.Get._cameraManager.GetCurrentCamera().SetEnabled(false);
      
      if ( (_targetStage != "GameOver") && (_targetStage != "RestartCheckpoint") )
      {
         // Clears the pending target before loading, so the next transition is accepted.
         string cstrToLevel = _targetStage;
         _targetStage = string.Empty;
         MM.Get._levelManager.LoadLevel(cstrToLevel);
      }
      else if ((_targetStage == "RestartCheckpoint") || (_targetStage == "GameOver"))
      {
         //need to handle passing on the counting of died, since it's there we record it
         if (_targetStage == "GameOver")
         {
            // Deaths are written straight into the table here, without the refresh that
            // GetStatistic does.
            _statistics[Statistic.TIMES_DIED] = _statistics[Statistic.TIMES_DIED] + 1;
         }
         
         //EDITOR MODE COMPLETELY IGNORES THE PICKUPS
         if(EditorInterface.Get._noGhost)
         {
            // Loads the temporary state, and falls back to the default one when that load returns
            // false.
            if(!MM.Get._savegameManager.LoadGameState(SavegameManager.StateId.TEMPORARY)) MM.Get._savegameManager.LoadGameState(SavegameManager.StateId.DEFAULT);
         }
         else
         {
            //register the pickups we had in the transition
            Backpack[] backPacks = MM.Get._gameState._backPacks;
            // Records the two equipped item types of each backpack, with None for an empty slot,
            // so OnTransferGhost can equip them again after the state reload.
            _oldBackpacks = new BackpackItem.Type[backPacks.Length][];
            for(int i = 0; i < backPacks.Length; i++)
            {
               _oldBackpacks[i] = new BackpackItem.Type[2];
               if(backPacks[i].GetCurrentItem(0) != null) _oldBackpacks[i][0] = backPacks[i].GetCurrentItem(0)._type;
               else _oldBackpacks[i][0] = BackpackItem.Type.None;
               if(backPacks[i].GetCurrentItem(1) != null) _oldBackpacks[i][1] = backPacks[i].GetCurrentItem(1)._type;
               else _oldBackpacks[i][1] = BackpackItem.Type.None;
            }
            backPacks = null;
            // Same fallback as above, but OnTransferGhost runs after the load.
            if(!MM.Get._savegameManager.LoadGameState(SavegameManager.StateId.TEMPORARY, OnTransferGhost))
            {
               MM.Get._savegameManager.LoadGameState(SavegameManager.StateId.DEFAULT, OnTransferGhost);
            }
         }
      }
   }
   private void OnTransferGhost()
   {
      // Copies this instance's persistent statistics (deaths, play time, air time) into the game
      // manager that MM.Get holds after the load; other statistics there keep their loaded values.
      MM.Get._gameManager.InsertStatistics(Statistics);
      
      for(int i = 0; i < _oldBackpacks.Length; i++)
      {
         // TryEquipItem receives None for slots that were empty; the arrays follow the backpack
         // order recorded before the reload.
         MM.Get._gameState._backPacks[i].TryEquipItem(_oldBackpacks[i][0], 0);
         MM.Get._gameState._backPacks[i].TryEquipItem(_oldBackpacks[i][1], 1);
      }
      
   }
   private BackpackItem.Type[][] _oldBackpacks;

   public void Restart()
   {
      // Refuses while a level loads; the overload below checks only for a pending transition.
      if(IsLoadingALevel) return;
      
      Restart(1.0f);
   }
   
   public void Restart(float fadeOutTime)
   {
      if(_targetStage == string.Empty) // Prevent restarting level after already initiated level transition
      {
         _targetStage = "RestartCheckpoint";   
         
         // Pins the camera during the fade-out at the current camera's last tracked position, or
         // at the origin when there is no camera.
         CameraMutatorStatic restartCameraMutator = new CameraMutatorStatic(new CameraEffectFixedLocation(MM.Get._cameraManager.GetCurrentCamera() != null ? MM.Get._cameraManager.GetCurrentCamera().LastTrackPosition : Vector3.zero), 0, 0, 500000);
         restartCameraMutator.Activate(Vector3.zero);
   
         MM.Get._fade.StartFade(Fade.FadeState.FadeOut, fadeOutTime, FadeOutCompleteTransition);
      }
   }

   public void GameOver()
   {
      if(IsLoadingALevel) return;
      
      // Challenge fades out in 0.25 seconds; the other difficulties take 1 second.
      GameOver((_currentDifficulty != Difficulty.Challenge) ? 1.0f : 0.25f);
   }
   
   public void GameOver(float fadeOutTime)
   {
      if(_targetStage == string.Empty) // Prevent game over after already initiated level transition
      {
         _targetStage = "GameOver";
         
         CameraMutatorStatic restartCameraMutator = new CameraMutatorStatic(new CameraEffectFixedLocation( MM.Get._cameraManager.GetCurrentCamera() != null ? MM.Get._cameraManager.GetCurrentCamera().LastTrackPosition : Vector3.zero), 0, 0, 500000);
         restartCameraMutator.Activate(Vector3.zero);
        
         MM.Get._fade.StartFade(Fade.FadeState.FadeOut, fadeOutTime, FadeOutCompleteTransition);
      }
   }  
    
   public void InitiateSaveGameToDisk()
   {
      //instantiate the Autosave indicator manager
      GameObject go = new GameObject("Autosave Indicator");
      AutosaveIndicator ai = go.AddComponent<AutosaveIndicator>();
      // The indicator's OnGameSaved is the completion callback of the disk save of the default
      // state.
      MM.Get._savegameManager.SaveGameStateToDisk(SavegameManager.StateId.DEFAULT, ai.OnGameSaved);
   }

   /// <summary>
   /// Finishes every transition: places the players' checkpoint, fades in, re-enables the camera,
   /// clears _inTransition and undoes the PauseGame from OnLevelLeaving or Initialize.
   /// </summary>
   public void OnLevelEntered(string levelName)
   {      
      // Tell the new level area
      _currentAreaID = MM.Get._levelManager.GetLevelRoot()._area;
      
      //New Checkpoint positioning
      
      if ((_levelEnterCheckpoint != string.Empty) && (GameObject.Find(_levelEnterCheckpoint) != null))
      {
         GameObject obj = GameObject.Find(_levelEnterCheckpoint);
         //ALL OF THIS IS FOR THE COOP CHECKPOINT
         GameObject obj2 = GameObject.Find(_levelEnterCheckpoint + "_p2"); 
         // An object whose name has the "_p2" suffix gives the second player's position; without
         // it, both players share the first position.
         Vector3 pos = obj.transform.position;
         Vector3 pos2 = pos;
         if(obj2 != null)
         {
            pos2 = obj2.transform.position;
         }
         // Sign of the offset from the parent, +1 or -1 (Mathf.Sign returns 1 for 0), used both as
         // the facing and as the push direction. Example: a door volume with an x scale of 2 on
         // the +1 side moves the spawn 0.2 + 1 = 1.2 units outward.
         float rotation = Mathf.Sign(obj.transform.position.x - obj.transform.parent.position.x);
         if(obj.GetComponent<DoorVolume>() != null) 
         {
            pos.x += rotation * (0.2F + Mathf.Abs(obj.transform.localScale.x * 0.5F));
         }
         pos.z = 0;
    
         MM.Get._gameState.SetCheckPoint(pos, pos2, rotation);
         
         _levelEnterCheckpoint = string.Empty;
      }
      else if (MM.Get._gameState._checkPoint._level != levelName)
      {
         // The saved checkpoint belongs to another level, so the first boy-enabled spawn template
         // gives the position and facing.
         var spawnTemplates = MM.Get._levelManager.GetSpawnTemplates(ActivationControl.SpawnControl.BoyEnabled);
         
         MM.Get._gameState.SetCheckPoint(spawnTemplates[0]._objectToSpawn.transform.position, spawnTemplates[0]._objectToSpawn.GetComponent<PlayerBase>()._dir);
      }
      else
      {
         // Same level as the checkpoint and no named entry point, so all players are revived
         // without moving the checkpoint.
         MM.Get._playerManager.ReviveAllPlayers();
      }
      
      // Fade in
      MM.Get._fade.StartFade(Fade.FadeState.FadeIn, FADE_IN_SECONDS, FadeInCompleteStart);
      
      MM.Get._cameraManager.GetCurrentCamera().SetEnabled(true);
      _inTransition = false;

      UnpauseGame();
   }
   
   
   public void ShowStatistics()
   {
      // Any difficulty other than Hard, Challenge included, is shown with the normal label.
      TableMenu.TableEntry[] entries =
      {
         new TableMenu.TableEntry(MainMenuBase.GetString("item_play_mode"),
                                  CurrentPlayMode == PlayMode.BOY_AND_GIRL ? MainMenuBase.GetString("item_coop") : MainMenuBase.GetString("item_singleplayer")),
         new TableMenu.TableEntry(MainMenuBase.GetString("item_difficulty"),
                                  CurrentDifficulty == Difficulty.Hard ? MainMenuBase.GetString("item_difficulty_hard") : MainMenuBase.GetString("item_difficulty_normal")),
         new TableMenu.TableEntry(string.Empty, string.Empty),
         new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_time"),
                                  PidTimer.FormatTime(GetStatistic(Statistic.PLAY_TIME))),
         new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_defeated"),
                                  ((int) GetStatistic(Statistic.TIMES_DIED)).ToString()),
         new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_items"),
                                  ((int) GetStatistic(Statistic.ITEMS_USED)).ToString()),
         new TableMenu.TableEntry(string.Empty, string.Empty),
         new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_air_time"),
                                  PidTimer.FormatTime(GetStatistic(Statistic.AIR_TIME))),
         new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_stars"),
                                  ((int) GetStatistic(Statistic.STARS_COLLECTED)).ToString()),
         new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_constellations"),
                                  ((int) GetStatistic(Statistic.SECRET_CONSTELLATIONS)).ToString()),
         new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_rooms"),
                                  ((int) GetStatistic(Statistic.SECRET_ROOMS)).ToString()),
         new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_souvenirs"),
                                  ((int) GetStatistic(Statistic.SOUVENIRS_FOUND)).ToString()),
      };
      
      Debug.Log("Time spent excluding deaths: " + PidTimer.FormatTime(GetStatistic(Statistic.PLAY_TIME_PERFECT)));
      
      
      TableMenu tableMenu = null;
      
      // Consoles and the full version on Steam get upload and exit buttons. _result starts at 0,
      // the upload button, which OnStatisticsClosed treats as a request to submit.
      if (Platform.IsPs3() || Platform.IsXbox360() || Platform.IsSteam)
      {
         if (false == MM.Get._userManager.IsTrial())
         {
            tableMenu = new TableMenu(MainMenuBase.GetString("item_statistics"), entries,
                                      new string[] {MainMenuBase.GetString("item_upload_score"), MainMenuBase.GetString("ingame_exit_game")});
            tableMenu._result = 0;
         }
         else
         {
            tableMenu = new TableMenu(MainMenuBase.GetString("item_statistics"), entries, false);   
         }
      }
      else
      {
         tableMenu = new TableMenu(MainMenuBase.GetString("item_statistics"), entries, false);
      }
      
      MM.Get._menuManager.PushMenu(tableMenu, OnStatisticsClosed);
   }
   
   
   public void ShowHardUnlocked(MenuBase m)
   {
      // Pushes the notice before clearing the flag. Closing the notice goes through
      // OnStatisticsClosed, which on upload platforms submits the statistics because the menu is
      // not a TableMenu.
      MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(MainMenuBase.GetString("hard_difficulty_unlocked")), 
                                     OnStatisticsClosed);
      SetHardUnlock(false);
   }

   
   /// <summary>
   /// Decides what follows the statistics table or the unlock notice: a submission, a discard
   /// warning, the hard-unlock notice, or leaving the game state.
   /// </summary>
   private void OnStatisticsClosed(MenuBase m)
   {
      MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, 1);
      
      TableMenu tableMenu = null;
      
      if (m is TableMenu)
      {
         tableMenu = (TableMenu)m;
      }
      
      //Upload results
      if ((false == MM.Get._userManager.IsTrial()) &&
          ((false == Platform.IsPc()) ||
           (Platform.IsSteam)))
      {
         // Submits when the upload button was confirmed or when the closed menu was not the table;
         // cancelling or choosing exit leads to the discard warning.
         if (((m is TableMenu) && (tableMenu._result == 0) && (false == tableMenu._cancelled)) || 
             (false == (m is TableMenu)))
         {
            _busy = new SimpleBusyMenu(Localize.Get("info_register_stats", Localize.Type.System));
            MM.Get._menuManager.PushMenu(_busy);
  
            // Submits the live table, not the refreshed copy from Statistics.
            MM.Get._leaderboardManager.SubmitStatistics(CurrentPlayMode, CurrentDifficulty, _statistics, OnStatsSubmitted);
         }
         else
         {
            MM.Get._menuManager.PushMenu(new SimpleConfirmationMenu(Localize.Get("warning_discard_score", Localize.Type.Menu)),
                                           OnShownWarningDiscardScores);
         }
      }
      else
      {
         // Trial, or PC without Steam: there is no upload, so the flow goes straight to the unlock
         // notice or to leaving the game state.
         if (_unlockHard)
         {
            MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(MainMenuBase.GetString("hard_difficulty_unlocked")), 
                                        OnStatisticsFinished);
         }
         else
         {
            MM.Get.LeaveGameState(OnLeftGameState);
         }
      }
   }
   
   
   private void OnStatisticsFinished(MenuBase mb)
   {
      MM.Get.LeaveGameState(OnLeftGameState);
   }

   
   private void OnShownWarningDiscardScores(MenuBase mb)
   {
      SimpleConfirmationMenu confirm = (SimpleConfirmationMenu)mb;
      
      // A confirmed discard continues as a finished upload would. Declining returns to the
      // statistics table, so the user loops until they submit or discard.
      if (confirm._result && (false == confirm._cancelled))
      {
         //Drop the score
         if (_unlockHard)
         {
            MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(MainMenuBase.GetString("hard_difficulty_unlocked")), 
                                           OnStatisticsFinished);
         }
         else
         {
            MM.Get.LeaveGameState(OnLeftGameState);
         }
      }
      else
      {
         ShowStatistics();
      }
   }
   
   
   private SimpleBusyMenu _busy;

   
   private void OnStatsSubmitted(LeaderboardManager.StatSubmitResult result, string text)
   {
      // Closes the busy menu first. A failure with a message shows it and then returns to the
      // table; a failure without a message returns at once.
      if (_busy != null)
      {
         _busy.Complete();
         _busy = null;
      }
      
      if(result == LeaderboardManager.StatSubmitResult.SUCCESS)
      {
         MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(MainMenuBase.GetString("leaderboard_score_submitted")), OnScoreSubmittedClosed);
      }
      else
      {
         if (text.Length > 0)
         {
            MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(text), OnStatsFailedClosed);
         }
         else
         {
            ShowStatistics();
         }
      }
   }
   
   
   private void OnScoreSubmittedClosed(MenuBase m)
   {
      if (_unlockHard)
      {
         MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(MainMenuBase.GetString("hard_difficulty_unlocked")), 
                                       OnStatisticsFinished);
      }
      else
      {
         MM.Get.LeaveGameState(OnLeftGameState);
      }
   }
   
   
   /// <summary>
   /// Static, and last in every exit chain: clears the unlock flag, logs out with 1 and loads the
   /// main menu level.
   /// </summary>
   private static void OnLeftGameState()
   {
      SetHardUnlock(false);
      MM.Get._userManager.LogOutUser(1);
      MM.Get._levelManager.LoadLevel("Level_0_0_0_MainMenu");
   }
   
   
   private void OnStatsFailedClosed(MenuBase m)
   {
      ShowStatistics();
   }

   
   private void UpdateAllStatistics()
   {
      foreach (Statistic s in Enum.GetValues(typeof(Statistic)))
      {
         UpdateStatistic(s);
      }
   }
   
   private void UpdateStatistic(Statistic s)
   {
      // Only play time and souvenirs are derived; every other statistic is returned as stored.
      switch (s)
      {
      case Statistic.PLAY_TIME:
      case Statistic.PLAY_TIME_PERFECT:
         // Both play-time statistics grow by the same delta. While paused nothing is added, but
         // _lastPausetime still moves to now. Example: unpaused at 100 s of real time and read at
         // 130 s, each gains 30 s.
         float ptDelta = (IsPaused()) ? 0 : (Time.realtimeSinceStartup - _lastPausetime);
         _statistics[Statistic.PLAY_TIME] = _statistics[Statistic.PLAY_TIME] + ptDelta;
         _statistics[Statistic.PLAY_TIME_PERFECT] = _statistics[Statistic.PLAY_TIME_PERFECT] + ptDelta;
         _lastPausetime = Time.realtimeSinceStartup;
         break;
      case Statistic.SOUVENIRS_FOUND:
         int foundSouvenirCount = 0;
         // Counts acquired souvenirs in the first backpack only, skipping null entries, and
         // overwrites the stored value.
         foreach (BackpackSouvenir souvenir in MM.Get._gameState._backPacks[0]._souvenirs)
         {
            if (souvenir != null && souvenir._isAquired) 
            {
               foundSouvenirCount++;
            }
         }
         
         _statistics[Statistic.SOUVENIRS_FOUND] = foundSouvenirCount;
         break;
      }
   }
   
   private void InsertStatistics(Dictionary<Statistic, float> newStats)
   {
      // Overwrites only keys found in PersistentStats; any other key in newStats is ignored.
      foreach (var stat in newStats)
      {
         if (PersistentStats.Contains(stat.Key))
         {
            _statistics[stat.Key] = stat.Value;
         }
      }
   }
   
   private void FadeInCompleteStart(Fade f)
   {
   }
   
   
   public void OnLevelLeaving(string levelName)
   {
      // Pauses before the level goes away and marks the transition, so IsLoadingALevel stays true
      // until OnLevelEntered unpauses.
      PauseGame();
      _inTransition = true;

      GravityGrape.RemoveAll();
      GravityBeam.RemoveAll();
      BurstBeam.RemoveAll();
   }
   
   
   public void OnStageEntered(StateMetaData stateMetaData)
   {
      // A fresh start with no valid checkpoint and no named entry point enters at the
      // "DoorEntryPointStart" object; the level loaded is the checkpoint's level in every case.
      if(!stateMetaData._debugStart && 
         _levelEnterCheckpoint == string.Empty && 
         !MM.Get._gameState._checkPoint._isValid)
      {
         _levelEnterCheckpoint = "DoorEntryPointStart";
      }
      
      MM.Get._levelManager.LoadLevel(MM.Get._gameState._checkPoint._level);
   }

   public bool IsPaused()
   {
      return (_pauseCount > 0);
   }
   
   /// <summary>
   /// Nesting count: only the step from 0 to 1 pauses and only the step from 1 to 0 resumes, so
   /// calls must be balanced. An extra UnpauseGame takes the count below zero, and the next
   /// PauseGame then does not pause.
   /// </summary>
   private int _pauseCount = 0;
   
   public void PauseGame()
   {
      ++ _pauseCount;
      
      if(_pauseCount == 1) 
      {
         Time.timeScale = 0; 
         
         // Accrues play time up to the pause. _lastPausetime is left unchanged here and reset on
         // unpause, so the paused span is not counted.
         float ptDelta = (Time.realtimeSinceStartup - _lastPausetime);
         _statistics[Statistic.PLAY_TIME] = _statistics[Statistic.PLAY_TIME] + ptDelta;
         _statistics[Statistic.PLAY_TIME_PERFECT] = _statistics[Statistic.PLAY_TIME_PERFECT] + ptDelta;

         // Copies the delegate to a local before the null check, so it cannot become null between
         // the check and the call.
         MM.BasicDelegate ohCsharpWhy = OnPaused;
         if (null != ohCsharpWhy)
         {
            ohCsharpWhy();
         }

         
         //tell all the components about the pause!
         UnityEngine.Object[] components = UnityEngine.Object.FindObjectsOfType(typeof(PidBehaviour));
         // Finds and notifies every PidBehaviour in the scene, then pauses the audio.
         foreach(PidBehaviour component in components) component.OnPauseGame();
         AudioManager.SetPaused(true);
      }
   }
   
   public void UnpauseGame()
   {
      -- _pauseCount;
      
      if(_pauseCount == 0)
      {
         Time.timeScale = 1;
         // Restarts play-time measurement from now, dropping the paused interval.
         _lastPausetime = Time.realtimeSinceStartup;
         
         MM.BasicDelegate ohCsharpWhy = OnUnpaused;
         if (null != ohCsharpWhy)
         {
            ohCsharpWhy();
         }
         
         
         //tell all the components about the unpause!
         UnityEngine.Object[] components = UnityEngine.Object.FindObjectsOfType(typeof(PidBehaviour));
         foreach(PidBehaviour component in components) component.OnUnpauseGame();
         AudioManager.SetPaused(false);
      }
   }
   
   /// <summary>
   /// Raised on the first pause and on the final unpause, before the scene's behaviours are
   /// notified.
   /// </summary>
   public MM.BasicDelegate OnPaused;
   public MM.BasicDelegate OnUnpaused;
}
