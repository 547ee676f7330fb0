/// <summary>
/// Waits a number of seconds of game time, which stops while the game is paused; with pausedTime it counts the
/// paused clock, which keeps running. Its first frame counts, so a wait of zero finishes at once.
/// </summary>
public class WaitSecondsEvent : ScriptEvent
{
	/// <summary>Kept in double so that a wait ends on the frame its time is reached.</summary>
	private double _seconds;
	private bool _pausedTime;

	public WaitSecondsEvent(float seconds) : this(seconds, false)
	{
	}

	public WaitSecondsEvent(float seconds, bool pausedTime)
	{
		_seconds = seconds;
		_pausedTime = pausedTime;
	}

	public override bool Update()
	{
		_seconds -= _pausedTime ? PidTimer._pausedDeltaTime : PidTimer._deltaTime;
		return _seconds <= 0f;
	}
}
