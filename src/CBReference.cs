/*
 * Forwards gravity beam attachment to another collision behaviour when one is set, else uses the
 * base handling.
 */
using UnityEngine;

public class CBReference : CollisionBehavior
{
    public CollisionBehavior _listener;

    public override void OnAttachGravityBeam(RaycastHit hit, out bool devourBeam)
    {
        if (_listener)
        {
            _listener.OnAttachGravityBeam(hit, out devourBeam);
        }
        else 
            base.OnAttachGravityBeam(hit, out devourBeam);
    }
}
