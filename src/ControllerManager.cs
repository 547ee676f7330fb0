/*
 * Builds the input controllers for the running platform, and each frame updates them, reports
 * fresh key and axis presses to a listener, and works out vibration per player. On PC, two
 * remappable controllers with hardware IDs 0 and 1 get keyboard or joystick default bindings
 * depending on how many joysticks are connected. On Xbox 360 and PS3, four hardware controllers
 * get fixed layouts. All of these, with a PC menu controller placed first, are wrapped in one
 * virtual controller at index 0. Vibration sources sit in a set, and each frame their amounts per
 * player are combined by component-wise maximum, subject to pause, readiness and cooldown rules.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class ControllerManager : StaticManager
{
public enum DefaultOption
{
KeyboardDefault,
ControllerDefault,
}
public delegate void KeyPressedCallback(KeyAxisMapping key);
/// <summary>
/// Called from InternalUpdate on PC for each key pressed this frame and for each joystick axis
/// pushed past half deflection; axis events repeat every frame the axis stays deflected.
/// </summary>
public KeyPressedCallback OnAnyKeyPressed;
/// <summary>
/// The player value indexes a two-element array, so only 0 and 1 are valid and other values throw.
/// </summary>
public void SetVibrationEnabled(int player, bool enabled)
{
Debug.Log("SetVibrationEnabled ("+player+") / "+enabled);
_vibrationEnabled[player] = enabled;
}
public bool GetVibrationEnabled(int player)
{
return _vibrationEnabled[player];
}
/// <summary>
/// The getter returns true whatever was assigned, because the setter stores nothing.
/// </summary>
public bool AttractMode
{
get
{
return true;
}
set
{
}
}
public ControllerManager()
{
// Both players start at strength 2.0 with vibration enabled; InternalUpdate then eases the
// strength toward 2.0 or 0.0 depending on whether the player is alive.
_vibrationStrength = new [] {2.0F, 2.0F};
_vibrationEnabled = new [] {true, true};
// Index 0 binds arrows and letter keys, and index 1 binds the numeric keypad for a second keyboard
// player.
_defaultControlsKeyboard = new[] {
new Dictionary<InputLayout.InputEvent, KeyAxisMapping> {
{InputLayout.InputEvent.LEFT, new KeyAxisMapping(KeyCode.LeftArrow)},
{InputLayout.InputEvent.RIGHT, new KeyAxisMapping(KeyCode.RightArrow)},
{InputLayout.InputEvent.UP, new KeyAxisMapping(KeyCode.UpArrow)},
{InputLayout.InputEvent.DOWN, new KeyAxisMapping(KeyCode.DownArrow)},
{InputLayout.InputEvent.JUMP, new KeyAxisMapping(KeyCode.Z)},
{InputLayout.InputEvent.THROW, new KeyAxisMapping(KeyCode.X)},
{InputLayout.InputEvent.BEAMCANCEL, new KeyAxisMapping(KeyCode.C)},
{InputLayout.InputEvent.INTERACT, new KeyAxisMapping(KeyCode.S)},
{InputLayout.InputEvent.ITEM1, new KeyAxisMapping(KeyCode.D)},
{InputLayout.InputEvent.ITEM2, new KeyAxisMapping(KeyCode.F)},
{InputLayout.InputEvent.INVENTORY, new KeyAxisMapping(KeyCode.A)},
{InputLayout.InputEvent.MENU, new KeyAxisMapping(KeyCode.Escape)},
},
new Dictionary<InputLayout.InputEvent, KeyAxisMapping> {
{InputLayout.InputEvent.LEFT, new KeyAxisMapping(KeyCode.Keypad1)},
{InputLayout.InputEvent.RIGHT, new KeyAxisMapping(KeyCode.Keypad3)},
{InputLayout.InputEvent.UP, new KeyAxisMapping(KeyCode.Keypad5)},
{InputLayout.InputEvent.DOWN, new KeyAxisMapping(KeyCode.Keypad2)},
{InputLayout.InputEvent.JUMP, new KeyAxisMapping(KeyCode.Keypad7)},
{InputLayout.InputEvent.THROW, new KeyAxisMapping(KeyCode.Keypad8)},
{InputLayout.InputEvent.BEAMCANCEL, new KeyAxisMapping(KeyCode.Keypad9)},
{InputLayout.InputEvent.INTERACT, new KeyAxisMapping(KeyCode.KeypadDivide)},
{InputLayout.InputEvent.ITEM1, new KeyAxisMapping(KeyCode.KeypadMultiply)},
{InputLayout.InputEvent.ITEM2, new KeyAxisMapping(KeyCode.KeypadMinus)},
{InputLayout.InputEvent.INVENTORY, new KeyAxisMapping(KeyCode.Keypad4)},
{InputLayout.InputEvent.MENU, new KeyAxisMapping(KeyCode.PageUp)},
}
};
// Directions come from named axes, where false is the negative side and true the positive,
// matching how InternalUpdate reports axes; ITEM1 and ITEM2 split axis A3 by sign.
_defaultControlsController = new[] {
new Dictionary<InputLayout.InputEvent, KeyAxisMapping> {
{InputLayout.InputEvent.LEFT, new KeyAxisMapping("J1A1", false)},
{InputLayout.InputEvent.RIGHT, new KeyAxisMapping("J1A1", true)},
{InputLayout.InputEvent.UP, new KeyAxisMapping("J1A2", false)},
{InputLayout.InputEvent.DOWN, new KeyAxisMapping("J1A2", true)},
{InputLayout.InputEvent.JUMP, new KeyAxisMapping(KeyCode.Joystick1Button0)},
{InputLayout.InputEvent.THROW, new KeyAxisMapping(KeyCode.Joystick1Button2)},
{InputLayout.InputEvent.BEAMCANCEL, new KeyAxisMapping(KeyCode.Joystick1Button1)},
{InputLayout.InputEvent.INTERACT, new KeyAxisMapping(KeyCode.Joystick1Button3)},
{InputLayout.InputEvent.ITEM1, new KeyAxisMapping("J1A3", true)},
{InputLayout.InputEvent.ITEM2, new KeyAxisMapping("J1A3", false)},
{InputLayout.InputEvent.INVENTORY, new KeyAxisMapping(KeyCode.Joystick1Button6)},
{InputLayout.InputEvent.MENU, new KeyAxisMapping(KeyCode.Joystick1Button7)},
},
new Dictionary<InputLayout.InputEvent, KeyAxisMapping> {
{InputLayout.InputEvent.LEFT, new KeyAxisMapping("J2A1", false)},
{InputLayout.InputEvent.RIGHT, new KeyAxisMapping("J2A1", true)},
{InputLayout.InputEvent.UP, new KeyAxisMapping("J2A2", false)},
{InputLayout.InputEvent.DOWN, new KeyAxisMapping("J2A2", true)},
{InputLayout.InputEvent.JUMP, new KeyAxisMapping(KeyCode.Joystick2Button0)},
{InputLayout.InputEvent.THROW, new KeyAxisMapping(KeyCode.Joystick2Button2)},
{InputLayout.InputEvent.BEAMCANCEL, new KeyAxisMapping(KeyCode.Joystick2Button1)},
{InputLayout.InputEvent.INTERACT, new KeyAxisMapping(KeyCode.Joystick2Button3)},
{InputLayout.InputEvent.ITEM1, new KeyAxisMapping("J2A3", true)},
{InputLayout.InputEvent.ITEM2, new KeyAxisMapping("J2A3", false)},
{InputLayout.InputEvent.INVENTORY, new KeyAxisMapping(KeyCode.Joystick2Button6)},
{InputLayout.InputEvent.MENU, new KeyAxisMapping(KeyCode.Joystick2Button7)},
}
};
}
/// <summary>
/// Finds the custom controller whose hardware ID equals player and overwrites all twelve events
/// with that player's default set. The break stops after the first match, and an unmatched player
/// changes nothing. A matched player must be 0 or 1, because player also indexes the two-element
/// default arrays.
/// </summary>
public void SetControlsToDefaults(int player, DefaultOption option)
{
foreach (var controller in _customControllers)
{
if (controller.GetHardwareID() == player)
{
if (option == DefaultOption.KeyboardDefault)
{
foreach (var set in _defaultControlsKeyboard[player])
{
controller.SetMapping(set.Key, set.Value);
}
}
else if (option == DefaultOption.ControllerDefault)
{
foreach (var set in _defaultControlsController[player])
{
controller.SetMapping(set.Key, set.Value);
}
}
break;
}
}
}
/// <summary>
/// Returns true as soon as any binding in the chosen default set is reported by ControlsMenu as
/// already assigned, and false only when none of the twelve clash.
/// </summary>
public bool DefaultBusy(int player, DefaultOption option)
{
if (option == DefaultOption.KeyboardDefault)
{
foreach (var set in _defaultControlsKeyboard[player])
{
if (ControlsMenu.IsAlreadyAssigned(set.Value, player, set.Key))
{
return true;
}
}
}
else if (option == DefaultOption.ControllerDefault)
{
foreach (var set in _defaultControlsController[player])
{
if (ControlsMenu.IsAlreadyAssigned(set.Value, player, set.Key))
{
return true;
}
}
}
return false;
}
/// <summary>
/// Like SetControlsToDefaults, but when a default binding is already assigned, the holder reported
/// by GetAssignedPlayer gets this player's current mapping for the event, so bindings swap rather
/// than duplicate. Example: the default JUMP is Z, player 1 holds Z on THROW, and player 0 has
/// Space on JUMP; player 1's THROW becomes Space and player 0's JUMP becomes Z.
/// </summary>
public void ReplaceAll(int player, DefaultOption option)
{
foreach (var controller in _customControllers)
{
if (controller.GetHardwareID() == player)
{
if (option == DefaultOption.KeyboardDefault)
{
foreach (var set in _defaultControlsKeyboard[player])
{
int otherPlayer;
InputLayout.InputEvent inputEvent;
if (ControlsMenu.GetAssignedPlayer(set.Value, player, set.Key, out otherPlayer, out inputEvent))
{
// The current mapping must be read before it is overwritten; reversing these lines would hand the
// holder the new default instead.
KeyAxisMapping temp = GetCustomController(player).GetMapping(set.Key);
GetCustomController(otherPlayer).SetMapping(inputEvent, temp);
// GetCustomController indexes the list by position, which matches the hardware ID only because
// Initialize adds IDs 0 and 1 in that order.
GetCustomController(player).SetMapping(set.Key, set.Value);
}
else
{
controller.SetMapping(set.Key, set.Value);
}
}
}
else if (option == DefaultOption.ControllerDefault)
{
foreach (var set in _defaultControlsController[player])
{
int otherPlayer;
InputLayout.InputEvent inputEvent;
if (ControlsMenu.GetAssignedPlayer(set.Value, player, set.Key, out otherPlayer, out inputEvent))
{
KeyAxisMapping temp = GetCustomController(player).GetMapping(set.Key);
GetCustomController(otherPlayer).SetMapping(inputEvent, temp);
GetCustomController(player).SetMapping(set.Key, set.Value);
}
else
{
controller.SetMapping(set.Key, set.Value);
}
}
}
break;
}
}
}
/// <summary>
/// Applies the default set stored at index controller to the custom controller whose hardware ID is
/// player, so one player can take another's layout.
/// </summary>
public void SetControlsToDefaults(int player, int controller, DefaultOption option)
{
foreach (var con in _customControllers)
{
if (con.GetHardwareID() == player)
{
if (option == DefaultOption.KeyboardDefault)
{
foreach (var set in _defaultControlsKeyboard[controller])
{
con.SetMapping(set.Key, set.Value);
}
}
else if (option == DefaultOption.ControllerDefault)
{
foreach (var set in _defaultControlsController[controller])
{
con.SetMapping(set.Key, set.Value);
}
}
break;
}
}
}
public override void Initialize()
{
// Every list and the vibration set are recreated here, so Reset, which calls this method, discards
// existing controllers and vibration sources.
_nullController = new VirtualController();
_vibrationStack = new HashSet<IControllerVibration>();
_controllers = new List<Controller>();
_virtualControllers = new List<VirtualController>();
_customControllers = new List<CustomController>();
HWController newController = null;
InputLayout inputLayout = null;
// Xbox 360 and PS3 each get four hardware controllers with numbered layouts, PC gets two custom
// controllers, and other platforms add none here.
if (Platform.IsXbox360())
{
inputLayout = new InputLayout();
inputLayout.SetConfiguration(InputLayout.Configuration.XBOX_CONTROLLER_1);
newController = new HWController();
newController.SetInputLayout(inputLayout);
_controllers.Add(newController);
inputLayout = new InputLayout();
inputLayout.SetConfiguration(InputLayout.Configuration.XBOX_CONTROLLER_2);
newController = new HWController();
newController.SetInputLayout(inputLayout);
_controllers.Add(newController);
inputLayout = new InputLayout();
inputLayout.SetConfiguration(InputLayout.Configuration.XBOX_CONTROLLER_3);
newController = new HWController();
newController.SetInputLayout(inputLayout);
_controllers.Add(newController);
inputLayout = new InputLayout();
inputLayout.SetConfiguration(InputLayout.Configuration.XBOX_CONTROLLER_4);
newController = new HWController();
newController.SetInputLayout(inputLayout);
_controllers.Add(newController);
}
else if (Platform.IsPc())
{
CustomController cc = new CustomController();
cc.HardwareId = 0;
_customControllers.Add( cc );
_controllers.Add(cc);
cc = new CustomController();
cc.HardwareId = 1;
_customControllers.Add( cc );
_controllers.Add(cc);
// pc version takes standard keyboard mapping for player 1 when no controller is attached
if (Input.GetJoystickNames().Length == 0)
{
SetControlsToDefaults(0, DefaultOption.KeyboardDefault);
}
else
{
SetControlsToDefaults(0, DefaultOption.ControllerDefault);
}
// and tries to use keyboard for player 2 if no second controller is available
if (Input.GetJoystickNames().Length < 2)
{
// With exactly one joystick, player 0 took it, so hardware ID 1 gets the arrow-key set at index 0;
// with none it gets the keypad set at index 1; with two or more it gets the second joystick's
// bindings.
if (Input.GetJoystickNames().Length == 1)
{
SetControlsToDefaults(1, 0, DefaultOption.KeyboardDefault);
}
else
{
SetControlsToDefaults(1, DefaultOption.KeyboardDefault);
}
}
else
{
SetControlsToDefaults(1, DefaultOption.ControllerDefault);
}
}
else if (Platform.IsPs3())
{
inputLayout = new InputLayout();
inputLayout.SetConfiguration(InputLayout.Configuration.PS3_CONTROLLER_1);
newController = new HWController();
newController.SetInputLayout(inputLayout);
_controllers.Add(newController);
inputLayout = new InputLayout();
inputLayout.SetConfiguration(InputLayout.Configuration.PS3_CONTROLLER_2);
newController = new HWController();
newController.SetInputLayout(inputLayout);
_controllers.Add(newController);
inputLayout = new InputLayout();
inputLayout.SetConfiguration(InputLayout.Configuration.PS3_CONTROLLER_3);
newController = new HWController();
newController.SetInputLayout(inputLayout);
_controllers.Add(newController);
inputLayout = new InputLayout();
inputLayout.SetConfiguration(InputLayout.Configuration.PS3_CONTROLLER_4);
newController = new HWController();
newController.SetInputLayout(inputLayout);
_controllers.Add(newController);
}
VirtualController vc = null;
// small hack here, add the HW menu controllers we need because windows version takes that
// extra controller and needs to re-index the first controller to be index 1, not 0
// which the game is hardcoded to use so we can't change that, so we just always
// add these HW controllers if it is Windows because that's how it's configured
// elsewhere
vc = new VirtualController();
if( Platform.IsPc() )
{
InputLayout inputLayout2 = new InputLayout();
inputLayout2.SetConfiguration(InputLayout.Configuration.PC_MENU);
_hwMenuController = new HWController();
_hwMenuController.SetInputLayout(inputLayout2);
vc.AddController(_hwMenuController);
}
// Every platform controller joins the same virtual controller, so GetControllerCount returns 1
// after Initialize.
foreach (Controller controller in _controllers)
{
vc.AddController(controller);
}
_virtualControllers.Add(vc);
// These handlers clear vibration sources when a state is left and zero a user's vibration on
// logout or a cancelled login.
MM.Get._userManager.OnUserStatusUpdate += OnUserModeChange;
MM.Get.OnStateLeaving += OnLeaveGameState;
}
/// <summary>
/// Throws when not on PC, returns null for a negative index, and throws for an index past the two
/// custom controllers.
/// </summary>
public CustomController GetCustomController(int i)
{
if (!Platform.IsPc())
{
throw new Exception("PC ONLY");
}
if (i >= 0)
return _customControllers[i];
return null;
}
public HWController GetHWMenuController()
{
if (!Platform.IsPc())
{
throw new Exception("PC ONLY");
}
return _hwMenuController;
}
void OnLeaveGameState( StateMetaData d )
{
_vibrationStack.Clear();
}
void OnUserModeChange(int user, UserManager.LoginProgress change)
{
if (change == UserManager.LoginProgress.LoggedOut ||
change == UserManager.LoginProgress.Cancelled)
{
SetControllerVibration(user, Vector2.zero);
}
}
public override void Reset()
{
Initialize();
}
/// <summary>
/// A negative index returns a virtual controller with no controllers added instead of null; index 0
/// is the only other entry.
/// </summary>
public VirtualController GetController( int index )
{
if( index < 0 )
return _nullController;
return _virtualControllers[ index ];
}
/// <summary>
/// Unlike GetController, a negative index yields null here.
/// </summary>
public Controller GetRegularController( int index )
{
if( index < 0 )
return null;
return _controllers[ index ];
}
/// <summary>
/// Throws for Unity objects, ignores null and adds each source once; sources stay until popped or
/// until a game state is left.
/// </summary>
public void PushControllerVibration( IControllerVibration vibration )
{
if( vibration is UnityEngine.Object ) { throw new Exception("NO unity objects as vibration controllers! Dangerous due to not Garbage Collected!"); }
if (vibration != null)
if (!_vibrationStack.Contains(vibration))
_vibrationStack.Add(vibration);
}
/// <summary>
/// Popping null or a source that was never pushed does nothing.
/// </summary>
public void PopControllerVibration( IControllerVibration vibration )
{
if (vibration != null)
if (_vibrationStack.Contains(vibration))
_vibrationStack.Remove(vibration);
}
public override void InternalUpdate(float time, float deltaTime)
{
if (Platform.IsPc())
{
foreach (CustomController controller in _customControllers)
{
controller.Update();
}
if (OnAnyKeyPressed != null)
{
// Scans every KeyCode value each frame and skips the generic JoystickButton0 to 15 codes, while
// numbered codes such as Joystick1Button0 are still reported.
foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
{
if (Input.GetKeyDown(key) && !_excludedKeys.Contains(key))
{
// Checked again so that a listener clearing the delegate mid-scan stops further calls.
if (OnAnyKeyPressed != null)
{
OnAnyKeyPressed(new KeyAxisMapping(key));
}
}
}
// Polls axes J1A1 through J4A10, for example i=1, j=2 builds J2A3; Input.GetAxis throws for names
// missing from the input settings.
for (int i = 0; i < JoystickCount; ++i)
{
for (int j = 0; j < AxisCount; ++j)
{
string axis = "J" + (i + 1) + "A" + (j + 1);
float axisValue = Input.GetAxis(axis);
if (axisValue < -0.5f)
{
if (OnAnyKeyPressed != null)
{
OnAnyKeyPressed(new KeyAxisMapping(axis, false));
}
}
else if (axisValue > 0.5f)
{
if (OnAnyKeyPressed != null)
{
OnAnyKeyPressed(new KeyAxisMapping(axis, true));
}
}
}
}
}
}
// Each source advances by deltaTime before its amounts are sampled below.
foreach (IControllerVibration vibration in _vibrationStack)
{
vibration.Update(deltaTime);
}
// Builds a status line per user: V enabled, R ready, G in game state, P paused, then the strength
// and either the applied amounts or CCCC during cooldown.
var conditions = "";
for (int i = 0; i < 2; conditions += "\n", i++)
{
conditions += "User " + (i + 1) + ": ";
if (MM.Get.InLevel())
{
// The strength moves at one unit per second, so after death it falls from 2.0 to 0.0 in two
// seconds.
if (MM.Get._playerManager.IsAlive(i) == true)
{
_vibrationStrength[i] = Mathf.MoveTowards(_vibrationStrength[i], 2.0F, deltaTime);
}
else
{
_vibrationStrength[i] = Mathf.MoveTowards(_vibrationStrength[i], 0.0F, deltaTime);
}
}
conditions += _vibrationEnabled[i] ? "V" : "_";
conditions += MM.Get._userManager.IsUserReady(i) ? "R" : "_";
conditions += MM.Get.InGameState() ? "G" : "_";
conditions += (MM.Get.InGameState() && MM.Get._gameManager.IsPaused()) ? "P" : "_";
conditions += " " + string.Format(" {0:f0.00} ", _vibrationStrength[i]);
// Vibration is worked out only for users with vibration enabled who are ready; everyone else is
// set to zero.
if (_vibrationEnabled[i] && MM.Get._userManager.IsUserReady(i))
{
// While paused, vibration is forced to zero and continue skips the rest for this user; the loop's
// increment clause still appends the newline.
if (MM.Get.InGameState() && MM.Get._gameManager.IsPaused())
{
SetControllerVibration(i, Vector2.zero);
conditions += " 0.00/0.00";
continue;
}
// MaxVibrateTime is positive infinity, so elapsed time never exceeds it and the else branch runs;
// a finite limit would switch off continuous vibration past it and start the cooldown.
if (!float.IsNaN(_lastVibrateBegin[i]) && (Time.realtimeSinceStartup - _lastVibrateBegin[i]) > MaxVibrateTime)
{
SetControllerVibration(i, Vector2.zero);
_vibrateCooldown[i] = true;
conditions += " CCCC/CCCC";
}
else
{
// Sources are combined by taking the larger x and the larger y separately, not by summing:
// (0.3,0.8) and (0.6,0.2) give (0.6,0.8), and no sources leaves zero.
Vector2 total = Vector2.zero;
foreach (IControllerVibration vibration in _vibrationStack)
{
Vector2 amount = vibration.GetVibration(i);
total = new Vector2(Mathf.Max(amount.x, total.x), Mathf.Max(amount.y, total.y));
}
SetControllerVibration(i, total);
conditions += " " + string.Format(" {0:f0.00}/{1:f0.00}", total.x, total.y);
}
}
else
{
SetControllerVibration(i, Vector2.zero);
conditions += " 0.00/0.00";
}
}
}
/// <summary>
/// Applies one amount to each of the two users who is ready.
/// </summary>
void SetControllerVibration(Vector2 amount)
{
for (int i = 0; i < 2; i++)
{
if (MM.Get._userManager.IsUserReady(i))
{
SetControllerVibration(i, amount);
}
}
}
/// <summary>
/// Updates the player's timing fields from the sum x+y. During cooldown, a nonzero request within
/// VibrateCooldownTime of the last stop returns early, and a later one clears the cooldown.
/// Example: with the stop at 10.0s, a request at 12.0s is dropped because 15.0 &gt; 12.0, while one
/// at 16.0s clears the cooldown.
/// </summary>
void SetControllerVibration(int player, Vector2 amount)
{
float totalAmount = amount.x + amount.y;
if ((totalAmount > 0.0f) && _vibrateCooldown[player] && (_lastVibrateStop[player] + VibrateCooldownTime) > Time.realtimeSinceStartup)
{
return;
}
if ((totalAmount > 0.0f) && _vibrateCooldown[player])
{
_vibrateCooldown[player] = false;
}
// A rise above float.Epsilon with no running period records the begin time and clears stop, and a
// drop with no recorded stop does the reverse, so repeated equal requests change nothing.
if ((totalAmount > float.Epsilon) && float.IsNaN(_lastVibrateBegin[player]))
{
_lastVibrateBegin[player] = Time.realtimeSinceStartup;
_lastVibrateStop[player] = float.NaN;
}
else if ((totalAmount <= float.Epsilon) && float.IsNaN(_lastVibrateStop[player]))
{
_lastVibrateBegin[player] = float.NaN;
_lastVibrateStop[player] = Time.realtimeSinceStartup;
}
}
public int GetControllerCount()
{
return _virtualControllers.Count;
}
public int GetRegularCount()
{
return _controllers.Count;
}
public override void OnDestroy()
{
}
/// <summary>
/// Returned by GetController for negative indexes.
/// </summary>
VirtualController _nullController;
HWController _hwMenuController;
List<Controller> _controllers;
List<VirtualController> _virtualControllers;
List<CustomController> _customControllers;
HashSet<IControllerVibration> _vibrationStack;
/// <summary>
/// Each array holds two default sets, selected by index 0 or 1.
/// </summary>
readonly Dictionary<InputLayout.InputEvent, KeyAxisMapping>[] _defaultControlsKeyboard;
readonly Dictionary<InputLayout.InputEvent, KeyAxisMapping>[] _defaultControlsController;
// behavior to eliminate vibration pulses that only last a tiny fraction of a second
private const int JoystickCount = 4;
private const int AxisCount = 10;
private const float MaxVibrateTime = float.PositiveInfinity;
/// <summary>
/// Seconds a player must wait after a stop before vibrating again once a cooldown has begun.
/// </summary>
private const float VibrateCooldownTime = 5.0f;
private const float PostDeathPlayerVibrationTime = 2.0f;
private float[] _vibrationStrength;
private bool[] _vibrationEnabled;
private static readonly HashSet<KeyCode> _excludedKeys = new HashSet<KeyCode>
{
KeyCode.JoystickButton0,
KeyCode.JoystickButton1,
KeyCode.JoystickButton2,
KeyCode.JoystickButton3,
KeyCode.JoystickButton4,
KeyCode.JoystickButton5,
KeyCode.JoystickButton6,
KeyCode.JoystickButton7,
KeyCode.JoystickButton8,
KeyCode.JoystickButton9,
KeyCode.JoystickButton10,
KeyCode.JoystickButton11,
KeyCode.JoystickButton12,
KeyCode.JoystickButton13,
KeyCode.JoystickButton14,
KeyCode.JoystickButton15,
};
private bool[] _vibrateCooldown = new bool[] {false, false};
/// <summary>
/// NaN means no running period for begin and no recorded stop for stop; SetControllerVibration
/// never leaves both values set at once.
/// </summary>
private float[] _lastVibrateBegin = new float[] {float.NaN, float.NaN};
private float[] _lastVibrateStop = new float[] {float.NaN, float.NaN};
}
