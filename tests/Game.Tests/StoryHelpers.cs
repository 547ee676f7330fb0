using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// The scene objects of the story jobs, built as a level scene holds them (talking NPCs, conversations, a reward
/// pickup, the cave chest, trigger volumes, the ending), and the Steam start of the ending.
/// </summary>
public static class StoryHelpers
{
	// The Steam stand-in reads its folder with getenv, which .NET's Environment.SetEnvironmentVariable does not reach.
	[DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
	[DllImport("libc")] static extern int unsetenv(string name);

	/// <summary>
	/// A fresh start whose game will run on Steam, on the plug-in stand-in with a folder of the test's own, as the Steam
	/// tests run it.
	/// </summary>
	public static void OnSteam()
	{
		string dir = Fresh.Start();
		// An earlier session's Steam object, let go by the fresh start, shuts the stand-in down in its finalizer: let it
		// run now, while IsSteam is off.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		setenv("PIDSTEAM_DIR", Path.Combine(dir, "steam"), 1);
	}

	/// <summary>After a game on Steam: later tests run offline, and this session's Steam object is let go (and
	/// finalized) now, while IsSteam is off, so that it does not shut down a later test's session.</summary>
	public static void Offline()
	{
		unsetenv("PIDSTEAM_DIR");
		if (!Platform.IsSteam) return;
		Fresh.Start();
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}

	/// <summary>
	/// An InteractableNPC of the CommonNPCBehaviour entry, standing at x on the floor: its graphics with the clips its
	/// behaviour names, its talk text above it, the mark the player walks to (targetX) and an interaction box 6 wide.
	/// </summary>
	public static InteractableNPC Npc(GameObject root, string behaviour, float x, float targetX)
	{
		GameObject o = Child(root, "NPC");
		o.transform.position = new Vector3(x, 0f, 0f);
		GameObject graphics = Child(o, "_Graphics");
		Animation animation = graphics.AddComponent<Animation>();
		foreach (string clip in new string[] { "idle", "idle_to_talk", "talk", "talk_to_idle" }) animation.AddClip(Clip(clip, 0.5f), clip);

		GameObject text = Child(o, "InteractGUIText");
		text.transform.localPosition = new Vector3(0f, 2f, 0f);
		text.AddComponent<TextMesh>();
		text.AddComponent<MeshRenderer>();
		text.AddComponent<TextMeshScript>();

		Child(o, "PlayerTargetPosition").transform.position = new Vector3(targetX, 0f, 0f);
		GameObject box = Child(o, "InteractCollision");
		box.transform.localPosition = new Vector3(0f, 1f, 0f);
		box.transform.localScale = new Vector3(6f, 2f, 1f);

		InteractableNPC npc = o.AddComponent<InteractableNPC>();
		npc._name = behaviour;
		npc._graphics = graphics;
		npc._playerDirection = Mathf.Sign(x - targetX);
		return npc;
	}

	/// <summary>The player template's Actor, as the player prefab carries it, with its text box anchored above him.</summary>
	public static Actor PlayerActor(GameObject root, string template)
	{
		Actor actor = Speaker(Child(root, template));
		actor._isPlayer = true;
		return actor;
	}

	/// <summary>A speaking NPC standing on the floor at x.</summary>
	public static Actor Speaker(GameObject root, string name, float x)
	{
		GameObject o = Child(root, name);
		o.transform.position = new Vector3(x, 0f, 0f);
		return Speaker(o);
	}

	static Actor Speaker(GameObject o)
	{
		Actor actor = o.AddComponent<Actor>();
		GameObject anchor = Child(o, "Anchor");
		anchor.transform.localPosition = new Vector3(0f, 2f, 0f);
		actor._anchor = anchor.AddComponent<Anchor>();
		actor._anchor._corner = Anchor.Corner.BOTTOM_LEFT;
		return actor;
	}

	/// <summary>
	/// A conversation at x: its script, its NPCs and script targets, the trigger a player starts it by touching and
	/// the marks the players stand on, the one who touched it at x and the other one unit left.
	/// </summary>
	public static DialogController Conversation(GameObject root, string name, float x, string script, Actor[] npcs, params GameObject[] objects)
	{
		GameObject o = Volume(root, name, x);
		Child(o, "PlayerTargetPosition0");
		Child(o, "PlayerTargetPosition1").transform.localPosition = new Vector3(-1f, 0f, 0f);

		DialogController dialog = o.AddComponent<DialogController>();
		dialog._script = new TextAsset(script);
		dialog._npcs = npcs;
		dialog._objects = objects;
		return dialog;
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
		bip._audioCollectDefault = bip._audioFull = Sound();
		GameObject collision = PrefabChild(pickup, "_Collision");
		collision.layer = LayerMask.NameToLayer("CollisionBehaviourNoSelf");
		SphereCollider sphere = collision.AddComponent<SphereCollider>();
		sphere.radius = 0.5f;
		sphere.isTrigger = true;
		collision.AddComponent<CollisionBehavior>();
		GameObject graphics = PrefabChild(pickup, "Graphics");
		MeshRenderer icon = PrefabChild(graphics, "pickup").AddComponent<MeshRenderer>();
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
		GameObject o = Child(root, "Cave");
		CutsceneCave cave = o.AddComponent<CutsceneCave>();
		o.AddComponent<SaveObjectScript>()._uniqueID = id;
		cave._lightingDark = Child(o, "LightingDark");
		cave._lightingNormal = Child(o, "LightingNormal");
		cave._chestBeam = Child(o, "ChestBeam");
		cave._burstEffect = Child(o, "Burst");
		cave._pickupContainer = Child(o, "Pickups");

		CameraModifier zoom = Child(o, "ZoomIn").AddComponent<CameraModifier>();
		CameraEffectSetValue distance = new CameraEffectSetValue();
		distance._changeValue = CameraEffectSetValue.CameraModifyValue.TrackDistance;
		distance._fValue = 12f;
		zoom._cameraMutatorStatic = new CameraMutatorStatic(distance, 0.5f, 0.5f, 10f);
		cave._cameraModifierZoomIn = zoom;
		CameraModifier shake = Child(o, "Shake").AddComponent<CameraModifier>();
		shake._cameraMutatorTimed = new CameraMutatorTimed(new CameraEffectShake(), 1f, 0.2f, 0.2f, 100f);
		cave._cameraModifierShake = shake;

		GameObject c = Child(o, "Chest");
		c.transform.position = new Vector3(x, 0f, 0f);
		Animation clips = c.AddComponent<Animation>();
		clips.AddClip(Clip("opend_chest", 2.5f), "opend_chest");
		clips.AddClip(Clip("look_at_hands", 1f), "look_at_hands");
		Child(c, "_Graphics/chest").AddComponent<Animation>().AddClip(Clip("opend_chest", 2.5f), "opend_chest");
		GameObject box = Child(c, "InteractCollision");
		box.transform.localPosition = new Vector3(0f, 1f, 0f);
		box.transform.localScale = new Vector3(6f, 2f, 1f);
		RootMotionCurve motion = c.AddComponent<RootMotionCurve>();
		motion._positionX = AnimationCurve.Linear(0f, 0f, 1f, 0f);
		motion._positionY = AnimationCurve.Linear(0f, 0f, 1f, 0f);
		InteractableChest chest = c.AddComponent<InteractableChest>();
		chest._cutscene = cave;
		chest._audio = Sound();
		cave._chest = chest;

		cave._dialog = Conversation(root, "CaveDialog", x - 0.5f, script, new Actor[] { Speaker(c) }, o);
		return cave;
	}

	/// <summary>A trigger volume at x: its "_Collision" child, 1 wide and 2 high on the floor, reports the players who touch it.</summary>
	public static GameObject Volume(GameObject root, string name, float x)
	{
		GameObject o = Child(root, name);
		o.transform.position = new Vector3(x, 0f, 0f);
		GameObject trigger = Child(o, "_Collision");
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
		tutorial._inSound = tutorial._outSound = Sound();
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
		GameObject o = Child(root, "Ending");
		o.transform.position = new Vector3(x, 0f, 0f);
		o.layer = LayerMask.NameToLayer("CollisionBehaviour");
		BoxCollider box = o.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, 1f, 0f);
		box.size = new Vector3(1f, 2f, 2f);
		box.isTrigger = true;
		CutsceneEnding ending = o.AddComponent<CutsceneEnding>();

		ending._animation = Child(o, "Landing").AddComponent<Animation>();
		ending._animation.clip = Clip("ending_landing", 2f);
		ending._animation.AddClip(ending._animation.clip, "ending_landing");
		ending._playerPositions = new Transform[] { Child(o, "Mark0").transform, Child(o, "Mark1").transform };
		ending._playerPositions[0].localPosition = new Vector3(1f, 0f, 0f);
		ending._playerPositions[1].localPosition = new Vector3(2f, 0f, 0f);

		ending._oldMod = Child(o, "OldView").AddComponent<CameraModifier>();
		ending._oldMod._cameraMutatorStatic = new CameraMutatorStatic(new CameraEffectFixedLocation(new Vector3(x, 0f, 0f)), 1f, 1f, 10f);
		ending._mod = Child(o, "EndView").AddComponent<CameraModifier>();
		ending._mod._cameraMutatorTimed = new CameraMutatorTimed(new CameraEffectFixedLocation(new Vector3(x, 5f, 0f)), 60f, 1f, 1f, 20f);

		GameObject platform = Child(o, "Platform");
		GameObject point = Child(platform, "Point");
		point.tag = "ControlPoint";
		point.transform.localPosition = new Vector3(0f, 10f, 0f);
		ending._movingPlatform = platform.AddComponent<MovingPlatform>();

		GameObject hole = Child(o, "BlackHole");
		hole.transform.position = new Vector3(x, 40f, 0f);
		ending._blackHole = hole.AddComponent<BlackHoleController>();
		ending._blackHole._sizeControllingTransform = hole.transform;
		ending._deathVolume = Child(o, "DeathVolume");
		ending._effects = Child(o, "Effects");
		ending._creditMusic = ending._creditMusicLoop = (AudioClip)Resources.Load("Sounds/Music/credits_MUS", typeof(AudioClip));
		ending._landingSound = Sound();

		ImageController images = Child(o, "EndingImages").AddComponent<ImageController>();
		images._active = false;
		images._textures = new Texture2D[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
		images._script = new TextAsset("{\"script\":[{\"image\":0,\"time\":2,\"fade\":0.5},{\"image\":1,\"time\":2,\"fade\":0.5},{\"image\":2,\"time\":2,\"fade\":0.5}]}");
		ending._imageController = images;
		return ending;
	}

	/// <summary>A sound clip (a placeholder from Resources: clips are assets).</summary>
	public static AudioClip Sound()
	{
		return (AudioClip)Resources.Load("Sounds/interact_Y_GUI", typeof(AudioClip));
	}

	/// <summary>A child of a prefab, outside the scene as its prefab is.</summary>
	static GameObject PrefabChild(GameObject prefab, string name)
	{
		GameObject child = Engine.Prefab(name);
		child.transform.parent = prefab.transform;
		child.transform.localPosition = Vector3.zero;
		return child;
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

	/// <summary>A clip of a model, of the given length.</summary>
	public static AnimationClip Clip(string name, float length)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, length, 0f));
		return clip;
	}

	/// <summary>The object at a path below parent, made with the missing objects on the way, at their parent's place.</summary>
	public static GameObject Child(GameObject parent, string path)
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
}
