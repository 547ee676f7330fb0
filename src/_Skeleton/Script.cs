// Skeleton of missing classes: replaced by the real classes of this group.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ScriptEvent
{
	public delegate void ScriptEventCallback();
	public virtual bool Update() { throw new System.NotImplementedException(); }
}

public class ScriptQueue : ScriptEvent
{
	public ScriptQueue Add(params ScriptEvent[] events) { throw new System.NotImplementedException(); }
	public ScriptQueue AddIf(bool condition, ScriptEvent ev) { throw new System.NotImplementedException(); }
	public void Enqueue(ScriptEvent ev) { }
	public ScriptQueue Reset() { throw new System.NotImplementedException(); }
	public void SetListener(ScriptEvent.ScriptEventCallback callback) { }
	public override bool Update() { throw new System.NotImplementedException(); }
}

public class ScriptList : ScriptEvent
{
	public ScriptList Add(params ScriptEvent[] events) { throw new System.NotImplementedException(); }
	public void Enqueue(ScriptEvent ev, bool b) { }
}

public class UpdateEvent : ScriptEvent
{
	public UpdateEvent(IEnumerable update) { throw new System.NotImplementedException(); }
}

public class ActionEvent : ScriptEvent
{
	public ActionEvent(ScriptEvent.ScriptEventCallback action) { throw new System.NotImplementedException(); }
}

public class WaitSecondsEvent : ScriptEvent
{
	public WaitSecondsEvent(float seconds) { throw new System.NotImplementedException(); }
	public WaitSecondsEvent(float seconds, bool b) { throw new System.NotImplementedException(); }
}

public class ContinueEvent : ScriptEvent
{
}

public class PlayAnimationEvent : ScriptEvent
{
	public PlayAnimationEvent(Animation animation, string clip) { throw new System.NotImplementedException(); }
	public PlayAnimationEvent(Animation animation, string clip, bool b) { throw new System.NotImplementedException(); }
	public PlayAnimationEvent(Animation animation, string clip, float speed, bool b) { throw new System.NotImplementedException(); }
}
