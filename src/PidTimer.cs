using UnityEngine;

/// <summary>
/// The game clock. MM creates one, calls SetStartupValues once and LateUpdate every frame. The game time
/// (_time, _deltaTime) stops while the game is paused; the paused time (_pausedTime, _pausedDeltaTime) keeps running
/// for menus and the HUD.
/// </summary>
public class PidTimer
{
	public static float _time;
	public static float _deltaTime;
	public static float _pausedTime;
	public static float _pausedDeltaTime;
	public static bool _isPaused;

	private float _lastRealTime;

	public void SetStartupValues()
	{
		_lastRealTime = Time.realtimeSinceStartup;
		_time = 0.0f;
		_deltaTime = 0.0f;
		_pausedTime = 0.0f;
		_pausedDeltaTime = 0.0f;
		_isPaused = false;
	}

	/// <summary>
	/// The game delta follows Time.deltaTime, so a slowed Time.timeScale slows the game clock too.
	/// </summary>
	public void LateUpdate()
	{
		float now = Time.realtimeSinceStartup;
		_pausedDeltaTime = now - _lastRealTime;
		_lastRealTime = now;
		_pausedTime += _pausedDeltaTime;

		_isPaused = MM.Get.InGameState() && MM.Get._gameManager.IsPaused();
		_deltaTime = _isPaused ? 0.0f : Time.deltaTime;
		_time += _deltaTime;
	}

	/// <summary>
	/// Hours, minutes and seconds, e.g. 3725 seconds gives "1:02:05".
	/// </summary>
	public static string FormatTime(float seconds)
	{
		int total = Mathf.FloorToInt(Mathf.Max(seconds, 0.0f));
		return string.Format("{0}:{1:00}:{2:00}", total / 3600, (total / 60) % 60, total % 60);
	}
}
