// Part of a stand-in for the Unity engine: the Shuriken particle system. Particles are real (emitted along the
// object's forward axis, moved and aged each frame, removed at the end of their lifetime) and drawn by nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Plays on awake; while it plays with emission on, it emits emissionRate particles a second.</summary>
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float rotation { get; set; }
			public float angularVelocity { get; set; }
			public float size { get; set; }
			public float lifetime { get; set; }
			public Color32 color { get; set; }
		}

		List<Particle> _particles = new List<Particle>();
		bool _playing;
		float _toEmit;

		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		internal bool playOnAwake { get; set; } = true;
		internal float startLifetime { get; set; } = 5f;
		internal float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;

		public bool isPlaying { get { return _playing; } }
		public int particleCount { get { return _particles.Count; } }

		public void Play() { _playing = true; }
		/// <summary>Stops emitting; the living particles run out their lifetime.</summary>
		public void Stop() { _playing = false; }
		public void Clear() { _particles.Clear(); }

		public void Emit(int count)
		{
			for (int i = 0; i < count; ++i)
			{
				Particle p = new Particle();
				p.position = transform.position;
				p.velocity = transform.forward * startSpeed;
				p.size = startSize;
				p.lifetime = startLifetime;
				p.color = new Color32(255, 255, 255, 255);
				_particles.Add(p);
			}
		}

		/// <summary>Copies the living particles into the array; returns how many it copied.</summary>
		public int GetParticles(Particle[] particles)
		{
			int count = Mathf.Min(particles.Length, _particles.Count);
			_particles.CopyTo(0, particles, 0, count);
			return count;
		}

		/// <summary>Replaces the particles with the first size of the array (those with no lifetime left are dropped).</summary>
		public void SetParticles(Particle[] particles, int size)
		{
			_particles.Clear();
			for (int i = 0; i < size && i < particles.Length; ++i)
				if (particles[i].lifetime > 0f) _particles.Add(particles[i]);
		}

		internal override void EngineEnabled()
		{
			if (playOnAwake) Play();
		}

		internal override void EngineFrame(float deltaTime)
		{
			for (int i = _particles.Count - 1; i >= 0; --i)
			{
				Particle p = _particles[i];
				p.lifetime -= deltaTime;
				if (p.lifetime <= 0f)
				{
					_particles.RemoveAt(i);
					continue;
				}
				p.position += p.velocity * deltaTime;
				p.rotation += p.angularVelocity * deltaTime;
				_particles[i] = p;
			}
			if (!_playing || !enableEmission) return;
			_toEmit += emissionRate * deltaTime;
			int count = (int)_toEmit;
			_toEmit -= count;
			Emit(count);
		}
	}
}
