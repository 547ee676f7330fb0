using System;
using System.Collections;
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
	class Saved
	{
		public FieldInfo _field;
		public object _value;
		public object[] _contents;
	}

	static List<Saved> _statics;

	public static string Start()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Directory.SetCurrentDirectory(dir);
		PlayerPrefs.FilePath = Path.Combine(dir, "PlayerPrefs.txt");
		Reset();
		return dir;
	}

	/// <summary>A fresh start through the host's scenes: the main menu scene is loaded, no frame has run.</summary>
	public static string Host()
	{
		string dir = Start();
		Scenes.Register();
		Engine.Start();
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
		foreach (Saved s in _statics) Restore(s);
		PlayerPrefs.Reload();
	}

	/// <summary>The static fields of the game's classes, as their static constructors leave them; a collection
	/// keeps its object and gets its first contents back.</summary>
	static List<Saved> Snapshot()
	{
		List<Saved> list = new List<Saved>();
		foreach (Type t in typeof(MM).Assembly.GetTypes())
		{
			if (t.IsGenericTypeDefinition) continue;
			RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsLiteral) continue;
				object value = f.GetValue(null);
				bool collection = value is ICollection && !(value is Array) || value != null && value.GetType().GetMethod("Clear") != null && value is IEnumerable && !(value is string);
				if (f.IsInitOnly && !collection) continue;
				Saved saved = new Saved();
				saved._field = f;
				saved._value = value;
				if (collection)
				{
					List<object> contents = new List<object>();
					foreach (object item in (IEnumerable)value) contents.Add(item);
					saved._contents = contents.ToArray();
				}
				list.Add(saved);
			}
		}
		return list;
	}

	static void Restore(Saved s)
	{
		if (!s._field.IsInitOnly) s._field.SetValue(null, s._value);
		if (s._contents == null) return;
		s._value.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(s._value, null);
		foreach (object item in s._contents)
		{
			if (item is DictionaryEntry) ((IDictionary)s._value).Add(((DictionaryEntry)item).Key, ((DictionaryEntry)item).Value);
			else if (item != null && item.GetType().IsGenericType && item.GetType().GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
				s._value.GetType().GetMethod("Add", item.GetType().GetGenericArguments()).Invoke(s._value, new object[] { item.GetType().GetProperty("Key").GetValue(item), item.GetType().GetProperty("Value").GetValue(item) });
			else s._value.GetType().GetMethod("Add", new Type[] { item == null ? typeof(object) : item.GetType() })?.Invoke(s._value, new object[] { item });
		}
	}
}
