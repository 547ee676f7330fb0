/*
 * Stops music when an accepted event arrives: the listed objects are destroyed the first time,
 * then the Music audio category is turned off over _fadeTime. ResolveReferences maps each listed
 * object through ActivationControl.ResolveReference.
 */
using UnityEngine;

public class TurnOffMusicTrigger : MonoBehaviour, IInstanceReferencee {
    public GameObject[] _destroyMe;
    public float _fadeTime;

    public bool _listenToActivate = true;
    public bool _listenToDeactivate = true;
    public bool _listenToToggle = true;

    public void ResolveReferences() {
        for (int i = _destroyMe.Length - 1; i >= 0; i--){
            _destroyMe[i] = ActivationControl.ResolveReference(_destroyMe[i]);
        }
    }

    public void OnActivateEvent(EventAction ea){
        bool shouldActivate = false;
        // Any of the three event types can cause it, each gated by its own flag; other types do
        // nothing.
        if (ea.eventType == EventAction.EventActionType.Activate && _listenToActivate) shouldActivate = true;
        if (ea.eventType == EventAction.EventActionType.Deactivate && _listenToDeactivate) shouldActivate = true;
        if (ea.eventType == EventAction.EventActionType.Toggle && _listenToToggle) shouldActivate = true;

        if (shouldActivate) {
            //do the activate
            if (_destroyMe != null) {
                for(int i = _destroyMe.Length - 1; i >= 0; i--) {
                    Destroy(_destroyMe[i]);
                }
                // Nulling the array means later accepted events only turn the music off again.
                _destroyMe = null;
            }
            MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, _fadeTime);
        }
    }
}
