using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stacks elements vertically inside an area, with horizontal alignment and either compress modes
/// (natural sizes, moved to top/bottom/centre) or fill modes. It rearranges whenever a child
/// reports a size change.
/// </summary>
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
		public Color _color;

		public PidUIElement _e;

		public Vector2 _offset;
	}

	private Rect _usedArea;

	private Rect _area;

	private float _spacing;

	private PidUIVerticalArranger.VAlign _valign;

	private PidUIVerticalArranger.HAlign _halign;

	private bool _ylock;

	private Color _tint;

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
					current._e.Tint = current._color * this._tint;
				}
				else
				{
					// Elements that do not tint take only the alpha of the arranger tint, so
					// fading still reaches them.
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
				// In fill modes a positive area dimension is reported as the size; zero or
				// negative falls back to the space actually used.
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
			// The copy is given the element's base colour so that the new arranger's tint
			// multiplies it once.
			pidUIElement.Tint = current._color;
			pidUIVerticalArranger.AddElement<PidUIElement>(pidUIElement);
		}
		pidUIVerticalArranger.Tint = this.Tint;
		pidUIVerticalArranger._doesTint = this._doesTint;
		return pidUIVerticalArranger;
	}
	public override PidUIElement[] Split()
	{
		PidUIElement[] array = new PidUIElement[this._elements.Count];
		int num = 0;
		foreach (PidUIVerticalArranger.Element current in this._elements)
		{
			array[num++] = current._e.Clone();
		}
		return array;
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
		item._e.Tint = this._tint * item._color;
		// Any child that resizes triggers a full rearrange of this arranger.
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
		// Moving children can make them fire OnSizeChanged, which calls back here; this guard
		// stops that recursion.
		if (this._adjusting)
		{
			return;
		}
		this._adjusting = true;
		Vector2 b = new Vector2(this._usedArea.width, this._usedArea.height);
		Vector2[] array = new Vector2[this._elements.Count];
		Vector2 vector = Vector2.zero;
		int num = 0;
		foreach (PidUIVerticalArranger.Element current in this._elements)
		{
			Vector2 size = current._e.Size;
			array[num++] = size;
			if (size.x > vector.x)
			{
				vector.x = size.x;
			}
			vector.y += size.y;
		}
		float num2 = 0f;
		float num3 = this._area.width;
		float num4 = this._area.height;
		// A negative width or height means "fit to content": the tallest-stacked size plus the
		// spacing between elements.
		if (num3 < 0f)
		{
			num3 = vector.x;
		}
		if (num4 < 0f)
		{
			num4 = vector.y + (float)(this._elements.Count - 1) * this._spacing;
		}
		if (this._valign == PidUIVerticalArranger.VAlign.COMPRESS_CENTER)
		{
			num2 = num4 * 0.5f - (vector.y + (float)(this._elements.Count - 1) * this._spacing) * 0.5f;
		}
		else if (this._valign == PidUIVerticalArranger.VAlign.COMPRESS_BOTTOM)
		{
			num2 = num4 - (vector.y + (float)(this._elements.Count - 1) * this._spacing);
		}
		num = 0;
		float num6 = 1f;
		if (this._valign == PidUIVerticalArranger.VAlign.FILL_BOTTOM || this._valign == PidUIVerticalArranger.VAlign.FILL_CENTER || this._valign == PidUIVerticalArranger.VAlign.FILL_TOP)
		{
			if (vector.y > 0f)
			{
				// The fill factor stretches element slots so the stack fills the height. For
				// example, height 300, two elements 100 tall and spacing 20 give (300-20)/200 =
				// 1.4.
				num6 = (num4 - (float)(this._elements.Count - 1) * this._spacing) / vector.y;
			}
		}
		Vector2 a = new Vector2(float.NaN, float.NaN);
		Vector2 b2 = new Vector2(float.NaN, float.NaN);
		foreach (PidUIVerticalArranger.Element current2 in this._elements)
		{
			Vector2 zero = Vector2.zero;
			if (this._ylock)
			{
				zero.y = current2._e.Position.y;
			}
			else if (this._valign == PidUIVerticalArranger.VAlign.FILL_CENTER)
			{
				zero.y = this._area.yMin + num2 + array[num].y * (num6 - 1f) * 0.5f;
			}
			else if (this._valign == PidUIVerticalArranger.VAlign.FILL_BOTTOM)
			{
				zero.y = this._area.yMin + num2 + array[num].y * (num6 - 1f);
			}
			else
			{
				zero.y = this._area.yMin + num2;
			}
			switch (this._halign)
			{
			case PidUIVerticalArranger.HAlign.LEFT:
				zero.x = this._area.xMin;
				break;
			case PidUIVerticalArranger.HAlign.CENTER:
				zero.x = this._area.xMin + num3 * 0.5f - array[num].x * 0.5f;
				break;
			case PidUIVerticalArranger.HAlign.RIGHT:
				zero.x = this._area.xMin + num3 - array[num].x;
				break;
			}
			current2._e.Position = zero;
			// NaN marks "no element seen yet", so the first element sets the bounds outright.
			if (current2._e.Position.x < a.x || float.IsNaN(a.x))
			{
				a.x = current2._e.Position.x;
			}
			if (current2._e.Position.y < a.y || float.IsNaN(a.y))
			{
				a.y = current2._e.Position.y;
			}
			if (current2._e.Size.x + current2._e.Position.x > b2.x || float.IsNaN(b2.x))
			{
				b2.x = current2._e.Size.x + current2._e.Position.x;
			}
			if (current2._e.Size.y + current2._e.Position.y > b2.y || float.IsNaN(b2.y))
			{
				b2.y = current2._e.Size.y + current2._e.Position.y;
			}
			num2 += array[num].y * num6 + this._spacing;
			num++;
		}
		if (this._elements.Count == 0)
		{
			this._usedArea = new Rect(0f, 0f, 0f, 0f);
		}
		else
		{
			this._usedArea = new Rect(a.x, a.y, b2.x - a.x, b2.y - a.y);
		}
		this._adjusting = false;
		// Parents are told only about used-size changes above 0.1, which avoids cascades from tiny
		// float noise.
		if ((b - new Vector2(this._usedArea.width, this._usedArea.height)).magnitude > 0.1f && this.OnSizeChanged != null)
		{
			this.OnSizeChanged(this);
		}
	}
}
