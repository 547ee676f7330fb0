/*
 * Contract for per-player vibration values, advanced by a time step.
 */
using UnityEngine;

public interface IControllerVibration
{
    void Update(float dt);
    Vector2 GetVibration(int player);
}
