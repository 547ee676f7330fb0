/*
 * Forwards three turn-end callbacks from this object to the Slybot component on its grandparent.
 * It also plays a random Slybot step clip at the Slybot's position, but only after more than
 * 0.16666667 of PidTimer time has passed since the last one.
 */
using UnityEngine;

public class SlybotAnimationCallbackRelay : MonoBehaviour {

	private Slybot _slybot;
	private float _timestamp;

	// Use this for initialization
	public void Start () {
		
		_slybot = transform.parent.parent.gameObject.GetComponent<Slybot>();
		// Starting at negative infinity lets the first step sound always pass the time check.
		_timestamp = float.NegativeInfinity;
		
		}
	
	public void WalkTurnEndCallback () {

		_slybot.WalkTurnEndCallback();
	}


	public void StandTurnEndCallback ()
	{
		_slybot.StandTurnEndCallback();
	}


	public void SitTurnEndCallback ()
	{
		_slybot.SitTurnEndCallback();
	}


	public void PlayStepSound ()
	{
		if (PidTimer._time - _timestamp > 0.16666667f) 
		{
			_timestamp = PidTimer._time;
			MM.Get._audioManager.PlaySound(_slybot._audioSteps[Random.Range(0, _slybot._audioSteps.Length)], false, _slybot._aabb._position);
		}
	}
}
