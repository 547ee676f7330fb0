/*
 * Ties a door to a child Light object and a SwitchLamp on the same object, so the light shows
 * while the door is open; an activate event toggles both, and a reactivate event starts a short
 * flicker.
 */
using UnityEngine;

public class LivingroomDoorLight : LivingroomDoor
{
	public bool _startOpen;

	private float _flicker = 1f;

	protected GameObject _light;

	protected SwitchLamp _lamp;

	protected override void Start()
	{
		base.Start();
		if (_startOpen)
		{
			_isOpen = true;
			_openFactor = 1f;
		}
		_light = base.transform.FindChild("Light").gameObject;
		_light.SetActiveRecursively(_isOpen);
		_lamp = GetComponent<SwitchLamp>();
		_lamp.SetLampActive(_isOpen, false);
		_lamp._startLit = _isOpen;
	}

	public void OpenDoor()
	{
		_isOpen = true;
		_light.SetActiveRecursively(_isOpen);
		_lamp.SetLampActive(_isOpen, true);
	}

	protected override void Logic(float t, float dt)
	{
		if (!PidTimer._isPaused && _flicker != 1f)
		{
			_flicker = Mathf.Min(_flicker + dt * 2f, 1f);
			// The light blinks while _flicker climbs from 0 to 1 over half a second; the last
			// step, at 1, gives 0.125 < 0.25 and leaves the light shown.
			_light.SetActiveRecursively((_flicker + 0.125f) % 0.5f < _flicker * 0.25f);
		}
	}

	public void OnActivateEvent(EventAction ea)
	{
		if (GetComponent<SwitchLamp>())
		{
			GetComponent<SwitchLamp>().Toggle();
		}
		_isOpen = !_isOpen;
		_light.SetActiveRecursively(_isOpen);
	}

	public void OnReactivateEvent(EventAction ea)
	{
		if (ea.eventType != EventAction.EventActionType.Activate)
		{
			return;
		}
		if ((bool)GetComponent<SwitchLamp>())
		{
			GetComponent<SwitchLamp>().Flicker();
		}
		_flicker = 0f;
	}
}
