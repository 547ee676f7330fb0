using UnityEngine;
using Xunit;

/// <summary>
/// The story jobs in a room entered by a new game: NPC talks and conversations, cutscenes, tutorials, area titles and
/// item tips, and the ending. Keys pressed through the stand-in's input, frames run, what is drawn read back.
/// </summary>
public class StoryTests : System.IDisposable
{
	public void Dispose()
	{
		SteamHelpers.Offline();
	}

	/// <summary>
	/// INTERACT by an NPC: the player walks to its mark and turns to it, the NPC goes from idle into its talk loop and
	/// its line (the behaviour's MainText) types out over its head; the line stays a while and fades, and then the
	/// player has control again and the NPC goes back to idling.
	/// </summary>
	[Fact]
	public void InteractingWithAnNpcWalksThePlayerToItsMarkAndShowsItsLine()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => StoryHelpers.Npc(root, "TestNPC", 3f, 1.5f));
		PlayerBase player = Room.NewGame();
		Animation npc = GameObject.Find("NPC/_Graphics").animation;
		Engine.RunFrame();

		Engine.Press(KeyCode.S);
		Room.RunUntil(() => StoryHelpers.Drawn("Mind the"), 300);
		Assert.Equal(PlayerStateID.Control, player._currentState);
		Assert.Equal(1.5f, player.transform.position.x, 1);
		Assert.Equal(1f, player._dir);
		Assert.True(npc.IsPlaying("talk"));
		Room.RunUntil(() => StoryHelpers.Drawn("Mind the gap on your way out."), 60);

		Room.RunUntil(() => player._currentState == PlayerStateID.OnGround, 300);
		Assert.Empty(Engine.GuiText);
		Engine.RunFrames(60);
		Assert.True(npc.IsPlaying("idle"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// CANCEL while the NPC talks takes its line down and gives the player control at once; once the NPC has gone back
	/// to idling it can be talked to again.
	/// </summary>
	[Fact]
	public void CancellingAnNpcTalkHidesItsLineAndLetsThePlayerGo()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => StoryHelpers.Npc(root, "TestNPC", 3f, 1.5f));
		PlayerBase player = Room.NewGame();
		Engine.RunFrame();
		Engine.Press(KeyCode.S);
		Room.RunUntil(() => StoryHelpers.Drawn("Mind the"), 300);

		Engine.Press(KeyCode.C);
		Engine.RunFrames(2);
		Assert.Equal(PlayerStateID.OnGround, player._currentState);
		Assert.Empty(Engine.GuiText);
		// Back to idling, the NPC mutters its idle line again.
		Room.RunUntil(() => StoryHelpers.Drawn("Hmm, hmm."), 900);

		Engine.RunFrames(60);
		Engine.Press(KeyCode.S);
		Room.RunUntil(() => StoryHelpers.Drawn("Mind the"), 300);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// An NPC that gives an item: walking into its conversation's trigger takes the player to his mark facing the
	/// shopkeeper, the lines show in their boxes one after the other, and the script's call to DialogItemSpawn spawns
	/// the reward, which fills every player's bombs; then the player has control again.
	/// </summary>
	[Fact]
	public void AShopkeepersConversationSpawnsTheRewardThePlayerPicksUp()
	{
		Fresh.Start();
		DialogController dialog = null;
		Room.Register(Room.Landing, root =>
		{
			GameObject spawn = Assets.Child(root, "RewardSpawn", new Vector3(3f, 1f, 0f));
			DialogItemSpawn reward = spawn.AddComponent<DialogItemSpawn>();
			reward._spawnItem = StoryHelpers.Pickup().transform;
			reward._type = BackpackItem.Type.Bomb;
			reward._giveToAll = true;
			dialog = StoryHelpers.Conversation(root, "Shop", 3f, "{\"script\":[{\"npc\":0,\"text\":\"shop_reward_01\"},{\"object\":0,\"call\":\"SpawnItem\"},{\"player\":0,\"text\":\"shop_reward_02\"}]}",
				new Actor[] { StoryHelpers.Speaker(root, "Shopkeeper", 4.5f) }, spawn);
		});
		PlayerBase player = Room.NewGame();
		// The level's script lets the players start it (as Gourmand and KenChase do).
		dialog.ActivateObject();

		// Walking into its trigger starts it: the player is taken to his mark and faces the shopkeeper.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => dialog.DialogActive, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Room.RunUntil(() => StoryHelpers.Drawn("You look like you could use these."), 300);
		Assert.Equal(PlayerStateID.Control, player._currentState);
		Assert.Equal(3f, player.transform.position.x, 1);
		Assert.True(player._dir > 0f);

		// The script's call spawns the reward over the mark, which gives every player as many bombs as they can carry,
		// and the player answers.
		Room.RunUntil(() => StoryHelpers.Drawn("Thank you!"), 600);
		Assert.Equal(3, MM.Get._gameState._backPacks[0].GetByType(BackpackItem.Type.Bomb)._count);
		Assert.Equal(3, MM.Get._gameState._backPacks[1].GetByType(BackpackItem.Type.Bomb)._count);
		Assert.Null(Object.FindObjectOfType(typeof(BackpackItemPickup)));

		Room.RunUntil(() => !dialog.DialogActive, 600);
		Engine.RunFrame();
		Assert.Equal(PlayerStateID.OnGround, player._currentState);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The landing's wake-up: the player is held lying on the mark while the clip waits, then plays it and gets up; its
	/// flag keeps it from playing again when the level's content is spawned again.
	/// </summary>
	[Fact]
	public void TheLandingWakeUpHoldsThePlayerOnceAndNotAfterAReload()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			GameObject mark = Assets.Child(root, "WakeUpMark", new Vector3(-3f, 0f, 0f));
			// Level content: a template that a restart spawns again.
			GameObject o = Assets.Child(root, "WakeUp");
			o.AddComponent<ActivationControl>();
			CutsceneLanding wakeUp = o.AddComponent<CutsceneLanding>();
			wakeUp._wakeUpClip = Assets.Clip("wake_up", 1f);
			wakeUp._wakeUpSound = Assets.Sound("wake_up");
			wakeUp._playerPosition = mark.transform;
		});
		PlayerBase player = Room.NewGame();

		// He lies on the mark, held still on the clip's first frame, for 4 s; then the clip plays and he gets up facing
		// right, with control.
		Assert.True(MM.Get._gameState.GetFlag("landing_wakeup_played"));
		Assert.Equal(PlayerStateID.Control, player._currentState);
		Assert.Equal(-3f, player.transform.position.x, 3);
		Assert.True(player._animation.IsPlaying("wakeUp"));
		Assert.Equal(0f, player._animation["wakeUp"].time);
		Room.RunUntil(() => player._currentState == PlayerStateID.OnGround, 360);
		Assert.Equal(1f, player._dir);
		Assert.Null(player._animation["wakeUp"]);

		// The flag is kept: the level reloaded (as a restart does) lets the player go from the door at once.
		MM.Get._levelManager.LoadLevel(Room.Landing);
		Room.RunUntil(() => Room.Player != null && Room.Player != player && Room.Player.IsAlive() && !MM.Get._gameManager.IsPaused());
		Engine.RunFrame();
		Assert.Equal(PlayerStateID.OnGround, Room.Player._currentState);
		Assert.Equal(0f, Room.Player.transform.position.x, 3);
		Assert.Empty(Object.FindObjectsOfType(typeof(CutsceneLanding)));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The cave chest (scripted control, camera modifiers, an Actor dialog, the cutscene's flags): INTERACT walks the
	/// player to the chest and opens it; the burst grants the beam, and the player's line about his hands closes the
	/// scene.
	/// </summary>
	[Fact]
	public void OpeningTheCaveChestGrantsTheGravityBeam()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			StoryHelpers.Cave(root, 3f, 1234, "{\"script\":[{\"object\":0,\"call\":\"PlayHandAnim\"},{\"player\":0,\"text\":\"cave_hands_01\"},{\"object\":0,\"call\":\"FinishCutscene\"}]}");
		});
		PlayerBase player = Room.NewGame();
		CameraBase cam = MM.Get._cameraManager.GetCurrentCamera();
		GameObject cave = GameObject.Find("Cave");
		Engine.RunFrame();

		// INTERACT by the chest: the view zooms in (its modifier is spent), and the player walks to the chest and opens it.
		Engine.Press(KeyCode.S);
		Engine.RunFrames(30);
		Assert.Equal(PlayerStateID.Control, player._currentState);
		Assert.Equal(-12f, cam.transform.position.z, 1);
		Assert.False(cave.transform.Find("ZoomIn").gameObject.active);
		Room.RunUntil(() => player._animation.IsPlaying("cave_chest_open"), 120);
		Assert.Equal(3f, player.transform.position.x, 1);

		// The lid opens: the cave lights up, and the burst ends in a white flash that grants both players the beam and
		// marks the chest opened.
		Room.RunUntil(() => MM.Get._gameState._backPacks[0].GetByType(BackpackItem.Type.GravityBeam)._isAquired, 600);
		Assert.Equal(Color.white, MM.Get._fade._flashColor);
		Assert.True(MM.Get._fade.Flash > 0.9f);
		Assert.True(cave.transform.Find("LightingNormal").gameObject.active);
		Assert.False(cave.transform.Find("LightingDark").gameObject.active);
		Assert.True(MM.Get._gameState._backPacks[1].GetByType(BackpackItem.Type.GravityBeam)._isAquired);
		Assert.True(MM.Get._gameState.GetFlag("gravityBeam"));
		Assert.True(MM.Get._gameState.GetFlag("1234"));

		// Once the flash has faded he looks at his glowing hands and says so, and then he can move again.
		Room.RunUntil(() => StoryHelpers.Drawn("My hands... they are glowing!"), 600);
		Assert.Equal(PlayerStateID.Control, player._currentState);
		Room.RunUntil(() => player._currentState == PlayerStateID.OnGround, 600);
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => player.transform.position.x > 3.5f, 600);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.Null(player._animation["look_at_hands"]);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// A timed tutorial volume shows its script's box when a player walks in, for its time, once; a co-op-only one is
	/// gone from a single player game.
	/// </summary>
	[Fact]
	public void ATimedTutorialShowsItsTextWhenThePlayerWalksInAndTimesOut()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			StoryHelpers.Tutorial(root, "JumpTutorial", 2f, "{\"timed\":true,\"time\":3,\"script\":[{\"text\":\"tutorial_jump\",\"x\":0.5,\"y\":1}]}");
			StoryHelpers.Tutorial(root, "CoopTutorial", 2f, "{\"timed\":true,\"time\":3,\"script\":[{\"text\":\"tutorial_coop_jump\",\"x\":0.5,\"y\":0}]}")._coopOnly = true;
		});
		Room.NewGame();
		// The co-op tutorial removes itself from a single player game.
		Assert.Null(GameObject.Find("CoopTutorial"));

		// Walking into the volume slides the box in, with the jump key named.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => StoryHelpers.Drawn("Jump with Z."), 60);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.True(MM.Get._dialogManager.DisplayingTutorial);
		Assert.DoesNotContain("Jump onto each other with Z.", Engine.GuiText);

		// It shows for its 3 s, then it is done, and stepping out and in again does not bring it back.
		Engine.RunFrames(170);
		Assert.True(StoryHelpers.Drawn("Jump with Z."));
		Engine.RunFrames(15);
		Assert.Empty(Engine.GuiText);
		Assert.False(MM.Get._dialogManager.DisplayingTutorial);
		Engine.Hold(KeyCode.LeftArrow, true);
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.LeftArrow, false);
		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(30);
		Assert.Empty(Engine.GuiText);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The area's title shows when a player walks into its volume, and its flag (the area's short name) keeps it from
	/// showing again in that area.
	/// </summary>
	[Fact]
	public void TheAreaTitleShowsOnceAPlayerWalksInOncePerArea()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			GameObject title = StoryHelpers.Volume(root, "IntroText", 2f);
			title.AddComponent<ActivationControl>();
			title.AddComponent<IntroTextController>()._sound = Assets.Sound("intro");
		});
		PlayerBase player = Room.NewGame();

		// Walking in shows the area's name for 4 s, and marks the area (by its short name) as introduced.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => StoryHelpers.Drawn("The Landing"), 60);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.True(MM.Get._gameState.GetFlag("Landing"));
		Engine.RunFrames(230);
		Assert.True(StoryHelpers.Drawn("The Landing"));
		Engine.RunFrames(15);
		Assert.Empty(Engine.GuiText);

		// Back in the area (the level reloaded, as a restart does), the title is not shown again.
		MM.Get._levelManager.LoadLevel(Room.Landing);
		Room.RunUntil(() => Room.Player != null && Room.Player != player && Room.Player.IsAlive() && !MM.Get._gameManager.IsPaused());
		Engine.RunFrame();
		Assert.Empty(Object.FindObjectsOfType(typeof(IntroTextController)));
		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(40);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.Empty(Engine.GuiText);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The tip of a first pickup waits while a tutorial shows, then the tips come up one at a time for 10 s each; an item
	/// already had brings none.
	/// </summary>
	[Fact]
	public void AFirstItemsTipWaitsForTheTutorialThenShowsOneAtATime()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => StoryHelpers.Tutorial(root, "JumpTutorial", 2f, "{\"timed\":true,\"time\":3,\"script\":[{\"text\":\"tutorial_jump\",\"x\":0.5,\"y\":1}]}"));
		Room.NewGame();
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => StoryHelpers.Drawn("Jump with Z."), 60);
		Engine.Hold(KeyCode.RightArrow, false);

		// Picked up while the tutorial shows: two new items and one already had, which brings no tip.
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.MusicalBox, 1);
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.LaserBeam, 1);
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.MusicalBox, 1);
		Assert.Equal(2, MM.Get._playerManager.GetItemBoxesCount());
		Engine.RunFrames(120);
		Assert.True(StoryHelpers.Drawn("Jump with Z."));
		Assert.False(StoryHelpers.Shown("You got a music box!"));

		// Once the tutorial is done, the tips come up one after the other, 10 s each.
		Room.RunUntil(() => StoryHelpers.Shown("You got a music box!"), 120);
		Assert.False(MM.Get._dialogManager.DisplayingTutorial);
		Engine.RunFrames(570);
		Assert.True(StoryHelpers.Shown("You got a music box!"));
		Assert.False(StoryHelpers.Shown("You got the laser beam!"));
		Room.RunUntil(() => StoryHelpers.Shown("You got the laser beam!"), 60);
		Engine.RunFrames(570);
		Assert.True(StoryHelpers.Shown("You got the laser beam!"));
		Engine.RunFrames(30);
		Assert.Empty(Engine.GuiText);
		Assert.Equal(0, MM.Get._playerManager.GetItemBoxesCount());
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The ending: the landing freezes the players on their marks and unlocks the last trophy and Hard; 9 s later the
	/// credit music and the ending images, then the credits, the rolling credits, the statistics (uploaded on Steam), the
	/// news of Hard and the main menu.
	/// </summary>
	[Fact]
	public void TheEndingFreezesThePlayersThenRunsTheImagesCreditsAndStatisticsBackToTheMainMenu()
	{
		// On Steam, where trophies are kept (the game's stand-in folder, as the Steam tests run it).
		SteamHelpers.Start();
		Room.Register(Room.Landing, root => StoryHelpers.Ending(root, 2f));
		PlayerBase player = Room.NewGame();
		CutsceneEnding ending = (CutsceneEnding)Object.FindObjectOfType(typeof(CutsceneEnding));
		GameObject images = ending._imageController.gameObject;

		// Landing in the trigger freezes the player on his mark, unlocks the last trophy and Hard, and ends the black
		// hole's pull.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => !player.enabled, 60);
		Engine.RunFrames(40);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.Equal(new Vector3(3f, 0f, 0f), player.transform.position);
		Assert.True(player._animation.IsPlaying("1drama_idle_loop"));
		Assert.True(MM.Get._trophyManager.GetTrophyData(TrophyManager.TrophyId.GOODBYE_LITTLE_GUEST).IsUnlocked());
		Assert.True(MM.Get._userManager.HardUnlocked);
		Assert.False(ending._blackHole._active);
		Assert.False(ending._deathVolume.active);
		Assert.False(ending._movingPlatform.enabled);

		// 9 s on, the credit music starts and the ending images run with the game held.
		Room.RunUntil(() => MM.Get._audioManager.GetCurrentMusic() == ending._creditMusic, 540);
		Engine.RunFrame();
		Assert.True(MM.Get._gameManager.IsPaused());
		Assert.Equal(1f, MM.Get._dialogManager.ImageBG);
		Assert.True(images);

		// After the images, the credits: a screen per entry (OK goes on), then the rolling credits (OK speeds them
		// up), then the statistics of the game.
		Room.RunUntil(() => !images && StoryHelpers.Drawn("Design") && StoryHelpers.Drawn("The design team"), 420);
		Assert.IsType<CreditsMenu>(Menus.Top);
		Engine.RunFrames(30);
		foreach (string next in new string[] { "Programming", "Art", "Music and sound", "Thank you for playing" })
		{
			Menus.Press(KeyCode.Return);
			Assert.True(StoryHelpers.Drawn(next), next);
		}
		Assert.IsType<RollingCreditsMenu>(Menus.Top);
		Engine.Hold(KeyCode.Return, true);
		Room.RunUntil(() => StoryHelpers.Drawn("statistics"), 900);
		Engine.Hold(KeyCode.Return, false);
		Engine.RunFrames(30);
		Assert.IsType<TableMenu>(Menus.Top);
		Assert.True(StoryHelpers.Drawn("upload score"));

		// Uploading them, then the news of Hard, and the game is left for the main menu.
		Menus.Press(KeyCode.Return);
		Room.RunUntil(() => StoryHelpers.Drawn("your score has been uploaded."), 300);
		Menus.Press(KeyCode.Return);
		Assert.True(StoryHelpers.Drawn("hard difficulty unlocked!"));
		Menus.Press(KeyCode.Return);
		Room.RunUntil(() => MM.Get._levelManager.CurrentLevel == LevelManager.MainMenu && Menus.Top is MainMenu, 600);
		Assert.False(MM.Get.InGameState());
		Assert.Empty(Engine.Errors);
	}
}
