using UnityEngine;

/// <summary>
/// An interface to describe objects that can take damage
/// </summary>
public interface IDamageable
{
    /// <summary>
    /// Implementers decide how the damage is applied.
    /// </summary>
    void TakeDamage(Damage damage);
}
