/*
 * Checks three core services: JSON decoding into the fields of an EditorInterface asset, JSON path
 * lookup with its number typing, and menu text lookup that falls back to English; tests touching
 * the game's static state first call Fresh.Start.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using Xunit;

public class CoreTests
{
	[Fact]
	public void EditorFlagsDecodeIntoTheFieldsTheGameReads()
	{
		// Resets the static state, so the language starts at its default.
		Fresh.Start();
		EditorInterface flags = ScriptableObject.CreateInstance<EditorInterface>();
		byte[] config = Encoding.UTF8.GetBytes("{ \"_showDebug\": true, \"_backpackMode\": 2, \"_startGameLevelName\": \"01_01\", \"_backpackCustomItems\": { \"Bomb\": \"5\" }, \"_builtRelease\": true }");

		JSON.DecodeObject(config, flags);

		Assert.True(flags._showDebug);
		// The number 2 decodes to the CUSTOM member of the enum.
		Assert.Equal(EditorInterface.BackpackMode.CUSTOM, flags._backpackMode);
		Assert.Equal("01_01", flags._startGameLevelName);
		Assert.Equal("5", flags._backpackCustomItems["Bomb"]);
		Assert.False(flags._builtRelease);
		Assert.True(flags._useBlur);
	}

	[Fact]
	public void JsonPathsAndNumbersComeBackAsTheCallersAskForThem()
	{
		Hashtable table = JSON.Decode("{ \"CommonNPC\": { \"Butler\": { \"MainText\": \"hi\" } }, \"AGE\": 12, \"list\": [1, \"a\", false, null] }");

		Assert.Equal("hi", ((Hashtable)JSON.Find(table, "CommonNPC/Butler"))["MainText"]);
		Assert.Null(JSON.Find(table, "CommonNPC/Nobody"));
		// A JSON number is stored as a double (12.0), and Find<int> converts it to the type asked
		// for.
		Assert.Equal(12, JSON.Find<int>(table, "AGE"));
		Assert.Equal(12.0, (double)table["AGE"]);
		// Array items keep their decoded types, and null stays null.
		Assert.Equal(new object[] { 1.0, "a", false, null }, ((ArrayList)table["list"]).ToArray());
		Assert.Null(JSON.Find<string>(null, "app_ver"));
	}

	[Fact]
	public void TextComesFromItsTableAndFallsBackToEnglish()
	{
		Fresh.Start();
		Assert.Equal("Quit", Localize.Get("item_quit", Localize.Type.Menu));

		Localize.language = SystemLanguage.French;
		Assert.Equal("Quit", Localize.Get("item_quit", Localize.Type.Menu));
		// A key missing from the table comes back unchanged.
		Assert.Equal("no_such_key", Localize.Get("no_such_key", Localize.Type.Menu));
		Assert.Equal("Error: offline", Localize.Get("Error: offline"));
	}
}
