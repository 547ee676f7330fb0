using System.Collections.Generic;

/// <summary>
/// The buttons of a GUIItemScript.
/// </summary>
[System.Serializable]
public class GUIList
{
	public List<GUIItem> _items = new List<GUIItem>();
}
