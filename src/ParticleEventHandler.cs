/*
 * Switches scene objects, animations and audio on or off in response to Activate and Deactivate
 * events. SetActive does all of the switching: listed objects follow the state and inverse objects
 * take the opposite state. Animation clips play at speed 1 or freeze at 0. Activation starts music
 * and a sequence sound, which deactivation or destruction releases.
 */
using UnityEngine;

public class ParticleEventHandler : PidBehaviour, IInstanceReferencee {

	public AudioClip _music;
	public AudioClip _musicLoop;
	public AudioClip _soundSequence;

	public GameObject[] _objects;
	public GameObject[] _invertObjects;
	public Animation[] _animations;

	public bool _startActive = true;

	private AudioObject _sequenceObject = null;

	public override void Start() {
		if(_startActive == false) {
			SetActive(false);
		}
	}

	void SetActive(bool a) {
		foreach(GameObject go in _objects) {
			go.SetActiveRecursively(a);
		}
		foreach(GameObject go in _invertObjects) {
			go.SetActiveRecursively(!a);
		}
		foreach(Animation an in _animations) {
			// Skips animations that have no clip or no state for it.
			if(an && an.clip && an[an.clip.name]) {
				an[an.clip.name].speed = (float)(a ? 1 : 0);
			}
		}
		if(a == true) {
			MM.Get._audioManager.PlayMusic(_music,_musicLoop,0,false);
			_sequenceObject = MM.Get._audioManager.PlaySound(_soundSequence,false,transform);
		}else{
			AudioObject.Release(ref _sequenceObject);
		}
	}

	public override void OnDestroy() {
		base.OnDestroy();
		AudioObject.Release(ref _sequenceObject);
	}

	void OnActivateEvent(EventAction ea) {
		if(ea.eventType == EventAction.EventActionType.Activate) {
			SetActive(true);
		}else if(ea.eventType == EventAction.EventActionType.Deactivate) {
			SetActive(false);
		}
	}
	
	public void ResolveReferences() {
		_animations = ActivationControl.ResolveReferences<Animation>(_animations);
		_objects = ActivationControl.ResolveReferences(_objects);
		_invertObjects = ActivationControl.ResolveReferences(_invertObjects);
	}
}
