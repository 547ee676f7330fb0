/*
 * Moves a button between its up and pressed positions based on contacts from pressure-category
 * colliders, and sends events as it passes set points. OnTouch refreshes a five-frame counter,
 * Update turns that counter into a pressed target, and LateUpdate moves _t toward the target and
 * works out the platform's position delta. Events and the lamp toggle go to the parent GameObject.
 * Start also checks the parent for a game-state flag that makes the button start already down.
 */
using UnityEngine;

public class PressureButton : DynamicPlatform, ICollisionBehaviour
{
	private bool _thingsOnTop = false;
	private int _framesCounter = 0;
	private bool _targetState;

	public bool _once = false;
	private bool _down = false;
	public bool _challenge = false;
	public GameObject _light;
	public SwitchLamp _switchLamp;

	private AudioObject _pressingObject;
	public AudioClip _pressedDownSound;

	private Vector3 _posU;
	private Vector3 _posD;
	private float _t;
	public float DOWN_Z = 0.3f;

	public EventAction.EventActionType eventDown = EventAction.EventActionType.Activate;
	public EventAction.EventActionType eventUp = EventAction.EventActionType.Deactivate;

	CollisionBehavior.Type ICollisionBehaviour._type
	{
		get { return CollisionBehavior.Type.dynamicPlatform; }
	}

	public override void Start()
	{
		_thingsOnTop = false;
		if (_switchLamp && !_challenge)
			_light.SetActiveRecursively(_switchLamp.IsActive());

		CollisionBehavior cb = GetComponentInChildren<CollisionBehavior>();
		cb.RegisterListner(this);
		cb._categoryFlag = CollisionBehavior.Category.attach;
		
		_position = _newPosition = transform.position;
		_posU = _position;
		// The pressed position lies DOWN_Z back along the button's forward axis.
		_posD = _position - transform.forward * DOWN_Z;
		_t = 0.0f;
		// Requires a parent transform; Activate sends its events there as well.
		GameStateFlagListener gsFlag = transform.parent.GetComponent<GameStateFlagListener>();
		if (gsFlag != null && MM.Get._gameState.GetFlag(gsFlag._flag))
		{
			_down = true;
			_targetState = true;
			_thingsOnTop = true;
			_position = _newPosition = transform.position = _posD;
			_t = 1.0f;
			if (_switchLamp)
			{
				_switchLamp.Toggle();
				_light.SetActiveRecursively(_switchLamp.IsActive());
			}
		}
	}

	public override void Update()
	{
		if (PidTimer._isPaused)
			return;

		// Applies the delta computed in the previous LateUpdate, so the position trails _t by one
		// frame.
		_newPosition += _deltaPosition;

		// OnTouch sets the counter to 5, so the button counts as released only after five Updates
		// with no contact.
		_framesCounter = Mathf.Clamp(_framesCounter - 1, 0, 5);
		// With _once set, this expiry branch is skipped, so once pressed the button stays down.
		if (_framesCounter == 0 && !_once)
		{	// Released or not pushed, so set interaction flag off
			_thingsOnTop = false;
			if (_pressingObject)
				AudioObject.Release(ref _pressingObject);
		}
		else if (_framesCounter > 0)
		{	// Pushed on, keep interaction flag on.
			_thingsOnTop = true;
		}

		if (_thingsOnTop)
		{
			_targetState = true;
		}
		else
		{	// Allow only one state the interaction
			_targetState = false;
		}

		// The thresholds overlap (down above 0.3, up below 0.7), so each event fires once per
		// press and once per release. Since _t moves at 5 per second, eventDown fires about 0.06 s
		// into a press.
		if (_t < 0.7f && !_thingsOnTop && _down)
		{
			Activate(eventUp);
			_down = false;
		}
		if (_t > 0.3f && _thingsOnTop && !_down)
		{	// Activate event above the bottom position, so it happens sooner
			Activate(eventDown);
			_down = true;
		}
	}

	public override void LateUpdate()
	{
		if (PidTimer._isPaused)
			return;

		float dT = PidTimer._deltaTime * 5;
		if (_targetState)
			_t += dT;
		else
			_t -= dT;
		_t = Mathf.Clamp01(_t);

		_deltaPosition = Vector3.Lerp(_posU, _posD, _t) - _newPosition;
		if (_position != _newPosition)
		{
			transform.position = _position = _newPosition;
		}
	}

	private void Activate(EventAction.EventActionType action)
	{
		EventAction ea = new EventAction(action);
		ea.parent = transform.parent.gameObject;
		transform.parent.gameObject.SendMessage("TriggerEventConnections", ea);
		if (_switchLamp)
		{
			_switchLamp.Toggle();
			_light.SetActiveRecursively(_switchLamp.IsActive());

		}
	}

	public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		if (args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pressure))
		{
			_framesCounter = 5;
			// Starts the press sound only for a fresh press, and keeps the handle so that counter
			// expiry can release it.
			if (_pressingObject == null && !_thingsOnTop)
			{	
				_pressingObject = MM.Get._audioManager.PlaySound(_pressedDownSound, false, transform.position);
			}
		}
	}
}
