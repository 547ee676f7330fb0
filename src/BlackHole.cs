using UnityEngine;

/// <summary>
/// The black hole inside the moon. What it holds (its graphics and the BlackHoleController with
/// the screen effect and the kill radius) stays hidden until Begin switches it on.
/// </summary>
public class BlackHole : MonoBehaviour
{
	/// <summary>
	/// Hidden in Awake, before any Start, so the controller does not put its effect on the camera
	/// early.
	/// </summary>
	void Awake()
	{
		foreach (Transform child in transform)
		{
			child.gameObject.SetActiveRecursively(false);
		}
	}

	public void Begin()
	{
		gameObject.SetActiveRecursively(true);
	}
}
