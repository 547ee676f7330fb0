using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Input, rumble and menu sound jobs: the keyboard controllers of both players and their bindings, menu navigation
/// with auto-repeat, the rumble bookkeeping of the controller manager, and the menu sounds with the menu ambience.
/// </summary>
public class InputTests
{
	static ControllerManager Controllers { get { return MM.Get._controllerManager; } }

	[Fact]
	public void EachPlayersKeysReachItsControllerAndARebindingTakesEffect()
	{
		TwoPlayerGame();
		VirtualController p1 = MM.Get._userManager.GetUserController(0);
		VirtualController p2 = MM.Get._userManager.GetUserController(1);

		// Player 1 plays on the main keys, player 2 on the numeric keypad.
		Engine.Press(KeyCode.Z);
		Engine.RunFrame();
		Assert.True(p1.GetButtonDown(InputLayout.Button.JUMP));
		Assert.True(p1.GetButtonDown(InputLayout.Button.OK));
		Assert.False(p2.GetButton(InputLayout.Button.JUMP));

		Engine.Press(KeyCode.Keypad7, KeyCode.Keypad1, KeyCode.S);
		Engine.RunFrame();
		Assert.True(p2.GetButtonDown(InputLayout.Button.JUMP));
		Assert.Equal(-1f, p2.GetAxis(InputLayout.Axis.HORIZONTAL));
		Assert.True(p1.GetButtonDown(InputLayout.Button.SOUVENIRS));
		Assert.False(p1.GetButton(InputLayout.Button.JUMP));

		// While a menu is open (here the loading screen), the keys of the menu controller drive the menu, not player 1.
		Engine.Press(KeyCode.LeftArrow);
		Engine.RunFrame();
		Assert.True(Controllers.GetController(0).GetButtonDown(InputLayout.Button.LEFT));
		Assert.False(p1.GetButton(InputLayout.Button.LEFT));

		// The controls menu binds the next key that the any-key scan reports.
		Controllers.OnAnyKeyPressed += Rebind;
		Engine.Press(KeyCode.Space);
		Engine.RunFrame();
		Assert.Null(Controllers.OnAnyKeyPressed);
		Engine.Press(KeyCode.Z);
		Engine.RunFrame();
		Assert.False(p1.GetButton(InputLayout.Button.JUMP));
		Engine.Press(KeyCode.Space);
		Engine.RunFrame();
		Assert.True(p1.GetButtonDown(InputLayout.Button.JUMP));
		LevelLoadFailedOnly();
	}

	static void Rebind(KeyAxisMapping key)
	{
		Controllers.OnAnyKeyPressed -= Rebind;
		Controllers.GetCustomController(0).SetMapping(InputLayout.InputEvent.JUMP, key);
	}

	[Fact]
	public void RumbleFollowsTheSourcesAndStopsWhenDisabledGoneOrPaused()
	{
		ToMainMenu();
		Rumble quiet = new Rumble(Vector2.zero), strong = new Rumble(new Vector2(0.6f, 0.2f));
		Controllers.PushControllerVibration(quiet);
		Engine.RunFrame();
		Assert.Equal(1, quiet._updates);
		Assert.True(float.IsNaN(Begin(0)));

		// The strongest source rumbles; the start is stamped once, on its first frame.
		Controllers.PushControllerVibration(strong);
		Engine.RunFrame();
		float start = Time.realtimeSinceStartup;
		Assert.Equal(start, Begin(0));
		Assert.True(float.IsNaN(Stop(0)));
		Engine.RunFrames(10);
		Assert.Equal(start, Begin(0));
		// Player 2 has not joined: no rumble for it.
		Assert.True(float.IsNaN(Begin(1)));

		Controllers.SetVibrationEnabled(0, false);
		Engine.RunFrame();
		Assert.Equal(Time.realtimeSinceStartup, Stop(0));
		Assert.True(float.IsNaN(Begin(0)));
		Controllers.SetVibrationEnabled(0, true);
		Engine.RunFrame();
		Assert.Equal(Time.realtimeSinceStartup, Begin(0));

		Controllers.PopControllerVibration(strong);
		Engine.RunFrame();
		Assert.Equal(Time.realtimeSinceStartup, Stop(0));
		Controllers.PushControllerVibration(strong);
		Engine.RunFrame();
		Assert.Equal(Time.realtimeSinceStartup, Begin(0));

		// A new game starts paused while its first level loads: the rumble stops.
		bool entered = false;
		MM.Get.EnterGameState(new StateMetaData(), null, () => entered = true);
		RunUntil(() => entered);
		Engine.RunFrames(10);
		Assert.True(MM.Get._gameManager.IsPaused());
		Assert.True(float.IsNaN(Begin(0)));
		Assert.False(float.IsNaN(Stop(0)));
		LevelLoadFailedOnly();
	}

	[Fact]
	public void HoldingADirectionInAMenuMovesOnceThenRepeats()
	{
		ToMainMenu();
		// Each move of the selection sounds once; the main menu's three items wrap around.
		HashSet<AudioObject> moves = new HashSet<AudioObject>();
		List<int> counts = new List<int>();
		Engine.Hold(KeyCode.RightArrow, true);
		for (int frame = 1; frame <= 52; ++frame)
		{
			Engine.RunFrame();
			moves.UnionWith(Assets.Playing("flick_GUI"));
			if (frame == 20 || frame == 30 || frame == 40 || frame == 52) counts.Add(moves.Count);
		}
		// One move at once, the first repeat after 0.35 s, then one every 0.2 s.
		Assert.Equal(new[] { 1, 2, 3, 4 }, counts);

		Engine.Hold(KeyCode.RightArrow, false);
		for (int frame = 0; frame < 40; ++frame)
		{
			Engine.RunFrame();
			moves.UnionWith(Assets.Playing("flick_GUI"));
		}
		Assert.Equal(4, moves.Count);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AMenuOpensWithItsSoundAndTheAmbienceThatStopsWhenTheLastMenuCloses()
	{
		Fresh.Host();
		Engine.RunFrames(2);
		// The startup splash is a silent menu: the menu ambience loops under it.
		AudioObject splashAmbience = Assert.Single(Assets.Playing("gui_AMB"));
		Assert.True(splashAmbience._source.loop);
		Assert.Empty(Assets.Playing("menu_open_GUI"));

		// The splash closes, the last menu: its ambience fades out. The title menu opens with its sound and an
		// ambience of its own.
		RunUntil(() => Assets.Playing("menu_open_GUI").Count > 0);
		Engine.RunFrames(60);
		AudioObject titleAmbience = Assert.Single(Assets.Playing("gui_AMB"));
		Assert.NotSame(splashAmbience, titleAmbience);
		Assert.Equal(0f, splashAmbience.InterpolationValue);
		Assert.Equal(1f, titleAmbience.InterpolationValue);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>A rumble source as CameraEffectShake is one: a plain object with a value for each player.</summary>
	class Rumble : IControllerVibration
	{
		public int _updates;
		Vector2 _value;

		public Rumble(Vector2 value) { _value = value; }
		public void Update(float dt) { ++_updates; }
		public Vector2 GetVibration(int player) { return _value; }
	}

	static float Begin(int player) { return Times("_lastVibrateBegin")[player]; }
	static float Stop(int player) { return Times("_lastVibrateStop")[player]; }

	/// <summary>The start and stop times that the controller manager records for each player (it has no hardware to drive).</summary>
	static float[] Times(string field)
	{
		return (float[])Assets.Field(Controllers, field);
	}

	/// <summary>
	/// A scene with the master manager object, in a two-player game, with both users logged in on their keyboard
	/// controllers as the splash and save slot menus log them in. The front-end menu is closed, as a new game closes
	/// it; the game stays behind the loading screen of its first level, which no scene here provides.
	/// </summary>
	static void TwoPlayerGame()
	{
		Fresh.Start();
		Engine.RegisterScene("InputTest", () => new GameObject("MasterManagerObject").AddComponent<MasterManagerObjectScript>());
		Engine.Start();
		Engine.RunFrame();
		StateMetaData meta = new StateMetaData();
		meta._playMode = GameManager.PlayMode.BOY_AND_GIRL;
		bool entered = false;
		MM.Get.EnterGameState(meta, null, () => entered = true);
		RunUntil(() => entered);
		MM.Get._menuManager.PopAll();
		MM.Get._userManager.LogInUser(0, Controllers.GetCustomController(0), null);
		MM.Get._userManager.LogInUser(1, Controllers.GetCustomController(1), null);
		RunUntil(() => MM.Get._userManager.IsUserReady(0) && MM.Get._userManager.IsUserReady(1));
	}

	/// <summary>Only the load of the game's first level, which no scene here provides, may have failed.</summary>
	static void LevelLoadFailedOnly()
	{
		Assert.All(Engine.Errors, e => Assert.Contains("couldn't be loaded", e));
	}

	/// <summary>
	/// Boots through the host's scenes to the main menu: past the startup splash to the title, where Return logs
	/// user 0 in on player 1's keyboard controller.
	/// </summary>
	static void ToMainMenu()
	{
		Fresh.Host();
		Engine.RunFrame();
		RunUntil(() => Drawn("to start"));
		Engine.RunFrames(120);
		Engine.Press(KeyCode.Return);
		RunUntil(() => Drawn("start game"));
		Engine.RunFrames(60);
		Assert.True(MM.Get._userManager.IsUserReady(0));
	}

	static bool Drawn(string text)
	{
		foreach (string t in Engine.GuiText)
			if (t.Contains(text)) return true;
		return false;
	}

	static void RunUntil(Func<bool> done)
	{
		for (int i = 0; i < 600 && !done(); ++i) Engine.RunFrame();
		Assert.True(done());
	}
}
