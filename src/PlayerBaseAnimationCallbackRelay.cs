/*
 * Relays animation events from a model two levels below the player object to its PlayerBase. It
 * plays step and crawl sounds and snaps the player's facing during lever animations. Start must
 * run before any event arrives, because each handler reads the found player.
 */
using UnityEngine;

public class PlayerBaseAnimationCallbackRelay : MonoBehaviour
{
	PlayerBase _player;
	float _timestamp;

	void Start()
	{
		_timestamp = float.NegativeInfinity;
		_player = transform.parent.parent.GetComponent<PlayerBase>();
	}

	public void StepCallBack()
	{
		if(_player.IsOnGround() || _player.IsControlledByScript())
		{
			// Steps closer than 1/6 second apart are dropped, so at most six step sounds play per
			// second. The negative-infinity start lets the first step always pass.
			if(PidTimer._time - _timestamp > 1.0f / 6.0f)
			{
				_timestamp = PidTimer._time;
				AudioObject audioObject = _player._sound.Play(PlayerSound.Action.STEP, false, false);
				if(_player.IsCarrying()) //feels better
				{
					audioObject._source.pitch = audioObject._source.pitch * 0.8f;
				}
			}
		}
	}
	
	/* the following three functions are called using animation events */
	public void LeverFaceRight()
	{
		_player.TurnToDirection(1.0f);
		// Copying the target rotation straight onto the transform and sampling the animation shows
		// the new facing right away.
		_player.transform.rotation = _player._targetRot;
		_player._animation.Sample();
	}
	
	public void LeverFaceLeft()
	{
		_player.TurnToDirection(-1.0f);
		_player.transform.rotation = _player._targetRot;
		_player._animation.Stop();
		_player._animation.Play("temp_idle");
		_player._animation.Sample();
	}
	
	public void CrawlCallback()
	{
		if(_player.IsOnGround())
		{
			_player._sound.Play(PlayerSound.Action.CRAWL, false, false);
		}
	}
}
