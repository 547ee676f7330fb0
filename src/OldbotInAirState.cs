/*
 * Drives an Oldbot while it is off the ground, either held by a beam or falling. Enter records
 * whether a beam or burst beam holds the enemy and picks levitation or falling visuals. Update
 * then applies beam velocity each frame, or gravity once the beam is gone, and sends the enemy to
 * ResetState five updates after it leaves a beam or three seconds after it was last in one.
 * StartLevitationAnimation picks a clip from the beam direction and from wall or ceiling contact,
 * and LateUpdate keeps the enemy from rising past the top of a clamping beam. The light cone is
 * off for the whole state and is switched back on in Exit.
 */
using UnityEngine;

public class OldbotInAirState : EnemyState
{
    private float _fallStart;
    /// <summary>
    /// True while a beam or burst beam held the enemy on the last update; a change in it drives the
    /// fall transition and the levitate sound.
    /// </summary>
    private bool _inBeam;
    private string _levitationAnimation;
    private bool _isExiting;
    private float _waitTimer;
    /// <summary>
    /// Number of updates left before ResetState after leaving a beam; 0 means no countdown is
    /// running.
    /// </summary>
    private int _wasInBeamTimer;

    public OldbotInAirState(Oldbot enemy) : base(enemy)
    {
    }

    public override EnemyStateID GetStateID()
    {
        return EnemyStateID.InAirState;
    }

    public override void Enter(float t, float dt, EnemyStateID oldStateID)
    {
        this._enemy._speed = Vector3.zero;
        this._enemy.SetLightConeActive(false);
        this._levitationAnimation = string.Empty;
        this._isExiting = false;
        this._waitTimer = 0f;
        this._wasInBeamTimer = 0;
        // Start of the three-second fall timeout, moved forward on every update spent in a beam.
        this._fallStart = t;
        if (this._enemy._currentBeam != null || this._enemy._currentBurstBeam != null)
        {
            ((Oldbot)this._enemy).SetLevitateSound(true);
            this._inBeam = true;
            if (!MM.Get._enemyManager.ActiveMusicBox)
            {
                this.StartLevitationAnimation();
            }
        }
        else
        {
            this._inBeam = false;
            // Falling uses a collision box 1.8 wide and 2.9 tall.
            this._enemy.CrossFadeAnim("fall_beam");
            ((Oldbot)this._enemy)._targetCollisionMin.y = 0f;
            ((Oldbot)this._enemy)._targetCollisionMin.x = -0.9f;
            ((Oldbot)this._enemy)._targetCollisionMax.x = 0.9f;
            ((Oldbot)this._enemy)._targetCollisionMax.y = 2.9f;
        }
        this._enemy._collision._ongroundState = false;
    }

    public override void Exit(float t, float dt, EnemyStateID newStateID)
    {
        this._enemy.SetLightConeActive(true);
        ((Oldbot)this._enemy).SetHitRoofSound(false);
        ((Oldbot)this._enemy).SetLevitateSound(false);
    }

    public override void Update(float t, float dt)
    {
        // This class writes _burstBeamSpeed only while a burst beam is present, so its last value
        // keeps being applied here after that beam is gone.
        this._enemy._speed = ((Oldbot)this._enemy)._burstBeamSpeed;
        if (this._isExiting)
        {
            this._waitTimer -= dt * MM.Get._enemyManager.GetMusicMod;
            if (this._waitTimer <= 0f)
            {
                this._enemy.SetState(EnemyStateID.ResetState);
            }
        }
        else if (this._enemy._currentBeam != null || this._enemy._currentBurstBeam != null)
        {
            if (!this._inBeam)
            {
                ((Oldbot)this._enemy).SetLevitateSound(true);
            }
            this._inBeam = true;
            this._fallStart = t;
            this._wasInBeamTimer = 0;
            if (this._enemy._currentBurstBeam != null)
            {
                ((Oldbot)this._enemy)._burstBeamSpeed = this._enemy._currentBurstBeam._dir * this._enemy._currentBurstBeam._speed;
                this._enemy._speed = ((Oldbot)this._enemy)._burstBeamSpeed;
            }
            else if (this._enemy._currentBeam != null)
            {
                this._enemy._speed += this._enemy._currentBeam.GetBeamSpeed(this._enemy._aabb._position, 3f, 2f);
            }
            if (!MM.Get._enemyManager.ActiveMusicBox)
            {
                this.StartLevitationAnimation();
            }
        }
        else
        {
            if (this._inBeam)
            {
                this._inBeam = false;
                this._levitationAnimation = string.Empty;
                this._enemy.CrossFadeAnim("fall_beam");
                ((Oldbot)this._enemy)._targetCollisionMin.y = 0f;
                ((Oldbot)this._enemy)._targetCollisionMin.x = -0.9f;
                ((Oldbot)this._enemy)._targetCollisionMax.x = 0.9f;
                ((Oldbot)this._enemy)._targetCollisionMax.y = 2.9f;
                // Returns at once on the frame the beam is lost; the countdown then runs 4, 3, 2,
                // 1, 0 over the next five updates and resets the enemy unless a beam catches it
                // again.
                this._wasInBeamTimer = 5;
                ((Oldbot)this._enemy).SetLevitateSound(false);
                return;
            }
            if (this._wasInBeamTimer > 0)
            {
                this._wasInBeamTimer--;
                if (this._wasInBeamTimer == 0)
                {
                    this._enemy.SetState(EnemyStateID.ResetState);
                }
            }
            this._enemy.Fall(19.6f, 9.8f);
            // Example: entered at t = 10 with no beam, the enemy is reset on the first update
            // after t = 13.
            if (t - this._fallStart > 3f)
            {
                this._enemy.SetState(EnemyStateID.ResetState);
            }
        }
    }

    private void StartLevitationAnimation()
    {
        string levitationAnimation = string.Empty;
        int direction = 1;
        // A beam direction with y above 0.5 counts as up and one below -0.5 as down; otherwise it
        // is sideways, and the enemy's facing compared with the sign of beam x picks forward or
        // back. Direction codes 1, 3, 2 and 0 mark these cases.
        if (this._enemy._beamDir.y > 0.5f)
        {
            if (this._enemy._collision.GetVerticalCollision() < 0f)
            {
                levitationAnimation = "colide_up";
                ((Oldbot)this._enemy).SetHitRoofSound(true);
            }
            else
            {
                levitationAnimation = "levitate_up";
                ((Oldbot)this._enemy).SetHitRoofSound(false);
            }
            direction = 1;
        }
        else if (this._enemy._beamDir.y < -0.5f)
        {
            if (this._enemy._collision.GetVerticalCollision() > 0f)
            {
                levitationAnimation = "levitate_up";
                ((Oldbot)this._enemy).SetHitRoofSound(true);
            }
            else
            {
                levitationAnimation = "levitate_up";
                ((Oldbot)this._enemy).SetHitRoofSound(false);
            }
            direction = 3;
        }
        else if (this._enemy._direction == Mathf.Sign(this._enemy._beamDir.x))
        {
            // When the horizontal collision value equals the sign of -beamDir.x, the name stays
            // empty and the current clip is kept.
            if (this._enemy._collision.GetHorizontalCollision() == Mathf.Sign(-this._enemy._beamDir.x))
            {
                levitationAnimation = string.Empty;
            }
            else
            {
                levitationAnimation = "levitate_forward";
            }
            direction = 2;
        }
        else
        {
            if (this._enemy._collision.GetHorizontalCollision() == Mathf.Sign(-this._enemy._beamDir.x))
            {
                levitationAnimation = string.Empty;
            }
            else
            {
                levitationAnimation = "levitate_back";
            }
            direction = 0;
        }
        // A clip is crossfaded over 0.5 seconds only when its name changes and is not empty, so
        // calling this every frame does not restart it.
        if (levitationAnimation != this._levitationAnimation && levitationAnimation != string.Empty)
        {
            this._levitationAnimation = levitationAnimation;
            this._enemy.CrossFadeAnim(this._levitationAnimation, 0.5f);
            if (direction == 1 || direction == 3)
            {
                ((Oldbot)this._enemy)._targetCollisionMin.y = 0f;
                ((Oldbot)this._enemy)._targetCollisionMin.x = -0.9f;
                ((Oldbot)this._enemy)._targetCollisionMax.x = 0.9f;
                ((Oldbot)this._enemy)._targetCollisionMax.y = 3f;
            }
            else if (direction == 2)
            {
                ((Oldbot)this._enemy)._targetCollisionMin.y = 0f;
                ((Oldbot)this._enemy)._targetCollisionMin.x = -0.9f;
                ((Oldbot)this._enemy)._targetCollisionMax.x = 0.9f;
                ((Oldbot)this._enemy)._targetCollisionMax.y = 3f;
            }
            else if (direction == 0)
            {
                ((Oldbot)this._enemy)._targetCollisionMin.y = 0f;
                ((Oldbot)this._enemy)._targetCollisionMin.x = -0.9f;
                ((Oldbot)this._enemy)._targetCollisionMax.x = 0.9f;
                ((Oldbot)this._enemy)._targetCollisionMax.y = 3f;
            }
        }
    }

    public void LateUpdate(float t, float dt)
    {
        // Clamping only applies to beams flagged _clampAtEdge whose direction has an upward
        // component.
        if (this._enemy._currentBeam != null && this._enemy._currentBeam._clampAtEdge)
        {
            Vector3 topPoint = this._enemy._currentBeam.GetTopPoint();
            Vector3 dir = this._enemy._currentBeam._dir;
            float dot = Vector3.Dot(dir, Vector3.up);
            if (dot > 0f)
            {
                // dAmplitude swings between 0 and 0.25 with sin(5t), so the limit bobs just below
                // the beam's top point.
                float dAmplitude = (0.5f + 0.5f * Mathf.Sin(t * 5f)) * 0.25f;
                Vector3 offset = this._enemy._aabb._position - (topPoint - dir * dAmplitude);
                if (Vector3.Dot(dir, offset) > 0f)
                {
                    // Removes only the part of the offset along the beam and leaves motion across
                    // it. Example: with an upward beam, a limit at y = 10 and the enemy at y =
                    // 10.3, the enemy is moved back to y = 10.
                    this._enemy._aabb._position -= Vector3.Project(offset, dir);
                }
            }
        }
    }
}
