/*
 * Lays out menu buttons in rows from left to right, starting a new row when the next button would
 * push the row past the width limit. Each row is centred within the widest row, and a clone of the
 * optional separator template goes between neighbours in a row. Each button is linked to its left,
 * right, up and down neighbours for directional navigation. Setting scale or wrap, or adding a
 * button, only marks the layout dirty. Reading Size, calling Render, Clone or UpdatePositions, or
 * setting Position rebuilds it before use. Offsets are kept relative to the anchor, and
 * UpdatePositions turns them into absolute positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PidUIHorizontalSelection : PidUIElement, IPidUIUpdatable
{
	public PidUIMenuButton.MenuCallback OnCancelled;

	/// <summary>
	/// Kept as a clone of the constructor argument, so later changes to the caller's element don't
	/// reach it; each separator in the layout is cloned from this.
	/// </summary>
	private PidUIElement _speratorTemplate;

	/// <summary>
	/// Dirty flag: true when the buttons, scale or wrap changed since the last UpdateArrangement.
	/// </summary>
	private bool _modified;

	private Color _color;

	private Vector2 _scale;

	private Vector2 _spacing;

	private Vector2 _anchor;

	/// <summary>
	/// The x value is the row width limit that triggers wrapping; both values give the initial rect
	/// of buttons created by AddButton(text, ...).
	/// </summary>
	private Vector2 _sizeLimits;

	/// <summary>
	/// Total laid-out size, computed by UpdateArrangement; it includes one vertical spacing after
	/// the last row.
	/// </summary>
	private Vector2 _size;

	private float _rotation;

	private bool _wrap;

	/// <summary>
	/// Grown by one slot on each AddButton; the order of this array sets the layout order.
	/// </summary>
	private PidUIHorizontalSelection.ButtonElement[] _buttons = new PidUIHorizontalSelection.ButtonElement[0];

	/// <summary>
	/// Rebuilt on each layout; set to null when there is no separator template.
	/// </summary>
	private PidUIHorizontalSelection.SeperatorElement[] _seperators = new PidUIHorizontalSelection.SeperatorElement[0];

	public PidUIHorizontalSelection(Vector2 anchor, Vector2 sizeLimits, Vector2 itemSpacing, Vector2 defaultScale, bool wrap, PidUIElement seperator)
	{
		if (seperator != null)
		{
			this._speratorTemplate = seperator.Clone();
		}
		else
		{
			this._speratorTemplate = null;
		}
		this._anchor = anchor;
		this._scale = defaultScale;
		this._sizeLimits = sizeLimits;
		this._spacing = itemSpacing;
		this._wrap = wrap;
		// Goes through the Tint setter, which does nothing visible yet because no buttons exist.
		this.Tint = Color.white;
	}

	public bool Wrap
	{
		get
		{
			return this._wrap;
		}
		set
		{
			this._wrap = value;
			this._modified = true;
		}
	}

	public override Color Tint
	{
		get
		{
			return this._color;
		}
		set
		{
			// Tint doesn't affect layout, so it is applied to children right away and the layout
			// is not marked dirty; each child gets its own base colour times this tint.
			this._color = value;
			PidUIHorizontalSelection.ButtonElement[] buttons = this._buttons;
			for (int i = 0; i < buttons.Length; i++)
			{
				PidUIHorizontalSelection.ButtonElement buttonElement = buttons[i];
				buttonElement._button.Tint = buttonElement._baseColor * this._color;
			}
			if (this._seperators != null)
			{
				PidUIHorizontalSelection.SeperatorElement[] seperators = this._seperators;
				for (int j = 0; j < seperators.Length; j++)
				{
					PidUIHorizontalSelection.SeperatorElement seperatorElement = seperators[j];
					seperatorElement._seperator.Tint = this._speratorTemplate.Tint * this._color;
				}
			}
		}
	}

	public override Vector2 Scale
	{
		get
		{
			return this._scale;
		}
		set
		{
			this._scale = value;
			this._modified = true;
		}
	}
	public override Vector2 Position
	{
		get
		{
			return this._anchor;
		}
		set
		{
			this._anchor = value;
			// UpdatePositions runs any pending layout first, so the new anchor applies to
			// up-to-date offsets.
			this.UpdatePositions();
		}
	}
	public override Vector2 Size
	{
		get
		{
			// Rebuilds the layout lazily, so Size is correct even before the first Render.
			if (this._modified)
			{
				this.UpdateArrangement();
			}
			return this._size;
		}
	}
	public override float Rotation
	{
		get
		{
			return this._rotation;
		}
		set
		{
			// Only stored; neither layout nor rendering reads it here.
			this._rotation = value;
		}
	}
	public override void Render()
	{
		if (this._modified)
		{
			this.UpdateArrangement();
		}
		PidUIHorizontalSelection.ButtonElement[] buttons = this._buttons;
		for (int i = 0; i < buttons.Length; i++)
		{
			PidUIHorizontalSelection.ButtonElement buttonElement = buttons[i];
			buttonElement._button.Render();
		}
		if (this._seperators != null)
		{
			PidUIHorizontalSelection.SeperatorElement[] seperators = this._seperators;
			for (int j = 0; j < seperators.Length; j++)
			{
				PidUIHorizontalSelection.SeperatorElement seperatorElement = seperators[j];
				seperatorElement._seperator.Render();
			}
		}
	}
	public override PidUIElement Clone()
	{
		if (this._modified)
		{
			this.UpdateArrangement();
		}
		// The new instance clones the separator template again in its constructor.
		PidUIHorizontalSelection pidUIHorizontalSelection = new PidUIHorizontalSelection(this._anchor, this._sizeLimits, this._spacing, this._scale, this._wrap, this._speratorTemplate);
		PidUIHorizontalSelection.ButtonElement[] buttons = this._buttons;
		for (int i = 0; i < buttons.Length; i++)
		{
			PidUIHorizontalSelection.ButtonElement buttonElement = buttons[i];
			PidUIMenuButton pidUIMenuButton = (PidUIMenuButton)buttonElement._button.Clone();
			// Restores the button's unscaled size so that AddButton on the copy applies the
			// container scale exactly once, instead of multiplying it into an already scaled
			// button.
			pidUIMenuButton.Scale = buttonElement._baseScale;
			pidUIMenuButton._doesTint = buttonElement._button._doesTint;
			pidUIHorizontalSelection.AddButton(pidUIMenuButton);
		}
		pidUIHorizontalSelection.Tint = this.Tint;
		pidUIHorizontalSelection.Position = this.Position;
		pidUIHorizontalSelection._doesTint = this._doesTint;
		return pidUIHorizontalSelection;
	}
	public override PidUIElement[] Split()
	{
		// Buttons come first and separators after, so the array holds no layout order between the
		// two kinds.
		PidUIElement[] array = new PidUIElement[this._buttons.Length + ((this._seperators == null) ? 0 : this._seperators.Length)];
		int num = 0;
		PidUIHorizontalSelection.ButtonElement[] buttons = this._buttons;
		for (int i = 0; i < buttons.Length; i++)
		{
			PidUIHorizontalSelection.ButtonElement buttonElement = buttons[i];
			array[num++] = buttonElement._button.Clone();
		}
		if (this._seperators != null)
		{
			PidUIHorizontalSelection.SeperatorElement[] seperators = this._seperators;
			for (int j = 0; j < seperators.Length; j++)
			{
				PidUIHorizontalSelection.SeperatorElement seperatorElement = seperators[j];
				array[num++] = seperatorElement._seperator.Clone();
			}
		}
		return array;
	}
	public PidUIMenuButton AddButton(string text, PidUIMenuButton.MenuCallback onSelected)
	{
		return this.AddButton(text, onSelected, null);
	}
	public PidUIMenuButton AddButton(string text, PidUIMenuButton.MenuCallback onSelected, object custom)
	{
		// A new button starts with the full size limits as its rect and a scale of 1.
		PidUIMenuButton pidUIMenuButton = new PidUIMenuButton(text, new Rect(0f, 0f, this._sizeLimits.x, this._sizeLimits.y), 1f);
		if (onSelected != null)
		{
			pidUIMenuButton.OnOk += onSelected;
		}
		pidUIMenuButton.Custom = custom;
		return this.AddButton(pidUIMenuButton);
	}
	public PidUIMenuButton AddButton(PidUIMenuButton button)
	{
		// Every button's cancel is forwarded through OnCancelledCallback to this container's
		// OnCancelled.
		button.OnCancel += new PidUIMenuButton.MenuCallback(this.OnCancelledCallback);
		PidUIHorizontalSelection.ButtonElement item = default(PidUIHorizontalSelection.ButtonElement);
		item._button = button;
		// Base scale and colour are recorded before the container's scale and tint are multiplied
		// in, so later scale or tint changes are applied to these base values.
		item._baseScale = button.Scale;
		item._offset = Vector2.zero;
		item._baseColor = button.Tint;
		button.Scale = new Vector2(this.Scale.x * item._baseScale.x, this.Scale.y * item._baseScale.y);
		button.Tint = this.Tint * item._baseColor;
		Array.Resize<PidUIHorizontalSelection.ButtonElement>(ref this._buttons, this._buttons.Length + 1);
		this._buttons[this._buttons.Length - 1] = item;
		// The first button added, or one that already reports Selected, becomes the only selected
		// button; adding a later pre-selected button moves the selection to it.
		if (button.Selected || this._buttons.Length == 1)
		{
			this.SetSelection(button, null);
		}
		this._modified = true;
		return button;
	}
	public void OnCancelledCallback(PidUIMenuButton button, Controller c)
	{
		// Nothing happens when no OnCancelled handler is attached.
		if (this.OnCancelled != null)
		{
			this.OnCancelled(button, c);
		}
	}
	public void SetSelection(PidUIMenuButton b, Controller c)
	{
		PidUIHorizontalSelection.ButtonElement[] buttons = this._buttons;
		// Compares by reference, so at most one button ends up selected; passing a button that
		// isn't in the list clears every selection.
		for (int i = 0; i < buttons.Length; i++)
		{
			PidUIHorizontalSelection.ButtonElement buttonElement = buttons[i];
			if (buttonElement._button != b)
			{
				buttonElement._button.Selected = false;
			}
			else
			{
				buttonElement._button.Selected = true;
			}
		}
	}
	public void UpdatePositions()
	{
		if (this._modified)
		{
			this.UpdateArrangement();
		}
		for (int i = 0; i < this._buttons.Length; i++)
		{
			// Offsets come from UpdateArrangement and are relative to the anchor.
			this._buttons[i]._button.Position = this._buttons[i]._offset + this._anchor;
		}
		if (this._seperators != null)
		{
			for (int j = 0; j < this._seperators.Length; j++)
			{
				this._seperators[j]._seperator.Position = this._seperators[j]._offset + this._anchor;
			}
		}
	}
	public void UpdateArrangement()
	{
		if (!this._modified)
		{
			return;
		}
		// With no buttons the size becomes zero; the separators and navigation links from the last
		// layout are left unchanged.
		if (this._buttons.Length == 0)
		{
			this._size = Vector2.zero;
			this._modified = false;
			return;
		}
		for (int n = 0; n < this._buttons.Length; n++)
		{
			// Button sizes are read after this rescale, so the row measurements below use scaled
			// sizes.
			this._buttons[n]._button.Scale = new Vector2(this._buttons[n]._baseScale.x * this._scale.x, this._buttons[n]._baseScale.y * this._scale.y);
		}
		List<PidUIHorizontalSelection.LineData> lineList = new List<PidUIHorizontalSelection.LineData>();
		PidUIHorizontalSelection.LineData item = new PidUIHorizontalSelection.LineData();
		this._size.x = 0f;
		this._size.y = 0f;
		item._itemBegin = 0;
		// Rows are half-open index ranges [_itemBegin, _itemEnd) into _buttons; the first row
		// always starts with button 0, so no row is ever empty.
		item._itemEnd = 1;
		item._size = this._buttons[0]._button.Size;
		for (int i = 1; i < this._buttons.Length; i++)
		{
			Vector2 size = this._buttons[i]._button.Size;
			// Example: limit 300, spacing 10, scale 1, three buttons 100 wide. The second gives
			// 100+10+100=210, which fits. The third gives 210+10+100=320, which is over 300, so a
			// new row starts. The rows are [0,2) 210 wide and [2,3) 100 wide. A single button
			// wider than the limit still gets a row of its own.
			if (item._size.x + this._spacing.x * this._scale.x + size.x > this._sizeLimits.x)
			{
				this._size.x = Mathf.Max(item._size.x, this._size.x);
				// Each finished row adds its height plus one scaled vertical spacing to the total
				// height.
				this._size.y += item._size.y + this._spacing.y * this._scale.y;
				lineList.Add(item);
				item._itemBegin = i;
				item._itemEnd = i + 1;
				item._size = size;
			}
			else
			{
				item._itemEnd = i + 1;
				item._size.x += size.x + this._spacing.x * this._scale.x;
				item._size.y = Mathf.Max(item._size.y, size.y);
			}
		}
		// Closes the last open row, which the loop never adds itself.
		this._size.x = Mathf.Max(item._size.x, this._size.x);
		this._size.y += item._size.y + this._spacing.y * this._scale.y;
		lineList.Add(item);
		int separatorCount = 0;
		float rowY = 0f;
		using (List<PidUIHorizontalSelection.LineData>.Enumerator enumerator = lineList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PidUIHorizontalSelection.LineData current = enumerator.Current;
				float x = 0f;
				for (int j = current._itemBegin; j < current._itemEnd; j++)
				{
					// The row is centred in the widest row, and each button is centred vertically
					// in its row. In the example above, row 2's button gets x = (210-100)*0.5 =
					// 55.
					this._buttons[j]._offset = new Vector2(x + (this._size.x - current._size.x) * 0.5f, rowY + (current._size.y - this._buttons[j]._button.Size.y) * 0.5f);
					x += this._buttons[j]._button.Size.x + this._spacing.x * this._scale.x;
				}
				// A row of n buttons needs n-1 separators, so a one-button row adds none.
				separatorCount += current._itemEnd - current._itemBegin - 1;
				rowY += current._size.y + this._spacing.y * this._scale.y;
			}
		}
		if (this._speratorTemplate != null)
		{
			this._seperators = new PidUIHorizontalSelection.SeperatorElement[separatorCount];
		}
		else
		{
			this._seperators = null;
		}
		int separatorIndex = 0;
		for (int k = 0; k < lineList.Count; k++)
		{
			if (this._speratorTemplate != null)
			{
				for (int l = lineList[k]._itemBegin; l < lineList[k]._itemEnd - 1; l++)
				{
					PidUIElement pidUIElement = this._speratorTemplate.Clone();
					pidUIElement.Tint = this._color * this._speratorTemplate.Tint;
					Vector2 scale = this._speratorTemplate.Scale;
					scale.x *= this._scale.x;
					scale.y *= this._scale.y;
					pidUIElement.Scale = scale;
					Vector2 size2 = pidUIElement.Size;
					PidUIHorizontalSelection.SeperatorElement item2 = default(PidUIHorizontalSelection.SeperatorElement);
					item2._seperator = pidUIElement;
					// The separator is centred on the midpoint of the gap between button l's right
					// edge and button l+1's left edge. The template's own position, times the
					// scale, acts as an extra offset.
					item2._offset.x = this._speratorTemplate.Position.x * this._scale.x + (this._buttons[l]._offset.x + this._buttons[l]._button.Size.x + this._buttons[l + 1]._offset.x) * 0.5f - size2.x * 0.5f;
					// The vertical placement adds half the row height to button l's top offset,
					// then subtracts half the separator height.
					item2._offset.y = this._speratorTemplate.Position.y * this._scale.y + this._buttons[l]._offset.y + lineList[k]._size.y * 0.5f - size2.y * 0.5f;
					this._seperators[separatorIndex++] = item2;
				}
			}
			for (int m = lineList[k]._itemBegin; m < lineList[k]._itemEnd; m++)
			{
				// The button's horizontal centre is used to pick the nearest button in the rows
				// above and below.
				float centerX = this._buttons[m]._offset.x + this._buttons[m]._button.Size.x * 0.5f;
				if (m != lineList[k]._itemBegin)
				{
					this._buttons[m]._button.LeftButton = this._buttons[m - 1]._button;
				}
				else
				{
					// At the row's left end, Left wraps to the row's last button when Wrap is on,
					// and is null when it is off; with one button in a row it points to itself.
					this._buttons[m]._button.LeftButton = (this.Wrap ? this._buttons[lineList[k]._itemEnd - 1]._button : null);
				}
				if (m != lineList[k]._itemEnd - 1)
				{
					this._buttons[m]._button.RightButton = this._buttons[m + 1]._button;
				}
				else
				{
					this._buttons[m]._button.RightButton = (this.Wrap ? this._buttons[lineList[k]._itemBegin]._button : null);
				}
				if (k != 0)
				{
					this._buttons[m]._button.UpButton = this.FindButtonAtLocation(lineList[k - 1], centerX);
				}
				else
				{
					// On the top row, Up wraps to the bottom row when Wrap is on; when there is
					// only one row this links back into the same row.
					this._buttons[m]._button.UpButton = (this.Wrap ? this.FindButtonAtLocation(lineList[lineList.Count - 1], centerX) : null);
				}
				if (k != lineList.Count - 1)
				{
					this._buttons[m]._button.DownButton = this.FindButtonAtLocation(lineList[k + 1], centerX);
				}
				else
				{
					this._buttons[m]._button.DownButton = (this.Wrap ? this.FindButtonAtLocation(lineList[0], centerX) : null);
				}
			}
		}
		// The flag is cleared before UpdatePositions, which would otherwise call UpdateArrangement
		// again and loop without end.
		this._modified = false;
		this.UpdatePositions();
		if (this.OnSizeChanged != null)
		{
			this.OnSizeChanged(this);
		}
	}
	/// <summary>
	/// Returns the button in the row that is closest horizontally to location. The distance is 0
	/// when location falls inside a button's span. With strict &lt; comparison, the first of
	/// several equally close buttons wins.
	/// </summary>
	private PidUIMenuButton FindButtonAtLocation(PidUIHorizontalSelection.LineData line, float location)
	{
		float bestDistance = float.PositiveInfinity;
		int bestIndex = -1;
		for (int i = line._itemBegin; i < line._itemEnd; i++)
		{
			float x = this._buttons[i]._offset.x;
			float right = x + this._buttons[i]._button.Size.x;
			// Example: a button spanning 50 to 150 with location 170 gives max(-120, 20, 0) = 20.
			float distance = Mathf.Max(new float[]
			{
				x - location,
				location - right,
				0f
			});
			if (distance < bestDistance)
			{
				bestDistance = distance;
				bestIndex = i;
			}
		}
		if (bestIndex != -1)
		{
			return this._buttons[bestIndex]._button;
		}
		return null;
	}
	/// <summary>
	/// Passes the controller to every button in array order; navigation between buttons comes from
	/// the links set in UpdateArrangement.
	/// </summary>
	public void Update(Controller c, float delta)
	{
		PidUIHorizontalSelection.ButtonElement[] buttons = this._buttons;
		for (int i = 0; i < buttons.Length; i++)
		{
			PidUIHorizontalSelection.ButtonElement buttonElement = buttons[i];
			buttonElement._button.Update(c, delta);
		}
	}

	private struct ButtonElement
	{
		public PidUIMenuButton _button;

		/// <summary>
		/// Position relative to the anchor, written by UpdateArrangement.
		/// </summary>
		public Vector2 _offset;

		public Vector2 _baseScale;

		public Color _baseColor;
	}

	private struct LineData
	{
		public int _itemBegin;

		public int _itemEnd;

		public Vector2 _size;
	}

	private struct SeperatorElement
	{
		public PidUIElement _seperator;

		public Vector2 _offset;
	}
}
