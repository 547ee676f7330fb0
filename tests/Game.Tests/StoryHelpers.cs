using UnityEngine;

/// <summary>
/// The scene objects of the story jobs, built as a level scene holds them (talking NPCs, conversations, a reward
/// pickup, the cave chest, trigger volumes, the ending).
/// </summary>
public static class StoryHelpers
{
	/// <summary>
	/// An InteractableNPC of the CommonNPCBehaviour entry, standing at x on the floor: its graphics with the clips its
	/// behaviour names, its talk text above it, the mark the player walks to (targetX) and an interaction box 6 wide.
	/// </summary>
	public static InteractableNPC Npc(GameObject root, string behaviour, float x, float targetX)
	{
		GameObject o = Assets.Child(root, "NPC", new Vector3(x, 0f, 0f));
		GameObject graphics = Assets.Child(o, "_Graphics");
		Assets.Clips(graphics, 0.5f, "idle", "idle_to_talk", "talk", "talk_to_idle");

		GameObject text = Assets.Child(o, "InteractGUIText");
		text.transform.localPosition = new Vector3(0f, 2f, 0f);
		text.AddComponent<TextMesh>();
		text.AddComponent<MeshRenderer>();
		text.AddComponent<TextMeshScript>();

		Assets.Child(o, "PlayerTargetPosition", new Vector3(targetX, 0f, 0f));
		GameObject box = Assets.Child(o, "InteractCollision");
		box.transform.localPosition = new Vector3(0f, 1f, 0f);
		box.transform.localScale = new Vector3(6f, 2f, 1f);

		InteractableNPC npc = o.AddComponent<InteractableNPC>();
		npc._name = behaviour;
		npc._graphics = graphics;
		npc._playerDirection = Mathf.Sign(x - targetX);
		return npc;
	}

	/// <summary>A speaking NPC standing on the floor at x.</summary>
	public static Actor Speaker(GameObject root, string name, float x)
	{
		GameObject o = Assets.Child(root, name, new Vector3(x, 0f, 0f));
		return Assets.Speaker(o);
	}

	/// <summary>
	/// A conversation at x: its script, its NPCs and script targets, the trigger a player starts it by touching and
	/// the marks the players stand on, the one who touched it at x and the other one unit left.
	/// </summary>
	public static DialogController Conversation(GameObject root, string name, float x, string script, Actor[] npcs, params GameObject[] objects)
	{
		GameObject o = Volume(root, name, x);
		Assets.Child(o, "PlayerTargetPosition0");
		Assets.Child(o, "PlayerTargetPosition1").transform.localPosition = new Vector3(-1f, 0f, 0f);
		return Assets.Dialog(o, script, npcs, objects);
	}

	/// <summary>
	/// A backpack item pickup prefab, as a level's reward spawns it: it folds out, floats, and gives its item to the
	/// player whose outer box touches its sphere.
	/// </summary>
	public static GameObject Pickup()
	{
		GameObject pickup = Engine.Prefab("ItemPickup");
		pickup.AddComponent<FoldBehavior>()._startFolded = true;
		BackpackItemPickup bip = pickup.AddComponent<BackpackItemPickup>();
		bip._itemTextures = new Texture[System.Enum.GetValues(typeof(BackpackItem.Type)).Length];
		bip._audioCollects = new BackpackItemPickup.AudioHolder[0];
		bip._audioCollectDefault = bip._audioFull = Assets.Sound("pickup");
		GameObject collision = Assets.PrefabChild(pickup, "_Collision");
		collision.layer = LayerMask.NameToLayer("CollisionBehaviourNoSelf");
		SphereCollider sphere = collision.AddComponent<SphereCollider>();
		sphere.radius = 0.5f;
		sphere.isTrigger = true;
		collision.AddComponent<CollisionBehavior>();
		GameObject graphics = Assets.PrefabChild(pickup, "Graphics");
		MeshRenderer icon = Assets.PrefabChild(graphics, "pickup").AddComponent<MeshRenderer>();
		icon.sharedMaterials = new Material[] { icon.sharedMaterial, new Material(icon.sharedMaterial) };
		return pickup;
	}

	/// <summary>
	/// The cave where the chest grants the gravity beam: the chest at x (an interaction box 6 wide; the clips of the
	/// player's opening and of looking at his hands; its lid's clip; a root motion that keeps the player in place; the
	/// Actor the player turns to), the cave's lights, burst, beam and pickups, a camera modifier that zooms the view in
	/// (track distance 12) and one that shakes it, and the conversation after the burst, which calls back the cutscene.
	/// </summary>
	public static CutsceneCave Cave(GameObject root, float x, int id, string script)
	{
		GameObject o = Assets.Child(root, "Cave");
		CutsceneCave cave = o.AddComponent<CutsceneCave>();
		o.AddComponent<SaveObjectScript>()._uniqueID = id;
		cave._lightingDark = Assets.Child(o, "LightingDark");
		cave._lightingNormal = Assets.Child(o, "LightingNormal");
		cave._chestBeam = Assets.Child(o, "ChestBeam");
		cave._burstEffect = Assets.Child(o, "Burst");
		cave._pickupContainer = Assets.Child(o, "Pickups");

		CameraModifier zoom = Assets.Child(o, "ZoomIn").AddComponent<CameraModifier>();
		CameraEffectSetValue distance = new CameraEffectSetValue();
		distance._changeValue = CameraEffectSetValue.CameraModifyValue.TrackDistance;
		distance._fValue = 12f;
		zoom._cameraMutatorStatic = new CameraMutatorStatic(distance, 0.5f, 0.5f, 10f);
		cave._cameraModifierZoomIn = zoom;
		CameraModifier shake = Assets.Child(o, "Shake").AddComponent<CameraModifier>();
		shake._cameraMutatorTimed = new CameraMutatorTimed(new CameraEffectShake(), 1f, 0.2f, 0.2f, 100f);
		cave._cameraModifierShake = shake;

		GameObject c = Assets.Child(o, "Chest", new Vector3(x, 0f, 0f));
		Assets.Clips(c, 2.5f, "opend_chest");
		Assets.Clips(c, 1f, "look_at_hands");
		Assets.Clips(Assets.Child(c, "_Graphics/chest"), 2.5f, "opend_chest");
		GameObject box = Assets.Child(c, "InteractCollision");
		box.transform.localPosition = new Vector3(0f, 1f, 0f);
		box.transform.localScale = new Vector3(6f, 2f, 1f);
		RootMotionCurve motion = c.AddComponent<RootMotionCurve>();
		motion._positionX = AnimationCurve.Linear(0f, 0f, 1f, 0f);
		motion._positionY = AnimationCurve.Linear(0f, 0f, 1f, 0f);
		InteractableChest chest = c.AddComponent<InteractableChest>();
		chest._cutscene = cave;
		chest._audio = Assets.Sound("chest");
		cave._chest = chest;

		cave._dialog = Conversation(root, "CaveDialog", x - 0.5f, script, new Actor[] { Assets.Speaker(c) }, o);
		return cave;
	}

	/// <summary>A trigger volume at x: its "_Collision" child, 1 wide and 2 high on the floor, reports the players who touch it.</summary>
	public static GameObject Volume(GameObject root, string name, float x)
	{
		GameObject o = Assets.Child(root, name, new Vector3(x, 0f, 0f));
		GameObject trigger = Assets.Child(o, "_Collision");
		trigger.layer = LayerMask.NameToLayer("CollisionBehaviour");
		trigger.transform.localPosition = new Vector3(0f, 1f, 0f);
		BoxCollider box = trigger.AddComponent<BoxCollider>();
		box.size = new Vector3(1f, 2f, 2f);
		box.isTrigger = true;
		trigger.AddComponent<CollisionBehavior>();
		return o;
	}

	/// <summary>A tutorial volume at x with its script.</summary>
	public static TutorialController Tutorial(GameObject root, string name, float x, string script)
	{
		TutorialController tutorial = Volume(root, name, x).AddComponent<TutorialController>();
		tutorial._script = new TextAsset(script);
		tutorial._inSound = tutorial._outSound = Assets.Sound("tutorial");
		return tutorial;
	}

	/// <summary>
	/// The end of the game at x: the landing trigger (1 wide, 2 high) and its animation, the players' marks a unit
	/// right of it, the view the landing switches from and the one it triggers, the moving platform the players ride
	/// in on, the black hole (far above, its pull reaching no one) and its death volume, the effects, the credit music, and
	/// the ending images (3 images of 2 s, waiting to be started).
	/// </summary>
	public static CutsceneEnding Ending(GameObject root, float x)
	{
		GameObject o = Assets.Child(root, "Ending", new Vector3(x, 0f, 0f));
		o.layer = LayerMask.NameToLayer("CollisionBehaviour");
		BoxCollider box = o.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, 1f, 0f);
		box.size = new Vector3(1f, 2f, 2f);
		box.isTrigger = true;
		CutsceneEnding ending = o.AddComponent<CutsceneEnding>();

		ending._animation = Assets.Child(o, "Landing").AddComponent<Animation>();
		ending._animation.clip = Assets.Clip("ending_landing", 2f);
		ending._animation.AddClip(ending._animation.clip, "ending_landing");
		ending._playerPositions = new Transform[] { Assets.Child(o, "Mark0").transform, Assets.Child(o, "Mark1").transform };
		ending._playerPositions[0].localPosition = new Vector3(1f, 0f, 0f);
		ending._playerPositions[1].localPosition = new Vector3(2f, 0f, 0f);

		ending._oldMod = Assets.Child(o, "OldView").AddComponent<CameraModifier>();
		ending._oldMod._cameraMutatorStatic = new CameraMutatorStatic(new CameraEffectFixedLocation(new Vector3(x, 0f, 0f)), 1f, 1f, 10f);
		ending._mod = Assets.Child(o, "EndView").AddComponent<CameraModifier>();
		ending._mod._cameraMutatorTimed = new CameraMutatorTimed(new CameraEffectFixedLocation(new Vector3(x, 5f, 0f)), 60f, 1f, 1f, 20f);

		GameObject platform = Assets.Child(o, "Platform");
		GameObject point = Assets.Child(platform, "Point");
		point.tag = "ControlPoint";
		point.transform.localPosition = new Vector3(0f, 10f, 0f);
		ending._movingPlatform = platform.AddComponent<MovingPlatform>();

		GameObject hole = Assets.Child(o, "BlackHole", new Vector3(x, 40f, 0f));
		ending._blackHole = hole.AddComponent<BlackHoleController>();
		ending._blackHole._sizeControllingTransform = hole.transform;
		ending._deathVolume = Assets.Child(o, "DeathVolume");
		ending._effects = Assets.Child(o, "Effects");
		ending._creditMusic = ending._creditMusicLoop = (AudioClip)Resources.Load("Sounds/Music/credits_MUS", typeof(AudioClip));
		ending._landingSound = Assets.Sound("landing");

		ImageController images = Assets.Child(o, "EndingImages").AddComponent<ImageController>();
		images._active = false;
		images._textures = new Texture2D[] { Assets.Texture("ending0"), Assets.Texture("ending1"), Assets.Texture("ending2") };
		images._script = new TextAsset("{\"script\":[{\"image\":0,\"time\":2,\"fade\":0.5},{\"image\":1,\"time\":2,\"fade\":0.5},{\"image\":2,\"time\":2,\"fade\":0.5}]}");
		ending._imageController = images;
		return ending;
	}

	/// <summary>Whether the text was drawn in the last frame, as one line.</summary>
	public static bool Drawn(string text)
	{
		return Engine.GuiText.Contains(text);
	}

	/// <summary>Whether a text beginning so was drawn in the last frame (its first line).</summary>
	public static bool Shown(string start)
	{
		foreach (string text in Engine.GuiText)
		{
			if (text.StartsWith(start)) return true;
		}
		return false;
	}
}
