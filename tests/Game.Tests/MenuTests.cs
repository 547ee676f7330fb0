/*
 * Walks the title screen and the main menu with key presses. Most tests start from Menus.Boot,
 * while others start from Fresh.Host with config flags set on EditorInterface before
 * Menus.PressStart, and then pick labelled buttons with Menus.Choose. Persistence is checked with
 * Fresh.Restart and Menus.PressStart, then by reading save files under Saves, PlayerPrefs and the
 * managers reached through MM.Get. No rooms are registered here, so the tests that start a game
 * expect the engine's error that the level is not in the build settings, and the others expect no
 * errors at all.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The title screen and the main menu's jobs, walked from the host's scenes with the keys a player uses.
/// </summary>
public class MenuTests
{
	[Fact]
	public void BootShowsTheSplashThenPressStartOpensTheFullGamesMainMenu()
	{
		Fresh.Host();
		// Two frames in, the boot splash is on top. After 298 more, 300 frames in all (5 s), the
		// title's splash is shown, with no user signed in.
		Engine.RunFrames(2);
		Assert.IsType<SimpleSplashMenu>(Menus.Top);

		Engine.RunFrames(298);
		Assert.IsType<MainMenu.SplashMenu>(Menus.Top);
		Assert.False(MM.Get._userManager.IsUserReady(0));
		// Return is the press-start that signs in user 0.
		Menus.Press(KeyCode.Return);

		Assert.IsType<MainMenu>(Menus.Top);
		Assert.True(MM.Get._userManager.IsUserReady(0));
		Assert.False(MM.Get._userManager.IsTrial());
		Assert.Equal(new[] { "start game", "help & options", "quit" }, Menus.Labels());
		// The drawn texts match the labels once the "," separators are filtered out.
		Assert.Equal(new[] { "start game", "help & options", "quit" }, Engine.GuiText.Where(t => t != ","));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ANewGameInAnEmptySlotWritesTheSlotAndLoadsTheFirstLevel()
	{
		Menus.Boot();
		Menus.Choose("start game");
		Assert.IsType<SaveSlotMenu>(Menus.Top);
		// The list shows three empty slots, followed by the delete entry.
		Assert.Equal(new[] { "slot a      new game", "slot b      new game", "slot c      new game", "delete" }, Menus.Labels());

		Menus.Choose("slot b");
		// In co-op, the difficulty choice's second button, hard, cannot be used before the unlock.
		Menus.Choose("co-op");
		Assert.False(Menus.Buttons()[1].Usable);
		Menus.Choose("normal");
		Engine.RunFrames(120);

		// Slots are numbered from zero in file names: slot b is slot1.sav and slot c is slot2.sav.
		Assert.True(File.Exists("Saves/slot1.sav"));
		Assert.True(MM.Get.InGameState());
		// Co-op signs in a second user, index 1.
		Assert.True(MM.Get._userManager.IsUserReady(1));
		Assert.Contains("[Error] Level 'Level_0_0_Landing' (-1) couldn't be loaded because it has not been added to the build settings.", Engine.Errors);
	}

	[Fact]
	public void ContinueLoadsTheGameOfAnOccupiedSlot()
	{
		Menus.Boot();
		NewGame("slot a", "co-op");
		// The restart keeps the save written in slot a, which is then continued.
		Fresh.Restart();
		Menus.PressStart();

		Menus.Choose("start game");
		// An occupied slot's label gives the area, play mode, difficulty and play time.
		Assert.Equal("slot a      The Landing , co-op , normal , 0:00:00", Menus.Labels()[0]);
		Menus.Choose("slot a");
		Engine.RunFrames(120);

		Assert.True(MM.Get.InGameState());
		Assert.Equal(GameManager.PlayMode.BOY_AND_GIRL, MM.Get._gameManager.CurrentPlayMode);
		Assert.True(MM.Get._userManager.IsUserReady(1));
		Assert.Contains("[Error] Level 'Level_0_0_Landing' (-1) couldn't be loaded because it has not been added to the build settings.", Engine.Errors);
	}

	[Fact]
	public void DeleteEmptiesASlotAfterItsConfirmation()
	{
		Menus.Boot();
		NewGame("slot c", "single player");
		Fresh.Restart();
		Menus.PressStart();

		Menus.Choose("start game");
		Menus.Choose("delete");
		// In delete mode, only occupied slots can be chosen, and here that is slot c alone.
		Assert.Equal(new[] { false, false, true }, Menus.Buttons().ConvertAll(b => b.Usable));
		Menus.Choose("slot c");
		Assert.Equal(new[] { "delete", "keep" }, Menus.Labels());
		Menus.Choose("delete");

		Assert.False(File.Exists("Saves/slot2.sav"));
		Assert.IsType<SaveSlotMenu>(Menus.Top);
		Assert.Equal("slot c      new game", Menus.Labels()[2]);
		// Once no slot is occupied, the fourth button, delete, cannot be used.
		Assert.False(Menus.Buttons()[3].Usable);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SettingsApplyAndPersistAcrossARestart()
	{
		Menus.Boot();
		Menus.Choose("help & options");
		Menus.Choose("settings");
		Menus.Choose("graphics quality");
		Menus.Choose("low");
		Menus.Choose("resolution");
		Menus.Choose("1280x720");
		Menus.Choose("display mode");
		Menus.Choose("windowed");
		Menus.Choose("music");
		Menus.Choose("30");
		Menus.Choose("sound");
		Menus.Choose("70");
		// Escape leaves settings for the help and options menu. The values are read back after a
		// restart.
		Menus.Press(KeyCode.Escape);
		Assert.IsType<MainMenu.HelpAndOptionsMenu>(Menus.Top);

		Fresh.Restart();
		Menus.PressStart();

		// "low" is quality level 0.
		Assert.Equal(0, QualitySettings.GetQualityLevel());
		Assert.Equal(1280, Screen.width);
		Assert.Equal(720, Screen.height);
		Assert.False(Screen.fullScreen);
		// The volumes are stored as fractions: 30 becomes 0.3 and 70 becomes 0.7.
		Assert.Equal(0.3f, MM.Get._audioManager.MusicVolume, 3);
		Assert.Equal(0.7f, MM.Get._audioManager.SoundVolume, 3);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ChangingTheLanguageResetsTheGameToTheTitle()
	{
		Menus.Boot();
		Menus.Choose("help & options");
		Menus.Choose("settings");
		Menus.Choose("language");
		Menus.Choose("français");
		// 300 frames are run for the reset to reach the title.
		Engine.RunFrames(300);

		Assert.Equal(SystemLanguage.French, Localize.language);
		// The language is stored under LANGUAGE as the enum's integer.
		Assert.Equal((int)SystemLanguage.French, PlayerPrefs.GetInt("LANGUAGE"));
		Assert.IsType<MainMenu.SplashMenu>(Menus.Top);
		Assert.False(MM.Get._userManager.IsUserReady(0));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AReboundKeyIsStoredAndRestoredAfterARestart()
	{
		Menus.Boot();
		Menus.Choose("help & options");
		Menus.Choose("controls, player 2");
		Assert.Contains("controls, player 2", Menus.Texts());
		Menus.Choose("jump");
		// The next key pressed after choosing jump becomes its binding.
		Menus.Press(KeyCode.Q);
		// Player indices are zero-based, so "controls, player 2" edits index 1.
		Assert.Equal("Q", Mapping(1, InputLayout.InputEvent.JUMP));
		Assert.Contains("Q", Engine.GuiText);
		Menus.Press(KeyCode.Escape);

		Fresh.Restart();
		Menus.PressStart();

		Assert.Equal("Q", Mapping(1, InputLayout.InputEvent.JUMP));
		Assert.Equal("Z", Mapping(0, InputLayout.InputEvent.JUMP));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ControlsSwapAKeyHeldByTheOtherPlayerAndResetToEitherDefaults()
	{
		Menus.Boot();
		Menus.Choose("help & options");
		Menus.Choose("controls, player 1");
		Menus.Choose("jump");
		// Keypad7 is held by the other player, so "ok" confirms a swap: player one takes it and
		// player two gets player one's former Z.
		Menus.Press(KeyCode.Keypad7);
		Menus.Choose("ok");
		Assert.Equal("Keypad7", Mapping(0, InputLayout.InputEvent.JUMP));
		Assert.Equal("Z", Mapping(1, InputLayout.InputEvent.JUMP));

		// Controller defaults apply at once, while keyboard defaults ask for a confirmation first.
		Menus.Choose("controller defaults");
		Assert.Equal("J1B0", Mapping(0, InputLayout.InputEvent.JUMP));
		Assert.Equal("+J1A1", Mapping(0, InputLayout.InputEvent.RIGHT));

		Menus.Choose("keyboard defaults");
		Assert.IsType<SimpleConfirmationMenu>(Menus.Top);
		Menus.Choose("ok");
		Assert.Equal("Z", Mapping(0, InputLayout.InputEvent.JUMP));
		Assert.Equal("RightArrow", Mapping(0, InputLayout.InputEvent.RIGHT));
		// Resetting player one to Z swaps again, giving player two the J1B0 that player one held.
		Assert.Equal("J1B0", Mapping(1, InputLayout.InputEvent.JUMP));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void HowToPlayPagesThroughItsFivePagesAndCancelLeavesIt()
	{
		Menus.Boot();
		Menus.Choose("help & options");
		Menus.Choose("how to play");
		// The first page is found by a text that starts with "Move".
		string first = Menus.Texts().Find(t => t.StartsWith("Move"));
		// Four presses of "next" reach the fifth and last page, where "next" (button index 1) can
		// no longer be used.
		for (int i = 0; i < 4; ++i) Menus.Choose("next");

		Assert.DoesNotContain(first, Menus.Texts());
		Assert.False(Menus.Buttons()[1].Usable);
		Menus.Press(KeyCode.Escape);
		Assert.IsType<MainMenu.HelpAndOptionsMenu>(Menus.Top);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void CreditsShowTheNameCardsThenTheRollingCredits()
	{
		Menus.Boot();
		Menus.Choose("help & options");
		Menus.Choose("credits");
		Assert.Equal(new[] { "Design", "The design team" }, Menus.Texts());
		// After four Returns through the name cards, the rolling credits come up.
		Menus.Press(KeyCode.Return);
		Assert.Equal(new[] { "Programming", "The programming team" }, Menus.Texts());
		Menus.Press(KeyCode.Return);
		Menus.Press(KeyCode.Return);
		Menus.Press(KeyCode.Return);

		Assert.IsType<RollingCreditsMenu>(Menus.Top);
		Assert.Equal("Thank you for playing", Menus.Texts()[0]);
		Menus.Press(KeyCode.Escape);
		Assert.IsType<MainMenu.HelpAndOptionsMenu>(Menus.Top);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void QuitEndsTheProgramAfterItsConfirmation()
	{
		Menus.Boot();
		Menus.Choose("quit");
		// Quitting asks for a yes or no confirmation.
		Assert.Equal(new[] { "yes", "no" }, Menus.Labels());
		Menus.Choose("yes");

		Assert.True(Engine.HasQuit);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void QuitInATrialShowsTheUpsellWhoseQuitEndsTheProgram()
	{
		Fresh.Host();
		EditorInterface.Get._forceDemo = true;
		// In a trial, confirming quit shows the upsell first. Only the upsell's own "quit" ends
		// the program.
		Menus.PressStart();
		Menus.Choose("quit");
		Menus.Choose("yes");
		Room.RunUntil(() => Engine.GuiText.Contains("return"), 900);
		// The menu takes input once it has faded in, over a second.
		Engine.RunFrames(Menus.FadeFrames);
		Menus.Choose("quit");

		Assert.True(Engine.HasQuit);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void CancelOnTheMainMenuGoesBackToTheTitleScreen()
	{
		Menus.Boot();
		// Escape on the main menu asks for a confirmation, and the title is shown 60 frames after
		// it.
		Menus.Press(KeyCode.Escape);
		Menus.Choose("yes");
		Engine.RunFrames(60);

		Assert.IsType<MainMenu.SplashMenu>(Menus.Top);
		// Going back to the title signs the user out, and Return signs them in again.
		Assert.False(MM.Get._userManager.IsUserReady(0));
		Menus.Press(KeyCode.Return);
		Assert.IsType<MainMenu>(Menus.Top);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ATrialForcedByTheConfigStartsWithoutSaveSlots()
	{
		Fresh.Host();
		EditorInterface.Get._forceDemo = true;
		Menus.PressStart();

		Assert.True(MM.Get._userManager.IsTrial());
		Menus.Choose("start game");
		// The popup is matched by its type name. It sits above the main menu on the stack.
		Assert.Equal("GameTypePopup", Menus.Top.GetType().Name);
		Assert.IsType<MainMenu>(Menus.Stack[1]);
		Menus.Choose("single player");
		// In a trial, hard (button index 1) cannot be used.
		Assert.False(Menus.Buttons()[1].Usable);
		Menus.Choose("normal");
		Engine.RunFrames(120);

		Assert.True(MM.Get.InGameState());
		Assert.Empty(Directory.GetFiles("Saves"));
		Assert.Contains("[Error] Level '01_Demo_Cave_01' (-1) couldn't be loaded because it has not been added to the build settings.", Engine.Errors);
	}

	[Fact]
	public void TheDebugFlagsAddTheChallengeRoomsThatStartAChallengeGameInTheChosenRoom()
	{
		Fresh.Host();
		EditorInterface.Get._showDebug = true;
		Menus.PressStart();
		// The debug flag adds "(debug)" first and "challenge rooms" after "start game".
		Assert.Equal(new[] { "(debug)", "start game", "challenge rooms", "help & options", "quit" }, Menus.Labels());

		Menus.Choose("challenge rooms");
		Menus.Choose("04");
		// A challenge room is chosen by area, then by room name.
		Menus.Choose("04_07");
		Engine.RunFrames(120);

		Assert.True(MM.Get.InGameState());
		Assert.Equal(GameManager.Difficulty.Challenge, MM.Get._gameManager.CurrentDifficulty);
		Assert.Empty(Directory.GetFiles("Saves"));
		Assert.Contains("[Error] Level '04_07' (-1) couldn't be loaded because it has not been added to the build settings.", Engine.Errors);
	}

	[Fact]
	public void TheDebugMenuTurnsTheLevelCarouselOn()
	{
		Fresh.Host();
		EditorInterface.Get._showDebug = true;
		Menus.PressStart();

		Menus.Choose("(debug)");
		Assert.IsType<DebugMenu>(Menus.Top);
		Assert.Equal(new[] { "level carousel on", "manager sizes", "dump objects" }, Menus.Labels());
		// The label must also be drawn on screen, not only listed.
		Assert.True(StoryHelpers.Drawn("level carousel on"));
		Menus.Choose("level carousel on");

		Assert.True(MM.Get._debugManager.LevelCarousel);
		// Choosing the entry turns the carousel on and returns to the main menu.
		Assert.IsType<MainMenu>(Menus.Top);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Starts a game on Normal in the empty slot.</summary>
	static void NewGame(string slot, string mode)
	{
		// Each step picks a label on the next menu: the slot, then the play mode, then normal.
		Menus.Choose("start game");
		Menus.Choose(slot);
		Menus.Choose(mode);
		Menus.Choose("normal");
	}

	static string Mapping(int player, InputLayout.InputEvent e)
	{
		// Returns a player's binding for an event as text, such as "Z", "Keypad7" or "J1B0". The
		// player index is zero-based.
		return MM.Get._controllerManager.GetCustomController(player).GetMapping(e).ToString();
	}
}
