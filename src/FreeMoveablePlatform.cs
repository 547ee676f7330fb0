/*
 * A platform pushed freely in the plane by gravity beams and stopped by the world through a
 * CollisionAABB. A ghost object left at the starting spot serves as the reset point. ResetPosition
 * folds the platform away, and once it is fully folded Update teleports it to the ghost and folds
 * it back out. Movement lags by one frame: Update derives _newDeltaPos from velocity, and
 * LateUpdate hands it to _deltaPosition, which the next Update applies and riders read.
 */
using UnityEngine;

public class FreeMoveablePlatform : DynamicPlatform 
{
	private const float _weight = 0.15f;
	private const float _friction = 5.0f;

	private BVAABB _pbb;
	private CollisionAABB _cbb;
	private GameObject _collision;
	private CollisionBehavior _cb;
	private GameObject _ghost;
	private FoldBehavior _fold;

	private Vector3 _velocity = Vector3.zero;
	private Vector3 _newDeltaPos = Vector3.zero;

	/// <summary>
	/// True only when the ghost exists, the platform is more than 0.5 from it, and the fold is
	/// fully open.
	/// </summary>
	public bool CanReset { get {
			return _ghost && Vector3.Distance(transform.position, _ghost.transform.position) > 0.5f && _fold.GetT() == 1.0f;
		} }

	public override void Start() {
		_fold = GetComponent <FoldBehavior>();

		_ghost = this.transform.Find("_PlatformGhost").gameObject;
		// Reparented to the platform's parent so it stays at the start spot while the platform
		// moves.
		_ghost.transform.parent = this.transform.parent;

		_collision = transform.Find("_Collision").gameObject;
		_cb = _collision.GetComponent <CollisionBehavior>();
		_cb._categoryFlag = CollisionBehavior.Category.attach;
		_cb.RegisterListner(this);

		_pbb = new BVAABB();
		_pbb._position = _position = _newPosition = transform.position;
		_deltaPosition = Vector3.zero;
		_cbb = new CollisionAABB(gameObject, _pbb);
		// The box is padded by 0.1 on x and y beyond the collider's extents.
		_pbb._extents = _collision.GetComponent<BoxCollider>().bounds.extents + new Vector3(0.1f, 0.1f);

		_cbb._mask = Masks.Get("Collidable");
	}

	public override void OnDestroy() {
		Destroy(_ghost);
	}

	public void ResetPosition() {
		_fold.Fold();
		_velocity = Vector3.zero;
		_cb._devourBeam = true;
	}

	public override void Update()
	{
		if(PidTimer._isPaused) {
			return;
		}

		base.Update ();

		float foldAmt = _fold.GetT();

		// Nothing moves while the fold animation is partway through.
		if(foldAmt > 0.0f && foldAmt < 1.0f)
			return;

		// Fully folded: jump to the ghost, reset the collision box there and unfold.
		if(foldAmt == 0.0f) {
			transform.position = _position = _ghost.transform.position;
			_pbb._position = transform.position;
			_cbb.SetStartupValues();
			_fold.FoldOut();
			_cb._devourBeam = false;
		}

		_newPosition = _position + _deltaPosition;

		float dt = PidTimer._deltaTime;

		_velocity = Vector3.MoveTowards(_velocity, Vector3.zero, dt*_friction);

		// A nonzero collision result on an axis removes velocity of one sign on that axis: a
		// positive result removes negative motion, and a negative result removes positive motion.
		if(_cbb.GetVerticalCollision() > 0.0f) {
			_velocity.y = Mathf.Max(0.0f, _velocity.y);
		}
		if(_cbb.GetVerticalCollision() < 0.0f) {
			_velocity.y = Mathf.Min(0.0f, _velocity.y);
		}
		if(_cbb.GetHorizontalCollision() > 0.0f) {
			_velocity.x = Mathf.Max(0.0f, _velocity.x);
		}
		if(_cbb.GetHorizontalCollision() < 0.0f) {
			_velocity.x = Mathf.Min(0.0f, _velocity.x);
		}

		var originalExtents = _pbb._extents;

		// The box is enlarged by 5% only for the beam test, then restored before the collision
		// pass.
		_pbb._extents *= 1.05f;
		foreach(GravityBeam gb in GravityBeam._ALL_BEAMS) {
			if(gb.IsInBeam(_pbb)) {
				// A beam attached to this same platform does not push it.
				if(gb._attachablePlatform == null || ((MonoBehaviour)gb._attachablePlatform).gameObject != this.gameObject) {
					// Acceleration is the beam direction divided by the weight, about 6.7 times
					// the direction per second.
					Vector3 speed = gb._dir / _weight;
					
					_velocity += speed * dt;
				}
			}
		}
		_pbb._extents = originalExtents;

		_newDeltaPos = _velocity * dt;

		_pbb._position = _newPosition;
		_cbb.SetStartupValues();

		_collision.layer = 0;
		transform.position = _pbb._position - _cbb.GetOffset();
		_cbb.WorldCollision();
		_collision.layer = LayerMask.NameToLayer("Dynamic");

		// The position resolved by WorldCollision becomes the new position; the transform is
		// offset from the box centre by GetOffset.
		_position = _newPosition = _pbb._position;
		transform.position = _pbb._position - _cbb.GetOffset();

		if(EditorInterface.Get._layerCollision) {
			_pbb.RenderWireframe(Color.blue);
		}
	}
	
	public override void LateUpdate () {
		_deltaPosition = _newDeltaPos;
	}
}
