/*
 * Captures a key that comes near the slot, animates it into place and turns it, then sends its
 * event through TriggerEventConnections on this GameObject. After capture, Update runs in phases
 * timed by _time: about one second to seat the key, 0.8 seconds to turn it, then an optional
 * shrink that destroys the keyhole.
 */
using UnityEngine;

public class KeyHole : MonoBehaviour, IInstanceReferencee
{
	public EventAction.EventActionType _eventType = EventAction.EventActionType.Activate; // Default Activate, when player puts right key in the slot
	public float _snapRadius = 3.0f;
	public bool _fadeAwayAfterUnlock = false;
	public AudioClip _unlockSound;
	private KeyObject[] _keys;
	private GameObject _key;
	private float _time;
	private bool _triggered;
	private bool _keyInPlace;
	private float _keyRot;
	public Vector3 _keyOffset = new Vector3(0.55f,0,0);

	/// <summary>
	/// Update iterates this array, so it has to be filled before Update runs.
	/// </summary>
	public void ResolveReferences()
	{
		_keys = (KeyObject[])GameObject.FindObjectsOfType(typeof(KeyObject));
	}

	void Update()
	{
		if (_key == null)
		{
			// The capture point sits half a radius along the slot's right axis. With the default
			// radius of 3, that is 1.5 units out, and keys within 3 units of it (squared distance
			// under 9) are captured.
			Vector3 snapPos = transform.position + (transform.right * _snapRadius * 0.5f);

			foreach (KeyObject k in _keys)
			{
				if (k)
				{
					if ((k.transform.position-snapPos).sqrMagnitude < _snapRadius*_snapRadius)
					{
						_key = k.gameObject;
						_key.transform.parent = transform;
						k.InsertToKeyHole();
						_time = 0.0f;
					}
				}
			}
		}
		else
		{
			float deltaTime = PidTimer._deltaTime;
			_time += deltaTime;
			if (!_keyInPlace)
			{
				_key.transform.localRotation = Quaternion.Slerp(_key.transform.localRotation, Quaternion.AngleAxis(180, Vector3.up),deltaTime*5.0f);
				Vector3 newPos = _keyOffset;
				// For the first half second, the key aims 1.25 units beyond its final offset
				// before settling back in.
				if (_time < 0.5)
					newPos = _keyOffset + new Vector3(1.25f, 0, 0);

				_key.transform.localPosition = Vector3.Lerp(_key.transform.localPosition, newPos, 5.0f*deltaTime);
				if (_time > 1.0)
				{
					MM.Get._audioManager.PlaySound(_unlockSound, false, transform.position);
					_keyInPlace = true;
					_time = 0.0f;
				}
			}
			else if (!_triggered)
			{
				// The turn reaches 180 degrees after 0.5 s, but the event waits until 0.8 s.
				_keyRot = Mathf.Clamp(_keyRot + 360.0f*deltaTime, 0.0f, 180.0f);
				if (_time > 0.8f)
					TriggerEvent();
				_key.transform.localRotation = Quaternion.Euler(_keyRot, 180, 0);	
			}
			else if (_fadeAwayAfterUnlock)
			{
				Vector3 scale = transform.localScale;
				// Shrinks only the x scale, at 4 per second, and destroys the keyhole once it
				// drops below 0.01.
				scale.x = Mathf.Clamp(scale.x - deltaTime*4.0f, 0.0f, scale.x);
				transform.localScale = scale;

				if (scale.x < 0.01f)
				{
					Destroy(gameObject);
				}
			}
		}
	}

	private void TriggerEvent()
	{
		EventAction ea = new EventAction(_eventType);
		ea.parent = gameObject;
		SendMessage("TriggerEventConnections", ea);
		_triggered = true;
	}
}
