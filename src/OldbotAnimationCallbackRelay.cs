/*
 * Forwards animation-event callbacks from a child object to the Oldbot component two levels up, so
 * Start must run before any callback; step sounds are throttled to one per sixth of a second.
 */
using UnityEngine;

public class OldbotAnimationCallbackRelay : MonoBehaviour
{
    private Oldbot _oldbot;
    private float _timestamp;

    public void Start()
    {
        _oldbot = transform.parent.parent.gameObject.GetComponent<Oldbot>();
        // Negative infinity lets the first step sound always pass the throttle.
        _timestamp = float.NegativeInfinity;
    }

    public void WalkTurnEndCallback()
    {
        _oldbot.WalkTurnEndCallback();
    }

    public void StandTurnEndCallback()
    {
        _oldbot.StandTurnEndCallback();
    }

    public void PlayTurnSound()
    {
        _oldbot.PlayTurnSound();
    }

    public void PlayBendSound()
    {
        _oldbot.PlayBendSound();
    }

    public void PlayStretchSound()
    {
        _oldbot.PlayStretchSound();
    }

    public void PlayStepSound()
    {
	    if (PidTimer._time - _timestamp > 1f / 6f) {
	        _timestamp = PidTimer._time;
			_oldbot.PlayStepSound();
	    }
    }
}
