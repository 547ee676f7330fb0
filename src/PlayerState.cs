/*
 * Base player state that holds the PlayerBase it drives and offers empty enter, exit and update
 * hooks for subclasses to override.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerState
{
    public PlayerState()
    {
    }

    public PlayerState(PlayerBase playerBase)
    {
        this._base = playerBase;
    }

    public virtual void enter(float t, float dt, PlayerStateID oldState)
    {
    }

    public virtual void exit(float t, float dt, PlayerStateID newState)
    {
    }

    public virtual void update(float t, float dt)
    {
    }

    protected PlayerBase _base;
}
