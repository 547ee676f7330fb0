using UnityEngine;

/// <summary>
/// The level flow's objects as a level scene holds them (doors, checkpoints, death volumes) and the steps a player
/// takes through the pause menu.
/// </summary>
public static class Flow
{
	/// <summary>A door: its box is its scale around its position; it loads level and puts the players at entry.</summary>
	public static DoorVolume Door(GameObject root, string name, Vector3 position, string level, string entry)
	{
		GameObject door = new GameObject(name);
		door.transform.parent = root.transform;
		door.transform.position = position;
		door.transform.localScale = new Vector3(1f, 2f, 4f);
		DoorVolume volume = door.AddComponent<DoorVolume>();
		volume._loadLevelName = level;
		volume._loadLevelEntryPointName = entry;
		return volume;
	}

	/// <summary>An entry point: a named object under a parent, the side it sits on facing away from the parent.</summary>
	public static void Entry(GameObject root, string name, Vector3 position)
	{
		GameObject parent = new GameObject(name + "Door");
		parent.transform.parent = root.transform;
		parent.transform.position = position - Vector3.right;
		GameObject entry = new GameObject(name);
		entry.transform.parent = parent.transform;
		entry.transform.position = position;
	}

	/// <summary>A checkpoint volume: its box is its scale around its position.</summary>
	public static CheckPointVolume CheckPoint(GameObject root, Vector3 position, bool lookRight)
	{
		GameObject checkPoint = new GameObject("CheckPoint");
		checkPoint.transform.parent = root.transform;
		checkPoint.transform.position = position;
		checkPoint.transform.localScale = new Vector3(1f, 2f, 4f);
		CheckPointVolume volume = checkPoint.AddComponent<CheckPointVolume>();
		volume._lookRight = lookRight;
		return volume;
	}

	/// <summary>A death volume: a trigger box on the collision behaviour layer.</summary>
	public static DeathVolume Death(GameObject root, Vector3 position, Vector3 size)
	{
		GameObject death = new GameObject("DeathVolume");
		death.layer = LayerMask.NameToLayer("CollisionBehaviour");
		death.transform.parent = root.transform;
		death.transform.position = position;
		BoxCollider box = death.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = true;
		return death.AddComponent<DeathVolume>();
	}

	/// <summary>The upsell's pictures and music, as the demo levels hold them, here with no adverts (the main menu's
	/// upsell has four).</summary>
	public static void Upsell(GameObject root)
	{
		UpsellMenuResources resources = new GameObject("UpsellMenuResources").AddComponent<UpsellMenuResources>();
		resources.transform.parent = root.transform;
		resources._popUpImages = new Texture2D[16];
		for (int i = 0; i < resources._popUpImages.Length; ++i) resources._popUpImages[i] = new Texture2D(256, 144);
		resources._advertisementImages = new Texture2D[0];
		// The upsell times its pictures by its music's samples: a track of 10 s.
		resources._appearClip = Assets.Sound("upsell_appear", 10f);
		resources._appearClipLoop = Assets.Sound("upsell_loop", 10f);
	}

	/// <summary>
	/// The Butler fight's director with its music, as the Butler calls it on his first fly-in. Its own start (the
	/// china and the Butler) is the boss fight's and is not run: the director is switched off.
	/// </summary>
	public static ButlerEventDirector ButlerDirector()
	{
		ButlerEventDirector director = new GameObject("ButlerEventDirector").AddComponent<ButlerEventDirector>();
		director.enabled = false;
		director._music = director._musicLoop = Assets.Sound("butler_MUS");
		return director;
	}

	/// <summary>Opens the pause menu with the menu key (a moment after the loading screen closed).</summary>
	public static void Pause()
	{
		Engine.RunFrames(5);
		Menus.Press(KeyCode.Escape);
	}

	/// <summary>Runs frames until the level is left and entered again with the boy alive and the game running.</summary>
	public static void Reentered()
	{
		Room.RunUntil(() => !MM.Get.InLevel());
		Room.RunUntil(() => Room.Running);
	}

	/// <summary>Runs right until the player is past x.</summary>
	public static void RunRightTo(float x)
	{
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => Room.Player.transform.position.x > x, 300);
		Engine.Hold(KeyCode.RightArrow, false);
	}

	/// <summary>The fades queued in the level's fade manager; the first runs and is drawn.</summary>
	public static System.Collections.Generic.Queue<Fade> Fades()
	{
		return (System.Collections.Generic.Queue<Fade>)Assets.Field(MM.Get._fade, "_fade");
	}
}
