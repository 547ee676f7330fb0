/*
 * Lays out a text menu made of rows, each row a linked chain of MenuTextNode. Head nodes added
 * through MenuText.AddNode start collapsed and toggleable. Pressing OK on a node flips its
 * _showNext, which reveals or hides the rest of its chain in the same row, separated by commas.
 * Setup must run after the nodes are added, because it styles every node, builds the comma node
 * and selects the first row. Render assigns node positions, so stick navigation in Update searches
 * the layout from the last Render.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

public class MenuText
{
	public Vector2 _position;

	List<MenuTextNode> _list;
	MenuTextNode _comma;
	MenuTextNode _selectedNode;
	Color _colorSelected, _colorUnselected;
	Callback _callback;
	float _timestamp;

	/// <summary>
	/// Receives the _callbackID of the node activated with OK.
	/// </summary>
	public delegate void Callback(string id);

	public MenuText()
	{
		_list = new List<MenuTextNode>();
		_position = new Vector2(150f, 150f);
		_callback = null;
	}

	public MenuTextNode AddNode(string text)
	{
		return AddNode(text, string.Empty);
	}

	public MenuTextNode AddNode(string text, string callbackID)
	{
		return AddNode(new MenuTextNode(text, callbackID));
	}
	
	/// <summary>
	/// Overrides the node's defaults so that each head node starts collapsed and can be toggled.
	/// </summary>
	public MenuTextNode AddNode(MenuTextNode mtn) {
		_list.Add(mtn);
		mtn._showNext = false;
		mtn._isToggleable = true;
		return mtn;
	}

	public void SetCallback(Callback cb)
	{
		_callback = cb;
	}

	public void Setup(GUIStyle style, Color colorSelected, Color colorUnselected, float scale)
	{
		_colorSelected = colorSelected;
		_colorUnselected = colorUnselected;
		foreach (MenuTextNode node in _list)
		{
			MenuTextNode mtn = node;
			while (mtn != null)
			{
				mtn._style = style;
				mtn._color = _colorUnselected;
				mtn._scale = scale;

				mtn = mtn._next;
			}
		}

		_comma = new MenuTextNode(",");
		_comma._style = style;
		_comma._color = Color.black;
		_comma._scale = scale;
		_comma._isSelectable = false;

		// Requires at least one row, since _list[0] is read.
		SetSelectedNode(_list[0]);

		// for analog navigation
		_timestamp = float.MinValue;
	}

	public void Update(Controller controller)
	{
		Vector3 direction = controller.GetDirection();
		// Y is negated before navigation, so the axis sign used by GetNodeInDirection is flipped
		// relative to the controller.
		direction.y *= -1f;

		// When the stick returns near centre, the repeat timer resets so the next push moves at
		// once.
		if (direction.sqrMagnitude < 0.1f)
			_timestamp = float.MinValue;

		if (Mathf.Abs(direction.x) > 0.3f || Mathf.Abs(direction.y) > 0.3f)
		{
			// While the stick is held, selection repeats at most every 0.15 s of
			// PidTimer._pausedTime.
			if (PidTimer._pausedTime - _timestamp > 0.15f)
			{
				_timestamp = PidTimer._pausedTime;

				// Snaps to the dominant axis. (0.5, −0.8) becomes (0, −0.8) and then (0, −1) after
				// normalizing.
				if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
					direction.y = 0f;
				else
					direction.x = 0f;

				direction = direction.normalized;

				MenuTextNode mtn = GetNodeInDirection(_selectedNode, direction);
				if (mtn != null)
					SetSelectedNode(mtn);
			}
		}


		if (controller.GetButtonDown(InputLayout.Button.OK) && _selectedNode != null)
		{
			if (_selectedNode._isToggleable)
				_selectedNode._showNext = !_selectedNode._showNext;

			// The callback fires after the toggle for any node with a non-empty ID.
			if (_selectedNode._callbackID != string.Empty && _callback != null)
				_callback(_selectedNode._callbackID);
		}	
	}

	/// <summary>
	/// Finds the next node by casting a beam from the current node. The node's box is shrunk by a
	/// margin and stretched 99999 units along the direction. Candidates must overlap the beam, lie
	/// ahead of the current node's centre (positive dot product) and be nearest by distance
	/// projected onto the direction.
	/// </summary>
	MenuTextNode GetNodeInDirection(MenuTextNode current, Vector3 direction)
	{
		Vector2 minPosition = current._position;
		Vector2 maxPosition = current._position + current.GetTextDimensions();
		// Because scale is negative, the next four lines shrink the box by 10 × _scale on every
		// side. At scale 1, a 100×20 node gives a box 80 wide and 0 tall, so in effect a line.
		float scale = -10 * current._scale;

		minPosition.x -= scale;
		minPosition.y -= scale;
		maxPosition.x += scale;
		maxPosition.y += scale;

		if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
		{
			if (direction.x > 0f)
				maxPosition.x += 99999f;
			else
				minPosition.x -= 99999f;
		}
		else
		{
			// A negative y extends the beam toward smaller y, and a positive y toward larger y.
			if (direction.y < 0f)
				minPosition.y -= 99999f;
			else
				maxPosition.y += 99999f;
		}

		Vector2 centerPoint = current._position;
		centerPoint.x += current.GetTextDimensions().x * 0.5f;
		centerPoint.y += current.GetTextDimensions().y * 0.5f;

		float minDistance = -1f;
		MenuTextNode result = null;

		foreach (MenuTextNode node in _list)
		{
			MenuTextNode mtn = node;

			while (mtn != null)
			{
				Vector2 sectionMin = mtn._position;
				Vector2 sectionMax = mtn._position + mtn.GetTextDimensions();

				if (mtn != current && Overlap(centerPoint, minPosition, maxPosition, sectionMin, sectionMax))
				{
					Vector3 currentPosition = current._position + current.GetTextDimensions() * 0.5f;
					Vector3 positionTest = mtn._position + mtn.GetTextDimensions() * 0.5f;
					Vector3 directionToTest = positionTest - currentPosition;

					float dot = Vector3.Dot(directionToTest, direction);
					bool acceptable = dot > 0f;

					if (acceptable)
					{
						// Only distance along the move counts, so for a horizontal move a
						// candidate's vertical offset does not add to it.
						float testDistance = Vector3.Project(directionToTest, direction).magnitude;

						if (minDistance < 0.0f || testDistance < minDistance)
						{
							minDistance = testDistance;
							result = mtn;
						}
					}
				}

				// Walks into a chain only past expanded nodes, so hidden nodes can never be
				// reached.
				mtn = (mtn._showNext ? mtn._next : null);
			}
		}

		return result;
	}

	/// <summary>
	/// Tests two axis-aligned boxes by comparing the distance between their centres with the sum of
	/// their half-extents. Abs covers the shrunk box, whose min can pass its max. For x ranges
	/// 0..10 and 8..20, the centres are 9 apart, which is within 5 + 6, so they overlap.
	/// </summary>
	bool Overlap(Vector2 centerPoint, Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1)
	{
		Vector2 proj = (a0 + a1) * 0.5f - (b0 + b1) * 0.5f;
		Vector2 extent = (a1 - a0) * 0.5f;
		extent.x = Mathf.Abs(extent.x);
		extent.y = Mathf.Abs(extent.y);
		extent += (b1 - b0) * 0.5f;

		return Mathf.Abs(proj.x) <= extent.x && Mathf.Abs(proj.y) <= extent.y;
	}

	public void Render()
	{
		float xx = _position.x;
		float yy = _position.y;
		foreach (MenuTextNode node in _list)
		{
			MenuTextNode mtn = node;
			while (mtn != null)
			{
				mtn._position.x = xx;
				mtn._position.y = yy;
				mtn.Render();
				xx += mtn.GetTextDimensions().x;
				
				if (mtn._showNext)
				{
					if (mtn._next != null)
					{
						// Pads the comma by 10 × scale on both sides.
						xx += _comma._scale * 10;

						// display a comma
						_comma._position.x = xx;
						_comma._position.y = yy;
						_comma.Render();
						xx += _comma._scale * 10;
						xx += _comma.GetTextDimensions().x;
					}
				}
				else
				{
					// A collapsed node ends its row right after itself.
					break;
				}

				mtn = mtn._next;
			}

			xx = _position.x;
			// Row height comes from the head node only, matching CalculateHeight.
			yy += node.GetTextDimensions().y;
		}
	}

	public float CalculateHeight()
	{
		float height = 0f;
		foreach (MenuTextNode mtn in _list)
			height += mtn.GetTextDimensions().y;
		return height;
	}
	
	public void Clear()
	{
		_list.Clear();
	}

	public void SetSelectedNode(MenuTextNode mtn)
	{
		// The previous selection gets the unselected colour back. mtn must not be null.
		if(_selectedNode != null)
			_selectedNode._color = _colorUnselected;

		_selectedNode = mtn;
		_selectedNode._color = _colorSelected;
	}
	
	public MenuTextNode GetSelectedNode()
	{
		return _selectedNode;
	}

	public void SetFade(float t)
	{
		foreach (MenuTextNode node in _list)
		{
			MenuTextNode mtn = node;
			while (mtn != null)
			{
				// Only alpha changes. SetSelectedNode later assigns full colours, which replaces
				// this alpha on the nodes it touches.
				mtn._color.a = t;
				mtn = mtn._next;
			}
		}

		// _comma is created in Setup, so SetFade must follow Setup.
		_comma._color.a = t;
	}
}


public class MenuTextNode
{
	public MenuTextNode _next;
	
	public string _text;
	public Vector2 _position = Vector2.zero;
	public GUIStyle _style;
	public Color _color = Color.white;
	public float _scale = 1f;
	public bool _showNext;
	public bool _isToggleable;
	public bool _isSelectable;
	public string _callbackID = string.Empty;
	private Vector2 _size;

	public MenuTextNode(string text) : this(text, string.Empty)
	{
	}

	public MenuTextNode(string text, string callbackID)
	{
		_next = null;
		_text = text;
		_showNext = true;
		_isToggleable = false;
		// A node is selectable only when it has a callback ID.
		_isSelectable = callbackID != string.Empty;
		_callbackID = callbackID;
	}

	public MenuTextNode AddNode(string text)
	{
		return AddNode(text, string.Empty);
	}

	/// <summary>
	/// Replaces any existing successor and returns the new node, so a.AddNode("x").AddNode("y")
	/// builds the chain in order.
	/// </summary>
	public MenuTextNode AddNode(string text, string callbackID)
	{
		MenuTextNode mtn = new MenuTextNode(text, callbackID);
		mtn._showNext = true;
		mtn._isToggleable = false;
		_next = mtn;
		return mtn;
	}

	public Vector2 GetTextDimensions()
	{
		return GetTextDimensions(_text);
	}

	public Vector2 GetTextDimensions(string text)
	{
		return _style.CalcSize(new GUIContent(text)) * _scale;
	}

	public void Render()
	{
		_size = GetTextDimensions();
		
		// Save the original matrix
		Matrix4x4 oldMatrix = PidGUI.matrix;

		// Calculate a new matrix based on new position and scale
		Matrix4x4 newMatrix = new Matrix4x4();
		// Text is drawn at the origin under a translate-and-scale matrix. The rect below is
		// divided by _scale because the matrix scales it back up.
		newMatrix.SetTRS(new Vector3(_position.x, _position.y, 0f), Quaternion.identity, Vector3.one * _scale);

		// Set the calculated matrix to GUI before drawing
		PidGUI.matrix = newMatrix;

		// The colour is written into the style object, which may be shared, immediately before
		// each node draws.
		_style.normal.textColor = _color;

		Rect rect = new Rect(0f, 0f, _size.x / _scale, _size.y / _scale);

		PidGUI.Label(rect, new GUIContent(_text), _style);
		
		if (EditorInterface.Get._layerText)
		{
		}

		// Reset the matrix
		PidGUI.matrix = oldMatrix;
	}

	/// <summary>
	/// Editor-only, since calls compile away elsewhere. It overlays the currently measured size and
	/// the size cached by the last Render.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public void DrawOutline()
	{
		PidGUI.matrix = Matrix4x4.identity;

		Texture2D texPosition = new Texture2D(1, 1);
		texPosition.SetPixel(1, 1, new Color(1f, 1f, 0f, 0.1f));
		texPosition.Apply();

		Texture2D texDimensions = new Texture2D(1, 1);
		texDimensions.SetPixel(1, 1, new Color(1f, 0f, 0f, 0.1f));
		texDimensions.Apply();
		
		Vector2 size = GetTextDimensions();

		PidGUI.DrawTexture(new Rect(_position.x, _position.y, size.x, size.y), texPosition);
		PidGUI.DrawTexture(new Rect(_position.x, _position.y, _size.x, _size.y), texDimensions);

		Object.DestroyImmediate(texPosition);
		Object.DestroyImmediate(texDimensions);
	}
}
