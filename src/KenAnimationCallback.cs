/*
 * Relays step calls to Ken and, on the eye pull-out call, emits a burst of
 * _particleSparksEmitCount sparks.
 */
using UnityEngine;

public class KenAnimationCallback : MonoBehaviour, IInstanceReferencee {

	public GameObject _particleSparks;
	public Ken _ken;

	public int _particleSparksEmitCount = 10;

	public void StepCallback() {
		_ken.OnStep();
	}

	public void PullOutEyesCallback() {

		_particleSparks.GetComponent<ParticleSystem>().Emit(_particleSparksEmitCount);
	}

	public void ResolveReferences(){
		_particleSparks = ActivationControl.ResolveReference(_particleSparks);
	}
}
