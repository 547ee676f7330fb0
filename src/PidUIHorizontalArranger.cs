/*
 * Lays out a row of child UI elements inside a rectangle, placing them left to right with a gap,
 * aligning the row horizontally (packed or stretched) and each child vertically. Each child is
 * held as an Element record with its own base color, per-child alignment and offset. AddElement
 * stores a child, hooks its size-change event and re-runs the layout. AdjustArrangement is the one
 * place positions are computed; it runs on add, on a Position change and on any child resize, then
 * records the occupied bounding box and raises OnSizeChanged when that box's size moves by more
 * than 0.1. Tint, Render and Update are passed on to the children.
 */
using UnityEngine;
using System.Collections.Generic;

public class PidUIHorizontalArranger : PidUIElement, IPidUIUpdatable
{
	public enum HAlign { COMPRESS_LEFT, COMPRESS_RIGHT, COMPRESS_CENTER, FILL_LEFT, FILL_RIGHT, FILL_CENTER };
	public enum VAlign { TOP, CENTER, BOTTOM };
	public enum ElementHAlign { DEFAULT, LEFT, CENTER, RIGHT };

	/// <summary>
	/// Per-child record; _color is the child's own base tint, which is combined with the arranger's
	/// tint rather than overwritten by it.
	/// </summary>
	public struct Element
	{
		public Color _color;
		public PidUIElement _e;
		public ElementHAlign _align;
		public Vector2 _offset;
	};
	
	public PidUIHorizontalArranger(Rect area, float spacing, HAlign align, VAlign valign)
	{
		_tint = Color.white;
		_area = area;
		_spacing = spacing;
		_valign = valign;
		_halign = align;
		_usedArea = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	}
	
	/// <summary>
	/// Returns false if the element is not in the row; the child's visible tint changes only the
	/// next time Tint is assigned.
	/// </summary>
	public bool SetElementColor(PidUIElement ui, Color c)
	{
		for (int i = 0; i < _elements.Count; i++) {
			if (_elements[i]._e == ui) {
				// Element is a struct, so the copy is modified and then written back into the
				// list.
				Element e = _elements[i];
				e._color = c;
				_elements[i] = e;
				return true;
			}
		}
		
		return false;
	}

	override public Color Tint { get { return _tint; } 
		set { _tint = value;
			// Set individual element Tints.
			foreach (Element e in _elements) {
				// Tinting children get base color times arranger tint; others keep their base RGB
				// and take only the arranger's alpha, so fades still reach them.
				if (e._e._doesTint) {
					e._e.Tint = e._color * _tint;
				} else {
					e._e.Tint = new Color(e._color.r, e._color.g, e._color.b,
						e._color.a * _tint.a);
				}
			}
		}
	}
	
	override public Vector2 Scale { get; set; }
	override public Vector2 Position { get { return new Vector2(_area.xMin, _area.yMin); }
		set { _area = new Rect(value.x, value.y, _area.width, _area.height); AdjustArrangement(); } }
	
	/// <summary>
	/// Fill modes report the configured area where that side is positive and fall back to the
	/// measured extent otherwise; compress modes always report the measured extent.
	/// </summary>
	override public Vector2 Size {
		get {
			if (_halign == HAlign.FILL_CENTER
				|| _halign == HAlign.FILL_LEFT
				|| _halign == HAlign.FILL_RIGHT) {
				return new Vector2(_area.width > 0.0f ? _area.width : _usedArea.width,
					_area.height > 0.0f ? _area.height : _usedArea.height);
			} else {
				return new Vector2(_usedArea.width, _usedArea.height);
			}
		}
	}

	override public float Rotation { get; set; }

	override public PidUIElement Clone()
	{
		PidUIHorizontalArranger other = new PidUIHorizontalArranger(_area, _spacing,
			_halign, _valign);

		other.SetXLock(_xlock);

		foreach (Element e in _elements) {
			// Clone our element and apply our color.
			PidUIElement ee = e._e.Clone();
			// Giving the clone its base color first lets AddElement capture it as that child's
			// _color; the final Tint assignment then recombines it with the arranger tint.
			ee.Tint = e._color;
			other.AddElement(ee, e._align, e._offset, e._e._doesTint);
		}
		
		other._doesTint = _doesTint;
		other.Tint = Tint;
		return other;
	}

	override public PidUIElement[] Split()
	{
		// Split into the arrangement elements themselves.
		PidUIElement[] elems = new PidUIElement[_elements.Count];

		int i = 0;
		foreach (Element e in _elements) {
			elems[i++] = e._e.Clone();
		}

		return elems;
	}

	public void SetXLock(bool locked)
	{
		_xlock = locked;
	}
	
	public T AddElement<T>(T e) where T : PidUIElement
	{
		return AddElement<T>(e, ElementHAlign.DEFAULT);
	}

	public T AddElement<T>(T e, ElementHAlign elementAlign) where T : PidUIElement
	{
		return AddElement(e, elementAlign, Vector2.zero);
	}

	public T AddElement<T>(T e, ElementHAlign elementAlign, Vector2 offset) where T : PidUIElement
	{
		return AddElement(e, elementAlign, offset, true);
	}

	public T AddElement<T>(T e, ElementHAlign elementAlign, Vector2 offset, bool doesTint) where T : PidUIElement
	{
		Element ee;
		ee._e = e;
		ee._align = elementAlign;
		ee._color = e.Tint;
		ee._offset = offset;
		ee._e._doesTint = doesTint;
		ee._e.Tint = _tint * ee._color;
		ee._e.OnSizeChanged += OnResize;

		if (e is IPidUIUpdatable) {
			_updatables.Add((IPidUIUpdatable)ee._e);
		}

		_elements.Add(ee);

		AdjustArrangement();

		return e;
	}

	override public void Render()
	{
		foreach (Element e in _elements) {
			e._e.Render();
		}
	}
	
	public void Update(Controller c, float delta)
	{
		foreach (IPidUIUpdatable u in _updatables) {
			u.Update(c, delta);
		}
	}

	private void OnResize(PidUIElement e)
	{
		AdjustArrangement();
	}

	/// <summary>
	/// Width of every element after index i plus one spacing each, used to pin RIGHT-aligned
	/// children to the area's right edge; only x is used.
	/// </summary>
	private Vector2 GetLaterSizes(Vector2[] sizes, int i)
	{
		Vector2 ret = Vector2.zero;
		for (int j = i + 1; j < sizes.Length; j++) {
			ret += sizes[j];
			ret.x += _spacing;
		}

		return ret;
	}
	
	private void AdjustArrangement()
	{
		// Kept to compare against the new bounding box at the end.
		Vector2 lastArea = new Vector2(_usedArea.width, _usedArea.height);
	
		// Gather the total size of our elements.
		Vector2[] sizes = new Vector2[_elements.Count];
		Vector2 size = Vector2.zero;
		int c = 0;
		foreach (Element e in _elements) {
			Vector2 es = e._e.Size;
			sizes[c++] = es;

			if (es.y > size.y) {
				size.y = es.y;
			}

			size.x += es.x;
		}
		
		// Align as needed.
		float x = 0.0f;
		float w = _area.width, h = _area.height;
		
		// A negative area side means size to content: width becomes total element width plus the
		// gaps between elements.
		if (w < 0.0f) w = size.x + (_elements.Count - 1) * _spacing;
		if (h < 0.0f) h = size.y;
		
		// Example: width 100, elements 20 and 30 wide, spacing 10 gives content 60, so centering
		// starts x at 50 - 30 = 20 and right-packing starts it at 40.
		if (_halign == HAlign.COMPRESS_CENTER) {
			x = w * 0.5f - (size.x + (_elements.Count - 1) * _spacing) * 0.5f;
		} else if (_halign == HAlign.COMPRESS_RIGHT) {
			x = w - (size.x + (_elements.Count - 1) * _spacing);
		}

		c = 0;

		float mult = 1.0f;
		// Fill modes stretch each slot by mult so that slots plus gaps span w; with the numbers
		// above mult = (100 - 10) / 50 = 1.8. With zero content width mult stays 1.
		if (_halign == HAlign.FILL_RIGHT
			|| _halign == HAlign.FILL_CENTER
			|| _halign == HAlign.FILL_LEFT) {

			// Increase spacing by a factor
			if (size.x > 0.0f)
				mult = (w - (_elements.Count - 1) * _spacing) / size.x;
		}

		// Used `bounding box'
		Vector2 minPos = new Vector2(float.NaN, float.NaN), maxPos = new Vector2(float.NaN, float.NaN);

		foreach (Element e in _elements) {
			
			Vector2 v = new Vector2();

			// X-locked rows keep each child's current horizontal position and only place it
			// vertically.
			if (_xlock) {
				v.x = e._e.Position.x;
			} else if (e._align == ElementHAlign.DEFAULT) {
				if (_halign == HAlign.FILL_CENTER) {
					// Centers the child in its stretched slot: the 20-wide element gets 20 * 0.8 *
					// 0.5 = 8 of padding on its left.
					v.x = _area.xMin + x + sizes[c].x * (mult - 1.0f) * 0.5f;
				} else if (_halign == HAlign.FILL_RIGHT) {
					v.x = _area.xMin + x + sizes[c].x * (mult - 1.0f);
				} else {
					v.x = _area.xMin + x;
				}
			} else if (e._align == ElementHAlign.LEFT) {
				v.x = _area.xMin + x;
			} else if (e._align == ElementHAlign.RIGHT) {
				v.x = _area.xMax - (sizes[c].x + GetLaterSizes(sizes, c).x);
			} else if (e._align == ElementHAlign.CENTER) {
				v.x = _area.xMin + x + sizes[c].x * (mult - 1.0f) * 0.5f;
			}
			
			switch (_valign) {
			case VAlign.CENTER:
				v.y = _area.yMin + h * 0.5f - sizes[c].y * 0.5f;
				break;
			case VAlign.TOP:
				v.y = _area.yMin;
				break;
			case VAlign.BOTTOM:
				v.y = _area.yMin + h - sizes[c].y;
				break;
			}

			// Under x-lock only the vertical offset applies, since adding x to a kept position
			// would shift it again on every layout.
			if (_xlock) {
				v.y += e._offset.y;
			} else {
				v += e._offset;
			}
			
			e._e.Position = v;

			// NaN marks an empty box, so the first child sets both corners outright.
			if (v.x < minPos.x || float.IsNaN(minPos.x)) minPos.x = v.x;
			if (v.y < minPos.y || float.IsNaN(minPos.y)) minPos.y = v.y;
			
			if (e._e.Size.x + v.x > maxPos.x || float.IsNaN(maxPos.x)) maxPos.x = e._e.Size.x + v.x;
			if (e._e.Size.y + v.y > maxPos.y || float.IsNaN(maxPos.y)) maxPos.y = e._e.Size.y + v.y;

			// Left sided elements don't declare any extra space. This is reserved for text labels.
			if (e._align == ElementHAlign.LEFT) {
				x += sizes[c].x;
			} else {
				// All other children advance by their stretched width plus one gap; with mult 1.8
				// the 20-wide element moves x on by 46.
				x += sizes[c].x * mult + _spacing;
			}

			c++;
		}
		
		// With no children the corners would stay NaN, so the used area is zeroed instead.
		if (_elements.Count == 0) {
			_usedArea = new Rect(0, 0, 0, 0);
		} else {
			_usedArea = new Rect(minPos.x, minPos.y, maxPos.x - minPos.x, maxPos.y - minPos.y);
		}

		// Call the callback if we are different
		if ((lastArea - new Vector2(_usedArea.width, _usedArea.height)).magnitude > 0.1f) {
			// Call callback
			if (OnSizeChanged != null) {
				OnSizeChanged(this);
			}
		}
	}

	private Rect _usedArea;
	private Rect _area;
	private float _spacing;
	private HAlign _halign;
	private VAlign _valign;
	bool _xlock;
	Color _tint;
	private List<IPidUIUpdatable> _updatables = new List<IPidUIUpdatable>();
	private List<Element> _elements = new List<Element>();
}
