using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine and MM are static: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh start for a test: a new engine, the game's static state as the program starts it, and a folder of the
/// test's own as the working folder (saves, preferences).
/// </summary>
public static class Fresh
{
	static List<KeyValuePair<FieldInfo, object>> _statics;

	public static string Start()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Directory.SetCurrentDirectory(dir);
		PlayerPrefs.FilePath = Path.Combine(dir, "PlayerPrefs.txt");
		Reset();
		return dir;
	}

	/// <summary>The program started again through the host's scenes, in the same working folder: what the last run
	/// wrote to disk (saves, preferences) is all that is kept.</summary>
	public static void Restart()
	{
		Reset();
		Scenes.Register();
		Engine.Start();
	}

	static void Reset()
	{
		if (_statics == null) _statics = Snapshot();
		Engine.Reset();
		foreach (KeyValuePair<FieldInfo, object> s in _statics) s.Key.SetValue(null, s.Value);
		PlayerPrefs.Reload();
	}

	/// <summary>A fresh start through the host's scenes: the main menu scene is loaded, no frame has run.</summary>
	public static string Host()
	{
		string dir = Start();
		Scenes.Register();
		Engine.Start();
		return dir;
	}

	/// <summary>The static fields of the game's classes, as their static constructors leave them.</summary>
	static List<KeyValuePair<FieldInfo, object>> Snapshot()
	{
		List<KeyValuePair<FieldInfo, object>> list = new List<KeyValuePair<FieldInfo, object>>();
		foreach (Type t in typeof(MM).Assembly.GetTypes())
		{
			if (t.IsGenericTypeDefinition) continue;
			RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsLiteral && !f.IsInitOnly) list.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
		}
		return list;
	}
}
