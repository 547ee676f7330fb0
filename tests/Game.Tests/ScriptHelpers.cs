using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Steps a script queue from its Update, as InteractableJumpLever.UpdateActive steps its own, and keeps a log of
/// what the steps did, by frame. It gives PidTimer the frame's time, which MM's PidTimer does in the game.
/// </summary>
public class ScriptRunner : MonoBehaviour
{
	public ScriptQueue _script = new ScriptQueue();
	public List<string> _log = new List<string>();

	public ScriptEvent.ScriptEventCallback Log(string what)
	{
		return () => _log.Add(Time.frameCount + " " + what);
	}

	void Update()
	{
		PidTimer._deltaTime = PidTimer._pausedDeltaTime = Time.deltaTime;
		_script.Update();
	}

	public static ScriptRunner Make()
	{
		return new GameObject("Runner").AddComponent<ScriptRunner>();
	}
}
