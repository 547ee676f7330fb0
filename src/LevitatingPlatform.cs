/*
 * A floating platform that bobs slowly and springs back after a player lands on or hits it. Its
 * parent transform carries the motion. Update advances a damped spring offset and a sine bob to
 * compute _newPosition. LateUpdate moves the parent, then stores the step still to be taken as
 * _deltaPosition, both for the next frame and for riders.
 */
using UnityEngine;

public class LevitatingPlatform : DynamicPlatform 
{
	public override void Awake ()
	{
		base.Awake();
		rigidbody.inertiaTensor = Vector3.one;
	}

	public override void Start() {
		base.Start();

		var _collision = GetComponent<CollisionBehavior>();
		_collision.RegisterListner(this);
		_collision._categoryFlag = CollisionBehavior.Category.attach;

		_position = _newPosition = _originalPosition = transform.parent.position;

		// A random phase keeps several platforms from bobbing in step.
		_sinTime = Random.Range(0.0f, 25.0f);
	}

	private Vector3 _originalPosition;

	private float _sinTime;

	private Vector3 _offset = Vector3.zero;
	private Vector3 _force = Vector3.zero;

	public override void Update() {
		base.Update();

		if(PidTimer._isPaused) {
			return;
		}

		float dt = PidTimer._deltaTime;

		_sinTime += dt;

		_position += _deltaPosition;

		// A spring toward the rest position with stiffness 0.025, damped by lerping the force
		// toward zero and capped at a magnitude of 1.75.
		_offset += _force * dt;
		_force += -_offset * 0.025f;

		_force = Vector3.Lerp(_force, Vector3.zero, dt*0.25f);

		_force = _force.normalized * Mathf.Min(_force.magnitude, 1.75f);

		_newPosition = _originalPosition + _offset;
		// Bob of amplitude 0.5 with a period of about 25 seconds (2π divided by 0.25).
		_newPosition += Vector3.up * Mathf.Sin(_sinTime*0.25f) * 0.5f;
	}
	
	public override void LateUpdate () {
		if(PidTimer._isPaused) {
			return;
		}

		base.LateUpdate();

		transform.parent.position = _position;
		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;
		
		_deltaPosition = _newPosition - _position;
	}

	private bool _canTakeImpulse;
	/// <summary>
	/// Re-arms the impulse once per physics step, so at most one push is taken per step.
	/// </summary>
	public void FixedUpdate() {
		_canTakeImpulse = true;
	}

	public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
		base.OnTouch(icb, args);
		
		if(icb._type == CollisionBehavior.Type.player && args._collision != null && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pressure) && _canTakeImpulse) {
			var player = icb as PlayerBase;

			if(args._collisionType == CollisionBehavior.CollisionType.enter) {
				// Only the vertical sign of the first contact normal is kept: beyond ±0.1 it
				// becomes ±1, otherwise 0. Example: normal y of −0.9 with a player speed of 10
				// adds (0,−0.75,0) to the force.
				var normal = args._collision.contacts[0].normal;
				normal.x = 0.0f;
				normal.z = 0.0f;

				if(Mathf.Abs(normal.y) > 0.1f) {
					normal.y = Mathf.Sign(normal.y);
				} else {
					normal.y = 0.0f;
				}

				_force += normal * player._speed.magnitude * 0.075f;

				_canTakeImpulse = false;
			}
		}
	}
}
