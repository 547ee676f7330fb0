using UnityEngine;

public interface IAttachablePlatform
{
    /// <summary>
    /// This is a dot-product limit that implementers supply for deciding when an attachment holds.
    /// </summary>
    float GetDotLimit();
    /// <summary>
    /// Movement is queried per world point, so a rotating platform can move different points by
    /// different amounts.
    /// </summary>
    Vector3 GetDeltaMovement(Vector3 point);

    /// <summary>
    /// A change in rotation for either attached players or weapons.
    /// </summary>
    /// <param name="point">World position to get the movement for.</param>
    /// <returns>Rotation in world space.</returns>
    Quaternion GetDeltaRotation(Vector3 point);
}
