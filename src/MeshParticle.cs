/*
 * Holds one debris piece: its instance, the prefab it came from for pooling, its Rigidbody if it
 * has one, and its lifetime in seconds.
 */
using UnityEngine;

public class MeshParticle
{
	public GameObject _prefab;

	public GameObject _gameObject;

	public Rigidbody _rigidBody;

	public float _timeToLive;

	public MeshParticle(GameObject gameObject, float timeToLive)
	{
		_gameObject = gameObject;
		_rigidBody = gameObject.GetComponent<Rigidbody>();
		_timeToLive = timeToLive;
	}
}
