/*
 * Advances the particle emitter by _preCookTime seconds at start, in chunks of at most one second.
 */
using UnityEngine;

public class ParticlePreCook : MonoBehaviour {

	public float _preCookTime = 1f;

	void Start () {
		while(_preCookTime > 0f) {
			particleEmitter.Simulate(Mathf.Min(1f,_preCookTime));
			_preCookTime-=Mathf.Min(1f,_preCookTime);
		}
	}
}
