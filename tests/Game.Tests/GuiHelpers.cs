using System;
using UnityEngine;

/// <summary>
/// The scene objects of the dialog tests: a camera, speaking NPCs and a conversation, in the main menu scene that the
/// host boots.
/// </summary>
public static class GuiHelpers
{
	/// <summary>
	/// A level scene's driver object, which boots MM and runs it and the game clock every frame, and a stand-in for
	/// the level's PlayerManager with no players in it: the conversation asks it for the players to hold.
	/// </summary>
	public static void BootIntoEmptyLevel()
	{
		Fresh.Start();
		new GameObject("MasterManagerObject").AddComponent<MasterManagerObjectScript>();
		Engine.RunFrames(2);
		MM.Get._playerManager = new PlayerManager();
	}

	/// <summary>The main camera at the origin, looking along +Z.</summary>
	public static Camera MainCamera()
	{
		GameObject o = new GameObject("Main Camera");
		o.tag = "MainCamera";
		o.transform.position = new Vector3(0.0f, 0.0f, -10.0f);
		return o.AddComponent<Camera>();
	}

	/// <summary>An NPC whose text box hangs from an anchor above it.</summary>
	public static Actor Npc(string name, Vector3 position)
	{
		GameObject o = new GameObject(name);
		o.transform.position = position;
		return Assets.Speaker(o);
	}

	/// <summary>Runs frames until the condition holds, at most the number given; true if it came to hold.</summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames; ++i)
		{
			if (condition()) return true;
			Engine.RunFrame();
		}
		return condition();
	}

	public static void AssertRect(Rect expected, Rect actual)
	{
		Xunit.Assert.Equal(expected.x, actual.x, 3);
		Xunit.Assert.Equal(expected.y, actual.y, 3);
		Xunit.Assert.Equal(expected.width, actual.width, 3);
		Xunit.Assert.Equal(expected.height, actual.height, 3);
	}

	public static void AssertPoint(Vector3 expected, Vector3 actual)
	{
		Xunit.Assert.Equal(expected.x, actual.x, 3);
		Xunit.Assert.Equal(expected.y, actual.y, 3);
		Xunit.Assert.Equal(expected.z, actual.z, 3);
	}
}
