using UnityEngine;

/// <summary>
/// The floor of the Gourmand's arena that gives way: Release lets it go, once. Its colliders go at
/// once, and it falls out of sight and is switched off.
/// </summary>
public class GourmandFloor : MonoBehaviour
{
	public float _gravity = 20.0f;
	public float _fallTime = 2.0f;
	public AudioClip _releaseSound;

	private bool _released;
	private float _speed;
	private float _timer;

	/// <summary>
	/// Later calls find the floor already gone and do nothing.
	/// </summary>
	public void Release()
	{
		if (_released)
		{
			return;
		}
		_released = true;

		foreach (Collider c in GetComponentsInChildren<Collider>())
		{
			c.enabled = false;
		}

		if (_releaseSound)
		{
			MM.Get._audioManager.PlaySound(_releaseSound, false, transform.position);
		}
	}

	void Update()
	{
		if (PidTimer._isPaused || !_released)
		{
			return;
		}

		float dt = PidTimer._deltaTime;
		_speed += _gravity * dt;
		transform.position += Vector3.down * _speed * dt;

		_timer += dt;
		if (_timer >= _fallTime)
		{
			gameObject.SetActiveRecursively(false);
		}
	}
}
