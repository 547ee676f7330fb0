/*
 * Pulls the camera toward a fixed location and rotation by the blend factor, and damps the tracked
 * speed by the same factor.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraEffectFixedLocation : CameraEffect, ICloneable
{
    private bool _applyLocation = true;
    
    private bool _applyRotation = true;
    
    public Quaternion _rotation = Quaternion.identity;
    
    public Vector3 _location = Vector3.zero;
    
    public CameraEffectFixedLocation()
    {
    }
    
    public CameraEffectFixedLocation(Vector3 location)
    {
        _location = location;
    }
    
    public override void ApplyModifier(CameraSettings settings, float lerpFactor)
    {
        if (_applyLocation)
        {
            settings.TrackLocation = _location * lerpFactor + (1f - lerpFactor) * settings.TrackLocation;
            // At lerpFactor 1 the tracked speed becomes zero; at 0.5 it is halved.
            settings.TrackedSpeed = (1f - lerpFactor) * settings.TrackedSpeed;
        }
        if (_applyRotation)
        {
            // Slerp follows the shorter arc from the current rotation to _rotation.
            settings.Rotation = Quaternion.Slerp(settings.Rotation, _rotation, lerpFactor);
        }
    }

    public override CameraEffect Clone()
    {
        return (CameraEffect)MemberwiseClone();
    }
}
