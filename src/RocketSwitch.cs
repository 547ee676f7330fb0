/*
 * Turns bullet hits on its _Collision child into Activate or Deactivate events sent through
 * TriggerEventConnections on this GameObject. With _toggle each hit flips the state; otherwise
 * each hit sets it active again, replaying the animation and sound. Start sets only the initial
 * state and light, without sending any event.
 */
using UnityEngine;
using System;

public class RocketSwitch : MonoBehaviour, ICollisionBehaviour
{
	public bool _startActive = false;
	public bool _toggle = false;
	private bool _activated = false;

	public GameObject _light;
	public SwitchLamp _switchLamp;

	public AudioClip _hitSound;

	private Material _material;
	private Transform _graphics;

	// Use this for initialization
	void Start()
	{
		CollisionBehavior cb = transform.FindChild("_Collision").GetComponent<CollisionBehavior>();
		cb.RegisterListner(this);
		cb._categoryFlag = CollisionBehavior.Category.none;
		_graphics = transform.FindChild("_Graphics");
		// Only the icon's second material is faded to show the state.
		_material = _graphics.FindChild("icon").GetComponent<MeshRenderer>().materials[1];

		_activated = _startActive;
		_light.SetActiveRecursively(_switchLamp.IsActive());
	}

	private void SetActive(bool b)
	{
		// The lamp toggles only when the state really changes, but the event is sent on every
		// call.
		bool changed = _activated != b;
		_activated = b;
		_material.SetColor("_Color", b ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0));
		BroadcastState(b ? EventAction.EventActionType.Activate : EventAction.EventActionType.Deactivate);
		if (_activated)
		{
			_graphics.animation.Play("rocketSwitch");
			MM.Get._audioManager.PlaySound(_hitSound, false, transform.position);
		}
		if (_light)
			_light.SetActiveRecursively(_activated);
		if (_switchLamp && changed)
			_switchLamp.Toggle();
	}

	private void BroadcastState(EventAction.EventActionType e)
	{
		EventAction ea = new EventAction(e);
		ea.parent = gameObject;
		SendMessage("TriggerEventConnections", ea);
	}

	#region ICollisionBehaviour Members
	public CollisionBehavior.Type _type
	{
		get { return CollisionBehavior.Type.noType; }
	}

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		// Only a bullet's enter contact counts, and the bullet is killed once it has been used.
		if (icb._type == CollisionBehavior.Type.bullet && args._collisionType == CollisionBehavior.CollisionType.enter)
		{
			if (_toggle)
				SetActive(!_activated);
			else
				SetActive(true);
			((BulletBase)icb).Kill();
		}
	}
	#endregion
}
