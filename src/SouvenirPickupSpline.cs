/*
 * A souvenir that travels along a Catmull-Rom spline instead of bobbing, tumbling as it moves.
 * Reaching the end of the spline saves it as collected and removes it.
 */
using UnityEngine;

public class SouvenirPickupSpline : SouvenirPickup {
	public float _speed = 1;
	public float _splinePosition;
	CatmullRomSpline _spline;
	float _rotationSpeed;

	public override void Start() {
		base.Start();
		
		Transform splineTransform = transform.Find("_Spline");
		// Reparenting the _Spline child keeps the path fixed while this object moves.
		splineTransform.parent = transform.parent;
		_spline = splineTransform.GetComponent<Spline>()._Spline;
		
		// Rotation speed is 30 to 60 degrees per second with a random sign.
		_rotationSpeed = Random.Range (30.0f, 60.0f) * Mathf.Sign (Random.Range(-1.0f, 1.0f));
		SetSplinePosition();
	}
	
	void SetSplinePosition() {
		if(_splinePosition >= 1) {
			// Past the end, the souvenir is saved as taken so it does not return on reload; the
			// wrap below still places it for this frame.
			MM.Get._gameState.SetFlag(GetComponent<SaveObjectScript>().GetID(), true);
			Destroy (gameObject);
		}

		_splinePosition %= 1;
		Vector3 _pos, _normal;
		_spline.Evaluate(_splinePosition, out _pos, out _normal);
		transform.position = _pos;
		transform.Rotate (Vector3.right * PidTimer._deltaTime * _rotationSpeed);
	}
	
	public override void LateUpdate() {
		if(PidTimer._isPaused || _collected) {
			return;
		}

		float _deltaTime = PidTimer._deltaTime;
		// Speed is in spline length units per second. For example, speed 2 on a length of 10 adds
		// 0.2 per second, so one pass takes 5 seconds.
		_splinePosition += _speed / _spline._totalLength * _deltaTime;
		SetSplinePosition();
	}
}
