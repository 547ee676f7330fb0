/*
 * Moves a Slybot through the air, either carried by a beam or burst beam or falling under Fall,
 * and sends it to ResetState when it leaves a beam or when the time it has spent in beams passes
 * 3. Enter clears the per-visit fields, sets a levitation animation or a fixed collision box, and
 * stops the light idle loop that the reset state starts. While a beam is present, Update calls
 * StartLevitationAnimation, which swaps the clip, the looping sounds and the target collision box
 * only when the chosen clip changes. LateUpdate caps the position near the top of upward clamped
 * beams. Exit and Destroy release both looping sounds.
 */
using UnityEngine;

public class SlybotInAirState : EnemyState
{
    /// <summary>
    /// Grows only while a beam is present, but Update checks it only in the branch with no beam.
    /// The reset fires on the first beam-free frame after more than 3 music-scaled units have been
    /// spent in beams.
    /// </summary>
    private float _fallTimer;
    private bool _inBeam;
    private string _levitationAnimation;
    /// <summary>
    /// Frame countdown that is armed when the Slybot leaves a beam. It is cleared whenever a beam
    /// is present again.
    /// </summary>
    private int _wasInBeamTimer;
    private AudioObject _audioObjectHitRoof;
    private AudioObject _audioObjectLevitate;

    public SlybotInAirState(Slybot enemy)
        : base(enemy)
    { }

    public override EnemyStateID GetStateID()
    {
        return EnemyStateID.InAirState;
    }

    public override void Enter(float t, float dt, EnemyStateID oldStateID)
    {
        _enemy._speed = Vector3.zero;

        // Do not show light in the air.
        _enemy.SetLightConeActive(false);

        // Indicate that the animation hasn't started.
        _levitationAnimation = string.Empty;

        // We haven't fallen yet.
        _fallTimer = 0.0f;

        _audioObjectHitRoof = null;
        _audioObjectLevitate = null;
        _wasInBeamTimer = 0;

        // Check if a beam. Burst beam is also there.
        if ((_enemy._currentBeam != null) || (_enemy._currentBurstBeam != null))
        {
            // When a music box is active, no levitation clip starts and the collision box keeps
            // its previous values.
            _inBeam = true;

            // Play animation if necessary when the music box is not on
            if (!MM.Get._enemyManager.ActiveMusicBox)
            {
                StartLevitationAnimation();
            }
        }
        else
        {
            _inBeam = false;

            // Set a know state.
            _enemy._targetCollisionMin.y = 0.0f;
            _enemy._targetCollisionMin.x = -0.6f;
            _enemy._targetCollisionMax.x = 0.6f;
            _enemy._targetCollisionMax.y = 2.8f;
        }

        // Disable collisions.
        _enemy._collision._ongroundState = false;

        // Stop rattle sound if necessary.
        Slybot slybot = _enemy as Slybot;
        // The light idle loop is stopped and its reference dropped, so leaving the air does not
        // leave it playing.
        if (slybot && slybot._audioObjectLightIdle)
        {
            slybot._audioObjectLightIdle._source.Stop();
            slybot._audioObjectLightIdle = null;
        }
    }

    public override void Exit(float t, float dt, EnemyStateID newStateID)
    {
        _enemy.SetLightConeActive(true);

        // Only a switch to PatrolState is flagged as a landing.
        if (newStateID == EnemyStateID.PatrolState)
        {
            _enemy._isLanding = true;
        }

        // If we are releasing the edy with level reset, we might not have a proper references.

        AudioObject.Release(ref _audioObjectHitRoof);
        AudioObject.Release(ref _audioObjectLevitate);
    }

    public override void Destroy()
    {
        base.Destroy();

        AudioObject.Release(ref _audioObjectHitRoof);
        AudioObject.Release(ref _audioObjectLevitate);
    }

    public override void Update(float t, float dt)
    {
        if ((_enemy._currentBeam != null) || (_enemy._currentBurstBeam != null))
        {
            _inBeam = true;

            _enemy._speed = Vector3.zero;

            // Accumulates in-beam time, which the falling branch compares with 3.
            _fallTimer +=dt * MM.Get._enemyManager.GetMusicMod;

            _wasInBeamTimer = 0;

            // Get the beam speed.
            if (_enemy._currentBurstBeam != null)
            {
                Slybot slybot = _enemy as Slybot;
                // A burst beam replaces the speed outright with direction times speed and stores
                // it on the Slybot. A normal beam adds its speed to the zeroed speed instead.
                slybot._burstBeamSpeed = _enemy._currentBurstBeam._dir * _enemy._currentBurstBeam._speed;
                _enemy._speed = slybot._burstBeamSpeed;
            }
            else if (_enemy._currentBeam != null)
            {
                _enemy._speed += _enemy._currentBeam.GetBeamSpeed(_enemy._aabb._position, 3f, 2f);
            }

            // Play animation if necessary when the music box is not on
            if (!MM.Get._enemyManager.ActiveMusicBox)
            {
                StartLevitationAnimation();
            }
        }
        else
        {
            // If we are now out of beam.
            if (_inBeam && !MM.Get._enemyManager.ActiveMusicBox)
            {
                // _inBeam is never cleared here, so this runs on every beam-free frame unless a
                // music box is active. The box height of 3.0 differs from the 2.8 that Enter sets.
                _enemy._targetCollisionMin.y = 0.0f;
                _enemy._targetCollisionMin.x = -0.6f;
                _enemy._targetCollisionMax.x = 0.6f;
                _enemy._targetCollisionMax.y = 3.0f;

                // The countdown is armed only when it is not already running. The fifth beam-free
                // Update after leaving the beam brings it from 5 to 0 and triggers ResetState.
                if (_wasInBeamTimer <= 0)
                {
                    _wasInBeamTimer = 5;
                }
            }

            if (_wasInBeamTimer > 0)
            {
                _wasInBeamTimer--;
                if (_wasInBeamTimer == 0)
                {
                    _enemy.SetState(EnemyStateID.ResetState);
                }
            }

            // Fall.
            _enemy.Fall(19.6f, 9.8f);

            // If we have fallen so much that there is no beam, reset command.
            if (_fallTimer > 3.0f)
            {
                // Uses the in-beam time gathered before the beam was lost.
                Debug.LogWarning("Slybot fell for too long");
                _enemy.SetState(EnemyStateID.ResetState);
            }
        }
    }

    private void StartLevitationAnimation()
    {
        string anim = string.Empty;
        int anim_index = 1;

        // A dot product above 0.5 means the beam points within 60 degrees of straight up.
        bool nearMid = Vector3.Dot(_enemy._beamDir, Vector3.up) > 0.5f; // Dominantly upwards direction.

        anim = "levitate_up";

        // If the beam is dominantly up and we are close the beam edge (collision system.)
        if (nearMid)
        {
            // Against an upward beam, a negative vertical collision selects the roof-hit clip.
            if (_enemy._collision.GetVerticalCollision() < 0.0f)
            {
                anim = "collide_up";
            }

            anim_index = 1;
        }

        // No animation change, do not do anything.
        if (anim != _levitationAnimation)
        {
            // Enter sets this to empty and every chosen clip name is non-empty, so the first call
            // always applies a clip.
            _levitationAnimation = anim;

            _enemy.CrossFadeAnim(_levitationAnimation, 0.5f);

            // Each sound starts when its clip is chosen and is released when the other clip takes
            // over, so at most one of the two loops is held here.
            if (_levitationAnimation.Equals("collide_up"))
            {
                _audioObjectHitRoof = MM.Get._audioManager.PlaySound(((Slybot)_enemy)._audioHitRoof, true, _enemy._graphics);
            }
            else
            {
                AudioObject.Release(ref _audioObjectHitRoof);
            }

            if (_levitationAnimation.Equals("levitate_up"))
            {
                _audioObjectLevitate = MM.Get._audioManager.PlaySound(((Slybot)_enemy)._audioLevitate, true, _enemy._graphics);
            }
            else
            {
                AudioObject.Release(ref _audioObjectLevitate);
            }

            // Up or mid: Collision volume goes up.
            if (anim_index == 1 || anim_index == 3)
            {
                // Raises the collision box floor to 0.2 and its top to 3.
                _enemy._targetCollisionMin.x = -0.6f;
                _enemy._targetCollisionMin.y = 0.2f;
                _enemy._targetCollisionMax.x = 0.6f;
                _enemy._targetCollisionMax.y = 3f;
            }
            else if (anim_index == 2) // Down collision shifts down
            {
                _enemy._targetCollisionMin.x = -0.93f;
                _enemy._targetCollisionMin.y = 0.9f;
                _enemy._targetCollisionMax.x = 0.93f;
                _enemy._targetCollisionMax.y = 2.8f;
            }
            else if (anim_index == 0)
            {
                _enemy._targetCollisionMin.x = -0.45f;
                _enemy._targetCollisionMin.y = 0.9f;
                _enemy._targetCollisionMax.x = 0.45f;
                _enemy._targetCollisionMax.y = 2.8f;
            }
        }
    }

    public void LateUpdate(float t, float dt)
    {
        if (_enemy._currentBeam != null && _enemy._currentBeam._clampAtEdge)
        {
            Vector3 pos = _enemy._currentBeam.GetTopPoint();
            Vector3 beamDir = _enemy._currentBeam._dir;
            float dotUp = Vector3.Dot(beamDir, Vector3.up);

            if (dotUp > 0f)
            {
                // Oscillates between 0 and 0.25. The sine term maps into [0, 1] and is then scaled
                // by 0.25.
                float shakeOffset = (0.5f + 0.5f * Mathf.Sin(t * 5f)) * 0.25f;

                Vector3 diff = _enemy._aabb._position - (pos - beamDir * shakeOffset);

                if (Vector3.Dot(beamDir, diff) > 0)
                {
                    // Removes the overshoot along the beam, so the Slybot rests on that limit.
                    // With the beam pointing up, a top at y 10, a shake of 0.25 and the Slybot at
                    // y 10.1, it ends at y 9.75.
                    _enemy._aabb._position -= Vector3.Project(diff, beamDir);
                }
            }
        }
    }
}
