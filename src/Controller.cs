/*
 * Base input controller whose virtual members do nothing or return neutral values: zero direction
 * and axes, false for every button and enable query, a null layout, and a hardware ID of -1.
 * Subclasses override only what they support, and MenuController falls back to these neutral
 * answers when it has no parent.
 */
using UnityEngine;

public class Controller
{
    public virtual void SetAllInputEnabled(bool enabled)
    {
    }

    public virtual void SetAllInputDisabled(bool enabled)
    {
    }

    public virtual void SetButtonEnabled(InputLayout.Button button, bool enabled)
    {
    }

    public virtual void SetAxisEnabled(InputLayout.Axis axis, bool enabled)
    {
    }

    public virtual void SetInputLayout(InputLayout il)
    {
    }

    public virtual Vector3 GetDirection()
    {
        return Vector3.zero;
    }

    public virtual InputLayout GetInputLayout()
    {
        return null;
    }

    public virtual float GetAxis(InputLayout.Axis axis)
    {
        return 0.0f;
    }

    public virtual bool GetButton(InputLayout.Button button)
    {
        return false;
    }

    public virtual bool GetButtonDown(InputLayout.Button button)
    {
        return false;
    }

    public virtual bool GetButtonUp(InputLayout.Button button)
    {
        return false;
    }

    public virtual bool AxisEnabled(InputLayout.Axis axis)
    {
        return false;
    }

    public virtual bool ButtonEnabled(InputLayout.Button button)
    {
        return false;
    }

    public virtual int GetHardwareID()
    {
        // Logs on every call that reaches this base version, then reports -1; a MenuController
        // without a parent returns this same result.
        Debug.Log("Controller.GetHardwareId()");
        return -1;
    }
}
