/// <summary>
/// Yielded from the iterator of an UpdateEvent: the step is not finished and resumes next frame.
/// </summary>
public class ContinueEvent : ScriptEvent
{
}
