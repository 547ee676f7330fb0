/*
 * Stacks child elements vertically inside an area rect and places each one horizontally by HAlign.
 * COMPRESS modes pack the children with fixed spacing against the top, centre or bottom. FILL
 * modes stretch the step between children so the stack spans the area height. The layout is
 * rebuilt when a child is added, when Position is set, or when a child raises OnSizeChanged.
 * Afterwards the bounding box of the children is recorded, and OnSizeChanged is raised when its
 * size changes by more than 0.1.
 */
using System.Collections.Generic;
using UnityEngine;

public class PidUIVerticalArranger : PidUIElement, IPidUIUpdatable
{
	public enum VAlign
	{
		COMPRESS_TOP,
		COMPRESS_BOTTOM,
		COMPRESS_CENTER,
		FILL_TOP,
		FILL_BOTTOM,
		FILL_CENTER
	}

	public enum HAlign
	{
		LEFT,
		CENTER,
		RIGHT
	}

	private struct Element
	{
		/// <summary>
		/// The child's own tint when it was added, kept so the arranger tint can be reapplied to it
		/// later without building up.
		/// </summary>
		public Color _color;

		public PidUIElement _e;

		public Vector2 _offset;
	}

	/// <summary>
	/// Bounding box of the children's actual positions and sizes after the last layout.
	/// </summary>
	private Rect _usedArea;

	/// <summary>
	/// A negative width or height means that dimension is taken from the content during layout.
	/// </summary>
	private Rect _area;

	private float _spacing;

	private PidUIVerticalArranger.VAlign _valign;

	private PidUIVerticalArranger.HAlign _halign;

	/// <summary>
	/// When set, layout keeps each child's current y and only sets x.
	/// </summary>
	private bool _ylock;

	private Color _tint;

	/// <summary>
	/// Guards against re-entry when setting a child's Position makes it raise OnSizeChanged, which
	/// calls back into AdjustArrangement.
	/// </summary>
	private bool _adjusting;

	private List<IPidUIUpdatable> _updatables = new List<IPidUIUpdatable>();

	private List<PidUIVerticalArranger.Element> _elements = new List<PidUIVerticalArranger.Element>();

	public PidUIVerticalArranger(Rect area, float spacing, PidUIVerticalArranger.HAlign align, PidUIVerticalArranger.VAlign valign)
	{
		this.Scale = Vector2.one;
		this._tint = Color.white;
		this._area = area;
		this._spacing = spacing;
		this._halign = align;
		this._valign = valign;
	}

	public override Color Tint
	{
		get
		{
			return this._tint;
		}
		set
		{
			this._tint = value;
			foreach (PidUIVerticalArranger.Element current in this._elements)
			{
				if (current._e._doesTint)
				{
					// Children that tint get their stored colour times the arranger tint; the
					// others keep their colour and only have their alpha multiplied.
					current._e.Tint = current._color * this._tint;
				}
				else
				{
					current._e.Tint = new Color(current._color.r, current._color.g, current._color.b, current._color.a * this._tint.a);
				}
			}
		}
	}

	public override Vector2 Scale
	{
		get;
		set;
	}
	public override Vector2 Position
	{
		get
		{
			return new Vector2(this._area.xMin, this._area.yMin);
		}
		set
		{
			this._area = new Rect(value.x, value.y, this._area.width, this._area.height);
			this.AdjustArrangement();
		}
	}

	public Vector2 UsedPosition
	{
		get
		{
			return new Vector2(this._usedArea.x, this._usedArea.y);
		}
	}

	public override Vector2 Size
	{
		get
		{
			if (this._valign == PidUIVerticalArranger.VAlign.FILL_TOP || this._valign == PidUIVerticalArranger.VAlign.FILL_BOTTOM || this._valign == PidUIVerticalArranger.VAlign.FILL_CENTER)
			{
				// FILL modes report the area size where it is positive and fall back to the used
				// area otherwise; COMPRESS modes report only the used area.
				return new Vector2((this._area.width > 0f) ? this._area.width : this._usedArea.width, (this._area.height > 0f) ? this._area.height : this._usedArea.height);
			}
			return new Vector2(this._usedArea.width, this._usedArea.height);
		}
	}
	public override float Rotation
	{
		get;
		set;
	}
	public override PidUIElement Clone()
	{
		PidUIVerticalArranger pidUIVerticalArranger = new PidUIVerticalArranger(this._area, this._spacing, this._halign, this._valign);
		pidUIVerticalArranger.SetYLock(this._ylock);
		foreach (PidUIVerticalArranger.Element current in this._elements)
		{
			PidUIElement pidUIElement = current._e.Clone();
			// Restores the original colour so AddElement on the copy records it as the base
			// colour, before the arranger tint is applied again below.
			pidUIElement.Tint = current._color;
			pidUIVerticalArranger.AddElement<PidUIElement>(pidUIElement);
		}
		pidUIVerticalArranger.Tint = this.Tint;
		pidUIVerticalArranger._doesTint = this._doesTint;
		return pidUIVerticalArranger;
	}
	public override PidUIElement[] Split()
	{
		PidUIElement[] parts = new PidUIElement[this._elements.Count];
		int index = 0;
		foreach (PidUIVerticalArranger.Element current in this._elements)
		{
			parts[index++] = current._e.Clone();
		}
		return parts;
	}
	public void SetYLock(bool locked)
	{
		this._ylock = locked;
	}
	public T AddElement<T>(T e) where T : PidUIElement
	{
		PidUIVerticalArranger.Element item = default(PidUIVerticalArranger.Element);
		item._e = e;
		item._color = e.Tint;
		item._offset = Vector2.zero;
		// Each child's tint is replaced by the arranger tint times its own colour at the time it
		// is added.
		item._e.Tint = this._tint * item._color;
		// A resize of any child re-runs this arranger's layout.
		e.OnSizeChanged += new PidUIElement.ResizeCallback(this.OnResize);
		if (e is IPidUIUpdatable)
		{
			this._updatables.Add((IPidUIUpdatable)e);
		}
		this._elements.Add(item);
		this.AdjustArrangement();
		return e;
	}
	public override void Render()
	{
		foreach (PidUIVerticalArranger.Element current in this._elements)
		{
			current._e.Render();
		}
	}
	public void Update(Controller c, float delta)
	{
		// Only children that implement IPidUIUpdatable are updated, in the order they were added.
		foreach (IPidUIUpdatable current in this._updatables)
		{
			current.Update(c, delta);
		}
	}
	private void OnResize(PidUIElement e)
	{
		this.AdjustArrangement();
	}
	private void AdjustArrangement()
	{
		if (this._adjusting)
		{
			return;
		}
		this._adjusting = true;
		// Kept to compare against the new used size at the end, which decides whether
		// OnSizeChanged fires.
		Vector2 oldUsedSize = new Vector2(this._usedArea.width, this._usedArea.height);
		Vector2[] sizes = new Vector2[this._elements.Count];
		Vector2 contentSize = Vector2.zero;
		int index = 0;
		foreach (PidUIVerticalArranger.Element current in this._elements)
		{
			Vector2 size = current._e.Size;
			sizes[index++] = size;
			if (size.x > contentSize.x)
			{
				contentSize.x = size.x;
			}
			contentSize.y += size.y;
		}
		float y = 0f;
		float width = this._area.width;
		float height = this._area.height;
		if (width < 0f)
		{
			width = contentSize.x;
		}
		if (height < 0f)
		{
			// An automatic height is the content height plus spacing between children only, so
			// three children 20, 30 and 50 high with spacing 10 give 120.
			height = contentSize.y + (float)(this._elements.Count - 1) * this._spacing;
		}
		if (this._valign == PidUIVerticalArranger.VAlign.COMPRESS_CENTER)
		{
			// Example: area height 200, content 120 as above, so y starts at 100-60 = 40.
			y = height * 0.5f - (contentSize.y + (float)(this._elements.Count - 1) * this._spacing) * 0.5f;
		}
		else if (this._valign == PidUIVerticalArranger.VAlign.COMPRESS_BOTTOM)
		{
			y = height - (contentSize.y + (float)(this._elements.Count - 1) * this._spacing);
		}
		index = 0;
		float fillFactor = 1f;
		if (this._valign == PidUIVerticalArranger.VAlign.FILL_BOTTOM || this._valign == PidUIVerticalArranger.VAlign.FILL_CENTER || this._valign == PidUIVerticalArranger.VAlign.FILL_TOP)
		{
			if (contentSize.y > 0f)
			{
				// Example: height 200, spacing 10, content 100 gives (200-20)/100 = 1.8, so each
				// child's step becomes 1.8 times its height plus the spacing. With no content
				// height the factor stays 1.
				fillFactor = (height - (float)(this._elements.Count - 1) * this._spacing) / contentSize.y;
			}
		}
		Vector2 min = new Vector2(float.NaN, float.NaN);
		Vector2 max = new Vector2(float.NaN, float.NaN);
		foreach (PidUIVerticalArranger.Element current2 in this._elements)
		{
			Vector2 position = Vector2.zero;
			if (this._ylock)
			{
				position.y = current2._e.Position.y;
			}
			else if (this._valign == PidUIVerticalArranger.VAlign.FILL_CENTER)
			{
				// Puts the child in the middle of its stretched slot; a 20-high child with factor
				// 1.8 moves down by 20*0.8*0.5 = 8.
				position.y = this._area.yMin + y + sizes[index].y * (fillFactor - 1f) * 0.5f;
			}
			else if (this._valign == PidUIVerticalArranger.VAlign.FILL_BOTTOM)
			{
				position.y = this._area.yMin + y + sizes[index].y * (fillFactor - 1f);
			}
			else
			{
				position.y = this._area.yMin + y;
			}
			switch (this._halign)
			{
			case PidUIVerticalArranger.HAlign.LEFT:
				position.x = this._area.xMin;
				break;
			case PidUIVerticalArranger.HAlign.CENTER:
				position.x = this._area.xMin + width * 0.5f - sizes[index].x * 0.5f;
				break;
			case PidUIVerticalArranger.HAlign.RIGHT:
				position.x = this._area.xMin + width - sizes[index].x;
				break;
			}
			current2._e.Position = position;
			// Bounds are read back from the child after it is positioned, and the NaN start lets
			// the first child set them; with ylock on, a child's own y is what counts.
			if (current2._e.Position.x < min.x || float.IsNaN(min.x))
			{
				min.x = current2._e.Position.x;
			}
			if (current2._e.Position.y < min.y || float.IsNaN(min.y))
			{
				min.y = current2._e.Position.y;
			}
			if (current2._e.Size.x + current2._e.Position.x > max.x || float.IsNaN(max.x))
			{
				max.x = current2._e.Size.x + current2._e.Position.x;
			}
			if (current2._e.Size.y + current2._e.Position.y > max.y || float.IsNaN(max.y))
			{
				max.y = current2._e.Size.y + current2._e.Position.y;
			}
			// Children are only moved here and never resized, so FILL modes spread them out rather
			// than enlarging them.
			y += sizes[index].y * fillFactor + this._spacing;
			index++;
		}
		// With no children the NaN bounds would remain, so the used area is set to zero instead.
		if (this._elements.Count == 0)
		{
			this._usedArea = new Rect(0f, 0f, 0f, 0f);
		}
		else
		{
			this._usedArea = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}
		this._adjusting = false;
		// The re-entry guard is already cleared, so a parent handling this event can start a new
		// layout of this arranger.
		if ((oldUsedSize - new Vector2(this._usedArea.width, this._usedArea.height)).magnitude > 0.1f && this.OnSizeChanged != null)
		{
			this.OnSizeChanged(this);
		}
	}
}
