using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Walks the menus as a player does: keys pressed for a frame, frames run for the menus to fade, and the menu on
/// top of MenuManager's stack read back with the buttons it offers.
/// </summary>
public static class Menus
{
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	/// <summary>Frames for a menu to fade out and the next to fade in (FadeMenuBase: 0.333 s each way).</summary>
	public const int FadeFrames = 60;

	/// <summary>Boots through the host's scenes and walks to the main menu.</summary>
	public static void Boot()
	{
		Fresh.Host();
		PressStart();
	}

	/// <summary>From the boot: waits out the splash, presses start and opens the main menu.</summary>
	public static void PressStart()
	{
		Engine.RunFrames(300);
		Assert.IsType<MainMenu.SplashMenu>(Top);
		Press(KeyCode.Return);
		Assert.IsType<MainMenu>(Top);
	}

	/// <summary>Presses the keys for one frame, then lets the menus fade.</summary>
	public static void Press(params KeyCode[] keys)
	{
		Engine.Press(keys);
		Engine.RunFrames(FadeFrames);
	}

	/// <summary>Moves the selection of the top menu to the button whose text starts with label (arrow keys, as the
	/// layout links them), presses Return and lets the menus fade.</summary>
	public static void Choose(string label)
	{
		Select(label);
		Press(KeyCode.Return);
	}

	public static void Select(string label)
	{
		foreach (KeyCode key in new KeyCode[] { KeyCode.RightArrow, KeyCode.DownArrow })
		{
			for (int i = 0; i <= Buttons().Count; ++i)
			{
				if (Label(Selected()).StartsWith(label, StringComparison.OrdinalIgnoreCase)) return;
				PidUIMenuButton before = Selected();
				Engine.Press(key);
				Engine.RunFrames(2);
				if (Selected() == before) break;
			}
		}
		Assert.Fail("No button \"" + label + "\" in " + Top.GetType().Name + ": " + string.Join(" | ", Labels()));
	}

	/// <summary>The menus on MenuManager's stack, top first.</summary>
	public static List<MenuBase> Stack
	{
		get
		{
			List<MenuBase> menus = new List<MenuBase>();
			foreach (object entry in (IEnumerable)Assets.Field(MM.Get._menuManager, "_menuStack"))
				menus.Add((MenuBase)Assets.Field(entry, "_menu"));
			return menus;
		}
	}

	public static MenuBase Top { get { return Stack.Count > 0 ? Stack[0] : null; } }

	/// <summary>The buttons of the top menu, in the order the menu laid them out.</summary>
	public static List<PidUIMenuButton> Buttons()
	{
		List<PidUIMenuButton> buttons = new List<PidUIMenuButton>();
		if (Top != null) Walk(Assets.Field(Top, "_elements"), buttons, new HashSet<object>());
		return buttons;
	}

	public static List<string> Labels()
	{
		return Buttons().ConvertAll(Label);
	}

	public static PidUIMenuButton Selected()
	{
		return Buttons().Find(b => b.Selected);
	}

	/// <summary>Every text of the top menu (titles, captions and button texts), in layout order.</summary>
	public static List<string> Texts()
	{
		List<PidUITextElement> texts = new List<PidUITextElement>();
		if (Top != null) Walk(Assets.Field(Top, "_elements"), texts, new HashSet<object>());
		return texts.ConvertAll(t => t.Text);
	}

	/// <summary>The text a button shows (every text element in it, joined by spaces).</summary>
	public static string Label(PidUIMenuButton button)
	{
		if (button == null) return string.Empty;
		List<PidUITextElement> texts = new List<PidUITextElement>();
		Walk(button.SubElement, texts, new HashSet<object>());
		return string.Join(" ", texts.ConvertAll(t => t.Text)).Trim();
	}

	/// <summary>Every T in a menu's element tree (arrangers, selections, their element lists), not inside a T.</summary>
	static void Walk<T>(object o, List<T> found, HashSet<object> seen) where T : class
	{
		if (o == null || o is string || o.GetType().IsPrimitive || o.GetType().IsEnum || o.GetType().Namespace == "UnityEngine") return;
		if (!o.GetType().IsValueType && !seen.Add(o)) return;
		if (o is T) { found.Add((T)o); return; }
		if (o is IEnumerable)
		{
			foreach (object item in (IEnumerable)o) Walk(item, found, seen);
			return;
		}
		if (!(o is PidUIElement) && !o.GetType().IsValueType) return;
		for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Fields))
				if (f.Name != "_speratorTemplate" && f.Name != "_updatables" && !typeof(Delegate).IsAssignableFrom(f.FieldType)
					&& !(o is PidUIMenuButton && f.FieldType == typeof(PidUIMenuButton)))
					Walk(f.GetValue(o), found, seen);
	}
}
