/*
 * Drives the save slot screen, where three slot buttons and a delete button show each slot's load
 * result and metadata. Choosing a slot starts a new game, loads an existing one or reports an
 * error. A new game passes a NewGameCreationData value through a chain of popups: play mode, then
 * difficulty, then, for non-PC co-op, a second-player join screen. The last step invokes its
 * _completed callback, which here is OnGameCreated. Saves, loads and deletes are asynchronous
 * SavegameManager calls, each behind a SimpleBusyMenu held in _busy that the completion handler
 * dismisses. After a successful save or load the state id goes into _idToLoad and the menu
 * completes itself, and OnGameLoadedAndMenuClosed loads that state once the menu has closed.
 */
using System;
using UnityEngine;

public class SaveSlotMenu : MainMenuBase
{
    /// <summary>
    /// Signature for the call that receives the finished metadata and its target slot when setup
    /// ends; OnGameCreated and OnGameReadyToStart both match it.
    /// </summary>
    public delegate void StateInitializedCallback(StateMetaData data, int slot);

    /// <summary>
    /// Popup showing a list of game types, one player or boy and girl.
    /// </summary>
    private class GameTypePopup : MultiOptionMenu
    {
        /// <summary>
        /// Option 0 is single player and option 1 is co-op, and the preselected index follows the
        /// incoming play mode. The struct is boxed into _customData so that Complete can unbox it
        /// again.
        /// </summary>
        public GameTypePopup(NewGameCreationData data):
            base(GetString("item_play_mode"), new string[] { GetString("item_singleplayer"), GetString("item_coop") })
        {
            _result = data._state._playMode == GameManager.PlayMode.BOY_AND_GIRL ? 1 : 0;
            _customData = data;
        }

        /// <summary>
        /// On confirm this records the chosen mode in the unboxed copy and fades to the difficulty
        /// popup with that copy instead of finishing. Only a cancel reaches base.Complete here.
        /// </summary>
        override protected void Complete()
        {
            if (_cancelled == false)
            {
                NewGameCreationData data = (NewGameCreationData)_customData;
                data._state._playMode = _result == 1 ? GameManager.PlayMode.BOY_AND_GIRL : GameManager.PlayMode.BOY;

                FadeToMenu(new DifficultyPopup(data));
            }
            else
            {
                base.Complete();
            }
        }
    }

    /// <summary>
    /// Difficulty popup
    /// </summary>
    private class DifficultyPopup : MultiOptionMenu
    {
        /// <summary>
        /// Busy overlay shown while trophy data initializes; it stays null when Start did not need
        /// to wait.
        /// </summary>
        private SimpleBusyMenu _busy;

        public DifficultyPopup(NewGameCreationData data) :
            base(GetString("item_difficulty"), new string[] { GetString("item_difficulty_normal"), GetString("item_difficulty_hard") })
        {
            // The enum value is cast to an option index, so Hard preselects index 1 only if Hard
            // converts to 1, and Complete maps index 1 back to Hard.
            _result = (int)(data._state._difficulty == GameManager.Difficulty.Hard ? GameManager.Difficulty.Hard : GameManager.Difficulty.Normal);
            _customData = data;
        }

        /// <summary>
        /// Runs once trophy data is ready, either called directly from Start or as the trophy
        /// manager callback. It dismisses any busy overlay, disables the Hard button when hard mode
        /// is locked and moves a Hard preselection back to Normal, then unsubscribes so later ready
        /// notifications no longer reach this popup.
        /// </summary>
        public void OnTrophyManagerIsReady()
        {
            if (_busy != null)
            {
                _busy.Complete();
            }

            if (MM.Get._userManager.HardUnlocked == false)
            {
                _buttons[1].Usable = false;
                if (_result == 1)
                {
                    _result = 0;
                }
            }

            MM.Get._trophyManager._onReadyCallback -= OnTrophyManagerIsReady;
        }

        override protected void Start()
        {
            base.Start();

            // There are three cases. In trial, or when trophies are ready and Hard is locked, Hard
            // is disabled at once. Outside trial with trophies not ready, a busy overlay is shown
            // and the unlock check waits for the ready callback. Otherwise the ready handler runs
            // immediately.
            if (MM.Get._userManager.IsTrial() || (MM.Get._trophyManager.IsReady() && MM.Get._userManager.HardUnlocked == false))
            {
                _buttons[1].Usable = false;
                if (_result == 1)
                {
                    _result = 0;
                }

                OnTrophyManagerIsReady();
            }
            else if (MM.Get._userManager.IsTrial() == false && MM.Get._trophyManager.IsReady() == false)
            {
                _busy = new SimpleBusyMenu();
                MM.Get._menuManager.PushMenu(_busy);
                // Subscribing before InitializeTrophies means a ready notification raised during
                // that call still reaches this popup.
                MM.Get._trophyManager._onReadyCallback += OnTrophyManagerIsReady;
                MM.Get._trophyManager.InitializeTrophies();
            }
            else
            {
                OnTrophyManagerIsReady();
            }
        }

        override protected void Complete()
        {
            if (_cancelled == false)
            {
                NewGameCreationData data = (NewGameCreationData)_customData;
                data._state._difficulty = _result == 1 ? GameManager.Difficulty.Hard : GameManager.Difficulty.Normal;
                // Co-op needs a second user. On PC, player index 1 is logged in on custom
                // controller 1, and OnUserSignedIn calls base.Complete after the login. On other
                // platforms the flow fades to PlayerJoinPopup. Single player and cancel complete
                // directly.
                if (data._state._playMode == GameManager.PlayMode.BOY_AND_GIRL)
                {
                    if (Platform.IsPc())
                    {
                        MM.Get._userManager.LogInUser(1, MM.Get._controllerManager.GetCustomController(1), OnUserSignedIn);
                    }
                    else
                    {
                        FadeToMenu(new PlayerJoinPopup(data));
                    }
                }
                else
                {
                    base.Complete();
                }
            }
            else
            {
                base.Complete();
            }
        }

        /// <summary>
        /// Completes only on a successful login; any other progress value leaves the popup open.
        /// </summary>
        public void OnUserSignedIn(int playerIndex, UserManager.LoginProgress progress)
        {
            if (progress == UserManager.LoginProgress.LoggedIn)
            {
                base.Complete();
            }
        }

        /// <summary>
        /// Unless cancelled, this fires _completed for single player and for PC co-op. Non-PC co-op
        /// leaves that call to PlayerJoinPopup.Close, so exactly one of the two popups reports the
        /// new game.
        /// </summary>
        override public void Close()
        {
            if (_cancelled == false)
            {
                NewGameCreationData data = (NewGameCreationData)_customData;
                if (data._state._playMode != GameManager.PlayMode.BOY_AND_GIRL || Platform.IsPc())
                {
                    data._completed(data._state, data._slot);
                }
            }
        }
    }

    /// <summary>
    /// Popup to ask for player 2 to join, used only for non-PC.
    /// </summary>
    public class PlayerJoinPopup : FadingMenu<BlendFader>
    {
        /// <summary>
        /// Seconds the popup stays open after player 2 logs in, before it completes.
        /// </summary>
        private const float CloseDelay = 0.5f;
        /// <summary>
        /// NaN means no close is scheduled; OnUserSignedIn sets a real-time deadline that
        /// VisibleUpdate compares against.
        /// </summary>
        private float _menuCloseTime = float.NaN;
        private Vector2 _iconSize;
        public object _customData;
        public bool _cancelled;
        private PidUIController _p2Controller;
        private PidUIHorizontalArranger _hArrange;
        private SimpleBusyMenu _busyMenu;

        public PlayerJoinPopup(NewGameCreationData meta)
        {
            _customData = meta;
        }

        override protected void Start()
        {
            // Icons are 192x124 by default and square 192x192 on PS3, and both are drawn at 70
            // percent, for example 134.4x86.8.
            _iconSize = new Vector2(192f, 124f);
            if (Platform.IsPs3())
            {
                _iconSize = new Vector2(192f, 192f);
            }

            PidUIVerticalArranger a = RegisterElement<PidUIVerticalArranger>(
                new PidUIVerticalArranger(PidGUI.UIArea, 30f, PidUIVerticalArranger.HAlign.CENTER,
                    PidUIVerticalArranger.VAlign.COMPRESS_CENTER));

            a.AddElement<PidUITextElement>(DefaultTextElement(GetString("item_press_to_join")));
            _hArrange = a.AddElement<PidUIHorizontalArranger>(new PidUIHorizontalArranger(new Rect(0, 0, -1, -1), 50f, PidUIHorizontalArranger.HAlign.COMPRESS_CENTER, PidUIHorizontalArranger.VAlign.TOP));
            // Player 1's icon is highlighted and bound to its hardware id; player 2's starts
            // unselected with id -1 until a pad joins.
            _hArrange.AddElement<PidUIController>(new PidUIController(_iconSize * 0.7f, PidGUI.SelectedColor, MM.Get._userManager.GetUserController(0).GetHardwareID()));
            _p2Controller = _hArrange.AddElement<PidUIController>(new PidUIController(_iconSize * 0.7f, PidGUI.UnselectedColor, -1));
            // AttractMode is switched off again in OnUserSignedIn after a successful login.
            MM.Get._controllerManager.AttractMode = true;
        }

        override protected void VisibleUpdate(Controller c)
        {
            // Once the scheduled close time has passed, player 2's icon gets its final tint and
            // the popup completes.
            if (float.IsNaN(_menuCloseTime) == false && _menuCloseTime < Time.realtimeSinceStartup)
            {
                _hArrange.SetElementColor(_p2Controller, _p2Controller.Tint);
                Complete();
            }

            if (c.GetButtonDown(InputLayout.Button.CANCEL))
            {
                Complete();
                _cancelled = true;
            }

            // Join presses are read through virtual controller 0, and GetLatestController returns
            // the physical pad behind the OK press.
            VirtualController vc = MM.Get._controllerManager.GetController(0);

            if (vc.GetButtonDown(InputLayout.Button.OK))
            {
                Controller co = vc.GetLatestController();
                // Pads with hardware id -1 and pads already owned by player 1 are ignored. Any
                // other pad is logged in as player index 1 behind a busy overlay.
                if (co.GetHardwareID() != -1 && MM.Get._userManager.GetUserController(0).Contains(co) == false)
                {
                    _busyMenu = new SimpleBusyMenu();
                    MM.Get._menuManager.PushMenu(_busyMenu);
                    MM.Get._userManager.LogInUser(1,  co, OnUserSignedIn);
                }
            }

            base.VisibleUpdate(c);
        }

        /// <summary>
        /// On success this binds player 2's icon to the new controller, highlights it and schedules
        /// completion CloseDelay seconds later. A logout while in game leaves the game state and
        /// returns to the main menu. Any other result just removes the busy overlay, so another
        /// press can try again.
        /// </summary>
        public void OnUserSignedIn(int playerIndex, UserManager.LoginProgress progress)
        {
            if(progress == UserManager.LoginProgress.LoggedIn)
            {
                MM.Get._controllerManager.AttractMode = false;
                _p2Controller.Player = MM.Get._userManager.GetUserController(1).GetHardwareID();
                _p2Controller.Tint = PidGUI.SelectedColor;
                _busyMenu.Complete();
                _busyMenu = null;
                _menuCloseTime = Time.realtimeSinceStartup + CloseDelay;
            }
            else if (progress == UserManager.LoginProgress.LoggedOut && MM.Get.InGameState())
            {
                MM.Get.LeaveGameState(OnLeftGameState);
            }
            else if (_busyMenu != null)
            {
                _busyMenu.Complete();
                _busyMenu = null;
                return;
            }
        }

        /// <summary>
        /// Runs after the game state has been left: it logs out user 1 and loads the main menu
        /// level.
        /// </summary>
        private static void OnLeftGameState()
        {
            MM.Get._userManager.LogOutUser(1);

            MM.Get._levelManager.LoadLevel("Level_0_0_0_MainMenu");
        }

        /// <summary>
        /// Unless cancelled, hands the state and slot to _completed when a callback is set.
        /// </summary>
        public override void Close()
        {
            if (_cancelled == false)
            {
                NewGameCreationData data = (NewGameCreationData)_customData;
                if (data._completed != null)
                {
                    data._completed(data._state, data._slot);
                }
            }
        }
    }

    /// <summary>
    /// Struct containing new game creation data
    /// </summary>
    public struct NewGameCreationData
    {
        /// <summary>
        /// Metadata being built or loaded, the target save slot and the callback that receives them
        /// when setup completes.
        /// </summary>
        public StateMetaData            _state;
        public int                      _slot;
        public StateInitializedCallback _completed;
    }

    /// <summary>
    /// Number of spaces GetSlotString puts between the slot letter and the slot description.
    /// </summary>
    private const int Spacing = 6;

    /// <summary>
    /// Buttons for slots 0 to 2, whose Custom holds the slot index; the delete button uses -1.
    /// </summary>
    private PidUIMenuButton[] _slots = new PidUIMenuButton[3];
    private PidUIMenuButton _delete;
    private PidUITextElement _tooltip;

    /// <summary>
    /// Both arrays are indexed by slot 0 to 2, supplied by the constructor and refilled by
    /// OnGameMetaDataRetrieved after a delete.
    /// </summary>
    private SavegameManager.LoadResult[] _results;
    private StateMetaData[] _meta;
    private SimpleBusyMenu _busy;

    /// <summary>
    /// Counts metadata callbacks after a delete; the display refreshes once all three slots have
    /// reported.
    /// </summary>
    private int _numRetrieved;
    /// <summary>
    /// State id kept as an int between a successful save or load and the menu closing.
    /// </summary>
    private int _idToLoad;

    /// <summary>
    /// Boxed into a confirmation menu's _customData to carry metadata and slot across the co-op
    /// warning.
    /// </summary>
    private struct StartGameData
    {
        public StateMetaData            _meta;
        public int                      _slot;
    }

    public SaveSlotMenu(StateMetaData[] meta, SavegameManager.LoadResult[] results)
	{
        _meta       = meta;
        _results    = results;
	}

    /// <summary>
    /// Defaults are Normal difficulty, single player, the current time as save date, zero playtime
    /// and the Landing area. The popups may change mode and difficulty before completedCallback
    /// gets the result.
    /// </summary>
    public static void NewGame(int slot, StateInitializedCallback completedCallback)
    {
        NewGameCreationData data = new NewGameCreationData();
        data._state = new StateMetaData();
        data._state._difficulty = GameManager.Difficulty.Normal;
        data._state._playMode = GameManager.PlayMode.BOY;
        data._state._debugStart = false;
        data._state._savedate = System.DateTime.Now;
        data._state._totalPlaytime = 0f;
        data._state._areaID = LevelRoot.Area.Landing;
        data._slot = slot;
        data._completed = completedCallback;

        MM.Get._menuManager.PushMenu(new GameTypePopup(data));
    }

    /// <summary>
    /// Same popup chain as NewGame, but with _debugStart set and the area set to None.
    /// </summary>
    public static void NewChallenge(int slot, StateInitializedCallback completedCallback)
    {
        NewGameCreationData data = new NewGameCreationData();
        data._state = new StateMetaData();
        data._state._difficulty = GameManager.Difficulty.Normal;
        data._state._playMode = GameManager.PlayMode.BOY;
        data._state._debugStart = true;
        data._state._savedate = System.DateTime.Now;
        data._state._totalPlaytime = 0f;
        data._state._areaID = LevelRoot.Area.None;
        data._slot = slot;
        data._completed = completedCallback;

        MM.Get._menuManager.PushMenu(new GameTypePopup(data));
    }

    override protected void Start()
    {
        // Outer arranger a fills the area and stacks the button column b above the tooltip.
        PidUIVerticalArranger a = RegisterElement(new PidUIVerticalArranger(PidGUI.UIArea, 0f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.FILL_CENTER));
        PidUIVerticalArranger b = new PidUIVerticalArranger(PidGUI.UIArea, 0f, PidUIVerticalArranger.HAlign.LEFT, PidUIVerticalArranger.VAlign.COMPRESS_TOP);
        a.AddElement(b);

        for (int i = 0; i < 3; ++i)
        {
            _slots[i] = new PidUIMenuButton(GetSlotString(i), Vector2.zero, 0.6f);
            _slots[i].Custom = i;
            _slots[i].OnSelect += OnSelected;
            _slots[i].OnOk += OnOk;
            _slots[i].OnCancel += OnCancelled;
            b.AddElement(_slots[i]);
        }

        _delete = new PidUIMenuButton(GetString("item_delete"), Vector2.zero, 0.6f);
        _delete.Custom = -1;
        _delete.OnSelect += OnSelected;
        _delete.OnOk += OnOk;
        _delete.OnCancel += OnCancelled;
        // Delete is disabled when every slot reports file-not-found, except on PS3 where it stays
        // enabled.
        _delete.Usable = CanDelete();
        b.AddElement(_delete);

        _tooltip = DefaultTextElement(GetSlotString(0), 0.5f);
        a.AddElement(_tooltip);

        // Up and down navigation wraps: slot 0, slot 1, slot 2, delete, then back to slot 0.
        _slots[0].UpButton = _delete;
        _slots[0].DownButton = _slots[1];
        _slots[1].UpButton = _slots[0];
        _slots[1].DownButton = _slots[2];
        _slots[2].UpButton = _slots[1];
        _slots[2].DownButton = _delete;
        _delete.UpButton = _slots[2];
        _delete.DownButton = _slots[0];
        _slots[0].Selected = true;

        a.SetYLock(true);
    }

    private bool CanDelete(int slot)
    {
        // Any result except not-found counts as deletable, including corrupt and access-denied
        // slots.
        return _results[slot] == SavegameManager.LoadResult.LOAD_FILE_NOT_FOUND ? false : true;
    }

    private bool CanDelete()
    {
        return CanDelete(0) || CanDelete(1) || CanDelete(2) || Platform.IsPs3();
    }

    /// <summary>
    /// Rewrites each slot label from the current _results and _meta and rechecks the delete button;
    /// called once fresh metadata for all three slots has arrived.
    /// </summary>
    private void UpdateDisplay()
    {
        for (int i = 0; i < 3; ++i)
        {
            ((PidUITextElement)_slots[i].SubElement).Text = GetSlotString(i);
        }

        _delete.Usable = CanDelete();
    }

    private void OnSelected(PidUIMenuButton button, Controller c)
    {
        // Slot buttons show their save date as the tooltip; the delete button, Custom -1, clears
        // it.
        int result = (int)button.Custom;
        if (result >= 0 && result <= 2)
        {
            _tooltip.Text = GetTooltipString(result);
        }
        else
        {
            _tooltip.Text = string.Empty;
        }
    }

    /// <summary>
    /// Handles the slot picker opened from the delete button. It ignores cancel, then asks for
    /// confirmation, carrying the chosen slot in the confirmation's _customData.
    /// </summary>
    private void OnDeleteGame(MenuBase m)
    {
        MultiOptionMenu menu = (MultiOptionMenu)m;
        if (menu._cancelled)
        {
            return;
        }

        int result = menu._result;
        if (result >= 0 && result < 3)
        {
            SimpleConfirmationMenu confirmation = new SimpleConfirmationMenu(
                GetString("query_delete_game", Localize.Type.System),
                GetString("query_delete_game_ok", Localize.Type.System), 
                GetString("query_delete_game_cancel", Localize.Type.System));
            confirmation._customData = result;

            MM.Get._menuManager.PushMenu(confirmation, OnConfirmDeleteSavegame);
        }
    }

    /// <summary>
    /// A menu that is not a confirmation is ignored. A null menu is treated as confirmed for slot
    /// 0. Otherwise deletion goes ahead only if the user accepted, using the stored slot.
    /// </summary>
    private void OnConfirmDeleteSavegame(MenuBase mb)
    {
        SimpleConfirmationMenu m = null;
        if (mb != null)
        {
            m = mb as SimpleConfirmationMenu;
            if (m == null)
            {
                return;
            }
        }

        if (m == null || m._result == true)
        {
            int slot = 0;
            if (m != null)
            {
                slot = (int)m._customData;
            }

            OnConfirmDeleteSavegame(slot);
        }
    }

    /// <summary>
    /// The busy overlay set here stays up through OnGameDeleted and is removed by
    /// OnGameMetaDataRetrieved after all three slots report.
    /// </summary>
    private void OnConfirmDeleteSavegame(int slot)
    {
        _busy = new SimpleBusyMenu();
        MM.Get._menuManager.PushMenu(_busy);
        MM.Get._savegameManager.DeleteSaveSlot(slot, OnGameDeleted);
    }

    /// <summary>
    /// Metadata is re-read whatever the delete result, so the labels show what SavegameManager now
    /// reports.
    /// </summary>
    private void OnGameDeleted(bool result, int slot)
    {
        MM.Get._savegameManager.GetMetaData(OnGameMetaDataRetrieved);
    }

    public void OnGameMetaDataRetrieved(SavegameManager.LoadResult result, StateMetaData meta, int slot)
    {
        _meta[slot] = meta;
        _results[slot] = result;

        // Each call fills one slot. Only the third call resets the counter, removes the overlay
        // and refreshes the labels.
        _numRetrieved++;
        if (_numRetrieved == 3)
        {
            _numRetrieved = 0;
            _busy.Complete();
            _busy = null;

            UpdateDisplay();
        }
    }

    private void OnOk(PidUIMenuButton button, Controller c)
    {
        int result = (int)button.Custom;
        SavegameManager.LoadResult state;

        // Which button?
        if (result == -1)
        {
            // Off PS3, delete opens a slot picker in which slots without a file are disabled. On
            // PS3 it deletes at once, passing -1 as the slot, with no picker or confirmation.
            if (Platform.IsPs3() == false)
            {
                MultiOptionMenu.ExtOption[] options = new MultiOptionMenu.ExtOption[3];
                options[0] = new MultiOptionMenu.ExtOption(GetString("item_slot_a"), CanDelete(0));
                options[1] = new MultiOptionMenu.ExtOption(GetString("item_slot_b"), CanDelete(1));
                options[2] = new MultiOptionMenu.ExtOption(GetString("item_slot_c"), CanDelete(2));

                MM.Get._menuManager.PushMenu(new MultiOptionMenu(options), OnDeleteGame);
            }
            else
            {
                if (Platform.IsPs3())
                {
                    OnConfirmDeleteSavegame(-1);
                }
            }

            return;
        }

        // Slot buttons
        state = _results[result];
        // Not found starts new-game setup that ends in OnGameCreated, and success loads the slot.
        // Access denied and all other results show an error, and on PS3 the other results also
        // offer a retry.
        switch (state)
        {
            case SavegameManager.LoadResult.LOAD_FILE_NOT_FOUND:
                NewGame(result, OnGameCreated);
                break;
            case SavegameManager.LoadResult.LOAD_SUCCESS:
                LoadGame(result);
                break;
            case SavegameManager.LoadResult.LOAD_ACCESS_DENIED:
                MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(GetString("error_loading_incorrect_user", Localize.Type.System)));
                break;
            default:
                if (Platform.IsPs3())
                {
                    SimpleConfirmationMenu warning = new SimpleConfirmationMenu(GetString("error_loading_failure", Localize.Type.System), GetString("retry", Localize.Type.General), GetString("cancel", Localize.Type.General));
                    // Retry reloads the slot stored here, via OnLoadingFailedClosed.
                    warning._customData = result;

                    MM.Get._menuManager.PushMenu(warning, OnLoadingFailedClosed);
                }
                else
                {
                    MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(GetString("error_loading_failure", Localize.Type.System)));
                }
                break;
        }
    }

    /// <summary>
    /// A co-op save needs player 2 first. On PC, user 1 is logged in on custom controller 1 without
    /// waiting for a callback, and the game starts. On other platforms PlayerJoinPopup runs and
    /// then calls OnGameReadyToStart. Single-player saves load straight away.
    /// </summary>
    private void LoadGame(int slot)
    {
        bool isCoop = (_meta[slot]._playMode == GameManager.PlayMode.BOY_AND_GIRL);
        if(isCoop == true)
        {
            if(Platform.IsPc() == true)
            {
                MM.Get._userManager.LogInUser(1, MM.Get._controllerManager.GetCustomController(1), null);
                OnGameReadyToStart(_meta[slot], slot);
            }
            else
            {
                NewGameCreationData d = new NewGameCreationData();
                d._state = _meta[slot];
                d._slot = slot;
                d._completed = OnGameReadyToStart;
                MM.Get._menuManager.PushMenu(new PlayerJoinPopup(d));
            }
        }
        else
        {
            _busy = new SimpleBusyMenu();
            MM.Get._menuManager.PushMenu(_busy);
            MM.Get._savegameManager.LoadGameFromDisk(slot, OnGameLoaded);
        }
    }

    /// <summary>
    /// Retry path for PS3 load failures: accepting reruns LoadGame for the slot in _customData.
    /// </summary>
    private void OnLoadingFailedClosed(MenuBase mb)
    {
        SimpleConfirmationMenu m = (SimpleConfirmationMenu)mb;
        if (m._result)
        {
            LoadGame((int)m._customData);
        }
    }

    /// <summary>
    /// Co-op on Xbox 360 first shows a warning that must be accepted. Otherwise, or after
    /// accepting, the new state is written to the slot and OnGameSaved follows.
    /// </summary>
    public void OnGameCreated(StateMetaData data, int slot)
    {
        StartGameData startData;

        startData._meta = data;
        startData._slot = slot;

        if (data._playMode == GameManager.PlayMode.BOY_AND_GIRL && Platform.IsXbox360())
        {
            SimpleConfirmationMenu m = new SimpleConfirmationMenu(GetString("warning_coop_no_achievements_leaderboards"));
            m._customData = startData;

            MM.Get._menuManager.PushMenu(m, OnGameCreatedWarningShown);
        }
        else
        {
            _busy = new SimpleBusyMenu();
            MM.Get._menuManager.PushMenu(_busy);
            MM.Get._savegameManager.StartNewGameState(slot, data, OnGameSaved);
        }
    }

    /// <summary>
    /// Declining the warning does nothing, so no state is written and the slot menu stays open.
    /// </summary>
    private void OnGameCreatedWarningShown(MenuBase mb)
    {
        SimpleConfirmationMenu m = (SimpleConfirmationMenu)mb;
        StartGameData t = (StartGameData)m._customData;

        if (m._result)
        {
            _busy = new SimpleBusyMenu();
            MM.Get._menuManager.PushMenu(_busy);
            MM.Get._savegameManager.StartNewGameState(t._slot, t._meta, OnGameSaved);
        }
    }

    /// <summary>
    /// Counterpart of OnGameCreated for existing saves: it shows the same co-op warning but loads
    /// the slot from disk instead of creating a state.
    /// </summary>
    public void OnGameReadyToStart(StateMetaData data, int slot)
    {
        StartGameData startData;

        startData._meta = data;
        startData._slot = slot;

        if (data._playMode == GameManager.PlayMode.BOY_AND_GIRL && Platform.IsXbox360())
        {
            SimpleConfirmationMenu m = new SimpleConfirmationMenu(GetString("warning_coop_no_achievements_leaderboards"));
            m._customData = startData;

            MM.Get._menuManager.PushMenu(m, OnGameReadyToStartWarningShown);
        }
        else
        {
            _busy = new SimpleBusyMenu();
            MM.Get._menuManager.PushMenu(_busy);
            MM.Get._savegameManager.LoadGameFromDisk(slot, OnGameLoaded);
        }
    }

    private void OnGameReadyToStartWarningShown(MenuBase mb)
    {
        SimpleConfirmationMenu m = (SimpleConfirmationMenu)mb;
        StartGameData t = (StartGameData)m._customData;

        if (m._result)
        {
            _busy = new SimpleBusyMenu();
            MM.Get._menuManager.PushMenu(_busy);
            MM.Get._savegameManager.LoadGameFromDisk(t._slot, OnGameLoaded);
        }
    }

    public void OnGameSaved(SavegameManager.SaveResult result, int slot)
    {
        // Removes the overlay. On success it queues the close handler, unlocks a gamer picture and
        // completes the menu, so the state loads after the menu closes. Failure is only logged and
        // the menu stays open.
        _busy.Complete();
        _busy = null;

        if (result == SavegameManager.SaveResult.SAVE_SUCCESS)
        {
            // A fresh game starts from the blank DEFAULT state that creating the slot stored.
            _idToLoad = (int)SavegameManager.StateId.DEFAULT;
            OnCompleted += OnGameLoadedAndMenuClosed;

            MM.Get._trophyManager.UnlockGamerPicture(TrophyManager.GamerPicture.GAMER_PICTURE_KURT);
            
            Complete();
        }
        else
        {
            Debug.Log("OnGameSaved failed " + result);
        }
    }

    public void OnGameLoaded(SavegameManager.LoadResult result, SavegameManager.StateId id, int slot)
    {
        _busy.Complete();
        _busy = null;

        // On success the loaded state id is kept for the close handler. On failure
        // LOAD_FILE_CORRUPT gets the corrupt-data message and other results a generic one, with
        // retry offered on PS3.
        if (result == SavegameManager.LoadResult.LOAD_SUCCESS)
        {
            _idToLoad = (int)id;
            OnCompleted += OnGameLoadedAndMenuClosed;
            Complete();
        }
        else
        {
            Debug.Log("Could not load game: " + result);

            string msg = GetString("error_loading_failure", Localize.Type.System);
            if (result == SavegameManager.LoadResult.LOAD_FILE_CORRUPT)
            {
                msg = GetString("warning_save_data_corrupt", Localize.Type.Menu);
            }

            if (Platform.IsPs3())
            {
                SimpleConfirmationMenu warning = new SimpleConfirmationMenu(msg, GetString("retry", Localize.Type.General), GetString("cancel", Localize.Type.General));
                warning._customData = slot;

                MM.Get._menuManager.PushMenu(warning, OnLoadingFailedClosed);
            }
            else
            {
                MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(msg));
            }
        }
    }
    
    public void OnGameLoadedAndMenuClosed(MenuBase m)
    {
        // Unsubscribing first means a later completion of this menu does not load the state again.
        OnCompleted -= OnGameLoadedAndMenuClosed;
        MM.Get._savegameManager.LoadGameState((SavegameManager.StateId)_idToLoad);
    }

    private string GetTooltipString(int slot)
    {
        // A save date of zero ticks, such as a default DateTime, gives an empty tooltip.
        if (_meta[slot]._savedate.Ticks != 0)
        {
            return _meta[slot]._savedate.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// Builds the slot letter and Spacing spaces, then for a loaded slot the area name, mode,
    /// difficulty and formatted playtime joined by " , ". Slots outside 0 to 2 get no letter, and
    /// unknown results are logged and shown as corrupt.
    /// </summary>
    private string GetSlotString(int slot)
    {
        string result = string.Empty;
        switch (slot)
        {
            case 0: result += GetString("item_slot_a"); break;
            case 1: result += GetString("item_slot_b"); break;
            case 2: result += GetString("item_slot_c"); break;
        }

        for (int i = 0; i < Spacing; ++i)
        {
            result += " ";
        }

        switch (_results[slot])
        {
            case SavegameManager.LoadResult.LOAD_FILE_NOT_FOUND:
                result += GetString("item_new_game");
                break;
            case SavegameManager.LoadResult.LOAD_SUCCESS:
                // Area names are looked up in the Levels table under "name_" followed by the
                // numeric area id.
                result += Localize.Get("name_" + (int)_meta[slot]._areaID, Localize.Type.Levels) + " , ";
                result += _meta[slot]._playMode == GameManager.PlayMode.BOY_AND_GIRL ? GetString("item_coop") : GetString("item_singleplayer");
                result += " , ";
                result += _meta[slot]._difficulty == GameManager.Difficulty.Hard ? GetString("item_difficulty_hard") : GetString("item_difficulty_normal");
                result += " , ";
                result += PidTimer.FormatTime(_meta[slot]._totalPlaytime);
                break;
            case SavegameManager.LoadResult.LOAD_ACCESS_DENIED:
                result += GetString("error_access_denied", Localize.Type.System);
                break;
            default:
                Debug.Log("Result on savegame: " + slot + " is " + _results[slot]);
                result += " " + GetString("item_corrupt");
                break;
        }

        return result;
    }
}
