/*
 * Holds one child element inside a fixed-size box and keeps the child placed by horizontal and
 * vertical alignment plus a constant offset. Setting position, scale or rotation calls
 * UpdateSubElementPosition afterwards, so the child's position is always derived from the
 * container's state. Tint, rendering and per-frame updates are passed straight through to the
 * child.
 */
using UnityEngine;

public class PidUIFixedContainer : PidUIElement, IPidUIUpdatable
{
	public enum VALIGN
	{
		TOP,
		CENTER,
		BOTTOM,
	}

	public enum HALIGN
	{
		LEFT,
		CENTER,
		RIGHT,
	}
	
	
	private Vector2 _position;
	private Vector2 _size;
	private Vector2 _offset;
	private PidUIElement _subElement;
	private VALIGN _vAlign;
	private HALIGN _hAlign;

	public PidUIFixedContainer(Vector2 size, PidUIElement subElement, Vector2 subElementOffset, VALIGN valign, HALIGN halign)
	{
		_size = size;
		_subElement = subElement;
		_offset = subElementOffset;
		_vAlign = valign;
		_hAlign = halign;
		
		_position = Vector2.zero;
		// Runs once here so the child is placed relative to the origin before any Position is
		// assigned.
		UpdateSubElementPosition();
	}
	
	public override Vector2 Scale
	{ 
		get { return _subElement.Scale; }
		set 
		{ 
			_subElement.Scale = value;
			UpdateSubElementPosition();
		}
	}
	
	public override Vector2 Position
	{
		get { return _position; }
		set
		{
			_position = value;
			UpdateSubElementPosition();
		}
	}
	
	public override Vector2 Size
	{
		get { return _size; }
	}
	
	public override float Rotation
	{
		get { return _subElement.Rotation; }
		set { _subElement.Rotation = value; UpdateSubElementPosition(); }
	}
	
	public override Color Tint
	{
		get { return _subElement.Tint; }
		set { _subElement.Tint = value; }
	}
	
	public PidUIElement SubElement
	{
		get { return _subElement; }
	}
	
	public override void Render()
	{
		_subElement.Render();
	}
	
	public void Update(Controller c, float delta)
	{
		if (_subElement is IPidUIUpdatable)
		{
			((IPidUIUpdatable)_subElement).Update(c, delta);
		}
	}
	
	public override PidUIElement[] Split()
	{
		return new PidUIElement[]{_subElement.Clone()};
	}
	
	public override PidUIElement Clone()
	{
		// Position is set through the property so the copy reruns the layout for the copied
		// position.
		return new PidUIFixedContainer(_size, _subElement.Clone(), _offset, _vAlign, _hAlign)
		{
			Position = _position,
			_doesTint = _doesTint
		};
	}

	/// <summary>
	/// LEFT/TOP keep the box edge, CENTER centers the child's current size, and RIGHT/BOTTOM align
	/// the far edges; the fixed offset is added last. Example: box width 200 and child width 50
	/// with CENTER give x = position.x + 100 - 25 = position.x + 75.
	/// </summary>
	private void UpdateSubElementPosition()
	{
		float xOffset = _position.x;
		if (_hAlign == HALIGN.CENTER)
		{
			xOffset = _position.x + (_size.x * 0.5f) - (_subElement.Size.x * 0.5f);
		}
		else if (_hAlign == HALIGN.RIGHT)
		{
			xOffset = _position.x + _size.x - _subElement.Size.x;
		}
		
		float yOffset = _position.y;
		if (_vAlign == VALIGN.CENTER)
		{
			yOffset = _position.y + (_size.y * 0.5f) - (_subElement.Size.y * 0.5f);
		}
		else if (_vAlign == VALIGN.BOTTOM)
		{
			yOffset = _position.y + _size.y - _subElement.Size.y;
		}
		
		_subElement.Position = new Vector2(xOffset, yOffset) + _offset;
	}
}
