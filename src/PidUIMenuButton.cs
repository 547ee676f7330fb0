/*
 * Wraps another UI element as a selectable menu entry, passing on its transform and size and
 * recoloring it by blending a selected and an unselected color. Neighbour buttons are linked
 * through the Left/Right/Up/Down setters. Each frame Update reads the controller for the selected
 * button and either fires the OK, extra or cancel callback with a menu sound or hands selection to
 * a neighbour by clearing its own Selected and setting the neighbour's. Render moves a fade factor
 * toward 1 while selected and toward 0 otherwise, applies the blended tint, draws the wrapped
 * element, and strikes it through when the button is not usable.
 */
using UnityEngine;

public class PidUIMenuButton : PidUIElement, IPidUIUpdatable
{
	public delegate void MenuCallback(PidUIMenuButton button, Controller c);
	public enum ControlMode { STICK, BUMPERS };

	public MenuCallback OnOk, OnExtra, OnCancel, OnSelect, OnUnselect;
	/// <summary>
	/// Seconds for a full fade; with a select time of zero the division in Render gives infinity
	/// for any positive delta, so selection highlights in one frame while unselection fades over
	/// 0.07 s.
	/// </summary>
	private const float FadeSelectTime = 0.0f, FadeUnselectTime = 0.07f;

	private float _lastTime;

	public PidUIMenuButton(string text, Rect box, float scale)
	{
		// Put the text into a text area.
		GUIStyle style = MM.Get._menuManager.GetStyle("medium italic");

		// A "#japanese#" prefix (ten characters) is removed and swaps in the matching style before
		// the text is laid out.
		if (text.StartsWith("#japanese#")) {
			text = text.Substring(10);
			style = MM.Get._menuManager.GetStyle("medium italic jap");
		}

		_renderingElement = new PidUITextElement(new TextBoxFormatter(
			text, style, Vector2.one * scale, box.width, box.height),
			Color.white, new Vector2(box.xMin, box.yMin));
		
		_tint = _renderingElement.Tint;
		_renderingElement.OnSizeChanged += OnSubResized;
		// Assigning Tint pushes the blended color to the wrapped element; at fade 0 that is the
		// unselected color.
		Tint = Color.white;
	}

	/// <summary>
	/// Like the box constructor, but lays the text out against the whole UI area and has no prefix
	/// handling.
	/// </summary>
	public PidUIMenuButton(string text, Vector2 location, float scale)
	{
		// Put the text into a text area.
		_renderingElement = new PidUITextElement(new TextBoxFormatter(text,
			MM.Get._menuManager.GetStyle("medium italic"), Vector2.one * scale,
			PidGUI.UIArea.width, PidGUI.UIArea.height),
			Color.white, location);
		
		_tint = _renderingElement.Tint;
		_renderingElement.OnSizeChanged += OnSubResized;
		Tint = Color.white;
	}

	public PidUIMenuButton(PidUIElement element)
	{
		_renderingElement = element;
		_renderingElement.OnSizeChanged += OnSubResized;
		_tint = _renderingElement.Tint;
		Tint = Color.white;
	}

	override public Vector2 Scale { get { return _renderingElement.Scale; }
		set { _renderingElement.Scale = value; } }
	override public Vector2 Position { get { return _renderingElement.Position; }
		set { _renderingElement.Position = value; } }
	override public Vector2 Size { get { return _renderingElement.Size; } }
	override public float Rotation { get { return _renderingElement.Rotation; }
		set { _renderingElement.Rotation = value; } }
	public PidUIElement SubElement {
		get { return _renderingElement; }
		set {
			// The old element is unsubscribed first so it no longer forwards its resizes to this
			// button.
			_renderingElement.OnSizeChanged -= OnSubResized;
			_renderingElement = value;
			_renderingElement.OnSizeChanged += OnSubResized;
			_tint = _renderingElement.Tint;
			Tint = Color.white;
		}
	}

	public ControlMode Mode { get { return _controlMode; }
		set { _controlMode = value; } }
	/// <summary>
	/// Effective color is lerp(unselected, selected, fade) times _tint; SelectedColor and
	/// UnselectedColor recompute it the same way.
	/// </summary>
	override public Color Tint { get { return _tint; }
		set { _tint = value;
			_renderingElement.Tint =
				(_selectedColor * _fadeFactor + (1.0f - _fadeFactor) * _unselectedColor)
					* _tint; } }

	public object Custom { get; set; }
	public PidUIMenuButton LeftButton { set { _leftMenu = value; } }
	public PidUIMenuButton RightButton { set { _rightMenu = value; } }
	public PidUIMenuButton UpButton { set { _upMenu = value; } }
	public PidUIMenuButton DownButton { set { _downMenu = value; } }
	public bool Usable { get { return _usable; } set { _usable = value; } }
	
	private PidUIMenuButton _leftMenu = null, _rightMenu = null, _upMenu = null, _downMenu = null;
	private PidUIElement _renderingElement = null;
	private ControlMode _controlMode = ControlMode.STICK;
	private bool _selected = false;
	private int _selectFrame = 0;
	private bool _usable = true;

	// Whether this button should be allowed to be 'selected' and highlighted.
	// Used for buttons purely for display.
	private bool _selectable = true;

	// "Active" tint colors. Used for text.
	private Color _selectedColor = PidGUI.SelectedColor;
	private Color _unselectedColor = PidGUI.UnselectedColor;
	private Color _disabledColor = PidGUI.DisabledColor;

	// Effective tint.
	private Color _tint = Color.white;
	
	// Fading
	private float _fadeFactor = 0.0f;

	/// <summary>
	/// Passes a resize of the wrapped element on as a resize of this button, so a container
	/// listening on the button can re-lay out.
	/// </summary>
	private void OnSubResized(PidUIElement e)
	{
		if (OnSizeChanged != null) {
			OnSizeChanged(this);
		}
	}
	
	public Color SelectedColor
	{
		get { return _selectedColor; }
		set { _selectedColor = value;
			_renderingElement.Tint =
				(_selectedColor * _fadeFactor + (1.0f - _fadeFactor) * _unselectedColor)
					* _tint; }
	}
	
	public Color UnselectedColor
	{
		get { return _unselectedColor; }
		set { _unselectedColor = value;
			_renderingElement.Tint =
				(_selectedColor * _fadeFactor + (1.0f - _fadeFactor) * _unselectedColor)
					* _tint; }
	}
	
	// Whether this button can be selected / highlighted.
	public bool Selectable
	{
		get { return _selectable; }
		set
		{
			// The tint is set before _selectable changes; once the button is unselectable Render
			// stops overwriting the tint, so the disabled color stays shown.
			if (value != _selectable) {
				if (value) {
					// Restore selectability
					if (Selected) {
						// I'm the selected button
						_renderingElement.Tint = _selectedColor * Tint;
					} else {
						// Default to unselected.
						_renderingElement.Tint = _unselectedColor * Tint;
					}
				} else {
					// Make unselectable
					_renderingElement.Tint = _disabledColor * Tint;
				}
				_selectable = value;

				// Deselect because we cannot be selected.
				if (!_selectable) {
					Selected = false;
				}
			}
		}
	}
	
	public bool Selected
	{
		get { return _selected; }
		set
		{
			if (value != _selected) {
				// Allow this if we are selectable OR we want to disable.
				if (Selectable || !value) {
					_selected = value;
				}
				
				if (Selectable) {
					// Handle events
					if (value) {
						// Recording the frame keeps Update from acting on the same press that
						// moved selection here.
						_selectFrame = Time.frameCount;
						_renderingElement.Tint = _selectedColor * Tint;
						
						if (OnSelect != null) {
							// Select and unselect events pass no controller.
							OnSelect(this, null);
						}
					} else {
						if (OnUnselect != null) {
							OnUnselect(this, null);
						}
					}
				}
			}
		}
	}
	
	override public void Render()
	{
		// Check if we need to fade (indicate "selection") this button or unfade.
		float time = Time.realtimeSinceStartup;
		float delta = time - _lastTime;
		_lastTime = time;
		
		if (Selected && _fadeFactor < 1.0f) {
			_fadeFactor = Mathf.Min(_fadeFactor + delta / FadeSelectTime, 1.0f);
		}
		else if (!Selected && _fadeFactor > 0.0f) {
			_fadeFactor = Mathf.Max(_fadeFactor - delta / FadeUnselectTime, 0.0f);
		}
		
		if (Selectable)
		{
			_renderingElement.Tint =
				(_selectedColor * _fadeFactor + (1.0f - _fadeFactor) * _unselectedColor)
					* _tint;
		}

		_renderingElement.Render();

		// An unusable button gets a two-pixel line across its vertical middle in the current tint.
		if (!Usable) {
			Vector2 size = _renderingElement.Size;
			PidGUI.DrawRect(new Rect(_renderingElement.Position.x,
				_renderingElement.Position.y + size.y * 0.5f - 1.0f,
				size.x, 2.0f), _renderingElement.Tint);
		}
	}
	
	override public PidUIElement[] Split()
	{
		return new PidUIElement[]{ _renderingElement.Clone() };
	}
	
	override public PidUIElement Clone()
	{
		// MemberwiseClone copies every field, including selection state, so neighbour links and
		// all callbacks are cleared to keep the copy from driving or notifying the original's
		// menu; the wrapped element is cloned so the two do not share one.
		PidUIMenuButton btn = (PidUIMenuButton)(this.MemberwiseClone());
		
		//////////////////// REMOVE LINKS AND CALLBACKS ////////////////////////
		btn.OnSizeChanged = null;
		btn._leftMenu = null;
		btn._rightMenu = null;
		btn._upMenu = null;
		btn._downMenu = null;
		btn.OnOk = null;
		btn.OnExtra = null;
		btn.OnCancel = null;
		btn.OnSelect = null;
		btn.OnUnselect = null;

		btn._renderingElement = _renderingElement.Clone();
		btn._doesTint = _doesTint;
		return btn;
	}
	
	public void Update(Controller c, float delta)
	{
		// If my element should be updated, update it at the same time.
		if (_renderingElement is IPidUIUpdatable) {
			((IPidUIUpdatable)_renderingElement).Update(c, delta);
		}
		
		// Only the selected, selectable button reacts, and not in the frame it was selected; a
		// null controller skips input entirely.
		if (Selected && Selectable && _selectFrame != Time.frameCount && c != null) {
			
			// Check events.
			if (c.GetButtonDown(InputLayout.Button.OK) && OnOk != null) {
				// An unusable button plays the fail sound instead of running its callback; cancel
				// below is not gated by Usable.
				if (Usable) {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.ACTION_CONFIRM);
					OnOk(this, c);
				} else {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.ACTION_FAIL);
				}
			}
			else if (c.GetButtonDown(InputLayout.Button.INTERACT) && OnExtra != null) {
				if (Usable) {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.ACTION_CONFIRM);
					OnExtra(this, c);
				} else {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.ACTION_FAIL);
				}
			}
			else if (c.GetButtonDown(InputLayout.Button.CANCEL) && OnCancel != null) {
				MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.ACTION_CANCEL);
				OnCancel(this, c);
			}
			else if (_controlMode == ControlMode.STICK)
			{
				if (c.GetButtonDown(InputLayout.Button.LEFT) && _leftMenu != null) {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.SELECTION_CHANGE);
					// Clearing this button first fires its OnUnselect, then the neighbour's
					// OnSelect.
					Selected = false;
					_leftMenu.Selected = true;
				}
				else if (c.GetButtonDown(InputLayout.Button.RIGHT) && _rightMenu != null) {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.SELECTION_CHANGE);
					Selected = false;
					_rightMenu.Selected = true;
				}
				else if (c.GetButtonDown(InputLayout.Button.UP) && _upMenu != null) {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.SELECTION_CHANGE);
					Selected = false;
					_upMenu.Selected = true;
				}
				else if (c.GetButtonDown(InputLayout.Button.DOWN) && _downMenu != null) {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.SELECTION_CHANGE);
					Selected = false;
					_downMenu.Selected = true;
				}
			}
			else if (_controlMode == ControlMode.BUMPERS)
			{
				if (c.GetButtonDown(InputLayout.Button.ITEM1) && _leftMenu != null) {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.SELECTION_CHANGE);
					Selected = false;
					_leftMenu.Selected = true;
				}
				else if (c.GetButtonDown(InputLayout.Button.ITEM2) && _rightMenu != null) {
					MM.Get._menuManager.MenuSoundEvent(MenuManager.MenuSound.SELECTION_CHANGE);
					Selected = false;
					_rightMenu.Selected = true;
				}
			}
		}
	}
}
