/*
 * Opens a two-leaf trap door while any player stands on its pressure area and closes it when the
 * last one leaves. OnTouch keeps a count and the open flag, and Update swings both hinges toward
 * 90 or 0 degrees at _speed degrees per second, mirrored left and right.
 */
using UnityEngine;

public class TrapDoor : PidBehaviour, ICollisionBehaviour {

    CollisionBehavior.Type ICollisionBehaviour._type
    {
        get { return CollisionBehavior.Type.dynamicPlatform; }
    }

	private Transform _leftHinge;
	private Transform _leftCollider;
	private Transform _rightHinge;
	private Transform _rightCollider;
	private int _count = 0;
	private float _current = 0;
	private bool _open = false;
	private float _speed = 500;

	// Sounds
	public AudioClip _openSound;
	public AudioClip _closeSound;

	public override void Start () 
	{
		_leftHinge = transform.Find("_Graphics/hinge_Left");	
		_leftCollider = _leftHinge.Find("trapDoor_Left/_Collision");
		_rightHinge = transform.Find("_Graphics/hinge_Right");
		_rightCollider = _rightHinge.Find("trapDoor_Right/_Collision");
		transform.Find("_Collision").GetComponent<CollisionBehavior>().RegisterListner(this);
	}
	
	
	public override void Update() {
		if(PidTimer._isPaused)
			return;

		float dt = PidTimer._deltaTime;

		// Sounds fire only when movement begins from fully closed or fully open, so reversing
		// mid-swing is silent.
		float goal = _open ? 90 : 0;

		// Sounds
		if(_current == 0 && goal == 90)
			MM.Get._audioManager.PlaySound(_openSound, false, transform.position);
		else if(_current == 90 && goal == 0)
			MM.Get._audioManager.PlaySound(_closeSound, false, transform.position);

		_current = Mathf.MoveTowards(_current, goal, dt * _speed);

		_leftHinge.localEulerAngles = Vector3.up * _current;
		_rightHinge.localEulerAngles = -Vector3.up * _current;

		// The leaf colliders go off as soon as a player enters but come back only once the door is
		// fully shut.
		if(!_open && _current == goal)
		{
			_leftCollider.gameObject.active = true;
			_rightCollider.gameObject.active = true;
		}
	}

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
		if(icb._type == CollisionBehavior.Type.player && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pressure))
		{
			if(args._collisionType == CollisionBehavior.CollisionType.enter) {
				// Counting entries and exits keeps the door open while a second player still
				// stands on it after the first leaves.
				_count++;
				_open = true;
				_leftCollider.gameObject.active = false;
				_rightCollider.gameObject.active = false;
			} 
			else if(args._collisionType == CollisionBehavior.CollisionType.exit) {
				_count--;
				if(_count == 0) {
					_open = false;
				}
			}
		}
	}
}
