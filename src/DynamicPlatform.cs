/*
 * Base class for platforms that carry attached objects. Subclasses fill _deltaPosition and
 * _deltaRotation each frame, and GetDeltaMovement turns them into the displacement of a given
 * world point, adding any parent platform's displacement. OnActivateEvent keeps an activation
 * count that decides _active.
 */
using UnityEngine;

public class DynamicPlatform : PidBehaviour, IAttachablePlatform, ICollisionBehaviour 
{
	[HideInInspector]
	public bool _active;
	[HideInInspector]
	public int _activeCount;

	public bool _startActive;
	public bool _activateToggle;

	public int _activeThreshold = 1;

	[HideInInspector]
	public Transform _origin;

	protected Vector3 _deltaPosition;
	protected Quaternion _deltaRotation;

	protected IAttachablePlatform _parentAttachable;
	
	CollisionBehavior.Type ICollisionBehaviour._type { get { return CollisionBehavior.Type.dynamicPlatform; } }
	
	public virtual void Awake() {
		_active = _startActive;

		_deltaPosition = Vector3.zero;
		_deltaRotation = Quaternion.identity;

		_origin = transform;
	}
	
	public virtual void OnActivateEvent(EventAction ea) {
		if(ea.eventType == EventAction.EventActionType.Activate) {
			++_activeCount;
		} else if(ea.eventType == EventAction.EventActionType.Deactivate) {
			--_activeCount;
		}

		// In toggle mode every event flips _active, whatever its type. Otherwise the platform is
		// active once the count reaches the threshold, inverted for platforms that start active.
		// Example: with threshold 2, two Activate events turn it on, or turn off a _startActive
		// platform.
		if(_activateToggle) {
			_active = !_active;
		} else {
			_active = (_activeCount >= _activeThreshold);

			if(_startActive) {
				_active = !_active;
			}
		}
	}

	public virtual void AttachBeam(GravityBeam gb) {

	}

	public override void Update ()
	{
		base.Update ();
	}

	public override void LateUpdate() {
		base.LateUpdate();
	}

	public virtual void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {

	}

	public virtual Vector3 GetDeltaMovement(Vector3 position) {
		if(_origin == null || !base.enabled) {
			return Vector3.zero;
		}

		// Rigid motion about _origin: the point's offset is rotated by this frame's rotation, and
		// the change is added to the translation. Example: a 90° turn about Z with offset (1,0,0)
		// adds (−1,1,0).
		var globalOffset = position - _origin.position;

		var rotOffset = _deltaRotation * globalOffset;
		
		var deltaMove = _deltaPosition + (rotOffset - globalOffset);

		// Parent platforms add their own motion, so nested platforms carry riders through both.
		if(_parentAttachable != null) {
			deltaMove += _parentAttachable.GetDeltaMovement(position);
		}

		return deltaMove;
	}

	public virtual Quaternion GetDeltaRotation(Vector3 position) {
		Quaternion deltaRot = _deltaRotation;

		if(_parentAttachable != null) {
			deltaRot *= _parentAttachable.GetDeltaRotation(position);
		}

		return deltaRot;
	}

	public virtual float GetDotLimit() {
		return 0.6f;
	}
}
