/*
 * Overrides the size of each legacy emitter particle every frame. Each particle grows from a
 * random start size to a random end size, following a curve over the share of its life already
 * spent.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ExtendedParticleSystem : PidBehaviour
{
	public float _minEndSize = 1;
	public float _maxEndSize = 1;
	
	public AnimationCurve _growCurve = AnimationCurve.Linear(0,0,1,1);
	
	private int _n = 0;
	private float[] _sizes;
	private float[] _endSizes;
	
	private void CreateArray()
	{
		// The arrays are built lazily on the first LateUpdate and sized by max emission. Particles
		// past that count reuse entries through the modulo below.
		_n = (int)particleEmitter.maxEmission;
		_sizes = new float[_n];
		_endSizes = new float[_n];
		
		for(int i = 0; i < _n; ++i)
		{
			_sizes[i] = Random.Range(particleEmitter.minSize, particleEmitter.maxSize);
			_endSizes[i] = Random.Range(_minEndSize, _maxEndSize);
		}
	}
	
	public override void LateUpdate()
	{
		if (_n == 0) CreateArray();
		
		if (PidTimer._isPaused) return;
		
		Particle[] particles = particleEmitter.particles;
		
		for(int i = 0; i < particles.Length; ++i)
		{
			// The curve input runs from 0 at birth to 1 as energy runs out.
			particles[i].size = Mathf.Lerp(_sizes[i % _n], _endSizes[i % _n], _growCurve.Evaluate(1 - particles[i].energy / particles[i].startEnergy));
		}
		
		particleEmitter.particles = particles;
	}
}
