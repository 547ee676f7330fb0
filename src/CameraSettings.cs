using UnityEngine;

/// <summary>
/// The camera state of one frame, which the camera effects change in place: the tracked point
/// and its speed, the distance of the camera from it along the view axis, the horizontal field of
/// view in degrees, the aspect (width over height) and the camera's rotation.
/// </summary>
public class CameraSettings
{
    public Vector3 TrackLocation;

    public Vector3 TrackedSpeed;

    public float TrackDistance;

    public float FovX;

    public float Aspect;

    public Quaternion Rotation = Quaternion.identity;
}
