using System;
using UnityEngine;

/// <summary>
/// Puts one CameraEffect on the current camera from Activate until Deactivate, fading it in over
/// _fadeInTime and out over _fadeOutTime seconds. The camera applies its mutators in order of
/// _priority, so a higher priority wins over a lower one.
/// </summary>
[Serializable]
public class CameraMutatorStatic
{
    public CameraEffect _effect;

    public float _fadeInTime;

    public float _fadeOutTime;

    public float _priority;

    /// <summary>
    /// The strength the effect is applied with, from 0 to 1.
    /// </summary>
    [NonSerialized]
    public float _lerpFactor;

    protected bool _fadingOut;

    public CameraMutatorStatic(CameraEffect effect, float fadeIn, float fadeOut, float priority)
    {
        _effect = effect;
        _fadeInTime = fadeIn;
        _fadeOutTime = fadeOut;
        _priority = priority;
    }

    /// <summary>
    /// Starts (or restarts) the effect on the current camera; nothing happens while there is no
    /// camera, or for a mutator a level left without an effect. location is where the activation
    /// comes from; the effect carries its own location.
    /// </summary>
    public virtual void Activate(Vector3 location)
    {
        CameraBase camera = MM.Get._cameraManager.GetCurrentCamera();
        if (camera == null || _effect == null)
        {
            return;
        }
        _fadingOut = false;
        camera.AddMutator(this);
    }

    /// <summary>
    /// Fades the effect out; the camera drops it when it has faded.
    /// </summary>
    public void Deactivate()
    {
        _fadingOut = true;
    }

    /// <summary>
    /// Advances the fade by dt and updates the effect; false when the effect has faded out and
    /// must be dropped.
    /// </summary>
    public virtual bool UpdateMutator(float dt)
    {
        if (_fadingOut)
        {
            // A zero fade-out time ends the effect at once.
            _lerpFactor = (_fadeOutTime > 0f) ? (_lerpFactor - dt / _fadeOutTime) : 0f;
            if (_lerpFactor <= 0f)
            {
                return false;
            }
        }
        else
        {
            _lerpFactor = (_fadeInTime > 0f) ? Mathf.Min(1f, _lerpFactor + dt / _fadeInTime) : 1f;
        }
        _effect.UpdateModifier(dt);
        return true;
    }
}
