/*
 * Pushes the camera's tracked location out of a collider's rectangle, blended by a strength.
 * ApplyModifier does nothing without a collider; otherwise it asks GetBoundedCameraLocation for a
 * pushed location and mixes it with the incoming one. On each axis the push is the smaller of the
 * two escapes from the overlap between the bounds from GetMinMaxBounds and the rectangle from
 * GetIntersectionBounds. The larger axis push fades out over _roundEdgeAmount, which rounds the
 * corners. After a successful base Attach, Attach also sets the linked death volume to react on
 * enter and marks the player limiter as not inside.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraEffectBoundsExterior : CameraEffectBoundsBase, ICloneable
{
    /// <summary>
    /// Width of the rounded corner zone per axis, in the bounds' units. GetBoundedCameraLocation
    /// caps it at half the bounds' size.
    /// </summary>
    public Vector2 _roundEdgeAmount = new Vector2(2f, 2f);

    public override void ApplyModifier(CameraSettings settings, float strength)
    {
        if (_collider == null)
        {
            return;
        }
        Vector3 boundedCameraLocation = GetBoundedCameraLocation(settings);
        // Strength 1 gives the bounded location and 0 keeps the input. Example: at strength 0.25,
        // bounded x 10 and input x 6 give x 7.
        settings.TrackLocation = boundedCameraLocation * strength + (1f - strength) * settings.TrackLocation;
    }

    private Vector3 GetBoundedCameraLocation(CameraSettings settings)
    {
        Vector2[] minMaxBounds = GetMinMaxBounds();
        Vector2[] intersectionBounds = GetIntersectionBounds(settings);
        Vector2 roundEdge = new Vector2(_roundEdgeAmount.x, _roundEdgeAmount.y);
        Vector2 boundsSize = new Vector2(minMaxBounds[1].x - minMaxBounds[0].x, minMaxBounds[1].y - minMaxBounds[0].y);
        roundEdge.x = Mathf.Min(boundsSize.x / 2f, roundEdge.y);
        roundEdge.y = Mathf.Min(boundsSize.y / 2f, roundEdge.x);
        Vector3 result = new Vector3();
        result.x = settings.TrackLocation.x;
        result.y = settings.TrackLocation.y;
        result.z = settings.TrackLocation.z;
        Vector2 offset = new Vector2();
        // Index 0 holds the lower corner and index 1 the upper one. If an axis has no overlap
        // there is nothing to push, so the input is returned unchanged.
        if (minMaxBounds[1].x > intersectionBounds[0].x && minMaxBounds[0].x < intersectionBounds[1].x)
        {
            // Compares the push toward the upper side (upper bound minus the view's lower edge)
            // with the push toward the lower side, and keeps the smaller one. A push toward the
            // lower side is stored as a negative value.
            if (minMaxBounds[1].x - intersectionBounds[0].x < -(minMaxBounds[0].x - intersectionBounds[1].x))
            {
                offset.x = minMaxBounds[1].x - intersectionBounds[0].x;
            }
            else
            {
                offset.x = minMaxBounds[0].x - intersectionBounds[1].x;
            }
        }
        else
        {
            return result;
        }
        if (minMaxBounds[1].y > intersectionBounds[0].y && minMaxBounds[0].y < intersectionBounds[1].y)
        {
            if (minMaxBounds[1].y - intersectionBounds[0].y < -(minMaxBounds[0].y - intersectionBounds[1].y))
            {
                offset.y = minMaxBounds[1].y - intersectionBounds[0].y;
            }
            else
            {
                offset.y = minMaxBounds[0].y - intersectionBounds[1].y;
            }
        }
        else
        {
            return result;
        }
        // Only the smaller push is kept in full; the larger one fades over the rounding width.
        // Example: offset (1, 3) with roundEdge.y 2 gives excess 2 and factor 0, so y becomes 0.
        // With offset.y 2, excess 1 gives factor 0.5, so y becomes 1.
        if (Mathf.Abs(offset.x) < Mathf.Abs(offset.y))
        {
            if (roundEdge.y > 0f)
            {
                float excessY = Mathf.Abs(offset.y) - Mathf.Abs(offset.x);
                float factorY = 1f - Mathf.Clamp(excessY, 0f, roundEdge.y) / roundEdge.y;
                offset.y *= factorY;
            }
            else
            {
                // A zero rounding width gives a square corner, and only the smaller axis push is
                // applied.
                offset.y = 0f;
            }
        }
        else if (roundEdge.x > 0f)
        {
            float excessX = Mathf.Abs(offset.x) - Mathf.Abs(offset.y);
            float factorX = 1f - Mathf.Clamp(excessX, 0f, roundEdge.x) / roundEdge.x;
            offset.x *= factorX;
        }
        else
        {
            offset.x = 0f;
        }
        result.x += offset.x;
        result.y += offset.y;
        return result;
    }

    public override bool Attach()
    {
        // The flags below are set only when the base Attach succeeds.
        bool inside = base.Attach();
        if (inside && _deathVolume != null)
        {
            _deathVolume._onExit = false;
            _deathVolume._onStay = false;
            _deathVolume._onEnter = true;
        }
        if (inside && _playerLimiter != null)
        {
            _playerLimiter._inside = false;
        }
        return inside;
    }

    public override CameraEffect Clone()
    {
        // MemberwiseClone makes a shallow copy, so the clone shares reference fields such as the
        // collider with the original.
        return (CameraEffect)MemberwiseClone();
    }
}
