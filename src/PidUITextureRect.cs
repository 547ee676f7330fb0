/*
 * Draws a single texture stretched over a rectangle, tinted with its own color. Position is the
 * rectangle's top-left corner, and Size is the stored rectangle scaled by Scale, so scaling
 * changes the drawn size without altering the stored area.
 */
using UnityEngine;

public class PidUITextureRect : PidUIElement
{
	private Texture2D _texture;
	private Color _color;
	private Vector2 _scale;
	private Rect _area;
	private float _rotation;
	
	public PidUITextureRect(Texture2D texture, Color color, Rect area)
	{
		_area = area;
		_color = color;
		_texture = texture;
		_rotation = 0;
		_scale = Vector2.one;
	}
	
	public override Color Tint
	{
		get { return _color; }
		set { _color = value; }
	}
	
	public override Vector2 Scale
	{ 
		get { return _scale; }
		set 
		{ 
			_scale = value;
			// A new scale changes the reported Size, so listeners are notified.
			if (OnSizeChanged != null)
				OnSizeChanged(this);
		}
	}
	
	public override Vector2 Position
	{
		get { return new Vector2(_area.xMin, _area.yMin); }
		set
		{ _area = new Rect(value.x, value.y, _area.width, _area.height); }
	}
	
	public override Vector2 Size
	{
		get { return new Vector2(_area.width * _scale.x, _area.height * _scale.y); }
	}
	
	public void SetSize(Vector2 value)
	{
		_area = new Rect(_area.xMin, _area.yMin, value.x, value.y);
		if (OnSizeChanged != null)
			OnSizeChanged(this);
	}
	
	public override float Rotation
	{
		get { return _rotation; }
		set { _rotation = value; }
	}
	
	public Texture2D Texture
	{
		get { return _texture; }
		set { _texture = value; }
	}
	
	public override void Render()
	{
		// The global GUI color is saved and restored around the draw, so this tint affects only
		// this texture.
		Color oldColor = PidGUI.color;
		PidGUI.color = Tint;
		
		if (Texture != null)
		{	
			PidGUI.matrix = Matrix4x4.identity;
			PidGUI.DrawTexture(new Rect(_area.xMin, _area.yMin, _area.width * _scale.x, _area.height * _scale.y), Texture, ScaleMode.StretchToFill);
		}

		PidGUI.color = oldColor;
	}
	
	public override PidUIElement Clone()
	{
		// MemberwiseClone copies every field, including the event; clearing OnSizeChanged keeps
		// the copy from notifying the original's listeners.
		PidUITextureRect ret = (PidUITextureRect)MemberwiseClone();
		ret.OnSizeChanged = null;
		ret._texture = _texture;
		ret._doesTint = _doesTint;
		
		return ret;
	}
	
	public override PidUIElement[] Split()
	{
		return null;
	}
}
