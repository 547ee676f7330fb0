using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts the game as the engine player does: loads the first scene and runs frames. Each line of standard input
/// either presses the named keys for one frame (e.g. "Return", "DownArrow Z") or runs frames ("wait 60"); after
/// each line the line and the text that the game drew are printed. The end of input quits the game.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		Engine.Start();
		Engine.RunFrames(2);
		Print(string.Empty);
		string line;
		while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.StartsWith("wait"))
			{
				int frames;
				Engine.RunFrames(int.TryParse(line.Substring(4).Trim(), out frames) ? frames : 1);
			}
			else
			{
				List<KeyCode> keys = new List<KeyCode>();
				foreach (string name in line.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					KeyCode key;
					if (Enum.TryParse(name, true, out key)) keys.Add(key);
					else Console.Error.WriteLine("Unknown key: " + name);
				}
				Engine.Press(keys.ToArray());
				Engine.RunFrame();
			}
			Print(line);
		}
		if (!Engine.HasQuit)
		{
			Application.Quit();
			Engine.RunFrame();
		}
		return 0;
	}

	static void Print(string line)
	{
		Console.WriteLine("> " + line);
		for (int i = 0; i < Engine.GuiText.Count; ++i)
		{
			string text = Engine.GuiText[i];
			// The menus draw the button that has the selection in the selected colour.
			if (text.Trim().Length > 0) Console.WriteLine((Engine.GuiTextColors[i].Equals(PidGUI.SelectedColor) ? "* " : "") + text);
		}
	}
}
