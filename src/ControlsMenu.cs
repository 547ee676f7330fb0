/*
 * Shows a controls table and, in its per-player form, lets each action row be rebound. Selecting
 * an action row starts a capture: the row glows, the class subscribes to the controller manager's
 * any-key event, and a 0.15-second cooldown keeps the selecting press from being captured or from
 * also moving through the menu. A captured key is bound directly, unless another player/action
 * slot already uses it. In that case a confirmation menu opens, and its callback swaps the two
 * bindings. The last two rows reset the player's layout to a default, with confirmation when the
 * controller manager reports a clash, and cancelling out of the menu saves settings.
 */
using System;
using UnityEngine;

public class ControlsMenu : TableMenu
{
    /// <summary>
    /// Seconds during which menu input and key capture are ignored, both after an action row is
    /// selected and after a key is accepted.
    /// </summary>
    private const float InputResponseCooldown = 0.15f;

    /// <summary>
    /// Row being rebound. It is set when capture starts and cleared once a binding is applied or
    /// declined, so it stays set while a conflict confirmation is open.
    /// </summary>
    private PidUIMenuButton _glowButton = null;
    /// <summary>
    /// True from the selection of an action row until the next accepted key press; while true the
    /// base menu update is skipped.
    /// </summary>
    private bool _waitingForInput = false;

    /// <summary>
    /// Player index 0 or 1 for the rebinding menu, -1 for the console menu.
    /// </summary>
    private int _player = -1;

    /// <summary>
    /// Absolute deadline in realtimeSinceStartup seconds; NaN means no cooldown is running.
    /// </summary>
    private float _cooldown = float.NaN;

    /// <summary>
    /// player indexes the two-element title and table arrays, so only 0 and 1 are valid; any other
    /// value throws before the constructor body runs.
    /// </summary>
    public ControlsMenu(int player)
        : base(ControlsTitlePC()[player], ControlsTablePC()[player], true)
    {
        _player = player;
    }

    /// <summary>
    /// Console layout rows carry no custom payload, so OnOptionSelected ignores every selection in
    /// this menu.
    /// </summary>
    public ControlsMenu()
        : base(ControlsTitleConsoles(), ControlsTableConsoles(), false)
    { _player = -1; }

    private static string[] ControlsTitlePC()
    {
        return new string[2] { GetString("item_controls_p1", Localize.Type.Menu), GetString("item_controls_p2", Localize.Type.Menu) };
    }

    /// <summary>
    /// Each row holds a label and two image tags, the second with a _p1/_p2 suffix, then the
    /// InputEvent or DefaultOption that the row edits. Blank rows built with false split the table
    /// into groups. The two player tables differ only in that suffix.
    /// </summary>
    private static TableEntry[][] ControlsTablePC()
    {
        return new TableEntry[2][]{
            new TableEntry[]{
                new TableEntry(GetString("item_action_move_left", Localize.Type.Menu),    "[img_directional_left]",  "[img_directional_left_p1]",      true, InputLayout.InputEvent.LEFT),
                new TableEntry(GetString("item_action_move_right", Localize.Type.Menu),   "[img_directional_right]", "[img_directional_right_p1]",     true, InputLayout.InputEvent.RIGHT),
                new TableEntry(GetString("item_action_up", Localize.Type.Menu),           "[img_directional_up]",    "[img_directional_up_p1]",        true, InputLayout.InputEvent.UP),
                new TableEntry(GetString("item_action_down", Localize.Type.Menu),         "[img_directional_down]",  "[img_directional_down_p1]",      true, InputLayout.InputEvent.DOWN),
                new TableEntry("", "", "", false),

                new TableEntry(GetString("item_action_jump", Localize.Type.Menu),         "[img_button_jump]",       "[img_button_jump_p1]",           true, InputLayout.InputEvent.JUMP),
                new TableEntry(GetString("item_action_throw_beam", Localize.Type.Menu),   "[img_button_throw]",      "[img_button_throw_p1]",          true, InputLayout.InputEvent.THROW),
                new TableEntry(GetString("item_action_cancel_beam", Localize.Type.Menu),  "[img_button_cancel]",     "[img_button_cancel_p1]",         true, InputLayout.InputEvent.BEAMCANCEL),
                new TableEntry(GetString("item_action_interact", Localize.Type.Menu),     "[img_button_interact]",   "[img_button_interact_p1]",       true, InputLayout.InputEvent.INTERACT),
                new TableEntry("", "", "", false),

                new TableEntry(GetString("item_action_use_item_1", Localize.Type.Menu),   "[img_item_1_A]",          "[img_item_1_A_p1]",          true, InputLayout.InputEvent.ITEM1),
                new TableEntry(GetString("item_action_use_item_2", Localize.Type.Menu),   "[img_item_2_A]",          "[img_item_2_A_p1]",          true, InputLayout.InputEvent.ITEM2),
                new TableEntry("", "", "", false),

                new TableEntry(GetString("item_action_backpack", Localize.Type.Menu),     "[img_button_backpack]",   "[img_button_backpack_p1]",       true, InputLayout.InputEvent.INVENTORY),
                new TableEntry(GetString("item_action_menu", Localize.Type.Menu),         "[img_button_menu]",       "[img_button_menu_p1]",           true, InputLayout.InputEvent.MENU),
                new TableEntry("", "", "", false),
                new TableEntry(GetString("item_keyboard_default", Localize.Type.Menu), "", "", true, ControllerManager.DefaultOption.KeyboardDefault),
                new TableEntry(GetString("item_controller_default", Localize.Type.Menu), "", "", true, ControllerManager.DefaultOption.ControllerDefault),
            }, 
            new TableEntry[]{
                new TableEntry(GetString("item_action_move_left", Localize.Type.Menu),    "[img_directional_left]",  "[img_directional_left_p2]",     true, InputLayout.InputEvent.LEFT),
                new TableEntry(GetString("item_action_move_right", Localize.Type.Menu),   "[img_directional_right]", "[img_directional_right_p2]",    true, InputLayout.InputEvent.RIGHT),
                new TableEntry(GetString("item_action_up", Localize.Type.Menu),           "[img_directional_up]",    "[img_directional_up_p2]",       true, InputLayout.InputEvent.UP),
                new TableEntry(GetString("item_action_down", Localize.Type.Menu),         "[img_directional_down]",  "[img_directional_down_p2]",     true, InputLayout.InputEvent.DOWN),
                new TableEntry("", "", "", false),

                new TableEntry(GetString("item_action_jump", Localize.Type.Menu),         "[img_button_jump]",       "[img_button_jump_p2]",          true, InputLayout.InputEvent.JUMP),
                new TableEntry(GetString("item_action_throw_beam", Localize.Type.Menu),   "[img_button_throw]",      "[img_button_throw_p2]",         true, InputLayout.InputEvent.THROW),
                new TableEntry(GetString("item_action_cancel_beam", Localize.Type.Menu),  "[img_button_cancel]",     "[img_button_cancel_p2]",        true, InputLayout.InputEvent.BEAMCANCEL),
                new TableEntry(GetString("item_action_interact", Localize.Type.Menu),     "[img_button_interact]",   "[img_button_interact_p2]",      true, InputLayout.InputEvent.INTERACT),
                new TableEntry("", "", "", false),

                new TableEntry(GetString("item_action_use_item_1", Localize.Type.Menu),   "[img_item_1_A]",          "[img_item_1_A_p2]",          true, InputLayout.InputEvent.ITEM1),
                new TableEntry(GetString("item_action_use_item_2", Localize.Type.Menu),   "[img_item_2_A]",          "[img_item_2_A_p2]",          true, InputLayout.InputEvent.ITEM2),
                new TableEntry("", "", "", false),

                new TableEntry(GetString("item_action_backpack", Localize.Type.Menu),     "[img_button_backpack]",   "[img_button_backpack_p2]",       true, InputLayout.InputEvent.INVENTORY),
                new TableEntry(GetString("item_action_menu", Localize.Type.Menu),         "[img_button_menu]",       "[img_button_menu_p2]",           true, InputLayout.InputEvent.MENU),
                new TableEntry("", "", "", false),
                new TableEntry(GetString("item_keyboard_default", Localize.Type.Menu), "", "", true, ControllerManager.DefaultOption.KeyboardDefault),
                new TableEntry(GetString("item_controller_default", Localize.Type.Menu), "", "", true, ControllerManager.DefaultOption.ControllerDefault),
            }, 
        };
    }

    private static string ControlsTitleConsoles()
    {
        return Localize.Get("item_controls", Localize.Type.Menu);
    }

    /// <summary>
    /// Rows pair an action label with fixed image tags; the item rows show two tags side by side.
    /// </summary>
    private static TableEntry[] ControlsTableConsoles()
    {
        return new TableEntry[]{
            new TableEntry(GetString("item_action_move", Localize.Type.Menu),         "[img_directional]",       true),
            new TableEntry(GetString("item_action_jump", Localize.Type.Menu),         "[img_button_jump]",       true),
            new TableEntry(GetString("item_action_throw_beam", Localize.Type.Menu),   "[img_button_throw]",      true),
            new TableEntry(GetString("item_action_cancel_beam", Localize.Type.Menu),  "[img_button_cancel]",     true),
            new TableEntry(GetString("item_action_interact", Localize.Type.Menu),     "[img_button_interact]",   true),
            new TableEntry("", "", false),

            new TableEntry(GetString("item_action_use_item_1", Localize.Type.Menu),   "[img_item_1_A][img_item_1_B]", true),
            new TableEntry(GetString("item_action_use_item_2", Localize.Type.Menu),   "[img_item_2_A][img_item_2_B]", true),
            new TableEntry("", "", false),

            new TableEntry(GetString("item_action_backpack", Localize.Type.Menu),     "[img_button_backpack]",   true),
            new TableEntry(GetString("item_action_menu", Localize.Type.Menu),         "[img_button_menu]",       true),
        };
    }

    public int Player { get { return _player; } }

    /// <summary>
    /// Routes by the type of the row's payload: InputEvent rows start key capture, DefaultOption
    /// rows reset the layout, and any other row does nothing.
    /// </summary>
    protected override void OnOptionSelected(PidUIMenuButton b, Controller c)
    {
        if (b.Custom is InputLayout.InputEvent) //Assigning an event:
        {
            _glowButton = b;
            _waitingForInput = true;
            // The press that selected the row could otherwise be reported as an any-key press
            // right away; OnKeyPress drops presses until this deadline.
            _cooldown = Time.realtimeSinceStartup + InputResponseCooldown;
            MM.Get._controllerManager.OnAnyKeyPressed += OnKeyPress;
        }
        else if (b.Custom is ControllerManager.DefaultOption)
        {
            // When DefaultBusy is true, the choice goes through a confirmation. The option travels
            // in the menu's custom data, and OnDefaultAssignConfirmed applies it with ReplaceAll
            // instead of SetControlsToDefaults.
            if (MM.Get._controllerManager.DefaultBusy(_player, (ControllerManager.DefaultOption)b.Custom))
            {
                SimpleConfirmationMenu menu = new SimpleConfirmationMenu(GetString("custom_controls_warning_key_bound", Localize.Type.Menu));
                menu._customData = (ControllerManager.DefaultOption)b.Custom;
                MM.Get._menuManager.PushMenu(menu, OnDefaultAssignConfirmed);
            }
            else
            {
                MM.Get._controllerManager.SetControlsToDefaults(_player, (ControllerManager.DefaultOption)b.Custom);
            }
            // Event rows are refreshed to show current bindings; this runs at once, also while a
            // confirmation is still pending.
            foreach (var button in _buttons)
            {
                if (button.Custom is InputLayout.InputEvent)
                {
                    button.SubElement = button.SubElement.Clone();
                }
            }
        }
    }

    /// <summary>
    /// Bindings edited here are persisted only on leaving the menu by cancelling.
    /// </summary>
    protected override void OnCancelled(PidUIMenuButton b, Controller c)
    {
        MM.Get._savegameManager.SaveSettings();
        base.OnCancelled(b, c);
    }

    /// <summary>
    /// While a cooldown runs, the controller is replaced with null, so the base update gets no
    /// input; the frame in which the deadline passes also gets null and only clears it. While
    /// waiting for a key, the base update is skipped and only the glow animates.
    /// </summary>
    public override void InternalUpdate(Controller c)
    {
        if (!float.IsNaN(_cooldown))
        {
            if (_cooldown < Time.realtimeSinceStartup)
            {
                _cooldown = float.NaN;
            }
            c = null;
        }

        if (!_waitingForInput)
        {
            base.InternalUpdate(c);
        }
        else
        {
            if (_glowButton != null)
            {
                _glowButton.Selected = true;
                // The factor sin(t)*0.25+0.75 swings between 0.5 and 1.0. For example, sin=1 gives
                // full white and sin=-1 gives half-bright grey, with a period of about 6.3
                // seconds.
                _glowButton.SelectedColor = (Mathf.Sin(Time.realtimeSinceStartup) * 0.25f + 0.75f) * Color.white;
            }
        }
    }

    /// <summary>
    /// Scans both players' custom layouts over every InputEvent value and skips only the slot being
    /// edited. Pressing a slot's current key is therefore no conflict, while the same key on the
    /// other player's matching action still counts.
    /// </summary>
    public static bool IsAlreadyAssigned(KeyAxisMapping mapping, int excludePlayer, InputLayout.InputEvent excludeEvent)
    {
        for (int player = 0; player < 2; player++)
        {
            foreach (InputLayout.InputEvent e in Enum.GetValues(typeof(InputLayout.InputEvent)))
            {
                if (player == excludePlayer && e == excludeEvent)
                {
                    continue;
                }
                if (MM.Get._controllerManager.GetCustomController(player).GetMapping(e).Equals(mapping))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Runs the same scan as IsAlreadyAssigned but reports the first matching slot, checking player
    /// 0 before player 1; with no match it outputs -1 and NONE.
    /// </summary>
    public static bool GetAssignedPlayer(KeyAxisMapping mapping, int excludePlayer, InputLayout.InputEvent excludeEvent, out int assignedPlayer, out InputLayout.InputEvent assignedEvent)
    {
        for (int player = 0; player < 2; player++)
        {
            foreach (InputLayout.InputEvent e in Enum.GetValues(typeof(InputLayout.InputEvent)))
            {
                if (player == excludePlayer && e == excludeEvent)
                {
                    continue;
                }
                if (MM.Get._controllerManager.GetCustomController(player).GetMapping(e).Equals(mapping))
                {
                    assignedPlayer = player;
                    assignedEvent = e;
                    return true;
                }
            }
        }
        assignedPlayer = -1;
        assignedEvent = InputLayout.InputEvent.NONE;
        return false;
    }

    /// <summary>
    /// Fires for every key while subscribed. A press before the cooldown deadline is dropped and
    /// the subscription kept, so capture goes on. An accepted press restarts the cooldown, so it
    /// cannot also drive menu navigation; it also unsubscribes and ends waiting.
    /// </summary>
    private void OnKeyPress(KeyAxisMapping mapping)
    {
        if (_cooldown > Time.realtimeSinceStartup)
        {
            return;
        }
        _cooldown = Time.realtimeSinceStartup + InputResponseCooldown;
        MM.Get._controllerManager.OnAnyKeyPressed -= OnKeyPress;

        _waitingForInput = false;

        SimpleConfirmationMenu menu = new SimpleConfirmationMenu(GetString("custom_controls_warning_key_bound", Localize.Type.Menu));
        // The captured mapping rides in the menu's custom data so OnButtonAssignConfirmed can read
        // it back.
        menu._customData = mapping;

        if (_glowButton == null)
        {
            return;
        }

        // On a conflict, binding waits for the user's answer and _glowButton stays set for the
        // callback.
        if (IsAlreadyAssigned(mapping, _player, (InputLayout.InputEvent)_glowButton.Custom))
        {
            MM.Get._menuManager.PushMenu(menu, OnButtonAssignConfirmed);
            return;
        }
        _glowButton.SelectedColor = PidGUI.SelectedColor;
        // With no conflict, the key goes straight into this player's custom layout.
        MM.Get._controllerManager.GetCustomController(_player).SetMapping(
            (InputLayout.InputEvent)_glowButton.Custom, mapping);
        _glowButton.SubElement = _glowButton.SubElement.Clone();
        _glowButton = null;
    }

    /// <summary>
    /// Declining or cancelling restores the row and changes no binding. Confirming re-checks the
    /// conflict: if another slot still holds the key, that slot takes the edited slot's old
    /// mapping, which swaps them. Example: player 0 has JUMP=Space and THROW=X; pressing X for JUMP
    /// and confirming leaves THROW=Space and JUMP=X.
    /// </summary>
    private void OnButtonAssignConfirmed(MenuBase mb)
    {
        SimpleConfirmationMenu menu = (SimpleConfirmationMenu)mb;
        if (!menu._result || menu._cancelled)
        {
            if (_glowButton != null)
            {
                _glowButton.SelectedColor = PidGUI.SelectedColor;
                _glowButton = null;
            }
            return;
        }
        KeyAxisMapping mapping = (KeyAxisMapping)menu._customData;
        if (_glowButton != null)
        {
            int assignedPlayer;
            InputLayout.InputEvent assignedEvent;
            InputLayout.InputEvent origEvent = (InputLayout.InputEvent)_glowButton.Custom;
            if (GetAssignedPlayer(mapping, _player, (InputLayout.InputEvent)_glowButton.Custom, out assignedPlayer, out assignedEvent))
            {
                // The old mapping must be read before origEvent is overwritten, or the conflicting
                // slot would receive the new key as well.
                KeyAxisMapping origMapping = MM.Get._controllerManager.GetCustomController(_player).GetMapping(origEvent);
                MM.Get._controllerManager.GetCustomController(assignedPlayer).SetMapping(assignedEvent, origMapping);
                MM.Get._controllerManager.GetCustomController(_player).SetMapping(origEvent, mapping);
                _glowButton.SelectedColor = PidGUI.SelectedColor;
                _glowButton = null;
                //need to update both 
                foreach (var button in _buttons)
                {
                    button.SubElement = button.SubElement.Clone();
                }
            }
            else
            {
                // No holder was found on re-check, so this is a plain assignment.
                _glowButton.SelectedColor = PidGUI.SelectedColor;
                MM.Get._controllerManager.GetCustomController(_player).SetMapping(origEvent, mapping);
                _glowButton.SubElement = _glowButton.SubElement.Clone();
                _glowButton = null;
            }
        }
    }

    /// <summary>
    /// Only on confirmation does it replace the player's whole layout with the chosen defaults, end
    /// any pending row edit and refresh every row.
    /// </summary>
    private void OnDefaultAssignConfirmed(MenuBase mb)
    {
        SimpleConfirmationMenu menu = (SimpleConfirmationMenu)mb;
        if (!menu._result || menu._cancelled)
        {
            return;
        }
        ControllerManager.DefaultOption def = (ControllerManager.DefaultOption)menu._customData;
        MM.Get._controllerManager.ReplaceAll(_player, def);
        if (_glowButton != null)
        {
            _glowButton.SelectedColor = PidGUI.SelectedColor;
            _glowButton = null;
        }
        foreach (var button in _buttons)
        {
            button.SubElement = button.SubElement.Clone();
        }
    }

}
