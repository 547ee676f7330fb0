/*
 * Moves a Wheelbot through the air, switching between levitating and a grounded idle pose when the
 * gap between floor and ceiling is too small. The TightSpace property decides this with four
 * raycasts. Enter and Update keep the animation, ground state, collision height and collision
 * sphere in line with the tight flag. In a beam, or in a burst beam when not tight, the speed
 * comes from that beam. Otherwise the Wheelbot falls and switches to PatrolState when it lands.
 * LateUpdate caps the position near the top of upward clamped beams, and the looping levitation
 * sound is released on Exit or Destroy.
 */
using UnityEngine;

public class WheelbotInAirState : EnemyState
{
    private bool _tight;
    private bool _inBeam;
    private AudioObject _audioObjectLevitate;

    public WheelbotInAirState(IntelligentEnemy enemy)
        : base(enemy)
    { }

    // Check if a tight space.
    private bool TightSpace
    {
        get
        {
            // Start as infinities, so a missing hit above or below makes the gap infinite and the
            // space never counts as tight.
            float upHeight = float.PositiveInfinity;
            float downHeight = float.NegativeInfinity;

            // Only colliders on the Static and Dynamic layers are hit.
            int raycastLayerMask = (1 << LayerMask.NameToLayer("Static")) | (1 << LayerMask.NameToLayer("Dynamic"));

            Ray ray;
            ray = new Ray();

            ray.direction = Vector3.up;
            // Rays go straight up and down from the box's left and right edges at its centre
            // height, each reaching 5 units.
            ray.origin = this._enemy._aabb._position - new Vector3(this._enemy._aabb._extents.x, 0, 0);
            RaycastHit hit;
            bool hitSomething = Physics.Raycast(ray, out hit, 5f, raycastLayerMask);
            if (hitSomething)
            {
                upHeight = Mathf.Min(hit.point.y, upHeight);
            }

            ray.origin = this._enemy._aabb._position + new Vector3(this._enemy._aabb._extents.x, 0, 0);
            hitSomething = Physics.Raycast(ray, out hit, 5f, raycastLayerMask);
            if (hitSomething)
            {
                upHeight = Mathf.Min(hit.point.y, upHeight);
            }

            ray.direction = Vector3.down;
            ray.origin = this._enemy._aabb._position - new Vector3(this._enemy._aabb._extents.x, 0, 0);
            hitSomething = Physics.Raycast(ray, out hit, 5f, raycastLayerMask);
            if (hitSomething)
            {
                downHeight = Mathf.Max(hit.point.y, downHeight);
            }

            ray.origin = this._enemy._aabb._position + new Vector3(this._enemy._aabb._extents.x, 0, 0);
            hitSomething = Physics.Raycast(ray, out hit, 5f, raycastLayerMask);
            if (hitSomething)
            {
                downHeight = Mathf.Max(hit.point.y, downHeight);
            }

            // Uses the lowest ceiling and highest floor found. A ceiling at 3.0 over a floor at
            // 2.0 gives a gap of 1.0, which is below 1.2, so the space is tight.
            if ((upHeight - downHeight) < 1.2f)
            {
                return true;
            }

            return false;
        }
    }

    public override EnemyStateID GetStateID()
    {
        return EnemyStateID.InAirState;
    }

    public override void Enter(float t, float dt, EnemyStateID oldStateID)
    {
        // Outside a tight space, the Wheelbot levitates with the sphere enabled and a collision
        // top of 1.5 times its x scale. Inside one, it only switches to idle.
        if (!this.TightSpace)
        {
            this._tight = false;

            ((WheelBot)this._enemy).UpdateCollisionSphere(true);

            this._enemy.CrossFadeAnim("levitate", 0.2f);

            this._inBeam = (this._enemy._currentBeam != null) || (this._enemy._currentBurstBeam != null); // Burst beam is also there.

            this._enemy._collision._ongroundState = false;

            float scale = this._enemy.transform.localScale.x;

            this._enemy._targetCollisionMax.y = 1.5f * scale;
        }
        else
        {
            this._enemy.CrossFadeAnim("idle", 0.2f);
            this._tight = true;
        }

        // The levitation loop plays in both cases, and Exit and Destroy release it.
        this._audioObjectLevitate = MM.Get._audioManager.PlaySound(((WheelBot)this._enemy)._audioLevitate, true, this._enemy.transform);
    }

    public override void Exit(float t, float dt, EnemyStateID newStateID)
    {
        // Only the levitating case restores ground state and the small box here; the tight case
        // already has them.
        if (!this._tight)
        {
            // Restores the ground state, a collision top of 1 times the scale, and the sphere
            // disabled.
            this._enemy._collision._ongroundState = true;

            float scale = this._enemy.transform.localScale.x;

            this._enemy._targetCollisionMax.y = 1f * scale;

            ((WheelBot)this._enemy).UpdateCollisionSphere(false);
        }

        AudioObject.Release(ref _audioObjectLevitate);
    }

    public override void Destroy()
    {
        // Stop sound if in progress.
        AudioObject.Release(ref _audioObjectLevitate);
    }

    public override void Update(float t, float dt)
    {
        // Speed starts each frame from the stored burst-beam speed, which this class writes only
        // while in a burst beam.
        this._enemy._speed = ((WheelBot)this._enemy)._burstBeamSpeed;

        bool tightSpace = this.TightSpace;

        // Space becoming free applies the same levitation setup as Enter.
        if (this._tight && !tightSpace)
        {
            this._enemy.CrossFadeAnim("levitate", 0.2f);

            this._enemy._collision._ongroundState = false;

            this._inBeam = (this._enemy._currentBeam != null) || (this._enemy._currentBurstBeam != null); // Burst beam is also there.

            float scale = this._enemy.transform.localScale.x;

            this._enemy._targetCollisionMax.y = 1.5f * scale;

            ((WheelBot)this._enemy).UpdateCollisionSphere(true);
        }
        else if (!this._tight && tightSpace)
        {
            // Space becoming tight switches to the grounded idle setup.
            this._inBeam = false;
            this._enemy.CrossFadeAnim("idle", 0.2f);
            this._enemy._collision._ongroundState = true;

            float scale = this._enemy.transform.localScale.x;

            this._enemy._targetCollisionMax.y = 1f * scale;

            ((WheelBot)this._enemy).UpdateCollisionSphere(false);
        }

        // The flag is updated only after both transition checks, so each check compares against
        // the previous frame.
        this._tight = tightSpace;

        // In a tight space a burst beam is ignored, but a normal beam still moves the Wheelbot.
        if (this._enemy._currentBeam != null || (this._enemy._currentBurstBeam != null && !this._tight)) // Burst beam is also there.
        {
            if (this._enemy._currentBurstBeam != null)
            {
                WheelBot wb = (WheelBot)this._enemy;
                wb._burstBeamSpeed = (this._enemy._currentBurstBeam._dir * this._enemy._currentBurstBeam._speed);
                this._enemy._speed = wb._burstBeamSpeed;
            }
            else
            {
                // A normal beam's speed is added on top of the stored burst-beam speed.
                this._enemy._speed += this._enemy._currentBeam.GetBeamSpeed(this._enemy._aabb._position, 3f, 2f);
            }

            // Entering a beam restarts the levitation clip and enables the sphere, unless the
            // space is tight.
            if (!this._inBeam && !this._tight)
            {
                this._inBeam = true;
                this._enemy.CrossFadeAnim("levitate", 0.2f);
                ((WheelBot)this._enemy).UpdateCollisionSphere(true);
            }
        }
        else
        {
            if (this._inBeam && !this._tight)
            {
                this._enemy.CrossFadeAnim("levitate", 0.2f);
                ((WheelBot)this._enemy).UpdateCollisionSphere(true);
            }
            this._inBeam = false;

            // With no usable beam, the Wheelbot falls, starting from the stored burst-beam speed.
            this._enemy.Fall(19.6f, 9.8f);

            // A positive vertical collision counts as landing. It plays the land clip redirecting
            // to idle, switches to PatrolState and plays the land sound.
            if (this._enemy._collision.GetVerticalCollision() > 0f)
            {
                this._enemy._isLanding = true;
                this._enemy.blendInAnimPlusRedirect("land", "idle", 0.2f, 0f);
                this._enemy.SetState(EnemyStateID.PatrolState);

                MM.Get._audioManager.PlaySound(((WheelBot)this._enemy)._audioLand, false, this._enemy._aabb._position);
            }
        }
    }

    public void LateUpdate(float t, float dt)
    {
        // Only non-tight Wheelbots in a clamped beam are capped.
        if (this._enemy._currentBeam != null && !_tight && _enemy._currentBeam._clampAtEdge)
        {
            Vector3 pos = this._enemy._currentBeam.GetTopPoint();
            Vector3 beamDir = this._enemy._currentBeam._dir;
            float dotUp = Vector3.Dot(beamDir, Vector3.up);

            if (dotUp > 0f)
            {
                // The shake swings between 0 and 0.25 below the beam's top point.
                float shakeOffset = (0.5f + 0.5f * Mathf.Sin(t * 5f)) * 0.25f;

                Vector3 diff = this._enemy._aabb._position - (pos - beamDir * shakeOffset);

                float dp = Vector3.Dot(beamDir, diff);

                // Only an overshoot of less than 1 along the beam is pulled back, so a Wheelbot
                // far beyond the limit is left as it is. With the beam pointing up, a limit at y
                // 9.75 and the Wheelbot at y 10.1, it moves back to y 9.75.
                if (dp > 0 && dp < 1)
                {
                    this._enemy._aabb._position -= Vector3.Project(diff, beamDir);
                }
            }
        }
    }
}
