using UnityEngine;

/// <summary>
/// Plays a clip of an Animation at a speed (1 unless given) when the step starts and finishes when the clip has
/// stopped playing. With pausedTime the clip plays on while the game is paused, stepped by the paused clock (as
/// PidBehaviour.UpdateAnimationsPaused steps animations).
/// </summary>
public class PlayAnimationEvent : ScriptEvent
{
	private Animation _animation;
	private string _clip;
	private float _speed;
	private bool _pausedTime;
	private bool _started;

	public PlayAnimationEvent(Animation animation, string clip) : this(animation, clip, 1f, false)
	{
	}

	public PlayAnimationEvent(Animation animation, string clip, bool pausedTime) : this(animation, clip, 1f, pausedTime)
	{
	}

	public PlayAnimationEvent(Animation animation, string clip, float speed, bool pausedTime)
	{
		_animation = animation;
		_clip = clip;
		_speed = speed;
		_pausedTime = pausedTime;
	}

	public override bool Update()
	{
		if (!_started)
		{
			_started = true;
			_animation[_clip].speed = _speed;
			_animation.Play(_clip);
		}
		else if (_pausedTime && PidTimer._isPaused)
		{
			_animation[_clip].time += PidTimer._pausedDeltaTime * _speed;
		}
		return !_animation.IsPlaying(_clip);
	}
}
