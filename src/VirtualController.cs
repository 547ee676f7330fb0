/*
 * Merges several controllers into one. Axes and directions are summed, buttons are combined with
 * OR, and enable settings go to every controller. Button queries record which controller last
 * reported true, and GetLatestController and GetLatestHardwareID read that index. SetControllers
 * resets it.
 */
using UnityEngine;

public class VirtualController : Controller {
	
	private Controller[] _controllers;
	
	/// <summary>
	/// -1 means no button press has been recorded yet.
	/// </summary>
	private int _latestIndex = -1;
	
	public VirtualController() {
		_controllers = new Controller[0];
		_latestIndex = -1;
	}
	
	public int LatesetIndex
	{
		get { return _latestIndex; }
	}
	
	public Controller GetLatestController() 
	{
		if(_latestIndex < 0 || _latestIndex >= _controllers.Length) 
		{
			return null;
		}
		return _controllers[_latestIndex];
	}
	
	public override InputLayout GetInputLayout()
	{
		// The layout comes from the first controller only.
		if(_controllers == null || _controllers.Length == 0)
			return null;
		return _controllers[0].GetInputLayout();
	}
	
	public bool Contains(Controller c)
	{
		foreach(Controller c2 in _controllers)
		{
			if(c == c2) return true;	
		}
		return false;
	}
	
	/// <summary>
	/// Returns the first non-negative hardware ID in list order, or -1 if there is none.
	/// </summary>
	public override int GetHardwareID()
	{
		foreach(Controller c in _controllers)
		{
			int hw = c.GetHardwareID();
			if(hw >= 0) return hw;
		}
		return -1;
	}
	
	public int GetLatestHardwareID() 
	{
		if(_latestIndex == -1) return -1;
		return _controllers[_latestIndex].GetHardwareID();
	}
	
	public override void SetAllInputEnabled(bool enabled) 
	{
		foreach(Controller c in _controllers)
		{
			c.SetAllInputEnabled(enabled);	
		}
	}
	public override void SetAllInputDisabled(bool enabled)
	{
		foreach(Controller c in _controllers)
		{
			c.SetAllInputDisabled(enabled);	
		}
	}
	public override void SetButtonEnabled(InputLayout.Button button, bool enabled)
	{
		foreach(Controller c in _controllers)
		{
			c.SetButtonEnabled(button, enabled);	
		}
	}
	
	/// <summary>
	/// Every add copies the array into one a slot larger. Duplicates are not checked, so a
	/// controller added twice counts twice in sums.
	/// </summary>
	public void AddController(Controller controller) 
	{
		if(_controllers.Length == 0) 
		{
			_controllers = new Controller[1];
			_controllers[0] = controller;
		}
		else 
		{
			Controller[] newControllers = new Controller[_controllers.Length + 1];
			for(int i = 0; i < _controllers.Length; ++i) {
				newControllers[i] = _controllers[i];
			}
			newControllers[newControllers.Length - 1] = controller;
			_controllers = newControllers;
		}
	}
	
	public void SetControllers(Controller[] controllers) 
	{
		_controllers = controllers;	
		_latestIndex = -1;
	}
	
	/// <summary>
	/// Sums are not clamped. For example, two sticks at 0.8 give 1.6.
	/// </summary>
	public override Vector3 GetDirection()
	{
		Vector3 dir = Vector3.zero;
		foreach(Controller c in _controllers)
		{
			Vector3 result = c.GetDirection();	
			dir.x += result.x;
			dir.y += result.y;
			dir.z += result.z;
		}
		return dir;
	}
	public override float GetAxis(InputLayout.Axis axis)
	{
		float result = 0;
		foreach(Controller c in _controllers)
		{
			float t = c.GetAxis(axis);
			result += t;
		}
		return result;
	}
	public override bool GetButton(InputLayout.Button button)
	{
		bool result = false;
		// Every controller is queried. When several report true the highest index wins, so presses
		// on 0 and 2 leave _latestIndex at 2.
		for(int i = 0; i < _controllers.Length; ++i) {
			Controller c = _controllers[i];
			bool t = c.GetButton(button);
			if(t) 
			{
				_latestIndex = i;
			}
			result = result || t;
		}
		return result;
	}
	public override bool GetButtonDown(InputLayout.Button button)
	{
		bool result = false;
		for(int i = 0; i < _controllers.Length; ++i) {
			Controller c = _controllers[i];
			bool t = c.GetButtonDown(button);
			if(t) 
			{
				_latestIndex = i;
			}
			result = result || t;
		}
		return result;
	}
	public override bool GetButtonUp(InputLayout.Button button)
	{
		bool result = false;
		for(int i = 0; i < _controllers.Length; ++i) {
			Controller c = _controllers[i];
			bool t = c.GetButtonUp(button);
			if(t) 
			{
				_latestIndex = i;
			}
			result = result || t;
		}
		return result;
	}
	/// <summary>
	/// True if any controller has the axis enabled.
	/// </summary>
	public override bool AxisEnabled(InputLayout.Axis axis)
	{
		bool result = false;
		foreach(Controller c in _controllers)
		{
			bool t = c.AxisEnabled(axis);
			result = result || t;
		}
		return result;
	}
	public override bool ButtonEnabled(InputLayout.Button button)
	{
		bool result = false;
		foreach(Controller c in _controllers)
		{
			bool t = c.ButtonEnabled(button);
			result = result || t;
		}
		return result;
	}
	
}
