/*
 * Forwards input queries to ActualController, answering zero or false when none is set or when all
 * input is disabled. The MENU button still passes through while input is disabled. Per-button and
 * enable-all requests are ignored, and AxisEnabled and ButtonEnabled report false. GetInputLayout
 * needs ActualController to be set.
 */
using UnityEngine;

public class StubController : Controller {
	
	private Controller _actualController;
	
	private bool _allInputDisabled;
	
	public Controller ActualController
	{
		get { return _actualController; }
		set { _actualController = value; }
	}
	
	public override InputLayout GetInputLayout()
	{
		return ActualController.GetInputLayout();
	}	
	
	public override void SetAllInputEnabled(bool enabled) 
	{
		// do nothing
	}
	
	public override void SetAllInputDisabled(bool enabled)
	{
		// The flag only filters queries made through this object and is not passed on to the inner
		// controller.
		_allInputDisabled = enabled;
	}
	
	public override void SetButtonEnabled(InputLayout.Button button, bool enabled)
	{
		// do nothing
	}
	
	public override Vector3 GetDirection()
	{
		if(_actualController != null && !_allInputDisabled)
			return _actualController.GetDirection();
		return Vector3.zero;
	}
	public override float GetAxis(InputLayout.Axis axis)
	{
		if(_actualController != null && !_allInputDisabled)
			return _actualController.GetAxis(axis);
		return 0.0f;
	}
	public override bool GetButton(InputLayout.Button button)
	{
		// MENU is exempt so a menu can still open while all other input is disabled.
		if(_actualController != null && (!_allInputDisabled || button == InputLayout.Button.MENU))
			return _actualController.GetButton(button);
		return false;
	}
	public override bool GetButtonDown(InputLayout.Button button)
	{
		if(_actualController != null && (!_allInputDisabled || button == InputLayout.Button.MENU))
			return _actualController.GetButtonDown(button);
		return false;
	}
	public override bool GetButtonUp(InputLayout.Button button)
	{
		if(_actualController != null && (!_allInputDisabled || button == InputLayout.Button.MENU))
			return _actualController.GetButtonUp(button);
		return false;
	}
	public override bool AxisEnabled(InputLayout.Axis axis)
	{
		return false;
	}
	public override bool ButtonEnabled(InputLayout.Button button)
	{
		return false;
	}
	
}
