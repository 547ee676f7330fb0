/*
 * Drives a legacy particle emitter by hand. It keeps its own particle list and applies the
 * animator's force, damping, size growth and rotation on each unpaused frame. Each particle's
 * energy is fixed at spawn and written back every frame, so its tile in the renderer's UV grid
 * stays the same. A separate per-particle timer fades the particle out and then removes it. Kill
 * stops emission and sets the animator to auto-destruct.
 */
using UnityEngine;
using System.Collections.Generic;

public class LetterParticleSystem : PidBehaviour
{
	private struct LetterParticle
	{
		public float _startTimer;
		public float _timer;
		public float _energy;
	}
	
	public float _fading = 0.25f;
	public float _startRotation = 0;
	public bool _emit = true;

	/// <summary>
	/// The two lists stay index-aligned: entry i of one belongs with entry i of the other.
	/// </summary>
	private List<Particle> _particles;
	private List<LetterParticle> _letterParticles;
	
	private float _timer = 0;
	private ParticleEmitter _emitter;
	private ParticleAnimator _animator;

	private int _letters;
	
	public override void Start()
	{
		_particles = new List<Particle>();
		_letterParticles = new List<LetterParticle>();
		
		_emitter = particleEmitter;
		_animator = GetComponent<ParticleAnimator>();
		
		_letters = GetComponent<ParticleRenderer>().uvAnimationXTile * GetComponent<ParticleRenderer>().uvAnimationYTile;
	}

	public void Kill()
	{
		_animator.autodestruct = true;
		_emit = false;
	}

	public override void LateUpdate()
	{
		if (PidTimer._isPaused)
			return;
		
		float deltatime = PidTimer._deltaTime;
		
		for(int i = 0; i < _particles.Count; ++i)
		{
			LetterParticle lp = _letterParticles[i];
			
			lp._timer = Mathf.Max(lp._timer - deltatime, 0);
			
			_letterParticles[i] = lp;
			
			Particle p = _particles[i];
			
			p.energy = lp._energy;
			p.position += (p.velocity + _animator.force) * deltatime;
			
			// Alpha stays full until the timer drops below _fading of its start, then falls to
			// zero; a 4-second life with 0.25 starts fading with 1 second left.
			p.color = Color.Lerp(new Color(1, 1, 1, 0), Color.white, lp._timer / (lp._startTimer * _fading));
			p.size += _animator.sizeGrow * deltatime;
			p.velocity -= p.velocity.normalized * Mathf.Min(deltatime, p.velocity.magnitude) * _animator.damping;
			
			p.rotation += p.angularVelocity * deltatime;
			
			_particles[i] = p;

			if (lp._timer == 0)
			{
				_particles.RemoveAt(i);
				_letterParticles.RemoveAt(i);
				// Step back so the element shifted into slot i is not skipped.
				i--;
			}
		}
		
		_emitter.particles = _particles.ToArray();
		
		if (!_emit) return;
			
		_timer -= deltatime;

		if (_timer <= 0)
		{
			LetterParticle lp = new LetterParticle();
			
			
			Particle p = new Particle();
			
			// With 16 tiles, Random.Range(1, 16) gives 1 to 15, so energy is k·10/16 − 0.3125, the
			// middle of tile k's slice of the 10-unit start energy.
			p.energy = Random.Range(1, _letters) / (float)_letters * 10 - 10f / _letters * 0.5f;
			p.position = transform.position;
			p.startEnergy = 10;
			p.size = Random.Range(_emitter.minSize, _emitter.maxSize);
			p.velocity = _emitter.localVelocity + new Vector3(Random.Range(-_emitter.rndVelocity.x, _emitter.rndVelocity.x),
			                                                  Random.Range(-_emitter.rndVelocity.y, _emitter.rndVelocity.y),
			                                                  Random.Range(-_emitter.rndVelocity.z, _emitter.rndVelocity.z));
			// Rotates the velocity into world space, keeping its speed.
			p.velocity = transform.TransformDirection(p.velocity);
			
			p.velocity += _emitter.worldVelocity;
			p.rotation = _startRotation;
			
			p.angularVelocity = _emitter.angularVelocity + Random.Range(-_emitter.rndAngularVelocity, _emitter.rndAngularVelocity);
			
			// The next spawn waits one over a random rate, so 4 per second waits 0.25 seconds.
			_timer = 1 / Random.Range(_emitter.minEmission, _emitter.maxEmission);
			
			lp._energy = p.energy;
			lp._timer = lp._startTimer = Random.Range(_emitter.minEnergy, _emitter.maxEnergy);
			
			
			_particles.Add(p);
			_letterParticles.Add(lp);
		}
	}
}
