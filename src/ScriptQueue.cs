using System.Collections.Generic;

/// <summary>
/// Steps run one after another. Each frame the head step runs; a finished step is dropped and the next one runs in
/// the same frame, so instant steps (actions) follow each other at once. The listener is called when the queue has
/// run empty; an empty queue is finished.
/// </summary>
public class ScriptQueue : ScriptEvent
{
	private Queue<ScriptEvent> _events = new Queue<ScriptEvent>();
	private ScriptEventCallback _listener;

	public ScriptQueue Add(params ScriptEvent[] events)
	{
		foreach (ScriptEvent ev in events)
		{
			_events.Enqueue(ev);
		}
		return this;
	}

	public ScriptQueue AddIf(bool condition, ScriptEvent ev)
	{
		if (condition)
		{
			_events.Enqueue(ev);
		}
		return this;
	}

	public void Enqueue(ScriptEvent ev)
	{
		_events.Enqueue(ev);
	}

	/// <summary>
	/// Drops the pending steps.
	/// </summary>
	public ScriptQueue Reset()
	{
		_events.Clear();
		return this;
	}

	public void SetListener(ScriptEventCallback callback)
	{
		_listener = callback;
	}

	public override bool Update()
	{
		if (_events.Count == 0)
		{
			return true;
		}
		while (_events.Count > 0)
		{
			ScriptEvent ev = _events.Peek();
			if (!ev.Update())
			{
				return false;
			}
			// A step that reset this queue has been dropped already, with the steps it replaced.
			if (_events.Count > 0 && _events.Peek() == ev)
			{
				_events.Dequeue();
			}
		}
		if (_listener != null)
		{
			_listener();
		}
		return true;
	}
}
