/*
 * Slides a door open or shut each frame. A subclass's Logic sets _isOpen, then Update eases
 * _openFactor toward open or closed and plays a sound whenever the state changes. The factor then
 * moves the door and resizes its collision blocker. The blocker stays active until the door is
 * fully open, and beams are devoured once it is past half open.
 */
using UnityEngine;

public abstract class LivingroomDoor : MonoBehaviour
{
	public GameObject _doorObject;

	public GameObject _collisionObject;

	public CollisionBehavior _doorCollisionBehavior;

	public AudioClip _audioOpen;

	protected bool _isOpen;

	protected float _openFactor;

	private bool _wasOpen;

	private AudioObject _audioObjectOpen;

	/// <summary>
	/// Called at the start of every Update with the shared timer's time and step; subclasses decide
	/// _isOpen here.
	/// </summary>
	protected abstract void Logic(float t, float dt);

	protected virtual void Start()
	{
		_isOpen = (_wasOpen = false);
		_openFactor = 0f;
		_audioObjectOpen = null;
	}

	public void OnDestroy()
	{
		AudioObject.Release(ref _audioObjectOpen);
	}

	public void Update()
	{
		float time = PidTimer._time;
		float deltaTime = PidTimer._deltaTime;
		Logic(time, deltaTime);
		if (_isOpen)
		{
			// Opening advances at 4 per second and closing at 1.5, so a full open takes 0.25 s and
			// a full close about 0.67 s.
			_openFactor += deltaTime * 4f;
		}
		else
		{
			_openFactor -= deltaTime * 1.5f;
		}
		_openFactor = Mathf.Clamp01(_openFactor);
		// Comparing with last frame's state plays one sound per change, and a sound still playing
		// is stopped first so they don't overlap.
		if (_isOpen != _wasOpen)
		{
			if (_audioObjectOpen != null)
			{
				_audioObjectOpen._source.Stop();
			}
			_audioObjectOpen = MM.Get._audioManager.PlaySound(_audioOpen, false, base.transform.position);
			_audioObjectOpen._source.pitch = (_isOpen ? 1f : 0.9f);
		}
		_wasOpen = _isOpen;
		float t = Mathf.SmoothStep(0f, 1f, _openFactor);
		Vector3 localPosition = _doorObject.transform.localPosition;
		localPosition.z = Mathf.Lerp(0.16388f, 3f, t);
		_doorObject.transform.localPosition = localPosition;
		float y = Mathf.Lerp(3f, 0.15f, t);
		localPosition = _collisionObject.transform.localScale;
		localPosition.y = y;
		_collisionObject.transform.localScale = localPosition;
		localPosition = _collisionObject.transform.localPosition;
		localPosition.z = Mathf.Lerp(-2f, -0.7f, t);
		_collisionObject.transform.localPosition = localPosition;
		_doorCollisionBehavior._devourBeam = _openFactor > 0.5f;
		bool blocking = _openFactor < 1f;
		if (blocking != _collisionObject.active)
		{
			_collisionObject.active = blocking;
		}
	}
}
