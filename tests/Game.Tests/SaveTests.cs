using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Save slots through SavegameManager as the menus use it: its disk operations run one a frame in MM's update, driven
/// by a scene's MasterManagerObjectScript, with user 0 logged in and no Steam (slot files under Saves/).
/// </summary>
public class SaveTests
{
	static SavegameManager Saves { get { return MM.Get._savegameManager; } }

	[Fact]
	public void AGameSavedToASlotLoadsBackWithTheSameManagersDataAndMetaData()
	{
		Boot();
		Assert.Equal(SavegameManager.SaveResult.SAVE_SUCCESS, NewGame(1, Meta(GameManager.Difficulty.Normal, GameManager.PlayMode.BOY_AND_GIRL, 0f)));
		EnterStoredState();
		MM.Get._gameState.SetFlag("door_open", 7);
		MM.Get._gameState._backPacks[0].GetByType(BackpackItem.Type.Bomb)._count = 2;
		MM.Get._gameManager.SetStatistic(GameManager.Statistic.TIMES_DIED, 3);
		MM.Get._gameManager.SetStatistic(GameManager.Statistic.PLAY_TIME, 95.5f);
		MM.Get._gameManager.CurrentDifficulty = GameManager.Difficulty.Hard;
		StateMetaData savedMeta;
		Dictionary<Type, byte[]> saved;
		MM.Get.SaveGameState(out savedMeta, out saved);

		// As an autosave does: snapshot the running game into the DEFAULT state, then write it to the slot.
		Saves.SaveGameState(SavegameManager.StateId.DEFAULT);
		SavegameManager.SaveResult? saveResult = null;
		Saves.SaveGameStateToDisk(SavegameManager.StateId.DEFAULT, (r, slot) => saveResult = r);
		RunUntil(() => saveResult != null);
		Assert.Equal(SavegameManager.SaveResult.SAVE_SUCCESS, saveResult);
		Assert.Equal(SavegameManager.LoadResult.LOAD_SUCCESS, Load(1));
		EnterStoredState();

		StateMetaData meta;
		Dictionary<Type, byte[]> loaded;
		MM.Get.SaveGameState(out meta, out loaded);
		Assert.Equal(new HashSet<Type> { typeof(GameState), typeof(GameManager) }, new HashSet<Type>(loaded.Keys));
		foreach (KeyValuePair<Type, byte[]> blob in saved) Assert.Equal(blob.Value, loaded[blob.Key]);
		Assert.Equal(7, MM.Get._gameState.GetFlagAsInt("door_open"));
		Assert.Equal(2, MM.Get._gameState._backPacks[0].GetByType(BackpackItem.Type.Bomb)._count);
		Assert.Equal(3f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.TIMES_DIED));
		Assert.Equal(GameManager.Difficulty.Hard, meta._difficulty);
		Assert.Equal(GameManager.PlayMode.BOY_AND_GIRL, meta._playMode);
		Assert.Equal((LevelRoot.Area)1, meta._areaID);
		Assert.Equal(95.5f, meta._totalPlaytime);
		// Entering a game state loads its first level, which no scene here provides: only that load may fail.
		Assert.All(Engine.Errors, e => Assert.Contains("couldn't be loaded", e));
	}

	[Fact]
	public void TheSlotListReadsEachSlotsMetaData()
	{
		Boot();
		NewGame(2, Meta(GameManager.Difficulty.Hard, GameManager.PlayMode.GIRL, 42.25f));

		Dictionary<int, KeyValuePair<SavegameManager.LoadResult, StateMetaData>> slots = SlotList();

		Assert.Equal(SavegameManager.LoadResult.LOAD_FILE_NOT_FOUND, slots[0].Key);
		Assert.Equal(SavegameManager.LoadResult.LOAD_FILE_NOT_FOUND, slots[1].Key);
		Assert.Equal(SavegameManager.LoadResult.LOAD_SUCCESS, slots[2].Key);
		StateMetaData meta = slots[2].Value;
		Assert.Equal(GameManager.Difficulty.Hard, meta._difficulty);
		Assert.Equal(GameManager.PlayMode.GIRL, meta._playMode);
		Assert.Equal((LevelRoot.Area)1, meta._areaID);
		Assert.Equal(42.25f, meta._totalPlaytime);
		Assert.True(DateTime.Now - meta._savedate < TimeSpan.FromMinutes(1));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ADamagedSaveIsReportedCorruptWhileItsMetaDataStillReads()
	{
		Boot();
		NewGame(0, Meta(GameManager.Difficulty.Normal, GameManager.PlayMode.BOY, 10f));
		byte[] file = File.ReadAllBytes("Saves/slot0.sav");
		// int meta length, meta, int compression, ints compressed/raw/props length, props, then the LZMA stream.
		int stream = 4 + BitConverter.ToInt32(file, 0) + 16 + BitConverter.ToInt32(file, 4 + BitConverter.ToInt32(file, 0) + 12);
		for (int i = stream + 1; i < file.Length; i++) file[i] = 0xFF;
		File.WriteAllBytes("Saves/slot0.sav", file);

		Assert.Equal(SavegameManager.LoadResult.LOAD_FILE_CORRUPT, Load(0));
		Assert.False(Saves.LoadGameState(SavegameManager.StateId.DEFAULT));
		Assert.Equal(SavegameManager.LoadResult.LOAD_SUCCESS, SlotList()[0].Key);
		Assert.Equal(10f, SlotList()[0].Value._totalPlaytime);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>A scene with the MM driver, its first frame run and user 0 logged in, as after "press start".</summary>
	static void Boot()
	{
		Fresh.Start();
		Engine.RegisterScene("SaveTest", () => new GameObject("Master").AddComponent<MasterManagerObjectScript>());
		Engine.Start();
		Engine.RunFrame();
		MM.Get._userManager.LogInUser(0, MM.Get._controllerManager.GetCustomController(0), null);
		RunUntil(() => MM.Get._userManager.IsUserReady(0));
	}

	static StateMetaData Meta(GameManager.Difficulty difficulty, GameManager.PlayMode mode, float playtime)
	{
		StateMetaData meta = new StateMetaData();
		meta._difficulty = difficulty;
		meta._playMode = mode;
		meta._areaID = (LevelRoot.Area)1;
		meta._totalPlaytime = playtime;
		return meta;
	}

	/// <summary>Starts a new game in a slot, as the save slot menu does, and waits for its first save.</summary>
	static SavegameManager.SaveResult NewGame(int slot, StateMetaData meta)
	{
		SavegameManager.SaveResult? result = null;
		Saves.StartNewGameState(slot, meta, (r, s) => result = r);
		RunUntil(() => result != null);
		return result.Value;
	}

	/// <summary>Enters the DEFAULT state, as the save slot menu does once it has closed.</summary>
	static void EnterStoredState()
	{
		bool entered = false;
		Assert.True(Saves.LoadGameState(SavegameManager.StateId.DEFAULT, () => entered = true));
		RunUntil(() => entered);
	}

	static SavegameManager.LoadResult Load(int slot)
	{
		SavegameManager.LoadResult? result = null;
		Saves.LoadGameFromDisk(slot, (r, id, s) => result = r);
		RunUntil(() => result != null);
		return result.Value;
	}

	static Dictionary<int, KeyValuePair<SavegameManager.LoadResult, StateMetaData>> SlotList()
	{
		Dictionary<int, KeyValuePair<SavegameManager.LoadResult, StateMetaData>> slots = new Dictionary<int, KeyValuePair<SavegameManager.LoadResult, StateMetaData>>();
		Saves.GetMetaData((r, meta, slot) => slots[slot] = new KeyValuePair<SavegameManager.LoadResult, StateMetaData>(r, meta));
		RunUntil(() => slots.Count == 3);
		return slots;
	}

	static void RunUntil(Func<bool> done)
	{
		for (int frame = 0; frame < 600 && !done(); frame++) Engine.RunFrame();
		Assert.True(done());
	}
}
