/*
 * Runs an enemy through a looping list of commands, each carried out by the action registered for
 * that command's ID. Actions are registered once through SetupAction, and commands are queued with
 * AddCommand. Enter starts the command at the current index, and Update polls the running action
 * each frame. When the action reports DONE, the next frame exits it, enters the action for the
 * following command and advances the index, wrapping to the start. FAILED sends the enemy to
 * ResetState instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyCommandState : EnemyState
{
    private IList<EnemyCommand> _commandList;
    /// <summary>
    /// Holds one action instance per command ID, so commands sharing an ID reuse it, which is why
    /// SwitchCommand calls SetCommand before Enter.
    /// </summary>
    private Dictionary<EnemyCommand.ID, EnemyAction> _actions;
    private int _index;
    private EnemyAction _currentAction;
    /// <summary>
    /// Status returned by the previous Update; it is only acted on at the start of the next frame.
    /// </summary>
    private EnemyAction.Status _lastFrameActionStatus;

    public EnemyCommandState(IntelligentEnemy enemy) : base(enemy)
    {
        this._commandList = new List<EnemyCommand>();
        this._actions = new Dictionary<EnemyCommand.ID, EnemyAction>();
        this._index = 0;
    }

    public override EnemyStateID GetStateID()
    {
        return EnemyStateID.CommandState;
    }

    public void AddCommand(EnemyCommand ec)
    {
        this._commandList.Add(ec);
    }

    public void ClearCommands()
    {
        this._commandList.Clear();
        this._index = 0;
    }

    public override void Enter(float t, float dt, EnemyStateID oldStateID)
    {
        // Requires at least one queued command, since the list is indexed directly; passing null
        // as the old command means no action Exit runs.
        this._currentAction = this.SwitchCommand(this._commandList[this._index], null);
        this._lastFrameActionStatus = EnemyAction.Status.PENDING;
    }

    public override void Exit(float t, float dt, EnemyStateID newStateID)
    {
    }

    public override void Update(float t, float dt)
    {
        if (this._lastFrameActionStatus != EnemyAction.Status.PENDING)
        {
            if (this._lastFrameActionStatus == EnemyAction.Status.FAILED)
            {
                this._enemy.SetState(EnemyStateID.ResetState);
                return;
            }
            // Example with three commands at index 2: this switches from command 2 to command 0,
            // then the index wraps to 0. If the switch returns null, the old status is kept and
            // the next frame advances again.
            this._currentAction = this.SwitchCommand(this.GetNextCommand(), this.GetCurrentCommand());
            this._index = (this._index + 1) % this._commandList.Count;
        }
        if (this._currentAction != null)
        {
            this._lastFrameActionStatus = this._currentAction.Update(t, dt);
        }
    }

    public EnemyCommand GetCurrentCommand()
    {
        return this._commandList[this._index];
    }

    public EnemyCommand GetNextCommand()
    {
        int nextIndex = (this._index + 1) % this._commandList.Count;
        EnemyCommand nextCommand = null;
        if (nextIndex < this._commandList.Count)
        {
            nextCommand = this._commandList[nextIndex];
        }
        return nextCommand;
    }

    public int GetIndex()
    {
        return this._index;
    }

    public void SetIndex(int i)
    {
        // Wraps the given index into range; with an empty list the integer modulo throws.
        this._index = i % this._commandList.Count;
    }

    public bool SetupAction(EnemyAction ea)
    {
        if (ea == null)
        {
            return false;
        }
        if (this._actions.ContainsKey(ea.GetCommandID()))
        {
            return false;
        }
        this._actions.Add(ea.GetCommandID(), ea);
        return true;
    }

    private EnemyAction SwitchCommand(EnemyCommand newCommand, EnemyCommand oldCommand)
    {
        // Timing comes from PidTimer rather than from the caller's t and dt.
        float t = PidTimer._time;
        float dt = PidTimer._deltaTime;
        if (oldCommand != null)
        {
            EnemyAction oldAction;
            if (!this._actions.TryGetValue(oldCommand.GetID(), out oldAction))
            {
                Debug.LogError("Appropriate action was not found for command with ID " + oldCommand.GetID() + ". How is this possible?");
                // A missing old action stops the switch before the new one is entered.
                return null;
            }
            oldAction.Exit(t, dt, newCommand);
        }
        EnemyAction newAction = null;
        if (newCommand != null)
        {
            if (!this._actions.TryGetValue(newCommand.GetID(), out newAction))
            {
                Debug.LogError("Appropriate action was not found for command with ID " + newCommand.GetID() + ". How is this possible?");
                return null;
            }
            newAction.SetCommand(newCommand);
            newAction.Enter(t, dt, oldCommand);
        }
        return newAction;
    }
}
