/*
 * Modal menu shown while logged-in players' controllers are disconnected. It shows a notification
 * line, one icon and status text per needed controller, and Continue and Exit buttons. Per-slot
 * connection flags are pushed in through SetControllerState, which recolours that slot and enables
 * Continue only when every slot is connected. Pressing Continue too early plays a failure sound
 * and starts a red flash that fades in VisibleUpdate. The constructor must size the arrays before
 * Start fills them.
 */
using UnityEngine;
using System;

public class ControllerDisconnectMenu : FadingMenu<BlendFader>
{
	PidUITextElement _notificationElement;
	
	PidUIController[] _controllerStateItems;
	PidUITextElement[] _controllerTextItems;
	
	PidUIMenuButton _buttonContinue;
	
	static Color HighlightColor = Color.red;
	
	static Color ConnectedControllerColor = PidGUI.SelectedColor;
	static Color DisconnectedControllerColor = PidGUI.UnselectedColor;
	
	#region public members
	public int _numNeededControllers = 1;
	
	#endregion public members
	
	/// <summary>
	/// Only the first numControllers entries of states are copied, so states must have at least
	/// that many; the field initializer's two-slot array is replaced here.
	/// </summary>
	public ControllerDisconnectMenu(int numControllers, bool[] states)
	{
		_numNeededControllers = numControllers;
		_controllerStates = new bool[_numNeededControllers];
		
		_controllerStateItems = new PidUIController[_numNeededControllers];
		_controllerTextItems = new PidUITextElement[_numNeededControllers];
		
		for(int i = 0; i < numControllers; i++)
		{
			_controllerStates[i] = states[i];
		}
	}
	
	Vector2 _iconSize = new Vector2(512,256)*.5f;
	
	bool[] _controllerStates = new bool[2];
	
	/// <summary>
	/// i indexes this menu's slots, which must already exist from Start; Continue is re-enabled
	/// only when every flag in the array is true.
	/// </summary>
	public void SetControllerState(int i, bool state)
	{
		_controllerStates[i] = state;
		_controllerStateItems[i].Tint = GetControllerStateColor(i);
		_controllerTextItems[i].Text = GetControllerStateText(i);
		
		bool allConnected = true;
		foreach(bool b in _controllerStates)
		{
			if (!b)
			{
				allConnected = false;
			}
		}

		_buttonContinue.Usable = allConnected;
	}
	
 	public override bool Transparent { get { return true; } }
	
	public void Complete()
	{
		base.Complete();
	}
	
	Color GetControllerStateColor(int i)
	{
		if (_controllerStates[i])
		{
			return ConnectedControllerColor;	
		}
		else
		{
			return DisconnectedControllerColor;	
		}
	}
	
	string GetControllerStateText(int i)
	{
		if (_controllerStates[i])
		{
			return MainMenuBase.GetString("controller_disconnected_item_connected",Localize.Type.System);	
		}
		else
		{
			return MainMenuBase.GetString("controller_disconnected_item_disconnected",Localize.Type.System);	
		}
	}

	protected override void Start()
	{
		PidUIVerticalArranger topLevel = RegisterElement(new PidUIVerticalArranger(PidGUI.UIArea,30f,PidUIVerticalArranger.HAlign.CENTER,PidUIVerticalArranger.VAlign.COMPRESS_CENTER));
		
		//Top notification
		_notificationElement = topLevel.AddElement(MainMenuBase.DefaultTextElement(Localize.Get("controller_disconnected_notification",Localize.Type.System)));
		
		//Controller notification
		PidUIHorizontalArranger controllerContainer = topLevel.AddElement(new PidUIHorizontalArranger(new Rect(0.0f,0.0f,-1.0f,-1.0f),50.0f,PidUIHorizontalArranger.HAlign.COMPRESS_CENTER,PidUIHorizontalArranger.VAlign.TOP));
		
		for(int i = 0; i < _controllerStates.Length; i++)
		{
			// A slot with no logged-in user's controller keeps id -1, which PidUIController maps
			// to its base icon texture.
			int id = -1;
			if (MM.Get._userManager.GetUserController(i) != null)
			{
				id = MM.Get._userManager.GetUserController(i).GetHardwareID();
			}
			
			PidUIVerticalArranger controllerHolder = controllerContainer.AddElement(new PidUIVerticalArranger(new Rect(0.0f,0.0f,-1.0f,-1.0f),2f,PidUIVerticalArranger.HAlign.CENTER,PidUIVerticalArranger.VAlign.COMPRESS_TOP));
			_controllerStateItems[i] = controllerHolder.AddElement(new PidUIController(_iconSize*.7f,GetControllerStateColor(i),id));
			_controllerTextItems[i] = controllerHolder.AddElement(MainMenuBase.DefaultTextElement(GetControllerStateText(i),.6f,PidGUI.TextColor));
		}
		
		PidUIHorizontalSelection menu = topLevel.AddElement( MainMenuBase.DefaultHorizontalMenu(.7f) );

		_buttonContinue = menu.AddButton(MainMenuBase.GetString("controller_disconnected_continue",Localize.Type.System), OnContinueGame);

		//disable continue until controller is plugged in
		_buttonContinue.Usable = false;
		
		menu.AddButton(MainMenuBase.GetString("controller_disconnected_exit",Localize.Type.System), OnExitGame);
	}

	/// <summary>
	/// NaN marks "no frame yet", so the first update measures a delta of zero instead of time since
	/// startup.
	/// </summary>
	float _last = float.NaN;
	float _highlight;
	protected override void VisibleUpdate(Controller c)
	{
		if (float.IsNaN(_last))
			_last = Time.realtimeSinceStartup;
		float delta = Time.realtimeSinceStartup - _last;
		_last = Time.realtimeSinceStartup;
		// Real time is used so the flash still fades when game time is paused. The highlight falls
		// by 1 per second and is clamped at 0; for example, 1 drops to 0.75 after 0.25 s.
		_highlight = Mathf.Clamp01(_highlight - delta);
		
		// Linear blend from the normal colour toward red; at _highlight 0.75 the result is 25%
		// text colour plus 75% red.
		_notificationElement.Tint = ((1f - _highlight) * PidGUI.TextColor) + (_highlight * HighlightColor);
		// Only disconnected slots flash, so connected icons keep their normal colour.
		for(int i = 0; i < _numNeededControllers; i++)
		{
			if (!_controllerStates[i])
			{
				_controllerStateItems[i].Tint = ((1f - _highlight) * GetControllerStateColor(i)) + (_highlight * HighlightColor);
			}
		}
	}

	/// <summary>
	/// The connection check is repeated here rather than trusting the button state. A failed press
	/// restarts the flash at full strength.
	/// </summary>
	void OnContinueGame(PidUIMenuButton button, Controller c)
	{
		bool allConnected = true;
		foreach(bool b in _controllerStates)
		{
			if (!b)
			{
				allConnected = false;	
			}
		}
		if (!allConnected)
		{
			MM.Get._audioManager.PlaySound((AudioClip)Resources.Load("Sounds/GUI/controller_fail_GUI"), false);
			_highlight = 1f;				
		}
		else
		{
			Complete();
		}
	}
	
    
	/// <summary>
	/// The confirmation menu is pushed on top with OnResetGameConfirmation as its close handler.
	/// </summary>
	void OnExitGame(PidUIMenuButton button, Controller c)
	{
		MM.Get._menuManager.PushMenu(new SimpleConfirmationMenu(MainMenuBase.GetString("query_exit_game",Localize.Type.System),
			MainMenuBase.GetString("query_exit_game_ok",Localize.Type.System),
			MainMenuBase.GetString("query_exit_game_cancel",Localize.Type.System)),-1,OnResetGameConfirmation);
	}
    
	void OnResetGameConfirmation(MenuBase menu)
	{
		SimpleConfirmationMenu confirmMenu = (SimpleConfirmationMenu)menu;
		// Only a confirmed result resets the game; cancelling just closes the confirmation and
		// leaves this menu in place.
		if (confirmMenu._result)
		{
			MM.Get.ResetGame();
		}
	}
}
