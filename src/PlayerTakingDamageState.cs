/*
 * Player state for being hit: enter launches the player upward and plays a hurt animation, and
 * update applies gravity until the player starts falling or, after a short delay, lands.
 */
using UnityEngine;

[System.Serializable]
public class PlayerTakingDamageState : PlayerState
{
    private float _timer = 0.0f;
    private Damage _damage = null;

    public PlayerTakingDamageState( PlayerBase playerBase )
        : base( playerBase ) { }

    public PlayerTakingDamageState() { }

    public void SetDamage(Damage damage) {
        _damage = damage;
    }

    //states
    public override void enter(float t, float dt, PlayerStateID oldState)
    {
        _timer = 0.0f;

        float sign = 0.0f;
        if (_damage != null) {
            if (Mathf.Abs(_damage._velocity.x) < float.Epsilon) sign = 0.0f;
            else sign = Mathf.Sign(_damage._velocity.x);
        }
        sign = 0.0f;

        // With sign 0 the direction normalizes to (0, 1), giving an upward speed of 10. The x
        // component is then replaced by half the current horizontal speed, so a run at 6 becomes
        // (3, 10, 0).
        Vector3 vel = (Vector3.right * sign + Vector3.up * 0.75f).normalized * 10.0f;
        vel.x = _base._speed.x * 0.5f;
        _base._speed = vel;

        //vest
        if (sign == 1.0f && _base._collision.GetHorizontalCollision() == -1) { _base._speed.x = 0.0f; }
        if (sign == -1.0f && _base._collision.GetHorizontalCollision() == 1) { _base._speed.x = 0.0f; }

        if (sign == 0.0f) _base.PlayHurt(PlayerBase.HurtAnimation.front);
        else if (Mathf.Sign(sign) == Mathf.Sign(_base._dir)) _base.PlayHurt(PlayerBase.HurtAnimation.back);
        else _base.PlayHurt(PlayerBase.HurtAnimation.front);
    }    

    public override void exit(float t, float dt, PlayerStateID newState)
    {
        
    }

    public override void update(float t, float dt)
    {
        _timer += dt;
        // Gravity lowers speed.y each frame but never below -INTERNAL_GRAVITY.
        _base._speed.y = Mathf.Max(-_base.INTERNAL_GRAVITY, _base._speed.y - _base.INTERNAL_GRAVITY * dt);

        
        // Collision checks wait just over 0.1 s, so the launch is not cancelled on the frames
        // right after the hit.
        if (_timer > 0.1f + dt)
        {
            if (_base._collision.GetVerticalCollision() < 0 && _base._speed.y > 0)
                _base._speed.y = 0;

            //exit state
            if (_base.IsAlive() && _base._collision.GetVerticalCollision() > 0)
                _base.setState(PlayerStateID.OnGround);
        }

        // Checked every frame regardless of the timer, so downward motion hands over to InAir at
        // once, even after a switch to OnGround in the same frame.
        if (_base._speed.y < 0)
        {
            _base.setState(PlayerStateID.InAir);
        }
    }
}
