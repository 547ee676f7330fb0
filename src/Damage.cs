/*
 * Carries one hit: damage kinds combined as flags, amount, impact velocity and player-targeting
 * switches. The constructors take whole-number amounts and set _onlyPlayer false unless it is
 * given; _ignorePlayer keeps its default.
 */
using System;
using UnityEngine;

[Serializable]
public class Damage
{
    [Flags]
    public enum DamageFlags { None = 0, Explosion = 1, Bullet = 2, Spike = 4, Fire = 8, EnemyTouch = 16, SpotLight = 32, Laser = 64 };
    
    public DamageFlags _type;
    public float _amount;

    public Vector3 _velocity;
    public bool _onlyPlayer;
    public bool _ignorePlayer;


    public Damage(Damage dmg, Vector3 velocity)
    { _type = dmg._type; _amount = dmg._amount; _velocity = velocity; _onlyPlayer = false; }

    public Damage(DamageFlags type, int amount, Vector3 velocity)
    { _type = type; _amount = amount; _velocity = velocity; _onlyPlayer = false; }

    public Damage(DamageFlags type, int amount, Vector3 velocity, bool onlyPlayer)
    { _type = type; _amount = amount; _velocity = velocity; _onlyPlayer = onlyPlayer; }
}
