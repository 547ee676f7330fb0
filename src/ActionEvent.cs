/// <summary>
/// Calls its callback and finishes in the same frame, so the next step of a queue runs at once.
/// </summary>
public class ActionEvent : ScriptEvent
{
	private ScriptEventCallback _action;

	public ActionEvent(ScriptEventCallback action)
	{
		_action = action;
	}

	public override bool Update()
	{
		_action();
		return true;
	}
}
