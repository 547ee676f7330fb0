/*
 * Keeps a fixed pair of user slots, each with a virtual controller, a logged-in flag, a
 * disconnected flag and a pending status callback. LogInUser queues a slot, and InternalUpdate
 * polls each queued slot every frame, locking it and firing callbacks when the poll reports
 * LoggedIn. Logouts notify the slot's callback, then the global OnUserStatusUpdate event, whose
 * built-in handler resets the game when user 0 leaves. Controller disconnects open a
 * ControllerDisconnectMenu that is rebuilt after closing while any user is still flagged. Trial
 * status can be forced from the editor interface.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UserManager : StaticManager
{
	/// <summary>
	/// Public status reported to callbacks; the internal enum adds Progressing for polls that have
	/// not finished.
	/// </summary>
	public enum LoginProgress
	{
		Cancelled,
		LoggedIn,
		LoggedOut,
	}

	private enum LoginProgressInternal
	{
		LoggedIn,
		LoggedOut,
		Progressing,
	}

	public delegate void UserStatusCallback(int index, LoginProgress status);
	public UserStatusCallback OnUserStatusUpdate;
	
	private class PlatformUserData
	{
		public PlatformUserData() {  }
	}
	
	private struct User
	{
		/// <summary>
		/// True only once a login has completed; GetUserController and IsUserReady depend on it.
		/// </summary>
		public bool _lock;
		public bool _disconnected;
		public int _index;
		public VirtualController _controller;
		public UserStatusCallback _callback;
		public PlatformUserData _platformData;
	}
	private User[] _users;
	
	// List of users in the Logging in state
	private List<int> _currentlyLoggingInUsers = new List<int>();
	
	public const int NumUsers = 2;
	
	public bool ExplicitLogOut { get { return _explicitLogOut; } }
	
	private bool _showUserStatus;
	private bool _initialized = false;
	private bool _inUI = true;
	private bool _explicitLogOut = false;
	
	private ControllerDisconnectMenu _disconnectMenu = null;

	bool _isTrial;
	bool _knowIfTrial;
	float _knowIfTrialTimstamp;

	private bool _inTransparentUI;
	
	/// <summary>
	/// Must run before any other member, since _users is null until here. _forceFull is checked
	/// after _forceDemo, so it wins when both are set.
	/// </summary>
	public override void Initialize()
	{
		_users = new User[NumUsers];
		for (int i = 0; i < NumUsers; i++)
		{
			_users[i]._index = i;
			_users[i]._lock = false;
			_users[i]._controller = new VirtualController();
			_users[i]._platformData = new PlatformUserData();
		}
		
		// This is the handler for the only non-originating 
		// OnUserStatusUpdate events
		OnUserStatusUpdate += OnMainUserSignOut;

		PlatformInit();
		
		_initialized = true;

		if (EditorInterface.Get._forceDemo)
		{
			_isTrial = true;
		}

		if (EditorInterface.Get._forceFull)
		{
			_isTrial = false;
		}

		// Register rendering hook
		MM.Get.RegisterGUIHook(1000,new MM.BasicDelegate(OnGUI));
	}
	
	/// <summary>
	/// Any nonzero stored value counts as unlocked; a missing key reads as 0, meaning locked.
	/// </summary>
	public bool HardUnlocked
	{
		get 
		{
			int difficulty = PidPlayerPrefs.Get.GetInt(PC_HARD_UNLOCK_KEY,0);
			if (difficulty != 0) 
			{
				return true;
			} 
			else 
			{
				return false;
			}
		}
	}
	
	public void UnlockHard()
	{
		PidPlayerPrefs.Get.SetInt(PC_HARD_UNLOCK_KEY,1);
		PidPlayerPrefs.Get.Save();
	}
	
	const string PC_HARD_UNLOCK_KEY = "HARD_DIFFICULTY_UNLOCKED";
	
	/// <summary>
	/// Locked users get the global LoggedOut event first and then their own callback, before the
	/// slots are replaced. The fresh structs also clear every disconnected flag, and the disconnect
	/// menu reference is dropped.
	/// </summary>
	public override void Reset()
	{
		User[] oldUsers = _users;
		_users = new User[NumUsers];
		for (int i = 0; i < NumUsers; i++)
		{
			if (oldUsers != null && oldUsers[i]._lock && OnUserStatusUpdate!=null)
			{
				OnUserStatusUpdate(i,LoginProgress.LoggedOut);
			}

			if (oldUsers != null && oldUsers[i]._callback != null && oldUsers[i]._lock)
			{
				oldUsers[i]._callback(i,LoginProgress.LoggedOut);
			}
			
			_users[i]._index = i;
			_users[i]._lock = false;
			_users[i]._controller = new VirtualController();
			_users[i]._platformData = new PlatformUserData();
		}
		
		PlatformReset();
		
		_currentlyLoggingInUsers.Clear();
		
		_disconnectMenu = null;
		_initialized = true;
	}
	
	/// <summary>
	/// Returns null for any slot not yet locked, including one whose login is still pending.
	/// </summary>
	public VirtualController GetUserController(int index)
	{
		if (_users[index]._lock)
		{
			return _users[index]._controller;
		}
		else
		{
			return null;
		}
	}
	
	public void LogOutUser(int index)
	{
		LogOutUser(index,true);
	}
	
	/// <summary>
	/// exp is visible through ExplicitLogOut only while the callbacks run, and OnMainUserSignOut
	/// uses it to decide whether to show a warning. Callbacks run before the lock is cleared, so
	/// handlers still see the user as logged in.
	/// </summary>
	public void LogOutUser(int index, bool exp)
	{
		if (!_users[index]._lock)
			return;

		UserStatusCallback callback = _users[index]._callback;
		_explicitLogOut = exp;
		if (callback != null)
		{
			callback(index, LoginProgress.LoggedOut);
		}
		if (OnUserStatusUpdate!=null)
		{
			OnUserStatusUpdate(index, LoginProgress.LoggedOut);
		}
		_explicitLogOut = false;
			
		_users[index]._lock = false;
		_users[index]._controller.SetControllers(null);
		_users[index]._callback = null;
	}
	
	/// <summary>
	/// If the slot is already locked, the new callback gets LoggedIn at once; if it is already
	/// pending, the new callback gets Cancelled and the pending one stays. Otherwise the slot's
	/// controllers are replaced by this single controller and the index is queued for
	/// InternalUpdate.
	/// </summary>
	public void LogInUser(int index, Controller controller, UserStatusCallback callback)
	{
		if (controller == null)
		{
			throw new Exception("invalid controller");
		}
		
		if (_users[index]._lock)
		{
			Debug.Log("User already logged in!");
			if (callback != null)
				callback(index, LoginProgress.LoggedIn);
			return;
		}
		
		if (_currentlyLoggingInUsers.Contains(index))
		{
			Debug.Log("User already logging in!");
			if (callback != null)
				callback(index, LoginProgress.Cancelled);
			return;
		}
		
		_users[index]._controller.SetControllers(new Controller[0]);
		_users[index]._controller.AddController(controller);
		_users[index]._callback = callback;
		_currentlyLoggingInUsers.Add(index);
	}
	
	public bool IsUserReady(int index)
	{
		return _users[index]._lock;
	}
	
	public bool IsUserSignedIn(int index, bool online)
	{
		// Reports only user 0 as signed in, whatever the online flag.
		return index == 0 ? true : false;
	}
	
	// this routine has to exist to show up as a delegate.
	static void OnMainUserSignOut(int playerIndex, LoginProgress signedIn)
	{
		// Only user 0 logging out triggers a reset; a logout that was not explicit also pushes the
		// sign-in-changed notice after the reset.
		if (playerIndex == 0 && signedIn == LoginProgress.LoggedOut)
		{
			if (!MM.Get._userManager.ExplicitLogOut)
			{
				MM.Get.ResetGame(OnResetGameShowSignInChangeWarning);
			}
			else
			{
				MM.Get.ResetGame();
			}
		}
	}

	public static void OnResetGameShowSignInChangeWarning()
	{
		MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(Localize.Get("warning_sign_in_status_changed",Localize.Type.System)));
	}

	/// <summary>
	/// Uses the explicit overload, so logging out user 0 here resets without the warning.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < NumUsers; i++)
		{
			LogOutUser(i);
		}
	}
	
	public void SetUserUIStatus(bool show)
	{
		_showUserStatus = show;
	}
	
	/// <summary>
	/// A change to the editor demo or full flag resets the game and skips login polling for that
	/// frame.
	/// </summary>
	public override void InternalUpdate(float time, float deltaTime)
	{
		// Start Trial Hack
		if (EditorInterface.Get._forceDemo && !_isTrial && !EditorInterface.Get._forceFull)
		{
			_isTrial = true;
			MM.Get.ResetGame();
			return;
		}

		if (EditorInterface.Get._forceFull && _isTrial && !EditorInterface.Get._forceDemo)
		{
			_isTrial = false;
			MM.Get.ResetGame();
			return;
		}
		// End Trial Hack

		List<int> listCopy = new List<int>(_currentlyLoggingInUsers);
	
		foreach (int i in listCopy)
		{
			{
				// Passed by ref so a poll can change the struct stored in the array. A Progressing
				// result matches no case and keeps the slot queued for the next frame.
				LoginProgressInternal status = UpdateLoginProgress(ref _users[i]);
				switch (status)
				{
				case LoginProgressInternal.LoggedOut:
					_currentlyLoggingInUsers.Remove(i);
					if (_users[i]._lock)
					{
						Debug.Log("user logged out but already locked!");
						LogOutUser(i);
					}
					else
					{
						Debug.Log("user logged out but not locked yet!");
						if (_users[i]._callback != null)
						{
							_users[i]._callback(i, LoginProgress.Cancelled);
						}
						if (OnUserStatusUpdate!=null)
						{
							OnUserStatusUpdate(i, LoginProgress.Cancelled);
						}
						_users[i]._controller.SetControllers(null);
						_users[i]._callback = null;
					}
					break;
				case LoginProgressInternal.LoggedIn:
					_currentlyLoggingInUsers.Remove(i);
					// The per-user callback is fired once and then cleared, so a later LogOutUser
					// only raises the global event.
					if (!_users[i]._lock)
					{
						_users[i]._lock = true;
						if (_users[i]._callback != null)
						{
							_users[i]._callback(i, LoginProgress.LoggedIn);
							_users[i]._callback = null;
						}
						if (OnUserStatusUpdate!=null)
						{
							OnUserStatusUpdate(i, LoginProgress.LoggedIn);
						}
					}
					break;
				}
			}
		}
	}
	
	public delegate void Callback();
	/// <summary>
	/// Records false synchronously before calling cb, and marks trial status as known with a
	/// real-time timestamp; editor overrides keep _isTrial unchanged.
	/// </summary>
	public void GetIsTrial(Callback cb)
	{
		IsTrialCallback(false);
		cb();
	}
	void IsTrialCallback(bool b)
	{
		if (!EditorInterface.Get._forceDemo && !EditorInterface.Get._forceFull)
		{
			_isTrial = b;
		}
		_knowIfTrial = true;
		_knowIfTrialTimstamp = Time.realtimeSinceStartup;
	}
	public bool IsTrial()
	{
		return _isTrial;
	}
	public bool KnowIfTrialHack()
	{
		return _knowIfTrial;
	}
	public float KnowIfTrialTimestampHack()
	{
		return _knowIfTrialTimstamp;
	}
	
	public void PurchaseGame()
	{
		PurchaseGame(0);
	}
	
	public void PurchaseGame(int user)
	{
	}

	private string GetUserStatusString(ref User user)
	{
		string s = string.Empty;
		
		s += "User  " + user._index + " Status:";
		if (user._controller != null)
		{
			s += "controller: " + user._controller.GetHardwareID() + " "; 
		}
		else
		{
			s += "controller: (none) ";
		}
		s += "active: " + user._lock + " ";
		
		return s;
	}
	
	public void OnGUI()
	{
		if (_showUserStatus && _initialized)
		{
			for (int i = 0; i < NumUsers; i++)
			{
				// One 20-pixel row per user, starting at y = 400.
				PidGUI.Label(new Rect(10,400 + (20 * i),500,200),GetUserStatusString(ref _users[i]));
			}
		}
	}
		
	public override void OnDestroy()
	{
		// Frees a new delegate for the same method, which compares equal to the one registered in
		// Initialize.
		MM.Get.FreeGUIHook(new MM.BasicDelegate(OnGUI));
	}
	
	#region user connectivity stuff
	
	/// <summary>
	/// Closing the menu reopens a fresh one, with the same close handler, while any user is still
	/// flagged disconnected. The menu only lists locked users, in slot order.
	/// </summary>
	void OnControllerDisconnectClose(MenuBase menu)
	{
		_disconnectMenu = null;
		bool anydisconnects = false;
		foreach (User user in _users)
		{
			if (user._disconnected)
			{
				anydisconnects = true;
			}
		}
		
		if (!anydisconnects)
			return;
		
		int numUsers = 0;
		List<bool> states = new List<bool>();
		foreach (User user in _users)
		{
			if (user._lock)
			{
				numUsers++;
				states.Add(!user._disconnected);
			}
		}
		
		_disconnectMenu = new ControllerDisconnectMenu(numUsers,states.ToArray());
		
		MM.Get._menuManager.PushMenu(_disconnectMenu,-1,OnControllerDisconnectClose);
	}
	
	/// <summary>
	/// Only acts on a flagged user, whose flag was set together with the menu, and passes the user
	/// index straight through as the menu slot.
	/// </summary>
	public void AddControllerConnect(int id)
	{
		if (_users[id]._disconnected)
		{
			Debug.Log("controller connect");
			_disconnectMenu.SetControllerState(id,true);
			_users[id]._disconnected = false;
		}
	}
	
	/// <summary>
	/// Repeated disconnects of the same user are ignored. The first one opens the menu, and later
	/// ones update the open menu's slot.
	/// </summary>
	public void AddControllerDisconnect(int id)
	{
		if (_users[id]._disconnected)
		{
			return;
		}
		
		_users[id]._disconnected = true;
		
		if (_disconnectMenu == null)
		{
			int numUsers = 0;
			List<bool> states = new List<bool>();
			foreach (User user in _users)
			{
				if (user._lock)
				{
					numUsers++;
					states.Add(!user._disconnected);
				}
			}
			
			_disconnectMenu = new ControllerDisconnectMenu(numUsers,states.ToArray());
			
			MM.Get._menuManager.PushMenu(_disconnectMenu,-1,OnControllerDisconnectClose);
		}
		else
		{
			_disconnectMenu.SetControllerState(id,false);
		}
	}
	
	#endregion user connectivity stuff
	
	#region platform stubs

	public bool InUI {
		get {
			// Always false on PC, whatever was assigned.
			return (!Platform.IsPc()) && _inUI;
		}
		set {
			_inUI = value;
		}
	}

	public bool InTransparentUI {
		get {
			return _inTransparentUI;
		}
		set {
			_inTransparentUI = value;
		}
	}

	/// <summary>
	/// Always reports LoggedIn, so a queued login completes on the next InternalUpdate.
	/// </summary>
	LoginProgressInternal UpdateLoginProgress(ref User user)
	{
		return LoginProgressInternal.LoggedIn;
	}
	
	void PlatformInit()
	{
	}
	
	void PlatformReset()
	{
	}
	
	#endregion platform stubs
}
