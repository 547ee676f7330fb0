using UnityEngine;

/// <summary>
/// The saved identity of a placed object: its id names the object's flags in the game state.
/// </summary>
public class SaveObjectScript : MonoBehaviour
{
	public int _uniqueID;

	public string GetID()
	{
		return _uniqueID.ToString();
	}
}
