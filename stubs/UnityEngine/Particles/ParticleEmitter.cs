// Part of a stand-in for the Unity engine: the legacy particles. Particles are real (emitted with an energy and a
// velocity, moved and aged each frame, removed when spent) and drawn by nothing; a world particle collider sends the
// particles' hits on the scene's colliders, and bounces nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Particle
	{
		public Vector3 position { get; set; }
		public Vector3 velocity { get; set; }
		public float energy { get; set; }
		public float startEnergy { get; set; }
		public float size { get; set; }
		public float rotation { get; set; }
		public float angularVelocity { get; set; }
		public Color color { get; set; }
	}

	/// <summary>
	/// While emit is on it emits minEmission..maxEmission particles a second at the object's position; each frame a
	/// particle's energy drops by deltaTime and it moves by its velocity, its ParticleAnimator's force, damping and
	/// size growth applied; with a WorldParticleCollider that sends its messages, a particle that enters a scene
	/// collider in its move sends OnParticleCollision(the collider's object) to the emitter's object.
	/// </summary>
	public class ParticleEmitter : Component
	{
		bool _enabled = true;
		List<Particle> _particles = new List<Particle>();
		float _toEmit;
		bool _emitted;
		/// <summary>The emitter's own random sequence (the engine's particles do not use Random).</summary>
		uint _seed = 12345;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		internal override bool Running { get { return _enabled && base.Running; } }

		public bool emit { get; set; } = true;
		public float minSize { get; set; } = 0.1f;
		public float maxSize { get; set; } = 0.1f;
		public float minEnergy { get; set; } = 3f;
		public float maxEnergy { get; set; } = 5f;
		public float minEmission { get; set; } = 50f;
		public float maxEmission { get; set; } = 100f;
		public Vector3 worldVelocity { get; set; }
		public Vector3 localVelocity { get; set; }
		public Vector3 rndVelocity { get; set; }
		public float angularVelocity { get; set; }
		public float rndAngularVelocity { get; set; }
		internal bool rndRotation { get; set; }

		public int particleCount { get { return _particles.Count; } }

		/// <summary>A copy of the live particles; set, it replaces them (those with no energy left are dropped).</summary>
		public Particle[] particles
		{
			get { return _particles.ToArray(); }
			set
			{
				_particles.Clear();
				foreach (Particle p in value) if (p.energy > 0f) _particles.Add(p);
			}
		}

		public void Emit() { Emit(Mathf.RoundToInt(Range(minEmission, maxEmission))); }

		public void Emit(int count)
		{
			for (int i = 0; i < count; ++i)
			{
				Particle p = new Particle();
				p.position = transform.position;
				p.velocity = worldVelocity + transform.TransformDirection(localVelocity) + Vector3.Scale(rndVelocity, new Vector3(Range(-0.5f, 0.5f), Range(-0.5f, 0.5f), Range(-0.5f, 0.5f)));
				p.energy = p.startEnergy = Range(minEnergy, maxEnergy);
				p.size = Range(minSize, maxSize);
				p.rotation = rndRotation ? Range(0f, 360f) : 0f;
				p.angularVelocity = angularVelocity + Range(-0.5f, 0.5f) * rndAngularVelocity;
				p.color = Color.white;
				_particles.Add(p);
				_emitted = true;
			}
		}

		public void ClearParticles() { _particles.Clear(); }

		/// <summary>Runs the emitter forward by a time, as a frame of that length does.</summary>
		public void Simulate(float deltaTime) { Step(deltaTime); }

		internal override void EngineFrame(float deltaTime) { Step(deltaTime); }

		void Step(float deltaTime)
		{
			ParticleAnimator animator = GetComponent<ParticleAnimator>();
			WorldParticleCollider collider = GetComponent<WorldParticleCollider>();
			List<GameObject> hits = collider != null && collider.sendCollisionMessage ? new List<GameObject>() : null;
			for (int i = _particles.Count - 1; i >= 0; --i)
			{
				Particle p = _particles[i];
				p.energy -= deltaTime;
				if (p.energy <= 0f)
				{
					_particles.RemoveAt(i);
					continue;
				}
				if (animator != null)
				{
					p.velocity = (p.velocity + animator.force * deltaTime) * Mathf.Pow(animator.damping, deltaTime);
					p.size *= 1f + animator.sizeGrow * deltaTime;
				}
				Vector3 from = p.position;
				p.position += p.velocity * deltaTime;
				p.rotation += p.angularVelocity * deltaTime;
				_particles[i] = p;
				RaycastHit hit;
				if (hits != null && Physics.Linecast(from, p.position, out hit, -1)) hits.Add(hit.collider.gameObject);
			}
			if (hits != null) foreach (GameObject o in hits) SendMessage("OnParticleCollision", o, SendMessageOptions.DontRequireReceiver);
			if (emit)
			{
				_toEmit += Range(minEmission, maxEmission) * deltaTime;
				int count = (int)_toEmit;
				_toEmit -= count;
				Emit(count);
			}
			if (animator != null && animator.autodestruct && _emitted && _particles.Count == 0) Object.Destroy(gameObject);
		}

		float Range(float min, float max)
		{
			_seed = _seed * 1664525u + 1013904223u;
			return min + (max - min) * ((_seed >> 8) / 16777216f);
		}
	}

	public sealed class ParticleAnimator : Component
	{
		public Vector3 force { get; set; }
		/// <summary>The share of its speed a particle keeps over a second (1: no damping).</summary>
		public float damping { get; set; } = 1f;
		public float sizeGrow { get; set; }
		/// <summary>Destroys the object once its emitter has emitted and no particle is left.</summary>
		public bool autodestruct { get; set; }
	}

	public sealed class WorldParticleCollider : Component
	{
		internal bool sendCollisionMessage { get; set; }
	}

	public sealed class ParticleRenderer : Renderer
	{
		public int uvAnimationXTile { get; set; } = 1;
		public int uvAnimationYTile { get; set; } = 1;
	}
}
