/*
 * When _visible, OnGUI draws an optional full-screen background, then each visible GUIItem from
 * _guiList as a button; presses are only logged. GetItem searches the list by name and returns the
 * first match, or null. The static backup is shared by all instances.
 */
using UnityEngine;

public class GUIItemScript : MonoBehaviour {

	public bool _visible = false;

    public Texture2D _background;
    public GUIList _guiList = new GUIList();

    public static GUIList _guiListBackup = null;

    public GUIItem GetItem(string name)
    {
        foreach (GUIItem guiItem in _guiList._items)
        {
            if (guiItem._name == name)
            {
                return guiItem;
            }
        }

        return null;
    }

    void OnDisable()
    {
        // Only the first list seen on disable is kept; later disables leave the backup unchanged.
        if (_guiListBackup == null)
        {
            _guiListBackup = _guiList;
        }
    }
	
	// Use this for initialization
	void Start () {

        // Ensures at least one item, so an empty list still yields one default button.
        if (_guiList._items.Count == 0)
        {
            _guiList._items.Add(new GUIItem());
        }
	}

    void OnGUI()
    {
        if (_visible)
        {
            if (_background)
            {
                // 1280×720 matches the layout GUIItem.GetRect scales to.
                PidGUI.DrawTexture(new Rect(0, 0, 1280, 720), _background);
            }

            for (int i = 0; i < _guiList._items.Count; i++)
            {
                GUIItem item = _guiList._items[i];

                if (item._visible)
                {
                    if (PidGUI.Button(item.GetRect(), item._content, item._style))
                    {
                        Debug.Log("Button Pressed!");
                    }
                }
            }
        }
    }
}
