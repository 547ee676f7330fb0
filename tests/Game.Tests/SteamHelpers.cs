using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// The Steam jobs' start: the Steam plug-in stand-in on a folder of the test's own, and a look at the menus the game
/// keeps on its stack.
/// </summary>
public static class SteamHelpers
{
	// The stand-in reads its folder with getenv: .NET's Environment.SetEnvironmentVariable does not reach it.
	[DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
	[DllImport("libc")] static extern int unsetenv(string name);

	/// <summary>A fresh start through the host's scenes on Steam, on a new folder or on an earlier test's; returns the folder.</summary>
	public static string Host(string steamDir = null)
	{
		string work = Fresh.Start();
		// An earlier session's Steam object, let go by the fresh start, shuts the stand-in down in its finalizer: let it
		// run now, while IsSteam is off.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		string dir = steamDir ?? Path.Combine(work, "steam");
		// The scene's LevelRoot starts MM, and with it Steam, as the scene loads.
		setenv("PIDSTEAM_DIR", dir, 1);
		Scenes.Register();
		Engine.Start();
		return dir;
	}

	/// <summary>Later tests run offline.</summary>
	public static void Offline()
	{
		unsetenv("PIDSTEAM_DIR");
	}

	/// <summary>The menu on top of the MenuManager's stack.</summary>
	public static MenuBase Top
	{
		get
		{
			foreach (object entry in (IEnumerable)Field(MM.Get._menuManager, "_menuStack")) return (MenuBase)Field(entry, "_menu");
			return null;
		}
	}

	public static object Field(object o, string name)
	{
		for (Type t = o.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) return f.GetValue(o);
		}
		throw new MissingFieldException(o.GetType().Name, name);
	}

	/// <summary>Passes the splash screens and presses start once the title takes it: the main menu is shown.</summary>
	public static void ToMainMenu()
	{
		Engine.RunFrames(240);
		for (int i = 0; i < 20 && !(Top is MainMenu); ++i) Press(KeyCode.Return, 30);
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
