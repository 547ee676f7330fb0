/*
 * Spawns pooled debris from a list of meshes and pushes each piece out within a cone around this
 * object's up axis. A piece is shrunk away and returned to the pool once it sleeps or outlives its
 * random lifetime. Emit starts a burst, and Update calls it when _emitOnStart is set. When a used
 * explosion has no pieces left and _autoDestruct is set, it returns itself to the pool if it knows
 * its prefab, or else destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshExplosionScript : MonoBehaviour, IPrefabPoolObject
{
	public int _debrieToGenerateMin = 5;

	public int _debrieToGenerateMax = 5;

	public float _minForce = 1000f;

	public float _maxForce = 1000f;

	public bool _randomTorque = true;

	public Transform _overrideRotation;

	public float _angle = 180f;

	public float _timeToLiveMin = 10f;

	public float _timeToLiveMax = 10f;

	public float _dieFadeTime = 10.15f;

	public List<GameObject> _meshes = new List<GameObject>();

	public bool _emitOnStart = true;

	public bool _autoDestruct = true;

	public bool _randomMeshes;

	public Vector3 _torque;

	private bool _used;

	private float _aliveTime;

	private GameObject _prefab;

	private List<MeshParticle> _particles = new List<MeshParticle>();

	public void SetPrefab(GameObject prefab)
	{
		_prefab = prefab;
	}

	/// <summary>
	/// Clearing the used flag lets a reused pooled instance fire again when _emitOnStart is set.
	/// </summary>
	public void Reset()
	{
		_aliveTime = 0f;
		_used = false;
	}

	public void Emit()
	{
		_aliveTime = 0f;
		_used = true;
		int index = 0;
		int debrisCount = Random.Range(_debrieToGenerateMin, _debrieToGenerateMax);
		for (int i = 0; i < debrisCount; i++)
		{
			if (_randomMeshes)
			{
				// Without random meshes, pieces cycle through the list in order: three meshes and
				// five pieces give indices 0, 1, 2, 0, 1.
				index = Random.Range(0, _meshes.Count);
			}
			else
			{
				index = i % _meshes.Count;
			}
			GameObject instance = MM.Get._prefabPoolManager.GetInstance(_meshes[index]);
			instance.transform.position = base.transform.position;
			instance.transform.localScale = _meshes[index].transform.localScale;
			instance.transform.parent = base.transform;
			Vector3 position = instance.transform.position;
			position.z += Random.Range(-1f, 1f);
			instance.transform.position = position;
			// Random turn about z of up to half of _angle either way, so 180 spreads pieces from
			// -90 to 90 degrees; the same turn aims the push below.
			Quaternion rotation = Quaternion.AngleAxis(Random.Range(-1f, 1f) * _angle / 2f, Vector3.forward);
			if (_overrideRotation != null)
			{
				instance.transform.rotation = _overrideRotation.rotation;
			}
			instance.transform.rotation = base.transform.rotation * rotation;
			MeshParticle meshParticle = new MeshParticle(instance, Random.Range(_timeToLiveMin, _timeToLiveMax));
			// The source prefab is kept so the piece can be handed back to the pool under it.
			meshParticle._prefab = _meshes[index];
			if ((bool)meshParticle._rigidBody)
			{
				meshParticle._rigidBody.AddForce(rotation * base.transform.up * Random.Range(_minForce, _maxForce));
				Vector3 torque = _torque;
				if (_randomTorque)
				{
					torque = new Vector3(Random.Range(0f - _torque.x, _torque.x), Random.Range(0f - _torque.y, _torque.y), Random.Range(0f - _torque.z, _torque.z));
				}
				meshParticle._rigidBody.AddTorque(torque, ForceMode.VelocityChange);
				// These thresholds let pieces come to rest, and Update treats a sleeping body as
				// finished.
				meshParticle._rigidBody.sleepVelocity = 1f;
				meshParticle._rigidBody.sleepAngularVelocity = 10f;
				meshParticle._rigidBody.maxAngularVelocity = float.PositiveInfinity;
				meshParticle._rigidBody.isKinematic = false;
			}
			else if (meshParticle._gameObject.GetComponent<FakeParticlePhysics>() != null)
			{
				// Pieces without a Rigidbody but with FakeParticlePhysics get speeds scaled by
				// 0.05, and their linear speed is divided by their mass.
				FakeParticlePhysics component = meshParticle._gameObject.GetComponent<FakeParticlePhysics>();
				component._rotationSpeed = 0.05f * new Vector3(Random.Range(0f - _torque.x, _torque.x), Random.Range(0f - _torque.y, _torque.y), Random.Range(0f - _torque.z, _torque.z));
				component._speed = rotation * (0.05f * base.transform.up) * Random.Range(_minForce, _maxForce) / component._mass;
			}
			_particles.Add(meshParticle);
		}
	}

	private void UpdateRemove(int index)
	{
		Vector3 scale = _particles[index]._gameObject.transform.localScale;
		float shrinkRate = 0f;
		if (_dieFadeTime != 0f)
		{
			shrinkRate = 1f / _dieFadeTime;
		}
		// Every axis shrinks by 1/_dieFadeTime per second and is clamped at zero; a _dieFadeTime
		// of 0 leaves the scale unchanged, so such a piece is removed only if its scale is already
		// zero.
		scale = Vector3.Max(scale - new Vector3(1f, 1f, 1f) * shrinkRate * PidTimer._deltaTime, Vector3.zero);
		if (scale.sqrMagnitude == 0f)
		{
			// Only when all three axes reach zero is the piece returned to the pool and dropped
			// from the list.
			MM.Get._prefabPoolManager.ReturnInstance(_particles[index]._gameObject, _particles[index]._prefab);
			_particles.RemoveAt(index);
		}
		else
		{
			_particles[index]._gameObject.transform.localScale = scale;
		}
	}

	private void Update()
	{
		if (MM.Get._gameManager.IsPaused())
		{
			return;
		}
		if (_emitOnStart && !_used)
		{
			Emit();
		}
		_aliveTime += PidTimer._deltaTime;
		// Walking backwards lets UpdateRemove delete entries without skipping the next one.
		for (int num = _particles.Count - 1; 0 <= num; num--)
		{
			Rigidbody rigidBody = _particles[num]._rigidBody;
			if ((bool)rigidBody && rigidBody.IsSleeping())
			{
				UpdateRemove(num);
			}
			else if (_particles[num]._timeToLive < _aliveTime)
			{
				UpdateRemove(num);
			}
		}
		// Self-removal waits until a burst has happened and every piece is gone.
		if (!_used || !_autoDestruct || _particles.Count != 0)
		{
			return;
		}
		if (_prefab != null)
		{
			MM.Get._prefabPoolManager.ReturnInstance(base.gameObject, _prefab);
			return;
		}
		if (!EditorInterface.Get._builtRelease)
		{
			Debug.LogWarning("Performance warning: MeshExplosionScript not pooled: " + base.gameObject, base.gameObject);
		}
		Object.Destroy(base.gameObject);
	}
}
