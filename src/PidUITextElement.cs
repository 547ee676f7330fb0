/*
 * Lays out a block of pre-wrapped text as a vertical stack of PidUITextLine objects. A
 * TextBoxFormatter supplies the wrapped lines and the layout limits, and the element keeps those
 * limits so that changing Text or Scale can run the formatter again and rebuild every line.
 * UpdateArea then positions the lines under the element's position according to the horizontal
 * alignment. It also computes the bounding rectangle that Size reports and raises OnSizeChanged
 * when that size moves noticeably. Tint and rotation are pushed down to each line, and rendering
 * draws the lines in order.
 */
using UnityEngine;

public class PidUITextElement : PidUIElement
{
	public enum HAlign
	{
		LEFT,
		CENTER,
		RIGHT
	}
	
	private HAlign _alignment;
	private string _string;
	private Color _color;
	private Vector2 _scale;
	private Vector2 _position;
	private Rect _area;
	private PidUITextLine[] _lines;
	private GUIStyle _style;
	private float _rotation;

	/// <summary>
	/// Handed to every line this element creates, which passes it on to macro replacement.
	/// </summary>
	private bool _forceReplace = true;
	
	/// <summary>
	/// Wrapping limits; the constructors overwrite these with the formatter's values, and Text
	/// reuses them when it re-formats.
	/// </summary>
	private float _maxWidth = PidGUI.UIArea.width;
	private float _maxHeight = PidGUI.UIArea.height;
	private float _minWidth = 200.0f;
	private float _ratio = 6.0f;
	
	public PidUITextElement(TextBoxFormatter formattedText, Color tint, Vector2 position)
	{
		_string		= formattedText.Text;
		_color		= tint;
		_scale		= formattedText.Scale;
		_position	= position;
		_style		= formattedText.Style;
		
		_minWidth = formattedText.MinWidth;
		_ratio = formattedText.PreferredRatio;
		_maxWidth = formattedText.MaxWidth;
		_maxHeight = formattedText.MaxHeight;

		_alignment	= HAlign.LEFT;
		_lines 		= new PidUITextLine[formattedText.Lines.Length];	
		
		for (int i = 0; i < formattedText.Lines.Length; ++i)
		{
			_lines[i]  = new PidUITextLine(formattedText.Lines[i], tint, _scale, Vector2.zero, _rotation, _style, _forceReplace);
		}
			
		// Lines are created at zero; this call gives them their real positions and sets the area.
		UpdateArea();
	}
	
	public PidUITextElement(TextBoxFormatter formattedText, Color tint, Vector2 position, HAlign alignment, bool doesTint, bool force)
	{
		_string		= formattedText.Text;
		_color		= tint;
		_scale		= formattedText.Scale;
		_position	= position;
		_style		= formattedText.Style;

		_minWidth = formattedText.MinWidth;
		_ratio = formattedText.PreferredRatio;
		_maxWidth = formattedText.MaxWidth;
		_maxHeight = formattedText.MaxHeight;

		_alignment	= alignment;
		_doesTint = doesTint;
		
		_forceReplace = force;
		
		_lines 		= new PidUITextLine[formattedText.Lines.Length];	
		
		for (int i = 0; i < formattedText.Lines.Length; ++i)
		{
			_lines[i]  = new PidUITextLine(formattedText.Lines[i], tint, _scale, Vector2.zero, _rotation, _style, _doesTint, _forceReplace);
		}
			
		UpdateArea();
	}
	
	public override Color Tint
	{
		get { return _color; }
		set
		{
			_color = value;
			foreach (PidUITextLine l in _lines)
			{
				l.Tint = _color;
			}
		}
	}
	
	public override Vector2 Scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			// Reassigning the current text re-runs the formatter with the new scale, so wrapping
			// and line sizes follow the scale.
			Text = _string;
		}
	}

	public override Vector2 Position
	{
		get { return _position; }
		set
		{
			_position = value;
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
		set
		{
			_rotation = value;
			foreach (PidUITextLine l in _lines)
			{
				l.Rotation = _rotation;
			}
		}
	}
	
	public HAlign Alignment
	{
		get { return _alignment; }
		set
		{
			_alignment = value;
			UpdateArea();
		}
	}
	
	public string Text
	{
		get
		{
			return _string;
		}
		set
		{
			_string = value;
			TextBoxFormatter formatter = new TextBoxFormatter(_string, _style, _scale, _maxWidth, _maxHeight, _minWidth, _ratio);
			_lines = new PidUITextLine[formatter.Lines.Length];
			
			for (int i = 0; i < formatter.Lines.Length; ++i)
			{
				_lines[i]  = new PidUITextLine(formatter.Lines[i], Tint, _scale, Vector2.zero, _rotation, _style, _doesTint, _forceReplace);
			}
			
			UpdateArea();
		}
	}
	
	public GUIStyle Style
	{
		get { return _style; }
		set
		{
			_style = value;
		}
	}
	
	public Rect Area
	{
		get { return _area; }	
	}
	
	public PidUITextLine[] Lines
	{
		// Split builds a PidUITextLine array, so the cast back succeeds; callers get clones, and
		// changing them does not affect this element.
		get { return (PidUITextLine[])Split(); }
	}

	public override PidUIElement Clone()
	{
		return new PidUITextElement(new TextBoxFormatter(_string, _style, _scale, _maxWidth, _maxHeight, _minWidth, _ratio), 
			_color, _position, _alignment, _doesTint, _forceReplace);
	}
	
	public override PidUIElement[] Split()
	{
		PidUITextLine[] ret = new PidUITextLine[_lines.Length];
		for (int i = 0; i < _lines.Length; ++i)
		{
			ret[i] = (PidUITextLine)_lines[i].Clone();
		}
		
		return ret;
	}

	/// <summary>
	/// The first pass finds the widest line and the total height; the second stacks the lines top
	/// to bottom and aligns each within the widest width. Example: with widths 100 and 60, CENTER
	/// puts the second line at x = position.x + 50 - 30 = position.x + 20, and RIGHT puts it at
	/// position.x + 40.
	/// </summary>
	private void UpdateArea()
	{
		// recompute position of all lines
		Rect old = _area;
		float yOffset = 0.0f;
		
		// calc actual pixel width
		Vector2 pixelWidths = Vector2.zero;
		for (int i = 0; i < _lines.Length; ++i)
		{
			pixelWidths.x = Mathf.Max(pixelWidths.x, _lines[i].Size.x);
			pixelWidths.y += _lines[i].Size.y;
		}
		
		for (int i = 0; i < _lines.Length; ++i)
		{
			if (_alignment == HAlign.LEFT)
			{
				_lines[i].Position = new Vector2(Position.x, Position.y + yOffset);
			}
			else if (_alignment == HAlign.CENTER)
			{
				_lines[i].Position = new Vector2(Position.x + (pixelWidths.x * 0.5f) - (_lines[i].Size.x * 0.5f), Position.y + yOffset);
			}
			else
			{
				_lines[i].Position = new Vector2(Position.x + pixelWidths.x - _lines[i].Size.x, Position.y + yOffset);
			}
			yOffset += _lines[i].Size.y;
		}

		if (_lines.Length > 0)
		{
			// NaN marks a corner not yet set, so the first line always initializes it; any
			// comparison with NaN is false, hence the explicit IsNaN checks.
			Vector2 topLeft = new Vector2(float.NaN, float.NaN);
			Vector2 bottomRight = new Vector2(float.NaN, float.NaN);
			
			for (int i = 0; i < _lines.Length; ++i)
			{
				if (_lines[i].Position.x < topLeft.x || float.IsNaN(topLeft.x))
				{
					topLeft.x = _lines[i].Position.x;
				}
				if (_lines[i].Position.y < topLeft.y || float.IsNaN(topLeft.y))
				{
					topLeft.y = _lines[i].Position.y;
				}

				if (_lines[i].Position.x + _lines[i].Size.x > bottomRight.x || float.IsNaN(bottomRight.x))
				{
					bottomRight.x = _lines[i].Position.x + _lines[i].Size.x;
				}
				if (_lines[i].Position.y + _lines[i].Size.y > bottomRight.y || float.IsNaN(bottomRight.y))
				{
					bottomRight.y = _lines[i].Position.y + _lines[i].Size.y;
				}
			}
		
			_area = new Rect(topLeft.x, topLeft.y, bottomRight.x - topLeft.x, bottomRight.y - topLeft.y);
		}
		else
		{
			// With no lines the area collapses to an empty rectangle at the origin.
			_area = new Rect();
		}
		
		// Only size changes longer than 0.1 notify listeners; moving the element keeps its size
		// and raises nothing.
		if ((new Vector2(_area.width, _area.height) - new Vector2(old.width, old.height)).magnitude > 0.10f)
		{
			if (OnSizeChanged != null)
			{
				OnSizeChanged(this);
			}
		}
	}
	
	public override void Render()
	{
		for (int i = 0; i < _lines.Length; ++i)
		{
			_lines[i].Render();
		}       
	}
}
