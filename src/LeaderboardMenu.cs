/*
 * Shows a ten-row leaderboard screen backed by a cached block of rank records, with tabs for
 * overall, friends and own-score boards and a four-way difficulty and play-mode filter. Every
 * fetch goes through GetRankData, which pushes a busy menu and asks the leaderboard manager via
 * RetrieveRankData; the answer comes back to LoadRankData, which closes the busy menu, merges or
 * replaces _currentDataSet and calls UpdateDisplayRanks to fill the rows. _currentRankOffset and
 * _currentSelectedRankIndex are absolute rank positions shared by all these paths, and they become
 * array indices by subtracting the data set's _offset. Moving the cursor past the first or last
 * row selects one of two invisible scroll buttons, whose handlers either slide the window over
 * cached rows or fetch the neighbouring block. Start must run before UpdateDisplayRanks, because
 * it builds the row arrays that the method writes into.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardMenu : MainMenuBase
{
	/// <summary>
	/// Chooses which board is fetched; each tab button stores its value in Custom, and ChangeView
	/// reads it back from there.
	/// </summary>
	public enum View
	{
		FRIENDS,
		OVERALL,
		MYSCORE
	}

	/// <summary>
	/// Result passed to OnRankDataRetrieved. LoadRankData treats ERROR_EXIT as leaving the menu and
	/// ERROR (or null data) as an empty board; SUCCESS and BUSY both take the normal merge path.
	/// </summary>
	public enum Status
	{
		SUCCESS,
		ERROR,
		ERROR_EXIT,
		BUSY
	}

	/// <summary>
	/// One leaderboard entry. _score is divided by 1000 before it goes to PidTimer.FormatTime, so
	/// it is kept in thousandths of the unit that method takes.
	/// </summary>
	public class RankData
	{
		public uint _rank;

		public string _name;

		public ulong _score;

		/// <summary>
		/// May be null, in which case OpenStatistics shows a notification instead of the table.
		/// </summary>
		public RankStatistics _stats;
	}

	public class RankStatistics
	{
		/// <summary>
		/// OpenStatistics reads seven keys straight through the indexer (TIMES_DIED, ITEMS_USED,
		/// AIR_TIME, STARS_COLLECTED, SECRET_CONSTELLATIONS, SECRET_ROOMS, SOUVENIRS_FOUND), so a
		/// missing key throws KeyNotFoundException.
		/// </summary>
		public Dictionary<GameManager.Statistic, float> _statistics;
	}

	/// <summary>
	/// A contiguous run of leaderboard entries plus the filter it was fetched with; LoadRankData
	/// only merges two sets whose view, difficulty and mode all match.
	/// </summary>
	public class RankDataSet
	{
		public uint _totalRecords;

		/// <summary>
		/// Absolute position of _dataElements[0] on the board; every window and selection index is
		/// measured on this same scale.
		/// </summary>
		public int _offset;

		public RankData[] _dataElements;

		public View _view;

		public GameManager.Difficulty _difficulty;

		public GameManager.PlayMode _mode;

		/// <summary>
		/// True when entries exist past the end of _dataElements; OnScrollDown requests another
		/// block only in that case.
		/// </summary>
		public bool _moreAfter;

		/// <summary>
		/// The player's own entry. LoadRankData finds it by reference equality against
		/// _dataElements, so it must be one of the array's own objects.
		/// </summary>
		public RankData _current;

		/// <summary>
		/// Starts empty at offset 0; the caller fills in the entries, total, offset and flags.
		/// </summary>
		public RankDataSet(View v, GameManager.Difficulty d, GameManager.PlayMode mode)
		{
			this._mode = mode;
			this._difficulty = d;
			this._view = v;
			this._offset = 0;
			this._dataElements = null;
			this._moreAfter = false;
			this._current = null;
		}
	}

	/// <summary>
	/// Callback type for RetrieveRankData; this menu always passes LoadRankData.
	/// </summary>
	public delegate void OnRankDataRetrieved(RankDataSet data, Status status);

	/// <summary>
	/// Number of rows on screen; the row arrays built in Start have this length.
	/// </summary>
	private const int NUMROWS = 10;

	/// <summary>
	/// Block size for each request when opening a view, changing the filter or scrolling down.
	/// </summary>
	public const int RetrieveElementCount = 10;

	/// <summary>
	/// Cached block the rows are drawn from. It is null after a failed fetch, which
	/// UpdateDisplayRanks shows as the general error.
	/// </summary>
	private RankDataSet _currentDataSet;

	/// <summary>
	/// Non-null while a request is pending. VisibleUpdate uses it to block the filter prompt, and
	/// GetRankData completes any earlier one before pushing a new one.
	/// </summary>
	private SimpleBusyMenu _busy;

	private PidUIMenuButton _myScore;

	private PidUIMenuButton _friends;

	private PidUIMenuButton _overall;

	/// <summary>
	/// Invisible zero-size buttons set as the up and down neighbours of the edge rows. Being
	/// selected means the cursor tried to leave the visible rows.
	/// </summary>
	private PidUIMenuButton _scrollUpButton;

	private PidUIMenuButton _scrollDownButton;

	/// <summary>
	/// Absolute board position of the top visible row.
	/// </summary>
	private int _currentRankOffset;

	/// <summary>
	/// Absolute board position of the highlighted row; its row button index is this value minus
	/// _currentRankOffset.
	/// </summary>
	private int _currentSelectedRankIndex;

	private PidUITextElement _errorText;

	private PidUITextElement[] _rowRanks;

	private PidUITextElement[] _rowNames;

	private PidUITextElement[] _rowTimes;

	private PidUIMenuButton[] _rowButtons;

	private PidUITextElement _leaderboardPrompt;

	private PidUITextElement _numRecords;

	private PidUIHorizontalArranger _recordsRow;

	/// <summary>
	/// Cell sizes used by MakeRow, so the header, rank rows and records row share the same column
	/// widths.
	/// </summary>
	private float ROW_HEIGHT = 25f;

	private float COLUMN_RANK_WIDTH = 100f;

	private float COLUMN_NAME_WIDTH = 400f;

	private float COLUMN_TIME_WIDTH = 100f;

	/// <summary>
	/// The initial data may be null; Start draws it, or the error message, at the end of its layout
	/// pass.
	/// </summary>
	public LeaderboardMenu(RankDataSet data)
	{
		this._currentDataSet = data;
	}

	/// <summary>
	/// Builds one row of three fixed-size cells: rank and name aligned left, time aligned right.
	/// Each cell is vertically centred at ROW_HEIGHT.
	/// </summary>
	private PidUIHorizontalArranger MakeRow(PidUIElement left, PidUIElement middle, PidUIElement right)
	{
		PidUIHorizontalArranger pidUIHorizontalArranger = new PidUIHorizontalArranger(new Rect(0f, 0f, -1f, -1f), 10f, PidUIHorizontalArranger.HAlign.COMPRESS_LEFT, PidUIHorizontalArranger.VAlign.TOP);
		pidUIHorizontalArranger.AddElement<PidUIFixedContainer>(new PidUIFixedContainer(new Vector2(this.COLUMN_RANK_WIDTH, this.ROW_HEIGHT), left, Vector2.zero, PidUIFixedContainer.VALIGN.CENTER, PidUIFixedContainer.HALIGN.LEFT));
		pidUIHorizontalArranger.AddElement<PidUIFixedContainer>(new PidUIFixedContainer(new Vector2(this.COLUMN_NAME_WIDTH, this.ROW_HEIGHT), middle, Vector2.zero, PidUIFixedContainer.VALIGN.CENTER, PidUIFixedContainer.HALIGN.LEFT));
		pidUIHorizontalArranger.AddElement<PidUIFixedContainer>(new PidUIFixedContainer(new Vector2(this.COLUMN_TIME_WIDTH, this.ROW_HEIGHT), right, Vector2.zero, PidUIFixedContainer.VALIGN.CENTER, PidUIFixedContainer.HALIGN.RIGHT));
		return pidUIHorizontalArranger;
	}

	/// <summary>
	/// The unselected colour is the title colour at 30% alpha, so only the active tab shows at full
	/// strength.
	/// </summary>
	private PidUIMenuButton MakeTitleButton(string text)
	{
		PidUIMenuButton pidUIMenuButton = new PidUIMenuButton(MainMenuBase.DefaultTextElement(text, 1f, Color.white));
		pidUIMenuButton.SelectedColor = PidGUI.TitleColor;
		pidUIMenuButton.UnselectedColor = new Color(pidUIMenuButton.SelectedColor.r, pidUIMenuButton.SelectedColor.g, pidUIMenuButton.SelectedColor.b, 0.3f);
		return pidUIMenuButton;
	}

	/// <summary>
	/// Callers change _currentRankOffset or _currentSelectedRankIndex before calling this method,
	/// and LoadRankData uses those values when the block arrives. Closing the previous busy menu
	/// first keeps only one of this menu's busy menus on the stack.
	/// </summary>
	private void GetRankData(int offset, int count, View view, GameManager.Difficulty difficulty, GameManager.PlayMode mode)
	{
		if (this._busy != null)
		{
			this._busy.Complete();
			this._busy = null;
		}
		this._busy = new SimpleBusyMenu(Localize.Get("info_fetching_stats", Localize.Type.System));
		MM.Get._menuManager.PushMenu(this._busy);
		RetrieveRankData(offset, count, view, difficulty, mode, this.LoadRankData);
	}

	/// <summary>
	/// Builds the layout from top to bottom: tab bar, header row, ten selectable rank rows, an
	/// optional records row, and the prompt line. An error-text layer is registered over the rank
	/// list, and the initial data is drawn at the end.
	/// </summary>
	protected override void Start()
	{
		PidUIVerticalArranger pidUIVerticalArranger = this.RegisterElement<PidUIVerticalArranger>(new PidUIVerticalArranger(PidGUI.UIArea, 40f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER));
		PidUIHorizontalArranger pidUIHorizontalArranger = pidUIVerticalArranger.AddElement<PidUIHorizontalArranger>(new PidUIHorizontalArranger(new Rect(0f, 0f, -1f, -1f), 25f, PidUIHorizontalArranger.HAlign.COMPRESS_LEFT, PidUIHorizontalArranger.VAlign.CENTER));
		pidUIHorizontalArranger.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement("[img_item_1_A]", Color.white, false));
		PidUIHorizontalSelection pidUIHorizontalSelection = pidUIHorizontalArranger.AddElement<PidUIHorizontalSelection>(MainMenuBase.DefaultHorizontalMenu());
		pidUIHorizontalArranger.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement("[img_item_2_A]", Color.white, false));
		pidUIHorizontalSelection.OnCancelled += this.OnCancelled;
		// Tab order on screen is overall, friends, my score, and overall starts selected.
		this._overall = pidUIHorizontalSelection.AddButton(this.MakeTitleButton(LeaderboardMenu.GetString("leaderboard_overall")));
		this._friends = pidUIHorizontalSelection.AddButton(this.MakeTitleButton(LeaderboardMenu.GetString("leaderboard_friends")));
		this._myScore = pidUIHorizontalSelection.AddButton(this.MakeTitleButton(LeaderboardMenu.GetString("leaderboard_myscore")));
		pidUIHorizontalSelection.SetSelection(this._overall, null);
		this._overall.Custom = LeaderboardMenu.View.OVERALL;
		this._overall.Mode = PidUIMenuButton.ControlMode.BUMPERS;
		// Selecting a tab with the bumpers calls ChangeView, which fetches only if the view
		// differs from the cached one.
		this._overall.OnSelect += new PidUIMenuButton.MenuCallback(this.ChangeView);
		this._friends.Custom = LeaderboardMenu.View.FRIENDS;
		this._friends.Mode = PidUIMenuButton.ControlMode.BUMPERS;
		this._friends.OnSelect += new PidUIMenuButton.MenuCallback(this.ChangeView);
		this._myScore.Custom = LeaderboardMenu.View.MYSCORE;
		this._myScore.Mode = PidUIMenuButton.ControlMode.BUMPERS;
		this._myScore.OnSelect += new PidUIMenuButton.MenuCallback(this.ChangeView);
		// These buttons are not added to any arranger, so they can be reached only through the
		// UpButton and DownButton links set in UpdateDisplayRanks.
		this._scrollUpButton = new PidUIMenuButton(new PidUITextureRect(null, Color.clear, new Rect(0f, 0f, 0f, 0f)));
		this._scrollUpButton.OnSelect += new PidUIMenuButton.MenuCallback(this.OnScrollUp);
		this._scrollDownButton = new PidUIMenuButton(new PidUITextureRect(null, Color.clear, new Rect(0f, 0f, 0f, 0f)));
		this._scrollDownButton.OnSelect += new PidUIMenuButton.MenuCallback(this.OnScrollDown);
		// Header row with the column titles, drawn at the same smaller 0.6 scale as the data rows.
		pidUIVerticalArranger.AddElement<PidUIHorizontalArranger>(this.MakeRow(MainMenuBase.DefaultTextElement(LeaderboardMenu.GetString("leaderboard_rank"), 0.6f), MainMenuBase.DefaultTextElement(LeaderboardMenu.GetString("leaderboard_name"), 0.6f), MainMenuBase.DefaultTextElement(LeaderboardMenu.GetString("leaderboard_time"), 0.6f)));
		this._rowRanks = new PidUITextElement[NUMROWS];
		this._rowNames = new PidUITextElement[NUMROWS];
		this._rowTimes = new PidUITextElement[NUMROWS];
		this._rowButtons = new PidUIMenuButton[NUMROWS];
		PidUIVerticalArranger pidUIVerticalArranger2 = pidUIVerticalArranger.AddElement<PidUIVerticalArranger>(new PidUIVerticalArranger(new Rect(0f, 0f, -1f, -1f), 5f, PidUIVerticalArranger.HAlign.LEFT, PidUIVerticalArranger.VAlign.COMPRESS_TOP));
		for (int i = 0; i < NUMROWS; i++)
		{
			this._rowRanks[i] = MainMenuBase.DefaultTextElement((i + 1).ToString(), 0.6f, Color.white);
			// Placeholder name and time until UpdateDisplayRanks overwrites or clears them at the
			// end of Start.
			this._rowNames[i] = MainMenuBase.DefaultTextElement(DebugMenu.LoreIpsum(UnityEngine.Random.Range(12, 48)), 0.6f, Color.white);
			this._rowTimes[i] = MainMenuBase.DefaultTextElement(PidTimer.FormatTime(UnityEngine.Random.Range(0f, 356400f)), 0.6f, Color.white);
			this._rowButtons[i] = pidUIVerticalArranger2.AddElement<PidUIMenuButton>(new PidUIMenuButton(this.MakeRow(this._rowRanks[i], this._rowNames[i], this._rowTimes[i])));
			// Custom holds the row's screen index; SelectRank and OpenStatistics add
			// _currentRankOffset to turn it into a board position.
			this._rowButtons[i].Custom = i;
			this._rowButtons[i].OnOk += new PidUIMenuButton.MenuCallback(this.OpenStatistics);
			this._rowButtons[i].OnSelect += new PidUIMenuButton.MenuCallback(this.SelectRank);
		}
		// The total record count row exists only on Xbox 360. It starts invisible through a clear
		// tint until UpdateDisplayRanks has a non-zero total.
		if (Platform.IsXbox360())
		{
			this._numRecords = MainMenuBase.DefaultTextElement("0", 0.6f);
			this._recordsRow = pidUIVerticalArranger.AddElement<PidUIHorizontalArranger>(this.MakeRow(MainMenuBase.DefaultTextElement(LeaderboardMenu.GetString("item_leaderboard_records"), 0.6f), MainMenuBase.DefaultTextElement(" ", 0.6f), this._numRecords));
			this._recordsRow.Tint = Color.clear;
		}
		PidUIHorizontalArranger pidUIHorizontalArranger2 = pidUIVerticalArranger.AddElement<PidUIHorizontalArranger>(new PidUIHorizontalArranger(new Rect(0f, 0f, -1f, -1f), 25f, PidUIHorizontalArranger.HAlign.COMPRESS_LEFT, PidUIHorizontalArranger.VAlign.CENTER));
		pidUIHorizontalArranger2.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement("[img_button_jump] " + LeaderboardMenu.GetString("item_statistics"), 0.7f, PidGUI.TextColor, false));
		this._leaderboardPrompt = pidUIHorizontalArranger2.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(LeaderboardMenu.GetString("leaderboard_change_filter_alternate"), 0.7f, PidGUI.TextColor, false));
		// The error layer is registered separately and takes the rank list's current position and
		// size, so its message sits over the empty rows.
		PidUIVerticalArranger pidUIVerticalArranger3 = this.RegisterElement<PidUIVerticalArranger>(new PidUIVerticalArranger(new Rect(pidUIVerticalArranger2.Position.x, pidUIVerticalArranger2.Position.y, pidUIVerticalArranger2.Size.x, pidUIVerticalArranger2.Size.y), 0f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER));
		this._errorText = pidUIVerticalArranger3.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(string.Empty));
		pidUIVerticalArranger.SetYLock(true);
		// The first row is marked selected before the data is applied, and UpdateDisplayRanks then
		// moves the highlight to the clamped selection.
		this._rowButtons[0].Selected = true;
		this.UpdateDisplayRanks(this._currentDataSet, 0);
	}

	/// <summary>
	/// Records which board position the cursor is on; with no data set it falls back to the plain
	/// row index.
	/// </summary>
	private void SelectRank(PidUIMenuButton b, Controller c)
	{
		if (this._currentDataSet != null)
		{
			this._currentSelectedRankIndex = (int)b.Custom + this._currentRankOffset;
		}
		else
		{
			this._currentSelectedRankIndex = (int)b.Custom;
		}
	}

	/// <summary>
	/// Maps the row to an index into _dataElements. Example: window at 20, data offset 10, row 3
	/// gives 23 - 10 = 13.
	/// </summary>
	private void OpenStatistics(PidUIMenuButton b, Controller c)
	{
		int index = (int)b.Custom + this._currentRankOffset;
		if (this._currentDataSet == null)
		{
			return;
		}
		index -= this._currentDataSet._offset;
		if (index > this._currentDataSet._dataElements.Length)
		{
			return;
		}
		this.OpenStatistics(this._currentDataSet._dataElements[index], c);
	}

	/// <summary>
	/// Called when the cursor moves above the top row. If cached rows exist above the window, the
	/// window slides up by one. Otherwise, if the window is past position 1, the block before the
	/// cached one is fetched. At the top, the selection is clamped back into the visible rows.
	/// </summary>
	private void OnScrollUp(PidUIMenuButton b, Controller c)
	{
		// Clears the invisible button's selection so the highlight can return to a real row.
		this._scrollUpButton.Selected = false;
		if (this._currentRankOffset > this._currentDataSet._offset)
		{
			this._currentSelectedRankIndex--;
			this.UpdateDisplayRanks(this._currentDataSet, this._currentRankOffset - 1);
		}
		else if (this._currentRankOffset > 1)
		{
			this._currentSelectedRankIndex--;
			this._currentRankOffset--;
			// Asks for up to RetrieveElementCount entries ending just before the cached block.
			// Example: cached offset 25 requests offset 15, count 10; cached offset 4 requests
			// offset 0, count 4. Both fit the backward merge in LoadRankData.
			this.GetRankData(Mathf.Max(0, this._currentDataSet._offset - RetrieveElementCount), Mathf.Min(this._currentDataSet._offset, RetrieveElementCount), this._currentDataSet._view, this._currentDataSet._difficulty, this._currentDataSet._mode);
		}
		else
		{
			// Nothing more above, so the highlight is put back on a visible row and every other
			// row is cleared.
			this._currentSelectedRankIndex = Mathf.Clamp(this._currentSelectedRankIndex, this._currentRankOffset, this._currentRankOffset + NUMROWS - 1);
			b.Selected = false;
			for (int i = 0; i < NUMROWS; i++)
			{
				this._rowButtons[i].Selected = false;
			}
			this._rowButtons[this._currentSelectedRankIndex - this._currentRankOffset].Selected = true;
		}
	}

	/// <summary>
	/// Called when the cursor moves below the last filled row. If cached rows lie past the window's
	/// end, the window slides down by one. Otherwise, if more entries exist, the block after the
	/// cached end is fetched. Example: offset 0, 20 cached rows and window 10 gives 20 &lt; 20,
	/// which is false, so a fetch at offset 20 follows when _moreAfter is set.
	/// </summary>
	private void OnScrollDown(PidUIMenuButton b, Controller c)
	{
		this._scrollDownButton.Selected = false;
		if (this._currentRankOffset + NUMROWS < this._currentDataSet._dataElements.Length + this._currentDataSet._offset)
		{
			this._currentSelectedRankIndex++;
			this.UpdateDisplayRanks(this._currentDataSet, this._currentRankOffset + 1);
		}
		else if (this._currentDataSet._moreAfter)
		{
			this._currentSelectedRankIndex++;
			this._currentRankOffset++;
			// The new block starts exactly at the cached end, so LoadRankData takes the forward
			// merge and appends it.
			this.GetRankData(this._currentDataSet._offset + this._currentDataSet._dataElements.Length, RetrieveElementCount, this._currentDataSet._view, this._currentDataSet._difficulty, this._currentDataSet._mode);
		}
		else
		{
			// At the end of the board, the highlight is put back on a visible row.
			this._currentSelectedRankIndex = Mathf.Clamp(this._currentSelectedRankIndex, this._currentRankOffset, this._currentRankOffset + NUMROWS - 1);
			b.Selected = false;
			for (int i = 0; i < NUMROWS; i++)
			{
				this._rowButtons[i].Selected = false;
			}
			this._rowButtons[this._currentSelectedRankIndex - this._currentRankOffset].Selected = true;
		}
	}

	/// <summary>
	/// Builds a 12-line table with two blank separator lines. Play mode and difficulty come from
	/// the current filter rather than the entry, and the time is the entry's score divided by 1000,
	/// as in the rank list.
	/// </summary>
	private void OpenStatistics(LeaderboardMenu.RankData rankData, Controller c)
	{
		TableMenu.TableEntry[] entries;
		if (rankData._stats != null)
		{
			entries = new TableMenu.TableEntry[12];
			entries[0] = new TableMenu.TableEntry(MainMenuBase.GetString("item_play_mode"), (this._currentDataSet._mode != GameManager.PlayMode.BOY_AND_GIRL) ? MainMenuBase.GetString("item_singleplayer") : MainMenuBase.GetString("item_coop"));
			entries[1] = new TableMenu.TableEntry(MainMenuBase.GetString("item_difficulty"), (this._currentDataSet._difficulty != GameManager.Difficulty.Hard) ? MainMenuBase.GetString("item_difficulty_normal") : MainMenuBase.GetString("item_difficulty_hard"));
			entries[2] = new TableMenu.TableEntry(string.Empty, string.Empty);
			entries[3] = new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_time"), PidTimer.FormatTime(rankData._score / 1000f));
			entries[4] = new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_defeated"), ((int)rankData._stats._statistics[GameManager.Statistic.TIMES_DIED]).ToString());
			entries[5] = new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_items"), ((int)rankData._stats._statistics[GameManager.Statistic.ITEMS_USED]).ToString());
			entries[6] = new TableMenu.TableEntry(string.Empty, string.Empty);
			entries[7] = new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_air_time"), PidTimer.FormatTime(rankData._stats._statistics[GameManager.Statistic.AIR_TIME]));
			entries[8] = new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_stars"), ((int)rankData._stats._statistics[GameManager.Statistic.STARS_COLLECTED]).ToString());
			entries[9] = new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_constellations"), ((int)rankData._stats._statistics[GameManager.Statistic.SECRET_CONSTELLATIONS]).ToString());
			entries[10] = new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_rooms"), ((int)rankData._stats._statistics[GameManager.Statistic.SECRET_ROOMS]).ToString());
			entries[11] = new TableMenu.TableEntry(MainMenuBase.GetString("item_statistics_souvenirs"), ((int)rankData._stats._statistics[GameManager.Statistic.SOUVENIRS_FOUND]).ToString());
		}
		else
		{
			// An entry without statistics gets a notice instead of the table.
			MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(MainMenuBase.GetString("leaderboard_error_no_statistics")));
			return;
		}
		MM.Get._menuManager.PushMenu(new TableMenu(MainMenuBase.GetString("item_statistics"), entries, false));
	}

	/// <summary>
	/// Runs every visible frame. Once user 0 is no longer signed in, it pushes a notice, worded
	/// differently in-game and outside the game, and leaves the menu. INTERACT opens the filter
	/// prompt only when no fetch is pending.
	/// </summary>
	protected override void VisibleUpdate(Controller c)
	{
		if (!MM.Get._userManager.IsUserSignedIn(0, true))
		{
			if (!MM.Get.InGameState())
			{
				MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(Localize.Get("error_not_online_anymore", Localize.Type.System)));
			}
			else
			{
				MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(Localize.Get("error_signed_out_online", Localize.Type.System)));
			}
			this.OnCancelled(null, c);
		}
		if (c.GetButtonDown(InputLayout.Button.INTERACT) && this._busy == null)
		{
			this.OpenLeaderboardPrompt(null, c);
		}
		base.VisibleUpdate(c);
	}

	private void OnStatisticsClose(MenuBase m)
	{
	}

	/// <summary>
	/// Restarts from position 0 when the view changes, keeping the cached difficulty and mode. With
	/// no cached set it falls back to Normal and BOY.
	/// </summary>
	private void ChangeView(PidUIMenuButton b, Controller c)
	{
		View view = (View)b.Custom;
		if (this._currentDataSet == null || view != this._currentDataSet._view)
		{
			this.GetRankData(0, RetrieveElementCount, view, (this._currentDataSet != null) ? this._currentDataSet._difficulty : GameManager.Difficulty.Normal, (this._currentDataSet != null) ? this._currentDataSet._mode : GameManager.PlayMode.BOY);
		}
	}

	/// <summary>
	/// The four options are ordered so that index = 2 × hard + coop, and the current filter is
	/// preselected. Example: Hard with BOY_AND_GIRL gives 2 + 1 = 3.
	/// </summary>
	private void OpenLeaderboardPrompt(PidUIMenuButton b, Controller c)
	{
		if (this._currentDataSet != null)
		{
			string[] texts = new string[]
			{
				LeaderboardMenu.GetString("leaderboard_filter_normal_singleplayer", Localize.Type.Menu),
				LeaderboardMenu.GetString("leaderboard_filter_normal_coop", Localize.Type.Menu),
				LeaderboardMenu.GetString("leaderboard_filter_hard_singleplayer", Localize.Type.Menu),
				LeaderboardMenu.GetString("leaderboard_filter_hard_coop", Localize.Type.Menu)
			};
			MultiOptionMenu multiOptionMenu = new MultiOptionMenu(texts);
			multiOptionMenu._result = 0;
			if (this._currentDataSet._difficulty == GameManager.Difficulty.Hard)
			{
				multiOptionMenu._result += 2;
			}
			if (this._currentDataSet._mode == GameManager.PlayMode.BOY_AND_GIRL)
			{
				multiOptionMenu._result++;
			}
			MM.Get._menuManager.PushMenu(multiOptionMenu, new MenuManager.MenuCloseDelegate(this.OnOpenLeaderboardPromptClose));
		}
	}

	/// <summary>
	/// Turns the chosen index back into difficulty and mode; an unexpected index falls back to
	/// normal single player. Nothing is fetched when the filter is unchanged, and otherwise the
	/// same view is reloaded from position 0.
	/// </summary>
	private void OnOpenLeaderboardPromptClose(MenuBase mb)
	{
		MultiOptionMenu multiOptionMenu = (MultiOptionMenu)mb;
		if (multiOptionMenu._cancelled || this._currentDataSet == null)
		{
			return;
		}
		GameManager.Difficulty difficulty;
		GameManager.PlayMode mode;
		switch (multiOptionMenu._result)
		{
		case 0:
			difficulty = GameManager.Difficulty.Normal;
			mode = GameManager.PlayMode.BOY;
			break;
		case 1:
			difficulty = GameManager.Difficulty.Normal;
			mode = GameManager.PlayMode.BOY_AND_GIRL;
			break;
		case 2:
			difficulty = GameManager.Difficulty.Hard;
			mode = GameManager.PlayMode.BOY;
			break;
		case 3:
			difficulty = GameManager.Difficulty.Hard;
			mode = GameManager.PlayMode.BOY_AND_GIRL;
			break;
		default:
			difficulty = GameManager.Difficulty.Normal;
			mode = GameManager.PlayMode.BOY;
			break;
		}
		if (this._currentDataSet._difficulty == difficulty && this._currentDataSet._mode == mode)
		{
			return;
		}
		this.GetRankData(0, RetrieveElementCount, this._currentDataSet._view, difficulty, mode);
	}

	/// <summary>
	/// Stores the data set and window, fills as many rows as the data allows, and links their
	/// navigation neighbours. It then restores the highlight, updates the filter prompt and the
	/// empty-board message, and clears the unused rows. Both LoadRankData and the scroll handlers
	/// finish here.
	/// </summary>
	private void UpdateDisplayRanks(RankDataSet data, int offset)
	{
		this._currentRankOffset = offset;
		this._currentDataSet = data;
		if (this._currentDataSet != null && this._currentDataSet._dataElements != null)
		{
			// Keeps the window inside the cached block, letting it go no further than five rows
			// short of the end. Example: data offset 0 with 20 entries allows 0 to 15, so a
			// request for 18 becomes 15. A block of five entries or fewer pins the window to its
			// offset.
			this._currentRankOffset = Mathf.Clamp(this._currentRankOffset, this._currentDataSet._offset, Mathf.Max(this._currentDataSet._offset, this._currentDataSet._offset + this._currentDataSet._dataElements.Length - 5));
		}
		else
		{
			this._currentRankOffset = 0;
		}
		int row = 0;
		if (this._currentDataSet != null && this._currentDataSet._dataElements != null)
		{
			// dataIndex converts the absolute page start into an index into _dataElements; rowCount
			// is how many rows can be filled, at most NUMROWS and never negative.
			int dataIndex = this._currentRankOffset - this._currentDataSet._offset;
			int rowCount = Mathf.Max(Mathf.Min(this._currentDataSet._dataElements.Length - dataIndex, NUMROWS), 0);
			while (row < rowCount)
			{
				this._rowRanks[row].Text = this._currentDataSet._dataElements[row + dataIndex]._rank.ToString();
				this._rowNames[row].Text = this._currentDataSet._dataElements[row + dataIndex]._name;
				this._rowTimes[row].Text = PidTimer.FormatTime(this._currentDataSet._dataElements[row + dataIndex]._score / 1000f);
				this._rowButtons[row].Selectable = true;
				this._rowButtons[row].Selected = false;
				// Only the first row points up to the scroll button and only the last filled row
				// points down to it, so moving past either edge calls OnScrollUp or OnScrollDown.
				if (row != 0)
				{
					this._rowButtons[row].UpButton = this._rowButtons[row - 1];
				}
				else
				{
					this._rowButtons[row].UpButton = this._scrollUpButton;
				}
				if (row != rowCount - 1)
				{
					this._rowButtons[row].DownButton = this._rowButtons[row + 1];
				}
				else
				{
					this._rowButtons[row].DownButton = this._scrollDownButton;
				}
				row++;
			}
			// Pulls the highlight back inside the filled rows, so a selection carried over from
			// before a scroll or fetch always lands on a visible entry.
			this._currentSelectedRankIndex = Mathf.Clamp(this._currentSelectedRankIndex, this._currentRankOffset, Mathf.Max(this._currentRankOffset + rowCount - 1, 0));
			this._rowButtons[this._currentSelectedRankIndex - this._currentRankOffset].Selected = true;
			if (this._recordsRow != null)
			{
				// A total of zero hides the records row instead of showing 0.
				if (this._currentDataSet._totalRecords > 0u)
				{
					this._recordsRow.Tint = Color.white;
					this._numRecords.Text = this._currentDataSet._totalRecords.ToString();
				}
				else
				{
					this._recordsRow.Tint = Color.clear;
				}
			}
		}
		// The prompt names the active filter after the interact-button icon, using the same keys
		// as the filter menu.
		if (this._currentDataSet != null)
		{
			if (this._currentDataSet._difficulty == GameManager.Difficulty.Hard)
			{
				if (this._currentDataSet._mode == GameManager.PlayMode.BOY_AND_GIRL)
				{
					this._leaderboardPrompt.Text = "[img_button_interact] " + LeaderboardMenu.GetString("leaderboard_filter_hard_coop");
				}
				else
				{
					this._leaderboardPrompt.Text = "[img_button_interact] " + LeaderboardMenu.GetString("leaderboard_filter_hard_singleplayer");
				}
			}
			else if (this._currentDataSet._mode == GameManager.PlayMode.BOY_AND_GIRL)
			{
				this._leaderboardPrompt.Text = "[img_button_interact] " + LeaderboardMenu.GetString("leaderboard_filter_normal_coop");
			}
			else
			{
				this._leaderboardPrompt.Text = "[img_button_interact] " + LeaderboardMenu.GetString("leaderboard_filter_normal_singleplayer");
			}
		}
		else
		{
			this._leaderboardPrompt.Text = string.Empty;
		}
		// A row count of zero means nothing was filled, and the message depends on the reason: no
		// data at all, no friends' scores, no own score yet, or an empty board.
		if (row == 0)
		{
			if (this._currentDataSet == null)
			{
				this._errorText.Text = LeaderboardMenu.GetString("leaderboard_error_general");
			}
			else if (this._currentDataSet._view == View.FRIENDS)
			{
				this._errorText.Text = LeaderboardMenu.GetString("leaderboard_friends_no_score");
			}
			else if (this._currentDataSet._view == View.MYSCORE)
			{
				this._errorText.Text = LeaderboardMenu.GetString("leaderboard_error_no_score_yet");
			}
			else
			{
				this._errorText.Text = LeaderboardMenu.GetString("leaderboard_error_empty");
			}
		}
		else
		{
			this._errorText.Text = string.Empty;
		}
		// Unused rows are blanked and made unselectable so the cursor cannot land on them.
		while (row < NUMROWS)
		{
			this._rowRanks[row].Text = string.Empty;
			this._rowNames[row].Text = string.Empty;
			this._rowTimes[row].Text = string.Empty;
			this._rowButtons[row].Selected = false;
			this._rowButtons[row].Selectable = false;
			row++;
		}
	}

	/// <summary>
	/// Leaves the leaderboard once the player dismisses the connection-lost notice.
	/// </summary>
	private void OnConnectionLostConfirmed(MenuBase m)
	{
		this.OnCancelled(null, null);
	}

	/// <summary>
	/// Completion callback for every request made by GetRankData. The busy menu is closed first in
	/// all cases. ERROR_EXIT leaves the menu, at once on PS3 and elsewhere after a notice is
	/// confirmed. An error or null data clears the board. A block with the same filter is merged
	/// into the cache, and any other block replaces it.
	/// </summary>
	private void LoadRankData(RankDataSet data, Status status)
	{
		if (this._busy != null)
		{
			this._busy.Complete();
			this._busy = null;
		}
		if (status == Status.ERROR_EXIT)
		{
			if (Platform.IsPs3())
			{
				this.OnCancelled(null, null);
			}
			else
			{
				MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(Localize.Get("error_not_online_anymore", Localize.Type.System)), new MenuManager.MenuCloseDelegate(this.OnConnectionLostConfirmed));
			}
			return;
		}
		if (data == null || status == Status.ERROR)
		{
			this._currentSelectedRankIndex = 0;
			this.UpdateDisplayRanks(null, 0);
		}
		else if (this._currentDataSet != null && data._view == this._currentDataSet._view && data._difficulty == this._currentDataSet._difficulty && data._mode == this._currentDataSet._mode)
		{
			// Backward page merge: the fetched block lies just before the cached one. New array is
			// cached length plus the gap; fetched rows go first and cached rows are shifted by the
			// gap. Example: cached offset 20 with 10 rows, fetched offset 10 gives gap 10, a
			// 20-row array starting at 10. The display offset is an absolute rank index, so it is
			// left as it is and the same ranks stay on screen.
			if (data._offset < this._currentDataSet._offset && data._offset >= this._currentDataSet._offset - this._currentDataSet._dataElements.Length)
			{
				// The gap equals the fetched block's length when it ends exactly at the cached
				// start, which is the only case OnScrollUp creates.
				int shift = this._currentDataSet._offset - data._offset;
				RankData[] merged = new RankData[this._currentDataSet._dataElements.Length + shift];
				data._dataElements.CopyTo(merged, 0);
				this._currentDataSet._dataElements.CopyTo(merged, shift);
				this._currentDataSet._dataElements = merged;
				this._currentDataSet._offset = data._offset;
			}
			else if (data._offset > this._currentDataSet._offset - data._dataElements.Length && data._offset <= this._currentDataSet._offset + this._currentDataSet._dataElements.Length)
			{
				// Forward page merge: extension is how far the fetched block extends past the
				// cached end. Example: cached offset 0 with 10 rows, fetched offset 10 with 10 rows
				// gives extension = 10 and a 20-row array.
				int extension = data._offset + data._dataElements.Length - (this._currentDataSet._offset + this._currentDataSet._dataElements.Length);
				// The new length is the cached length plus the part of the fetched block that lies
				// past the cached end.
				RankData[] merged = new RankData[this._currentDataSet._dataElements.Length + extension];
				this._currentDataSet._dataElements.CopyTo(merged, 0);
				// The fetched block is written at the cached length minus the overlap, which is
				// its offset relative to the cached start. Example: cached offset 0 with 10 rows
				// and fetched offset 5 with 10 rows gives extension 5, a 15-row array, and a copy
				// starting at 10 - 5 = 5.
				data._dataElements.CopyTo(merged, this._currentDataSet._dataElements.Length - (data._dataElements.Length - extension));
				this._currentDataSet._dataElements = merged;
				// The fetched block now forms the end of the cache, so its flag decides whether
				// more rows follow.
				this._currentDataSet._moreAfter = data._moreAfter;
			}
			else
			{
				// A block that neither touches nor overlaps the cache replaces it, since merging
				// would leave a hole.
				this._currentDataSet = data;
			}
			// When the fetched block contains the player's entry, that entry is selected and the
			// window is placed about five rows above it. Example: the match at index 7 of a block
			// at offset 30 selects 37 and sets the window to 32, clamped to the block.
			if (data._current != null && data._dataElements != null && data._dataElements.Length > 0)
			{
				for (int i = 0; i < data._dataElements.Length; i++)
				{
					if (data._dataElements[i] == data._current)
					{
						this._currentSelectedRankIndex = i + data._offset;
						this._currentRankOffset = Mathf.Clamp(this._currentSelectedRankIndex - 5, data._offset, data._offset + data._dataElements.Length - 1);
						break;
					}
				}
			}
			// UpdateDisplayRanks clamps the window again against the merged cache.
			this.UpdateDisplayRanks(this._currentDataSet, this._currentRankOffset);
		}
		else
		{
			// A different view, difficulty or mode, or no cached set, discards the old window and
			// starts from the fetched block's first row, or near the player's own entry when marked.
			this._currentRankOffset = data._offset;
			this._currentSelectedRankIndex = data._offset;
			if (data._current != null && data._dataElements != null && data._dataElements.Length > 0)
			{
				for (int j = 0; j < data._dataElements.Length; j++)
				{
					if (data._dataElements[j] == data._current)
					{
						this._currentSelectedRankIndex = j + data._offset;
						this._currentRankOffset = Mathf.Clamp(this._currentSelectedRankIndex - 5, data._offset, data._offset + data._dataElements.Length - 1);
					}
				}
			}
			// The clamp in UpdateDisplayRanks then fits the window to the new block's length.
			this.UpdateDisplayRanks(data, this._currentRankOffset);
		}
	}

	/// <summary>
	/// Forwards the request to the leaderboard manager, which takes the callback as its first
	/// argument.
	/// </summary>
	public static void RetrieveRankData(int offset, int count, View view, GameManager.Difficulty difficulty, GameManager.PlayMode mode, LeaderboardMenu.OnRankDataRetrieved callback)
	{
		MM.Get._leaderboardManager.GetRankData(callback, offset, count, view, difficulty, mode);
	}

	/// <summary>
	/// Builds a random data set in the same shape the leaderboard manager delivers. Only the
	/// overall view may report more rows, decided by a coin flip. The own-score view gets ten times
	/// the count. Without more rows, the count is drawn from 0 up to one less than the request.
	/// </summary>
	public static RankDataSet GenerateRandomRankData(int offset, int count, View view, GameManager.Difficulty difficulty, GameManager.PlayMode mode)
	{
		RankDataSet dataSet = new RankDataSet(view, difficulty, mode);
		dataSet._offset = offset;
		int moreAfter;
		if (view == View.OVERALL)
		{
			moreAfter = ((UnityEngine.Random.Range(0f, 1f) > 0.5f) ? 1 : 0);
		}
		else
		{
			moreAfter = 0;
		}
		dataSet._moreAfter = (moreAfter != 0);
		if (view == View.MYSCORE)
		{
			count *= 10;
		}
		if (!dataSet._moreAfter)
		{
			// The integer overload of UnityEngine.Random.Range excludes its upper bound, so a
			// request for 10 gives 0 to 9 entries.
			count = UnityEngine.Random.Range(0, count);
		}
		dataSet._dataElements = new RankData[count];
		for (int i = 0; i < count; i++)
		{
			dataSet._dataElements[i] = new RankData();
			dataSet._dataElements[i]._name = DebugMenu.LoreIpsum(UnityEngine.Random.Range(5, 32));
			// Ranks simply follow the absolute position, so the first entry at offset 20 gets rank
			// 20.
			dataSet._dataElements[i]._rank = (uint)(offset + i);
			// Scores are drawn in the same thousandths scale the display divides by 1000, matching
			// the time range of Start's placeholder rows.
			dataSet._dataElements[i]._score = (ulong)UnityEngine.Random.Range(0, 356400000);
			dataSet._dataElements[i]._stats = new RankStatistics();
			// On Steam, every generated entry gets the local user's statistics, read by each enum
			// name through Steam.StatsGet, so all rows show the same values. Elsewhere _statistics
			// is left unset.
			if (Platform.IsSteam)
			{
				Steam.StatsGet statsGet = new Steam.StatsGet();
				dataSet._dataElements[i]._stats._statistics = new Dictionary<GameManager.Statistic, float>();
				dataSet._dataElements[i]._stats._statistics[GameManager.Statistic.AIR_TIME] = statsGet.Float(GameManager.Statistic.AIR_TIME.ToString());
				dataSet._dataElements[i]._stats._statistics[GameManager.Statistic.ITEMS_USED] = (float)statsGet.Int(GameManager.Statistic.ITEMS_USED.ToString());
				dataSet._dataElements[i]._stats._statistics[GameManager.Statistic.PLAY_TIME] = statsGet.Float(GameManager.Statistic.PLAY_TIME.ToString());
				dataSet._dataElements[i]._stats._statistics[GameManager.Statistic.SECRET_CONSTELLATIONS] = (float)statsGet.Int(GameManager.Statistic.SECRET_CONSTELLATIONS.ToString());
				dataSet._dataElements[i]._stats._statistics[GameManager.Statistic.SECRET_ROOMS] = (float)statsGet.Int(GameManager.Statistic.SECRET_ROOMS.ToString());
				dataSet._dataElements[i]._stats._statistics[GameManager.Statistic.SOUVENIRS_FOUND] = (float)statsGet.Int(GameManager.Statistic.SOUVENIRS_FOUND.ToString());
				dataSet._dataElements[i]._stats._statistics[GameManager.Statistic.STARS_COLLECTED] = (float)statsGet.Int(GameManager.Statistic.STARS_COLLECTED.ToString());
				dataSet._dataElements[i]._stats._statistics[GameManager.Statistic.TIMES_DIED] = (float)statsGet.Int(GameManager.Statistic.TIMES_DIED.ToString());
			}
		}
		// For the own-score view, one generated entry is marked as the player's, so LoadRankData's
		// focusing logic can be exercised.
		if (view == View.MYSCORE && count > 0)
		{
			dataSet._current = dataSet._dataElements[UnityEngine.Random.Range(0, count - 1)];
		}
		UnityEngine.Debug.Log("Generate " + count + " items with offset " + offset);
		return dataSet;
	}
}
