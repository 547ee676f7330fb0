/*
 * Adapts an InputLayout to the Controller interface by passing every query to the layout. Enable
 * switches are written straight into the layout's own fields, so the flags live in the layout and
 * any controller sharing that layout sees them. Every member dereferences _layout, so
 * SetInputLayout has to run first; until then _layout is null.
 */
using UnityEngine;

public class HWController : Controller
{
    protected InputLayout _layout;

    public override InputLayout GetInputLayout()
    {
        return this._layout;
    }

    /// <summary>
    /// Answers from the layout's key bindings rather than from any state held here.
    /// </summary>
    public bool IsKeyBound(KeyCode key)
    {
        return this._layout.IsKeyBound(key);
    }

    public override void SetInputLayout(InputLayout il)
    {
        this._layout = il;
    }

    public override void SetAllInputEnabled(bool enabled)
    {
        this._layout._enableAllInput = enabled;
    }

    public override void SetAllInputDisabled(bool enabled)
    {
        this._layout._disableAllInput = enabled;
    }

    public override void SetButtonEnabled(InputLayout.Button button, bool enabled)
    {
        this._layout._buttonsEnabled[button] = enabled;
    }

    public override void SetAxisEnabled(InputLayout.Axis axis, bool enabled)
    {
        this._layout._axesEnabled[axis] = enabled;
    }

    public override Vector3 GetDirection()
    {
        return this._layout.GetDirection();
    }

    public override float GetAxis(InputLayout.Axis axis)
    {
        return this._layout.GetAxis(axis);
    }

    public override bool GetButton(InputLayout.Button button)
    {
        return this._layout.GetButton(button);
    }

    public override bool GetButtonDown(InputLayout.Button button)
    {
        return this._layout.GetButtonDown(button);
    }

    public override bool GetButtonUp(InputLayout.Button button)
    {
        return this._layout.GetButtonUp(button);
    }

    public override bool AxisEnabled(InputLayout.Axis axis)
    {
        return this._layout.AxisEnabled(axis);
    }

    public override bool ButtonEnabled(InputLayout.Button button)
    {
        return this._layout.ButtonEnabled(button);
    }

    /// <summary>
    /// The hardware ID is read from the layout, not stored in this controller.
    /// </summary>
    public override int GetHardwareID()
    {
        return this._layout._hardwareID;
    }
}
