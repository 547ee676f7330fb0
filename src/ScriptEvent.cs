/// <summary>
/// One step of a scripted sequence (player control, levers, NPCs, text). Update runs it for one frame and returns
/// true once it has finished.
/// </summary>
public abstract class ScriptEvent
{
	public delegate void ScriptEventCallback();

	public virtual bool Update()
	{
		return true;
	}
}
