using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// The start of a game on Steam: the Steam plug-in stand-in on a folder of the test's own (or an earlier test's), and
/// offline again after the test; and the steps of the Steam jobs through the menus.
/// </summary>
public static class SteamHelpers
{
	// The stand-in reads its folder with getenv: .NET's Environment.SetEnvironmentVariable does not reach it.
	[DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
	[DllImport("libc")] static extern int unsetenv(string name);

	/// <summary>
	/// A fresh start whose game runs on Steam (MM starts Steam as the game's first scene loads), on a new folder or on
	/// an earlier test's, as the named user; returns the folder. Offline after the test.
	/// </summary>
	public static string Start(string steamDir = null, string user = "Player")
	{
		string work = Fresh.Start();
		// An earlier session's Steam object, let go by the fresh start, shuts the stand-in down in its finalizer: let it
		// run now, while IsSteam is off.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		string dir = steamDir ?? Path.Combine(work, "steam");
		setenv("PIDSTEAM_DIR", dir, 1);
		setenv("PIDSTEAM_USER", user, 1);
		return dir;
	}

	/// <summary>A fresh start on Steam through the host's scenes, on a new folder or on an earlier test's, as the named
	/// user; returns the folder.</summary>
	public static string Host(string steamDir = null, string user = "Player")
	{
		string dir = Start(steamDir, user);
		Scenes.Register();
		Engine.Start();
		return dir;
	}

	/// <summary>After a test: later tests run offline, and a Steam session of this one is let go (and finalized) now,
	/// while IsSteam is off, so that it does not shut down a later test's session.</summary>
	public static void Offline()
	{
		unsetenv("PIDSTEAM_DIR");
		if (!Platform.IsSteam) return;
		Fresh.Start();
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}

	/// <summary>Passes the splash screens and presses start once the title takes it: the main menu is shown.</summary>
	public static void ToMainMenu()
	{
		Engine.RunFrames(240);
		for (int i = 0; i < 20 && !(Menus.Top is MainMenu); ++i) Press(KeyCode.Return, 30);
		Engine.RunFrames(60);
	}

	/// <summary>The statistics of a finished game as GameManager keeps them: every statistic, these two set.</summary>
	public static Dictionary<GameManager.Statistic, float> Statistics(float playTime, int timesDied)
	{
		Dictionary<GameManager.Statistic, float> stats = new Dictionary<GameManager.Statistic, float>();
		foreach (GameManager.Statistic s in Enum.GetValues(typeof(GameManager.Statistic))) stats[s] = 0;
		stats[GameManager.Statistic.PLAY_TIME] = playTime;
		stats[GameManager.Statistic.TIMES_DIED] = timesDied;
		return stats;
	}

	/// <summary>Each text was drawn in the last frame.</summary>
	public static void AssertDrawn(params string[] texts)
	{
		foreach (string text in texts) Xunit.Assert.Contains(text, Engine.GuiText);
	}

	public static void Press(KeyCode key, int frames)
	{
		Engine.Press(key);
		Engine.RunFrames(frames);
	}
}
