using System;
using UnityEngine;

/// <summary>
/// The shared part of the bounds effects: the collider whose bounds limit the view, and the death
/// volume and player limiter that the effects set up to match when they attach.
/// </summary>
[Serializable]
public abstract class CameraEffectBoundsBase : CameraEffect, ICloneable
{
    public Collider _collider;

    public DeathVolume _deathVolume;

    public PlayerLimiter _playerLimiter;

    /// <summary>
    /// {min, max} of the collider's bounds in x and y.
    /// </summary>
    public Vector2[] GetMinMaxBounds()
    {
        Bounds bounds = _collider.bounds;
        return new Vector2[] { new Vector2(bounds.min.x, bounds.min.y), new Vector2(bounds.max.x, bounds.max.y) };
    }

    /// <summary>
    /// {min, max} of the view in x and y on the plane of the tracked point, for a camera placed by
    /// the settings. With a track distance of 10, a horizontal fov of 90 and an aspect of 2, the
    /// view is 20 wide and 10 high.
    /// </summary>
    public Vector2[] GetIntersectionBounds(CameraSettings settings)
    {
        float halfWidth = settings.TrackDistance * Mathf.Tan(settings.FovX * 0.5f * Mathf.Deg2Rad);
        Vector2 half = new Vector2(halfWidth, halfWidth / settings.Aspect);
        Vector2 center = new Vector2(settings.TrackLocation.x, settings.TrackLocation.y);
        return new Vector2[] { center - half, center + half };
    }
}
