using UnityEngine;

/// <summary>
/// List of all possible enemy states
/// </summary>
public enum EnemyStateID
{
    /// <summary>
    /// NoState is -1, so CommandState is 0, the default value for the enum.
    /// </summary>
    NoState = -1,
    CommandState,
    PatrolState,
    IdleState,
    InAirState,
    ShootBeamState,
    ResetState
}
