/*
 * Drives the level flow end to end through shared helpers. Each test resets the engine with
 * Fresh.Start or Fresh.Host and registers one or two rooms with Room.Register, adding doors,
 * checkpoints, stars or death volumes through the Flow and Collect builders. It then starts play,
 * advances time with Engine.RunFrames or Room.RunUntil, and checks the state reached through the
 * MM singleton, PidTimer and the menu stack. Rooms are registered before the game is started.
 * Every test ends by asserting that Engine.Errors is empty, so any error logged on the way fails
 * it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The level flow in rooms built by the Room helper: the pause menu, checkpoints, deaths, doors and the loading
/// screen, autosaves, statistics, the end of the game and of the demo, and the fades between them.
/// </summary>
public class FlowTests
{
	[Fact]
	public void TheGameClockStopsWhilePausedAndThePausedClockRunsOn()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();

		// The pause is called directly on the game manager rather than through the menu, so only
		// the timers are observed. Both clocks are sampled right after, so later differences count
		// only the frames run here.
		MM.Get._gameManager.PauseGame();
		float time = PidTimer._time, pausedTime = PidTimer._pausedTime;
		// The engine steps 1/60 s per frame, so these 60 frames add exactly the 1 s checked on the
		// paused clock while the game clock and its delta stay frozen.
		Engine.RunFrames(60);
		Assert.True(PidTimer._isPaused);
		Assert.Equal(0f, PidTimer._deltaTime);
		Assert.Equal(time, PidTimer._time);
		Assert.Equal(1f, PidTimer._pausedTime - pausedTime, 3);

		// After unpausing, the game clock gains the next second, and the paused clock keeps
		// counting as well, reaching 2 s since it was sampled.
		MM.Get._gameManager.UnpauseGame();
		Engine.RunFrames(60);
		Assert.False(PidTimer._isPaused);
		Assert.Equal(1f, PidTimer._time - time, 3);
		Assert.Equal(2f, PidTimer._pausedTime - pausedTime, 3);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ThePauseMenuFreezesThePlayerInMidAirAndResumeLetsHimLand()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();
		// Five frames let the new game settle. Z is player one's default jump (see MenuTests), and
		// after ten more frames the player is above y = 0.3.
		Engine.RunFrames(5);
		Engine.Press(KeyCode.Z);
		Engine.RunFrames(10);

		Menus.Press(KeyCode.Escape);
		Assert.IsType<MainMenu>(Menus.Top);
		Assert.Equal(new[] { "resume", "restart checkpoint", "help & options", "quit to title menu" }, Menus.Labels());
		Assert.True(MM.Get._gameManager.IsPaused());
		Assert.Equal(0f, Time.timeScale);
		// The position read right after the pause must not change over the next 60 frames, because
		// the time scale is 0.
		Vector3 air = player.transform.position;
		Assert.True(air.y > 0.3f);
		Engine.RunFrames(60);
		Assert.Equal(air, player.transform.position);

		// Return picks the first entry, "resume", which closes the menu and restores the time
		// scale to 1.
		Menus.Press(KeyCode.Return);
		Assert.Null(Menus.Top);
		Assert.False(MM.Get._gameManager.IsPaused());
		Assert.Equal(1f, Time.timeScale);
		Room.RunUntil(() => player.IsOnGround(), 120);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ACheckpointMovesTheRespawnPointAndRestartReturnsThere()
	{
		Fresh.Start();
		// The checkpoint does not look right, which the test reads back as a direction of -1 on
		// the checkpoint and on the respawned player.
		Room.Register(Room.Landing, root => Flow.CheckPoint(root, new Vector3(4f, 0.5f, 0f), false));
		Room.NewGame();

		// RunRightTo stops as soon as x passes 4, and one more frame is run before the
		// checkpoint's recorded position is read.
		Flow.RunRightTo(4f);
		Engine.RunFrame();
		Assert.Equal(new Vector3(4f, 0.5f, 0f), MM.Get._gameState._checkPoint._position);
		Assert.Equal(-1f, MM.Get._gameState._checkPoint._direction);
		// Running on past the checkpoint makes the restart's return to x = 4 visible.
		Flow.RunRightTo(8f);

		Flow.Pause();
		// Restarting from the pause menu needs a "yes" confirmation. Reentered then waits for the
		// level to be left and entered again.
		Menus.Choose("restart checkpoint");
		Menus.Choose("yes");
		Flow.Reentered();

		Assert.Equal(4f, Room.Player.transform.position.x, 3);
		Assert.Equal(-1f, Room.Player._dir);
		// A restart from the menu is not counted as a death.
		Assert.Equal(0f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.TIMES_DIED));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void QuitFromThePauseMenuGoesBackToTheTitle()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		// In co-op: the partner the camera does not follow is despawned with the level too.
		Room.NewGame(Room.Landing, true);

		// Quitting also asks for a "yes". The wait needs both the title level and a MainMenu on
		// top.
		Flow.Pause();
		Menus.Choose("quit to title menu");
		Menus.Choose("yes");
		Room.RunUntil(() => MM.Get._levelManager.CurrentLevel == LevelManager.MainMenu && Menus.Top is MainMenu);

		Assert.False(MM.Get.InGameState());
		Assert.Equal("start game", Menus.Labels()[0]);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ADoorLoadsTheOtherRoomBehindTheLoadingScreenAndAutosavesWhereThePlayerArrives()
	{
		Fresh.Start();
		// The door's box is its scale of 1 by 2 by 4 around x = 6, so it spans x from 5.5 to 6.5,
		// and running past 5.6 puts the player inside it.
		Room.Register(Room.Landing, root => Flow.Door(root, "DoorToReception", new Vector3(6f, 0.5f, 0f), Reception, "DoorEntryPointLanding"));
		Room.Register(Reception, root =>
		{
			// The room's area is set so that the autosave's metadata can be checked for Reception
			// later.
			root.GetComponent<LevelRoot>()._area = LevelRoot.Area.Reception;
			// The entry's parent sits one unit to its left at x = 9, so the entry faces right and
			// the arriving player's direction is +1.
			Flow.Entry(root, "DoorEntryPointLanding", new Vector3(10f, 0.2f, 0f));
		});
		Room.NewGame();

		Flow.RunRightTo(5.6f);
		// While the loading screen is up, the checkpoint still names the Landing. After arrival it
		// names Reception.
		Room.RunUntil(() => Menus.Top is LoadingMenu);
		Assert.Equal(Room.Landing, MM.Get._gameState._checkPoint._level);
		Room.RunUntil(() => MM.Get._levelManager.CurrentLevel == Reception && MM.Get.InLevel() && !MM.Get._gameManager.IsPaused());

		Assert.Null(Menus.Top);
		Assert.Equal(10f, Room.Player.transform.position.x, 3);
		Assert.Equal(1f, Room.Player._dir);
		Assert.Equal(Reception, MM.Get._gameState._checkPoint._level);
		Assert.NotNull(GameObject.Find("Autosave Indicator"));
		// The lock icon, drawn until a while after the save is written.
		AutosaveIndicator.AutosaveIcon icon = (AutosaveIndicator.AutosaveIcon)Assets.Field(Object.FindObjectOfType(typeof(AutosaveIndicator)), "_icon");
		Assert.Equal(Color.white, icon.Tint);
		// The indicator is given up to 600 frames (10 s) to go away.
		Room.RunUntil(() => GameObject.Find("Autosave Indicator") == null, 600);
		// GetMetaData reports each slot through the callback, and the test waits until slot index
		// 0, the new game's slot, has been filled.
		StateMetaData[] slots = new StateMetaData[3];
		MM.Get._savegameManager.GetMetaData((r, meta, slot) => slots[slot] = meta);
		Room.RunUntil(() => slots[0] != null);
		Assert.Equal(LevelRoot.Area.Reception, slots[0]._areaID);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AChallengeRoomsDoorEndsTheRun()
	{
		Fresh.Host();
		Room.Register("04_07", root => Flow.Door(root, "DoorOut", new Vector3(6f, 0.5f, 0f), "04_08", "DoorEntryPointIn"));
		// The debug flag adds the "challenge rooms" entry to the main menu. With it on, the menu's
		// labels begin with "(debug)", so "start game" is checked at index 1.
		EditorInterface.Get._showDebug = true;
		Menus.PressStart();
		Menus.Choose("challenge rooms");
		Menus.Choose("04");
		Menus.Choose("04_07");
		Room.RunUntil(() => Room.Running);

		// The door leads to "04_08", which is never registered. The checks that follow show that
		// the run ends instead and the door's room is not loaded.
		Flow.RunRightTo(5.6f);
		Room.RunUntil(() => !MM.Get.InGameState(), 60);
		Room.RunUntil(() => Menus.Top is MainMenu, 60);

		// Back on the title's main menu, with no game to resume and the door's room not loaded.
		Assert.Equal("start game", Menus.Labels()[1]);
		Assert.Equal("04_07", MM.Get._levelManager.CurrentLevel);
		// A challenge run writes no save file.
		Assert.Empty(Directory.GetFiles("Saves"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ADebugStartPlaysTheOpenedLevelAndTheCarouselGoesOnToTheNext()
	{
		Fresh.Start();
		// The editor plays the level scene that is open: a first scene that only opens it.
		Engine.RegisterScene("Editor", () => Application.LoadLevelAsync(Room.Landing));
		Scenes.Register();
		Room.Register(Room.Landing);
		Room.Register(Reception);
		Engine.Start();
		EditorInterface.Get._skipMenu = true;
		// The title screen of the opened level: start signs in and the skipped menu starts the debug game.
		Room.RunUntil(() =>
		{
			Engine.Press(KeyCode.Return);
			Engine.RunFrames(30);
			return MM.Get.InLevel() && Room.Player != null && !MM.Get._gameManager.IsPaused();
		}, 40);

		Assert.Equal(Room.Landing, MM.Get._levelManager.CurrentLevel);
		Assert.Equal(new Vector3(-5f, 0f, 0f), Room.Player.transform.position);
		// A debug start writes no save.
		Assert.Empty(Directory.GetFiles("Saves"));

		// The carousel is switched off as soon as Reception is current, and the test then waits
		// for that room to be entered and running.
		MM.Get._debugManager.LevelCarousel = true;
		Room.RunUntil(() => MM.Get._levelManager.CurrentLevel == Reception);
		MM.Get._debugManager.LevelCarousel = false;
		Room.RunUntil(() => MM.Get.InLevel() && Room.Player != null && !MM.Get._gameManager.IsPaused());
		Assert.Equal(0f, Room.Player.transform.position.x, 3);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheEndingShowsTheStatisticsThenUnlocksHardAndGoesBackToTheTitle()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();
		Engine.RunFrames(60);

		// Both the static flag and the user's unlock are set before the statistics table is shown.
		GameManager.SetHardUnlock(true);
		MM.Get._userManager.UnlockHard();
		MM.Get._gameManager.ShowStatistics();
		Engine.RunFrames(60);
		Assert.IsType<TableMenu>(Menus.Top);
		// Only the table's first five texts are compared. "time in the air" is checked among all
		// of them.
		Assert.Equal(new[] { "statistics", "play mode", "single player", "difficulty", "normal" }, Menus.Texts().Take(5));
		Assert.Contains("time in the air", Menus.Texts());
		// The table has no buttons, so only key presses move it on.
		Assert.Empty(Menus.Labels());

		// Off Steam there is no score to upload: closing the table tells of the unlock, then the game goes to the title.
		Menus.Press(KeyCode.Return);
		Assert.Equal(new[] { "hard difficulty unlocked!" }, Menus.Texts());
		Menus.Press(KeyCode.Return);
		Room.RunUntil(() => MM.Get._levelManager.CurrentLevel == LevelManager.MainMenu && Menus.Top is MainMenu);
		Assert.False(MM.Get.InGameState());
		// Going back to the title clears the static flag. The new game below still offers hard.
		Assert.False(GameManager.UnlockHard);

		// The menu is given its fade frames before it is chosen from, as it takes input only once
		// it has faded in.
		Engine.RunFrames(Menus.FadeFrames);
		Menus.Choose("start game");
		Menus.Choose("slot b");
		Menus.Choose("single player");
		// The difficulty choice now lists hard as a usable second button. In the co-op test in
		// MenuTests, the same button is unusable before the unlock.
		Assert.Equal(new[] { "normal", "hard" }, Menus.Labels());
		Assert.True(Menus.Buttons()[1].Usable);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheButlersFlyInEndsTheDemoWithTheUpsell()
	{
		Fresh.Host();
		// The demo's first level gets the upsell's pictures and 10 s music tracks.
		Room.Register("01_Demo_Cave_01", root => Flow.Upsell(root));
		// Forcing the demo makes the user a trial, whose start skips save slots (see MenuTests).
		EditorInterface.Get._forceDemo = true;
		Menus.PressStart();
		Menus.Choose("start game");
		Menus.Choose("single player");
		Menus.Choose("normal");
		Room.RunUntil(() => Room.Running);

		float x = Room.Player.transform.position.x;
		// In the demo, starting the Butler's music opens the upsell rather than playing the music.
		Flow.ButlerDirector().BeginMusic();

		// The player stands still, the upsell shows its pictures in time with its music and then its menu.
		Assert.IsType<UpsellMenu>(Menus.Top);
		// Holding right for 30 frames leaves x unchanged, because the upsell holds the player.
		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.Equal(x, Room.Player.transform.position.x);
		// Up to 900 frames (15 s) are allowed for "return" to be drawn, which is more than the 10
		// s tracks the upsell times its pictures by.
		Room.RunUntil(() => Engine.GuiText.Contains("return"), 900);
		// The menu takes input once it has faded in, over a second.
		Engine.RunFrames(Menus.FadeFrames);
		// The game is still in its game state while the upsell is up. Only "return" leaves it.
		Assert.True(MM.Get.InGameState());
		Menus.Choose("return");
		Room.RunUntil(() => MM.Get._levelManager.CurrentLevel == LevelManager.MainMenu && Menus.Top is MainMenu);

		Assert.False(MM.Get.InGameState());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void InTheFullGameTheButlersFlyInStartsHisMusicInstead()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();

		ButlerEventDirector director = Flow.ButlerDirector();
		// In the full game, the same call leaves no menu and plays the director's music clip on
		// some AudioSource within 120 frames.
		director.BeginMusic();
		Engine.RunFrames(120);

		Assert.Contains(Object.FindObjectsOfType(typeof(AudioSource)), a => ((AudioSource)a).clip == director._music && ((AudioSource)a).isPlaying);
		Assert.Null(Menus.Top);
		Assert.True(MM.Get.InLevel());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SigningOutOfTheGameResetsItToTheTitleWithAWarning()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();
		// The hard unlock is set so that the sign-out can be seen to clear it.
		GameManager.SetHardUnlock(true);
		// The pause menu is open when the profile signs out.
		Flow.Pause();

		// The first user's profile signs out (not through the game's menus).
		MM.Get._userManager.LogOutUser(0, false);
		Room.RunUntil(() => MM.Get._levelManager.CurrentLevel == LevelManager.MainMenu && Menus.Top is SimpleNotificationMenu);
		Assert.Equal(new[] { "The signed-in profile has changed. You have been returned to the title menu." }, Menus.Texts());
		Assert.False(MM.Get.InGameState());
		// User 0 is left signed out.
		Assert.False(MM.Get._userManager.IsUserReady(0));
		Assert.False(GameManager.UnlockHard);

		Engine.RunFrames(Menus.FadeFrames);
		// After its fade, Return dismisses the notice to the title's splash, which is then the
		// only menu on the stack.
		Menus.Press(KeyCode.Return);
		Assert.IsType<MainMenu.SplashMenu>(Menus.Top);
		Assert.Single(Menus.Stack);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void FallingIntoADeathVolumeRespawnsThePlayerAtTheCheckpointWithThePickupsSinceReverted()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// The order along x is the checkpoint at 4, star 17 at 7, and the death volume
			// spanning 9.5 to 10.5, so the star is taken after the checkpoint and before the
			// death.
			Flow.CheckPoint(root, new Vector3(4f, 0.5f, 0f), true);
			Collect.Star(root, 17, new Vector3(7f, 0.5f, 0f), 1, true);
			Flow.Death(root, new Vector3(10f, 1f, 0f), new Vector3(1f, 2f, 4f));
		});
		Room.NewGame();

		// The player passes the checkpoint, then right is held until the player is no longer
		// alive.
		Flow.RunRightTo(4f);
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => !Room.Player.IsAlive(), 300);
		Engine.Hold(KeyCode.RightArrow, false);
		// At death the star is counted in the backpack and its object is gone.
		Assert.Equal(1, Room.Player._backpack._starCount);
		Assert.Null(GameObject.Find("Star17"));
		// Play time is sampled before the respawn, to show the death does not roll it back.
		float playTime = MM.Get._gameManager.GetStatistic(GameManager.Statistic.PLAY_TIME);
		Flow.Reentered();

		// The respawn puts the player at the checkpoint's x with y = 0, not at the volume's y of
		// 0.5.
		Assert.Equal(new Vector3(4f, 0f, 0f), Room.Player.transform.position);
		// Everything picked up since the checkpoint is reverted: the count, the statistic, flag
		// "17" and the star object.
		Assert.Equal(0, Room.Player._backpack._starCount);
		Assert.Equal(0f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.STARS_COLLECTED));
		Assert.False(MM.Get._gameState.GetFlag("17"));
		Assert.NotNull(GameObject.Find("Star17"));
		Assert.Equal(1f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.TIMES_DIED));
		Assert.True(MM.Get._gameManager.GetStatistic(GameManager.Statistic.PLAY_TIME) >= playTime);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PlayTimeAndAirTimeCountOnlyWhileTheGameRuns()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();
		GameManager game = MM.Get._gameManager;

		float playTime = game.GetStatistic(GameManager.Statistic.PLAY_TIME);
		Engine.RunFrames(60);
		// 60 frames at 1/60 s make the 1 s checked, to two decimals.
		Assert.Equal(1f, game.GetStatistic(GameManager.Statistic.PLAY_TIME) - playTime, 2);

		Engine.Press(KeyCode.Z);
		Engine.RunFrames(10);
		// After the jump, air time lies between 8 and 10 frames' worth of the 10 frames run.
		Assert.InRange(game.GetStatistic(GameManager.Statistic.AIR_TIME), 8f / 60f, 10f / 60f);
		// Escape opens the pause menu. Both statistics are sampled after it opens and must not
		// change over the next 60 frames.
		Menus.Press(KeyCode.Escape);
		playTime = game.GetStatistic(GameManager.Statistic.PLAY_TIME);
		float airTime = game.GetStatistic(GameManager.Statistic.AIR_TIME);
		Engine.RunFrames(60);
		Assert.Equal(playTime, game.GetStatistic(GameManager.Statistic.PLAY_TIME));
		Assert.Equal(airTime, game.GetStatistic(GameManager.Statistic.AIR_TIME));

		// The second Escape closes the menu, and landing adds to both statistics.
		Menus.Press(KeyCode.Escape);
		Assert.False(game.IsPaused());
		Room.RunUntil(() => Room.Player.IsOnGround(), 120);
		Assert.True(game.GetStatistic(GameManager.Statistic.AIR_TIME) > airTime);
		Assert.True(game.GetStatistic(GameManager.Statistic.PLAY_TIME) > playTime);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AFadeOutCoversTheScreenOverItsTimeHoldsWhileAMenuIsOpenAndTheQueuedFadeInFollows()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();
		// The level's own fades are drained first, so the queue holds only the two started below.
		Room.RunUntil(() => Flow.Fades().Count == 0);

		float? covered = null, uncovered = null;
		// The fades run in the order queued: a 1 s fade-out, then a 0.5 s fade-in. Each callback
		// stamps Time.time.
		MM.Get._fade.StartFade(Fade.FadeState.FadeOut, 1f, f => covered = Time.time);
		MM.Get._fade.StartFade(Fade.FadeState.FadeIn, 0.5f, f => uncovered = Time.time);
		// 30 frames is half of the 1 s fade-out, so its value is 0.5 to one decimal.
		Engine.RunFrames(30);
		Assert.Equal(0.5f, Flow.Fades().Peek().value, 1);

		// With the menu open, the running fade's value reads 0 and its callback has not run.
		Menus.Press(KeyCode.Escape);
		Assert.Null(covered);
		Assert.Equal(0f, Flow.Fades().Peek().value);
		// The menu is closed with the engine's key press. The fade-out is then given up to 60
		// frames to finish.
		Engine.Press(KeyCode.Escape);
		Room.RunUntil(() => covered != null, 60);
		Assert.Null(Menus.Top);
		Assert.Equal(Fade.FadeState.FadeIn, Flow.Fades().Peek().state);

		// The fade-in holds the cover for 20 frames, then uncovers over its time.
		Engine.RunFrames(20);
		Assert.Equal(0f, Flow.Fades().Peek().value);
		Room.RunUntil(() => uncovered != null, 40);
		// Covered to uncovered is the 20-frame hold (about 0.33 s) plus the 0.5 s fade-in, about
		// 0.83 s, hence the range of 0.8 to 0.9.
		Assert.InRange(uncovered.Value - covered.Value, 0.8f, 0.9f);
		Assert.Empty(Flow.Fades());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ADoorThatNeedsTriggeringOpensOnlyOnInteract()
	{
		Fresh.Start();
		// This door waits for an interact input instead of opening when entered.
		Room.Register(Room.Landing, root => Flow.Door(root, "DoorToReception", new Vector3(6f, 0.5f, 0f), Reception, "DoorEntryPointLanding")._needsTriggering = true);
		Room.Register(Reception, root => Flow.Entry(root, "DoorEntryPointLanding", new Vector3(10f, 0.2f, 0f)));
		Room.NewGame();

		// The player stands in the door's box for 120 frames, but nothing loads and no fade is
		// queued.
		Flow.RunRightTo(5.6f);
		Engine.RunFrames(120);
		Assert.Equal(Room.Landing, MM.Get._levelManager.CurrentLevel);
		Assert.Empty(Flow.Fades());

		// S, pressed here as the interact input, starts the load into Reception.
		Engine.Press(KeyCode.S);
		Room.RunUntil(() => MM.Get._levelManager.CurrentLevel == Reception && MM.Get.InLevel() && !MM.Get._gameManager.IsPaused());
		Assert.Equal(10f, Room.Player.transform.position.x, 3);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ACheckpointLeftIsTakenAgainOnlyAfterItsCooldown()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// Two checkpoints face right, at x = 2 and x = 5. Running past both leaves the later
			// one at 5 as the respawn point.
			Flow.CheckPoint(root, new Vector3(2f, 0.5f, 0f), true);
			Flow.CheckPoint(root, new Vector3(5f, 0.5f, 0f), true);
		});
		Room.NewGame();

		Flow.RunRightTo(5f);
		Engine.RunFrame();
		Assert.Equal(5f, MM.Get._gameState._checkPoint._position.x);
		// Running back left through the checkpoint at 2, which was left shortly before, does not
		// take it.
		Engine.Hold(KeyCode.LeftArrow, true);
		Room.RunUntil(() => Room.Player.transform.position.x < 1f, 120);
		Engine.Hold(KeyCode.LeftArrow, false);
		Assert.Equal(5f, MM.Get._gameState._checkPoint._position.x);

		// After 180 frames (3 s), running right from below x = 1 to 2 takes the checkpoint again.
		Engine.RunFrames(180);
		Flow.RunRightTo(2f);
		Engine.RunFrame();
		Assert.Equal(2f, MM.Get._gameState._checkPoint._position.x);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The second room's level name, used by both door tests and the debug carousel test.
	/// </summary>
	const string Reception = "Level_0_1_Reception_a";
}
