/*
 * Keeps the rectangle from GetIntersectionBounds inside the bounds from GetMinMaxBounds by
 * shifting the tracked location, blended by strength. On each axis, a view wider than the bounds
 * is centred on them; otherwise any overhang past either edge is shifted back in. After a
 * successful base Attach, Attach sets the linked death volume to react on exit and marks the
 * player limiter as inside.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraEffectBoundsInterior : CameraEffectBoundsBase, ICloneable
{
    public override void ApplyModifier(CameraSettings settings, float strength)
    {
        // Same blend as the exterior variant: strength 0 keeps the input location and 1 takes the
        // bounded one.
        Vector3 boundedCameraLocation = GetBoundedCameraLocation(settings);
        settings.TrackLocation = boundedCameraLocation * strength + (1f - strength) * settings.TrackLocation;
    }

    private Vector3 GetBoundedCameraLocation(CameraSettings settings)
    {
        Vector2[] minMaxBounds = GetMinMaxBounds();
        Vector2[] intersectionBounds = GetIntersectionBounds(settings);
        Vector3 result = new Vector3();
        result.x = settings.TrackLocation.x;
        result.y = settings.TrackLocation.y;
        result.z = settings.TrackLocation.z;
        // Bounds narrower than the view cannot contain it, so that axis is centred instead.
        // Example: bounds 0..4 give x 2.
        if (minMaxBounds[1].x - minMaxBounds[0].x < intersectionBounds[1].x - intersectionBounds[0].x)
        {
            result.x = (minMaxBounds[1].x + minMaxBounds[0].x) * 0.5f;
        }
        else
        {
            // Example: bounds 0..10 and view -2..4 shift x by +2. When the view fits, at most one
            // of these two lines changes the value.
            result.x += Mathf.Max(0f, minMaxBounds[0].x - intersectionBounds[0].x);
            result.x -= Mathf.Max(0f, intersectionBounds[1].x - minMaxBounds[1].x);
        }
        if (minMaxBounds[1].y - minMaxBounds[0].y < intersectionBounds[1].y - intersectionBounds[0].y)
        {
            result.y = (minMaxBounds[1].y + minMaxBounds[0].y) * 0.5f;
        }
        else
        {
            result.y += Mathf.Max(0f, minMaxBounds[0].y - intersectionBounds[0].y);
            result.y -= Mathf.Max(0f, intersectionBounds[1].y - minMaxBounds[1].y);
        }
        return result;
    }

    public override bool Attach()
    {
        bool inside = base.Attach();
        if (inside && _deathVolume != null)
        {
            _deathVolume._onExit = true;
            _deathVolume._onStay = false;
            _deathVolume._onEnter = false;
        }
        if (inside && _playerLimiter != null)
        {
            _playerLimiter._inside = true;
        }
        return inside;
    }

    public override CameraEffect Clone()
    {
        return (CameraEffect)MemberwiseClone();
    }
}
