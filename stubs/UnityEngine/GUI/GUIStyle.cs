// Part of a stand-in for the Unity engine: GUIStyle, GUIContent and Font. Text is measured from the font size:
// a character is half the size wide and a line is 1.2 times the size high.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	public sealed class Font : Object
	{
		/// <summary>The size the font was imported at; a style with font size 0 uses it.</summary>
		internal const int DefaultSize = 16;
	}

	public class GUIContent
	{
		public GUIContent() : this(string.Empty, null) { }
		public GUIContent(string text) : this(text, null) { }
		internal GUIContent(string text, Texture image)
		{
			this.text = text;
			this.image = image;
		}

		public string text { get; set; }
		internal Texture image { get; set; }
	}

	internal class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public string name { get; set; } = string.Empty;
		public Font font { get; set; }
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		internal RectOffset padding { get; set; } = new RectOffset();

		float Size { get { return fontSize > 0 ? fontSize : Font.DefaultSize; } }
		float CharWidth { get { return Size * 0.5f; } }

		public float lineHeight { get { return Size * 1.2f; } }

		/// <summary>The size of the content without word wrap: its longest line by its number of lines, an image beside the text.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			float width = 0f, height = 0f;
			string text = content.text ?? string.Empty;
			Texture image = content.image;
			if (text.Length > 0 || image == null)
			{
				string[] lines = text.Split('\n');
				foreach (string line in lines) width = Mathf.Max(width, line.Length * CharWidth);
				height = lines.Length * lineHeight;
			}
			if (image != null)
			{
				width += image.width;
				height = Mathf.Max(height, image.height);
			}
			return new Vector2(width + padding.horizontal, height + padding.vertical);
		}

		/// <summary>The height of the content in a given width, its text wrapped at spaces when the style wraps words.</summary>
		public float CalcHeight(GUIContent content, float width)
		{
			if (!wordWrap) return CalcSize(content).y;
			float height = Wrap(content.text ?? string.Empty, width - padding.horizontal).Count * lineHeight;
			if (content.image != null) height = Mathf.Max(height, content.image.height);
			return height + padding.vertical;
		}

		/// <summary>The lines of a text wrapped to a width: at spaces, a word wider than the width cut at characters.</summary>
		internal List<string> Wrap(string text, float width)
		{
			int perLine = Mathf.Max(1, (int)(width / CharWidth));
			List<string> lines = new List<string>();
			foreach (string paragraph in text.Split('\n'))
			{
				string line = string.Empty;
				foreach (string part in paragraph.Split(' '))
				{
					string word = part;
					if (line.Length > 0 && line.Length + 1 + word.Length > perLine)
					{
						lines.Add(line);
						line = string.Empty;
					}
					while (line.Length == 0 && word.Length > perLine)
					{
						lines.Add(word.Substring(0, perLine));
						word = word.Substring(perLine);
					}
					line = line.Length > 0 ? line + " " + word : word;
				}
				lines.Add(line);
			}
			return lines;
		}
	}
}
