// Skeleton of missing classes: replaced by the real classes of this group.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PidGUI
{
	public static Color color;
	public static Matrix4x4 matrix;
	public static Texture2D _singleColorTexture;
	public static Rect ScreenArea;
	public static Rect UIArea;
	public static Rect SlimUIArea;
	public static Rect WideUIArea;
	public static Vector2 TargetResolution;
	public static float AbsoluteWidth;
	public static float AbsoluteHeight;
	public static Color BackgroundColor;
	public static Color TextColor;
	public static Color TitleColor;
	public static Color SelectedColor;
	public static Color UnselectedColor;
	public static Color DisabledColor;
	public static Color UIDimColor;
	public static void UpdateHUDScaling() { }
	public static void DrawLetterBox(Color c) { }
	public static void DrawRect(Rect r, Color c) { }
	public static void DrawTexture(Rect r, Texture t) { }
	public static void DrawTexture(Rect r, Texture t, ScaleMode mode) { }
	public static void DrawTexture(Rect r, Texture t, ScaleMode mode, bool alphaBlend) { }
	public static void Label(Rect r, string text) { }
	public static void Label(Rect r, string text, GUIStyle style) { }
	public static void Label(Rect r, GUIContent content, GUIStyle style) { }
	public static bool Button(Rect r, GUIContent content, GUIStyle style) { throw new System.NotImplementedException(); }
	public static void DrawText(string text, Rect area, float rotation, Vector2 scale, Color color, GUIStyle style) { }
	public static void DrawText(string text, Rect area, Vector2 scale, Color color, GUIStyle style) { }
	public static void RotateAroundPivot(float angle, Vector2 pivot) { }
	public static void ScaleAroundPivot(Vector2 scale, Vector2 pivot) { }
	public static Vector3 WorldToScreenPoint(Vector3 world) { throw new System.NotImplementedException(); }
}

public class DialogManager : StaticManager
{
	public TutorialController ActiveTutorial;
	public bool DisplayingTutorial;
	public int ControllingPlayer;
	public float ImageBG;
	public void AddBox(DialogManager.DialogBox box) { }
	public void AddBoxOnTop(DialogManager.DialogBox box) { }
	public void AddImage(DialogManager.TextureBox box) { }
	public void AddPrompt(DialogManager.PromptBox box) { }
	public void Fade(float target) { }
	public void IntroText() { }
	public static DialogManager.DialogBox GetTextBox(string text, string style, int charLimit, Vector2 padding, bool b) { throw new System.NotImplementedException(); }
	public static string[] GetText(string text, out float maxWidth, out int lines, string style, int charLimit) { throw new System.NotImplementedException(); }
	public static Vector2 GetSize(int lines, float maxWidth, string style, Vector2 padding) { throw new System.NotImplementedException(); }
	public static float GetBoxHeight(float lerp, float height) { throw new System.NotImplementedException(); }
	public static float GetHeight(string styleName) { throw new System.NotImplementedException(); }
	public override void Initialize() { }
	public override void Reset() { }
	public override void OnDestroy() { }
	public override void InternalUpdate(float time, float deltaTime) { }
	public class DialogBox
	{
		public string[] _textOnScreen;
		public Rect _rect;
		public Color _color;
		public float _shadowAlpha;
		public float _textAlpha;
		public float _lastWordSize;
		public int _currentWord;
		public bool _overflow;
		public Vector2 _padding;
		public string _style;
		public int _characterLimit;
	}
	public class PromptBox
	{
		public float _alpha;
		public float _scale;
		public Texture2D _texture;
		public Vector3 _worldPos;
	}
	public class TextureBox
	{
		public Texture2D _image;
		public float _alpha;
		public float _zoom;
		public Vector2 _anchor;
	}
}

public class DialogController : MonoBehaviour
{
	public Actor[] _npcs;
	public GameObject[] _objects;
	public bool _requireSkip;
	public TextAsset _script;
	public bool DialogActive;
	public bool WasAborted;
	public void ActivateScene() { }
	public void ActivateObject() { }
	public void DeactivateObject() { }
	public void Interact(PlayerBase player) { }
	public Transform GetTargetTransform(int index) { throw new System.NotImplementedException(); }
	public void SetupNPCs() { }
}

[System.Serializable]
public class GUIList
{
	public List<GUIItem> _items;
}

public class DebugMenu : MainMenuBase
{
	public static string LoreIpsum(int length) { throw new System.NotImplementedException(); }
	public static void DumpObjectList() { }
	protected override void Start() { }
}

public class FramerateIndicator : MonoBehaviour
{
}

public class LoadingIndicator : MonoBehaviour
{
}
