/*
 * Turns a hinged platform in 45-degree steps between 315 and 405 degrees when a player lands hard
 * on one side of it. OnTouch picks a new goal angle; LateUpdate moves the hinge toward it at
 * SNAP_SPEED degrees per second and stores that frame's step as _deltaRotation, which the next
 * Update composes into _newRotation.
 */
using UnityEngine;

public class SeesawPlatformSecond : DynamicPlatform {

	private const float ANGLE_SNAP = 45.0f;
	private const float SNAP_SPEED = 150.0f;

	public AudioClip  _shiftSound;

	private GameObject _collision;
	private GameObject _hinge;

	private float _goalAngle = 360;
	private float _currentAngle = 360;

	public override void Start() 
	{
		base.Start();

		_collision = transform.Find("platform_Ctrl/platform/_Collision").gameObject;
		CollisionBehavior cb = _collision.GetComponent<CollisionBehavior>();
		cb._categoryFlag = CollisionBehavior.Category.attach;
		cb.RegisterListner(this);

		_hinge = transform.Find("platform_Ctrl").gameObject;
		_rotation = _hinge.transform.rotation;
		_origin = _hinge.transform;
	}

	public override void Update()
	{
		base.Update();

		if(PidTimer._isPaused)
			return;

		_newRotation = _rotation * _deltaRotation;
	}

	public override void LateUpdate() 
	{
		if(PidTimer._isPaused)
			return;

		float dt = PidTimer._deltaTime;

		float finalAngle = Mathf.MoveTowards( _currentAngle, _goalAngle, SNAP_SPEED * dt );
		_deltaRotation = Quaternion.Euler(0,0,finalAngle - _currentAngle);
		_rotation = _newRotation;

		if(finalAngle != _currentAngle) {
			Vector3 rot = _hinge.transform.localEulerAngles;
			rot.y = finalAngle;
			_hinge.transform.localEulerAngles = rot;
			_currentAngle = finalAngle;
		}
	}

	public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) 
	{
		base.OnTouch(icb, args);
		// New hits are ignored until the hinge has reached its previous goal, so one landing moves
		// it by one step.
		if(icb._type == CollisionBehavior.Type.player && icb is PlayerBase
		&& Mathf.Approximately(_currentAngle, _goalAngle)
		&& args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pressure)) {
			PlayerBase player = (icb as PlayerBase);

			// Check for similar sign between normal & speed of the contact
			bool sameDirIfClimbing = args._collision != null && Mathf.Sign( args._collision.contacts[0].normal.y ) == Mathf.Sign( player._speed.y );

			// Filter off the case of the normal being wrong while climbing down
			float normY = args._collision != null ? args._collision.contacts[0].normal.y : 0;
			// Because sameDirIfClimbing is false when there is no collision, contacts[0] is read
			// below only when a collision exists. Sign times value gives the absolute value.
			if( sameDirIfClimbing && Mathf.Sign(normY) * normY > 0.4f
			  // Check Y contact normal
			   && Mathf.Sign(player._speed.y) * player._speed.y > 1.5f )
			  // Check Y Movement
			{
				Vector3 contactPos = args._collision.contacts[ 0 ].point;

				contactPos = _collision.transform.InverseTransformPoint( contactPos );

				if( Mathf.Sign(contactPos.x) * contactPos.x > 0.15f )
				   // Check point contact not dead cenered
				{
					// Example: a player falling at -3 and touching 0.5 right of centre with the
					// goal at 360 sets it to 315; a further step that way is clamped and stays at
					// 315.
					float potentialGoalAngle = Mathf.Clamp(
						 _goalAngle - Mathf.Sign(-player._speed.y) * Mathf.Sign(contactPos.x) * ANGLE_SNAP,
						 315.0f, 405.0f );
					// Get next angle and clamp it on the range.
					
					// Sounds
					if(potentialGoalAngle != _goalAngle)
						MM.Get._audioManager.PlaySound(_shiftSound, false, _hinge.transform.position);
					_goalAngle = potentialGoalAngle;
				}
			}
		}
	}
}
