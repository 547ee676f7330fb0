/*
 * Serializable pair of style states for a menu entry's normal and selected looks.
 */
using UnityEngine;

[System.Serializable]
public class GUIMenuStyle {
	public GUIStyleState normal;
	public GUIStyleState selected;
}
