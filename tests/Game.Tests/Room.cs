using System;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// A playable room for the gameplay jobs: a level scene registered under the name the game loads, with what the game
/// requires of a level (a root with its LevelRoot, the MM driver, the game camera, the start door's entry point, a
/// floor, and the boy and girl player templates built as the player prefab is), entered by a new game the way the save
/// slot menu starts one. A job's own objects are added by the build callback.
/// </summary>
public static class Room
{
	public const string Landing = "Level_0_0_Landing";

	/// <summary>The spawned boy.</summary>
	public static PlayerBase Player { get { return MM.Get._playerManager.GetPlayerSettings(0)._instance; } }

	/// <summary>The spawned girl of a co-op game.</summary>
	public static PlayerBase Girl { get { return MM.Get._playerManager.GetPlayerSettings(1)._instance; } }

	/// <summary>
	/// Registers the level scene. The floor's top is at y 0 from x -20 to 20; the start door's entry point is just
	/// above it at x 0, right of its door, so a player enters there facing right. build gets the level's root object,
	/// whose children Boy and Girl are the player templates (placed at x -5).
	/// </summary>
	public static void Register(string levelName, Action<GameObject> build = null)
	{
		// The game boots in the host's main menu scene; its empty scene lies between levels.
		if (Engine.SceneCount == 0) Scenes.Register();
		Engine.RegisterScene(levelName, () =>
		{
			GameObject root = new GameObject(levelName);
			root.AddComponent<LevelRoot>()._area = LevelRoot.Area.Landing;
			new GameObject("MasterManagerObject").AddComponent<MasterManagerObjectScript>();

			GameObject camera = new GameObject("Camera");
			camera.AddComponent<Camera>();
			// The HUD blurs the view through it when the backpack opens.
			camera.AddComponent<PidBlur>();
			camera.AddComponent<CameraBase>();

			GameObject door = Child(root, "DoorStart");
			door.transform.position = new Vector3(-2f, 0f, 0f);
			Child(door, "DoorEntryPointStart").transform.position = new Vector3(0f, 0.2f, 0f);

			GameObject floor = Child(root, "Floor");
			floor.layer = LayerMask.NameToLayer("Static");
			floor.transform.position = new Vector3(0f, -0.5f, 0f);
			floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 4f);

			PlayerTemplate(root, "Boy", 0, ActivationControl.SpawnControl.BoyEnabled, "player");
			PlayerTemplate(root, "Girl", 1, ActivationControl.SpawnControl.GirlEnabled, "Player2");

			if (build != null) build(root);
		});
	}

	/// <summary>
	/// Starts a new game from a fresh boot: press start on the title screen signs in user 0 (user 1 signs in for
	/// co-op, as player 2 joins), then the save slot screen creates the game in slot 0 and enters it as it does once
	/// the game type and difficulty are chosen. A level other than the new game's first is started through the
	/// editor's start level. Runs frames until the level is entered with the boy alive and the loading screen has
	/// closed (the game runs), and returns him. Register the level first.
	/// </summary>
	public static PlayerBase NewGame(string levelName = Landing, bool coop = false, GameManager.Difficulty difficulty = GameManager.Difficulty.Normal)
	{
		Engine.Start();
		// The title screen takes start once its splash screens have run.
		RunUntil(() =>
		{
			Engine.Press(KeyCode.Return);
			Engine.RunFrames(30);
			return MM.Get._userManager.IsUserReady(0);
		}, 40);
		if (coop)
		{
			MM.Get._userManager.LogInUser(1, MM.Get._controllerManager.GetCustomController(1), null);
			RunUntil(() => MM.Get._userManager.IsUserReady(1));
		}
		if (levelName != Landing)
		{
			EditorInterface.Get._overrideStartGame = true;
			EditorInterface.Get._startGameLevelName = levelName;
		}

		// The main menu's start game reads the slots' metadata and opens the save slot screen in its place.
		StateMetaData[] slots = new StateMetaData[3];
		SavegameManager.LoadResult[] results = new SavegameManager.LoadResult[3];
		int read = 0;
		MM.Get._savegameManager.GetMetaData((r, meta, slot) => { slots[slot] = meta; results[slot] = r; read++; });
		RunUntil(() => read == 3);
		SaveSlotMenu menu = new SaveSlotMenu(slots, results);
		MM.Get._menuManager.PopAll();
		MM.Get._menuManager.PushMenu(menu);
		Engine.RunFrame();
		StateMetaData game = new StateMetaData();
		game._difficulty = difficulty;
		game._playMode = coop ? GameManager.PlayMode.BOY_AND_GIRL : GameManager.PlayMode.BOY;
		game._areaID = LevelRoot.Area.Landing;
		game._savedate = DateTime.Now;
		menu.OnGameCreated(game, 0);
		RunUntil(() => MM.Get.InLevel() && Player != null && Player.IsAlive() && !MM.Get._gameManager.IsPaused());
		return Player;
	}

	public static void RunUntil(Func<bool> done, int frames = 1200)
	{
		for (int frame = 0; frame < frames && !done(); frame++) Engine.RunFrame();
		Assert.True(done());
	}

	/// <summary>
	/// A player template: what PlayerBase looks up below it (fold, graphics with its animation clips and bones, the
	/// colliders, sound and vest lifebar) and the prefabs it instantiates on spawning, walking and jumping. The prefabs
	/// of the items (the grapes) are a job's own.
	/// </summary>
	static void PlayerTemplate(GameObject root, string name, int playerNum, ActivationControl.SpawnControl spawnControl, string renderer)
	{
		GameObject player = Child(root, name);
		player.transform.position = new Vector3(-5f, 0f, 0f);
		player.AddComponent<ActivationControl>()._spawnControl = spawnControl;
		player.AddComponent<Rigidbody>().isKinematic = true;

		Child(player, "_Fold").AddComponent<FoldBehavior>();
		GameObject graphics = Child(player, "_Fold/_Graphics");
		Animation animation = graphics.AddComponent<Animation>();
		// Set before the clips are added, so that a state the game gives no wrap mode loops, as the model's do.
		animation.wrapMode = WrapMode.Loop;
		foreach (string clip in Clips) animation.AddClip(Clip(clip), clip);
		string spine = "_Fold/_Graphics/Player_Root/Player_Hips/Player_Spine/Player_Spine1";
		string arm = spine + "/Player_Spine2/Player_{0}Shoulder/Player_{0}Arm/Player_{0}ForeArm/Player_{0}ForeArmRoll";
		Child(player, spine + "/LightBall");
		Child(player, spine + "/Player_Spine2/Player_Neck/Player_Head/Player_Hat");
		Child(player, string.Format(arm, "Left") + "/Player_LeftHand");
		Child(player, string.Format(arm, "Left") + "/Glow");
		Child(player, string.Format(arm, "Right") + "/Glow");
		Child(player, "_Fold/_Graphics/vest").AddComponent<SkinnedMeshRenderer>();
		Child(player, "_Fold/_Graphics/glovesGlow");
		Child(player, "_Fold/_Graphics/glovesNoGlow");
		Child(player, "_Fold/_Graphics/" + renderer).AddComponent<SkinnedMeshRenderer>();

		GameObject collision = Child(player, "_Fold/_Collision");
		collision.layer = LayerMask.NameToLayer("CollisionBehaviour");
		collision.AddComponent<CapsuleCollider>();
		collision.AddComponent<CollisionBehavior>();
		GameObject outer = Child(player, "_Fold/_CollisionOuter");
		outer.layer = LayerMask.NameToLayer("CollisionBehaviour");
		outer.AddComponent<BoxCollider>();
		outer.AddComponent<CollisionBehavior>();

		Sounds(Child(player, "_Sound").AddComponent<PlayerSound>());
		Child(player, "_BackpackLifebar").AddComponent<Lifebar>();
		foreach (string bar in new string[] { "_value", "_echo", "_background" })
			Child(player, "_BackpackLifebar/_Graphics/" + bar).AddComponent<MeshRenderer>();

		PlayerBase pb = player.AddComponent<PlayerBase>();
		pb._playerNum = playerNum;
		pb._standard = new Texture2D(1, 1);
		pb._gravityProof = new Texture2D(1, 1);
		pb._leftFootLight = Child(player, "_Fold/_Graphics/leftFootLight");
		pb._rightFootLight = Child(player, "_Fold/_Graphics/rightFootLight");
		pb._hudPrefab = Engine.Prefab("HUD");
		pb._hudPrefab.AddComponent<HUD>();
		pb._slingshotPrefab = Engine.Prefab("Slingshot");
		Animation slingshot = PrefabChild(pb._slingshotPrefab, "slingshot_Root").AddComponent<Animation>();
		foreach (string clip in new string[] { "sling_shoot_enter", "sling_shoot_loop", "sling_shoot_exit", "sling_shoot_out" })
			slingshot.AddClip(Clip(clip), clip);
		pb._slingshotAimPrefab = Engine.Prefab("SlingshotAim");
		pb._slingshotAimPrefab.AddComponent<SlingshotAim>();
		PrefabChild(pb._slingshotAimPrefab, "_Middle").AddComponent<MeshRenderer>();
		pb._jumpEffect = Engine.Prefab("JumpEffect");
		pb._landEffect = Engine.Prefab("LandEffect");
		pb._runEffect = Engine.Prefab("RunEffect");
	}

	/// <summary>The clips of the player's model that PlayerBase and its states play by name.</summary>
	static readonly string[] Clips =
	{
		"idle", "idle_up", "idle_down", "run", "run_up", "run_down", "sit_idle", "sit_up", "sit_down",
		"crawl", "crawl_idle", "crawl_to_idle", "idle_to_crawl", "sit_to_crawl",
		"enter_jump", "jump_loop", "enter_fall", "fall_loop", "fall_far_loop",
		"land", "landing_up", "landing_down", "land_run", "idle_throw", "levitate_throw",
		"levitate_up", "levitate_forward", "levitate_idle", "levitate_down", "levitate_back",
		"sling_shoot_enter", "sling_shoot_loop", "sling_shoot_exit", "sling_shoot_out", "sling_shoot_aim",
		"sling_shoot_up_enter", "sling_shoot_up_loop", "sling_shoot_up_exit", "sling_shoot_up_out", "sling_shoot_up_aim",
		"sling_shoot_down_enter", "sling_shoot_down_loop", "sling_shoot_down_exite", "sling_shoot_down_out", "sling_shoot_down_aim",
		"hurt_front", "hurt_back", "die", "die_02", "die_03",
		"1drama_idle_enter", "1drama_idle_loop", "1drama_idle_exit", "2drama_idle_enter", "2drama_idle_loop", "2drama_idle_exit",
		"backpack_open", "backpack_close", "lever_on", "lever_off", "caps_turn", "base_ball_exit",
		"vent_idle", "vent_to_vent_idle",
		"box_idle", "box_idle_up", "box_idle_down", "box_walk", "box_walk_up", "box_walk_down",
		"box_lift", "box_landing_still", "box_enter_jump", "box_jump_loop", "box_enter_fall", "box_fall_loop"
	};

	/// <summary>A clip of the model, half a second long.</summary>
	static AnimationClip Clip(string name)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, 0.5f, 0f));
		return clip;
	}

	/// <summary>A clip in every sound slot of the player's sound set (a placeholder from Resources: clips are assets).</summary>
	static void Sounds(PlayerSound sound)
	{
		AudioClip clip = (AudioClip)Resources.Load("Sounds/interact_Y_GUI", typeof(AudioClip));
		AudioClip[] clips = { clip, clip, clip, clip, clip };
		foreach (FieldInfo f in typeof(PlayerSound).GetFields())
		{
			if (f.FieldType == typeof(AudioClip)) f.SetValue(sound, clip);
			else if (f.FieldType == typeof(AudioClip[])) f.SetValue(sound, clips);
		}
		sound._turn = sound._stop = sound._jump = sound._land = new PlayerSound.SoundHolder();
		sound._turn._neutral = clip;
		sound._step = new PlayerSound.SoundHolderMultiple();
		sound._step._neutral = clips;
	}

	/// <summary>The object at a path below parent, made with the missing objects on the way, at their parent's place.</summary>
	static GameObject Child(GameObject parent, string path)
	{
		Transform t = parent.transform;
		foreach (string part in path.Split('/'))
		{
			Transform next = t.Find(part);
			if (next == null)
			{
				next = new GameObject(part).transform;
				next.parent = t;
				next.localPosition = Vector3.zero;
			}
			t = next;
		}
		return t.gameObject;
	}

	/// <summary>
	/// A prefab: an object outside the scene that Instantiate copies into it, as the stand-in's Resources makes of a
	/// .prefab file (its internal asset constructor; the stand-in has no public one).
	/// </summary>
	static GameObject PrefabChild(GameObject prefab, string name)
	{
		GameObject child = Engine.Prefab(name);
		child.transform.parent = prefab.transform;
		return child;
	}
}
