/*
 * On entry, stops the enemy and crossfades to the idle_high animation; as soon as the enemy is in
 * a beam, it switches to the in-air state.
 */
using UnityEngine;

public class EnemyIdleState : EnemyState
{
    public EnemyIdleState(IntelligentEnemy enemy) : base(enemy)
    {
    }

    public override EnemyStateID GetStateID()
    {
        return EnemyStateID.IdleState;
    }

    public override void Enter(float t, float dt, EnemyStateID oldStateID)
    {
        this._enemy._speed = new Vector3(0f, 0f, 0f);
        this._enemy.animation.CrossFade("idle_high", 0.1f);
    }

    public override void Exit(float t, float dt, EnemyStateID newStateID)
    {
    }

    public override void Update(float t, float dt)
    {
        if (this._enemy._currentBeam != null)
        {
            this._enemy.SetState(EnemyStateID.InAirState);
        }
    }

    private const float LOOK_TIME = 4f;

    private float _gravity;

    private bool _lookDown;
}
