/*
 * Tests of collecting and the backpack, each played as a short level. A test builds its room with
 * Room.Register, often with a callback that places objects through the Collect helpers, and starts
 * with Room.NewGame. It then drives the player with simulated keys through Engine.Press and
 * Engine.Hold and advances time with Engine.RunFrames or Room.RunUntil. Finally it checks the
 * backpacks, flags, statistics and trophies under MM.Get and the text in Engine.GuiText. Each test
 * starts from Fresh.Start or SteamHelpers.Start and ends by asserting that Engine.Errors stayed
 * empty.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The backpack, stars, souvenirs, quest items, item pickups and secret areas, in a room built by the Room helper and
/// played with the player's keys.
/// </summary>
public class CollectTests : System.IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test and disposes it afterwards, so
	/// SteamHelpers.Offline runs after every test in this class, whether that test began with
	/// Fresh.Start or SteamHelpers.Start.
	/// </summary>
	public void Dispose()
	{
		SteamHelpers.Offline();
	}

	[Fact]
	public void TheBackpackPausesTheGameShowsTheItemsAndEquipsTheSelectedOnesToBothSlots()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();
		// Player 0 gets two bombs and one timed bomb before the backpack opens, so both items have
		// grid slots with counts to show.
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.Bomb, 2);
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.TimedBomb, 1);
		Engine.RunFrames(10);

		// Stored so the end of the test can prove that the arrow presses inside the open backpack
		// did not move the player.
		Vector3 position = player.transform.position;

		// A toggles the backpack; the 90 frames give it time to open, and the asserts below show
		// the game is paused while it is open.
		Engine.Press(KeyCode.A);
		Engine.RunFrames(90);

		Assert.True(MM.Get._gameManager.IsPaused());
		Assert.Same(player._hud, HUD.GetActiveHUD());
		Assert.Contains("Backpack", Engine.GuiText);
		// The bombs' slot is below the first: the selection moves there and shows the bombs' count of their cap.
		Engine.Press(KeyCode.DownArrow);
		Engine.RunFrames(5);
		Assert.Contains("Bomb", Engine.GuiText);
		Assert.Contains("2", Engine.GuiText);
		// D puts the selected item, the bombs, into slot 0; F below puts the timed bomb into slot
		// 1, as the GetCurrentItem asserts at the end confirm.
		Engine.Press(KeyCode.D);
		Engine.RunFrame();
		Engine.Press(KeyCode.RightArrow);
		Engine.RunFrames(5);
		Assert.Contains("Timed Bomb", Engine.GuiText);
		Engine.Press(KeyCode.F);
		Engine.RunFrame();

		Engine.Press(KeyCode.A);
		Engine.RunFrames(90);

		Assert.False(MM.Get._gameManager.IsPaused());
		Assert.Null(HUD.GetActiveHUD());
		Assert.DoesNotContain("Backpack", Engine.GuiText);
		Assert.Equal(BackpackItem.Type.Bomb, player._backpack.GetCurrentItem(0)._type);
		Assert.Equal(BackpackItem.Type.TimedBomb, player._backpack.GetCurrentItem(1)._type);
		// The arrows moved the selection, not the player.
		Assert.Equal(position, player.transform.position);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void InCoopTheSecondPlayersBackpackWaitsForTheFirstsAndTheGameStaysPausedUntilBothAreClosed()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		// The second argument starts a two-player game; Room.Girl is the second player, whose
		// backpack key is Keypad4.
		PlayerBase boy = Room.NewGame(Room.Landing, true);
		PlayerBase girl = Room.Girl;

		Engine.Press(KeyCode.A);
		Engine.RunFrames(90);
		// Player 2's backpack key queues her behind him.
		Engine.Press(KeyCode.Keypad4);
		Engine.RunFrames(10);
		// Her HUD is not active yet; it waits in the _hudInQueue field of his HUD.
		Assert.Same(boy._hud, HUD.GetActiveHUD());
		Assert.Same(girl._hud, boy._hud._hudInQueue);

		// Closing his hands the open backpack to her.
		Engine.Press(KeyCode.A);
		Engine.RunFrames(10);
		Assert.Same(girl._hud, HUD.GetActiveHUD());
		Assert.True(MM.Get._gameManager.IsPaused());
		Assert.Contains("Backpack", Engine.GuiText);

		// Her own key closes her backpack; only once neither HUD is active does the game unpause.
		Engine.Press(KeyCode.Keypad4);
		Engine.RunFrames(90);
		Assert.Null(HUD.GetActiveHUD());
		Assert.False(MM.Get._gameManager.IsPaused());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheSouvenirPageOpensWithInteractInTheBackpackOnceASouvenirIsFound()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();

		// Locked: interact leaves the backpack on its items.
		Engine.Press(KeyCode.A);
		Engine.RunFrames(90);
		// Without a souvenir, S (interact) does not switch to the souvenir page, so the item grid
		// and its "Backpack" title stay on screen.
		Engine.Press(KeyCode.S);
		Engine.RunFrames(90);
		Assert.Contains("Backpack", Engine.GuiText);
		Assert.DoesNotContain("Souvenirs", Engine.GuiText);
		Engine.Press(KeyCode.C);
		Engine.RunFrames(90);

		// A souvenir for player 0 unlocks the page, and the backpack's hint line now offers S to
		// reach it.
		MM.Get._gameState.AcquireSouvenir(0, BackpackSouvenir.Type.Pillow);
		Engine.Press(KeyCode.A);
		Engine.RunFrames(90);
		Assert.Contains("Press S to show your souvenirs", Engine.GuiText);
		Engine.Press(KeyCode.S);
		Engine.RunFrames(90);

		Assert.Contains("Souvenirs", Engine.GuiText);
		Assert.Contains("The memories you have found on your journey.", Engine.GuiText);
		Assert.Contains("Press S to show your items", Engine.GuiText);
		// The pillow is the third souvenir.
		Engine.Press(KeyCode.RightArrow);
		Engine.RunFrames(5);
		// Two right presses from the first souvenir select the third one.
		Engine.Press(KeyCode.RightArrow);
		Engine.RunFrames(5);
		Assert.Contains("Pillow", Engine.GuiText);
		Assert.Contains("A soft pillow that still smells of home.", Engine.GuiText);

		Engine.Press(KeyCode.S);
		Engine.RunFrames(90);
		Assert.Contains("Backpack", Engine.GuiText);
		Assert.DoesNotContain("Souvenirs", Engine.GuiText);
		Engine.Press(KeyCode.A);
		Engine.RunFrames(90);
		Assert.False(MM.Get._gameManager.IsPaused());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void WalkingIntoSecretAreasFlagsAndCountsThemUnlocksTheTrophiesAtTheirThresholdsAndRemovesThem()
	{
		// SteamHelpers.Start is used here because the test checks trophy unlocks.
		SteamHelpers.Start();
		Room.Register(Room.Landing, root =>
		{
			// Each SecretAreaTrigger sets a flag named SECRET_AREA_ followed by its id and adds
			// one to its own statistic.
			Collect.SecretArea(root, 7, new Vector3(3f, 1f, 0f), GameManager.Statistic.SECRET_ROOMS);
			Collect.SecretArea(root, 8, new Vector3(6f, 1f, 0f), GameManager.Statistic.SECRET_CONSTELLATIONS);
		});
		Room.NewGame();
		// Nine rooms found before this one.
		MM.Get._gameManager.SetStatistic(GameManager.Statistic.SECRET_ROOMS, 9f);

		Engine.Hold(KeyCode.RightArrow, true);
		// A hundred frames of walking right carry the player through both areas, which stand at x
		// 3 and x 6.
		Engine.RunFrames(100);
		Engine.Hold(KeyCode.RightArrow, false);

		Assert.True(MM.Get._gameState.GetFlag("SECRET_AREA_7"));
		Assert.True(MM.Get._gameState.GetFlag("SECRET_AREA_8"));
		Assert.Equal(10f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.SECRET_ROOMS));
		Assert.Equal(1f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.SECRET_CONSTELLATIONS));
		Assert.True(MM.Get._trophyManager.GetTrophyData(TrophyManager.TrophyId.JUNIOR_EXPLORER).IsUnlocked());
		Assert.False(MM.Get._trophyManager.GetTrophyData(TrophyManager.TrophyId.SENIOR_EXPLORER).IsUnlocked());
		Assert.True(MM.Get._trophyManager.GetTrophyData(TrophyManager.TrophyId.YOUNG_CARTOGRAPHER).IsUnlocked());
		// Both triggers are gone once they have been walked into.
		Assert.Null(Object.FindObjectOfType(typeof(SecretAreaTrigger)));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void StarsFlyIntoTheBackpackAndPayADispenserForItsItems()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// A secret star, worth two and found once, and a common one.
			Collect.Star(root, 11, new Vector3(2f, 0.8f, 0f), 2, true);
			Collect.Star(root, 12, new Vector3(3f, 0.8f, 0f), 2, false);
			Collect.Dispenser(root, new Vector3(7f, 0f, 0f), BackpackItem.Type.Bomb, 4);
		});
		PlayerBase player = Room.NewGame();

		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(40);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(20);

		// The two stars, each worth 2, give 4 stars held and 4 ever collected.
		Assert.Equal(4, player._backpack._starCount);
		Assert.Equal(4, player._backpack._starCountTotal);
		Assert.Equal(4f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.STARS_COLLECTED));
		// Only the unique star saves a flag under its id, so that it is not spawned again; the
		// common star (12) leaves none.
		Assert.True(MM.Get._gameState.GetFlag("11"));
		Assert.False(MM.Get._gameState.GetFlag("12"));
		Assert.Null(Object.FindObjectOfType(typeof(Collectable)));
		// The HUD shows the new count, and the secret star its tip.
		Assert.Contains("4", Engine.GuiText);
		Assert.Contains(Engine.GuiText, t => t.StartsWith("A secret star!"));

		Engine.Hold(KeyCode.RightArrow, true);
		// The dispenser at x 7 puts its player stand 1.2 to the left, at 5.8, so the player walks
		// until he is past 5.5 and then presses S to pay.
		Room.RunUntil(() => player.transform.position.x > 5.5f, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.Press(KeyCode.S);
		Room.RunUntil(() => player._backpack.HasItem(BackpackItem.Type.Bomb), 600);

		// Paying the cost of 4 empties the held stars, but the running total stays at 4.
		Assert.Equal(0, player._backpack._starCount);
		Assert.Equal(4, player._backpack._starCountTotal);
		// What the machine hands out fills the bombs up to their cap.
		Assert.Equal(3, player._backpack.GetByType(BackpackItem.Type.Bomb)._count);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ASouvenirGoesIntoBothBackpacksAndUnlocksItsPageAndTheFirstMemoryTrophy()
	{
		SteamHelpers.Start();
		Room.Register(Room.Landing, root => Collect.Souvenir(root, 21, new Vector3(2f, 0.8f, 0f), BackpackSouvenir.Type.Crayons));
		Room.NewGame();

		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(40);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(60);

		// The souvenir goes into every player's backpack in the game state, not only into the
		// backpack of the player who touched it.
		foreach (Backpack backpack in MM.Get._gameState._backPacks)
		{
			Assert.True(backpack.SouvenirMenuUnlocked);
			Assert.True(backpack.GetSouvenirByType(BackpackSouvenir.Type.Crayons)._isAquired);
		}
		// Saving the id as a flag stops the souvenir from being spawned again.
		Assert.True(MM.Get._gameState.GetFlag("21"));
		Assert.Equal(1f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.SOUVENIRS_FOUND));
		Assert.True(MM.Get._trophyManager.GetTrophyData(TrophyManager.TrophyId.THE_FIRST_MEMORY).IsUnlocked());
		Assert.False(MM.Get._trophyManager.GetTrophyData(TrophyManager.TrophyId.MEMORY_COLLECTOR).IsUnlocked());
		Assert.Contains(Engine.GuiText, t => t.StartsWith("You found a souvenir!"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void QuestItemsGoIntoBothBackpacksWithTheirConfigAndShowInTheBackpackGrid()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// The first a robot limb, remembered for the level too.
			Collect.QuestItem(root, 31, new Vector3(2f, 0.8f, 0f), "RobotLimb", true);
			Collect.QuestItem(root, 32, new Vector3(3.5f, 0.8f, 0f), "RobotLimb", false);
		});
		PlayerBase player = Room.NewGame();

		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(50);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(30);

		// Both items were taken by player 0, yet each backpack holds a count of 2 under the name
		// "RobotLimb".
		foreach (Backpack backpack in MM.Get._gameState._backPacks)
		{
			int count;
			Assert.NotNull(backpack.GetQuestItem("RobotLimb", out count));
			Assert.Equal(2, count);
		}
		Assert.True(MM.Get._gameState.GetFlag("31"));
		Assert.True(MM.Get._gameState.GetFlag("32"));
		// Only the item marked as a robot limb also sets a flag made of its name and the level
		// name.
		Assert.True(MM.Get._gameState.GetFlag("RobotLimb" + Room.Landing));
		Assert.Null(Object.FindObjectOfType(typeof(QuestItemPickup)));

		// The first quest slot follows the eleven items: down to the bombs, then right four times.
		Engine.Press(KeyCode.A);
		Engine.RunFrames(90);
		// One press down reaches the bombs' row, then four presses right reach the first quest
		// slot.
		Engine.Press(KeyCode.DownArrow);
		Engine.RunFrames(5);
		for (int i = 0; i < 4; ++i)
		{
			Engine.Press(KeyCode.RightArrow);
			Engine.RunFrames(5);
		}
		Assert.Contains("Robot Limb", Engine.GuiText);
		Assert.Contains("An arm that came off a robot. Its owner must be missing it.", Engine.GuiText);
		Assert.Contains("2", Engine.GuiText);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ItemPickupsFillTheBackpackToItsCapWithAFirstTimeTipAndUpgradesRaiseBothPlayersCaps()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			Collect.Item(root, "_Prefabs/BackpackItemPickup", 41, new Vector3(2f, 0.8f, 0f), BackpackItem.Type.Bomb, 5);
			Collect.Item(root, "_Prefabs/BackpackItemPickupAdd", 42, new Vector3(4f, 0.8f, 0f), BackpackItem.Type.Bomb, 1);
		});
		PlayerBase player = Room.NewGame();

		Engine.Hold(KeyCode.RightArrow, true);
		// The walk stops once the player is past the first pickup at x 2, so the upgrade at x 4 is
		// not reached yet.
		Room.RunUntil(() => player.transform.position.x > 2f, 60);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(30);

		// Five offered, three taken: the start cap. The two left stay in the level.
		BackpackItem bombs = player._backpack.GetByType(BackpackItem.Type.Bomb);
		Assert.Equal(3, bombs._count);
		Assert.Equal(3, bombs._maxCount);
		Assert.True(MM.Get._gameState.GetFlag("acquiredBomb"));
		// The flag for the pickup's id stores the number taken (3), not a plain true.
		Assert.Equal(3, MM.Get._gameState.GetFlagAsInt("41"));
		// The one pickup still in the scene is this stack, which has dropped from 5 to 2.
		Assert.Equal(2, ((BackpackItemPickup)Object.FindObjectOfType(typeof(BackpackItemPickup)))._count);
		Assert.Contains(Engine.GuiText, t => t.StartsWith("You got bombs!"));

		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => player.transform.position.x > 4f, 60);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(30);

		// The upgrade raises both players' caps and gives each a bomb.
		Assert.Equal(4, bombs._maxCount);
		Assert.Equal(4, bombs._count);
		// Player 2 had no bombs before: the upgrade raises her cap from 3 to 4 as well and gives
		// her 1 bomb. Player 1 goes from 3 to 4.
		BackpackItem girls = MM.Get._gameState._backPacks[1].GetByType(BackpackItem.Type.Bomb);
		Assert.Equal(4, girls._maxCount);
		Assert.Equal(1, girls._count);
		Assert.True(MM.Get._gameState.GetFlag("cap_box_shown"));
		// Its tip follows the first one's.
		Engine.RunFrames(600);
		Assert.Contains("You can now carry more bombs!", Engine.GuiText);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AKeyCarriedToItsKeyholeUnlocksWhatTheKeyholeIsConnectedTo()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			Collect.Key(root, new Vector3(0.8f, 0.5f, 0f));
			Collect.KeyHole(root, new Vector3(6f, 1f, 0f), "door_unlocked");
		});
		PlayerBase player = Room.NewGame();

		// The key lies at x 0.8, within reach of the starting player, so S picks it up at once.
		Engine.Press(KeyCode.S);
		Engine.RunFrames(30);
		Assert.True(player.IsCarrying());
		// The keyhole takes the key from his hands as he brings it near.
		Engine.Hold(KeyCode.RightArrow, true);
		// The keyhole is 6 units away; RunUntil stops as soon as he no longer carries the key, and
		// gives up after 300 frames.
		Room.RunUntil(() => !player.IsCarrying(), 300);
		Engine.Hold(KeyCode.RightArrow, false);
		KeyObject key = (KeyObject)Object.FindObjectOfType(typeof(KeyObject));
		// Once taken, the key is parented to the keyhole's object.
		Assert.Same(Object.FindObjectOfType(typeof(KeyHole)), key.transform.parent.GetComponent<KeyHole>());
		Assert.False(MM.Get._gameState.GetFlag("door_unlocked"));
		// It turns the key in, then unlocks.
		Engine.RunFrames(150);

		// The unlock reaches the door's GameStateFlagModifier through the keyhole's EventScript
		// connection, which sets the flag.
		Assert.True(MM.Get._gameState.GetFlag("door_unlocked"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void WhatWasCollectedStaysCollectedWhenTheLevelIsEnteredAgainAndAPartlyTakenStackKeepsItsRest()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			Collect.Star(root, 51, new Vector3(1.5f, 0.8f, 0f), 1, true);
			Collect.Souvenir(root, 52, new Vector3(2.5f, 0.8f, 0f), BackpackSouvenir.Type.Rat);
			Collect.QuestItem(root, 53, new Vector3(3.5f, 0.8f, 0f), "RobotLimb", false);
			// Five bombs offered against a cap of 3 leave 2 in this stack, which the level keeps
			// after the visit.
			Collect.Item(root, "_Prefabs/BackpackItemPickup", 54, new Vector3(4.5f, 0.8f, 0f), BackpackItem.Type.Bomb, 5);
			Collect.SecretArea(root, 55, new Vector3(5.5f, 1f, 0f), GameManager.Statistic.SECRET_ROOMS);
			// A bag of gravel (its count hidden) holds two: the backpack takes one, the other stays.
			Collect.Item(root, "_Prefabs/BackpackItemPickup", 56, new Vector3(5.5f, 0.8f, 0f), BackpackItem.Type.BagOfGravel, 2);
		});
		PlayerBase player = Room.NewGame();
		Engine.Hold(KeyCode.RightArrow, true);
		// Walking past x 6 takes every object placed between x 1.5 and 5.5.
		Room.RunUntil(() => player.transform.position.x > 6f, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(60);
		Assert.Equal(1, player._backpack._starCount);
		Assert.Equal(1f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.SECRET_ROOMS));
		// Kept so the check after re-entry can show that the stack is a new object, not this one
		// surviving the reload.
		BackpackItemPickup stack = (BackpackItemPickup)Object.FindObjectOfType(typeof(BackpackItemPickup));

		// Entered again, the level spawns its objects anew from their templates.
		MM.Get._levelManager.LoadLevel(Room.Landing);
		// The reload is done when a new player object exists and the room reports it is running.
		Room.RunUntil(() => Room.Player != player && Room.Running);
		Engine.RunFrames(10);

		// Objects saved as collected by their ids are not spawned again from their templates.
		Assert.Null(Object.FindObjectOfType(typeof(Collectable)));
		Assert.Null(Object.FindObjectOfType(typeof(SouvenirPickup)));
		Assert.Null(Object.FindObjectOfType(typeof(QuestItemPickup)));
		Assert.Null(Object.FindObjectOfType(typeof(SecretAreaTrigger)));
		BackpackItemPickup rest = (BackpackItemPickup)Object.FindObjectOfType(typeof(BackpackItemPickup));
		Assert.NotSame(stack, rest);
		Assert.Equal(2, rest._count);
		// Both partly taken stacks come back with only what is left: 2 bombs and 1 bag of gravel.
		Assert.Contains(Object.FindObjectsOfType(typeof(BackpackItemPickup)), p => ((BackpackItemPickup)p)._itemType == BackpackItem.Type.BagOfGravel && ((BackpackItemPickup)p)._count == 1);
		Assert.Equal(1, Room.Player._backpack._starCount);
		Assert.Equal(1f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.SECRET_ROOMS));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ADispenserSellsNothingToAPlayerShortOfStarsOrWithTheItemFull()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			Collect.Dispenser(root, new Vector3(3f, 0f, 0f), BackpackItem.Type.Bomb, 4);
		});
		PlayerBase player = Room.NewGame();
		Engine.Hold(KeyCode.RightArrow, true);
		// The dispenser stands at x 3, so its player stand is at 1.8; the player stops just past
		// 1.5.
		Room.RunUntil(() => player.transform.position.x > 1.5f, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(10);

		// Three stars are one short of the cost of 4, so the sale must not happen.
		player._backpack._starCount = 3;
		Engine.Press(KeyCode.S);
		Engine.RunFrames(300);
		Assert.Equal(3, player._backpack._starCount);
		// No item pickup appears in the scene, so the machine handed nothing out.
		Assert.Null(Object.FindObjectOfType(typeof(BackpackItemPickup)));

		player._backpack._starCount = 4;
		// Giving 3 bombs fills them to the start cap of 3, so with enough stars the sale is still
		// refused.
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.Bomb, 3);
		Engine.Press(KeyCode.S);
		Engine.RunFrames(300);
		// The stars stay at 4 because no payment was taken.
		Assert.Equal(4, player._backpack._starCount);
		Assert.Null(Object.FindObjectOfType(typeof(BackpackItemPickup)));
		Assert.Empty(Engine.Errors);
	}
}
