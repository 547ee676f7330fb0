/*
 * Moves the player into place for an interaction in two passes through the same state. On the
 * first enter, a control queue is built that turns the player, runs to the object's x position,
 * may set the target rotation, idles briefly and then calls Execute. Execute flags the state as
 * executed and sets it again, so the second enter reads the animation from the object. update then
 * slides the player the rest of the way, starts the animation and the object's interaction once,
 * and returns to OnGround when the animation ends.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerObjInteractionState : PlayerState
{
    public PlayerObjInteractionState(PlayerBase playerBase)
        : base(playerBase)
    {
    }

    public PlayerObjInteractionState()
    {
    }

    public override void update(float t, float dt)
    {
        // With no interacting object there is nothing to reach, so the player returns to ground
        // control once the current animation stops.
        if (_base._interactingObject == null && !_base._animation.IsPlaying(this._anim))
        {
            _base.setState(PlayerStateID.OnGround);
            return;
        }
        if (_base._interactingObject != null)
        {
            if (_base._interactingObject is InteractableTriggerObj)
            {
                InteractableTriggerObj i = (InteractableTriggerObj)_base._interactingObject;
                // Rotation is copied from the object every frame until the player is in place, and
                // is left alone after that.
                if (i.hasTargetRotation() && !this._inPlace)
                {
                    _base.transform.rotation = _base._targetRot = i.getTargetRotation();
                }
            }
            // Slides at 3 units per second: dt 0.02 gives a step of 0.06, so a gap of 0.5 shrinks
            // by 0.06 each frame, while a gap of 0.04 snaps straight to the object's x.
            float step = 3f * dt;
            float distance = _base._interactingObject.getXpos() - _base._aabb._position.x;
            if (step < Mathf.Abs(distance))
            {
                _base._aabb._position.x = _base._aabb._position.x + step * Mathf.Sign(distance);
            }
            else
            {
                _base._aabb._position.x = _base._interactingObject.getXpos();
                // _inPlace guards this block, so the animation and StartInteracting fire only on
                // the first frame the player reaches the object.
                if (!this._inPlace)
                {
                    if (!string.IsNullOrEmpty(this._anim))
                    {
                        _base.blendInAnimPlusRedirect(this._anim, "temp_idle", 0.1f, 0.1f);
                    }
                    ((InteractableTriggerObj)_base._interactingObject).StartInteracting(_base);
                }
                this._inPlace = true;
            }
            // The finish check runs only after arrival, so an animation ending during the slide
            // does not end the state.
            if (this._inPlace && !_base._animation.IsPlaying(this._anim))
            {
                UnityEngine.Debug.Log("Done animation!");
                _base.setState(PlayerStateID.OnGround);
            }
            return;
        }
    }

    private void Execute()
    {
        // Set before setState so that the next enter for this state takes the in-place branch
        // instead of queuing the approach again.
        this._executed = true;
        _base.ControlClearQueue();
        _base.ControlEnd();
        _base.setState(PlayerStateID.ObjInteraction);
    }

    public override void enter(float t, float dt, PlayerStateID oldState)
    {
        if (!this._executed)
        {
            _base.ControlClearQueue();
            _base.ControlStart(null, false);
            // Skips the turn and the run when the player is already within 0.001 of the object's
            // x.
            bool needsMove = Mathf.Abs(_base._newPosition.x - _base._interactingObject.getXpos()) > 0.001f;
            if (needsMove)
            {
                // Sign of the player's x minus the object's x. For example, a player at 5 and an
                // object at 3 give +1, which is passed to TurnToDirection.
                float dir_p = Mathf.Sign(_base._newPosition.x - _base._interactingObject.getXpos());
                _base.ControlEnqueue(new ActionEvent(delegate()
                {
                    _base.TurnToDirection(dir_p);
                }));
                _base.ControlRunTo(null, new Vector3(_base._interactingObject.getXpos(), _base._newPosition.y));
                if (_base._interactingObject is InteractableTriggerObj)
                {
                    InteractableTriggerObj i = (InteractableTriggerObj)_base._interactingObject;
                    if (i.hasTargetRotation())
                    {
                        // The queued action reads _interactingObject again when it runs, rather
                        // than using i.
                        _base.ControlEnqueue(new ActionEvent(delegate()
                        {
                            _base._targetRot = ((InteractableTriggerObj)_base._interactingObject).getTargetRotation();
                        }));
                    }
                }
            }
            // The short idle and the Execute callback are queued whether or not a move was needed,
            // so every approach ends in Execute.
            _base.ControlIdle(null, 0.25f);
            _base.ControlEnqueue(new ActionEvent(new ScriptEvent.ScriptEventCallback(this.Execute)));
        }
        else
        {
            _base.CrossFadeAnim("temp_idle", 0.1f);
            _base._speed = Vector3.zero;
            this._inPlace = false;
            if (_base._interactingObject)
            {
                this._anim = ((InteractableTriggerObj)_base._interactingObject).getPlayerAnimation(_base);
            }
            else
            {
                // Without an object, _anim is set to empty rather than kept from an earlier
                // interaction.
                this._anim = string.Empty;
            }
            return;
        }
    }

    public override void exit(float t, float dt, PlayerStateID newState)
    {
        if (this._executed)
        {
            this._executed = false;
            // Restores the standing box (0.8 wide, 1.5 tall) and a facing of 90 degrees times _dir
            // about Y, for example -90 when _dir is -1.
            _base._targetCollisionMin = new Vector3(-0.4f, 0f, 0f);
            _base._targetCollisionMax = new Vector3(0.4f, 1.5f, 0f);
            _base._targetRot = Quaternion.AngleAxis(90f * _base._dir, Vector3.up);
        }
    }

    private PlayerObjInteractionState.UPDATOR updator;

    private string _animation;

    private string _anim;

    private bool _inPlace;

    private bool _executed;

    [Serializable]
    public delegate void UPDATOR(float t, float dt);
}
