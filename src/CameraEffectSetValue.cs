/*
 * Blends one camera setting, chosen by _changeValue, toward a stored value by lerpFactor. The
 * static table records which of the three stored fields (float, vector or Euler angles) each
 * setting reads, matching the switch in ApplyModifier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CameraEffectSetValue : CameraEffect, ICloneable
{
    public enum CameraModifyValue
    {
        TrackDistance,
        Fov,
        Aspect,
        TrackLocation,
        Rotation,
        PositionOffset
    }

    public enum ValueType
    {
        FloatValue,
        Vector3Value,
        AnglesValue
    }

    /// <summary>
    /// Shared by all instances and filled once by the static constructor, with one entry per
    /// CameraModifyValue member.
    /// </summary>
    public static Dictionary<CameraEffectSetValue.CameraModifyValue, CameraEffectSetValue.ValueType> _ValueTypes;

    public CameraEffectSetValue.CameraModifyValue _changeValue;
    
    /// <summary>
    /// Read for TrackDistance, Fov and Aspect.
    /// </summary>
    public float _fValue = 24f;
    
    /// <summary>
    /// Read as an absolute target for TrackLocation and as a relative offset for PositionOffset.
    /// </summary>
    public Vector3 _vectorValue;
    
    /// <summary>
    /// Euler angles in degrees, converted with Quaternion.Euler for Rotation.
    /// </summary>
    public Vector3 _anglesValue;

    static CameraEffectSetValue()
    {
        CameraEffectSetValue._ValueTypes = new Dictionary<CameraEffectSetValue.CameraModifyValue, CameraEffectSetValue.ValueType>
        {
            {
                CameraEffectSetValue.CameraModifyValue.TrackDistance,
                CameraEffectSetValue.ValueType.FloatValue
            },
            {
                CameraEffectSetValue.CameraModifyValue.Fov,
                CameraEffectSetValue.ValueType.FloatValue
            },
            {
                CameraEffectSetValue.CameraModifyValue.Aspect,
                CameraEffectSetValue.ValueType.FloatValue
            },
            {
                CameraEffectSetValue.CameraModifyValue.TrackLocation,
                CameraEffectSetValue.ValueType.Vector3Value
            },
            {
                CameraEffectSetValue.CameraModifyValue.Rotation,
                CameraEffectSetValue.ValueType.AnglesValue
            },
            {
                CameraEffectSetValue.CameraModifyValue.PositionOffset,
                CameraEffectSetValue.ValueType.Vector3Value
            }
        };
    }

    public override void ApplyModifier(CameraSettings settings, float lerpFactor)
    {
        switch (_changeValue)
        {
        case CameraEffectSetValue.CameraModifyValue.TrackDistance:
            // Linear blend. Example: distance 10, _fValue 24 and lerpFactor 0.5 give 17.
            settings.TrackDistance = (1f - lerpFactor) * settings.TrackDistance + lerpFactor * _fValue;
            break;
        // PositionOffset adds instead of blending. Example: lerpFactor 0.5 with _vectorValue (0,
        // 2, 0) raises the location by 1, whatever it was.
        case CameraEffectSetValue.CameraModifyValue.PositionOffset:
            settings.TrackLocation += lerpFactor * _vectorValue;
            break;
        case CameraEffectSetValue.CameraModifyValue.Fov:
            // The Fov case writes FovX.
            settings.FovX = (1f - lerpFactor) * settings.FovX + lerpFactor * _fValue;
            break;
        case CameraEffectSetValue.CameraModifyValue.Aspect:
            settings.Aspect = (1f - lerpFactor) * settings.Aspect + lerpFactor * _fValue;
            break;
        case CameraEffectSetValue.CameraModifyValue.TrackLocation:
            settings.TrackLocation = (1f - lerpFactor) * settings.TrackLocation + lerpFactor * _vectorValue;
            break;
        case CameraEffectSetValue.CameraModifyValue.Rotation:
            // The rotation is replaced by the Euler target, not combined with it, at lerpFactor 1.
            settings.Rotation = Quaternion.Slerp(settings.Rotation, Quaternion.Euler(_anglesValue), lerpFactor);
            break;
        }
    }

    public override CameraEffect Clone()
    {
        return (CameraEffect)MemberwiseClone();
    }
}
