using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Steps a script queue from its Update, as InteractableJumpLever.UpdateActive steps its own, and keeps a log of
/// what the steps did, by frame. The scene holds the master manager object, as a level scene does: it runs MM and
/// its game clock (PidTimer).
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
		_script.Update();
	}

	public static ScriptRunner Make()
	{
		new GameObject("MasterManager").AddComponent<MasterManagerObjectScript>();
		return new GameObject("Runner").AddComponent<ScriptRunner>();
	}
}
