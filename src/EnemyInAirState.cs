/*
 * Zeroes the enemy's speed on entry and exit and crossfades to levitate over 0.3 seconds; its
 * Update does nothing, so it never changes state on its own.
 */
using UnityEngine;

public class EnemyInAirState : EnemyState
{
    public EnemyInAirState(IntelligentEnemy enemy) : base(enemy)
    {
    }

    public override EnemyStateID GetStateID()
    {
        return EnemyStateID.InAirState;
    }

    public override void Enter(float t, float dt, EnemyStateID oldStateID)
    {
        this._enemy._speed = new Vector3(0f, 0f, 0f);
        this._enemy.animation.CrossFade("levitate", 0.3f);
    }

    public override void Exit(float t, float dt, EnemyStateID newStateID)
    {
        this._enemy._speed = Vector3.zero;
    }

    public override void Update(float t, float dt)
    {
    }

    private const float LOOK_TIME = 4f;

    private float _gravity;

    private bool _lookDown;
}
