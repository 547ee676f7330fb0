/*
 * Shows an optional question over a row of option buttons in a transparent, fading menu.
 * Constructors fill _options, and string arrays become options that are all selectable.
 * SetStartResult may preset the chosen index before Start builds the arranger, the title and one
 * button per option, each tagged with its index. Choosing a button stores its index in _result and
 * completes. Cancelling either completes with _cancelled set or, when confirmCancel is on and the
 * focused index differs from the starting one, pushes a yes/no discard prompt whose answer comes
 * back through OnCancelled(MenuBase).
 */
using UnityEngine;

public class MultiOptionMenu : FadingMenu<BlendFader>
{
	public struct ExtOption
	{
		public string _value;
		public bool _selectable;

		public ExtOption(string value, bool selectable)
		{
			_value = value;
			_selectable = selectable;
		}
	};

	public object _customData = null;
	public int _result;
	public bool _cancelled;
	public bool _vertical = false;

	private string _question = string.Empty;
	private ExtOption[] _options = new ExtOption[0];
	private int _originalResult = 0;
	private bool _confirmCancel = false;
	protected PidUIMenuButton[] _buttons;
	private PidUIVerticalArranger _arranger;

	public MultiOptionMenu() { }
	
	public MultiOptionMenu(string[] options)
	{
		_options = new ExtOption[options.Length];
		for (int i = 0; i < options.Length; ++i)
		{
			_options[i]._value = options[i];
			_options[i]._selectable = true;
		}
	}

	public MultiOptionMenu(string text, string[] options)
	{
		_question = text;
		_options = new ExtOption[options.Length];
		for (int i = 0; i < options.Length; ++i)
		{
			_options[i]._value = options[i];
			_options[i]._selectable = true;
		}
	}
	
	public MultiOptionMenu(string text, string[] options, bool confirmCancel)
	{
		_question = text;
		_options = new ExtOption[options.Length];
		for (int i = 0; i < options.Length; ++i)
		{
			_options[i]._value = options[i];
			_options[i]._selectable = true;
		}
		_confirmCancel = confirmCancel;
	}

	public MultiOptionMenu(ExtOption[] options)
	{
		_options = options;
	}
	
	public MultiOptionMenu(string text, ExtOption[] options)
	{
		_question = text;
		_options = options;
	}

	public override bool Transparent { get { return true; } }
	
	public void SetStartResult(int r)
	{
		// Setting both lets OnCancelled compare the focused button with the choice the menu
		// started on.
		_originalResult = _result = r;
	}
	
	protected override void Start() {	
		_arranger = RegisterElement(new PidUIVerticalArranger(PidGUI.UIArea, 30f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER));
		
		if (_question != null && _question.Length > 0)
		{
			_arranger.AddElement(RegisterElement(MainMenuBase.DefaultTextElement(_question, PidGUI.TitleColor)));
		}
		
		PidUIHorizontalSelection _hs = MainMenuBase.DefaultHorizontalMenu(
			0.7f
			);
	
		_hs.OnCancelled += OnCancelled;
		
		_buttons = new PidUIMenuButton[_options.Length];
		for (int i = 0; i < _options.Length; ++i)
		{
			// The option index is stored as the button's custom data and read back as
			// (int)b.Custom by OnOk and OnCancelled.
			_buttons[i] = _hs.AddButton(_options[i]._value, OnOk, i);
			_buttons[i].Usable = _options[i]._selectable;
		}
				
		// Preselects _result when it is in range and selectable. Otherwise the loop selects each
		// usable button in turn with no break, so the last usable one stays selected.
		if (_buttons.Length > _result && _buttons[_result].Selectable)
		{
			_hs.SetSelection(_buttons[_result], null);
		}
		else
		{
			foreach (PidUIMenuButton b in _buttons)
			{
				if (b.Usable)
				{
					_hs.SetSelection(b, null);
				}
			}
		}
		
		_arranger.AddElement(_hs);
	}

	public void OnOk(PidUIMenuButton b, Controller c)
	{
		_result = (int)b.Custom;
		_cancelled = false;
		
		Complete();
	}

	public void OnCancelled(PidUIMenuButton b, Controller c)
	{
		if (_confirmCancel && (int)b.Custom != _originalResult)
		{
			MultiOptionMenu _mb = new MultiOptionMenu(MainMenuBase.GetString("discard_changes", Localize.Type.Menu), new string[] { MainMenuBase.GetString("yes", Localize.Type.General), MainMenuBase.GetString("no", Localize.Type.General) });
			// The prompt opens with its second option, "no", preselected.
			_mb._result = 1;
			MM.Get._menuManager.PushMenu(_mb, OnCancelled);
		}
		else
		{
			_result = (int)b.Custom;
			_cancelled = true;
			Complete();
		}
	}

	public void OnCancelled(MenuBase mb)
	{
		MultiOptionMenu _mom = (MultiOptionMenu)mb;
		// Only answer 0, "yes", completes this menu as cancelled, leaving _result as it was. Any
		// other answer just returns to this menu.
		if (_mom._result == 0)
		{
			_cancelled = true;
			Complete();
		}	
	}	
}
