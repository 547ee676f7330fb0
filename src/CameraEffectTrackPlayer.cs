/*
 * Makes the camera follow the player that the player manager reports as camera controller. Each
 * update, UpdateModifier reads that player's camera centre and derives a speed from the change. It
 * snaps with zero speed when the controller changes or the player is slow-teleported.
 * ApplyModifier blends the resulting location and speed into the settings. It leaves the settings
 * alone until a controller has been seen.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraEffectTrackPlayer : CameraEffect, ICloneable
{
    private Vector3 _trackedPlayerLocation;
    
    private Vector3 _currLocation;
    
    private Vector3 _currSpeed;
    
    private PlayerBase _lastControllingPlayer;
    
    /// <summary>
    /// Set once a non-null controller is found after Attach; it gates ApplyModifier.
    /// </summary>
    private bool _updated;

    public CameraEffectTrackPlayer()
    {
    }

    public override bool Attach()
    {
        if (base.Attach())
        {
            _updated = false;
            // Clearing the last controller sends the next UpdateModifier down the
            // controller-change path, so the camera snaps.
            _lastControllingPlayer = null;
            return true;
        }
        return false;
    }

    public override void UpdateModifier(float dt)
    {
        PlayerBase cameraController = MM.Get._playerManager.GetCameraController();
        if (cameraController != _lastControllingPlayer)
        {
            // Snaps to the new controller with zero speed. The early return keeps this frame from
            // computing a speed from the jump.
            if (cameraController != null)
            {
                _updated = true;
                _trackedPlayerLocation = (_currLocation = cameraController.GetCameraCenter());
            }
            _currSpeed = Vector3.zero;
            _lastControllingPlayer = cameraController;
            return;
        }
        if (_lastControllingPlayer == null)
        {
            _currSpeed = Vector3.zero;
            return;
        }
        // While a level is loading, the last tracked location is kept.
        if (_lastControllingPlayer != null && !MM.Get._gameManager.IsLoadingALevel)
        {
            _trackedPlayerLocation = _lastControllingPlayer.GetCameraCenter();
        }
        // A slow teleport moves the camera all the way without reporting speed, so effects that
        // read the speed do not react to the jump.
        if (_lastControllingPlayer != null && _lastControllingPlayer.WasSlowTeleported())
        {
            Vector3 jump = _trackedPlayerLocation - _currLocation;
            _currSpeed = Vector3.zero;
            _currLocation += jump;
        }
        else
        {
            // The tracked location is taken in full on each update, and speed is delta / dt.
            // Example: 0.5 units in 0.02 s gives 25. An infinite or zero dt gives zero speed
            // instead of a division.
            Vector3 delta = _trackedPlayerLocation - _currLocation;
            if (float.IsInfinity(dt) || dt == 0f)
            {
                _currSpeed = Vector3.zero;
            }
            else
            {
                _currSpeed = delta / dt;
            }
            _currLocation += delta;
        }
    }

    public override void ApplyModifier(CameraSettings settings, float lerpFactor)
    {
        if (_updated)
        {
            settings.TrackLocation = _currLocation * lerpFactor + settings.TrackLocation * (1f - lerpFactor);
            settings.TrackedSpeed = _currSpeed * lerpFactor + settings.TrackedSpeed * (1f - lerpFactor);
            // The rotation is reset to identity regardless of lerpFactor.
            settings.Rotation = Quaternion.identity;
        }
    }

    public override CameraEffect Clone()
    {
        return (CameraEffect)MemberwiseClone();
    }
}
