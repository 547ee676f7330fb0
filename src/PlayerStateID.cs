using UnityEngine;

/// <summary>
/// This enum contains a listing of all currently possible states that the player state machine can be in.
/// </summary>
public enum PlayerStateID : int
{
    /// <summary>
    /// NoState is explicitly 0, so a default PlayerStateID value means no state.
    /// </summary>
    NoState = 0,
    OnGround,
    InAir,
    ObjInteraction,
    CarryObject,
    TakingDamage,
    Control
}
