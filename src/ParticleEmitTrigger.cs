/*
 * Emits one particle burst on the first Update after spawning or after Reset, which the prefab
 * pool calls to re-arm it and clear old particles before reuse.
 */
using UnityEngine;

public class ParticleEmitTrigger : MonoBehaviour, IPrefabPoolObject {
	private bool _used;

	void Start () {
	
	}
	
	void Update () {
		if(_used == false) {
			_used = true;

			ParticleEmitter e = GetComponent<ParticleEmitter>();
			if(e != null) {
				e.Emit();
			}
		}
	}

	public void SetPrefab(GameObject prefab) {
	}

	public void Reset() {
		_used = false;
		ParticleEmitter e = GetComponent<ParticleEmitter>();
		if(e != null) {
			e.ClearParticles();
		}
	}
}
