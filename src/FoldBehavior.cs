/*
 * Scales an object along chosen axes between a folded size and its start scale. _t is the current
 * progress and _a the target; Update moves _t toward _a at rates set by the fold times, and SetT
 * applies a smoothstepped scale. Fold and FoldOut only change the target. ForceFold and
 * ForceFoldOut also reset _t to the opposite end, so the full motion plays.
 */
using UnityEngine;

public class FoldBehavior : MonoBehaviour {
	
	private const float MIN_SIZE = 0.01f; // cannot be 0 or various math problems could occur
	private const float SCALE_FACTOR = 0.99f;

	public float _foldInSeconds = 1f;
	public float _foldOutInSeconds = 1f;
	public bool _startFolded = false;
	public bool _scaleX = true, _scaleY, _scaleZ;
	
	private float _t; // 1 - fully expanded, 0 - fully folded
	private float _a; // Action 1 - Trying to fold out, 0 - Trying to fold in
	
	private Vector3 _startScale;
	
	void Awake () {
		_startScale = transform.localScale;
		Reset();
	}
	
	
	public void Reset() {
		// Reset sets folded axes to exactly 0, while SetT never goes below MIN_SIZE.
		_t = _a = _startFolded ? 0f : 1f;
	
		if(_startFolded) {
			Vector3 scale = _startScale;
			
			if(_scaleX) {
				scale.x = 0f;
			}
			if(_scaleY) {
				scale.y = 0f;
			}
			if(_scaleZ) {
				scale.z = 0f;
			}
			
			transform.localScale = scale;
		} else {
			transform.localScale = _startScale;
		}
	}
	
	void Update () {
		if(IsFolding()) {
			float dt = PidTimer._deltaTime;
			
			// The target is clamped into this frame's window, so _t can fall by dt/_foldInSeconds
			// or rise by dt/_foldOutInSeconds. Example: with _t = 1, _a = 0, dt = 0.1 and a 1 s
			// fold, _t becomes 0.9.
			SetT(Mathf.Clamp(_a, _t - dt*1f/_foldInSeconds, _t + dt*1f/_foldOutInSeconds));
		}
	}
	
	public void Fold() {
		_a = 0f;
	}
	
	public void ForceFold() {
		_a = 0f;
		_t = 1f;
	}
	
	public void FoldOut() {
		_a = 1f;
	}
	
	public void ForceFoldOut() {
		_a = 1f;
		_t = 0f;
	}
	
	public void SetT(float t) {
		_t = t;
		float st = Mathf.SmoothStep(0f, 1f, _t);
		
		Vector3 scale = transform.localScale;
		
		if(_scaleX) {
			// At full expansion, a start scale of 1 gives 0.99 + 0.01 = 1; fully folded gives
			// 0.01.
			scale.x = _startScale.x * SCALE_FACTOR * st + MIN_SIZE;
		} 
		
		if(_scaleY) {
			scale.y = _startScale.y * SCALE_FACTOR * st + MIN_SIZE;
		}
		
		if(_scaleZ) {
			scale.z = _startScale.z * SCALE_FACTOR * st + MIN_SIZE;
		}
		
		transform.localScale = scale;
	}
	
	public float GetT() {
		return _t;
	}
	
	public bool IsFolding() {
		// Clamp lands exactly on _a, so folding stops once the target is reached.
		return Mathf.Abs(_t - _a) > float.Epsilon;
	}
}
