/*
 * Turns analog axes into menu-style buttons with key repeat. Each Update reads every axis in the
 * static Mappings table from the parent, snaps it to -1, 0 or 1 with a small hysteresis band, and
 * drives a pair of virtual buttons (LEFT and RIGHT for HORIZONTAL). Each button fires a down edge
 * when the state changes and repeats while held. Queries for those buttons read this cached state.
 * Every other query and every enable setting goes to the parent, or to Controller's neutral
 * defaults when no parent is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuController : Controller
{
	/// <summary>
	/// The constructor takes the negative button first, which is the reverse of the field order.
	/// </summary>
	private struct Mapping
	{
		public InputLayout.Button _positive;

		public InputLayout.Button _negative;

		public Mapping(InputLayout.Button n, InputLayout.Button p)
		{
			this._positive = p;
			this._negative = n;
		}
	}

	private struct State
	{
		/// <summary>
		/// A Time.realtimeSinceStartup value, in seconds, after which a held button raises another
		/// down edge.
		/// </summary>
		public float _nextActivate;

		public bool _button;

		public bool _down;

		public bool _up;
	}

	/// <summary>
	/// An axis magnitude strictly between 0.3 and 0.4 keeps the previous state. For example, 0.35
	/// keeps the old state, 0.5 gives 1, -0.5 gives -1, and 0.2 or exactly 0.4 gives 0.
	/// </summary>
	private const float NeutralZone = 0.3f;

	private const float ActiveZone = 0.4f;

	/// <summary>
	/// Repeat interval between later repeats. The first repeat after a press waits the longer
	/// initial interval of 0.35 s.
	/// </summary>
	private const float ReapeatActivationFrequency = 0.2f;

	private const float ReapeatActivationFrequencyInitial = 0.35f;

	private Controller _parent;

	private Dictionary<InputLayout.Button, State> _buttons = new Dictionary<InputLayout.Button, State>();

	private Dictionary<InputLayout.Axis, int> _axisState = new Dictionary<InputLayout.Axis, int>();

	private static Dictionary<InputLayout.Axis, Mapping> Mappings;

	public Controller Parent
	{
		get
		{
			return this._parent;
		}
		set
		{
			this._parent = value;
		}
	}

	public MenuController()
	{
		// The static constructor fills Mappings before any instance exists, so every mapped button
		// and axis gets an entry here and Update's indexers always find them. Add throws if two
		// mappings share a button.
		foreach (KeyValuePair<InputLayout.Axis, Mapping> mapping in MenuController.Mappings)
		{
			this._buttons.Add(mapping.Value._positive, default(State));
			this._buttons.Add(mapping.Value._negative, default(State));
			this._axisState.Add(mapping.Key, 0);
		}
	}

	private int GetAxisState(InputLayout.Axis axis, int oldState)
	{
		float value;
		if (this._parent != null)
		{
			value = this._parent.GetAxis(axis);
		}
		else
		{
			// Without a parent, this reads Controller's GetAxis, which is 0, so every axis stays
			// in state 0.
			value = base.GetAxis(axis);
		}
		if (Mathf.Abs(value) > NeutralZone && Mathf.Abs(value) < ActiveZone)
		{
			return oldState;
		}
		if (value < -ActiveZone)
		{
			return -1;
		}
		if (value > ActiveZone)
		{
			return 1;
		}
		return 0;
	}

	public override void SetAllInputEnabled(bool enabled)
	{
		if (this._parent == null)
		{
			base.SetAllInputEnabled(enabled);
		}
		else
		{
			this._parent.SetAllInputEnabled(enabled);
		}
	}

	public override void SetAllInputDisabled(bool enabled)
	{
		if (this._parent == null)
		{
			base.SetAllInputDisabled(enabled);
		}
		else
		{
			this._parent.SetAllInputDisabled(enabled);
		}
	}

	public override void SetButtonEnabled(InputLayout.Button button, bool enabled)
	{
		if (this._parent == null)
		{
			base.SetButtonEnabled(button, enabled);
		}
		else
		{
			this._parent.SetButtonEnabled(button, enabled);
		}
	}

	public override void SetAxisEnabled(InputLayout.Axis axis, bool enabled)
	{
		if (this._parent == null)
		{
			base.SetAxisEnabled(axis, enabled);
		}
		else
		{
			this._parent.SetAxisEnabled(axis, enabled);
		}
	}

	public override void SetInputLayout(InputLayout il)
	{
		if (this._parent == null)
		{
			base.SetInputLayout(il);
		}
		else
		{
			this._parent.SetInputLayout(il);
		}
	}

	public override Vector3 GetDirection()
	{
		if (this._parent == null)
		{
			return base.GetDirection();
		}
		return this._parent.GetDirection();
	}

	public override float GetAxis(InputLayout.Axis axis)
	{
		if (this._parent == null)
		{
			return base.GetAxis(axis);
		}
		return this._parent.GetAxis(axis);
	}

	public override bool GetButton(InputLayout.Button button)
	{
		if (this._parent == null)
		{
			return base.GetButton(button);
		}
		// Mapped buttons answer from the axis-derived state, not from the parent's own button of
		// the same name.
		if (this._buttons.ContainsKey(button))
		{
			return this._buttons[button]._button;
		}
		return this._parent.GetButton(button);
	}

	public override bool GetButtonDown(InputLayout.Button button)
	{
		if (this._parent == null)
		{
			return base.GetButtonDown(button);
		}
		if (this._buttons.ContainsKey(button))
		{
			return this._buttons[button]._down;
		}
		return this._parent.GetButtonDown(button);
	}

	public override bool GetButtonUp(InputLayout.Button button)
	{
		if (this._parent == null)
		{
			return base.GetButtonUp(button);
		}
		if (this._buttons.ContainsKey(button))
		{
			return this._buttons[button]._up;
		}
		return this._parent.GetButtonUp(button);
	}

	public override bool AxisEnabled(InputLayout.Axis axis)
	{
		if (this._parent == null)
		{
			return base.AxisEnabled(axis);
		}
		return this._parent.AxisEnabled(axis);
	}

	public override bool ButtonEnabled(InputLayout.Button button)
	{
		if (this._parent == null)
		{
			return base.ButtonEnabled(button);
		}
		return this._parent.ButtonEnabled(button);
	}

	public override int GetHardwareID()
	{
		if (this._parent == null)
		{
			return base.GetHardwareID();
		}
		return this._parent.GetHardwareID();
	}

	public void Update()
	{
		foreach (KeyValuePair<InputLayout.Axis, Mapping> mapping in MenuController.Mappings)
		{
			int oldState = this._axisState[mapping.Key];
			int axisState = this.GetAxisState(mapping.Key, oldState);
			State positive = this._buttons[mapping.Value._positive];
			State negative = this._buttons[mapping.Value._negative];
			// When the state is unchanged, the edges are cleared. A held button then raises _down
			// again once its timer passes, and the timer is reset 0.2 s ahead.
			if (oldState == axisState)
			{
				positive._down = false;
				positive._up = false;
				negative._down = false;
				negative._up = false;
				if (positive._button && positive._nextActivate < Time.realtimeSinceStartup)
				{
					positive._nextActivate = Time.realtimeSinceStartup + ReapeatActivationFrequency;
					positive._down = true;
				}
				if (negative._button && negative._nextActivate < Time.realtimeSinceStartup)
				{
					negative._nextActivate = Time.realtimeSinceStartup + ReapeatActivationFrequency;
					negative._down = true;
				}
			}
			else if (oldState != axisState)
			{
				// When the state changes, for example from 0 to 1, RIGHT becomes held and down,
				// with its first repeat 0.35 s later. A change from 1 to -1 releases RIGHT (_up)
				// and presses LEFT in the same Update.
				positive._down = (positive._button = (axisState == 1));
				if (positive._down)
				{
					positive._nextActivate = Time.realtimeSinceStartup + ReapeatActivationFrequencyInitial;
				}
				positive._up = (oldState == 1);
				negative._down = (negative._button = (axisState == -1));
				if (negative._down)
				{
					negative._nextActivate = Time.realtimeSinceStartup + ReapeatActivationFrequencyInitial;
				}
				negative._up = (oldState == -1);
			}
			if (positive._down && negative._down)
			{
				negative._nextActivate = Time.realtimeSinceStartup;
			}
			this._buttons[mapping.Value._positive] = positive;
			this._buttons[mapping.Value._negative] = negative;
			this._axisState[mapping.Key] = axisState;
		}
	}

	static MenuController()
	{
		Dictionary<InputLayout.Axis, Mapping> dictionary = new Dictionary<InputLayout.Axis, Mapping>();
		// In each pair the negative button comes first, so LEFT, DOWN and ITEM2 are the -1 side.
		dictionary.Add(InputLayout.Axis.HORIZONTAL, new Mapping(InputLayout.Button.LEFT, InputLayout.Button.RIGHT));
		dictionary.Add(InputLayout.Axis.VERTICAL, new Mapping(InputLayout.Button.DOWN, InputLayout.Button.UP));
		dictionary.Add(InputLayout.Axis.ITEMS, new Mapping(InputLayout.Button.ITEM2, InputLayout.Button.ITEM1));
		MenuController.Mappings = dictionary;
	}
}
