/*
 * Defines the drawable UI element contract (tint, scale, position, size, rotation, rendering,
 * splitting, cloning) and one element that draws a single character. PidUICharacter caches its
 * screen rect. Each setter that changes layout (scale, position, character, style) recomputes that
 * rect through UpdateArea and notifies OnSizeChanged listeners. Tint and rotation only affect
 * drawing.
 */
using System;
using UnityEngine;

public abstract class PidUIElement : ICloneable
{
	public delegate void ResizeCallback(PidUIElement element);
	public ResizeCallback OnSizeChanged;

	public abstract Color Tint { get; set; }
	public abstract Vector2 Scale { get; set; }
	public abstract Vector2 Position { get; set; }
	public abstract Vector2 Size { get; }
	public abstract float Rotation { get; set; }

	public bool _doesTint = true;
	
	public abstract void Render();
	
	public abstract PidUIElement[] Split();
	
	public abstract PidUIElement Clone();
	/// <summary>
	/// The explicit ICloneable implementation forwards to the typed Clone.
	/// </summary>
	object ICloneable.Clone() { return Clone(); }
}

public class PidUICharacter : PidUIElement
{
	private char _character;
	private Color _color;
	private Vector2 _scale;
	private Vector2 _position;
	private Rect _area;
	private GUIStyle _style;
	private float _rotation;
	
	public PidUICharacter(char character, Color color, Vector2 scale, Vector2 position, GUIStyle style, float rotation)
	{
		_character = character;
		_color = color;
		_scale = scale;
		_position = position;
		_style = style;
		_rotation = rotation;
		
		// CalcSize is called on _style here, so a null style fails at construction.
		UpdateArea();
	}
	
	public override Color Tint
	{
		get { return _color; }
		set { _color = value; }
	}
	
	public override Vector2 Scale
	{
		get { return _scale; }
		set { _scale = value;
			UpdateArea();
		}
	}
	
	public override Vector2 Position
	{
		get { return _position; }
		set { _position = value;
			UpdateArea();
		}
	}
	
	public override Vector2 Size
	{
		get { return new Vector2(_area.width, _area.height); }
	}
	
	public override float Rotation
	{
		get { return _rotation; }
		set { _rotation = value; }
	}
	
	public override void Render()
	{
		PidGUI.DrawText(_character.ToString(), _area, _rotation, _scale, _color, _style);
	}

	public override PidUIElement Clone()
	{
		// MemberwiseClone is shallow, so the clone shares the same GUIStyle object. The listener
		// is cleared so the clone's resizes do not reach the original's subscribers.
		PidUIElement clone = (PidUIElement)MemberwiseClone();
		clone.OnSizeChanged = null;
		clone._doesTint = _doesTint;
		return clone;
	}

	public override PidUIElement[] Split()
	{
		// A single character cannot be broken into smaller elements.
		return null;
	}
	
	public char Character
	{
		get { return _character; }
		set { _character = value; UpdateArea(); }
	}
	
	public GUIStyle Style
	{
		get { return _style; }
		set { _style = value; UpdateArea(); }
	}
	
	private void UpdateArea()
	{
		// If the style measures the glyph as 10×20 and the scale is (2, 0.5), the cached area is
		// 20×10, placed at _position.
		Vector2 area = _style.CalcSize(new GUIContent(_character.ToString()));
		area.x *= _scale.x;
		area.y *= _scale.y;
		
		_area = new Rect(_position.x, _position.y, area.x, area.y);
		if (OnSizeChanged != null) OnSizeChanged(this);
	}
}
