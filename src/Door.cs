/*
 * Swings a door open and shut and switches the collision object that blocks passage. A player
 * touching the main trigger, or an activation event, opens it. Update turns the door toward its
 * target angle and restores the blocking collision when it closes, unless a player is in the
 * canClose trigger. With an arrow object set, FixedUpdate requests a close every step, so such a
 * door stays open only while it keeps being reopened.
 */
using UnityEngine;

public class Door : MonoBehaviour, ICollisionBehaviour {
  public enum Direction { LEFT, RIGHT }
  public Direction _direction = Direction.RIGHT;

  public GameObject _doorObject;
  public GameObject _collisionObject;
  public bool _open = false;
  public GameObject _arrowObject;

  bool _collisionOn;
  float _angle;

  public AudioClip _audioOpen;
  public AudioClip _audioClose;

  BVAABB _aabb;
  bool _canClose;
  bool _isClosing;
  CollisionBehavior _collisionCB;

  public void OnActivateEvent(EventAction ea) {
    _open = !_open;
    if (_open) {
      SetOpen(true);
      MM.Get._audioManager.PlaySound(_audioOpen, false, transform);
    }
    _canClose = true;
  }

  public void Awake() {
    Transform ct = transform.FindChild("_CollisionTrigger");
    if (ct != null)
    {
      CollisionBehavior cb = ct.GetComponent<CollisionBehavior>();
      cb.RegisterListner(this);
      cb._categoryFlag = CollisionBehavior.Category.none;
    }
    ct = transform.FindChild("_CollisionTriggerCanClose");
    if (ct != null) {
      CollisionBehavior cb = ct.GetComponent<CollisionBehavior>();
      cb.RegisterListner(this);
      cb._categoryFlag = CollisionBehavior.Category.none;
    }
    _collisionCB = _collisionObject.GetComponent<CollisionBehavior>();
    _collisionCB._devourBeam = _open;
    _isClosing = false;
    if (_open) {
      SetOpen(true);
      _angle = 90;
    }

    if (_arrowObject != null) {
      _arrowObject.transform.localEulerAngles = new Vector3(0, _direction == Direction.RIGHT ? 0 : 180, 0);
    }
  }


  public void SetOpen(bool open) {
    // The lamp toggles only when the collision object's active state is about to change. Repeated
    // calls with the same value leave it alone.
    if (GetComponent<SwitchLamp>() && _collisionCB.gameObject.active == open) {
      GetComponent<SwitchLamp>().Toggle();
    }

    if (_collisionObject.GetComponent<CollisionBehavior>())
      _collisionObject.GetComponent<CollisionBehavior>()._devourBeam = open;
    _collisionOn = !open;
    _collisionCB.gameObject.active = !open;


  }

  void Update() {
    if (_open) {
      // Clamp acts as a step limiter: the target angle is clamped into one 180-degrees-per-second
      // step either side of the current angle. For example, from 0 with dt 0.1 toward -90 it gives
      // -18.
      _angle = Mathf.Clamp(_direction == Direction.RIGHT ? -90 : 90, _angle - PidTimer._deltaTime * 180, _angle + PidTimer._deltaTime * 180);
      _isClosing = false;
    } else {
      if (_canClose || _isClosing) {
        // Collision is switched back on only once per close. The close sound plays only if the
        // door was still swung.
        if (!_collisionOn) {
          if (_collisionCB._devourBeam) {
            MM.Get._audioManager.PlaySound(_audioClose, false, transform);
          }
          SetOpen(false);
        }
        _angle = Mathf.Clamp(0, _angle - PidTimer._deltaTime * 180, _angle + PidTimer._deltaTime * 180);
        _isClosing = true;
      }
    }

    // _devourBeam ends up true whenever the door is not fully shut, overriding what SetOpen set.
    _collisionCB._devourBeam = Mathf.Abs(_angle) > 0;

    _doorObject.transform.localRotation = Quaternion.AngleAxis(_angle, Vector3.forward);

  }

  public void FixedUpdate() {
    if (_arrowObject != null) {
      _open = false;
      _canClose = true;
    }
  }

  #region ICollisionBehaviour members

  public CollisionBehavior.Type _type {
    get { return CollisionBehavior.Type.noType; }
  }

  public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
    if (args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.interact) && icb._type == CollisionBehavior.Type.player && icb is PlayerBase) {
      // The canClose trigger keeps the door from closing while a player is inside it. Any other
      // trigger opens the door, with the open sound only if the door was fully shut.
      if (args._myCollisionBehavior._id.Equals("canClose")) {
        _canClose = false;
      } else {
        if (!_collisionCB._devourBeam) {
          MM.Get._audioManager.PlaySound(_audioOpen, false, transform);
        }
        _open = true;
        SetOpen(true);
      }
    }
  }
  #endregion
}
