/*
 * Makes the camera's tracked location lag behind its target through a follower with limited speed.
 * ApplyModifier reads the incoming location and speed as the target and puts the follower's
 * position in their place. UpdateModifier moves the follower toward that target, at a speed that
 * grows with the target's speed and steeply with the gap beyond _minMovement. After Attach nothing
 * happens until an UpdateModifier call with a finite dt. The first ApplyModifier after that only
 * captures the target, so the follower starts where the camera already is.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraEffectTrackSmoother : CameraEffect, ICloneable
{
    public Vector3 _trackBaseSpeed = new Vector3(2f, 2f, 2f);
    
    public Vector3 _trackSpeedMultiplier = new Vector3(0.1f, 0.1f, 0.1f);

    /// <summary>
    /// Gap per axis that the distance term ignores; smaller gaps move the follower only through the
    /// target-speed term.
    /// </summary>
    private Vector3 _minMovement = new Vector3(0.3f, 0.3f, 0.3f);

    /// <summary>
    /// Speeds below this are cut to zero, so the follower stops instead of creeping.
    /// </summary>
    private Vector3 _minSpeed = new Vector3(0.05f, 0.05f, 0.05f);
    
    public Vector3 _maxSpeed = new Vector3(40f, 40f, 40f);
    
    private Vector3 _targetLocation;
    
    private Vector3 _targetSpeed;
    
    private Vector3 _trackerLocation;

    private bool _grab;
    
    private bool _grabbed;

    public CameraEffectTrackSmoother(Vector3 trackBaseSpeed, Vector3 trackSpeedMultiplier, Vector3 minMovement, Vector3 minSpeed)
    {
        _trackBaseSpeed = trackBaseSpeed;
        _trackSpeedMultiplier = trackSpeedMultiplier;
        _minMovement = minMovement;
        _minSpeed = minSpeed;
    }

    public override bool Attach()
    {
        if (base.Attach())
        {
            _grab = false;
            _grabbed = false;
            return true;
        }
        return false;
    }

    public override void ApplyModifier(CameraSettings settings, float lerpFactor)
    {
        if (!_grab)
        {
            return;
        }
        if (!_grabbed)
        {
            _trackerLocation = (_targetLocation = settings.TrackLocation);
            _targetSpeed = settings.TrackedSpeed;
            _grabbed = true;
        }
        else
        {
            _targetLocation = settings.TrackLocation;
            _targetSpeed = settings.TrackedSpeed;
            settings.TrackLocation = _trackerLocation * lerpFactor + (1f - lerpFactor) * settings.TrackLocation;
        }
    }

    public override void UpdateModifier(float dt)
    {
        if (!float.IsInfinity(dt))
        {
            _grab = true;
        }
        Vector3 speed = Vector3.zero;
        for (int i = 0; i < 3; i++)
        {
            // Example: target speed 10, multiplier 0.1, gap 1.3, _minMovement 0.3 and base speed 2
            // give 1 + 2 × 1^5 = 3 units/s. With a 0.02 s frame, the follower then moves at most
            // 0.06.
            speed[i] += Mathf.Abs(_trackSpeedMultiplier[i] * _targetSpeed[i]);
            // The fifth power keeps the pull weak just past _minMovement and strong for large
            // gaps: a gap 2 beyond it pulls 32 times the base speed.
            speed[i] += _trackBaseSpeed[i] * Mathf.Pow(Mathf.Max(0f, Mathf.Abs((_targetLocation - _trackerLocation)[i]) - _minMovement[i]), 5f);
            if (speed[i] < _minSpeed[i])
            {
                speed[i] = 0f;
            }
            else if (speed[i] > _maxSpeed[i])
            {
                speed[i] = _maxSpeed[i];
            }
        }
        // Clamping the target into this window moves the follower by at most speed × frame time,
        // and it never overshoots the target.
        Vector3 minLocation = _trackerLocation - speed * PidTimer._deltaTime;
        Vector3 maxLocation = _trackerLocation + speed * PidTimer._deltaTime;
        _trackerLocation.x = Mathf.Clamp(_targetLocation.x, minLocation.x, maxLocation.x);
        _trackerLocation.y = Mathf.Clamp(_targetLocation.y, minLocation.y, maxLocation.y);
        _trackerLocation.z = Mathf.Clamp(_targetLocation.z, minLocation.z, maxLocation.z);
    }

    public override CameraEffect Clone()
    {
        return (CameraEffect)MemberwiseClone();
    }
}
