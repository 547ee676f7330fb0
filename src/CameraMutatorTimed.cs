using System;
using UnityEngine;

/// <summary>
/// A CameraMutatorStatic that ends by itself: the effect runs for _duration seconds in all,
/// fading in over the first _fadeInTime seconds and out over the last _fadeOutTime seconds.
/// </summary>
[Serializable]
public class CameraMutatorTimed : CameraMutatorStatic
{
    public float _duration;

    private float _time;

    public CameraMutatorTimed(CameraEffect effect, float duration, float fadeIn, float fadeOut, float priority) : base(effect, fadeIn, fadeOut, priority)
    {
        _duration = duration;
    }

    /// <summary>
    /// Starts the effect over from the beginning of its duration.
    /// </summary>
    public override void Activate(Vector3 location)
    {
        _time = 0f;
        base.Activate(location);
    }

    public override bool UpdateMutator(float dt)
    {
        _time += dt;
        if (_time >= _duration - _fadeOutTime)
        {
            _fadingOut = true;
        }
        return base.UpdateMutator(dt);
    }
}
