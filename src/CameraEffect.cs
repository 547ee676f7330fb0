using System;
using UnityEngine;

/// <summary>
/// One camera effect: attached while it is in use, updated once a frame and then applied to the
/// frame's CameraSettings, blended in by lerpFactor (0 leaves the settings as they are, 1 applies
/// the effect fully).
/// </summary>
[Serializable]
public abstract class CameraEffect : ICloneable
{
    object ICloneable.Clone()
    {
        return Clone();
    }

    public virtual CameraEffect Clone()
    {
        return (CameraEffect)MemberwiseClone();
    }

    /// <summary>
    /// Called when the effect starts being used; false means it could not be attached.
    /// </summary>
    public virtual bool Attach()
    {
        return true;
    }

    public virtual bool Detach()
    {
        return true;
    }

    /// <summary>
    /// dt is infinite on the frame the camera snaps to its target instead of moving there.
    /// </summary>
    public virtual void UpdateModifier(float dt)
    {
    }

    public virtual void ApplyModifier(CameraSettings settings, float lerpFactor)
    {
    }
}
