/*
 * Polls Unity key and axis input for a set of per-event mappings and exposes the results as
 * buttons and axes. SetMapping stores one mapping per InputEvent. Update must run once per frame
 * to refresh each mapping's held, pressed, released and analog values, and the getters read only
 * those cached values, filtered by the enable checks. Buttons are translated to events by
 * GetButtonEvent, and axes are built from pairs of events, for example HORIZONTAL as RIGHT minus
 * LEFT. While a menu is open, a key that the hardware menu controller also binds reads as
 * released.
 */
#pragma warning disable 0618

using System.Collections.Generic;
using UnityEngine;

public class CustomController : Controller
{
	/// <summary>
	/// Per-event snapshot rebuilt on every Update. _buttonDown and _buttonUp are true only for the
	/// Update in which the held state changed, and _axis stays within 0 to 1.
	/// </summary>
	private struct KeyAxisState
	{
		public bool _buttonUp;

		public bool _buttonDown;

		public bool _button;

		public float _axis;

		public InputLayout.InputEvent _event;

		public KeyAxisMapping _mapping;
	}

	/// <summary>
	/// When both global flags are set, _enableAllInput wins, because ButtonEnabled and AxisEnabled
	/// test it first.
	/// </summary>
	private bool _disableAllInput;

	private bool _enableAllInput;

	/// <summary>
	/// A missing entry counts as enabled, so only an explicit false disables an axis or button.
	/// </summary>
	private Dictionary<InputLayout.Axis, bool> _axesEnabled = new Dictionary<InputLayout.Axis, bool>();

	private Dictionary<InputLayout.Button, bool> _buttonsEnabled = new Dictionary<InputLayout.Button, bool>();

	private Dictionary<InputLayout.InputEvent, KeyAxisState> _mappings = new Dictionary<InputLayout.InputEvent, KeyAxisState>();

	private int _hardwareID;

	public int HardwareId
	{
		get
		{
			return this._hardwareID;
		}
		set
		{
			this._hardwareID = value;
		}
	}

	public void SetMapping(InputLayout.InputEvent e, KeyAxisMapping mapping)
	{
		// Replacing a mapping resets its cached state. If the key is already held, the next Update
		// therefore sees a released-to-held change and raises _buttonDown.
		KeyAxisState key = default(KeyAxisState);
		key._event = e;
		key._mapping = mapping;
		this._mappings[e] = key;
	}

	public KeyAxisMapping GetMapping(InputLayout.InputEvent e)
	{
		KeyAxisState value;
		if (!this._mappings.TryGetValue(e, out value))
		{
			// An unmapped event reports a mapping with KeyCode.None instead of null.
			return new KeyAxisMapping(KeyCode.None);
		}
		return value._mapping;
	}

	private KeyAxisState GetKeyAxisState(InputLayout.InputEvent e)
	{
		KeyAxisState value;
		if (!this._mappings.TryGetValue(e, out value))
		{
			// The default state makes an unmapped event read as released, with an axis of 0.
			return default(KeyAxisState);
		}
		return value;
	}

	public override void SetAllInputEnabled(bool enabled)
	{
		this._enableAllInput = enabled;
	}

	public override void SetAllInputDisabled(bool enabled)
	{
		this._disableAllInput = enabled;
	}

	public override void SetButtonEnabled(InputLayout.Button button, bool enabled)
	{
		this._buttonsEnabled[button] = enabled;
	}

	public override void SetAxisEnabled(InputLayout.Axis axis, bool enabled)
	{
		this._axesEnabled[axis] = enabled;
	}

	public override Vector3 GetDirection()
	{
		return new Vector3(this.GetAxis(InputLayout.Axis.HORIZONTAL), this.GetAxis(InputLayout.Axis.VERTICAL), 0f);
	}

	public override float GetAxis(InputLayout.Axis axis)
	{
		if (!this.AxisEnabled(axis))
		{
			return 0f;
		}
		switch (axis)
		{
		case InputLayout.Axis.HORIZONTAL:
			// Each side is a 0 to 1 magnitude, so opposite events cancel out. RIGHT 1 with LEFT 1
			// gives 0, and RIGHT 0.8 alone gives 0.8.
			return this.GetKeyAxisState(InputLayout.InputEvent.RIGHT)._axis - this.GetKeyAxisState(InputLayout.InputEvent.LEFT)._axis;
		case InputLayout.Axis.VERTICAL:
			return this.GetKeyAxisState(InputLayout.InputEvent.UP)._axis - this.GetKeyAxisState(InputLayout.InputEvent.DOWN)._axis;
		case InputLayout.Axis.INVENTORY:
			return this.GetKeyAxisState(InputLayout.InputEvent.INVENTORY)._axis;
		case InputLayout.Axis.ITEMS:
			// ITEM1 counts as the positive side and ITEM2 as the negative side.
			return this.GetKeyAxisState(InputLayout.InputEvent.ITEM1)._axis - this.GetKeyAxisState(InputLayout.InputEvent.ITEM2)._axis;
		default:
			return 0f;
		}
	}

	public override bool GetButton(InputLayout.Button button)
	{
		InputLayout.InputEvent buttonEvent = this.GetButtonEvent(button);
		// A button whose event converts to zero reads as not pressed, before any enable check
		// runs.
		if (buttonEvent != 0)
		{
			if (!this.ButtonEnabled(button))
			{
				return false;
			}
			return this.GetKeyAxisState(buttonEvent)._button;
		}
		return false;
	}

	public override bool GetButtonDown(InputLayout.Button button)
	{
		InputLayout.InputEvent buttonEvent = this.GetButtonEvent(button);
		if (buttonEvent != 0)
		{
			if (!this.ButtonEnabled(button))
			{
				return false;
			}
			return this.GetKeyAxisState(buttonEvent)._buttonDown;
		}
		return false;
	}

	public override bool GetButtonUp(InputLayout.Button button)
	{
		InputLayout.InputEvent buttonEvent = this.GetButtonEvent(button);
		if (buttonEvent != 0)
		{
			if (!this.ButtonEnabled(button))
			{
				return false;
			}
			return this.GetKeyAxisState(buttonEvent)._buttonUp;
		}
		return false;
	}

	public override int GetHardwareID()
	{
		return this._hardwareID;
	}

	public override bool ButtonEnabled(InputLayout.Button button)
	{
		// With hardware ID 1, input is blocked unless the game is in play and the play mode is
		// BOY_AND_GIRL. This check comes before every enable flag and overrides them all.
		if (this._hardwareID == 1 && (!MM.Get.InGameState() || MM.Get._gameManager.CurrentPlayMode != GameManager.PlayMode.BOY_AND_GIRL))
		{
			return false;
		}
		// MENU skips both global flags and depends only on its own _buttonsEnabled entry, so
		// disabling all input leaves the menu button working.
		if (button != InputLayout.Button.MENU)
		{
			if (this._enableAllInput)
			{
				return true;
			}
			if (this._disableAllInput)
			{
				return false;
			}
		}
		if (!this._buttonsEnabled.ContainsKey(button))
		{
			return true;
		}
		return this._buttonsEnabled[button];
	}

	public override bool AxisEnabled(InputLayout.Axis axis)
	{
		if (this._hardwareID == 1 && (!MM.Get.InGameState() || MM.Get._gameManager.CurrentPlayMode != GameManager.PlayMode.BOY_AND_GIRL))
		{
			return false;
		}
		// Unlike buttons, every axis follows the global flags.
		if (this._enableAllInput)
		{
			return true;
		}
		if (this._disableAllInput)
		{
			return false;
		}
		if (!this._axesEnabled.ContainsKey(axis))
		{
			return true;
		}
		return this._axesEnabled[axis];
	}

	private InputLayout.InputEvent GetButtonEvent(InputLayout.Button b)
	{
		// CANCEL shares the BEAMCANCEL event, OK shares JUMP, and SOUVENIRS shares INTERACT, so
		// each pair reads the same mapping.
		switch (b)
		{
		case InputLayout.Button.BEAMCANCEL:
			return InputLayout.InputEvent.BEAMCANCEL;
		case InputLayout.Button.CANCEL:
			return InputLayout.InputEvent.BEAMCANCEL;
		case InputLayout.Button.DOWN:
			return InputLayout.InputEvent.DOWN;
		case InputLayout.Button.INTERACT:
			return InputLayout.InputEvent.INTERACT;
		case InputLayout.Button.INVENTORY:
			return InputLayout.InputEvent.INVENTORY;
		case InputLayout.Button.ITEM1:
			return InputLayout.InputEvent.ITEM1;
		case InputLayout.Button.ITEM2:
			return InputLayout.InputEvent.ITEM2;
		case InputLayout.Button.JUMP:
			return InputLayout.InputEvent.JUMP;
		case InputLayout.Button.LEFT:
			return InputLayout.InputEvent.LEFT;
		case InputLayout.Button.MENU:
			return InputLayout.InputEvent.MENU;
		case InputLayout.Button.OK:
			return InputLayout.InputEvent.JUMP;
		case InputLayout.Button.RIGHT:
			return InputLayout.InputEvent.RIGHT;
		case InputLayout.Button.SOUVENIRS:
			return InputLayout.InputEvent.INTERACT;
		case InputLayout.Button.THROW:
			return InputLayout.InputEvent.THROW;
		case InputLayout.Button.UP:
			return InputLayout.InputEvent.UP;
		default:
			return InputLayout.InputEvent.NONE;
		}
	}

	private static bool IsOverrideMapping(KeyAxisMapping mapping)
	{
		// Returns true only while a menu is open and the hardware menu controller binds the same
		// key. Update then treats that mapping as released, or as axis 0.
		if (MM.Get._menuManager.IsMenuOpen() && MM.Get._controllerManager.GetHWMenuController().IsKeyBound(mapping.Key))
		{
			return true;
		}
		return false;
	}

	public void Update()
	{
		// The keys are copied first so that the loop can write each entry back into _mappings
		// while it iterates.
		List<InputLayout.InputEvent> list = new List<InputLayout.InputEvent>(this._mappings.Keys);
		foreach (InputLayout.InputEvent item in list)
		{
			KeyAxisState value = this._mappings[item];
			KeyAxisState keyAxisState;
			// The new state keeps only the event and the mapping, so both edge flags start false
			// on every Update. The variable value still holds last frame's _button for edge
			// detection.
			keyAxisState = new KeyAxisState
			{
				_event = value._event,
				_mapping = value._mapping
			};
			// A mapping with a key is digital. Every other mapping reads the Unity axis named by
			// the mapping.
			if (keyAxisState._mapping.Key != KeyCode.None)
			{
				if (!CustomController.IsOverrideMapping(keyAxisState._mapping))
				{
					keyAxisState._button = Input.GetKey(keyAxisState._mapping.Key);
				}
				else
				{
					keyAxisState._button = false;
				}
				if (value._button && !keyAxisState._button)
				{
					keyAxisState._buttonUp = true;
				}
				else if (!value._button && keyAxisState._button)
				{
					keyAxisState._buttonDown = true;
				}
				// A digital mapping gives an axis of 1 while held and 0 otherwise.
				keyAxisState._axis = ((!keyAxisState._button) ? 0f : 1f);
			}
			else
			{
				if (!CustomController.IsOverrideMapping(keyAxisState._mapping))
				{
					keyAxisState._axis = Input.GetAxis(keyAxisState._mapping.Axis);
				}
				else
				{
					keyAxisState._axis = 0f;
				}
				// AxisPositive chooses which half of the raw axis counts. With a raw value of
				// -0.9, a positive mapping gives 0 and a negative mapping gives 0.9.
				if (keyAxisState._mapping.AxisPositive)
				{
					keyAxisState._axis = Mathf.Clamp01(keyAxisState._axis);
				}
				else
				{
					keyAxisState._axis = Mathf.Clamp01(0f - keyAxisState._axis);
				}
				// Above 0.7 the analog value also counts as held, so it can raise button edges.
				// For example, 0.9 after 0.5 sets _buttonDown, and 0.5 after 0.9 sets _buttonUp.
				if (keyAxisState._axis > 0.7f)
				{
					keyAxisState._button = true;
				}
				else
				{
					keyAxisState._button = false;
				}
				if (value._button && !keyAxisState._button)
				{
					keyAxisState._buttonUp = true;
				}
				else if (!value._button && keyAxisState._button)
				{
					keyAxisState._buttonDown = true;
				}
			}
			this._mappings[item] = keyAxisState;
		}
	}
}
