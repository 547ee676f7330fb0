/*
 * Keeps a stack of open menus, runs the top menu's update each frame, draws the visible part of
 * the stack, and batches menu sound cues into at most one sound per batch. Pushes take effect at
 * once. A pop or swap aimed at a menu that is not on top, or a pop made during the top menu's own
 * update, is recorded and applied by InternalUpdate once that menu reaches the top. Modal menus
 * are counted so the game pauses when the first one opens in a game state and unpauses when the
 * last one closes. Menus read input through two per-user controllers that follow login status,
 * plus an all-users controller built on controller 0. Initialize must run first: it creates the
 * style table, the controllers and the tag tables that GetButtonTexture and PCReplace read.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

public class MenuManager : StaticManager 
{
	/// <summary>
	/// Called by PopMenu after the popped menu's Close, with that menu as the argument; the stack
	/// no longer holds it by then.
	/// </summary>
	public delegate void MenuCloseDelegate(MenuBase menu);
	/// <summary>
	/// Cues are gathered by MenuSoundEvent into a short batch. PlayMenuSoundEvents then picks one
	/// sound for the whole batch by a fixed priority, so the order of members here does not set
	/// priority.
	/// </summary>
	public enum MenuSound
	{
		SELECTION_CHANGE,
		SELECTION_FAIL,
		
		ACTION_FAIL,
		ACTION_CONFIRM,
		ACTION_CANCEL,
		
		POP_MENU,
		PUSH_MENU,
		SWAP_MENU
	};
	/// <summary>
	/// PushMenuEx resolves this at push time to the user of the current top entry, or to USER_ALL
	/// if the stack is empty, so it is never stored in an entry.
	/// </summary>
	public const int USER_LAST = -2;
	/// <summary>
	/// The top menu then reads input from _allController. Any other user value indexes
	/// _controllers, so it must be 0 or 1.
	/// </summary>
	public const int USER_ALL = -1;
	/// <summary>
	/// Factor applied to button icon sizes after they are fitted to a line height; see
	/// GetButtonTextureSize.
	/// </summary>
	public const float BUTTON_SIZE_MOD = 1.2f;
	
	/// <summary>
	/// One stack slot. _initialized stays false until InternalUpdate calls Init. SwapMenu reuses
	/// the slot, so the user and callback carry over to the replacement menu.
	/// </summary>
	private class MenuEntry
	{
		public bool _initialized;
		public MenuBase _menu;
		public int _user;
		public MenuCloseDelegate _callback;
	}
	
	/// <summary>
	/// Links a text tag to an input event. _player is CURRENT_PLAYER (-1) by default, which makes
	/// PCReplace use the player number it was given; the two-argument constructor fixes the player
	/// instead.
	/// </summary>
	public class PCButton
	{
		public const int CURRENT_PLAYER = -1;
		public InputLayout.InputEvent _event;
		public int _player = -1;
		public PCButton(InputLayout.InputEvent e)
		{
			_event = e;
		}
		
		public PCButton(InputLayout.InputEvent e, int player)
		{
			_event = e;
			_player = player;
		}
	}
	
	/// <summary>
	/// Real seconds since PopMenu last emptied the stack. After Reset the stored time is 0, so the
	/// value equals the time since startup.
	/// </summary>
	public float GetTimeSinceLastMenu
	{
		get
		{
			return Time.realtimeSinceStartup - _lastMenuClosedTime;
		}
	}
	
	/// <summary>
	/// One controller per user index, 0 and 1. Each starts with no parent and is attached or
	/// detached by OnUserLoginProgressUpdate.
	/// </summary>
	private MenuController[] _controllers = new MenuController[2];
	/// <summary>
	/// Built lazily on the first InternalUpdate. Reset nulls it, so it is rebuilt on the next
	/// update.
	/// </summary>
	private MenuController _allController = null;
	/// <summary>
	/// Pops waiting for their menu to reach the top; InternalUpdate applies them.
	/// </summary>
	private HashSet<MenuBase> _menusToPop = new HashSet<MenuBase>();
	/// <summary>
	/// Maps a menu waiting to be replaced to its replacement. Dictionary.Add in SwapMenu throws if
	/// a menu already has a swap pending.
	/// </summary>
	private Dictionary<MenuBase, MenuBase> _menusToSwap = new Dictionary<MenuBase, MenuBase>();
	private Dictionary<string, GUIStyle> _guiStyles;
	private Stack<MenuEntry> _menuStack = new Stack<MenuEntry>();
	private float _lastMenuClosedTime;
	/// <summary>
	/// True only while the top menu's InternalUpdate runs. PopMenu queues instead of popping while
	/// it is set, so the stack does not change under the running menu.
	/// </summary>
	private bool _inUpdate = false;
	
	const float SoundDelay = 0.03f;
    private const string MenuBackSound = "Sounds/GUI/back_GUI";
    private const string MenuForwardSound = "Sounds/GUI/select_menu_GUI";
    private const string MenuSwapSound = "Sounds/GUI/select_menu_GUI";
    private const string MenuPushSound = "Sounds/GUI/menu_open_GUI";
    private const string MenuPopSound = "Sounds/GUI/menu_close_GUI";
    private const string MenuActionConfirmSound = "Sounds/GUI/select_GUI";
    private const string MenuActionFailSound = "Sounds/GUI/controller_fail_GUI";
    private const string MenuSelectSound = "Sounds/GUI/flick_GUI";
    private const string MenuAmbientSound = "Sounds/GUI/gui_AMB";
	
	/// <summary>
	/// NaN means no batch is pending. Otherwise it holds the real time at which the batch becomes
	/// due.
	/// </summary>
	float _soundEventTime = float.NaN;
	readonly HashSet<MenuSound> _soundEvents = new HashSet<MenuSound>();
	
	Dictionary<string, Texture2D> _textures = null;
	Dictionary<string, PCButton> _pcButtons = null;
	
	AudioObject _menuAmbient = null;
	
	/// <summary>
	/// Number of modal menus on the stack. Pausing happens on 0 to 1 and unpausing on 1 to 0.
	/// </summary>
	int _modalCount = 0;
	
	/// <summary>
	/// _guiStyles must exist before SetupStyles fills it, and the tag tables must exist before
	/// GetButtonTexture or PCReplace is called. OnGUI is registered as a GUI hook, and the login
	/// and state events are subscribed here.
	/// </summary>
	public override void Initialize()
	{
		_guiStyles = new Dictionary<string, GUIStyle>();
		SetupStyles();
		
		// With no parent, GetControllerUser finds no match for a controller until that user logs
		// in.
		for(int i = 0 ; i < _controllers.Length; i ++)
		{
			_controllers[i] = new MenuController();
			_controllers[i].Parent = null;
		}
		
		SetUpTextures();

		MM.Get.RegisterGUIHook(110, OnGUI);
		
		MM.Get._userManager.OnUserStatusUpdate += OnUserLoginProgressUpdate;
		
		MM.Get.OnStateEntered += EnteredGameState;
		MM.Get.OnStateLeaving += LeavingGameState;
	}
	
	/// <summary>
	/// Matches the controller's latest hardware id against each attached user controller in index
	/// order and returns the first matching index. For example, if only user 1 is attached to
	/// hardware id 3 and c reports 3, the result is 1. It returns -1 for null, for an id of -1, or
	/// when no user matches.
	/// </summary>
	public int GetControllerUser(VirtualController c)
	{
		if(c == null || c.GetLatestHardwareID() == -1) 
			return -1;
		
		for(int i = 0; i < _controllers.Length; i ++)
		{
			if(_controllers[i].Parent != null && _controllers[i].Parent.GetHardwareID() == c.GetLatestHardwareID())
				return i;
		}
		
		return -1;
	}
	
	/// <summary>
	/// user indexes _controllers directly, so it must be 0 or 1. Every progress value other than
	/// LoggedIn detaches the controller.
	/// </summary>
	public void OnUserLoginProgressUpdate(int user, UserManager.LoginProgress progress)
	{
		if(progress == UserManager.LoginProgress.LoggedIn)
			_controllers[user].Parent = MM.Get._userManager.GetUserController(user);
		else
			_controllers[user].Parent = null;
	}
	
	/// <summary>
	/// Pauses again on entering a game state if a modal menu is still open, because PushMenuEx
	/// pauses only when already in a game state.
	/// </summary>
	public void EnteredGameState( StateMetaData meta )
	{
        if (_modalCount > 0)
        {
            MM.Get._gameManager.PauseGame();
        } 
	}
	
	public void LeavingGameState( StateMetaData meta )
	{
		
	}
	
	/// <summary>
	/// Clears the stack without calling Close or any callback. _guiStyles is emptied before
	/// SetupStyles because Dictionary.Add throws on duplicate keys. Controllers, tag tables and
	/// pending sound cues are left as they are.
	/// </summary>
	public override void Reset() 
	{
		_menusToPop.Clear();
		_menusToSwap.Clear();
		_menuStack.Clear();
		_guiStyles.Clear();
		_modalCount = 0;
		
		SetupStyles();
		
		_lastMenuClosedTime = 0;
		_inUpdate = false;
		
		_menuAmbient = null;
		_allController = null;
	}

	/// <summary>
	/// With menus open, this updates every controller, applies pending swaps and pops that have
	/// reached the top, initializes and updates the top menu, then applies requests made during
	/// that update. With no menus open, it drops pending requests and may push a default menu.
	/// Afterwards it sets camera state from the stack and handles the MENU press in game.
	/// </summary>
	public override void InternalUpdate(float time, float deltaTime)
	{
		if(_allController == null)
		{
			_allController = new MenuController();
			_allController.Parent = MM.Get._controllerManager.GetController(0);
		}
		
		if(_menuStack.Count > 0)
		{
			_allController.Update();
		
			foreach(var x in _controllers)
			{
				x.Update();
			}
			
			// Loops because a swap's new top may have its own pending swap. Each pass removes one
			// key, so the loop ends. Since the old menu is on top, SwapMenu replaces it at once
			// rather than queuing it again.
			while(_menusToSwap.Count > 0 && _menusToSwap.ContainsKey(_menuStack.Peek()._menu))
			{
				var currentMenu = _menuStack.Peek();
				var newMenu = _menusToSwap[currentMenu._menu];
				_menusToSwap.Remove(currentMenu._menu);
				SwapMenu(currentMenu._menu, newMenu);
			}
			
			// Pops can cascade. For a stack A, B, C with both C and B queued, C is popped first,
			// which exposes B, which is then popped too.
			while(_menusToPop.Count > 0 && _menuStack.Count > 0 && _menusToPop.Contains(_menuStack.Peek()._menu))
			{
				var currentMenu = _menuStack.Peek();
				_menusToPop.Remove(currentMenu._menu);
				PopMenu(currentMenu._menu);
			}
			
			// The stack can be empty after the pending pops above. Peek would then throw, so the
			// update ends here in that case.
			if(_menuStack.Count == 0) return;
			var menu = _menuStack.Peek();
		
			if(!menu._initialized) 
			{
				menu._menu.Init();
				menu._initialized = true;
			}
		
			// Read from the same top entry as menu, so it is the user resolved when that menu was
			// pushed.
			var user = _menuStack.Peek()._user;
		
			MenuController l = null;
			if(user == USER_ALL)
				l = _allController;
			else
				l = _controllers[user];
			
			// A PopMenu call made by the menu during this call is queued because of the flag, and
			// is applied just below.
			_inUpdate = true;
			menu._menu.InternalUpdate(l);
			_inUpdate = false;
			
			// Peek is used rather than menu because a PushMenu during the update may have put a
			// new entry on top.
			if(_menusToSwap.ContainsKey(_menuStack.Peek()._menu))
			{
				var currentMenu = _menuStack.Peek();
				var newMenu = _menusToSwap[currentMenu._menu];
				_menusToSwap.Remove(currentMenu._menu);
				SwapMenu(currentMenu._menu, newMenu);
			}
			
			// menu is the entry object, so after a swap just above, its _menu is already the
			// replacement. If a menu pushed during the update sits above it, PopMenu queues the
			// request again, and the loop above applies it once this menu returns to the top.
			if(_menusToPop.Contains(menu._menu))
			{
				_menusToPop.Remove(menu._menu);
				PopMenu(menu._menu);
			}
			
			// The ambient track starts only when the top menu is neither of these two types. Once
			// started, it keeps playing until the stack empties, even if one of them is pushed
			// later.
			if(_menuStack.Count > 0
				&& !(_menuStack.Peek()._menu is CreditsMenu) 
				&& !(_menuStack.Peek()._menu is TableMenu) 
				&& _menuAmbient == null)
			{
				// Play menu backing track.
				_menuAmbient = MM.Get._audioManager.PlaySound( Resources.Load(MenuAmbientSound) as AudioClip, true );
				_menuAmbient.SetInterpolation(0.0f);
				_menuAmbient.Interpolate(1.0f, 0.1f);
			}
		}
		else
		{
			AudioObject.Release(ref _menuAmbient, 1.0f);
			
			// Any pending request refers to a menu that is no longer on the stack, so all of them
			// are dropped.
			_menusToPop.Clear();
			_menusToSwap.Clear();
			
			// A default menu is pushed only outside a game state and while no level is loading. On
			// the main-menu level it also waits for the splash to finish. If user 0 is not ready,
			// the splash menu is pushed instead of MainMenu.
			if(!MM.Get.InGameState() && 
				(MainMenu.SplashComplete || Application.loadedLevelName != "Level_0_0_0_MainMenu" )
				&& !MM.Get._levelManager.IsLoadingLevel)
			{
				if(MM.Get._userManager.IsUserReady(0))
				{
					PushMenu(new MainMenu());
				}
				else
				{
					PushMenu(new MainMenu.SplashMenu());
				}
			}
		}
		
		// An opaque menu at any depth hides the scene, so the camera is turned off; it stays on
		// while every stacked menu is transparent.
		if(!IsOpaqueMenuOnStack)
		{
			MM.Get._cameraManager.SetCameraEnabled(true);
		}
		else
		{
			MM.Get._cameraManager.SetCameraEnabled(false);
		}
		
		// Opens the main menu for all users when MENU is pressed on controller 0 in game with no
		// menu open. A press within 0.05 s of the stack emptying opens nothing.
		if(_menuStack.Count == 0 && MM.Get.InGameState() && MM.Get._controllerManager.GetController(0).GetButtonDown(InputLayout.Button.MENU))
		{
			if(GetTimeSinceLastMenu > 0.05f)
			{
				PushMenu(new MainMenu(), USER_ALL);
			}
		}
	}
	
	public override void OnApplicationFocus (bool focus)
	{
		// Losing focus in game with no menu open, outside the editor, opens the main menu for all
		// users.
		if(focus == false && _menuStack.Count == 0 && MM.Get.InGameState() && Application.isEditor == false)
		{
			PushMenu(new MainMenu(), USER_ALL);
		}
	}
	
	/// <summary>
	/// The overloads default the user to USER_LAST and the callback to null, then all go through
	/// PushMenuEx.
	/// </summary>
	public void PushMenu(MenuBase menu)
	{
		PushMenu(menu, USER_LAST, null);
	}
	
	public void PushMenu(MenuBase menu, int user)
	{
		PushMenu(menu, user, null);
	}
	
	public void PushMenu(MenuBase menu, MenuCloseDelegate callback)
	{
		PushMenu(menu, USER_LAST, callback);
	}
	
	public void PushMenu(MenuBase menu, int user, MenuCloseDelegate callback)
	{
		PushMenuEx(menu, user, callback);
	}
	
	/// <summary>
	/// The entry is pushed uninitialized; Init runs later from InternalUpdate. A push made during
	/// the top menu's update goes on top at once, which is why InternalUpdate peeks again
	/// afterwards. A null menu is ignored.
	/// </summary>
	public void PushMenuEx(MenuBase menu, int user, MenuCloseDelegate callback)
	{
		if(menu == null) return;
		
		// Paired with the SetInMenu(false) call in PopMenu for menus with the same flag.
		if(menu.PlayAmbiance )
		{
			AudioManager.SetInMenu(true);
		}
		
		if(user == USER_LAST)
		{
			// either last user, or all.
			if(_menuStack.Count > 0)
				user = _menuStack.Peek()._user;
			else
				user = USER_ALL;
		}
		
		var entry = new MenuEntry();
		entry._user = user;
		entry._callback = callback;
		entry._menu = menu;
		entry._initialized = false;
		
		// The push cue is queued only when the menu's PlayMenuSounds is false.
		if(!menu.PlayMenuSounds)
		{
			MenuSoundEvent(MenuSound.PUSH_MENU);
		}

		// Only the first modal menu pauses the game, and only when already in a game state.
		// EnteredGameState covers modal menus opened outside one.
		if( menu.IsModal )
		{
			_modalCount++;
			if( _modalCount == 1 && MM.Get.InGameState( ) ) 
			{
				MM.Get._gameManager.PauseGame();
			}
		}
		
		_menuStack.Push(entry);
	}
	
	/// <summary>
	/// A null menuToPop pops whatever is on top. A named menu that is not on top, or any call
	/// during the top menu's update, is queued and returns null. Otherwise the top entry is
	/// removed, the modal count and camera are updated, Close runs, then the callback runs, and the
	/// popped menu is returned.
	/// </summary>
	public MenuBase PopMenu(MenuBase menuToPop)
	{
		if(_menuStack.Count == 0) return null;
		
		var entry = _menuStack.Peek();
	
		if((menuToPop != null && entry._menu != menuToPop) || _inUpdate)
		{
			_menusToPop.Add(menuToPop);
			return null;
		}
		
		if(entry._menu.PlayAmbiance )
		{
			AudioManager.SetInMenu(false);
		}
		
		_menuStack.Pop();
		
		if( entry._menu.IsModal )
		{
			_modalCount--;
			if( _modalCount == 0 && MM.Get.InGameState( ) )
			{
				MM.Get._gameManager.UnpauseGame();
			}
		}
		
		// This only turns the camera on. InternalUpdate sets it both ways every frame.
		if(!IsOpaqueMenuOnStack)
		{
			MM.Get._cameraManager.SetCameraEnabled(true);
		}
		
		// The timestamp is set only when the stack empties; GetTimeSinceLastMenu reads it.
		if(_menuStack.Count == 0) _lastMenuClosedTime = Time.realtimeSinceStartup;
		
		// Close runs before the callback, so the callback receives a menu that is already closed
		// and off the stack.
		entry._menu.Close();
		
		if(entry._callback != null)
		{
			entry._callback(entry._menu);
		}
		
		return entry._menu;
	}
	
	/// <summary>
	/// Iterates over a copy because PopMenu changes the stack. Stack enumeration runs top to
	/// bottom, so each call finds its menu on top and pops it at once. During a menu's update,
	/// though, every call is queued instead.
	/// </summary>
	public void PopAll()
	{
		foreach(var x in new List<MenuEntry>(_menuStack))
		{
			PopMenu(x._menu);
		}
	}
	
	/// <summary>
	/// Replaces the top menu in place by reusing its entry, so the user and callback carry over and
	/// _initialized is reset so Init runs for the new menu. If oldMenu is not on top, the swap is
	/// queued and null is returned. A null newMenu or an empty stack also returns null.
	/// </summary>
	public MenuBase SwapMenu(MenuBase oldMenu, MenuBase newMenu)
	{
		if(newMenu == null) return null;
		if(_menuStack.Count == 0) return null;
		
		if(_menuStack.Peek()._menu == oldMenu)
		{
			var stackTop = _menuStack.Pop();
			var toReturn = stackTop._menu;
			stackTop._menu = newMenu;
			stackTop._initialized = false;
			_menuStack.Push(stackTop);
			
			// immediate pause/unpause.
			if(MM.Get.InGameState())
				MM.Get._gameManager.PauseGame();
			
			// Each modal menu leaves and enters the count separately. For a modal swapped for a
			// modal in a game state, the calls run Pause, Unpause at count 0, Pause at count 1,
			// then the final Unpause, and the count ends at 1.
			if( toReturn.IsModal )
			{
				_modalCount--;
				if( _modalCount == 0 && MM.Get.InGameState( ) )
				{
					MM.Get._gameManager.UnpauseGame();
				}
			}
			
			if(newMenu.IsModal)
			{
				_modalCount++;
				if(_modalCount == 1 && MM.Get.InGameState())
				{
					MM.Get._gameManager.PauseGame();
				}
			}
			
			if(MM.Get.InGameState())
				MM.Get._gameManager.UnpauseGame();
			
			return toReturn;
		}
		else
		{
			_menusToSwap.Add(oldMenu, newMenu);
		}
		
		return null;
	}
	
	public bool IsMenuOpen()
	{
		return _menuStack.Count > 0;
	}
	
	public int MenuCount()
	{
		return _menuStack.Count;
	}
	
	/// <summary>
	/// Checks every entry, not just the top one. An empty stack gives false.
	/// </summary>
	public bool IsOpaqueMenuOnStack
	{
		get
		{
			foreach(var x in _menuStack)
				if(!x._menu.Transparent)
					return true;
			
			return false;
		}
	}
	
	/// <summary>
	/// Plays due sound batches even when no menu is open. It collects entries from the top down to
	/// the first opaque one, inserting each at the front, so drawing runs bottom-up and later menus
	/// draw over earlier ones. For a stack of T1 on O on T2, it draws O then T1, and T2 is never
	/// drawn.
	/// </summary>
	public void OnGUI()
	{
		PlayMenuSoundEvents();
		
		if(_menuStack.Count == 0) return;

		var reverseQueue = new List<MenuEntry>();
		
		bool backingRect = true;
		foreach(var x in _menuStack)
		{
			reverseQueue.Insert(0, x);
			if(!x._menu.Transparent) 
			{
				backingRect = false;
				break;
			}
		}
		
		// The full-screen background is drawn only when an opaque menu was found, after resetting
		// the GUI matrix so it covers the whole screen. When every menu is transparent, the scene
		// shows through.
		if(!backingRect)
		{
			PidGUI.matrix = Matrix4x4.identity;
			PidGUI.DrawRect(PidGUI.ScreenArea, PidGUI.BackgroundColor);
		}
		
		foreach(var x in reverseQueue)
		{
			if(!x._initialized)
				x._menu.Init();
			
			x._menu.Render();
		}
	}
	
	/// <summary>
	/// The first cue of a batch sets the due time to now plus SoundDelay. Later cues join the batch
	/// without moving the due time, and each cue is stored once.
	/// </summary>
	public void MenuSoundEvent(MenuSound sound)
	{
		if(!_soundEvents.Contains(sound))
		{
			_soundEvents.Add(sound);
		}
		
		if(float.IsNaN(_soundEventTime))
		{
			_soundEventTime = Time.realtimeSinceStartup + SoundDelay;
		}
	}
	
	void PlayMenuSound(string path)
	{
		MM.Get._audioManager.PlaySound(Resources.Load(path) as AudioClip, false);
	}
	
	/// <summary>
	/// Runs from OnGUI. Once the batch is due, it plays one sound chosen in this order: swap, push,
	/// pop, confirm, cancel, fail, selection change. For a swap, an accompanying cancel or confirm
	/// picks the clip. For example, PUSH_MENU with SELECTION_CHANGE plays only the push sound. The
	/// batch is then cleared.
	/// </summary>
	void PlayMenuSoundEvents()
	{
		if(float.IsNaN(_soundEventTime) || _soundEventTime > Time.realtimeSinceStartup)
		{
			return;
		}
		
		if(_soundEvents.Contains(MenuSound.SWAP_MENU))
		{
			if(_soundEvents.Contains(MenuSound.ACTION_CANCEL))
			{
                PlayMenuSound(MenuManager.MenuBackSound);
			}
			else if(_soundEvents.Contains(MenuSound.ACTION_CONFIRM))
			{
                PlayMenuSound(MenuManager.MenuForwardSound);
			}
			else
			{
                PlayMenuSound(MenuManager.MenuSwapSound);
			}
		}
		else if(_soundEvents.Contains(MenuSound.PUSH_MENU))
		{
			PlayMenuSound(MenuPushSound);
		}
		else if(_soundEvents.Contains(MenuSound.POP_MENU))
		{
			PlayMenuSound(MenuPopSound);
		}
		else if(_soundEvents.Contains(MenuSound.ACTION_CONFIRM))
		{
			PlayMenuSound(MenuActionConfirmSound);
		}
		else if(_soundEvents.Contains(MenuSound.ACTION_CANCEL))
		{
			// A cancel on its own plays no sound.
		}
		else if(_soundEvents.Contains(MenuSound.ACTION_FAIL))
		{
			PlayMenuSound(MenuActionFailSound);
		}
		else if(_soundEvents.Contains(MenuSound.SELECTION_CHANGE))
		{
			PlayMenuSound(MenuSelectSound);
		}
		
		_soundEvents.Clear();
		_soundEventTime = float.NaN;
	}
	
	/// <summary>
	/// Registers styles under fixed keys. When the language is Japanese, each style uses the
	/// Japanese font with an explicit size; otherwise the font's default size is kept. "medium
	/// italic jap" always uses the Japanese font. The dictionary must be empty first, because Add
	/// throws on a repeated key.
	/// </summary>
	private void SetupStyles()
	{
		GUIStyle posiStyle = null;
		
		posiStyle = new GUIStyle();
        if (Localize.language == SystemLanguage.Japanese)
        {
            posiStyle.font = Resources.Load("_Typefaces/PidFont Jap Medium") as Font;
            posiStyle.fontSize = 32;
        }
        else
        {
            posiStyle.font = Resources.Load("_Typefaces/PidFont Medium") as Font;
        }
		
        posiStyle.alignment = TextAnchor.UpperLeft;
        _guiStyles.Add("medium italic",posiStyle);

        posiStyle = new GUIStyle();

        posiStyle.font = Resources.Load("_Typefaces/PidFont Jap Medium") as Font;
        posiStyle.fontSize = 32;

        posiStyle.alignment = TextAnchor.UpperLeft;
        _guiStyles.Add("medium italic jap", posiStyle);
		
		posiStyle = null;
		
        GUIStyle DialogStyle = new GUIStyle();
        if (Localize.language == SystemLanguage.Japanese)
        {
            DialogStyle.font = Resources.Load("_Typefaces/PidFont Jap Medium") as Font;
            DialogStyle.fontSize = 20;
        }
        else
        {
            DialogStyle.font = Resources.Load("_Typefaces/PidFont Small") as Font;
        }
        DialogStyle.alignment = TextAnchor.UpperLeft;
        DialogStyle.wordWrap = false;
        _guiStyles.Add("dialog style",DialogStyle);
		
		
        GUIStyle TextStyle = new GUIStyle();
        if (Localize.language == SystemLanguage.Japanese)
        {
            TextStyle.font = Resources.Load("_Typefaces/PidFont Jap Medium") as Font;
            TextStyle.fontSize = 20;
        }
        else
        {
            TextStyle.font = Resources.Load("_Typefaces/PidFont Small") as Font;
        }
        TextStyle.alignment = TextAnchor.MiddleLeft;
        TextStyle.wordWrap = false;
        _guiStyles.Add("tutorial style",TextStyle);
		
        GUIStyle TextStyle2 = new GUIStyle();
        if (Localize.language == SystemLanguage.Japanese)
        {
            TextStyle2.font = Resources.Load("_Typefaces/PidFont Jap Medium") as Font;
            TextStyle2.fontSize = 32;
        }
        else
        {
            TextStyle2.font = Resources.Load("_Typefaces/PidFont Medium") as Font;
        }
        TextStyle2.alignment = TextAnchor.MiddleLeft;
        TextStyle2.wordWrap = false;
        _guiStyles.Add("large tutorial style",TextStyle2);

        GUIStyle AuthorStyle = new GUIStyle();
        if (Localize.language == SystemLanguage.Japanese)
        {
            AuthorStyle.font = Resources.Load("_Typefaces/PidFont Jap Medium") as Font;
            AuthorStyle.fontSize = 60;
        }
        else
        {
            AuthorStyle.font = Resources.Load("_Typefaces/PidFont Big") as Font;
        }
        AuthorStyle.alignment = TextAnchor.MiddleLeft;
        AuthorStyle.normal.textColor = Color.white;
        _guiStyles.Add("intro style",AuthorStyle);
	}
	
	/// <summary>
	/// Returns null after logging an error for an unknown id, so callers must handle null.
	/// </summary>
	public GUIStyle GetStyle(string id)
	{
		GUIStyle toReturn;
		if(_guiStyles.TryGetValue(id, out toReturn))
		{
			return toReturn;
		}
		else
		{
			Debug.LogError("No such style (\"" + id + "\")");
			return null;
		}
	}
	
	/// <summary>
	/// Fills the tag tables from one of three branches. The second branch is also taken when the
	/// editor override flag is set. Within a branch each key is added once, since Add throws on
	/// duplicates. Tags given an input event also get a PCButton for PCReplace. The _p1 and _p2
	/// tags are fixed to players 0 and 1 and share one plain texture. Reset does not rebuild these
	/// tables.
	/// </summary>
	private void SetUpTextures()
	{
		_pcButtons = new Dictionary<string, PCButton>();
		_textures = new Dictionary<string, Texture2D>();
		
		if(Platform.IsPs3())
		{
	        AddTexture("[img_button_jump]", Resources.Load("Textures/Controller/PS3 buttons/PS3_buttoncross") as Texture2D,		InputLayout.InputEvent.JUMP);
	        AddTexture("[img_button_throw]", Resources.Load("Textures/Controller/PS3 buttons/PS3_buttonsquare") as Texture2D,		InputLayout.InputEvent.THROW);
	        AddTexture("[img_button_cancel]", Resources.Load("Textures/Controller/PS3 buttons/PS3_buttoncircle") as Texture2D,		InputLayout.InputEvent.BEAMCANCEL);
	        AddTexture("[img_button_backpack]", Resources.Load("Textures/Controller/PS3 buttons/PS3_select") as Texture2D,			InputLayout.InputEvent.INVENTORY);
	        AddTexture("[img_button_interact]", Resources.Load("Textures/Controller/PS3 buttons/PS3_buttontriangle") as Texture2D,	InputLayout.InputEvent.INTERACT);
	        AddTexture("[img_button_menu]", Resources.Load("Textures/Controller/PS3 buttons/PS3_start") as Texture2D, 				InputLayout.InputEvent.MENU);
	        AddTexture("[img_item_1_A]", Resources.Load("Textures/Controller/PS3 buttons/PS3_L2") as Texture2D, 					InputLayout.InputEvent.ITEM1);
	        AddTexture("[img_item_2_A]", Resources.Load("Textures/Controller/PS3 buttons/PS3_R2") as Texture2D, 					InputLayout.InputEvent.ITEM2);
			
	        AddTexture("[img_saveicon]", Resources.Load("Textures/Controller/PS3 buttons/PS3_cross") as Texture2D);
	        AddTexture("[img_interact]", Resources.Load("Textures/Controller/PS3_InteractButton") as Texture2D);
			
	        AddTexture("[img_directional_up]", Resources.Load("Textures/Controller/PS3 buttons/PS3_padup") as Texture2D, 			InputLayout.InputEvent.UP);
	        AddTexture("[img_directional_down]", Resources.Load("Textures/Controller/PS3 buttons/PS3_paddown") as Texture2D, 		InputLayout.InputEvent.DOWN);
	        AddTexture("[img_directional_left]", Resources.Load("Textures/Controller/PS3 buttons/PS3_padleft") as Texture2D, 		InputLayout.InputEvent.LEFT);
	        AddTexture("[img_directional_right]", Resources.Load("Textures/Controller/PS3 buttons/PS3_padright") as Texture2D, 	InputLayout.InputEvent.RIGHT);
	        AddTexture("[img_directional]", Resources.Load("Textures/Controller/PS3 buttons/PS3_pad") as Texture2D);
	        AddTexture("[img_item_1_B]", Resources.Load("Textures/Controller/PS3 buttons/PS3_L1") as Texture2D, 					InputLayout.InputEvent.ITEM1);
	        AddTexture("[img_item_2_B]", Resources.Load("Textures/Controller/PS3 buttons/PS3_R1") as Texture2D, 					InputLayout.InputEvent.ITEM2);
		}
		else if(Platform.IsXbox360() || EditorInterface.Get._overrideStartGame)
		{
	        AddTexture("[img_button_jump]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_a") as Texture2D,				InputLayout.InputEvent.JUMP);
	        AddTexture("[img_button_throw]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_x") as Texture2D,				InputLayout.InputEvent.THROW);
	        AddTexture("[img_button_cancel]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_b") as Texture2D,				InputLayout.InputEvent.BEAMCANCEL);
	        AddTexture("[img_button_backpack]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_back") as Texture2D,			InputLayout.InputEvent.INVENTORY);
	        AddTexture("[img_button_interact]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_y") as Texture2D, 			InputLayout.InputEvent.INTERACT);
	        AddTexture("[img_button_menu]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_start") as Texture2D, 			InputLayout.InputEvent.MENU);
	        AddTexture("[img_item_1_A]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_LT") as Texture2D, 					InputLayout.InputEvent.ITEM1);
	        AddTexture("[img_item_2_A]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_RT") as Texture2D, 					InputLayout.InputEvent.ITEM2);
			
			
	        AddTexture("[img_saveicon]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_start") as Texture2D);
	        AddTexture("[img_interact]", Resources.Load("Textures/Controller/Button_360_y") as Texture2D);
			
	        AddTexture("[img_directional_up]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_padup") as Texture2D,		InputLayout.InputEvent.UP);
	        AddTexture("[img_directional_down]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_paddown") as Texture2D,	InputLayout.InputEvent.DOWN);
	        AddTexture("[img_directional_left]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_padleft") as Texture2D,	InputLayout.InputEvent.LEFT);
	        AddTexture("[img_directional_right]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_padright") as Texture2D,	InputLayout.InputEvent.RIGHT);
	        AddTexture("[img_directional]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_pad") as Texture2D);
	        AddTexture("[img_item_1_B]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_LB") as Texture2D, 					InputLayout.InputEvent.ITEM1);
	        AddTexture("[img_item_2_B]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_RB") as Texture2D, 					InputLayout.InputEvent.ITEM2);
		}
		else
		{
	        AddTexture("[img_button_jump]", Resources.Load("Textures/Controller/PC buttons/PCJumpButton") as Texture2D,			InputLayout.InputEvent.JUMP);
	        AddTexture("[img_button_throw]", Resources.Load("Textures/Controller/PC buttons/PCBeamButton") as Texture2D,			InputLayout.InputEvent.THROW);
	        AddTexture("[img_button_cancel]", Resources.Load("Textures/Controller/PC buttons/PCBeamCancelButton") as Texture2D, 	InputLayout.InputEvent.BEAMCANCEL);
	        AddTexture("[img_button_backpack]", Resources.Load("Textures/Controller/PC buttons/PCBackPackButton") as Texture2D, 	InputLayout.InputEvent.INVENTORY);
	        AddTexture("[img_button_interact]", Resources.Load("Textures/Controller/PC buttons/PCActionButton") as Texture2D, 		InputLayout.InputEvent.INTERACT);
	        AddTexture("[img_button_menu]", Resources.Load("Textures/Controller/PC buttons/PCMenuButton") as Texture2D, 			InputLayout.InputEvent.MENU);
	        AddTexture("[img_item_1_A]", Resources.Load("Textures/Controller/PC buttons/PCItem1Button") as Texture2D, 				InputLayout.InputEvent.ITEM1);
	        AddTexture("[img_item_2_A]", Resources.Load("Textures/Controller/PC buttons/PCItem2Button") as Texture2D, 				InputLayout.InputEvent.ITEM2);
	        AddTexture("[img_directional_up]", Resources.Load("Textures/Controller/PC buttons/PCMoveUpButton") as Texture2D,		InputLayout.InputEvent.UP);
	        AddTexture("[img_directional_down]", Resources.Load("Textures/Controller/PC buttons/PCMoveDownButton") as Texture2D,	InputLayout.InputEvent.DOWN);
	        AddTexture("[img_directional_left]", Resources.Load("Textures/Controller/PC buttons/PCMoveLeftButton") as Texture2D,	InputLayout.InputEvent.LEFT);
	        AddTexture("[img_directional_right]", Resources.Load("Textures/Controller/PC buttons/PCMoveRightButton") as Texture2D,	InputLayout.InputEvent.RIGHT);
			
	        AddTexture("[img_button_jump_p1]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.JUMP, 0);
	        AddTexture("[img_button_throw_p1]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.THROW, 0);
	        AddTexture("[img_button_cancel_p1]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.BEAMCANCEL, 0);
	        AddTexture("[img_button_backpack_p1]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.INVENTORY, 0);
	        AddTexture("[img_button_interact_p1]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.INTERACT, 0);
	        AddTexture("[img_button_menu_p1]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.MENU, 0);
	        AddTexture("[img_item_1_A_p1]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.ITEM1, 0);
	        AddTexture("[img_item_2_A_p1]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.ITEM2, 0);
	        AddTexture("[img_directional_up_p1]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.UP, 0);
	        AddTexture("[img_directional_down_p1]", PidGUI._singleColorTexture,	InputLayout.InputEvent.DOWN, 0);
	        AddTexture("[img_directional_left_p1]", PidGUI._singleColorTexture, InputLayout.InputEvent.LEFT, 0);
	        AddTexture("[img_directional_right_p1]", PidGUI._singleColorTexture,InputLayout.InputEvent.RIGHT, 0);
	        AddTexture("[img_item_1_B_p1]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.ITEM1, 0);
	        AddTexture("[img_item_2_B_p1]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.ITEM2, 0);
			
	        AddTexture("[img_button_jump_p2]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.JUMP, 1);
	        AddTexture("[img_button_throw_p2]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.THROW, 1);
	        AddTexture("[img_button_cancel_p2]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.BEAMCANCEL, 1);
	        AddTexture("[img_button_backpack_p2]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.INVENTORY, 1);
	        AddTexture("[img_button_interact_p2]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.INTERACT, 1);
	        AddTexture("[img_button_menu_p2]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.MENU, 1);
	        AddTexture("[img_item_1_A_p2]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.ITEM1, 1);
	        AddTexture("[img_item_2_A_p2]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.ITEM2, 1);
	        AddTexture("[img_directional_up_p2]", PidGUI._singleColorTexture, 	InputLayout.InputEvent.UP, 1);
	        AddTexture("[img_directional_down_p2]", PidGUI._singleColorTexture,	InputLayout.InputEvent.DOWN, 1);
	        AddTexture("[img_directional_left_p2]", PidGUI._singleColorTexture, InputLayout.InputEvent.LEFT, 1);
	        AddTexture("[img_directional_right_p2]", PidGUI._singleColorTexture,InputLayout.InputEvent.RIGHT, 1);
	        AddTexture("[img_item_1_B_p2]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.ITEM1, 1);
	        AddTexture("[img_item_2_B_p2]", PidGUI._singleColorTexture, 		InputLayout.InputEvent.ITEM2, 1);
			
			
	        AddTexture("[img_interact]", Resources.Load("Textures/Controller/PCActionButton") as Texture2D);
	        AddTexture("[img_saveicon]", Resources.Load("Textures/Controller/Xbox buttons/Xbox_start") as Texture2D);
		}
	}
	
	/// <summary>
	/// Texture only; the tag is not given to PCReplace.
	/// </summary>
	void AddTexture(string key, Texture2D tex)
	{
		_textures.Add(key, tex);
	}
	
	/// <summary>
	/// The PCButton uses CURRENT_PLAYER, so PCReplace resolves the player from its playerNum
	/// argument.
	/// </summary>
	void AddTexture(string key, Texture2D tex, InputLayout.InputEvent b)
	{
		_textures.Add(key, tex);
		_pcButtons.Add(key, new PCButton(b));
	}
	
	/// <summary>
	/// The PCButton is fixed to the given player index, whatever playerNum PCReplace receives.
	/// </summary>
	void AddTexture(string key, Texture2D tex, InputLayout.InputEvent b, int player)
	{
		_textures.Add(key, tex);
		_pcButtons.Add(key, new PCButton(b, player));
	}
	
	/// <summary>
	/// Static, reading the manager through MM.Get, so Initialize must have run. Returns null for an
	/// unknown tag.
	/// </summary>
	static public Texture2D GetButtonTexture(string button)
	{
		Texture2D tex = null;
		
		MM.Get._menuManager._textures.TryGetValue(button, out tex); 
		
		return tex;
	}
	
	/// <summary>
	/// Scales the icon so its height matches the style's line height, then applies BUTTON_SIZE_MOD.
	/// For a 64x32 texture and a height of 20, the fit gives 40x20 and the result is 48x24. A
	/// missing texture gives an unscaled square of that height.
	/// </summary>
	static public Vector2 GetButtonTextureSize(string style, string texture)
	{
		var buttonTexture = GetButtonTexture(texture);
		
		if(buttonTexture == null) return new Vector2(DialogManager.GetHeight(style), DialogManager.GetHeight(style));
		
		return new Vector2(    
			buttonTexture.width    * (DialogManager.GetHeight(style) / buttonTexture.height),
			buttonTexture.height    * (DialogManager.GetHeight(style) / buttonTexture.height)) * BUTTON_SIZE_MOD;
	}
	
	/// <summary>
	/// Same fit as the other overload, but uses the GUIStyle's lineHeight as the target height.
	/// </summary>
	static public Vector2 GetButtonTextureSize(GUIStyle style, string texture)
	{
		var buttonTexture = GetButtonTexture(texture);
		
		if(buttonTexture == null) return new Vector2(style.lineHeight, style.lineHeight);
		
		return new Vector2(    
			buttonTexture.width    * (style.lineHeight / buttonTexture.height),
			buttonTexture.height    * (style.lineHeight / buttonTexture.height)) * BUTTON_SIZE_MOD;
	}
	
	/// <summary>
	/// Overloads default playerNum to 0 and forced to false.
	/// </summary>
	static public string PCReplace(string s)
	{
		return PCReplace(s, 0);
	}
	
	static public string PCReplace(string s, int playerNum)
	{
		return PCReplace(s, playerNum, false);
	}
	
	/// <summary>
	/// Acts only on PC builds without the editor override; on other platforms s comes back
	/// unchanged. For each registered tag it picks the player, reads that player's binding for the
	/// event as text, and may put that text in place of the tag. For example, with "Press
	/// [img_button_jump]" and player 1 bound to a keyboard key, the tag becomes that key's name.
	/// </summary>
	static public string PCReplace(string s, int playerNum, bool forced)
	{
		if(Platform.IsPc() && !EditorInterface.Get._overrideStartGame)
		{
			foreach(var key in MM.Get._menuManager._pcButtons.Keys)
			{
				PCButton button = null;
				if(MM.Get._menuManager._pcButtons.TryGetValue(key, out button))
				{
					int user = button._player;
					
					// CURRENT_PLAYER tags follow the caller's player. The _p1 and _p2 tags keep
					// their fixed index.
					if(user == PCButton.CURRENT_PLAYER)
						user = playerNum;
					
					var btnString = MM.Get._controllerManager.GetCustomController(user).GetMapping(button._event).ToString();
					
					// A generic tag is replaced only when the bound input is a keyboard key and
					// forced is not set. A joystick binding, or forced, leaves the tag so an icon
					// is shown. Any string that contains _p1 or _p2 replaces every matching key.
					if(s.Contains("_p1") || s.Contains("_p2") || (!IsController(btnString) && !forced))
						if(s.Contains(key))
						{
							s = s.Replace(key, btnString);
						}
				}
			}
		}

		return s;
	}
	
	/// <summary>
	/// True when the binding text contains any of the listed markers. PCReplace uses this to decide
	/// whether a tag is kept as an icon.
	/// </summary>
	static public bool IsController(string s)
	{
		return s.Contains("JB") || s.Contains("J1") || s.Contains("J2") || s.Contains("J3") || s.Contains("J4");
	}
	
	/// <summary>
	/// Removes the GUI hook and the two state handlers added in Initialize.
	/// </summary>
	public override void OnDestroy()
	{
		MM.Get.FreeGUIHook(OnGUI);
		
		MM.Get.OnStateEntered -= EnteredGameState;
		MM.Get.OnStateLeaving -= LeavingGameState;
	}
}
