using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using SubmitResult = LeaderboardManager.StatSubmitResult;

/// <summary>The jobs that run on Steam, on the plug-in's stand-in (stubs/PidSteam) with its folder in the test's folder.</summary>
public class SteamTests : IDisposable
{
	public void Dispose()
	{
		SteamHelpers.Offline();
	}

	[Fact]
	public void WithoutTheSteamFolderTheGameRunsOfflineAndOffersNoSteamMenus()
	{
		Fresh.Host();
		SteamHelpers.ToMainMenu();

		Assert.False(Platform.IsSteam);
		SteamHelpers.AssertDrawn("start game", "help & options");
		Assert.DoesNotContain("leaderboards", Engine.GuiText);
		Assert.DoesNotContain("achievements", Engine.GuiText);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AnUnlockedTrophyReachesSteamAndTheAchievementsMenuShowsItUnlocked()
	{
		string steam = SteamHelpers.Host();
		SteamHelpers.ToMainMenu();
		MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.BAG_LADY);
		Engine.RunFrames(2);
		Assert.Contains("BAG_LADY\t1", File.ReadAllText(Path.Combine(steam, Steam.SteamUserID().ToString(), "achievements.txt")));
		Assert.False(MM.Get._trophyManager.GetThrophyBackend(TrophyManager.TrophyId.BAG_LADY)._sync);

		// A new session on the same Steam folder, with no trophies cached in the preferences: the menu shows what
		// Steam holds, the unlocked trophy first and selected.
		SteamHelpers.Host(steam);
		SteamHelpers.ToMainMenu();
		SteamHelpers.AssertDrawn("start game", "leaderboards", "achievements");
		SteamHelpers.Press(KeyCode.RightArrow, 10);
		SteamHelpers.Press(KeyCode.RightArrow, 10);
		SteamHelpers.Press(KeyCode.Return, 60);
		TrophyMenu menu = Assert.IsType<TrophyMenu>(Menus.Top);
		SteamHelpers.AssertDrawn("achievements", "Bag Lady", "Find all 12 souvenirs and finish the game.");
		object first = ((Array)Assets.Field(menu, "_trophies")).GetValue(0);
		Assert.True(((TrophyManager.TrophyData)Assets.Field(first, "_data")).IsUnlocked());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheBestUploadedScoreIsShownRankedWithItsStatisticsAndTheFilterShowsAnotherBoard()
	{
		SteamHelpers.Host();
		SteamHelpers.ToMainMenu();
		List<SubmitResult> results = new List<SubmitResult>();
		MM.Get._leaderboardManager.SubmitStatistics(GameManager.PlayMode.BOY, GameManager.Difficulty.Normal, SteamHelpers.Statistics(75.5f, 37), (r, text) => results.Add(r));
		Engine.RunFrames(10);
		MM.Get._leaderboardManager.SubmitStatistics(GameManager.PlayMode.BOY, GameManager.Difficulty.Normal, SteamHelpers.Statistics(80f, 2), (r, text) => results.Add(r));
		Engine.RunFrames(10);
		Assert.Equal(new[] { SubmitResult.SUCCESS, SubmitResult.SUCCESS }, results);

		SteamHelpers.Press(KeyCode.RightArrow, 10);
		SteamHelpers.Press(KeyCode.Return, 60);
		LeaderboardMenu menu = Assert.IsType<LeaderboardMenu>(Menus.Top);
		SteamHelpers.AssertDrawn("rank", "name", "time", "1", "Player", "0:01:15", "S normal, single player");
		Assert.DoesNotContain("0:01:20", Engine.GuiText);

		// OK on the row: the statistics of that game, from the score's details.
		SteamHelpers.Press(KeyCode.Return, 30);
		Assert.IsType<TableMenu>(Menus.Top);
		SteamHelpers.AssertDrawn("times defeated", "37");
		SteamHelpers.Press(KeyCode.Escape, 30);
		Assert.Same(menu, Menus.Top);

		// The filter prompt (interact): hard, single player, a board with no score.
		SteamHelpers.Press(KeyCode.S, 30);
		Assert.IsType<MultiOptionMenu>(Menus.Top);
		SteamHelpers.Press(KeyCode.RightArrow, 10);
		SteamHelpers.Press(KeyCode.RightArrow, 10);
		SteamHelpers.Press(KeyCode.Return, 60);
		Assert.Same(menu, Menus.Top);
		SteamHelpers.AssertDrawn("S hard, single player", "there are no scores on this leaderboard yet.");
		Assert.DoesNotContain("Player", Engine.GuiText);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TwoUsersOnOneFolderRankOnOneBoardUnderTheirOwnNamesAndKeepTheirSavesAndAchievementsApart()
	{
		// Alice: the faster game, a trophy and a cloud save in slot A.
		string steam = SteamHelpers.Host(null, "Alice");
		SteamHelpers.ToMainMenu();
		MM.Get._leaderboardManager.SubmitStatistics(GameManager.PlayMode.BOY, GameManager.Difficulty.Normal, SteamHelpers.Statistics(4.3f, 0), (r, text) => { });
		MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.BAG_LADY);
		MM.Get._savegameManager.StartNewGameState(0, new StateMetaData(), (r, slot) => { });
		Engine.RunFrames(10);

		// Bob on the same folder: neither her trophy nor her save; his slower game ranks second, his own row.
		SteamHelpers.Host(steam, "Bob");
		SteamHelpers.ToMainMenu();
		Assert.False(MM.Get._trophyManager.GetThrophyBackend(TrophyManager.TrophyId.BAG_LADY)._unlocked);
		Assert.Equal(SavegameManager.LoadResult.LOAD_FILE_NOT_FOUND, LoadSlotA());
		MM.Get._leaderboardManager.SubmitStatistics(GameManager.PlayMode.BOY, GameManager.Difficulty.Normal, SteamHelpers.Statistics(9f, 0), (r, text) => { });
		Engine.RunFrames(10);
		LeaderboardMenu.RankDataSet ranks = MyScore();
		Assert.Equal(new[] { "1 Alice 4300", "2 Bob 9000" }, Array.ConvertAll(ranks._dataElements, d => d._rank + " " + d._name + " " + d._score));
		Assert.Same(ranks._dataElements[1], ranks._current);

		// Alice again: her ID, her row, her trophy and her save.
		SteamHelpers.Host(steam, "Alice");
		SteamHelpers.ToMainMenu();
		Assert.Equal("Alice", MyScore()._current._name);
		Assert.True(MM.Get._trophyManager.GetThrophyBackend(TrophyManager.TrophyId.BAG_LADY)._unlocked);
		Assert.Equal(SavegameManager.LoadResult.LOAD_SUCCESS, LoadSlotA());
		Assert.Empty(Engine.Errors);
	}

	static LeaderboardMenu.RankDataSet MyScore()
	{
		LeaderboardMenu.RankDataSet data = null;
		MM.Get._leaderboardManager.GetRankData((d, status) => data = d, 0, 10, LeaderboardMenu.View.MYSCORE, GameManager.Difficulty.Normal, GameManager.PlayMode.BOY);
		Engine.RunFrames(10);
		return data;
	}

	static SavegameManager.LoadResult LoadSlotA()
	{
		SavegameManager.LoadResult loaded = SavegameManager.LoadResult.LOAD_FAILED;
		MM.Get._savegameManager.LoadGameFromDisk(0, (r, id, slot) => loaded = r);
		Engine.RunFrames(5);
		return loaded;
	}

	[Fact]
	public void UploadedStatisticsAreStoredOnSteamAndOnlyAFasterGameReplacesThem()
	{
		string steam = SteamHelpers.Host();
		SteamHelpers.ToMainMenu();
		MM.Get._leaderboardManager.SubmitStatistics(GameManager.PlayMode.BOY, GameManager.Difficulty.Normal, SteamHelpers.Statistics(100f, 3), (r, text) => { });
		Engine.RunFrames(10);
		MM.Get._leaderboardManager.SubmitStatistics(GameManager.PlayMode.BOY, GameManager.Difficulty.Normal, SteamHelpers.Statistics(120f, 9), (r, text) => { });
		Engine.RunFrames(10);

		// One Steam action at a time: a faster game submitted while the leaderboard menu's rank query runs fails at
		// once with no message (GameManager's busy menu then goes back to the statistics screen), and stores nothing.
		LeaderboardMenu.RankDataSet ranks = null;
		MM.Get._leaderboardManager.GetRankData((d, status) => ranks = d, 0, 10, LeaderboardMenu.View.OVERALL, GameManager.Difficulty.Normal, GameManager.PlayMode.BOY);
		List<string> results = new List<string>();
		MM.Get._leaderboardManager.SubmitStatistics(GameManager.PlayMode.BOY, GameManager.Difficulty.Normal, SteamHelpers.Statistics(50f, 1), (r, text) => results.Add(r + " " + text));
		Assert.Equal(new[] { "FAIL " }, results);
		Engine.RunFrames(10);
		Assert.Equal(100000UL, ranks._dataElements[0]._score);
		Assert.Single(results);

		string[] stats = File.ReadAllLines(Path.Combine(steam, Steam.SteamUserID().ToString(), "stats.txt"));
		Assert.Contains("f PLAY_TIME 100", stats);
		Assert.Contains("i TIMES_DIED 3", stats);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ASaveSlotIsWrittenReadAndDeletedAsASteamRemoteFile()
	{
		string steam = SteamHelpers.Host();
		SteamHelpers.ToMainMenu();
		string remote = Path.Combine(steam, Steam.SteamUserID().ToString(), "remote", "save_SLOT_2.sav");
		SavegameManager saves = MM.Get._savegameManager;

		// A new game in slot B is written at once, as the slot screen's new game does.
		StateMetaData meta = new StateMetaData();
		meta._difficulty = GameManager.Difficulty.Hard;
		meta._playMode = GameManager.PlayMode.BOY_AND_GIRL;
		SavegameManager.SaveResult saved = SavegameManager.SaveResult.SAVE_FAILED;
		saves.StartNewGameState(1, meta, (r, slot) => saved = r);
		Engine.RunFrames(5);
		Assert.Equal(SavegameManager.SaveResult.SAVE_SUCCESS, saved);
		Assert.True(File.Exists(remote));
		Assert.Empty(Directory.GetFiles("Saves"));

		// Start game: the slot screen reads the slots from the cloud.
		SteamHelpers.Press(KeyCode.Return, 60);
		SaveSlotMenu slots = Assert.IsType<SaveSlotMenu>(Menus.Top);
		Assert.Equal(new[] { SavegameManager.LoadResult.LOAD_FILE_NOT_FOUND, SavegameManager.LoadResult.LOAD_SUCCESS, SavegameManager.LoadResult.LOAD_FILE_NOT_FOUND },
			(SavegameManager.LoadResult[])Assets.Field(slots, "_results"));
		Assert.Equal(GameManager.PlayMode.BOY_AND_GIRL, ((StateMetaData[])Assets.Field(slots, "_meta"))[1]._playMode);

		// Continue reads and decodes the whole file; delete removes it.
		SavegameManager.LoadResult loaded = SavegameManager.LoadResult.LOAD_FAILED;
		saves.LoadGameFromDisk(1, (r, id, slot) => loaded = r);
		bool deleted = false;
		saves.DeleteSaveSlot(1, (r, slot) => deleted = r);
		Engine.RunFrames(5);
		Assert.Equal(SavegameManager.LoadResult.LOAD_SUCCESS, loaded);
		Assert.True(deleted);
		Assert.False(File.Exists(remote));
		Assert.Empty(Engine.Errors);
	}
}
