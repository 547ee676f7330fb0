/*
 * Moves a button while pressure-category contacts press on it. When it reaches its end height, it
 * resets each listed platform that allows a reset. FixedUpdate clears the pressed flag and OnTouch
 * sets it again from qualifying contacts, so the button stays pressed only while contact keeps
 * being reported. LateUpdate steps the local height and turns each step into the platform's
 * world-space delta.
 */
using UnityEngine;

public class ResetPlatformButton : DynamicPlatform, ICollisionBehaviour, IInstanceReferencee
{
	private const float _endValue = 0.78f;
	public FreeMoveablePlatform[] _resetPlatforms;
	public AudioClip _resetSound;

	private GameObject _collision;
	private GameObject _buttonControl;
	private float _currentValue;
	private float _startValue;
	private bool _pressed;

	CollisionBehavior.Type ICollisionBehaviour._type
	{
		get { return CollisionBehavior.Type.dynamicPlatform; }
	}

	void IInstanceReferencee.ResolveReferences()
	{
		_resetPlatforms = ActivationControl.ResolveReferences<FreeMoveablePlatform>(_resetPlatforms);
	}

	// Use this for initialization
	public override void Start()
	{
		base.Start();
		// Expects children named _Collision and _Graphics/button_ctrl. The collision child's
		// position becomes the tracked platform position.
		_collision = transform.Find("_Collision").gameObject;
		_buttonControl = transform.Find("_Graphics/button_ctrl").gameObject;

		_position = _newPosition = _collision.transform.position;

		_collision.GetComponent<CollisionBehavior>().RegisterListner(this);
		_startValue = _currentValue = _collision.transform.localPosition.y;
	}

	public override void Update()
	{
		base.Update();
		if (PidTimer._isPaused)
			return;

		_newPosition = _position + GetDeltaMovement(_position);
	}

	public override void LateUpdate()
	{
		if (PidTimer._isPaused)
			return;

		// Moves the local height toward 0.78 while pressed, or back toward the start height
		// otherwise, by at most 1.5 units per second.
		float targetValue = Mathf.MoveTowards(_currentValue, _pressed ? _endValue : _startValue, PidTimer._deltaTime * 1.5f);
		_deltaPosition = transform.TransformDirection((targetValue - _currentValue) * Vector3.up);
		// MoveTowards returns the exact target once it is within one step, so this is true only on
		// the frame of arrival, and the reset fires once per press.
		if (targetValue == _endValue && _currentValue != _endValue)
		{
			MM.Get._audioManager.PlaySound(_resetSound, false, transform.position);
			for (int i = 0; i < _resetPlatforms.Length; i++)
			{
				if (_resetPlatforms[i].CanReset)
					_resetPlatforms[i].ResetPosition();
			}
		}
		_currentValue = targetValue;
		_collision.transform.position = _position = _newPosition;
		_buttonControl.transform.position = _collision.transform.position;
	}

	public void FixedUpdate()
	{	// People need to be pressing down for the check to pass
		_pressed = false;
	}

	public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		// Exit collisions and collisions without contact points are ignored.
		if (args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pressure) && 
			args._collision != null && args._collision.contacts.Length > 0 && args._collisionType != CollisionBehavior.CollisionType.exit)
		{
			if (args._collision.contacts[0].normal.y < -0.2f)	// flat collision or from below
				_pressed = true;
		}
	}
}
