/*
 * Cycles through a list of effects and cross-fades linearly from each one to the next. Each target
 * stays current for its _timeToNext seconds. During that time the previous target fades out, the
 * current one applies at full weight and the next one fades in, all scaled by the caller's
 * lerpFactor. Attach restarts at the first two targets, and ApplyModifier attaches and detaches
 * effects as they enter and leave this three-slot window.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraEffectMultiBlendLinear : CameraEffect, ICloneable
{
    public struct BlendTarget
    {
        public CameraEffect _effect;
        
        /// <summary>
        /// Seconds this target stays current before the window moves on.
        /// </summary>
        public float _timeToNext;
        
        public BlendTarget(CameraEffect effect, float time)
        {
            _effect = effect;
            _timeToNext = time;
        }
    }

    public CameraEffectMultiBlendLinear.BlendTarget[] _targets;

    private int _currElement;

    private float _currTime;

    /// <summary>
    /// -1 means there is no previous target yet, as right after Reset.
    /// </summary>
    private int _lastElement = -1;

    private int _nextElement = 1;

    public CameraEffectMultiBlendLinear()
    {
    }

    public CameraEffectMultiBlendLinear(CameraEffectMultiBlendLinear.BlendTarget[] targets)
    {
        _targets = targets;
    }

    public override bool Attach()
    {
        if (base.Attach())
        {
            Reset();
            return true;
        }
        return false;
    }

    public override void ApplyModifier(CameraSettings settings, float lerpFactor)
    {
        _currTime += PidTimer._deltaTime;
        // A while loop lets one long frame pass several targets; the leftover time carries into
        // the next one.
        while (_currTime >= _targets[_currElement]._timeToNext)
        {
            _currTime -= _targets[_currElement]._timeToNext;
            // With two targets, the effect leaving the last slot comes back as the next one. It is
            // therefore kept attached rather than detached and reattached.
            if (_nextElement != _lastElement && _lastElement != -1)
            {
                _targets[_lastElement]._effect.Detach();
            }
            _lastElement = _currElement;
            _currElement = (_currElement + 1) % _targets.Length;
            _nextElement = (_currElement + 1) % _targets.Length;
            if (_nextElement != _lastElement)
            {
                _targets[_nextElement]._effect.Attach();
            }
        }
        // Fraction of the current target's time already used. Example: _timeToNext 2 and _currTime
        // 0.5 give 0.25, so the last effect applies at 0.75 and the next at 0.25 of lerpFactor. A
        // zero duration gives 0 instead of dividing by zero.
        float lerpFactor2 = (_targets[_currElement]._timeToNext != 0f) ? (_currTime / _targets[_currElement]._timeToNext) : 0f;
        if (_lastElement != -1)
        {
            _targets[_lastElement]._effect.ApplyModifier(settings, (1f - lerpFactor2) * lerpFactor);
        }
        // The order is last, then current, then next, and each effect works on what the ones
        // before it wrote into settings.
        _targets[_currElement]._effect.ApplyModifier(settings, 1f * lerpFactor);
        _targets[_nextElement]._effect.ApplyModifier(settings, lerpFactor2 * lerpFactor);
    }

    private void Reset()
    {
        // Detaches whatever the window holds before restarting at elements 0 and 1. The check
        // keeps one effect from being detached twice when last and next are the same.
        if (_lastElement != -1 && _lastElement != _nextElement)
        {
            _targets[_lastElement]._effect.Detach();
        }
        _targets[_currElement]._effect.Detach();
        _targets[_nextElement]._effect.Detach();
        _lastElement = -1;
        _currElement = 0;
        _nextElement = 1;
        _targets[_currElement]._effect.Attach();
        _targets[_nextElement]._effect.Attach();
        _currTime = 0f;
    }

    public override CameraEffect Clone()
    {
        return (CameraEffect)MemberwiseClone();
    }
}
