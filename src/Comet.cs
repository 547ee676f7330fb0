/*
 * Moves a comet platform along a spline at constant speed, spins it about z, and lets players push
 * it off the path with a spring-like offset. Update advances the spline parameter, integrates the
 * offset and force, and computes the next target position. LateUpdate applies the position and
 * rotation, records the frame's deltas for DynamicPlatform, and pins the collision child back to
 * its original local pose. FixedUpdate clears the player speed on every physics step, so it only
 * counts while stay contacts keep setting it.
 */
using UnityEngine;

public class Comet : DynamicPlatform {

	Vector3 _offset = Vector3.zero;
	Vector3 _force = Vector3.zero;

	public float _splinePosition;
	public float _speed = 1.0f;
	public float _rotSpeed = 1.0f;
	float _pSpeed;

	CatmullRomSpline _spline;

	Vector3 _rot;
	float _rotationSpeed;

	Vector3 _originalLocalPosition;
	Vector3 _originalLocalEuler;

	Transform _collision;

	public override void Start(){
		base.Start();
		Transform splineTransform = transform.Find("_Spline");

		// Reparenting the spline to the comet's parent keeps it from moving with the comet, whose
		// position is evaluated from it.
		splineTransform.parent = transform.parent;
		_spline = splineTransform.GetComponent<Spline>()._Spline;
		_collision = transform.Find("_Collision");
		CollisionBehavior cb = _collision.GetComponent<CollisionBehavior>();

		cb.RegisterListner(this);
		cb._categoryFlag = CollisionBehavior.Category.attach;

		_originalLocalPosition = _collision.localPosition;
		_originalLocalEuler = _collision.localEulerAngles;

		_rot = transform.localEulerAngles;
		
		_splinePosition %= 1.0f;
		Vector3 p, d;
		_spline.Evaluate(_splinePosition, out d, out p);

		transform.position = _position = _newPosition = d + _offset;
	}

	void SetSplinePosition()
	{			
		_splinePosition %= 1.0f;
		Vector3 p, d;
		_spline.Evaluate(_splinePosition, out d, out p);

		_newPosition = d + _offset;
	}


	public	override void	Update() {
		base.Update();

		if(PidTimer._isPaused)
			return;

		float dt = PidTimer._deltaTime;

		_rotationSpeed = Mathf.MoveTowards( _rotationSpeed, -_pSpeed*1.5f, dt*(_pSpeed == 0.0f ? 20 : 100));

		_rot.z -= (_rotSpeed + _rotationSpeed)*dt;

		_position += _deltaPosition;
		// Dividing by the spline length makes _speed a distance per second: speed 2 on a 10-long
		// spline adds 0.2 of the path each second.
		_splinePosition += (_speed/_spline._totalLength)*dt;

		_offset += _force*dt;
		_force += -_offset*0.05f;
		_force = Vector3.Lerp(_force, Vector3.zero, dt*0.5f);

		SetSplinePosition();
	}

	public override void LateUpdate()
	{
		if(PidTimer._isPaused)
			return;

		base.LateUpdate();

		transform.position = _position;

		Quaternion q = transform.rotation;
		transform.localEulerAngles = _rot;

		_rotation = _newRotation = transform.rotation;

		_deltaRotation = Quaternion.Inverse(q) * transform.rotation;
		_deltaPosition = _newPosition - _position;

		_collision.localPosition = _originalLocalPosition;
		_collision.localEulerAngles = _originalLocalEuler;
	}

	public void FixedUpdate()
	{
		_pSpeed = 0.0f;
	}

	public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		base.OnTouch(icb, args);

		if(icb._type == CollisionBehavior.Type.player && icb is PlayerBase && args._collision != null)
		{
			PlayerBase p = icb as PlayerBase;
			
			if(args._collisionType == CollisionBehavior.CollisionType.enter)
			{
				_force += args._collision.contacts[0].normal*p._speed.magnitude*0.1f;
			}
			else if(args._collisionType == CollisionBehavior.CollisionType.stay)
			{
				_pSpeed = p._speed.x;
			}
		}
	}
}
