using UnityEngine;

/// <summary>
/// Gives entities shared position and rotation pairs plus empty virtual hooks to override.
/// </summary>
public class PidBehaviour : MonoBehaviour {
	[HideInInspector]
	public Vector3 _position;
	[HideInInspector]
	public Vector3 _newPosition;
	[HideInInspector]
	public Quaternion _rotation;
	[HideInInspector]
	public Quaternion _newRotation;

	public virtual void Start () {
	}

	public virtual void Update () {
	}

	public virtual void LateUpdate() {
	}

	public virtual void OnDestroy() {
	}

	public virtual void OnPauseGame() {
	}
	public virtual void OnUnpauseGame() {
	}

	/// <summary>
	/// Advances animations by hand while the game is paused so they keep playing.
	/// GetComponentsInChildren also returns this object's own Animation, so it is skipped in the
	/// second loop to avoid advancing it twice.
	/// </summary>
	public void UpdateAnimationsPaused() {
		if(MM.Get._gameManager.IsPaused() == false) {
			return;
		}

		Animation a = GetComponent<Animation>();
		if(a) {
			foreach(AnimationState s in a) {
				s.time += PidTimer._pausedDeltaTime;
			}
		}
		Animation[] ass = GetComponentsInChildren<Animation>();
		if(ass != null) {
			foreach(Animation anim in ass) {
				if(anim == a) { continue; }
				foreach(AnimationState s in anim) {
					s.time += PidTimer._pausedDeltaTime;
				}
			}
		}
	}
}
