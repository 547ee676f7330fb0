using UnityEngine;

/// <summary>
/// The two scenes that the game's code names, with the objects that the code requires of them. Gameplay level
/// scenes are engine content and are not written: loading one ends in the engine's error.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene(LevelManager.MainMenu, BuildMainMenu);
		Engine.RegisterScene(LevelManager.EmptyLevel, BuildEmpty);
	}

	/// <summary>The root object named after the level, with its LevelRoot and the menu driver with its splash and title art.</summary>
	static void BuildMainMenu()
	{
		GameObject root = new GameObject(LevelManager.MainMenu);
		root.AddComponent<LevelRoot>();
		MainMenuLevelScript script = root.AddComponent<MainMenuLevelScript>();
		script._startupSplash = new Texture2D[] { Placeholder("Splash") };
		script._pidTitleSplash = Placeholder("Title");
		// The art of the upsell that quit opens in a trial, on an object of its own; its music times its pictures by
		// its samples (to 3.3 s).
		UpsellMenuResources upsell = new GameObject("UpsellMenuResources").AddComponent<UpsellMenuResources>();
		upsell._popUpImages = new Texture2D[16];
		upsell._advertisementImages = new Texture2D[4];
		for (int i = 0; i < 16; i++) upsell._popUpImages[i] = Placeholder("Upsell" + i);
		for (int i = 0; i < 4; i++) upsell._advertisementImages[i] = Placeholder("Advertisement" + i);
		upsell._appearClip = AudioClip.Create("upsell_appear", 441000, 1, 44100, false, false);
		upsell._appearClipLoop = AudioClip.Create("upsell_loop", 441000, 1, 44100, false, false);
	}

	/// <summary>The scene between two levels: its LevelLoader loads the level that LevelManager asked for.</summary>
	static void BuildEmpty()
	{
		new GameObject("LevelLoader").AddComponent<LevelLoader>();
	}

	static Texture2D Placeholder(string name)
	{
		Texture2D texture = new Texture2D(1280, 720);
		texture.name = name;
		return texture;
	}
}
