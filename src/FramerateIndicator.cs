using UnityEngine;

/// <summary>
/// The frames per second, counted over half a second of real time, in the top left corner.
/// </summary>
public class FramerateIndicator : MonoBehaviour
{
	private const float Interval = 0.5f;

	private int _frames;
	private float _intervalStart;
	private float _fps;

	void Start()
	{
		_intervalStart = Time.realtimeSinceStartup;
	}

	void Update()
	{
		++_frames;
		float elapsed = Time.realtimeSinceStartup - _intervalStart;
		if (elapsed >= Interval)
		{
			_fps = _frames / elapsed;
			_frames = 0;
			_intervalStart = Time.realtimeSinceStartup;
		}
	}

	void OnGUI()
	{
		PidGUI.matrix = Matrix4x4.identity;
		PidGUI.Label(new Rect(10.0f, 10.0f, 200.0f, 30.0f), string.Format("{0:F1} fps", _fps));
	}
}
