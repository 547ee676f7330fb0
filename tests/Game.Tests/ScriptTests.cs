using System.Collections;
using UnityEngine;
using Xunit;

public class ScriptTests
{
	/// <summary>
	/// A jump lever pulled with S runs its cycle from one queue: the toggle TRIGGER_DELAY (0.3 s) into the pull and its
	/// timer sound; when the 0.5 s pull has ended, the return clip slowed to last _resetTime (2 s, so 1 s), then the
	/// toggle back, and the player is let go.
	/// </summary>
	[Fact]
	public void JumpLeverCycleRunsItsStepsInOrderAndOnTime()
	{
		Fresh.Start();
		GameObject lamp = null;
		Room.Register(Room.Landing, root =>
		{
			lamp = PlayerHelpers.Lever<InteractableJumpLever>(root, 0.8f);
			lamp.GetComponent<EventScript>().activateOnce = false;
		});
		PlayerBase player = Room.NewGame();
		Animation lever = GameObject.Find("Lever").animation;
		Engine.RunFrame();

		Engine.Press(KeyCode.S);
		Room.RunUntil(() => lever.IsPlaying("lever_pull"), 120);
		float pulled = Time.time;
		Room.RunUntil(() => lamp.active, 120);
		Assert.Equal(0.3f, Time.time - pulled, 1);
		Assert.NotEmpty(Assets.Playing("audioStart"));
		Assert.NotEmpty(Assets.Playing("audioTimer"));
		Room.RunUntil(() => !lamp.active, 300);
		Assert.Equal(1.5f, Time.time - pulled, 1);

		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.True(player.transform.position.x > 1.5f);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Instant steps run in the frame they are reached; the listener hears once that the queue ran empty.</summary>
	[Fact]
	public void InstantStepsRunInOneFrameAndTheListenerIsCalledOnce()
	{
		Fresh.Start();
		ScriptRunner r = ScriptRunner.Make();
		int ended = 0;
		r._script.SetListener(() => ended++);
		r._script.Add(new ActionEvent(r.Log("a")), new ActionEvent(r.Log("b")), new WaitSecondsEvent(0.02f), new ActionEvent(r.Log("c")), new ActionEvent(r.Log("d")));

		Engine.RunFrames(5);

		Assert.Equal(new[] { "1 a", "1 b", "3 c", "3 d" }, r._log);
		Assert.Equal(1, ended);
	}

	/// <summary>
	/// Reset drops the pending steps (VentShaftScript: "Reset drops any pending close"), also when a step of the
	/// queue resets it: the steps added then still run.
	/// </summary>
	[Fact]
	public void ResetDropsPendingSteps()
	{
		Fresh.Start();
		ScriptRunner r = ScriptRunner.Make();
		r._script.Add(new WaitSecondsEvent(0.5f), new ActionEvent(r.Log("close")));
		Engine.RunFrame();
		r._script.Reset().Add(new ActionEvent(() => r._script.Reset().Add(new ActionEvent(r.Log("wait")))), new ActionEvent(r.Log("dropped")));

		Engine.RunFrames(60);

		Assert.Equal(new[] { "2 wait" }, r._log);
	}

	/// <summary>
	/// An UpdateEvent resumes its iterator a frame after a ContinueEvent, and after a yielded step once that step
	/// has finished (TextMeshScript's 1/40 s per character ends in its second frame at 60 frames a second).
	/// </summary>
	[Fact]
	public void UpdateEventRunsAYieldedStepBeforeResuming()
	{
		Fresh.Start();
		ScriptRunner r = ScriptRunner.Make();
		r._script.Add(new UpdateEvent(Steps(r)), new ActionEvent(r.Log("next")));

		Engine.RunFrames(10);

		Assert.Equal(new[] { "1 a", "2 b", "3 c", "3 next" }, r._log);
	}

	IEnumerable Steps(ScriptRunner r)
	{
		r.Log("a")();
		yield return new ContinueEvent();
		r.Log("b")();
		yield return new WaitSecondsEvent(1f / 40f);
		r.Log("c")();
	}
}
