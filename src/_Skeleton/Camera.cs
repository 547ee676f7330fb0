// Skeleton of missing classes: replaced by the real classes of this group.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraBase : MonoBehaviour, ICameraBase
{
	public Texture2D _vignette;
	public Transform _background;
	public float _backgroundDistance;
	public CameraEffectTrackSmoother _cameraEffectTrackSmoother;
	public Vector3 LastTrackPosition;
	public bool RenderCamera() { throw new System.NotImplementedException(); }
	public void SetEnabled(bool enabled) { }
	public void OnCameraControllerChanged() { }
	public bool CheckPointVisible(Vector3 point) { throw new System.NotImplementedException(); }
	public Rect GetVisibleRect() { throw new System.NotImplementedException(); }
	public PidBlackHole AttachBlackHoleShader(Shader shader) { throw new System.NotImplementedException(); }
}

public interface ICameraBase
{
}

public class CameraSettings
{
	public Vector3 TrackLocation;
	public Vector3 TrackedSpeed;
	public float TrackDistance;
	public float FovX;
	public float Aspect;
	public Quaternion Rotation;
}

[System.Serializable]
public abstract class CameraEffect : System.ICloneable
{
	object System.ICloneable.Clone() { return Clone(); }
	public virtual CameraEffect Clone() { throw new System.NotImplementedException(); }
	public virtual bool Attach() { throw new System.NotImplementedException(); }
	public virtual bool Detach() { throw new System.NotImplementedException(); }
	public virtual void UpdateModifier(float dt) { }
	public virtual void ApplyModifier(CameraSettings settings, float lerpFactor) { }
}

[System.Serializable]
public abstract class CameraEffectBoundsBase : CameraEffect
{
	public Collider _collider;
	public DeathVolume _deathVolume;
	public PlayerLimiter _playerLimiter;
	public override bool Attach() { throw new System.NotImplementedException(); }
	public Vector2[] GetMinMaxBounds() { throw new System.NotImplementedException(); }
	public Vector2[] GetIntersectionBounds(CameraSettings settings) { throw new System.NotImplementedException(); }
}

public class PlayerLimiter
{
	public bool _inside;
}

public class CameraMutatorStatic
{
	public float _fadeInTime;
	public CameraMutatorStatic(CameraEffect effect, float fadeIn, float fadeOut, float priority) { throw new System.NotImplementedException(); }
	public void Activate(Vector3 location) { }
	public void Deactivate() { }
}

public class CameraMutatorTimed
{
	public float _duration;
	public CameraMutatorTimed(CameraEffect effect, float duration, float fadeIn, float fadeOut, float priority) { throw new System.NotImplementedException(); }
	public void Activate(Vector3 location) { }
	public void Deactivate() { }
}

public class CameraModifier : MonoBehaviour
{
	public CameraMutatorStatic _cameraMutatorStatic;
	public CameraMutatorTimed _cameraMutatorTimed;
	public Collider _trigger;
	public void Activate() { }
	public void Deactivate() { }
	public void Trigger() { }
	public void OnActivateEvent(EventAction ea) { }
}

public class PidBlur : MonoBehaviour
{
	public float blurSpread;
}

public class PidDOF : MonoBehaviour
{
	public float _blurSpread;
}

public class WorldPlaneFog : MonoBehaviour
{
	public Color32 _startFogColor;
	public Color32 _endFogColor;
	public float _startZ;
	public float _endZ;
	public float _blurStartZ;
	public float _blurEndZ;
}

public class PidBlackHole : MonoBehaviour
{
	public Vector3 _blackHoleOffset;
	public float _blackHoleDistortMin;
	public float _blackHoleDistortMax;
	public float _blackHoleDistortPower;
	public Vector2 _noiseScaleA;
	public Vector2 _noiseScaleB;
	public float _blackHoleSchwarzschildMin;
	public float _blackHoleSchwarzschildMax;
	public float _blackHoleSchwarzschildPower;
	public float _blackHoleTwistMin;
	public float _blackHoleTwistMax;
	public float _blackHoleTwistPower;
	public float _blackHoleTwistSpeed;
	public float _blackHoleTwistFactor;
	public float _blackHolePullMin;
	public float _blackHolePullMax;
	public float _blackHolePullPower;
}
