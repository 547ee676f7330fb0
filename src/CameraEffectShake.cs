/*
 * Moves the camera's position and roll with two layered shakes and drives controller vibration
 * with a matching strength. The magnitude layer is a sine wave on each axis plus a sine roll. The
 * flicker layer picks a new random offset and a roll of alternating sign every _flickerSmoothTime
 * seconds, then either interpolates toward it or jumps to it. UpdateModifier advances the sine
 * clocks, and ApplyModifier builds the combined offset through UpdateShake and applies it. Attach
 * and Detach register and unregister the effect with the controller manager.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraEffectShake : CameraEffect, ICloneable, IControllerVibration
{
    public bool _useMagnitude = true;
    
    /// <summary>
    /// Sine amplitude per axis; the default z of 0 means no depth motion.
    /// </summary>
    public Vector3 _magnitude = new Vector3(1f, 1f, 0f);
    
    /// <summary>
    /// Period in seconds of each axis's sine wave, used as a divisor.
    /// </summary>
    public Vector3 _magnitudeTimeScale = new Vector3(1f, 1f, 1f);
    
    public float _magnitudeRoll = 5f;
    
    /// <summary>
    /// Period in seconds of the roll sine; a value near zero turns the roll off.
    /// </summary>
    public float _magnitudeRollTime = 1f;
    
    public bool _useFlicker = true;
    
    /// <summary>
    /// Half-range of the random flicker offset on each axis.
    /// </summary>
    public Vector3 _flicker = new Vector3(0.3f, 0.3f, 0f);
    
    public bool _flickerSmooth = true;
    
    public float _flickerRoll = 5f;
    
    /// <summary>
    /// Seconds between flicker targets, and also the interpolation time when smoothing is on.
    /// </summary>
    public float _flickerSmoothTime = 0.02f;
    
    public float _vibrateFactorL = 1f;
    
    public float _vibrateFactorR = 1f;
    
    private float _shakeTargetTime;
    
    private float _time;
    
    /// <summary>
    /// Kept from ApplyModifier so that the vibration fades along with the effect.
    /// </summary>
    private float _lastLerp;
    
    private Vector3 _prevShakeTarget = Vector3.zero;
    
    private Vector3 _shakeTarget = Vector3.zero;
    
    private Quaternion _prevFlickerRotTarget = Quaternion.identity;
    
    private Quaternion _flickerRotTarget = Quaternion.identity;
    
    private Vector3 _magnitudeOffset = Vector3.zero;
    
    private Quaternion _magnitudeRotOffset = Quaternion.identity;
    
    private Vector3 _magnitudeTime = new Vector3(0f, 0f, 0f);
    
    private Vector3 _flickerOffset = Vector3.zero;
    
    private Quaternion _flickerRotOffset = Quaternion.identity;
    
    /// <summary>
    /// Sign of the next flicker roll. It flips on each pick, so the roll swings from side to side.
    /// </summary>
    private float _flickerRotDir = 1f;
    
    private Vector3 _shakePosOffset = Vector3.zero;
    
    private Quaternion _shakeRotOffset = Quaternion.identity;

    public CameraEffectShake()
    {
    }

    public override void ApplyModifier(CameraSettings settings, float lerpFactor)
    {
        _lastLerp = lerpFactor;
        // The previous frame's offset, kept so that the shake's own velocity can be added to
        // TrackedSpeed below.
        Vector3 shakePosOffset = _shakePosOffset;
        UpdateShake();
        settings.TrackLocation += _shakePosOffset * lerpFactor;
        // The rotation offset is applied in the camera's local frame and then faded in by
        // lerpFactor.
        settings.Rotation = Quaternion.Slerp(settings.Rotation, settings.Rotation * _shakeRotOffset, lerpFactor);
        // Example: an offset that moves 0.01 during a 0.02 s frame adds 0.5 units/s.
        settings.TrackedSpeed += (_shakePosOffset - shakePosOffset) / PidTimer._deltaTime;
    }

    public override bool Attach()
    {
        if (base.Attach())
        {
            Reset();
            // The effect registers for vibration only when the attach succeeds; Detach unregisters
            // before calling the base.
            MM.Get._controllerManager.PushControllerVibration(this);
            return true;
        }
        return false;
    }

    public override bool Detach()
    {
        MM.Get._controllerManager.PopControllerVibration(this);
        return base.Detach();
    }

    private void Reset()
    {
        _prevShakeTarget = Vector3.zero;
        _shakeTarget = Vector3.zero;
        _prevFlickerRotTarget = Quaternion.identity;
        _flickerRotTarget = Quaternion.identity;
        _shakeTargetTime = 0f;
        _magnitudeOffset = Vector3.zero;
        _magnitudeRotOffset = Quaternion.identity;
        _magnitudeTime = Vector3.zero;
        _flickerOffset = Vector3.zero;
        _flickerRotOffset = Quaternion.identity;
        _flickerRotDir = 1f;
        _time = 0f;
        _shakePosOffset = Vector3.zero;
        _shakeRotOffset = Quaternion.identity;
    }

    public void Update(float dt)
    {
    }

    public Vector2 GetVibration(int i)
    {
        // Example with the default magnitude (1,1,0) and flicker (0.3,0.3,0) at lerp 1: left is
        // about 1.41 + 0.42 = 1.84 times _vibrateFactorL, and right is 0.42 × 3 ≈ 1.27 times
        // _vibrateFactorR.
        Vector2 result = new Vector2((_magnitude.magnitude + _flicker.magnitude) * _vibrateFactorL * _lastLerp, _flicker.magnitude * 3f * _vibrateFactorR * _lastLerp);
        return result;
    }

    public override void UpdateModifier(float dt)
    {
        base.UpdateModifier(dt);
        // An infinite dt is skipped so that the sine clocks stay finite.
        if (float.IsInfinity(dt))
        {
            return;
        }
        _time += dt;
        // All three axis clocks advance together; the axes get different periods from
        // _magnitudeTimeScale.
        _magnitudeTime += new Vector3(1f, 1f, 1f) * dt;
    }

    private void UpdateShake()
    {
        // The angle is 2π × time / period. Example: with period 1, time 0.25 gives sin(π/2) = 1,
        // the full amplitude.
        _magnitudeOffset = new Vector3(_magnitude.x * Mathf.Sin(6.28318548f * _magnitudeTime.x / _magnitudeTimeScale.x), _magnitude.y * Mathf.Sin(6.28318548f * _magnitudeTime.y / _magnitudeTimeScale.y), _magnitude.z * Mathf.Sin(6.28318548f * _magnitudeTime.z / _magnitudeTimeScale.z));
        float angle = 0f;
        if (Mathf.Abs(_magnitudeRollTime) > float.Epsilon)
        {
            angle = _magnitudeRoll * Mathf.Sin(6.28318548f * _time / _magnitudeRollTime);
        }
        _magnitudeRotOffset = Quaternion.AngleAxis(angle, Vector3.forward);
        // The timer has run out, so a new flicker target is picked and the old one becomes the
        // start of the next interpolation.
        if (_shakeTargetTime <= 0f)
        {
            _shakeTargetTime = _flickerSmoothTime;
            _prevShakeTarget = _shakeTarget;
            _shakeTarget = new Vector3(UnityEngine.Random.Range(-_flicker.x, _flicker.x), UnityEngine.Random.Range(-_flicker.y, _flicker.y), UnityEngine.Random.Range(-_flicker.z, _flicker.z));
            _prevFlickerRotTarget = _flickerRotTarget;
            _flickerRotTarget = Quaternion.AngleAxis(_flickerRotDir * UnityEngine.Random.Range(0f, _flickerRoll), Vector3.forward);
            _flickerRotDir = -_flickerRotDir;
            if (!_flickerSmooth)
            {
                _flickerOffset = _shakeTarget;
                _flickerRotOffset = _flickerRotTarget;
                // Without smoothing, the offset jumps straight to the target and the timer stays
                // at 0, so the next call picks a new target.
                _shakeTargetTime = 0f;
            }
        }
        else
        {
            // Counts down with the frame time, and 1 − remaining / _flickerSmoothTime runs from 0
            // to 1. Example: a 0.02 s smooth time and 0.005 s frames leave 0.015 after one step,
            // which is 0.25 of the way.
            _shakeTargetTime = Mathf.Clamp(_shakeTargetTime - PidTimer._deltaTime, 0f, _flickerSmoothTime);
            _flickerOffset = Vector3.Lerp(_prevShakeTarget, _shakeTarget, 1f - _shakeTargetTime / _flickerSmoothTime);
            _flickerRotOffset = Quaternion.Lerp(_prevFlickerRotTarget, _flickerRotTarget, 1f - _shakeTargetTime / _flickerSmoothTime);
        }
        // The offsets are rebuilt on each call from the enabled layers, and the roll quaternions
        // are combined by multiplication.
        _shakePosOffset = Vector3.zero;
        _shakeRotOffset = Quaternion.identity;
        if (_useMagnitude)
        {
            _shakePosOffset += _magnitudeOffset;
            _shakeRotOffset *= _magnitudeRotOffset;
        }
        if (_useFlicker)
        {
            _shakePosOffset += _flickerOffset;
            _shakeRotOffset *= _flickerRotOffset;
        }
    }

    public override CameraEffect Clone()
    {
        Debug.Log("Clone " + this);
        return (CameraEffect)MemberwiseClone();
    }
}
