/*
 * Loops the guard's idle at three-quarter speed. After each five to eight seconds of idle, it
 * cross-fades to the drink animation, plays the slurp sound at the cup and queues idle again.
 * _waitTime holds off the next countdown until the drink animation has had time to play.
 */
using UnityEngine;

public class CaveTeaGuard : PidBehaviour 
{
	public AudioClip _audioSlurp;
	AudioObject _audioObjectSlurp = null;
	float _time;
	float _waitTime;

	public override void Start()
	{
		animation.Play ("guard_idle");
		_time = -1.0f;
		_waitTime = 0.0f;

		animation["guard_idle"].speed = 0.75f;
		animation["guard_idle"].wrapMode = WrapMode.Loop;
	}
	
	public override void Update () 
	{
		float dt = PidTimer._deltaTime;

		if(_waitTime <= 0.0f)
		{
			if(_time < 0.0f)
			{
				_time = Random.Range(5.0f, 8.0f);
			}	
			if(_time >= 0.0f)
			{
				_time -= dt;
				if(_time <0.0f)
				{
					animation.CrossFade("guard_drink", 0.25f);
					animation.CrossFadeQueued("guard_idle", 0.25f);
					_waitTime = animation["guard_drink"].length;

					_audioObjectSlurp = MM.Get._audioManager.PlaySound(_audioSlurp, false, transform.FindChild("Guard_Root/cup"));
				}
			}
		}
		else
		{
			_waitTime -= dt;
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		AudioObject.Release(ref _audioObjectSlurp);
	}
	
}
