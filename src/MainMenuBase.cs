/*
 * Base for main-menu screens. It records at construction whether a game was in progress, then uses
 * that to close itself when the game ends and to return to the main-menu level on Close. It also
 * builds default text elements and horizontal menus with a shared style and localized lowercase
 * strings. Navigation keeps a back link: moving to another MainMenuBase sets that menu's Previous,
 * and cancelling fades back to Previous or closes.
 */
using UnityEngine;

public abstract class MainMenuBase : FadingMenu<BlendFader>
{
	public const float MainMenuBackgroundFadeSpeedFactor = 10;
	
	public MainMenuBase Previous { get; set; }
	
	protected bool _inGame;
	
	protected MainMenuBase()
	{
		// Captured once here. Later checks compare it with the live game state to detect that the
		// game ended while this menu was open.
		_inGame = MM.Get.InGameState();
		BackgroundColor = new Color(PidGUI.BackgroundColor.r, PidGUI.BackgroundColor.g, PidGUI.BackgroundColor.b, 1);
	}
	
	public override bool PlayAmbiance 
	{
		get { return true; }
	}
	
	public static string GetString(string s)
	{
		return GetString(s, Localize.Type.Menu);
	}
	public static string GetString(string s, Localize.Type t)
	{
		string str = Localize.Get(s, t);
		// Every localized string shown by these menus is lowercased.
		return str.ToLowerInvariant();
	}

	public static PidUIHorizontalSelection DefaultHorizontalMenu(float size)
	{
		return new PidUIHorizontalSelection(
			Vector2.zero,
			new Vector2(PidGUI.SlimUIArea.width, PidGUI.SlimUIArea.height),
			new Vector2(30, 0),
			Vector2.one*size,
			true, new PidUICharacter(',', Color.black, Vector2.one*1.3f, new Vector2(0, -4), MM.Get._menuManager.GetStyle("medium italic"), 0));
	}
	
	public static PidUIHorizontalSelection DefaultHorizontalMenu()
	{
		return DefaultHorizontalMenu(0.6f);
	}
	
	public static PidUITextElement DefaultTextElement(string text, float size, Color c, bool forced)
	{
		PidUITextElement txt = new PidUITextElement(
			new TextBoxFormatter(text, MM.Get._menuManager.GetStyle("medium italic"), Vector2.one * size, PidGUI.WideUIArea.width, PidGUI.WideUIArea.height, 500, 6),
			c,
			Vector2.zero,
			PidUITextElement.HAlign.LEFT, true, forced);
		return txt;
	}
	
	public static PidUITextElement DefaultTextElement(string text)
	{
		return DefaultTextElement(text, 0.7f, PidGUI.TextColor, true);
	}
	
	public static PidUITextElement DefaultTextElement(string text, float size)
	{
		return DefaultTextElement(text, size, PidGUI.TextColor, true);
	}
	
	public static PidUITextElement DefaultTextElement(string text, Color c)
	{
		return DefaultTextElement(text, 0.7f, c, true);
	}
	
	// This adds a scale to the background fade
	protected override Color BackgroundColor {
		get {
			// With a factor of 10, the background reaches its full alpha once Fade is 0.1. For
			// example, Fade 0.05 gives half of the stored alpha.
			return new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, _backgroundColor.a * Mathf.Clamp01(Fade *MainMenuBackgroundFadeSpeedFactor));
		}
		set {
			_backgroundColor = value;
		}
	}

	public static PidUITextElement DefaultTextElement(string text, float size, Color c)
	{
		return DefaultTextElement(text, size, c, true);
	}
	
	public static PidUITextElement DefaultTextElement(string text, Color c, bool forced)
	{
		return DefaultTextElement(text, 0.7f, c, forced);
	}
	
	/// <summary>
	/// The returned menu is wired so that cancel navigates back and any size change re-centers it
	/// on screen.
	/// </summary>
	protected PidUIHorizontalSelection CreateDefaultHorizontalMenu()
	{
		PidUIHorizontalSelection menu = DefaultHorizontalMenu();
		menu.OnCancelled += OnCancelled;
		menu.OnSizeChanged += OnResize;
		return menu;
	}
	
	protected virtual void OnDefault(PidUIMenuButton button, Controller c) 
	{
		// A HowToPlayMenu is replaced by a new instance, and on PC a ControlsMenu is rebuilt for
		// the same Player, so each visit starts from a freshly constructed menu.
		if(button.Custom != null && button.Custom is HowToPlayMenu){
			button.Custom = new HowToPlayMenu();
		}
		else if(button.Custom != null && button.Custom is ControlsMenu && Platform.IsPc())
		{
			button.Custom = new ControlsMenu((button.Custom as ControlsMenu).Player);
		}
		// The MainMenuBase case is tested first so it goes through this class's FadeToMenu and
		// gets a back link. Other MenuBase targets do not get one.
		if (button.Custom != null && button.Custom is MainMenuBase)
		{
			FadeToMenu((MainMenuBase)button.Custom);
		}
		else if (button.Custom != null && button.Custom is MenuBase)
		{
			FadeToMenu((MenuBase)button.Custom);
		}
	}
	
	protected void FadeToMenu(MainMenuBase menu)
	{
		base.FadeToMenu(menu);
		// Setting Previous after the fade starts lets OnCancelled on the new menu return here.
		if (menu != null)
		{
			menu.Previous = this;
		}
	}
	
	protected virtual void OnCancelled(PidUIMenuButton button, Controller c)
	{
		if (Previous != null)
		{
			base.FadeToMenu(Previous);
		}
		else
		{
			base.FadeToMenu(null);
		}
	}
	
	protected void OnResize(PidUIElement item)
	{
		// Centers the element on the full absolute screen.
		item.Position = new Vector2(PidGUI.AbsoluteWidth*0.5f-item.Size.x*0.5f, PidGUI.AbsoluteHeight*0.5f-item.Size.y*0.5f);
	}
	
	
	protected override void VisibleUpdate(Controller c)
	{
		// Closes this menu when it was opened during a game that is no longer running.
		if (_inGame && !MM.Get.InGameState())
		{
			Complete();
		}
	
		// In game, the MENU button closes the menu stack, and the base update is skipped for that
		// frame.
		if (_inGame && c.GetButtonDown(InputLayout.Button.MENU))
		{
			base.FadeToMenu(null);
		}
		else
		{
			base.VisibleUpdate(c);
		}
	}
	
	static void ResetGame(MenuBase m)
	{
		MM.Get.ResetGame();
	}
	
	public override void Close()
	{
		// The cleanup below runs after the base close.
		base.Close();
	
		// We left the pause menu directly to the main menu
		if (!MM.Get.InGameState() && _inGame)
		{
			// Logs out user 1, loads the main-menu level, turns off music and ambience, and clears
			// the hard unlock.
			MM.Get._userManager.LogOutUser(1);
			MM.Get._levelManager.LoadLevel("Level_0_0_0_MainMenu");
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, 0);
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience, 0);

			GameManager.SetHardUnlock(false);
		}
	}
	
}
