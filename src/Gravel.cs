/*
 * A one-shot burst of gravel particles. Init emits the burst and adds the instance to a static
 * queue shared by all instances. Whenever the queue exceeds the cap, the oldest instance is told
 * to die; it then drains particle energy in FixedUpdate and is destroyed when its particles are
 * gone or after 2 s. The queue empties when a level is left. The first particle collision plays
 * one sound, picked by the burst's age.
 */
using UnityEngine;
using System.Collections;

public class Gravel : PidBehaviour {
	private const float DespawnTimeMax = 2.0f;
	private const float DespawnTimeMin = 0.5f;
	private const float RandomDecayTime = 0.1f;

	public AudioClip _shortSound;
	public AudioClip _longSound;
	
	private static bool _staticInitPrepared;
	private static System.Collections.Generic.Queue<Gravel> _globalGravel = null;
	
	private Particle[] _initialParticles;
	private float[] _despawnOffsets;

	private float _killTime = float.NaN;
	private float _timer;
	public bool _playedSound;
	
	private int GlobalGravelCap { 
		get {
			// This is a hack
			if(MM.Get._levelManager.GetCurrentLevel() == "Level_6_1_Mountains_a") {
				return 4;
			}
			
			return 1;
		}
	}
	
	private static void StaticInit() {
		// The guard makes the queue creation and the level-leaving subscription happen only once.
		if(_staticInitPrepared) {
			return;
		}
		
		_staticInitPrepared = true;
		_globalGravel = new System.Collections.Generic.Queue<Gravel>();

		MM.Get.OnLevelLeaving += OnLevelLeaving;
	}

	private static void OnLevelLeaving(string level) {
		_globalGravel.Clear();
	}
	
	public void Init(bool down, Vector3 inherit) {
		StaticInit();

		particleEmitter.worldVelocity += inherit;

		if(down) {
			transform.forward = Vector3.down;
		}

		particleEmitter.Emit();
		
		_globalGravel.Enqueue(this);
	}
	
	public override void Update() {
		if(PidTimer._isPaused) return;

		_timer += PidTimer._deltaTime;
		
		// Any instance's Update checks the shared queue and removes at most one entry per frame;
		// with a cap of 1, a second burst makes the first one die.
		if(_globalGravel.Count > GlobalGravelCap) {
			Gravel g = _globalGravel.Dequeue();
			
			// Destroyed Unity objects compare equal to null, so they are skipped.
			if(g != null) {
				g.KillGravel();
			}
		}
	}
	
	public void FixedUpdate() {
		if(!float.IsNaN(_killTime)) {
			var afterPhysics = particleEmitter.particles;
			for (int i=0; i < afterPhysics.Length; i++) {
				// Each fixed step removes a random 0.5 to 2 steps' worth of maxEnergy. Example:
				// with a step of 0.02 and maxEnergy 1, that is 0.01 to 0.04, so particles fade out
				// staggered.
				float dt = Random.Range(Time.fixedDeltaTime / 2.0f, Time.fixedDeltaTime / DespawnTimeMin) * particleEmitter.maxEnergy;
				afterPhysics[i].energy -= dt;
			}
			
			particleEmitter.particles = afterPhysics;
			
			// The object is destroyed at the deadline or once no particles remain.
			if(PidTimer._time > _killTime || particleEmitter.particles.Length == 0) {
				Destroy(gameObject);
			}
		}
	}
	
	public void KillGravel() {
		_killTime = PidTimer._time + DespawnTimeMax;
	}
	
	private void OnParticleCollision(GameObject other) {
		if(!_playedSound) {
			// Bursts older than 1 s play the long sound. The sound sits 3 units forward and 2.5
			// units lower per second of age.
			MM.Get._audioManager.PlaySound(_timer > 1 ? _longSound : _shortSound, false, transform.position + transform.forward * 3 - Vector3.up * _timer * 2.5f);
			_playedSound = true;
		}
	}
}
