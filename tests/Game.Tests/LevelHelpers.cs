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

		for (int i = 0; i < 1200 && Copy("Crate") == null; ++i)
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

	/// <summary>The spawned copy of a template: the object of that name under the level root.</summary>
	public static GameObject Copy(string name)
	{
		foreach (ActivationControl c in Object.FindObjectsOfType(typeof(ActivationControl)))
		{
			if (c.name == name && c.transform.parent != null && c.transform.parent.name == Landing)
			{
				return c.gameObject;
			}
		}
		return null;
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

		Child("DoorEntryPointStart", level.transform, Vector3.zero);

		GameObject crate = Child("Crate", level.transform, Vector3.zero);
		crate.AddComponent<ActivationControl>();
		crate.AddComponent<LevelPartScript>();
		GameObject sparks = Child("Sparks", crate.transform, Vector3.zero);
		Child("Hidden", crate.transform, Vector3.zero).active = false;
		Child("Lid", crate.transform, Vector3.zero).AddComponent<ActivationControl>();

		GameObject far = Child("FarCrate", level.transform, new Vector3(1000f, 0f, 0f));
		far.AddComponent<ActivationControl>();
		far.AddComponent<LevelPartScript>();

		Child("KenCallback", level.transform, Vector3.zero).AddComponent<KenAnimationCallback>()._particleSparks = sparks;
	}

	public static GameObject Child(string name, Transform parent, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.position = position;
		return go;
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
