using System.Collections.Generic;

/// <summary>
/// Steps run side by side: every unfinished step runs each frame. The list has finished when the steps it waits for
/// have finished (all those added with Add); steps it does not wait for are dropped then.
/// </summary>
public class ScriptList : ScriptEvent
{
	private List<KeyValuePair<ScriptEvent, bool>> _events = new List<KeyValuePair<ScriptEvent, bool>>();

	public ScriptList Add(params ScriptEvent[] events)
	{
		foreach (ScriptEvent ev in events)
		{
			Enqueue(ev, true);
		}
		return this;
	}

	public void Enqueue(ScriptEvent ev, bool waitFor)
	{
		_events.Add(new KeyValuePair<ScriptEvent, bool>(ev, waitFor));
	}

	public override bool Update()
	{
		bool finished = true;
		foreach (KeyValuePair<ScriptEvent, bool> e in _events.ToArray())
		{
			if (e.Key.Update())
			{
				_events.Remove(e);
			}
			else if (e.Value)
			{
				finished = false;
			}
		}
		return finished;
	}
}
