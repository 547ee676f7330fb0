/*
 * Builds small modal menus on the PidUI toolkit: a two-button confirmation, a dismissible
 * notification, and a table with optional option buttons. It also provides a fader that breaks
 * elements into pieces through Split, a base for text-driven menus, and a word-wrapping text box
 * formatter. Each menu lays out its elements in Start and records its outcome in public fields
 * such as _result and _cancelled just before calling Complete. SimpleFader first flattens the
 * elements it is given into leaves, then on each Render fades and slides those leaves by an eased
 * progress value. TextBoxFormatter splits text into words and greedily packs them into lines
 * within a maximum width and height. It can then reshape those lines toward a preferred
 * width-to-height ratio, and it stores each line's text and stacked rectangle; every property
 * setter reruns this whole pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Two-button prompt whose outcome is left in _result, which is true only for OK. _cancelled is
/// true only when the selection row's own cancel event fired, not when the Cancel button was
/// chosen.
/// </summary>
public class SimpleConfirmationMenu : FadingMenu<BlendFader>
{
	private string _question = "Confirm";
	/// <summary>
	/// Button labels default to localized general strings. The two-argument constructor blanks
	/// _cancel instead of keeping this default.
	/// </summary>
	private string _ok = MainMenuBase.GetString("ok", Localize.Type.General);
	private string _cancel = MainMenuBase.GetString("cancel", Localize.Type.General);

	public object _customData;
	/// <summary>
	/// _result also picks the initially highlighted button in Start. It is false by default, so
	/// Cancel starts selected unless it is set to true beforehand.
	/// </summary>
	public bool _result;
	public bool _cancelled = false;
	public bool _vertical;
	
	private PidUIVerticalArranger _arranger;
	private PidUIMenuButton _nodeOk;
	private PidUIMenuButton _nodeCancel;

	public SimpleConfirmationMenu()
	{
	}

	public SimpleConfirmationMenu(string text)
	{
		this._question = text;
	}

	public SimpleConfirmationMenu(string text, string ok)
	{
		this._question = text;
		this._ok = ok;
		this._cancel = string.Empty;
	}

	public SimpleConfirmationMenu(string text, string ok, string cancel)
	{
		this._question = text;
		this._ok = ok;
		this._cancel = cancel;
	}

	public override bool Transparent
	{
		get
		{
			return true;
		}
	}
	protected override void Start()
	{
		// The question text and the button row are stacked vertically with 30-unit spacing and
		// centred horizontally.
		this._arranger = new PidUIVerticalArranger(PidGUI.UIArea, 30f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER);
		this._arranger.AddElement<PidUITextElement>(RegisterElement<PidUITextElement>(MainMenuBase.DefaultTextElement(this._question, PidGUI.TitleColor)));
		PidUIHorizontalSelection pidUIHorizontalSelection = RegisterElement<PidUIHorizontalSelection>(new PidUIHorizontalSelection(Vector2.zero, new Vector2(PidGUI.SlimUIArea.width, PidGUI.SlimUIArea.height), new Vector2(90f, 0f), Vector2.one * 0.7f, true, null));
		// The row's cancel event goes through OnCancelled, which marks _cancelled before falling
		// into the ordinary OnCancel path.
		pidUIHorizontalSelection.OnCancelled += new PidUIMenuButton.MenuCallback(this.OnCancelled);
		this._nodeOk = pidUIHorizontalSelection.AddButton(this._ok, new PidUIMenuButton.MenuCallback(this.OnOk));
		this._nodeCancel = pidUIHorizontalSelection.AddButton(this._cancel, new PidUIMenuButton.MenuCallback(this.OnCancel));
		// Must run after both buttons exist, since it chooses one of them from _result.
		pidUIHorizontalSelection.SetSelection(this._result ? this._nodeOk : this._nodeCancel, null);
		this._arranger.AddElement<PidUIHorizontalSelection>(pidUIHorizontalSelection);
	}
	public void OnOk(PidUIMenuButton b, Controller c)
	{
		this._result = true;
		Complete();
	}
	/// <summary>
	/// Separates backing out of the prompt from choosing Cancel: both end with _result false, but
	/// only this path sets _cancelled.
	/// </summary>
	public void OnCancelled(PidUIMenuButton b, Controller c)
	{
		this._cancelled = true;
		OnCancel(b, c);
	}
	public void OnCancel(PidUIMenuButton b, Controller c)
	{
		this._result = false;
		Complete();
	}
}

/// <summary>
/// Animates a set of leaf elements in from random offsets. Initialize must run before Render, since
/// Render walks the _components array that Initialize builds.
/// </summary>
public class SimpleFader : ICustomFader
{
	/// <summary>
	/// Per-element snapshot taken in Initialize, so Render restores tint, scale and centre from
	/// these stored values every frame rather than from the element's current ones.
	/// </summary>
	private struct Component
	{
		public PidUIElement _element;

		public Color _originalColor;

		public Vector2 _originalPos;

		public Vector2 _offset;

		public float _rotationOffset;

		public Vector2 _originalScale;

		public float _originalRotation;
	}

	private SimpleFader.Component[] _components;

	/// <summary>
	/// t is the fade progress, eased as 1 - (1 - t)^2, so t = 0.5 gives 0.75 and the motion slows
	/// as t nears 1. Alpha is scaled from the stored colour, so at t = 0 a piece is fully
	/// transparent and at t = 1 it has its original tint.
	/// </summary>
	public void Render(float t)
	{
		float eased = 1f - Mathf.Pow(1f - t, 2f);
		SimpleFader.Component[] components = this._components;
		for (int i = 0; i < components.Length; i++)
		{
			SimpleFader.Component component = components[i];
			Color originalColor = component._originalColor;
			originalColor.a *= eased;
			component._element.Tint = originalColor;
			component._element.Scale = component._originalScale;
			// Components start displaced by their random offset and slide back to their original
			// centre as eased reaches 1; Size * 0.5 turns the stored centre back into a top-left
			// position.
			component._element.Position = component._originalPos + component._offset * (1f - eased) - component._element.Size * 0.5f;
			// Pieces whose stored scale covers an area of 0.001 or less are skipped rather than
			// rendered.
			if (component._element.Scale.x * component._element.Scale.y > 0.001f)
			{
				component._element.Render();
			}
		}
	}

	/// <summary>
	/// Applies Split repeatedly until a pass returns the same collection reference, which happens
	/// only when no element broke apart. Nested elements are therefore flattened to leaves at any
	/// depth.
	/// </summary>
	public void Initialize(ICollection<PidUIElement> input)
	{
		ICollection<PidUIElement> collection = input;
		ICollection<PidUIElement> previous;
		do
		{
			previous = collection;
			collection = SimpleFader.Split(previous);
		}
		while (previous != collection);
		this._components = new SimpleFader.Component[collection.Count];
		int num = 0;
		foreach (PidUIElement current in collection)
		{
			// Each piece gets an independent random start offset of up to 70 units on each axis.
			this._components[num]._offset = new Vector2(UnityEngine.Random.Range(-70f, 70f), UnityEngine.Random.Range(-70f, 70f));
			this._components[num]._rotationOffset = UnityEngine.Random.Range(-90f, 90f);
			this._components[num]._element = current;
			this._components[num]._originalColor = current.Tint;
			// Stored as the element's centre (top-left plus half its size) so that Render can
			// place the piece around its centre.
			this._components[num]._originalPos = this._components[num]._element.Position + this._components[num]._element.Size * 0.5f;
			this._components[num]._originalScale = this._components[num]._element.Scale;
			this._components[num]._originalRotation = this._components[num]._element.Rotation;
			num++;
		}
	}

	/// <summary>
	/// Asks every element to Split; a null reply marks a leaf, which is kept as a one-item part.
	/// Parts are concatenated in input order. For example, A (no split) and B (splitting into B1,
	/// B2) give A, B1, B2 with totalCount 3.
	/// </summary>
	public static ICollection<PidUIElement> Split(ICollection<PidUIElement> items)
	{
		PidUIElement[][] parts = new PidUIElement[items.Count][];
		int index = 0;
		int totalCount = 0;
		bool anySplit = false;
		foreach (PidUIElement current in items)
		{
			parts[index] = current.Split();
			if (parts[index] != null)
			{
				anySplit = true;
				totalCount += parts[index].Length;
			}
			else
			{
				parts[index] = new PidUIElement[]
				{
					current
				};
				totalCount++;
			}
			index++;
		}
		PidUIElement[] result = new PidUIElement[totalCount];
		int offset = 0;
		for (int i = 0; i < parts.Length; i++)
		{
			PidUIElement[] itemParts = parts[i];
			if (itemParts != null)
			{
				itemParts.CopyTo(result, offset);
				offset += itemParts.Length;
			}
		}
		// Returning the input instance itself when nothing split is what ends the loop in
		// Initialize, which compares references.
		if (!anySplit)
		{
			return items;
		}
		return result;
	}
}

/// <summary>
/// Single-message overlay that completes as soon as OK or Cancel is pressed while it is visible.
/// </summary>
public class SimpleNotificationMenu : FadingMenu<BlendFader>
{
	private string _notification = "Did you know, sometimes Kurt loses the ability to jump.";

	public object _customData;
	public bool _isError;

	public SimpleNotificationMenu()
	{
	}


	public SimpleNotificationMenu(string text)
	{
		this._notification = text;
	}

	public override bool Transparent
	{
		get
		{
			return true;
		}
	}
	protected override void Start()
	{
		// The arranger itself is registered here, and the text element is only added to it.
		PidUIVerticalArranger pidUIVerticalArranger = RegisterElement<PidUIVerticalArranger>(new PidUIVerticalArranger(PidGUI.UIArea, 30f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER));
		pidUIVerticalArranger.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(this._notification));
	}

	protected override void VisibleUpdate(Controller c)
	{
		if (c.GetButtonDown(InputLayout.Button.OK) || c.GetButtonDown(InputLayout.Button.CANCEL))
		{
			Complete();
		}
	}
}

/// <summary>
/// Shows a title, a table of two or three columns and an optional row of option buttons. After
/// completion, _result holds the chosen option's index or the Custom value of a selected table row,
/// and _cancelled tells whether the user backed out.
/// </summary>
public class TableMenu : MainMenuBase
{
	/// <summary>
	/// One table row. _left and _middle are the first two columns, and _right is an optional third
	/// column. _button makes the row selectable when the table is built as selectable. _custom,
	/// when set, replaces the row's running button index as the value returned on selection. Start
	/// reads _left.Length and, for selectable tables, _right.Length, so these must not be null;
	/// constructors without a right value set it to string.Empty.
	/// </summary>
	public struct TableEntry
	{
		public string _left;
		public string _right;
		public string _middle;
		public bool _button;
		public object _custom;

		public TableEntry(string left, string middle)
		{
			this._left = left;
			this._right = string.Empty;
			this._middle = middle;
			this._button = false;
			this._custom = null;
		}
		public TableEntry(string left, string middle, bool button)
		{
			this._left = left;
			this._right = string.Empty;
			this._middle = middle;
			this._button = button;
			this._custom = null;
		}
		public TableEntry(string left, string right, string middle, bool button)
		{
			this._left = left;
			this._right = right;
			this._middle = middle;
			this._button = button;
			this._custom = null;
		}
		public TableEntry(string left, string middle, bool button, object custom)
		{
			this._left = left;
			this._right = string.Empty;
			this._middle = middle;
			this._button = button;
			this._custom = custom;
		}
		public TableEntry(string left, string right, string middle, bool button, object custom)
		{
			this._left = left;
			this._right = right;
			this._middle = middle;
			this._button = button;
			this._custom = custom;
		}
	}

	private string _title;
	private string[] _options;
	private TableEntry[] _table;
	private bool _selectableTable;

	public object _customData;
	public bool _cancelled = false;
	public int _result = 0;

	protected PidUIMenuButton[] _buttons;

	public TableMenu()
	{
	}

	/// <summary>
	/// Table plus a separate option row; in this mode the table rows are display-only.
	/// </summary>
	public TableMenu(string title, TableEntry[] table, string[] options)
	{
		this._title = title;
		this._table = table;
		this._options = options;
		this._selectableTable = false;
	}

	/// <summary>
	/// Table without an option row. When selectable is true, rows flagged _button become the menu's
	/// buttons.
	/// </summary>
	public TableMenu(string title, TableEntry[] table, bool selectable)
	{
		this._title = title;
		this._table = table;
		this._options = null;
		this._selectableTable = selectable;
	}

	public override bool PlayAmbiance
	{
		get
		{
			return false;
		}
	}

	protected override void Start()
	{
		PidUIVerticalArranger pidUIVerticalArranger = RegisterElement<PidUIVerticalArranger>(new PidUIVerticalArranger(PidGUI.UIArea, 40f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER));
		// A null or empty title is skipped entirely.
		if (this._title != null && this._title.Length > 0)
		{
			pidUIVerticalArranger.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(this._title, 0.6f, PidGUI.TitleColor));
		}
		if (this._table != null && this._table.Length > 0)
		{
			// Rows go into a nested vertical arranger with 0 spacing on PC and 2 elsewhere.
			PidUIVerticalArranger pidUIVerticalArranger2 = pidUIVerticalArranger.AddElement<PidUIVerticalArranger>(new PidUIVerticalArranger(new Rect(0f, 0f, -1f, -1f), Platform.IsPc() ? 0f : 2f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_TOP));
			if (this._selectableTable)
			{
				List<PidUIMenuButton> list = new List<PidUIMenuButton>();
				int buttonIndex = 0;
				TableEntry[] table = this._table;
				for (int i = 0; i < table.Length; i++)
				{
					TableEntry tableEntry = table[i];
					// Each row is a horizontal arranger half the UI area wide. For button rows it
					// becomes the button's content instead of being added to the column directly.
					PidUIHorizontalArranger pidUIHorizontalArranger = new PidUIHorizontalArranger(new Rect(0f, 0f, PidGUI.UIArea.width * 0.5f, -1f), 10f, PidUIHorizontalArranger.HAlign.FILL_CENTER, PidUIHorizontalArranger.VAlign.CENTER);
					PidUIMenuButton pidUIMenuButton = null;
					if (tableEntry._button)
					{
						pidUIMenuButton = pidUIVerticalArranger2.AddElement<PidUIMenuButton>(new PidUIMenuButton(pidUIHorizontalArranger));
						pidUIMenuButton.OnOk = new PidUIMenuButton.MenuCallback(this.OnOptionSelected);
						pidUIMenuButton.OnCancel = new PidUIMenuButton.MenuCallback(this.OnCancelled);
						// buttonIndex advances for every button row, including rows with a custom
						// value, so a row without _custom always gets its position among the
						// buttons. For example, buttons A (custom "x"), B and C get the Custom
						// values "x", 1 and 2.
						if (tableEntry._custom != null)
						{
							pidUIMenuButton.Custom = tableEntry._custom;
							buttonIndex++;
						}
						else
						{
							pidUIMenuButton.Custom = buttonIndex++;
						}
						list.Add(pidUIMenuButton);
					}
					else
					{
						pidUIVerticalArranger2.AddElement<PidUIHorizontalArranger>(pidUIHorizontalArranger);
					}
					// An empty left cell is filled with a transparent "----" placeholder so the
					// row still has a left-aligned element.
					if (tableEntry._left.Length == 0)
					{
						pidUIHorizontalArranger.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement("----", 0.6f, Color.clear), PidUIHorizontalArranger.ElementHAlign.LEFT);
					}
					else
					{
						// Button rows draw text in white, and plain rows use PidGUI.TextColor.
						pidUIHorizontalArranger.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(tableEntry._left, 0.6f, (pidUIMenuButton == null) ? PidGUI.TextColor : Color.white), PidUIHorizontalArranger.ElementHAlign.LEFT);
					}
					pidUIHorizontalArranger.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(tableEntry._middle, 0.6f, (pidUIMenuButton == null) ? PidGUI.TextColor : Color.white), PidUIHorizontalArranger.ElementHAlign.RIGHT);
					if (tableEntry._right.Length != 0)
					{
						pidUIHorizontalArranger.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(tableEntry._right, 0.6f, Color.white), PidUIHorizontalArranger.ElementHAlign.RIGHT, Vector2.zero, false);
					}
				}
				// Links the buttons into a wrap-around ring: with 3 buttons, button 0 goes up to 2
				// and down to 1, and button 2 goes down to 0. Only the button whose position
				// equals _result starts selected, so here _result is a position among buttons, not
				// a Custom value. With no button rows the loop is skipped and _buttons ends up
				// empty.
				for (int j = 0; j < list.Count; j++)
				{
					list[j].UpButton = list[(j + list.Count - 1) % list.Count];
					list[j].DownButton = list[(j + list.Count + 1) % list.Count];
					if (j == this._result)
					{
						list[j].Selected = true;
					}
					else
					{
						list[j].Selected = false;
					}
				}
				this._buttons = list.ToArray();
			}
			else
			{
				// Non-selectable tables show only the left and middle columns; _right and _button
				// are not used.
				TableEntry[] table = this._table;
				for (int i = 0; i < table.Length; i++)
				{
					TableEntry tableEntry2 = table[i];
					PidUIHorizontalArranger pidUIHorizontalArranger2 = pidUIVerticalArranger2.AddElement<PidUIHorizontalArranger>(new PidUIHorizontalArranger(new Rect(0f, 0f, PidGUI.UIArea.width * 0.5f, -1f), 10f, PidUIHorizontalArranger.HAlign.FILL_CENTER, PidUIHorizontalArranger.VAlign.CENTER));
					if (tableEntry2._left.Length == 0)
					{
						pidUIHorizontalArranger2.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement("----", 0.6f, Color.clear), PidUIHorizontalArranger.ElementHAlign.LEFT);
					}
					else
					{
						pidUIHorizontalArranger2.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(tableEntry2._left, 0.6f), PidUIHorizontalArranger.ElementHAlign.LEFT);
					}
					pidUIHorizontalArranger2.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(tableEntry2._middle, 0.6f), PidUIHorizontalArranger.ElementHAlign.RIGHT);
				}
			}
		}
		if (this._options != null && this._options.Length > 0)
		{
			// Each option carries its index as Custom, so OnOptionSelected yields 0 for the first
			// option, 1 for the second, and so on.
			PidUIHorizontalSelection pidUIHorizontalSelection = pidUIVerticalArranger.AddElement<PidUIHorizontalSelection>(MainMenuBase.DefaultHorizontalMenu(0.7f));
			pidUIHorizontalSelection.OnCancelled += new PidUIMenuButton.MenuCallback(this.OnCancelled);
			int optionIndex = 0;
			string[] options = this._options;
			for (int k = 0; k < options.Length; k++)
			{
				string text = options[k];
				PidUIMenuButton pidUIMenuButton2 = pidUIHorizontalSelection.AddButton(text, new PidUIMenuButton.MenuCallback(this.OnOptionSelected), optionIndex++);
				// optionIndex has already been incremented, so optionIndex - 1 is this option's index.
				if (optionIndex - 1 == this._result)
				{
					pidUIHorizontalSelection.SetSelection(pidUIMenuButton2, null);
				}
			}
		}
	}

	/// <summary>
	/// Unboxes whatever was stored in the button's Custom as an int, which covers option indices
	/// and running button indices. _cancelled is cleared in case an earlier cancel had set it.
	/// </summary>
	protected virtual void OnOptionSelected(PidUIMenuButton b, Controller c)
	{
		this._cancelled = false;
		this._result = (int)b.Custom;
		Complete();
	}

	/// <summary>
	/// Records the cancel before deferring to the base class's cancel handling.
	/// </summary>
	protected virtual void OnCancelled(PidUIMenuButton b, Controller c)
	{
		_cancelled = true;
		base.OnCancelled(b, c);
	}

	/// <summary>
	/// Only a purely informational table (no options, not selectable) has no buttons to take input,
	/// so here OK or Cancel closes it directly. Both keys go through the base cancel path, but only
	/// Cancel sets _cancelled.
	/// </summary>
	protected override void VisibleUpdate(Controller c)
	{
		if (this._options == null && !this._selectableTable && (c.GetButtonDown(InputLayout.Button.OK) || c.GetButtonDown(InputLayout.Button.CANCEL)))
		{
			if (c.GetButtonDown(InputLayout.Button.CANCEL))
			{
				this._cancelled = true;
			}
			base.OnCancelled(null, c);
		}
	}
}

/// <summary>
/// Base for menus drawn through a single MenuText. The base forwards updates and rendering to _text
/// and handles backing out to _previousMenu.
/// </summary>
public abstract class TextBasedMenu : MenuBase
{
	protected MenuText _text;
	protected MenuBase _previousMenu;
	protected Color _colorSelected;
	protected Color _colorUnselected;
	protected float _scale;


	public TextBasedMenu()
	{
		this._text = new MenuText();
		// Colours are written in 0–255 units and divided by 255 to get Unity's 0–1 range; for
		// example, 243 becomes about 0.95.
		this._colorSelected = new Color(243f, 96f, 115f, 255f) / 255f;
		this._colorUnselected = new Color(88f, 52f, 65f, 255f) / 255f;
		this._scale = 0.7f;
	}

	/// <summary>
	/// Goes back by swapping this menu for _previousMenu when one is set, and otherwise pops this
	/// menu.
	/// </summary>
	protected void Return()
	{
		if (this._previousMenu != null)
		{
			MM.Get._menuManager.SwapMenu(this, this._previousMenu);
			return;
		}
		MM.Get._menuManager.PopMenu(this);
	}
	public override void Close()
	{
		this._text.Clear();
	}

	public override void InternalUpdate(Controller c)
	{
		this._text.Update(c);
		// Cancel triggers Return only when a previous menu is known.
		if (this._previousMenu != null && c.GetButtonDown(InputLayout.Button.CANCEL))
		{
			this.Return();
		}
	}

	public override void Render()
	{
		this._text.Render();
	}
}

/// <summary>
/// Word-wraps text into lines that fit a maximum width and height at a given style and scale. It
/// exposes the resulting lines and their stacked rectangles. Formatting runs in the constructor and
/// again on every property set.
/// </summary>
public class TextBoxFormatter
{
	private struct TextLocation
	{
		public int _word;
	}
	/// <summary>
	/// Half-open word range [_begin, _end) into the array produced by GetWords; a line with _begin
	/// &gt;= _end is empty.
	/// </summary>
	private struct Line
	{
		public TextBoxFormatter.TextLocation _begin;

		public TextBoxFormatter.TextLocation _end;

		public bool Empty
		{
			get
			{
				return this._begin._word >= this._end._word;
			}
		}
	}

	protected delegate void DelegateFormattingUpdated();

	/// <summary>
	/// Raised after the line texts are rebuilt, and again at the start of UpdateLocations before
	/// the rectangles are recomputed.
	/// </summary>
	protected TextBoxFormatter.DelegateFormattingUpdated OnFormattingUpdated;
	private string[] _linesTexts;

	private Rect[] _linesLocations;

	private bool _ignoreTextcodes;

	private float _preferredRatio;

	private float _minWidth;

	private float _maxWidth;

	private float _maxHeight;

	private string _unformattedText;

	private Vector2 _scale;

	private GUIStyle _style;

	/// <summary>
	/// Set when FormatStrict had to stop because a word could not be placed within the limits. The
	/// lines kept are those completed before that point.
	/// </summary>
	private bool _overflow;

	/// <summary>
	/// Formats immediately, so the new instance already has its lines. A minWidth of 0 never blocks
	/// Optimize, and a ratio of 0 skips Optimize altogether.
	/// </summary>
	public TextBoxFormatter(string text, GUIStyle style, Vector2 scale, float maxWidth, float maxHeight, float minWidth = 0, float ratio = 0)
	{
		this._style = style;
		this._scale = scale;
		this._maxWidth = maxWidth;
		this._maxHeight = maxHeight;
		this._minWidth = minWidth;
		this._preferredRatio = ratio;
		this._unformattedText = text;
		this.UpdateFormatting();
	}

	public TextBoxFormatter(string text, GUIStyle style, Vector2 scale, float maxWidth, float maxHeight, float minWidth, float ratio, bool ignoreTextcodes)
	{
		this._style = style;
		this._scale = scale;
		this._maxWidth = maxWidth;
		this._maxHeight = maxHeight;
		this._minWidth = minWidth;
		this._preferredRatio = ratio;
		this._unformattedText = text;
		this._ignoreTextcodes = ignoreTextcodes;
		this.UpdateFormatting();
	}

	public float MinWidth
	{
		get
		{
			return this._minWidth;
		}
		set
		{
			this._minWidth = value;
			this.UpdateFormatting();
		}
	}

	public GUIStyle Style
	{
		get
		{
			return this._style;
		}
		set
		{
			this._style = value;
			this.UpdateFormatting();
		}
	}

	public string Text
	{
		get
		{
			return this._unformattedText;
		}
		set
		{
			this._unformattedText = value;
			this.UpdateFormatting();
		}
	}

	public float PreferredRatio
	{
		get
		{
			return this._preferredRatio;
		}
		set
		{
			this._preferredRatio = value;
			this.UpdateFormatting();
		}
	}

	public float MaxWidth
	{
		get
		{
			return this._maxWidth;
		}
		set
		{
			this._maxWidth = value;
			this.UpdateFormatting();
		}
	}

	public float MaxHeight
	{
		get
		{
			return this._maxHeight;
		}
		set
		{
			this._maxHeight = value;
			this.UpdateFormatting();
		}
	}

	/// <summary>
	/// With no lines, Width and Height are both 0, so the float division gives NaN.
	/// </summary>
	public float Ratio
	{
		get
		{
			return this.Width / this.Height;
		}
	}

	public float Width
	{
		get
		{
			float maxWidth = 0f;
			if (this._linesLocations != null && this._linesLocations.Length > 0)
			{
				Rect[] linesLocations = this._linesLocations;
				for (int i = 0; i < linesLocations.Length; i++)
				{
					Rect rect = linesLocations[i];
					if (rect.width > maxWidth)
					{
						maxWidth = rect.width;
					}
				}
			}
			return maxWidth;
		}
	}

	/// <summary>
	/// Measured from the top of the first line to the bottom of the last. Because UpdateLocations
	/// stacks lines from y = 0, this equals the sum of the line heights.
	/// </summary>
	public float Height
	{
		get
		{
			if (this._linesLocations != null && this._linesLocations.Length > 0)
			{
				return this._linesLocations[this._linesLocations.Length - 1].height + this._linesLocations[this._linesLocations.Length - 1].yMin - this._linesLocations[0].yMin;
			}
			return 0f;
		}
	}

	public bool IsOverflow
	{
		get
		{
			return this._overflow;
		}
	}

	public bool IgnoreTextcodes
	{
		get
		{
			return this._ignoreTextcodes;
		}
	}

	public Vector2 Scale
	{
		get
		{
			return this._scale;
		}
		set
		{
			this._scale = value;
			this.UpdateFormatting();
		}
	}

	/// <summary>
	/// Returns a single formatter holding the whole text. Overflow is reported through its
	/// IsOverflow rather than split into more boxes.
	/// </summary>
	public static TextBoxFormatter[] BreakTextBoxes(string text, GUIStyle style, Vector2 scale, float maxWidth, float maxHeight, float minWidth, float ratio)
	{
		return new TextBoxFormatter[]
		{
			new TextBoxFormatter(text, style, scale, maxWidth, maxHeight, minWidth, ratio)
		};
	}

	/// <summary>
	/// _linesTexts is built in the constructor, so this is valid from construction on.
	/// </summary>
	public int Count
	{
		get
		{
			return this._linesTexts.Length;
		}
	}

	public string this[int i]
	{
		get
		{
			return this._linesTexts[i];
		}
	}

	public string[] Lines
	{
		get
		{
			return this._linesTexts;
		}
	}

	public Rect[] LinesAreas
	{
		get
		{
			return this._linesLocations;
		}
	}

	public PidUITextElement UIText()
	{
		return this.UIText(Vector2.zero, Color.white);
	}

	public PidUITextElement UIText(Color color)
	{
		return this.UIText(Vector2.zero, color);
	}

	public PidUITextElement UIText(Vector2 position)
	{
		return this.UIText(position, Color.white);
	}

	/// <summary>
	/// The other UIText overloads default to the origin and to white.
	/// </summary>
	public PidUITextElement UIText(Vector2 position, Color color)
	{
		return new PidUITextElement(this, color, position);
	}

	/// <summary>
	/// Splits the text into words, packs them greedily into lines, reshapes them toward
	/// _preferredRatio when it is positive, then converts each word range to text and measures the
	/// stacked rectangles. Every size check goes through GetLineSize on the joined text.
	/// </summary>
	private void UpdateFormatting()
	{
		string[] words = TextBoxFormatter.GetWords(this._unformattedText);
		List<TextBoxFormatter.Line> list = new List<TextBoxFormatter.Line>();
		this._overflow = this.FormatStrict(words, 0, words.Length, list);
		if (this._preferredRatio > 0f)
		{
			this.Optimize(words, list);
		}
		this._linesTexts = new string[list.Count];
		int num = 0;
		foreach (TextBoxFormatter.Line current in list)
		{
			this._linesTexts[num++] = TextBoxFormatter.GenerateLine(current, words);
		}
		if (this.OnFormattingUpdated != null)
		{
			this.OnFormattingUpdated();
		}
		this.UpdateLocations();
	}

	/// <summary>
	/// Greedy packer over words [min, min + n). A line grows one word at a time and is closed when
	/// the next word would exceed _maxWidth or push the total height past _maxHeight. Returns true
	/// on overflow. For example, if "a b" fits but "a b c" is too wide, then at c the line [0,2) is
	/// stored and a new line starts at c.
	/// </summary>
	private bool FormatStrict(string[] words, int min, int n, List<TextBoxFormatter.Line> text)
	{
		text.Clear();
		TextBoxFormatter.Line item;
		item = default(TextBoxFormatter.Line);
		float height = 0f;
		item._begin._word = min;
		for (int i = min; i < min + n; i++)
		{
			item._end._word = i + 1;
			// A newline token closes the current line without including itself, and the next line
			// starts after it. The closed line's measured height still counts, even when it is
			// empty.
			if (words[i] == "\n")
			{
				item._end._word = i;
				text.Add(item);
				height += this.GetLineSize(item, words).y;
				item._begin._word = i + 1;
				item._end._word = i + 1;
			}
			else
			{
				Vector2 lineSize = this.GetLineSize(item, words);
				if (lineSize.x > this._maxWidth || height + lineSize.y > this._maxHeight)
				{
					item._end._word = i;
					// Empty here means even the first word of a fresh line does not fit, so
					// nothing can be committed and packing stops as overflow.
					if (item.Empty)
					{
						return true;
					}
					text.Add(item);
					height += this.GetLineSize(item, words).y;
					item._begin._word = i;
					item._end._word = i + 1;
					// The carried word must fit alone on the new line. If it is too wide or the
					// height is used up, packing stops with the lines stored so far.
					lineSize = this.GetLineSize(item, words);
					if (lineSize.x > this._maxWidth || height + lineSize.y > this._maxHeight)
					{
						return true;
					}
				}
			}
		}
		if (!item.Empty)
		{
			text.Add(item);
		}
		return false;
	}

	/// <summary>
	/// Narrows the block until its width-to-height ratio drops below _preferredRatio. Each pass
	/// finds the widest line and pushes its last word downward. It stops when the ratio is reached,
	/// when there are no lines, when the widest line holds one word, or when _maxHeight or
	/// _minWidth would be crossed.
	/// </summary>
	private void Optimize(string[] words, List<TextBoxFormatter.Line> text)
	{
		float maxWidth;
		while (true)
		{
			maxWidth = 0f;
			int widestLine = -1;
			float totalHeight = 0f;
			for (int i = 0; i < text.Count; i++)
			{
				Vector2 lineSize = this.GetLineSize(text[i], words);
				if (lineSize.x > maxWidth)
				{
					maxWidth = lineSize.x;
					widestLine = i;
				}
				totalHeight += lineSize.y;
			}
			if (maxWidth / totalHeight < this._preferredRatio || widestLine == -1 || text[widestLine]._end._word == text[widestLine]._begin._word + 1)
			{
				return;
			}
			TextBoxFormatter.Line line = text[widestLine];
			// When the widest line ends just before a newline token, the next line starts after
			// that newline. The last word is therefore split off into a new line inserted directly
			// below, provided the extra height still fits.
			if (line._end._word + 1 < words.Length && words[line._end._word] == "\n")
			{
				TextBoxFormatter.Line line2 = default(TextBoxFormatter.Line);
				line2._begin._word = line._end._word - 1;
				line2._end._word = line._end._word;
				Vector2 lineSize2 = this.GetLineSize(line2, words);
				if (lineSize2.y + totalHeight > this._maxHeight)
				{
					return;
				}
				TextBoxFormatter.Line line3 = text[widestLine];
				line3._end._word--;
				text[widestLine] = line3;
				text.Insert(widestLine + 1, line2);
			}
			else
			{
				// This shortened copy is only measured against _minWidth. The real shift happens
				// in the loop below, which still sees the widest line at its full maxWidth.
				line._end._word--;
				Vector2 lineSize3 = this.GetLineSize(line, words);
				if (lineSize3.x < this._minWidth)
				{
					return;
				}
				// Cascades downward: while a line is contiguous with the next and at least as wide
				// as the old maximum, its last word moves to the start of the next line. Excess
				// width thus ripples toward the bottom.
				for (int j = widestLine; j < text.Count - 1; j++)
				{
					while (text[j]._end._word == text[j + 1]._begin._word && this.GetLineSize(text[j], words).x >= maxWidth)
					{
						TextBoxFormatter.Line line4 = text[j];
						TextBoxFormatter.Line line5 = text[j + 1];
						line4._end._word--;
						line5._begin._word--;
						text[j] = line4;
						text[j + 1] = line5;
					}
				}
				// item starts as an empty range at the end of the last line. Words the last line
				// cannot keep under maxWidth move into it and form a new final line.
				TextBoxFormatter.Line item = text[text.Count - 1];
				item._end._word = (item._begin._word = item._end._word);
				while (this.GetLineSize(text[text.Count - 1], words).x >= maxWidth)
				{
					TextBoxFormatter.Line line6 = text[text.Count - 1];
					item._begin._word--;
					line6._end._word--;
					text[text.Count - 1] = line6;
				}
				if (!item.Empty)
				{
					// If that new line would exceed _maxHeight, its words are given back to the
					// last line and optimisation stops.
					if (this.GetLineSize(item, words).y + totalHeight > this._maxHeight)
					{
						TextBoxFormatter.Line line7 = text[text.Count - 1];
						line7._end._word = item._end._word;
						text[text.Count - 1] = line7;
						return;
					}
					text.Add(item);
				}
			}
		}
	}

	/// <summary>
	/// Stacks one rectangle per line downward from y = 0, each sized by its measured text and
	/// starting at x = 0.
	/// </summary>
	private void UpdateLocations()
	{
		if (this.OnFormattingUpdated != null)
		{
			this.OnFormattingUpdated();
		}
		this._linesLocations = new Rect[this._linesTexts.Length];
		float y = 0f;
		for (int i = 0; i < this._linesLocations.Length; i++)
		{
			Vector2 lineSize = this.GetLineSize(this._linesTexts[i]);
			this._linesLocations[i] = new Rect(0f, y, lineSize.x, lineSize.y);
			y += lineSize.y;
		}
	}

	/// <summary>
	/// Padding each newline with spaces makes it a separate token after splitting on spaces; for
	/// example, "a\nb" becomes the words a, \n and b.
	/// </summary>
	private static string PreprocessString(string text)
	{
		text = text.Replace("\n", " \n ");
		return text;
	}

	/// <summary>
	/// RemoveEmptyEntries drops the empty pieces left by runs of spaces, so no word is empty.
	/// </summary>
	private static string[] GetWords(string text)
	{
		string[] source = TextBoxFormatter.PreprocessString(text).Split(new string[]
		{
			" "
		}, StringSplitOptions.RemoveEmptyEntries);
		return source.ToArray<string>();
	}

	/// <summary>
	/// Joins the range with single spaces, so the original spacing is not kept. An empty range
	/// yields an empty string.
	/// </summary>
	private static string GenerateLine(TextBoxFormatter.Line line, string[] words)
	{
		string text = string.Empty;
		for (int i = line._begin._word; i < line._end._word; i++)
		{
			if (text != string.Empty)
			{
				text += " ";
			}
			text += words[i];
		}
		return text;
	}

	private Vector2 GetLineSize(TextBoxFormatter.Line line, string[] words)
	{
		return this.GetLineSize(TextBoxFormatter.GenerateLine(line, words));
	}

	private Vector2 GetLineSize(string line)
	{
		return TextBoxFormatter.GetLineSize(line, this._scale, this._style, this._ignoreTextcodes);
	}

	/// <summary>
	/// Size comes from building a temporary PidUITextLine with the given text, scale, style and
	/// textcode setting, so wrapping decisions use measured sizes rather than character counts.
	/// </summary>
	private static Vector2 GetLineSize(string line, Vector2 scale, GUIStyle style, bool ignoreTextCodes)
	{
		PidUITextLine pidUITextLine = new PidUITextLine(line, Color.white, scale, Vector2.zero, 0f, style, ignoreTextCodes, true);
		return pidUITextLine.Size;
	}
}
