/*
 * Each frame, tests a fixed box around the switch's start position against every gravity beam and
 * turns entering or leaving a beam into events. While inside a beam, it recolours the renderers
 * for the beam's owner and scales the inner ones with the beam's age. Entering sends
 * _activateEventType and leaving sends _deactivateEventType through TriggerEventConnections on
 * this GameObject, and each also flips _activated and the lamp. LateUpdate then eases the light
 * objects toward the current _activated state.
 */
using UnityEngine;

public class GrapeSwitch : MonoBehaviour
{
	private bool _activated = false;
	public bool _challenge = false;
	public bool _toggle = false;

	public SwitchLamp _switchLamp;
	public GameObject _light;
	public GameObject _lightInside;
	public GameObject _lightPlanes;
	public Renderer[] _outers;
	public Renderer[] _inners;

	public Material _p1Material;
	public Material _p2Material;
	public Material _p1InnerMaterial;
	public Material _p2InnerMaterial;
	private int _currentMaterial;

	public EventAction.EventActionType _activateEventType = EventAction.EventActionType.Activate;
	public EventAction.EventActionType _deactivateEventType = EventAction.EventActionType.Deactivate;
	public bool _deactivateAfterBeam = true;

	private bool _inBeam = false;
	private BVAABB _checkBeamsAABB = new BVAABB();
	private float _lightLerp;

	// Use this for initialization
	void Start()
	{
		_activated = false;
		// The box is placed only once, in Start, with half-size 0.6, so it does not follow the
		// switch if the switch moves later.
		_checkBeamsAABB._position = transform.position;
		_checkBeamsAABB._extents = Vector3.one * 0.6f;
		_lightInside.transform.localScale = Vector3.zero;
		if (!_challenge)
			_lightPlanes.SetActiveRecursively(false);
		_lightLerp = 0.0f;
	}

	/// <summary>
	/// Owner 0 selects the player-one materials and any other owner selects the player-two ones.
	/// Passing the cached owner again returns early.
	/// </summary>
	private void SetMaterials(int m)
	{
		if (_currentMaterial == m)
			return;
		_currentMaterial = m;
		foreach (Renderer rend in _outers)
		{
			rend.sharedMaterial = m == 0 ? _p1Material : _p2Material;
		}
		foreach (Renderer rend in _inners)
		{
			rend.sharedMaterial = m == 0 ? _p1InnerMaterial : _p2InnerMaterial;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		bool inBeam = false;
		foreach (GravityBeam beam in GravityBeam._ALL_BEAMS)
		{
			if (beam.IsInBeam((BoundingVolume)_checkBeamsAABB))
			{
				inBeam = true;
				SetMaterials(beam._ownerID);

				// Inner width grows at 20 per second and, once the beam has outlived its life
				// length, shrinks at 40 per second, clamped to 0..10. For example, at _time 0.25 r
				// is 5, which gives 0.4 before the wobble and the age fade are applied.
				float r = beam._time * 20.0f;
				if (beam._time > beam._lifeLength)
					r = (beam._lifeLength + 0.3f - beam._time) * 40.0f;
				r = Mathf.Clamp(r, 0.0f, 10.0f);
				Vector3 scale = new Vector3(
					(r / 10.0f * 0.8f + (_challenge ? 0.0f : Mathf.Sin(beam._time * 20.0f) * 0.1f)) * (1-(beam._time/beam._lifeLength)) * 0.72f,
					0.1f + 0.8f * (1-(beam._time/beam._lifeLength)),
					_challenge ? 1.0f : 0.72f
					);
				foreach (Renderer ren in _inners)
				{
					ren.transform.localScale = scale;
				}
			}
		}

		// Acting only on the frame the inside flag changes limits each beam pass to one entry
		// event and one exit event. With _toggle, both entry and exit flip the state, so a full
		// pass flips it twice when _deactivateAfterBeam is set.
		if (inBeam && !_inBeam)
		{	// Enter beam
			if (!_activated || _toggle)
			{
				BroadcastState(_activateEventType);
				_activated = !_activated;
				_switchLamp.Toggle();
				if (!_challenge)
					_lightPlanes.SetActiveRecursively(true);
			}
		}
		if (!inBeam && _inBeam && _deactivateAfterBeam)
		{	// exit beam
			if (_activated || _toggle)
			{
				BroadcastState(_deactivateEventType);
				_activated = !_activated;
				_switchLamp.Toggle();
				if(!_challenge)
					_lightPlanes.SetActiveRecursively(false);
			}
		}
		_inBeam = inBeam;
	}

	public void LateUpdate()
	{
		float dT = PidTimer._deltaTime;
		float tVal = _activated ? 1.0f : 0.0f;
		float lerpSpeed = _activated ? 15.0f : 15.0f;
		// Clamping the target into a window around the last value moves _lightLerp toward it by at
		// most 15 per second. With 0.02 s frames that is 0.3 per frame, so it goes from 0 to 1 in
		// four frames.
		_lightLerp = Mathf.Clamp(tVal, _lightLerp - dT * lerpSpeed, _lightLerp + dT * lerpSpeed);

		Vector3 scale;
		foreach (Transform t in _light.transform)
		{
			scale = t.localScale;
			scale.x = Mathf.Lerp(0, 1, _lightLerp);
			t.localScale = scale;

			// Children whose light scale has shrunk to zero are switched off.
			t.gameObject.SetActiveRecursively(_lightLerp > 0);
		}
		scale = _lightInside.transform.localScale;
		scale.x = Mathf.Clamp(tVal, scale.x - dT * lerpSpeed, scale.x + dT * lerpSpeed);
		scale.y = Mathf.Clamp(tVal, scale.y - dT * lerpSpeed, scale.y + dT * lerpSpeed);
		scale.z = Mathf.Clamp(tVal, scale.z - dT * lerpSpeed, scale.z + dT * lerpSpeed);
		_lightInside.transform.localScale = scale;
	}

	private void BroadcastState(EventAction.EventActionType e)
	{
		EventAction ea = new EventAction(e);
		ea.parent = gameObject;
		SendMessage("TriggerEventConnections", ea);
	}
}
