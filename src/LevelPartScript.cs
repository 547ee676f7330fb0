using UnityEngine;

/// <summary>
/// The root of a level part loaded additively; LoadLevelTriggerScript switches it on once loaded.
/// </summary>
public class LevelPartScript : MonoBehaviour
{
	public void Activate(bool _active)
	{
		gameObject.SetActiveRecursively(_active);
	}
}
