/*
 * On an activation event, plays a one-shot scream, then either restarts the default animation when
 * _incorrect is set or plays the dialog idle.
 */
using UnityEngine;
using System.Collections;

public class MechanicIncorrect : MonoBehaviour {


	public bool		_incorrect = true;

	// Use this for initialization
	void Start () {
	
		animation["scream"].wrapMode = WrapMode.Once;

	}

	public void OnActivateEvent(EventAction ea)
	{
		TriggerScare();
		
	}

	public void TriggerScare()
	{
		StartCoroutine(Scream());
	}

	IEnumerator Scream()
	{
		animation.Play("scream");
		yield return new WaitForSeconds(animation["scream"].length);
		if(_incorrect)
		{
			animation.Play();
		}
		else
		{
			animation.Play("normal_idle_dialog");
		}
	}

}
