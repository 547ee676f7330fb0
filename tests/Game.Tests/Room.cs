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

	/// <summary>Whether a level is entered with the boy alive and the game running (the loading screen closed).</summary>
	public static bool Running { get { return MM.Get.InLevel() && Player != null && Player.IsAlive() && !MM.Get._gameManager.IsPaused(); } }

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

			GameObject door = Assets.Child(root, "DoorStart", new Vector3(-2f, 0f, 0f));
			Assets.Child(door, "DoorEntryPointStart", new Vector3(0f, 0.2f, 0f));

			GameObject floor = Assets.Child(root, "Floor");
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
		RunUntil(() => Running);
		return Player;
	}

	public static void RunUntil(Func<bool> done, int frames = 1200)
	{
		for (int frame = 0; frame < frames && !done(); frame++) Engine.RunFrame();
		Assert.True(done());
	}

	/// <summary>The spawned copy of a template of the level, by name (the level root's child of that name).</summary>
	public static GameObject Copy(string name)
	{
		foreach (ActivationControl c in UnityEngine.Object.FindObjectsOfType(typeof(ActivationControl)))
			if (c.name == name && c.transform.parent != null && c.transform.parent.GetComponent<LevelRoot>() != null) return c.gameObject;
		return null;
	}

	/// <summary>
	/// A player template: what PlayerBase looks up below it (fold, graphics with its animation clips and bones, the
	/// hands at chest height with the right one's hold point, the colliders, sound and vest lifebar), the Actor by which
	/// a conversation holds him, and the prefabs it instantiates: the HUD with its art, the slingshot, the grapes it
	/// throws, and the effects of spawning, walking, jumping and of a hit.
	/// </summary>
	static void PlayerTemplate(GameObject root, string name, int playerNum, ActivationControl.SpawnControl spawnControl, string renderer)
	{
		GameObject player = Assets.Child(root, name, new Vector3(-5f, 0f, 0f));
		player.AddComponent<ActivationControl>()._spawnControl = spawnControl;
		player.AddComponent<Rigidbody>().isKinematic = true;

		Assets.Child(player, "_Fold").AddComponent<FoldBehavior>();
		GameObject graphics = Assets.Child(player, "_Fold/_Graphics");
		// Set before the clips are added, so that a state the game gives no wrap mode loops, as the model's do.
		graphics.AddComponent<Animation>().wrapMode = WrapMode.Loop;
		Assets.Clips(graphics, 0.5f, Clips);
		string spine = "_Fold/_Graphics/Player_Root/Player_Hips/Player_Spine/Player_Spine1";
		string arm = spine + "/Player_Spine2/Player_{0}Shoulder/Player_{0}Arm/Player_{0}ForeArm/Player_{0}ForeArmRoll";
		Assets.Child(player, spine + "/LightBall");
		Assets.Child(player, spine + "/Player_Spine2/Player_Neck/Player_Head/Player_Hat");
		// The slingshot shoots from the left hand; the right one holds what he carries before his chest.
		Assets.Child(player, string.Format(arm, "Left") + "/Player_LeftHand").transform.localPosition = Vector3.up;
		Assets.Child(player, string.Format(arm, "Right") + "/Player_RightHand/box_align").transform.localPosition = new Vector3(0f, 1f, 0.6f);
		Assets.Child(player, string.Format(arm, "Left") + "/Glow");
		Assets.Child(player, string.Format(arm, "Right") + "/Glow");
		Assets.Child(player, "_Fold/_Graphics/vest").AddComponent<SkinnedMeshRenderer>();
		Assets.Child(player, "_Fold/_Graphics/glovesGlow");
		Assets.Child(player, "_Fold/_Graphics/glovesNoGlow");
		Assets.Child(player, "_Fold/_Graphics/" + renderer).AddComponent<SkinnedMeshRenderer>();

		GameObject collision = Assets.Child(player, "_Fold/_Collision");
		collision.layer = LayerMask.NameToLayer("CollisionBehaviour");
		collision.AddComponent<CapsuleCollider>();
		collision.AddComponent<CollisionBehavior>();
		GameObject outer = Assets.Child(player, "_Fold/_CollisionOuter");
		outer.layer = LayerMask.NameToLayer("CollisionBehaviour");
		outer.AddComponent<BoxCollider>();
		outer.AddComponent<CollisionBehavior>();

		Sounds(Assets.Child(player, "_Sound").AddComponent<PlayerSound>());
		Assets.Lifebar<Lifebar>(player, "_BackpackLifebar");

		PlayerBase pb = player.AddComponent<PlayerBase>();
		pb._playerNum = playerNum;
		pb._standard = Assets.Texture("standard");
		pb._gravityProof = Assets.Texture("gravityProof");
		pb._leftFootLight = Assets.Child(player, "_Fold/_Graphics/leftFootLight");
		pb._rightFootLight = Assets.Child(player, "_Fold/_Graphics/rightFootLight");
		pb._hudPrefab = Engine.Prefab("HUD");
		Art(pb._hudPrefab.AddComponent<HUD>());
		pb._slingshotPrefab = Engine.Prefab("Slingshot");
		Assets.Clips(Assets.PrefabChild(pb._slingshotPrefab, "slingshot_Root"), 0.5f, "sling_shoot_enter", "sling_shoot_loop", "sling_shoot_exit", "sling_shoot_out");
		pb._slingshotAimPrefab = Engine.Prefab("SlingshotAim");
		pb._slingshotAimPrefab.AddComponent<SlingshotAim>();
		Assets.PrefabChild(pb._slingshotAimPrefab, "_Middle").AddComponent<MeshRenderer>();
		pb._gravityGrape = (GameObject)Resources.Load("_Prefabs/Items/GravityGrape");
		pb._burstGrape = BurstGrape();
		pb._jumpEffect = Engine.Prefab("JumpEffect");
		pb._landEffect = Engine.Prefab("LandEffect");
		pb._runEffect = Engine.Prefab("RunEffect");
		pb._hurtEffect = Engine.Prefab("HurtEffect");
		pb._brokenVest = Engine.Prefab("BrokenVest");
		Assets.Speaker(player)._isPlayer = true;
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
		"box_lift", "box_landing_still", "box_enter_jump", "box_jump_loop", "box_enter_fall", "box_fall_loop",
		"temp_box_idle", "temp_box_walk", "float", "backpack_loop", "temp_idle"
	};

	/// <summary>A sound in every sound slot of the player's sound set, as the player prefab has them.</summary>
	static void Sounds(PlayerSound sound)
	{
		Assets.Sounds(sound);
		sound._turn = sound._stop = sound._jump = sound._land = new PlayerSound.SoundHolder();
		sound._turn._neutral = Assets.Sound("turn");
		sound._step = new PlayerSound.SoundHolderMultiple();
		AudioClip step = Assets.Sound("step");
		sound._step._neutral = new AudioClip[] { step, step, step, step, step };
	}

	/// <summary>
	/// The art of the HUD prefab: the backpack grid's 14 cells (the 11 items, then 3 quest items) and the souvenir
	/// page's slots, each with its icons, the digits of the counts, the frames, tags and star, the fonts and the
	/// backpack's sounds.
	/// </summary>
	static void Art(HUD hud)
	{
		hud._items = new HUD.ItemSlot[14];
		for (int i = 0; i < hud._items.Length; i++)
		{
			hud._items[i] = new HUD.ItemSlot();
			hud._items[i]._questItem = i >= (int)BackpackItem.Type.None;
			hud._items[i]._type = hud._items[i]._questItem ? BackpackItem.Type.None : (BackpackItem.Type)i;
			hud._items[i]._normal = Assets.Texture(hud._items[i]._type + "Icon");
			hud._items[i]._black = Assets.Texture(hud._items[i]._type + "IconBlack");
		}
		hud._souvenirs = new HUD.SouvenirSlot[Enum.GetValues(typeof(BackpackSouvenir.Type)).Length];
		for (int i = 0; i < hud._souvenirs.Length; i++)
		{
			hud._souvenirs[i] = new HUD.SouvenirSlot();
			hud._souvenirs[i]._type = (BackpackSouvenir.Type)i;
			hud._souvenirs[i]._normal = Assets.Texture(hud._souvenirs[i]._type + "Icon");
			hud._souvenirs[i]._black = Assets.Texture(hud._souvenirs[i]._type + "IconBlack");
		}
		hud._numbers = new Texture2D[10];
		for (int i = 0; i < 10; i++) hud._numbers[i] = Assets.Texture("Number" + i);
		foreach (FieldInfo f in typeof(HUD).GetFields())
			if (f.FieldType == typeof(Texture2D) && f.GetValue(hud) == null) f.SetValue(hud, Assets.Texture(f.Name));
		Font font = (Font)Resources.Load("_Typefaces/PidFont Medium", typeof(Font));
		hud._fontItalicSmall = hud._fontItalicMedium = hud._fontItalicBig = hud._fontRegularBig = font;
		hud._openSound = (AudioClip)Resources.Load("Sounds/GUI/menu_open_GUI");
		hud._closeSound = (AudioClip)Resources.Load("Sounds/GUI/menu_close_GUI");
		hud._switchSound = (AudioClip)Resources.Load("Sounds/GUI/select_menu_GUI");
		hud._flickSounds = new AudioClip[] { (AudioClip)Resources.Load("Sounds/GUI/flick_GUI") };
		AudioClip select = (AudioClip)Resources.Load("Sounds/GUI/select_GUI");
		hud._selectSounds = new AudioClip[] { select, select };
	}

	/// <summary>
	/// The burst grape (a gravity grape as the shipped prefab is) and the burst beam it makes where it lands: the
	/// beam's collision box, its graphics with the rays, its camera shake and the stars it sends off, each a piece from
	/// the pool. It is built here: the stars' list of pieces is more than the stand-in's .prefab lines can hold.
	/// </summary>
	static GameObject BurstGrape()
	{
		GameObject beam = Engine.Prefab("BurstBeam");
		GameObject box = Assets.PrefabChild(beam, "_Collision");
		box.AddComponent<BoxCollider>().size = new Vector3(2f, 4f, 2f);
		box.AddComponent<CollisionBehavior>();
		Assets.PrefabChild(beam, "_Graphics/_Scaling");
		Assets.PrefabChild(beam, "_Graphics/rays").AddComponent<MeshRenderer>();
		Assets.PrefabChild(beam, "shake").AddComponent<CameraModifier>();
		BurstBeam bb = beam.AddComponent<BurstBeam>();
		bb._effectStars = Stars("Stars");
		bb._effectStarsUp = Stars("StarsUp");

		GameObject grape = Engine.Prefab("BurstGrape");
		grape.AddComponent<Rigidbody>().isKinematic = true;
		GameObject collision = Assets.PrefabChild(grape, "_Collision");
		collision.layer = LayerMask.NameToLayer("CollisionBehaviour");
		collision.AddComponent<SphereCollider>().radius = 0.2f;
		collision.AddComponent<CollisionBehavior>();
		Assets.PrefabChild(grape, "sphere").AddComponent<MeshRenderer>();
		GravityGrape gg = grape.AddComponent<GravityGrape>();
		gg._beamObjectBurst = beam;
		gg._audioFunnel = Assets.Sound("gravity_grape_funnel");
		gg._audioCancel = Assets.Sound("gravity_grape_cancel");
		return grape;
	}

	static GameObject Stars(string name)
	{
		GameObject stars = Engine.Prefab(name);
		stars.AddComponent<MeshExplosionScript>()._meshes.Add(Engine.Prefab("Star"));
		return stars;
	}
}
