using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The debug page of the main menu, there when EditorInterface._showDebug is set: it turns the level carousel on or
/// off and logs the managers' sizes or the live objects.
/// </summary>
public class DebugMenu : MainMenuBase
{
	private const string LoremText = "lorem ipsum dolor sit amet consectetur adipiscing elit sed do eiusmod tempor incididunt ut labore et dolore magna aliqua ";

	protected override void Start()
	{
		PidUIHorizontalSelection h = RegisterElement(CreateDefaultHorizontalMenu());
		h.AddButton(MM.Get._debugManager.LevelCarousel ? "level carousel off" : "level carousel on", OnLevelCarousel);
		h.AddButton("manager sizes", OnManagerSizes);
		h.AddButton("dump objects", OnDumpObjects);
	}

	/// <summary>
	/// Placeholder text of the length, to lay out pages before their real text is known.
	/// </summary>
	public static string LoreIpsum(int length)
	{
		string text = string.Empty;
		while (text.Length < length)
		{
			text += LoremText;
		}
		return text.Substring(0, length);
	}

	/// <summary>
	/// Logs every live object, by type and name, to compare what survives a level load.
	/// </summary>
	public static void DumpObjectList()
	{
		List<string> lines = new List<string>();
		foreach (Object o in Resources.FindObjectsOfTypeAll(typeof(Object)))
		{
			lines.Add(o.GetType().Name + ": " + o.name);
		}
		lines.Sort();
		Debug.Log("OBJECT LIST (" + lines.Count + "):\n" + string.Join("\n", lines.ToArray()));
	}

	/// <summary>
	/// The carousel only runs in a level with no menu open, so the menu closes.
	/// </summary>
	private void OnLevelCarousel(PidUIMenuButton button, Controller c)
	{
		MM.Get._debugManager.LevelCarousel = !MM.Get._debugManager.LevelCarousel;
		FadeToMenu((MenuBase)null);
	}

	private void OnManagerSizes(PidUIMenuButton button, Controller c)
	{
		MM.Get.PrintManagerSizes();
	}

	private void OnDumpObjects(PidUIMenuButton button, Controller c)
	{
		DumpObjectList();
	}
}
