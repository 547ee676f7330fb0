using System.Collections;
using UnityEngine;
using Xunit;

public class ScriptTests
{
	/// <summary>
	/// The queue of one InteractableJumpLever cycle, built as its StartInteracting builds it (TRIGGER_DELAY 0.25 s,
	/// 1 s clips, _resetTime 2 s): the pull and the delayed toggle run side by side, the return animation waits
	/// for the pull to end and lasts _resetTime, then the lever toggles back and lets go. The game clock advances in
	/// LateUpdate, so game time counts from the second frame.
	/// </summary>
	[Fact]
	public void JumpLeverCycleRunsItsStepsInOrderAndOnTime()
	{
		Fresh.Start();
		ScriptRunner r = ScriptRunner.Make();
		Animation animation = r.gameObject.AddComponent<Animation>();
		animation.AddClip(new AnimationClip(), "pull");
		animation.AddClip(new AnimationClip(), "return");
		animation.wrapMode = WrapMode.Once;
		bool activated = false;
		float resetTime = 2f;

		r._script.AddIf(activated == false, new ScriptList()
			.Add(new PlayAnimationEvent(animation, "pull"))
			.Add(new ScriptQueue()
				.Add(new ActionEvent(r.Log("start sound")))
				.Add(new WaitSecondsEvent(0.25f))
				.Add(new ActionEvent(r.Log("toggle")))
				.Add(new ActionEvent(r.Log("timer sound")))
			)
		);
		r._script.AddIf(activated == true, new ScriptList()
			.Add(new PlayAnimationEvent(animation, "return", true))
			.Add(new ScriptQueue()
				.Add(new WaitSecondsEvent(0.25f, true))
				.Add(new ActionEvent(r.Log("deactivate toggle")))
			)
		);
		r._script.Add(new ActionEvent(r.Log("pop")));
		r._script.Add(new PlayAnimationEvent(animation, "return", 1f / resetTime, true));
		r._script.Add(new ActionEvent(r.Log("toggle back")));
		r._script.Add(new ActionEvent(r.Log("release")));

		Engine.RunFrames(240);

		Assert.Equal(new[] { "1 start sound", "16 toggle", "16 timer sound", "61 pop", "181 toggle back", "181 release" }, r._log);
		Assert.False(animation.isPlaying);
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
