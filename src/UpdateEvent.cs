using System.Collections;

/// <summary>
/// Runs an iterator as a step: a yielded ContinueEvent ends the step's frame, any other yielded ScriptEvent runs
/// until it has finished before the iterator resumes, and the step finishes when the iterator ends.
/// </summary>
public class UpdateEvent : ScriptEvent
{
	private IEnumerator _update;
	private ScriptEvent _current;

	public UpdateEvent(IEnumerable update)
	{
		_update = update.GetEnumerator();
	}

	public override bool Update()
	{
		while (true)
		{
			if (_current != null)
			{
				if (!_current.Update())
				{
					return false;
				}
				_current = null;
			}
			if (!_update.MoveNext())
			{
				return true;
			}
			_current = _update.Current as ScriptEvent;
			if (_current is ContinueEvent)
			{
				_current = null;
				return false;
			}
		}
	}
}
