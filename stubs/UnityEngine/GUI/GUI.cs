// Part of a stand-in for the Unity engine: immediate-mode GUI. It draws nothing; it keeps the text drawn in a frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
		Repaint = 7, Layout = 8
	}

	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

	/// <summary>The GUI pass runs only repaint events: there is no mouse and keys go through Input.</summary>
	public sealed class Event
	{
		static Event _current = new Event(EventType.Repaint);

		public Event() { }
		public Event(EventType type) { this.type = type; }

		public static Event current { get { return _current; } set { _current = value; } }
		public EventType type { get; set; }

		internal static void BeginRepaint() { _current = new Event(EventType.Repaint); }
	}

	public static class GUI
	{
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		internal static Color contentColor { get; set; } = Color.white;

		public static void Label(Rect position, string text) { Draw(text, null); }
		public static void Label(Rect position, GUIContent content) { Draw(content, null); }
		public static void Label(Rect position, Texture image) { }
		public static void Label(Rect position, string text, GUIStyle style) { Draw(text, style); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Draw(content, style); }

		/// <summary>Never pressed: there is no mouse.</summary>
		public static bool Button(Rect position, string text) { Draw(text, null); return false; }
		public static bool Button(Rect position, GUIContent content) { Draw(content, null); return false; }
		public static bool Button(Rect position, string text, GUIStyle style) { Draw(text, style); return false; }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { Draw(content, style); return false; }

		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }

		static void Draw(GUIContent content, GUIStyle style) { if (content != null) Draw(content.text, style); }
		/// <summary>Text drawn fully transparent is not seen, and not kept.</summary>
		static void Draw(string text, GUIStyle style)
		{
			Color drawn = color * contentColor * (style == null ? Color.white : style.normal.textColor);
			if (drawn.a > 0f) Engine.Drawn(text, drawn);
		}

		/// <summary>The engine sets the GUI state back at the start of each GUI pass.</summary>
		internal static void BeginFrame()
		{
			matrix = Matrix4x4.identity;
			color = backgroundColor = contentColor = Color.white;
			Event.BeginRepaint();
		}
	}

	public static partial class Engine
	{
		static readonly List<string> _guiText = new List<string>();
		static readonly List<Color> _guiTextColors = new List<Color>();

		/// <summary>The text drawn in the last frame (GUIText, TextMesh, then GUI labels and buttons), in draw order.</summary>
		public static IList<string> GuiText { get { return _guiText.AsReadOnly(); } }

		/// <summary>The colour each text of GuiText was drawn in.</summary>
		public static IList<Color> GuiTextColors { get { return _guiTextColors.AsReadOnly(); } }

		internal static void Drawn(string text, Color color)
		{
			if (string.IsNullOrEmpty(text)) return;
			_guiText.Add(text);
			_guiTextColors.Add(color);
		}

		/// <summary>The engine's render pass, between LateUpdate and OnGUI: the cameras render, then the GUI pass starts.</summary>
		static partial void OnBeginGUI()
		{
			_guiText.Clear();
			_guiTextColors.Clear();
			Camera.RenderAll();
			foreach (GameObject o in SceneObjects())
				foreach (Component c in o._components)
				{
					if (!c.Running) continue;
					if (c is GUIText) Drawn(((GUIText)c).text, ((GUIText)c).color);
					else if (c is TextMesh && (o.renderer == null || o.renderer.enabled)) Drawn(((TextMesh)c).text, ((TextMesh)c).color);
				}
			GUI.BeginFrame();
		}
	}
}
