/*
 * GUIItem holds one serializable button entry, and GetRect turns its settings into a Rect on a
 * 1280×720 layout. Relative sizes and positions are fractions of that layout; when _calculateSize
 * is set, the style's measured content size replaces any stored or relative size.
 */
using System;
using UnityEngine;

[Serializable]
public class GUIItem
{
	public string _name = string.Empty;
	public bool _visible = true;
	public GUIContent _content;
	public GUIStyle _style;
	public bool _relativePosition = true;
	public Vector2 _pos = Vector2.zero;
	public bool _relativeSize;
	public bool _calculateSize = true;
	public Vector2 _size;

	public GUIItem()
	{
		_content = new GUIContent();
		_style = new GUIStyle();
	}
	
	public GUIItem(GUIContent content)
	{
		_content = content;
		_style = new GUIStyle();
	}
	
	public GUIItem(GUIContent content, GUIStyle style)
	{
		_content = content;
		_style = style;
	}

	public Rect GetRect()
	{
		// size
		Vector2 size = _size;
		
		if (_relativeSize)
		{
			// Example: _size (0.5, 0.1) becomes 640×72.
			size = new Vector2(_size.x * 1280, _size.y * 720);
		}

		if (_calculateSize)
		{
			size = _style.CalcSize(_content);
		}
		
		// position
		Vector2 pos = _pos;
		
		if (_relativePosition)
		{
			// Example: _pos (0.25, 0.5) becomes (320, 360).
			pos = new Vector2(1280 * _pos.x, 720 * _pos.y);
		}
		
		return new Rect(pos.x, pos.y, size.x, size.y);
	}
}
