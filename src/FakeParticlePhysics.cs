/*
 * Drops and spins its object with simple ballistic steps: each frame it adds 9.81 units/s² of
 * downward speed, then advances rotation and position by PidTimer's delta.
 */
using UnityEngine;

public class FakeParticlePhysics : MonoBehaviour {
	public float _mass = 1f;
	public Vector3 _speed = Vector3.zero;
	public Vector3 _rotationSpeed = Vector3.zero;
	
	void Start () {
	
	}
	
	void Update () {
		_speed += Vector3.down * 9.81f * PidTimer._deltaTime;
		transform.rotation *= Quaternion.Euler(PidTimer._deltaTime * _rotationSpeed);
		transform.position += _speed * PidTimer._deltaTime;
	}
}
