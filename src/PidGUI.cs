using UnityEngine;

/// <summary>
/// The game's GUI layer over the engine's GUI. Everything is laid out at TargetResolution (1280×720); UpdateHUDScaling
/// fits that layout into the screen at one scale for both axes and centres it, so a screen of another shape gets bars
/// beside or above the layout, which DrawLetterBox covers.
/// </summary>
public static class PidGUI
{
	public static readonly Vector2 TargetResolution = new Vector2(1280.0f, 720.0f);

	/// <summary>
	/// The title-safe area: 7.5% of the layout in from each edge, as DebugManager's region display draws it.
	/// </summary>
	public static readonly Rect UIArea = Inset(0.075f, 0.075f);
	/// <summary>
	/// The action-safe area: 5% in from each edge.
	/// </summary>
	public static readonly Rect WideUIArea = Inset(0.05f, 0.05f);
	/// <summary>
	/// The title-safe height with a fifth of the width in from each side, for the horizontal selections.
	/// </summary>
	public static readonly Rect SlimUIArea = Inset(0.2f, 0.075f);

	public static readonly Color BackgroundColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
	public static readonly Color TextColor = new Color(0.75f, 0.75f, 0.75f, 1.0f);
	public static readonly Color TitleColor = new Color(1.0f, 0.8f, 0.3f, 1.0f);
	public static readonly Color SelectedColor = Color.white;
	public static readonly Color UnselectedColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	public static readonly Color DisabledColor = new Color(0.25f, 0.25f, 0.25f, 1.0f);
	public static readonly Color UIDimColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);

	/// <summary>
	/// A white pixel: DrawRect tints it, and it stands in for a missing button icon.
	/// </summary>
	public static Texture2D _singleColorTexture = CreateSingleColorTexture();

	private static float _scale = 1.0f;
	private static Vector2 _offset = Vector2.zero;
	private static Matrix4x4 _scaleMatrix = Matrix4x4.identity;
	private static Matrix4x4 _matrix = Matrix4x4.identity;

	/// <summary>
	/// The layout's own size; the screen shows it whole whatever its shape.
	/// </summary>
	public static float AbsoluteWidth { get { return TargetResolution.x; } }
	public static float AbsoluteHeight { get { return TargetResolution.y; } }

	/// <summary>
	/// The whole screen in layout units: the layout itself plus the letterbox bars, e.g. (0, -48, 1280, 960) on a
	/// 1024×768 screen.
	/// </summary>
	public static Rect ScreenArea
	{
		get { return new Rect(-_offset.x / _scale, -_offset.y / _scale, Screen.width / _scale, Screen.height / _scale); }
	}

	/// <summary>
	/// The transform of the layout, on top of the scaling: identity draws at layout coordinates.
	/// </summary>
	public static Matrix4x4 matrix
	{
		get { return _matrix; }
		set
		{
			_matrix = value;
			GUI.matrix = _scaleMatrix * value;
		}
	}

	public static Color color
	{
		get { return GUI.color; }
		set { GUI.color = value; }
	}

	/// <summary>
	/// Called at the start of each GUI pass: the scale and the centring follow the screen's size, and the layout
	/// transform starts from identity.
	/// </summary>
	public static void UpdateHUDScaling()
	{
		_scale = Mathf.Min(Screen.width / TargetResolution.x, Screen.height / TargetResolution.y);
		_offset = new Vector2((Screen.width - TargetResolution.x * _scale) * 0.5f, (Screen.height - TargetResolution.y * _scale) * 0.5f);
		_scaleMatrix = Matrix4x4.TRS(new Vector3(_offset.x, _offset.y, 0.0f), Quaternion.identity, new Vector3(_scale, _scale, 1.0f));
		matrix = Matrix4x4.identity;
	}

	/// <summary>
	/// Covers the parts of the screen outside the layout.
	/// </summary>
	public static void DrawLetterBox(Color c)
	{
		matrix = Matrix4x4.identity;
		Rect screen = ScreenArea;
		if (screen.x < 0.0f)
		{
			DrawRect(new Rect(screen.x, 0.0f, -screen.x, TargetResolution.y), c);
			DrawRect(new Rect(TargetResolution.x, 0.0f, -screen.x, TargetResolution.y), c);
		}
		if (screen.y < 0.0f)
		{
			DrawRect(new Rect(0.0f, screen.y, TargetResolution.x, -screen.y), c);
			DrawRect(new Rect(0.0f, TargetResolution.y, TargetResolution.x, -screen.y), c);
		}
	}

	public static void DrawRect(Rect r, Color c)
	{
		Color old = GUI.color;
		GUI.color = c;
		GUI.DrawTexture(r, _singleColorTexture);
		GUI.color = old;
	}

	public static void DrawTexture(Rect r, Texture t)
	{
		GUI.DrawTexture(r, t);
	}

	public static void DrawTexture(Rect r, Texture t, ScaleMode mode)
	{
		GUI.DrawTexture(r, t, mode);
	}

	public static void DrawTexture(Rect r, Texture t, ScaleMode mode, bool alphaBlend)
	{
		GUI.DrawTexture(r, t, mode, alphaBlend);
	}

	public static void Label(Rect r, string text)
	{
		GUI.Label(r, text);
	}

	public static void Label(Rect r, string text, GUIStyle style)
	{
		GUI.Label(r, text, style);
	}

	public static void Label(Rect r, GUIContent content, GUIStyle style)
	{
		GUI.Label(r, content, style);
	}

	public static bool Button(Rect r, GUIContent content, GUIStyle style)
	{
		return GUI.Button(r, content, style);
	}

	/// <summary>
	/// Draws text in the colour into an area that is already scaled: the font is scaled by scale from the area's
	/// corner and the text turned by rotation degrees around the area's centre.
	/// </summary>
	public static void DrawText(string text, Rect area, float rotation, Vector2 scale, Color color, GUIStyle style)
	{
		Matrix4x4 old = matrix;
		RotateAroundPivot(rotation, area.center);
		ScaleAroundPivot(scale, new Vector2(area.x, area.y));
		style.normal.textColor = color;
		GUI.Label(new Rect(area.x, area.y, area.width / scale.x, area.height / scale.y), text, style);
		matrix = old;
	}

	public static void DrawText(string text, Rect area, Vector2 scale, Color color, GUIStyle style)
	{
		DrawText(text, area, 0.0f, scale, color, style);
	}

	/// <summary>
	/// Turns what is drawn next by angle degrees around a point of the layout.
	/// </summary>
	public static void RotateAroundPivot(float angle, Vector2 pivot)
	{
		Vector3 p = pivot;
		matrix = Matrix4x4.TRS(p, Quaternion.Euler(0.0f, 0.0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * matrix;
	}

	/// <summary>
	/// Scales what is drawn next around a point of the layout.
	/// </summary>
	public static void ScaleAroundPivot(Vector2 scale, Vector2 pivot)
	{
		Vector3 p = pivot;
		matrix = Matrix4x4.TRS(p, Quaternion.identity, new Vector3(scale.x, scale.y, 1.0f)) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * matrix;
	}

	/// <summary>
	/// Where a world point is seen by the main camera, in layout coordinates (y down); z is its distance from the
	/// camera.
	/// </summary>
	public static Vector3 WorldToScreenPoint(Vector3 world)
	{
		// A level's game camera keeps its Camera switched off (it renders it itself), so Camera.main does not find it.
		CameraBase game = MM.Get._cameraManager.GetMainCamera();
		Vector3 p = (game != null ? game.camera : Camera.main).WorldToScreenPoint(world);
		return new Vector3((p.x - _offset.x) / _scale, (Screen.height - p.y - _offset.y) / _scale, p.z);
	}

	private static Rect Inset(float x, float y)
	{
		return new Rect(TargetResolution.x * x, TargetResolution.y * y, TargetResolution.x * (1.0f - 2.0f * x), TargetResolution.y * (1.0f - 2.0f * y));
	}

	private static Texture2D CreateSingleColorTexture()
	{
		Texture2D texture = new Texture2D(1, 1);
		texture.SetPixel(0, 0, Color.white);
		texture.Apply();
		return texture;
	}
}
