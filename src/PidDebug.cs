using UnityEngine;

/// <summary>
/// Raw input for the debug input recorder.
/// </summary>
public static class PidDebug
{
	public static float GetAxis(string axis)
	{
		return Input.GetAxis(axis);
	}
}
