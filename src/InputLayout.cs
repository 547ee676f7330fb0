/*
 * Maps logical game axes and buttons onto Unity Input Manager axis names and KeyCodes, and answers
 * input queries through that mapping. SetConfiguration clears and refills the two binding tables
 * for one of a fixed set of keyboard, shared-keyboard and gamepad layouts, and records which
 * controller slot the layout uses. GetAxis, GetDirection and the GetButton family look up the
 * binding, pass it through AxisEnabled or ButtonEnabled, and only then poll UnityEngine.Input.
 * Until SetConfiguration has been called the tables are empty, so every query returns 0 or false.
 * The public enable flags and the two global switches are read on every query, so changes take
 * effect at once.
 */
using UnityEngine;

using System;
using System.Collections.Generic;


public class InputLayout
{
    /// <summary>
    /// Global switch that turns off every axis and every button except MENU. It is checked after
    /// _enableAllInput, so when both are true input stays enabled.
    /// </summary>
    public bool _disableAllInput = false;
    /// <summary>
    /// Global switch that enables every bound axis and every bound button except MENU, whatever the
    /// per-control flags say. An axis with an empty name stays disabled even then.
    /// </summary>
    public bool _enableAllInput = false;

    /// <summary>
    /// Controller slot of the current configuration: -1 for the keyboard layouts and for NONE, 0 to
    /// 3 for the controller layouts. SetConfiguration resets it before choosing a case.
    /// </summary>
    public int _hardwareID = -1;

    /// <summary>
    /// Per-axis and per-button enable flags, filled by the constructor with true for every enum
    /// value. The Enabled checks index them directly, so removing a key would make queries for that
    /// control throw KeyNotFoundException.
    /// </summary>
    public Dictionary<Axis, bool> _axesEnabled;
    public Dictionary<Button, bool> _buttonsEnabled;

    /// <summary>
    /// Logical axis to Unity Input Manager axis name. A missing key and an empty name both make the
    /// axis read as 0.
    /// </summary>
    protected Dictionary<Axis, string> _axes;
    /// <summary>
    /// Logical button to the keys that trigger it; any one of the listed keys counts as the button.
    /// </summary>
    protected Dictionary<Button, ButtonScheme> _buttons;

    // to allow dynamicness
    private Configuration _previousConfiguration;

    /// <summary>
    /// Creates empty binding tables and marks every axis and button enabled; no control is bound
    /// until SetConfiguration is called.
    /// </summary>
    public InputLayout()
    {
        _axes = new Dictionary<Axis, string>();
        _buttons = new Dictionary<Button, ButtonScheme>();

        _axesEnabled = new Dictionary<Axis, bool>();
        _buttonsEnabled = new Dictionary<Button, bool>();
        foreach (Axis ax in Enum.GetValues(typeof(Axis)))
            _axesEnabled.Add(ax, true);
        foreach (Button but in Enum.GetValues(typeof(Button)))
            _buttonsEnabled.Add(but, true);

        if (_previousConfiguration != Configuration.NONE)
        {
            Debug.LogWarning("reloading controller configuration");
            SetConfiguration(_previousConfiguration);
        }
    }
    
    /// <summary>
    /// Returns the first KeyCode bound to a button, for example Z for OK under PC_SOLO, where OK
    /// lists Z then Return. For an unbound button TryGetValue yields a default ButtonScheme whose
    /// _keys is null; that case and an empty key list both fall back to KeyCode.A, which under
    /// PC_SOLO is also the real INVENTORY key.
    /// </summary>
    public KeyCode GetButtonConfig( Button b )
    {
        ButtonScheme bs;
        _buttons.TryGetValue(b, out bs);
        if (bs._keys == null)
            return KeyCode.A;

        return (bs._keys.Length > 0 ? bs._keys[0] : KeyCode.A);
    }
    
    /// <summary>
    /// True when any button of the current configuration lists the key among its KeyCodes; string
    /// keys are not checked. Under PC_SOLO, S gives true because both INTERACT and SOUVENIRS use
    /// it. The inner loop reads _keys without a null check, which holds for schemes built through
    /// GetBS since those always carry an array.
    /// </summary>
    public bool IsKeyBound( KeyCode key )
    {
        foreach (ButtonScheme bs in _buttons.Values)
            foreach (KeyCode k in bs._keys)
                if (k == key)
                    return true;
        return false;
    }

    /// <summary>
    /// Overloads that build a ButtonScheme from one or several KeyCodes or key-name strings. Each
    /// fills the other list with an empty array, so GetButton and its variants can loop over both
    /// lists without null checks.
    /// </summary>
    private ButtonScheme GetBS(KeyCode key)
    {
        return GetBS(new KeyCode[] {key});
    }
    private ButtonScheme GetBS(KeyCode[] keys)
    {
        return GetBS(keys, new string[] { });
    }

    private ButtonScheme GetBS(string stringKey)
    {
        return GetBS(new string[] { stringKey });
    }

    private ButtonScheme GetBS(string[] stringKeys)
    {
        return GetBS(new KeyCode[] { }, stringKeys);
    }

    /// <summary>
    /// Every other GetBS overload ends here; the given arrays are stored by reference in the
    /// returned struct.
    /// </summary>
    private ButtonScheme GetBS(KeyCode[] keys, string[] stringKeys)
    {
        ButtonScheme _bs = new ButtonScheme();
        _bs._keys = keys;
        _bs._stringKeys = stringKeys;
        return _bs;
    }

    /// <summary>
    /// Replaces all axis and button bindings with those of the given layout. Both tables are
    /// cleared first, so a control that the new layout does not list becomes unbound: switching
    /// from PC_SOLO to PC_MENU leaves THROW unbound and GetButton(THROW) then returns false. A
    /// value with no case, such as NONE, leaves both tables empty.
    /// </summary>
    public void SetConfiguration(Configuration c)
    {
        if (_axes == null)
        {
            Debug.LogError("Not instantiated?!");
            return;
        }

        _axes.Clear();
        _buttons.Clear();

        _previousConfiguration = c;

        // Reset here so the keyboard layouts, which do not set it, report -1; each controller case
        // overwrites it with its slot.
        _hardwareID = -1;

        switch (c)
        {
            // Single keyboard player. The inventory and item axes get empty names rather than
            // being left out, and AxisEnabled treats an empty name as disabled, so GetAxis returns
            // 0 for them.
            case Configuration.PC_SOLO:
                _axes[Axis.HORIZONTAL] = "PC1Horizontal";
                _axes[Axis.VERTICAL] = "PC1Vertical";
                _axes[Axis.INVENTORY] = string.Empty;
                _axes[Axis.ITEMS] = string.Empty;
                _axes[Axis.ITEMS2] = string.Empty;

                _buttons[Button.THROW] = GetBS(KeyCode.X);
                _buttons[Button.JUMP] = GetBS(KeyCode.Z);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.C);
                _buttons[Button.INTERACT] = GetBS(KeyCode.S);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.A);
                _buttons[Button.ITEM1] = GetBS(KeyCode.D);
                _buttons[Button.ITEM2] = GetBS(KeyCode.F);

                // Menu stuff
                _buttons[Button.LEFT] = GetBS(KeyCode.LeftArrow);
                _buttons[Button.RIGHT] = GetBS(KeyCode.RightArrow);
                _buttons[Button.UP] = GetBS(KeyCode.UpArrow);
                _buttons[Button.DOWN] = GetBS(KeyCode.DownArrow);

                // OK shares Z with JUMP, so a jump press also reads as OK; Return is a second OK
                // key.
                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Z, KeyCode.Return });
                // CANCEL shares C with BEAMCANCEL and Escape with MENU.
                _buttons[Button.CANCEL] = GetBS(new KeyCode[] { KeyCode.C, KeyCode.Escape });

                // SOUVENIRS reuses the INTERACT key S.
                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.S);

                _buttons[Button.MENU] = GetBS(KeyCode.Escape);
                break;

            // Menu-only layout: just movement, the four directions, OK, CANCEL and MENU are bound,
            // so the gameplay buttons read as false and the inventory and item axes as 0.
            case Configuration.PC_MENU:
                _axes[Axis.HORIZONTAL] = "PC1Horizontal";
                _axes[Axis.VERTICAL] = "PC1Vertical";

                _buttons[Button.LEFT] = GetBS(KeyCode.LeftArrow);
                _buttons[Button.RIGHT] = GetBS(KeyCode.RightArrow);
                _buttons[Button.UP] = GetBS(KeyCode.UpArrow);
                _buttons[Button.DOWN] = GetBS(KeyCode.DownArrow);

                _buttons[Button.OK] = GetBS(KeyCode.Return);
                _buttons[Button.CANCEL] = GetBS(KeyCode.Escape);

                _buttons[Button.MENU] = GetBS(KeyCode.Escape);

                break;

            // First player on a shared keyboard. It binds no inventory or item axis, so those read
            // as 0.
            case Configuration.PC_PLAYER_1:
                _axes[Axis.HORIZONTAL] = "PC1Horizontal";
                _axes[Axis.VERTICAL] = "PC1Vertical";

                _buttons[Button.THROW] = GetBS(KeyCode.Period);
                _buttons[Button.JUMP] = GetBS(KeyCode.Comma);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Minus);
                _buttons[Button.INTERACT] = GetBS(KeyCode.L);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.K);
                _buttons[Button.ITEM1] = GetBS(KeyCode.I);
                _buttons[Button.ITEM2] = GetBS(KeyCode.O);

                // OK and JUMP share Comma; CANCEL shares Minus with BEAMCANCEL and Escape with
                // MENU.
                _buttons[Button.OK] = GetBS(KeyCode.Comma);
                _buttons[Button.CANCEL] = GetBS(new KeyCode[] { KeyCode.Minus, KeyCode.Escape });

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.L);

                // Menu stuff
                _buttons[Button.LEFT] = GetBS(KeyCode.LeftArrow);
                _buttons[Button.RIGHT] = GetBS(KeyCode.RightArrow);
                _buttons[Button.UP] = GetBS(KeyCode.UpArrow);
                _buttons[Button.DOWN] = GetBS(KeyCode.DownArrow);
                _buttons[Button.MENU] = GetBS(KeyCode.Escape);
                break;

            // Second player on a shared keyboard, using letter and number keys and its own PC2
            // movement axes.
            case Configuration.PC_PLAYER_2:
                _axes[Axis.HORIZONTAL] = "PC2Horizontal";
                _axes[Axis.VERTICAL] = "PC2Vertical";

                _buttons[Button.THROW] = GetBS(KeyCode.S);
                _buttons[Button.JUMP] = GetBS(KeyCode.A);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.D);
                _buttons[Button.INTERACT] = GetBS(KeyCode.W);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Alpha1);
                _buttons[Button.ITEM1] = GetBS(KeyCode.Q);
                _buttons[Button.ITEM2] = GetBS(KeyCode.E);

                _buttons[Button.OK] = GetBS(KeyCode.A);
                _buttons[Button.CANCEL] = GetBS(new KeyCode[] { KeyCode.D, KeyCode.Escape } );

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.W);
                
                // Menu stuff
                _buttons[Button.LEFT] = GetBS(KeyCode.F);
                _buttons[Button.RIGHT] = GetBS(KeyCode.H);
                _buttons[Button.UP] = GetBS(KeyCode.T);
                _buttons[Button.DOWN] = GetBS(KeyCode.G);
                // Both shared-keyboard layouts bind MENU to Escape, so if both are active at once
                // a single press is seen by each.
                _buttons[Button.MENU] = GetBS(KeyCode.Escape);
                break;

            // Controller in slot 0 read through Joystick1 KeyCodes. Unlike the keyboard layouts it
            // binds no LEFT, RIGHT, UP or DOWN buttons, so those return false and directions come
            // only from the axes.
            case Configuration.PC_CONTROLLER_1:

                _hardwareID = 0;
                _axes[Axis.HORIZONTAL] = "XB1Horizontal";
                _axes[Axis.VERTICAL] = "XB1Vertical";
                _axes[Axis.INVENTORY] = "XB1InventoryAxis";
                _axes[Axis.ITEMS] = "XB1ItemsAxis";

                _buttons[Button.THROW] = GetBS(KeyCode.Joystick1Button2);
                _buttons[Button.JUMP] = GetBS(KeyCode.Joystick1Button0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Joystick1Button1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.Joystick1Button3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Joystick1Button6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.Joystick1Button4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.Joystick1Button5);

                // OK answers to button 0, which is also JUMP, and to button 7, which is also MENU.
                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Joystick1Button0, KeyCode.Joystick1Button7 });
                _buttons[Button.CANCEL] = GetBS(KeyCode.Joystick1Button1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.Joystick1Button3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.Joystick1Button7);
                break;

            case Configuration.PC_CONTROLLER_2:

                _hardwareID = 1;
                _axes[Axis.HORIZONTAL] = "XB2Horizontal";
                _axes[Axis.VERTICAL] = "XB2Vertical";
                _axes[Axis.INVENTORY] = "XB2InventoryAxis";
                _axes[Axis.ITEMS] = "XB2ItemsAxis";

                _buttons[Button.THROW] = GetBS(KeyCode.Joystick2Button2);
                _buttons[Button.JUMP] = GetBS(KeyCode.Joystick2Button0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Joystick2Button1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.Joystick2Button3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Joystick2Button6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.Joystick2Button4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.Joystick2Button5);

                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Joystick2Button0, KeyCode.Joystick2Button7 });
                _buttons[Button.CANCEL] = GetBS(KeyCode.Joystick2Button1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.Joystick2Button3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.Joystick2Button7);
                break;
            

            // Same button layout as PC_CONTROLLER_1, but with JoystickButtonN KeyCodes that carry
            // no joystick number, which Unity reports for that button on any connected joystick.
            case Configuration.XBOX_CONTROLLER_1:

                _hardwareID = 0;
                _axes[Axis.HORIZONTAL] = "XB1Horizontal";
                _axes[Axis.VERTICAL] = "XB1Vertical";
                _axes[Axis.INVENTORY] = "XB1InventoryAxis";
                _axes[Axis.ITEMS] = "XB1ItemsAxis";
                
                _buttons[Button.THROW] = GetBS(KeyCode.JoystickButton2);
                _buttons[Button.JUMP] = GetBS(KeyCode.JoystickButton0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.JoystickButton1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.JoystickButton3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.JoystickButton6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.JoystickButton4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.JoystickButton5);

                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.JoystickButton0, KeyCode.JoystickButton7});
                _buttons[Button.CANCEL] = GetBS(KeyCode.JoystickButton1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.JoystickButton3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.JoystickButton7);
                break;

            case Configuration.XBOX_CONTROLLER_2:

                _hardwareID = 1;
                _axes[Axis.HORIZONTAL] = "XB2Horizontal";
                _axes[Axis.VERTICAL] = "XB2Vertical";
                _axes[Axis.INVENTORY] = "XB2InventoryAxis";
                _axes[Axis.ITEMS] = "XB2ItemsAxis";

                _buttons[Button.THROW] = GetBS(KeyCode.Joystick1Button2);
                _buttons[Button.JUMP] = GetBS(KeyCode.Joystick1Button0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Joystick1Button1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.Joystick1Button3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Joystick1Button6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.Joystick1Button4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.Joystick1Button5);

                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Joystick1Button0, KeyCode.Joystick1Button7});
                _buttons[Button.CANCEL] = GetBS(KeyCode.Joystick1Button1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.Joystick1Button3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.Joystick1Button7);
                break;

            case Configuration.XBOX_CONTROLLER_3:

                _hardwareID = 2;
                _axes[Axis.HORIZONTAL] = "XB3Horizontal";
                _axes[Axis.VERTICAL] = "XB3Vertical";
                _axes[Axis.INVENTORY] = "XB3InventoryAxis";
                _axes[Axis.ITEMS] = "XB3ItemsAxis";

                _buttons[Button.THROW] = GetBS(KeyCode.Joystick2Button2);
                _buttons[Button.JUMP] = GetBS(KeyCode.Joystick2Button0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Joystick2Button1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.Joystick2Button3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Joystick2Button6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.Joystick2Button4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.Joystick2Button5);

                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Joystick2Button0, KeyCode.Joystick2Button7 });
                _buttons[Button.CANCEL] = GetBS(KeyCode.Joystick2Button1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.Joystick2Button3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.Joystick2Button7);
                break;

            case Configuration.XBOX_CONTROLLER_4:

                _hardwareID = 3;
                _axes[Axis.HORIZONTAL] = "XB4Horizontal";
                _axes[Axis.VERTICAL] = "XB4Vertical";
                _axes[Axis.INVENTORY] = "XB4InventoryAxis";
                _axes[Axis.ITEMS] = "XB4ItemsAxis";

                _buttons[Button.THROW] = GetBS(KeyCode.Joystick3Button2);
                _buttons[Button.JUMP] = GetBS(KeyCode.Joystick3Button0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Joystick3Button1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.Joystick3Button3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Joystick3Button6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.Joystick3Button4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.Joystick3Button5);

                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Joystick3Button0, KeyCode.Joystick3Button7 });
                _buttons[Button.CANCEL] = GetBS(KeyCode.Joystick3Button1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.Joystick3Button3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.Joystick3Button7);
                break;

            // The PS3_CONTROLLER layouts reuse the XB movement and inventory axis names but bind
            // ITEMS and ITEMS2 to separate axes; with ITEMS2 bound, GetAxis(ITEMS) returns their
            // difference.
            case Configuration.PS3_CONTROLLER_1:

                _hardwareID = 0;
                _axes[Axis.HORIZONTAL] = "XB1Horizontal";
                _axes[Axis.VERTICAL] = "XB1Vertical";
                _axes[Axis.INVENTORY] = "XB1InventoryAxis";
                _axes[Axis.ITEMS] = "PS31ItemsAxisL";
                _axes[Axis.ITEMS2] = "PS31ItemsAxisR";

                _buttons[Button.THROW] = GetBS(KeyCode.Joystick1Button2);
                _buttons[Button.JUMP] = GetBS(KeyCode.Joystick1Button0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Joystick1Button1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.Joystick1Button3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Joystick1Button6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.Joystick1Button4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.Joystick1Button5);

                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Joystick1Button0, KeyCode.Joystick1Button7 });
                _buttons[Button.CANCEL] = GetBS(KeyCode.Joystick1Button1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.Joystick1Button3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.Joystick1Button7);
                break;

            case Configuration.PS3_CONTROLLER_2:

                _hardwareID = 1;
                _axes[Axis.HORIZONTAL] = "XB2Horizontal";
                _axes[Axis.VERTICAL] = "XB2Vertical";
                _axes[Axis.INVENTORY] = "XB2InventoryAxis";
                _axes[Axis.ITEMS] = "PS32ItemsAxisL";
                _axes[Axis.ITEMS2] = "PS32ItemsAxisR";

                _buttons[Button.THROW] = GetBS(KeyCode.Joystick2Button2);
                _buttons[Button.JUMP] = GetBS(KeyCode.Joystick2Button0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Joystick2Button1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.Joystick2Button3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Joystick2Button6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.Joystick2Button4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.Joystick2Button5);

                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Joystick2Button0, KeyCode.Joystick2Button7 });
                _buttons[Button.CANCEL] = GetBS(KeyCode.Joystick2Button1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.Joystick2Button3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.Joystick2Button7);
                break;

            case Configuration.PS3_CONTROLLER_3:

                _hardwareID = 2;
                _axes[Axis.HORIZONTAL] = "XB3Horizontal";
                _axes[Axis.VERTICAL] = "XB3Vertical";
                _axes[Axis.INVENTORY] = "XB3InventoryAxis";
                _axes[Axis.ITEMS] = "PS33ItemsAxisL";
                _axes[Axis.ITEMS2] = "PS33ItemsAxisR";

                _buttons[Button.THROW] = GetBS(KeyCode.Joystick3Button2);
                _buttons[Button.JUMP] = GetBS(KeyCode.Joystick3Button0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Joystick3Button1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.Joystick3Button3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Joystick3Button6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.Joystick3Button4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.Joystick3Button5);

                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Joystick3Button0, KeyCode.Joystick3Button7 });
                _buttons[Button.CANCEL] = GetBS(KeyCode.Joystick3Button1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.Joystick3Button3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.Joystick3Button7);
                break;

            case Configuration.PS3_CONTROLLER_4:

                _hardwareID = 3;
                _axes[Axis.HORIZONTAL] = "XB4Horizontal";
                _axes[Axis.VERTICAL] = "XB4Vertical";
                _axes[Axis.INVENTORY] = "XB4InventoryAxis";
                _axes[Axis.ITEMS] = "PS34ItemsAxisL";
                _axes[Axis.ITEMS2] = "PS34ItemsAxisR";

                _buttons[Button.THROW] = GetBS(KeyCode.Joystick4Button2);
                _buttons[Button.JUMP] = GetBS(KeyCode.Joystick4Button0);
                _buttons[Button.BEAMCANCEL] = GetBS(KeyCode.Joystick4Button1);
                _buttons[Button.INTERACT] = GetBS(KeyCode.Joystick4Button3);
                _buttons[Button.INVENTORY] = GetBS(KeyCode.Joystick4Button6);    // replaced by axis anyway
                _buttons[Button.ITEM1] = GetBS(KeyCode.Joystick4Button4);
                _buttons[Button.ITEM2] = GetBS(KeyCode.Joystick4Button5);

                _buttons[Button.OK] = GetBS(new KeyCode[] { KeyCode.Joystick4Button0, KeyCode.Joystick4Button7 });
                _buttons[Button.CANCEL] = GetBS(KeyCode.Joystick4Button1);

                _buttons[Button.SOUVENIRS] = GetBS(KeyCode.Joystick4Button3);

                // Menu stuff
                _buttons[Button.MENU] = GetBS(KeyCode.Joystick4Button7);
                break;

        }
    }

    /// <summary>
    /// Logical controls. The constructor enumerates all values of Axis and Button to fill the
    /// enable tables, so a value added here starts enabled.
    /// </summary>
    public enum Axis { HORIZONTAL, VERTICAL, INVENTORY, ITEMS, ITEMS2 }
    public enum Button { THROW, JUMP, BEAMCANCEL, INTERACT, INVENTORY, 
        LEFT, RIGHT, UP, DOWN, ITEM1, ITEM2, OK, CANCEL, SOUVENIRS, MENU}

    /// <summary>
    /// Keys for one logical button: Unity KeyCodes, and key-name strings passed to the string
    /// overloads of Input.GetKey and its variants.
    /// </summary>
    public struct ButtonScheme
    {
        public KeyCode[] _keys;
        public string[] _stringKeys;
    }

    /// <summary>
    /// Layouts handled by SetConfiguration. NONE is first, so it is the default value of a
    /// Configuration field, and it has no case there.
    /// </summary>
    public enum Configuration
    {
        NONE, PC_MENU, PC_SOLO, PC_PLAYER_1, PC_PLAYER_2, 
        PC_CONTROLLER_1, PC_CONTROLLER_2,
        XBOX_CONTROLLER_1, XBOX_CONTROLLER_2, XBOX_CONTROLLER_3, XBOX_CONTROLLER_4,
        PS3_CONTROLLER_1, PS3_CONTROLLER_2, PS3_CONTROLLER_3, PS3_CONTROLLER_4
    }

    public enum InputEvent
    {
        NONE, LEFT, RIGHT, UP, DOWN, JUMP, THROW, BEAMCANCEL, INTERACT, ITEM1, ITEM2,	INVENTORY, MENU
    }

    /// <summary>
    /// Builds a movement vector from the horizontal and vertical axes with z set to 0. The
    /// components are not normalized: with raw values x = 1 and y = 1 the length is about 1.41.
    /// </summary>
    public Vector3 GetDirection()
    {
        Vector3 out3;

        out3.x = GetAxis(Axis.HORIZONTAL);
        out3.y = GetAxis(Axis.VERTICAL);
        out3.z = 0;

        return out3;
    }

    /// <summary>
    /// Reads one axis through the binding table. An unbound or disabled axis gives 0; every other
    /// axis except the combined ITEMS case comes from Input.GetAxisRaw.
    /// </summary>
    public float GetAxis(Axis axis)
    {
        if (!_axes.ContainsKey(axis))
            return 0;

        if (!AxisEnabled(axis))
            return 0;

        // When ITEMS2 is also usable (the PS3_CONTROLLER layouts), ITEMS becomes left minus right
        // using the smoothed Input.GetAxis: left 1 and right 0.5 give 0.5. Disabling ITEMS2
        // through _axesEnabled makes ITEMS fall back to the raw left value alone.
        if (axis == Axis.ITEMS && AxisEnabled(Axis.ITEMS2))
            return Input.GetAxis(_axes[Axis.ITEMS]) - Input.GetAxis(_axes[Axis.ITEMS2]);

        float val = Input.GetAxisRaw(_axes[axis]);
        return val;
    }

    /// <summary>
    /// True while any bound key of the button is held. KeyCodes are tried first and the string keys
    /// only if none matched; the search stops at the first hit.
    /// </summary>
    public bool GetButton(Button button)
    {
        if (!_buttons.ContainsKey(button))
            return false;

        if (!ButtonEnabled(button))
            return false;

        bool ret = false;

        foreach (KeyCode key in _buttons[button]._keys)
        {
            if (Input.GetKey(key))
            {
                ret = true;
                break;
            }
        }
        
        if (!ret)
        {
            foreach (string stringKey in _buttons[button]._stringKeys)
            {
                if (Input.GetKey(stringKey))
                {
                    ret = true;
                    break;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Same lookup as GetButton but with Input.GetKeyDown, so it is true only in the frame a bound
    /// key goes down. With two keys on OK, pressing Return while Z is already held still reports a
    /// press in that frame.
    /// </summary>
    public bool GetButtonDown(Button button)
    {
        if (!_buttons.ContainsKey(button))
            return false;

        if (!ButtonEnabled(button))
            return false;

        bool ret = false;

        foreach (KeyCode key in _buttons[button]._keys)
        {
            if (Input.GetKeyDown(key))
            {
                ret = true;
                break;
            }
        }

        if (!ret)
        {
            foreach (string stringKey in _buttons[button]._stringKeys)
            {
                if (Input.GetKeyDown(stringKey))
                {
                    ret = true;
                    break;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Mirror of GetButtonDown using Input.GetKeyUp: true in the frame any bound key is released,
    /// even if another key of the same button is still held.
    /// </summary>
    public bool GetButtonUp(Button button)
    {
        if (!_buttons.ContainsKey(button))
            return false;

        if (!ButtonEnabled(button))
            return false;

        bool ret = false;

        foreach (KeyCode key in _buttons[button]._keys)
        {
            if (Input.GetKeyUp(key)) 
            {
                ret = true;
                break;
            }
        }

        if (!ret)
        {
            foreach (string stringKey in _buttons[button]._stringKeys)
            {
                if (Input.GetKeyUp(stringKey))
                {
                    ret = true;
                    break;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Decides whether an axis may be read, in this order: a missing or empty-named binding is off
    /// whatever the flags say, then _enableAllInput turns it on, then _disableAllInput turns it
    /// off, and only then does the per-axis flag count. With both global switches true the axis is
    /// on.
    /// </summary>
    public bool AxisEnabled(Axis axis)
    {
        if (!_axes.ContainsKey(axis))
            return false;

        if (_axes[axis] == string.Empty)
            return false;

        if (_enableAllInput)
            return true;

        if (_disableAllInput)
            return false;

        return _axesEnabled[axis];
    }

    /// <summary>
    /// Like AxisEnabled, but MENU skips both global switches and follows only its own flag, so
    /// disabling all input still leaves the menu button working. Buttons have no empty-name case;
    /// an unbound button is off.
    /// </summary>
    public bool ButtonEnabled(Button button)
    {
        if (!_buttons.ContainsKey(button))
            return false;

        if (button != Button.MENU)
        {
            if (_enableAllInput)
                return true;

            if (_disableAllInput)
                return false;
        }

        return _buttonsEnabled[button];
    }

}
