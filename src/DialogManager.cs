using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws every text box, button prompt and story image of the game through PidGUI. Boxes, prompts and images are
/// handed over every frame they are to be seen (AddBox, AddBoxOnTop, AddPrompt, AddImage) and drawn once in the GUI
/// pass, then forgotten. The static helpers lay text out in the MenuManager styles.
/// </summary>
public class DialogManager : StaticManager
{
	/// <summary>
	/// A text box. _textOnScreen holds its words in order; the last word of each line but the last ends in "\n".
	/// The first _currentWord words are shown, the newest of them grown to _lastWordSize of its size. Unless
	/// _overflow is set, the box is kept inside the title-safe area.
	/// </summary>
	public class DialogBox
	{
		public string[] _textOnScreen;
		public Rect _rect;
		public Color _color = Color.black;
		public float _shadowAlpha = 1.0f;
		public float _textAlpha = 1.0f;
		public float _lastWordSize = 1.0f;
		public int _currentWord;
		public bool _overflow;
		public Vector2 _padding;
		public string _style;
		public int _characterLimit;
	}

	/// <summary>
	/// A button icon over a point of the world.
	/// </summary>
	public class PromptBox
	{
		public float _alpha;
		public float _scale;
		public Texture2D _texture;
		public Vector3 _worldPos;
	}

	/// <summary>
	/// A story image over the whole layout, zoomed by _zoom and moved by _anchor (in fractions of the layout).
	/// </summary>
	public class TextureBox
	{
		public Texture2D _image;
		public float _alpha;
		public float _zoom;
		public Vector2 _anchor;
	}

	/// <summary>
	/// Above the HUD (100), under the fades (105) and the menus (110).
	/// </summary>
	private const int GUI_PRIORITY = 101;
	/// <summary>
	/// Fade moves the boxes' alpha by this much per second.
	/// </summary>
	private const float FADE_SPEED = 4.0f;
	/// <summary>
	/// The shadow reaches this far out from a box, at this alpha.
	/// </summary>
	private const float SHADOW_SIZE = 6.0f;
	private const float SHADOW_ALPHA = 0.5f;
	/// <summary>
	/// The area title stays this long, fading in and out over INTRO_FADE.
	/// </summary>
	private const float INTRO_TIME = 4.0f;
	private const float INTRO_FADE = 1.0f;

	public TutorialController ActiveTutorial;
	/// <summary>
	/// Player whose buttons the text tags name while a box is laid out.
	/// </summary>
	public int ControllingPlayer;
	/// <summary>
	/// Alpha of the black backdrop behind the story images.
	/// </summary>
	public float ImageBG;

	private List<DialogBox> _boxes = new List<DialogBox>();
	private List<DialogBox> _boxesOnTop = new List<DialogBox>();
	private List<PromptBox> _prompts = new List<PromptBox>();
	private List<TextureBox> _images = new List<TextureBox>();

	private float _fade = 1.0f;
	private float _fadeTarget = 1.0f;

	private string _introText = string.Empty;
	private float _introTimer;

	public bool DisplayingTutorial
	{
		get { return ActiveTutorial != null; }
	}

	public override void Initialize()
	{
		MM.Get.RegisterGUIHook(GUI_PRIORITY, OnGUI);
		MM.Get.OnStateLeaving += OnStateLeaving;
	}

	/// <summary>
	/// The backdrop of story images belongs to the game that showed them: the ending leaves it opaque.
	/// </summary>
	private void OnStateLeaving(StateMetaData meta)
	{
		ImageBG = 0.0f;
	}

	public override void Reset()
	{
		ActiveTutorial = null;
		ControllingPlayer = 0;
		ImageBG = 0.0f;
		_fade = _fadeTarget = 1.0f;
		_introTimer = 0.0f;
		Clear();
	}

	public override void OnDestroy()
	{
		MM.Get.FreeGUIHook(OnGUI);
		MM.Get.OnStateLeaving -= OnStateLeaving;
	}

	public override void InternalUpdate(float time, float deltaTime)
	{
		_fade = Mathf.MoveTowards(_fade, _fadeTarget, deltaTime * FADE_SPEED);
		_introTimer = Mathf.Max(_introTimer - deltaTime, 0.0f);
	}

	public void AddBox(DialogBox box)
	{
		_boxes.Add(box);
	}

	/// <summary>
	/// A box drawn over the others and left out of Fade (the backpack's own texts).
	/// </summary>
	public void AddBoxOnTop(DialogBox box)
	{
		_boxesOnTop.Add(box);
	}

	public void AddImage(TextureBox box)
	{
		_images.Add(box);
	}

	public void AddPrompt(PromptBox box)
	{
		_prompts.Add(box);
	}

	/// <summary>
	/// Fades the boxes, prompts and area title towards the alpha target (0 while the backpack is open).
	/// </summary>
	public void Fade(float target)
	{
		_fadeTarget = target;
	}

	/// <summary>
	/// Shows the name of the area the players have come into.
	/// </summary>
	public void IntroText()
	{
		_introText = MM.Get._levelManager.GetAreaName(false);
		_introTimer = INTRO_TIME;
	}

	/// <summary>
	/// A box for the text, laid out in the style with lines of at most charLimit characters, all of its words shown,
	/// its rect at (0, 0) and sized to the text and the padding on each side.
	/// </summary>
	public static DialogBox GetTextBox(string text, string style, int charLimit, Vector2 padding, bool overflow)
	{
		DialogBox box = new DialogBox();
		float maxWidth;
		int lines;
		box._textOnScreen = GetText(text, out maxWidth, out lines, style, charLimit);
		Vector2 size = GetSize(lines, maxWidth, style, padding);
		box._rect = new Rect(0.0f, 0.0f, size.x, size.y);
		box._currentWord = box._textOnScreen.Length;
		box._padding = padding;
		box._style = style;
		box._characterLimit = charLimit;
		box._overflow = overflow;
		return box;
	}

	/// <summary>
	/// Breaks the text into lines of at most charLimit characters (a longer word gets a line of its own; "\n" breaks
	/// a line) and returns its words, the last word of each line but the last ending in "\n". The button tags are
	/// named for ControllingPlayer here. maxWidth is the widest line in the style.
	/// </summary>
	public static string[] GetText(string text, out float maxWidth, out int lines, string style, int charLimit)
	{
		text = MenuManager.PCReplace(text, MM.Get._dialogManager.ControllingPlayer, false);
		GUIStyle guiStyle = MM.Get._menuManager.GetStyle(style);

		List<string> words = new List<string>();
		List<string> lineTexts = new List<string>();
		foreach (string paragraph in text.Split('\n'))
		{
			string line = string.Empty;
			foreach (string word in paragraph.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				if (line.Length > 0 && line.Length + 1 + word.Length > charLimit)
				{
					lineTexts.Add(line);
					words[words.Count - 1] += "\n";
					line = string.Empty;
				}
				line = line.Length > 0 ? line + " " + word : word;
				words.Add(word);
			}
			if (line.Length > 0)
			{
				lineTexts.Add(line);
				words[words.Count - 1] += "\n";
			}
		}
		// The last line ends the text, not a line.
		if (words.Count > 0)
		{
			words[words.Count - 1] = words[words.Count - 1].TrimEnd('\n');
		}

		maxWidth = 0.0f;
		foreach (string line in lineTexts)
		{
			maxWidth = Mathf.Max(maxWidth, LineSize(line, guiStyle, 1.0f).x);
		}
		lines = lineTexts.Count;
		return words.ToArray();
	}

	/// <summary>
	/// The size of a box for lines of text at most maxWidth wide, with the padding on each side.
	/// </summary>
	public static Vector2 GetSize(int lines, float maxWidth, string style, Vector2 padding)
	{
		return new Vector2(maxWidth + padding.x * 2.0f, lines * GetHeight(style) + padding.y * 2.0f);
	}

	/// <summary>
	/// The height of a box opening (lerp 0 to 1) to its full height, fast at first and easing in.
	/// </summary>
	public static float GetBoxHeight(float lerp, float height)
	{
		return Mathf.Lerp(0.0f, height, Mathf.Sin(Mathf.Clamp01(lerp) * Mathf.PI * 0.5f));
	}

	/// <summary>
	/// The height of a line of text in the named style.
	/// </summary>
	public static float GetHeight(string styleName)
	{
		return MM.Get._menuManager.GetStyle(styleName).lineHeight;
	}

	private void OnGUI()
	{
		PidGUI.matrix = Matrix4x4.identity;

		if (ImageBG > 0.0f)
		{
			PidGUI.DrawRect(PidGUI.ScreenArea, new Color(0.0f, 0.0f, 0.0f, ImageBG));
		}
		foreach (TextureBox image in _images)
		{
			DrawImage(image);
		}
		foreach (PromptBox prompt in _prompts)
		{
			DrawPrompt(prompt);
		}
		foreach (DialogBox box in _boxes)
		{
			DrawBox(box, _fade);
		}
		foreach (DialogBox box in _boxesOnTop)
		{
			DrawBox(box, 1.0f);
		}
		if (_introTimer > 0.0f)
		{
			DrawIntroText();
		}

		Clear();
	}

	private void Clear()
	{
		_boxes.Clear();
		_boxesOnTop.Clear();
		_prompts.Clear();
		_images.Clear();
	}

	private void DrawImage(TextureBox image)
	{
		Vector2 size = PidGUI.TargetResolution * image._zoom;
		Rect rect = new Rect((PidGUI.TargetResolution.x - size.x) * 0.5f + image._anchor.x * PidGUI.TargetResolution.x,
			(PidGUI.TargetResolution.y - size.y) * 0.5f + image._anchor.y * PidGUI.TargetResolution.y, size.x, size.y);

		Color old = PidGUI.color;
		PidGUI.color = new Color(1.0f, 1.0f, 1.0f, image._alpha);
		PidGUI.DrawTexture(rect, image._image);
		PidGUI.color = old;
	}

	private void DrawPrompt(PromptBox prompt)
	{
		// Without an icon for the platform the placeholder stands in, as in PidUITextLine.
		Texture2D texture = prompt._texture != null ? prompt._texture : PidGUI._singleColorTexture;
		Vector3 position = PidGUI.WorldToScreenPoint(prompt._worldPos);
		Vector2 size = new Vector2(texture.width, texture.height) * prompt._scale;

		Color old = PidGUI.color;
		PidGUI.color = new Color(1.0f, 1.0f, 1.0f, prompt._alpha * _fade);
		PidGUI.DrawTexture(new Rect(position.x - size.x * 0.5f, position.y - size.y * 0.5f, size.x, size.y), texture);
		PidGUI.color = old;
	}

	/// <summary>
	/// The shadow, the box and its shown words, line by line in white; the newest word grows around its centre.
	/// </summary>
	private void DrawBox(DialogBox box, float alpha)
	{
		Rect rect = box._rect;
		if (!box._overflow)
		{
			rect.x = Mathf.Clamp(rect.x, PidGUI.UIArea.xMin, PidGUI.UIArea.xMax - rect.width);
			rect.y = Mathf.Clamp(rect.y, PidGUI.UIArea.yMin, PidGUI.UIArea.yMax - rect.height);
		}

		PidGUI.DrawRect(new Rect(rect.x - SHADOW_SIZE, rect.y - SHADOW_SIZE, rect.width + SHADOW_SIZE * 2.0f, rect.height + SHADOW_SIZE * 2.0f),
			new Color(0.0f, 0.0f, 0.0f, SHADOW_ALPHA * box._shadowAlpha * alpha));
		Color boxColor = box._color;
		boxColor.a *= alpha;
		PidGUI.DrawRect(rect, boxColor);

		if (box._textOnScreen == null)
		{
			return;
		}

		GUIStyle style = MM.Get._menuManager.GetStyle(box._style);
		Color textColor = new Color(1.0f, 1.0f, 1.0f, box._textAlpha * alpha);
		float lineHeight = style.lineHeight;
		int shown = Mathf.Min(box._currentWord, box._textOnScreen.Length);
		int row = 0;
		string line = string.Empty;
		for (int i = 0; i < shown; ++i)
		{
			string word = box._textOnScreen[i];
			bool lineEnd = word.EndsWith("\n");
			word = word.TrimEnd('\n');
			bool growing = i == shown - 1 && box._lastWordSize < 1.0f;

			if (!growing)
			{
				line = line.Length > 0 ? line + " " + word : word;
			}
			if (lineEnd || i == shown - 1)
			{
				Vector2 position = new Vector2(rect.x + box._padding.x, rect.y + box._padding.y + row * lineHeight);
				if (line.Length > 0)
				{
					DrawLine(line, position, style, textColor, 1.0f);
				}
				if (growing && box._lastWordSize > 0.0f)
				{
					float x = line.Length > 0 ? LineSize(line + " ", style, 1.0f).x : 0.0f;
					Vector2 full = LineSize(word, style, 1.0f);
					Vector2 grown = full * box._lastWordSize;
					DrawLine(word, position + new Vector2(x, 0.0f) + (full - grown) * 0.5f, style, textColor, box._lastWordSize);
				}
				line = string.Empty;
				++row;
			}
		}
	}

	private void DrawIntroText()
	{
		GUIStyle style = MM.Get._menuManager.GetStyle("intro style");
		float alpha = Mathf.Clamp01(Mathf.Min(INTRO_TIME - _introTimer, _introTimer) / INTRO_FADE) * _fade;
		Rect rect = new Rect(PidGUI.UIArea.xMin, PidGUI.UIArea.yMax - style.lineHeight, PidGUI.UIArea.width, style.lineHeight);

		Color old = PidGUI.color;
		PidGUI.color = new Color(1.0f, 1.0f, 1.0f, alpha);
		PidGUI.Label(rect, _introText, style);
		PidGUI.color = old;
	}

	private static void DrawLine(string text, Vector2 position, GUIStyle style, Color color, float scale)
	{
		new PidUITextLine(text, color, Vector2.one * scale, position, 0.0f, style, false, true, false).Render();
	}

	/// <summary>
	/// The size of a line of text as PidUITextLine lays it out, button icons included.
	/// </summary>
	private static Vector2 LineSize(string text, GUIStyle style, float scale)
	{
		return new PidUITextLine(text, Color.white, Vector2.one * scale, Vector2.zero, 0.0f, style, false, true, false).Size;
	}
}
