/*
 * A platform box carried by a Boxbot that reports its own per-frame movement so that entities
 * standing on it travel with it. It also tells the Boxbot when something presses on it. LateUpdate
 * stores the translation and rotation since the previous frame, and GetDeltaMovement combines them
 * for any point.
 */
using System;

using UnityEngine;
using Object = UnityEngine.Object;

public class BoxbotBox : DynamicPlatform
{
    public Boxbot _boxbot;
    private CollisionBehavior _collision;
    private BoxCollider _collider;

    private Vector3 _deltaPos;
    private Quaternion _deltaRot;

    public override void Start()
    {
        base.Start();
        _collision = GetComponent<CollisionBehavior>();
        _collision.RegisterListner(this);
        _collision._categoryFlag = CollisionBehavior.Category.attach;
        _collider = GetComponent<BoxCollider>();

        // Stops the box from colliding with the Boxbot's own colliders.
        Collider[] ccs = _boxbot.GetComponentsInChildren<Collider>();
        foreach (Collider c in ccs)
        {
            if (_collider != c)
                Physics.IgnoreCollision(_collider, c, true);
        }
    }

    public override void Update()
    {
        base.Update();
        if (_collider != null)
        {
            // Box depth and height grow from 1 when side-on to 2 when facing world forward.
            float dot = Mathf.Abs(Vector3.Dot(_collider.transform.forward, Vector3.forward));
            Vector3 size = _collider.size;
            size.y = size.z = 1.0f + 1.0f * dot;
            _collider.size = size;
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        Vector3 p = transform.position;
        Quaternion r = transform.rotation;
        Vector3 euler = r.eulerAngles;
        // Only rotation about z is tracked.
        euler.x = euler.y = 0.0f;
        r.eulerAngles = euler;

        _deltaPos = p - _position;
        _deltaRot = Quaternion.Inverse(_rotation) * r;

        _position = p;
        _rotation = r;
    }

    public override float GetDotLimit()
    {
        return -1.0f;
    }

    /// <summary>
    /// Rotating the offset from the centre adds its sweep: a 90° turn about z moves a point 1 to
    /// the right by (-1, 1, 0), plus the translation.
    /// </summary>
    public override Vector3 GetDeltaMovement(Vector3 point)
    {
        Vector3 p = point - transform.position;
        Vector3 pp = (GetDeltaRotation(point) * p);

        return _deltaPos + (pp - p);
    }

    public override Quaternion GetDeltaRotation(Vector3 point)
    {
        return _deltaRot;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (_collision != null)
        {
            _collision.UnregisterListner(this);
        }

        // Any entity still attached to this platform is released.
        EntityBase[] players = (EntityBase[])FindObjectsOfType(typeof(EntityBase));
        foreach (EntityBase pb in players)
        {
            if (pb._attachablePlatform == this)
                pb._attachablePlatform = null;
        }
    }

    public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        if (args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pressure))
        {
            _boxbot._isCarrying = true;
        }
    }
}
