/*
 * Draws one line of text in which bracketed codes are shown as button icons. Regenerate turns the
 * string into an array of components: after macro replacement, the string is cut at each bracket
 * pair into plain-text pieces and icon textures, each measured with the line's style and scale.
 * UpdateAreaFromComponents lays these out left to right from the current position with a fixed gap
 * and centers them vertically on the tallest. It also records the area that Size reports. Setting
 * text, style or scale regenerates the components, while moving the line only re-lays them out.
 */
using UnityEngine;
using System.Collections.Generic;

public class PidUITextLine : PidUIElement
{
	struct Element
	{
		public PidUIElement _e;
		public Rect _area;
	}
	
	struct Component
	{
		public string _text;
		public Texture2D _texture;
		public Rect _area;
	}

	/// <summary>
	/// Horizontal gap in pixels between adjacent components; it is not multiplied by the scale.
	/// </summary>
	private const float IconSpacing = 3.0f;
	private Component[] _components;
	private string _string;
	private Color _color;
	private Vector2 _scale;
	private Vector2 _position;
	private Rect _area;
	private GUIStyle _style;
	private float _rotation;
	/// <summary>
	/// When true, the whole string is one text component with no macro replacement or icon parsing;
	/// only the nine-argument constructor sets it, so otherwise it stays false.
	/// </summary>
	private bool _ignoreTextcodes;
	
	public bool _forceReplace = true;
	
	public PidUITextLine(string text, Color tint, Vector2 scale, Vector2 position, float rotation, GUIStyle style, bool ignoreTextcodes, bool doesTint, bool force)
	{
		_string		= text;
		_color		= tint;
		_scale		= scale;
		_position	= position;
		_style		= style;
		_rotation 	= rotation;
		_ignoreTextcodes = ignoreTextcodes;

		_doesTint	= doesTint;
		_forceReplace = force;
		Regenerate();
	}
	
	public PidUITextLine(string text, Color tint, Vector2 scale, Vector2 position, float rotation, GUIStyle style, bool doesTint, bool force)
	{
		_string		= text;
		_color		= tint;
		_scale		= scale;
		_position	= position;
		_style		= style;
		_rotation 	= rotation;

		_doesTint	= doesTint;
		_forceReplace = force;
		Regenerate();
	}
	
	public PidUITextLine(string text, Color tint, Vector2 scale, Vector2 position, float rotation, GUIStyle style, bool force)
	{
		_string		= text;
		_color		= tint;
		_scale		= scale;
		_position	= position;
		_style		= style;
		_rotation 	= rotation;

		_forceReplace = force;
		Regenerate();
	}
	
	public PidUITextLine(string text, Color tint, Vector2 scale, Rect area, float rotation, GUIStyle style, bool force)
	{
		_string		= text;
		_color		= tint;
		_scale		= scale;
		_position	= new Vector2(area.xMin, area.yMin);
		_style		= style;
		_area		= area;
		_rotation	= rotation;
		
		_forceReplace = force;
		Regenerate();
	}

	public override Color Tint
	{
		get { return _color; }
		set 
		{ 
			_color = value; 
		}
	}

	public override Vector2 Scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			Regenerate();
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
		set { _rotation = value; }
	}
	
	public string Text
	{
		get { return _string; }
		set
		{
			_string = value;
			Regenerate();
		}
	}
	
	public GUIStyle Style
	{
		get { return _style; }
		set
		{
			_style = value;
			Regenerate();
		}
	}

	public override void Render()
	{
		RenderComponents(_components);
	}
	
	private void UpdateArea()
	{
		UpdateAreaFromComponents(_components);
	}
	
	private void RenderComponents(Component[] components)
	{
		// Resets the GUI transform so components draw at their absolute rectangles regardless of
		// any matrix left by earlier drawing.
		PidGUI.matrix = Matrix4x4.identity;
		foreach (Component c in components)
		{
			if (c._texture != null)
			{
				// The global GUI color is cached and restored so the icon tint does not leak into
				// later draws.
				Color cachedColor = PidGUI.color;
				PidGUI.color = _color;
				PidGUI.DrawTexture(c._area, c._texture);
				PidGUI.color = cachedColor;
			}
			else
			{
				PidGUI.DrawText(c._text, c._area, _scale, _color, _style);
			}
		}
	}
	
	private void RenderElements(Element[] elements)
	{
		PidGUI.matrix = Matrix4x4.identity;
		foreach (Element e in elements)
		{
			e._e.Render();
		}
	}
	
	private void UpdateAreaFromElements(Element[] elements)
	{
		Vector2 oldSize = new Vector2(_area.width, _area.height);
		Vector2 max = Vector2.zero;
		
		foreach (Element e in elements)
		{
			max.x = Mathf.Max(max.x, e._area.xMax);
			max.y = Mathf.Max(max.y, e._area.yMax);
			
			e._e.Position = new Vector2(_position.x + e._area.xMin, _position.y + e._area.yMin);
		}
		
		_area = new Rect(_position.x, _position.y, max.x, max.y);
		
		if ((oldSize - max).magnitude > 0.10f)
		{
			if (OnSizeChanged != null)
			{
				OnSizeChanged(this);
			}
		}
	}
	
	/// <summary>
	/// Width is the sum of component widths plus one IconSpacing between neighbours, and height is
	/// the tallest component; widths 40, 20 and 60 give 40+3+20+3+60 = 126. Each component is then
	/// placed at its running x and centered vertically, so a 16-high icon beside 24-high text sits
	/// 4 pixels down.
	/// </summary>
	private void UpdateAreaFromComponents(Component[] components)
	{
		Vector2 oldSize = new Vector2(_area.width, _area.height);
		Vector2 size = Vector2.zero;
		
		for (int i = 0; i < components.Length; ++i)
		{
			if (i != 0)
			{
				size.x += IconSpacing;
			}
			Component c = components[i];
			size.x += c._area.width;
			size.y = Mathf.Max(size.y, c._area.height);
		}
		
		float xOffset = 0.0f;
		for (int i = 0; i < components.Length; ++i)
		{
			components[i]._area = new Rect(_position.x + xOffset, _position.y + (size.y * 0.5f) - (components[i]._area.height * 0.5f), components[i]._area.width, components[i]._area.height);
			xOffset += components[i]._area.width;
			xOffset += IconSpacing;
		}

		_area = new Rect(_position.x, _position.y, size.x, size.y);
		
		// Listeners hear only of size changes above 0.1; position changes alone never trigger it.
		if ((oldSize - size).magnitude > 0.10f)
		{
			if (OnSizeChanged != null)
			{
				OnSizeChanged(this);
			}
		}
	}
	
	private Vector2 GetStringSize(string s)
	{
		// An empty string is measured as a single space, so empty text still has the style's line
		// height.
		if (s.Length == 0)
			s = " ";
		
		Vector2 strSize = _style.CalcSize(new GUIContent(s));
		
		strSize.x *= _scale.x;
		strSize.y *= _scale.y;
		return strSize;
	}
	
	public override PidUIElement Clone()
	{
		PidUIElement newLine = new PidUITextLine(_string, _color, _scale, _position, _rotation, _style, _ignoreTextcodes, _doesTint, _forceReplace);
		return newLine;
	}
	
	public override PidUIElement[] Split()
	{
		List<PidUIElement> elements = new List<PidUIElement>();
		
		foreach (Component c in _components)
		{
			if (c._texture == null)
			{
				// Each character is placed by measuring the growing prefix with a scratch line:
				// its x is the prefix's right edge minus the character's own width, so spacing
				// matches how the style measures the whole run. The scratch line's Text setter
				// regenerates it, so the prefix is remeasured on every step.
				char[] cs = c._text.ToCharArray();
				string curLetter = string.Empty;
				PidUITextLine parent = new PidUITextLine(curLetter, _color, _scale, new Vector2(c._area.xMin, c._area.yMin), _rotation, _style, _forceReplace);
				
				for (int i = 0; i < cs.Length; ++i)
				{
					curLetter += cs[i];
					PidUICharacter character = new PidUICharacter(cs[i], _color, _scale, Vector2.zero, _style, _rotation);

					Vector2 pos = parent.Position;
					parent.Text = curLetter;
					
					pos.x = parent.Position.x + parent.Size.x - character.Size.x;
					character.Position = pos;
					
					elements.Add(character);
				}
			}
			else
			{
				// Icons become texture rectangles at the component's already laid-out area.
				PidUITextureRect texComponent = new PidUITextureRect(c._texture, Tint, c._area);
				elements.Add(texComponent);
			}	
		}
		
		return elements.ToArray();
	}

	private Element[] ComponentsToElements(Component[] components)
	{
		List<Element> elements = new List<Element>();
		foreach (Component c in components)
		{
			foreach (Element e in ComponentToElements(c))
			{
				elements.Add(e);
			}
		}
		
		return elements.ToArray();
	}
	
	private Element[] ComponentToElements(Component c)
	{
		List<Element> elements = new List<Element>();
			
		Element element;
		if (c._texture == null)
		{
			char[] cs = c._text.ToCharArray();
			string curLetter = string.Empty;
			
			for(int i = 0; i < cs.Length; ++i)
			{
				curLetter += cs[i];
				PidUICharacter character = new PidUICharacter(cs[i], _color, _scale, Vector2.zero, _style, _rotation);
					
				Vector2 pos;
				pos.y = c._area.yMin;
				pos.x = c._area.xMin + GetStringSize(curLetter).x - character.Size.x;
					
				character.Position = pos;
					
				element._area = new Rect(character.Position.x, character.Position.y, character.Size.x, character.Size.y);
				element._e = character;
				elements.Add(element);
			}
		}
		else
		{
			element._e = new PidUITextureRect(c._texture, Tint, c._area);

			element._area = c._area;

			elements.Add(element);
		}
		
		return elements.ToArray();
	}

	/// <summary>
	/// Passes the controlling player from the dialog manager, or 0 when there is none, together
	/// with _forceReplace.
	/// </summary>
	private string ReplaceStringMacros(string s)
	{	
		int controller = MM.Get._dialogManager != null ? MM.Get._dialogManager.ControllingPlayer : 0;
		return MenuManager.PCReplace(s, controller, _forceReplace);
	}
	
	/// <summary>
	/// The size comes back unscaled through the ref parameter, and callers multiply it by the line
	/// scale. A missing texture is logged and replaced by PidGUI's single-color texture, so layout
	/// and drawing still proceed.
	/// </summary>
	private Texture2D GetIconTexture(string s, ref Vector2 size)
	{
		size = MenuManager.GetButtonTextureSize(_style, s);
		Texture2D tex = MenuManager.GetButtonTexture(s);
		
		if (tex == null)
		{
			Debug.LogError("icon texture replace failed!"+s);
			tex = PidGUI._singleColorTexture;
		}
		
		return tex;
	}

	/// <summary>
	/// Components must be rebuilt before UpdateArea, because the layout reads their measured sizes.
	/// </summary>
	private void Regenerate()
	{
		_components = GenerateComponents();
		UpdateArea();
	}
	
	private Element[] GenerateElements()
	{
		return ComponentsToElements(GenerateComponents());
	}
	
	private Component[] GenerateComponents()
	{
		if (_ignoreTextcodes)
		{
			Component[] c = new Component[1];
			
			c[0]._text = _string;
			c[0]._texture = null;
			
			Vector2 strSize = GetStringSize(c[0]._text);
			c[0]._area = new Rect(0, 0, strSize.x, strSize.y);
			
			return c;
		}
		else
		{
			// Example: "Press [A] now" splits into the text "Press ", the icon "[A]" and the text
			// " now". A string starting with '[' first yields an empty text piece, which
			// GetStringSize measures as a space.
			List<Component> components = new List<Component>();
			Component cur = new Component();

			string s = ReplaceStringMacros(_string);
			
			int idx = 0;
			float width = 0;
			// An empty string still yields one space-wide text component, so the line keeps a
			// height.
			if (s.Length == 0)
			{
				cur._text = " ";
				cur._texture = null;
				
				Vector2 strSize = GetStringSize(s);
				cur._area = new Rect(width, 0.0f, strSize.x, strSize.y);
				components.Add(cur);
			}
			else
			{
				while (idx < s.Length)
				{
					int iconStr = s.IndexOf('[', idx);
					// IndexOf returns -1 when no '[' remains, which the iconStr < idx test
					// catches; the rest of the string becomes the final text piece.
					if (iconStr >= s.Length || iconStr < idx)
					{
						cur._text = s.Substring(idx);
						cur._texture = null;
						
						Vector2 strSize = GetStringSize(cur._text);
						// The x stored here is only a local running offset;
						// UpdateAreaFromComponents later overwrites every area with absolute
						// positions.
						cur._area = new Rect(width, 0.0f, strSize.x, strSize.y);
						components.Add(cur);
						width += strSize.x + IconSpacing;
						break;
					}
					else
					{
						cur._text = s.Substring(idx, iconStr - idx);
						cur._texture = null;
						
						Vector2 strSize = GetStringSize(cur._text);
						cur._area = new Rect(width, 0.0f, strSize.x, strSize.y);
						components.Add(cur);
						width += strSize.x + IconSpacing;

						idx = iconStr;
						
						int iconEnd = s.IndexOf(']', idx);
						// An unclosed '[' is logged, and an icon looked up with an empty name
						// stands in for it. Everything after the '[' is then dropped by moving idx
						// to the end.
						if (iconEnd >= s.Length || iconEnd < idx)
						{
							// missing escape sequence.
							Debug.LogError ("Invalid escape sequence in: " + s);
							
							cur._text = string.Empty;
							cur._texture = GetIconTexture(string.Empty, ref strSize);

							strSize.x *= _scale.x;
							strSize.y *= _scale.y;
							
							cur._area = new Rect(width, 0.0f, strSize.x, strSize.y);
							components.Add(cur);
							idx = s.Length;
							width += strSize.x + IconSpacing;
						}
						else
						{				
							// The icon code keeps both brackets and serves as the texture lookup
							// key.
							string icon = s.Substring (idx, iconEnd - idx + 1);
							cur._text = icon;
							cur._texture = GetIconTexture(icon, ref strSize);
							
							strSize.x *= _scale.x;
							strSize.y *= _scale.y;
							
							cur._area = new Rect(width, 0.0f, strSize.x, strSize.y);
							components.Add(cur);
							
							width += strSize.x + IconSpacing;
							
							idx = iconEnd+1;
						}
					}
				}
			}
			
			return components.ToArray();
		}
	}
}
