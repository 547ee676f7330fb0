using UnityEngine;

/// <summary>
/// The level scene that the level jobs need, as a level's scene holds it: the root named after the
/// level, the master manager object, a game camera, the start door's entry point, and level content
/// with ActivationControls that become respawn templates.
/// </summary>
public static class LevelHelpers
{
	public const string Landing = "Level_0_0_Landing";

	/// <summary>
	/// Boots through the host's scenes, starts a new game, and runs frames until SpawnManager has
	/// spawned the copy of the Crate template in the loaded Landing scene. The level is not entered
	/// further: that needs a player template.
	/// </summary>
	public static void LoadLanding()
	{
		Fresh.Host();
		Engine.RegisterScene(Landing, BuildLanding);
		Engine.RunFrame();

		StateMetaData meta = new StateMetaData();
		meta._difficulty = GameManager.Difficulty.Normal;
		meta._playMode = GameManager.PlayMode.BOY;
		meta._areaID = LevelRoot.Area.Landing;
		MM.Get.EnterGameState(meta, null);

		for (int i = 0; i < 1200 && Room.Copy("Crate") == null; ++i)
		{
			Engine.RunFrame();
		}
	}

	/// <summary>
	/// The Landing scene opened directly, outside a game: its root is the level and its controls are
	/// templates; the camera is in place.
	/// </summary>
	public static void OpenLanding()
	{
		Fresh.Start();
		Engine.RegisterScene(Landing, BuildLanding);
		Engine.Start();
		Engine.RunFrame();
	}

	/// <summary>
	/// The Landing scene. "Crate" (in view at the origin) holds "Sparks", an inactive "Hidden" and
	/// a "Lid" with its own ActivationControl; "FarCrate" stands far out of view; "KenCallback"
	/// is plain scene content whose reference points into the Crate template.
	/// </summary>
	static void BuildLanding()
	{
		GameObject level = new GameObject(Landing);
		level.AddComponent<LevelRoot>()._area = LevelRoot.Area.Landing;
		new GameObject("MasterManagerObject").AddComponent<MasterManagerObjectScript>();

		GameObject cam = new GameObject("Camera");
		cam.transform.position = new Vector3(0f, 0f, -24f);
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraBase>();

		Assets.Child(level, "DoorEntryPointStart", Vector3.zero);

		GameObject crate = Assets.Child(level, "Crate", Vector3.zero);
		crate.AddComponent<ActivationControl>();
		crate.AddComponent<LevelPartScript>();
		GameObject sparks = Assets.Child(crate, "Sparks", Vector3.zero);
		Assets.Child(crate, "Hidden", Vector3.zero).active = false;
		Assets.Child(crate, "Lid", Vector3.zero).AddComponent<ActivationControl>();

		GameObject far = Assets.Child(level, "FarCrate", new Vector3(1000f, 0f, 0f));
		far.AddComponent<ActivationControl>();
		far.AddComponent<LevelPartScript>();

		Assets.Child(level, "KenCallback", Vector3.zero).AddComponent<KenAnimationCallback>()._particleSparks = sparks;
	}

	/// <summary>The template registered for the spawn control, by name.</summary>
	public static GameObject Template(string name)
	{
		foreach (LevelManager.SpawnTemplate t in MM.Get._levelManager.GetSpawnTemplates(ActivationControl.SpawnControl.Default))
		{
			if (t._objectToSpawn.name == name)
			{
				return t._objectToSpawn;
			}
		}
		return null;
	}
}
