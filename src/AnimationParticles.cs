/*
 * Toggles emission of a particle emitter on request, starting with emission off from Awake.
 */
using UnityEngine;

public class AnimationParticles : MonoBehaviour {

	public ParticleEmitter _particleEmitter;

	void Awake(){
		ParticlesOff();
	}


	public void ParticlesOn()
	{
		_particleEmitter.emit = true;
	}

	public void ParticlesOff()
	{
		_particleEmitter.emit = false;
	}
}
