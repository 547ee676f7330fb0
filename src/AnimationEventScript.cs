/*
 * Plays an open or close animation clip, with an optional positional sound, when an EventAction
 * arrives, and copies the on/off state into the game state flag keyed by the object's save ID so
 * it can be restored. Start reads that flag first and, if _sampleFirstFrame is set, poses the
 * object at the end or the start of the activate clip without leaving it playing. OnActivateEvent
 * then switches the state.
 */
using UnityEngine;

	public class AnimationEventScript : MonoBehaviour {
		
		//Activate / Deactivate Animation and Sound
		public AnimationClip _activateAnimation;
		public AnimationClip _deactivateAnimation;
		public AudioClip _soundActivate;
		public AudioClip _soundDeactivate;
		private bool _isActive;
		public bool _sampleFirstFrame = true;
		
		public string _flag = string.Empty;
		
		//initialization
		public void Start() {
			//reset status
			_isActive = false;
			//check for persistance
			if(GetComponent<SaveObjectScript>() != null) {
				//get current state
				_isActive =  MM.Get._gameState.GetFlag(GetComponent<SaveObjectScript>().GetID());
			}	
			if(_sampleFirstFrame) {
			 if (_isActive)
			 {
				animation.Play (_activateAnimation.name);
				// Jumping to normalizedTime 1 and sampling before Stop freezes the object in the
				// clip's final pose, so an object saved as active loads already in its activated
				// pose.
				animation[_activateAnimation.name].normalizedTime = 1.0f;
				animation.Sample();
				animation.Stop ();
			}
			else
			{
				animation.Play (_activateAnimation.name);
				animation.Sample ();
				animation.Stop ();
			}
		}
			
		}
		
		//eventAction
		public void OnActivateEvent(EventAction ea) {
			if ( !_isActive && _activateAnimation)
			{
				// An event type equal to the enum's default value also counts as an activation.
				if (ea.eventType == EventAction.EventActionType.Activate || ea.eventType == default(EventAction.EventActionType))
				{
					animation.Play (_activateAnimation.name);
					if(_soundActivate != null) {
						MM.Get._audioManager.PlaySound(_soundActivate, false, transform.position);
					}
					_isActive = true;
					//setting the flag for persistence
					if(GetComponent<SaveObjectScript>() != null) {
						MM.Get._gameState.SetFlag(GetComponent<SaveObjectScript>().GetID(), true);
					}	
				}
			}
			// Runs only while active and only for a Deactivate event, so a repeated Deactivate is
			// ignored once the object is off.
			if ( _isActive && _deactivateAnimation)
			{
				if (ea.eventType == EventAction.EventActionType.Deactivate)
				{
					animation.Play (_deactivateAnimation.name);
					if(_soundDeactivate != null) {
						MM.Get._audioManager.PlaySound(_soundDeactivate, false, transform.position);
					}
					_isActive = false;
					//setting the flag for persistence
					if(GetComponent<SaveObjectScript>() != null) {
						MM.Get._gameState.SetFlag(GetComponent<SaveObjectScript>().GetID(), false);
					}
				}
			}
		}	
	}
