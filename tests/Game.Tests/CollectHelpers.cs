using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// The level objects of the collect jobs, built as a level scene holds them: the players' HUD prefab as the inspector
/// sets it, stars, pickups, a dispenser, keys, secret areas. The collectables are respawn templates (ActivationControl),
/// spawned anew each time the level is entered.
/// </summary>
public static class Collect
{
	/// <summary>The backpack grid's slots: the eleven items in the backpack's order, then three quest item slots.</summary>
	static readonly BackpackItem.Type[] Slots =
	{
		BackpackItem.Type.GravityBeam, BackpackItem.Type.AntiGravityBoots, BackpackItem.Type.SmokeBomb, BackpackItem.Type.Slingshot,
		BackpackItem.Type.LaserBeam, BackpackItem.Type.LifeVest, BackpackItem.Type.BurstBeam, BackpackItem.Type.Bomb,
		BackpackItem.Type.TimedBomb, BackpackItem.Type.MusicalBox, BackpackItem.Type.BagOfGravel,
		BackpackItem.Type.None, BackpackItem.Type.None, BackpackItem.Type.None
	};

	/// <summary>
	/// The HUD prefab of both player templates as the inspector sets it: the grid's item and souvenir slots with their
	/// icons, the frame and number textures, and the backpack's sounds.
	/// </summary>
	public static void Hud(GameObject root)
	{
		foreach (string name in new string[] { "Boy", "Girl" })
		{
			HUD hud = root.transform.Find(name).GetComponent<PlayerBase>()._hudPrefab.GetComponent<HUD>();
			hud._items = new HUD.ItemSlot[Slots.Length];
			for (int i = 0; i < Slots.Length; ++i)
			{
				hud._items[i] = new HUD.ItemSlot();
				hud._items[i]._type = Slots[i];
				hud._items[i]._questItem = Slots[i] == BackpackItem.Type.None;
				if (!hud._items[i]._questItem)
				{
					hud._items[i]._normal = Texture();
					hud._items[i]._black = Texture();
				}
			}
			hud._souvenirs = new HUD.SouvenirSlot[12];
			for (int i = 0; i < 12; ++i)
			{
				hud._souvenirs[i] = new HUD.SouvenirSlot();
				hud._souvenirs[i]._type = (BackpackSouvenir.Type)i;
				hud._souvenirs[i]._normal = Texture();
				hud._souvenirs[i]._black = Texture();
			}
			hud._numbers = new Texture2D[10];
			for (int i = 0; i < 10; ++i) hud._numbers[i] = Texture();
			hud._textureFade = hud._textureFrame = hud._textureFrameCut = hud._textureFrameSelected = Texture();
			hud._textureFrameTag = hud._textureFrameTagCut = hud._textureFrameTagSelected = Texture();
			hud._textureTag = hud._textureTagSelected = hud._textureTagBig = hud._textureTagBigSelected = Texture();
			hud._numberOne = hud._numberOneGray = hud._numberTwo = hud._numberTwoGray = hud._textureStar = Texture();
			Font font = (Font)Resources.Load("_Typefaces/PidFont Medium", typeof(Font));
			hud._fontItalicSmall = hud._fontItalicMedium = hud._fontItalicBig = hud._fontRegularBig = font;
			hud._openSound = hud._closeSound = hud._switchSound = Clip();
			hud._flickSounds = new AudioClip[] { Clip() };
			hud._selectSounds = new AudioClip[] { Clip(), Clip() };
		}
	}

	/// <summary>A star of the level: a collectable with its trigger sphere, saved by its id.</summary>
	public static void Star(GameObject root, int id, Vector3 position, int value, bool unique)
	{
		GameObject star = Child(root, "Star" + id, position);
		star.AddComponent<ActivationControl>();
		star.layer = LayerMask.NameToLayer("CollisionBehaviour");
		star.AddComponent<SphereCollider>().isTrigger = true;
		star.AddComponent<SaveObjectScript>()._uniqueID = id;
		Collectable collectable = star.AddComponent<Collectable>();
		collectable._value = value;
		collectable._isUnique = unique;
		collectable._audioPull = Clip();
		collectable._audioCollect = new AudioClip[] { Clip() };
	}

	/// <summary>A souvenir of the level, saved by its id.</summary>
	public static void Souvenir(GameObject root, int id, Vector3 position, BackpackSouvenir.Type type)
	{
		GameObject souvenir = Pickup(root, "Souvenir" + id, position);
		souvenir.AddComponent<SaveObjectScript>()._uniqueID = id;
		SouvenirPickup pickup = souvenir.AddComponent<SouvenirPickup>();
		pickup._souvenirType = type;
		pickup._pickupSound = Clip();
	}

	/// <summary>A quest item of the level, saved by its id.</summary>
	public static void QuestItem(GameObject root, int id, Vector3 position, string name, bool robotLimb)
	{
		GameObject item = Pickup(root, "QuestItem" + id, position);
		item.AddComponent<SaveObjectScript>()._uniqueID = id;
		QuestItemPickup pickup = item.AddComponent<QuestItemPickup>();
		pickup._itemName = name;
		pickup._isRobotLimb = robotLimb;
		pickup._pickupSound = Clip();
	}

	/// <summary>A backpack item pickup of the level (an instance of the prefab at path), saved by its id.</summary>
	public static void Item(GameObject root, string path, int id, Vector3 position, BackpackItem.Type type, int count)
	{
		GameObject item = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path), position, Quaternion.identity);
		item.transform.parent = root.transform;
		item.AddComponent<SaveObjectScript>()._uniqueID = id;
		BackpackItemPickup pickup = item.GetComponent<BackpackItemPickup>();
		pickup._itemType = type;
		pickup._count = count;
	}

	/// <summary>
	/// A dispenser selling type for cost stars: its graphics with the machine's animations, the coin slot above the spot
	/// where the player stands to pay (left of the machine), its sign, and the stars (with their trails) a payment sends
	/// flying.
	/// </summary>
	public static void Dispenser(GameObject root, Vector3 position, BackpackItem.Type type, int cost)
	{
		GameObject machine = Child(root, "Dispenser", position);
		Animation animation = Child(machine, "Graphics", position + new Vector3(0f, 0f, 0.75f)).AddComponent<Animation>();
		foreach (string clip in new string[] { "dispenser", "dispenserend" }) animation.AddClip(Clip(clip, 1f), clip);
		Child(machine, "_CoinSlot", position + new Vector3(-0.8f, 1.2f, 0f));
		Child(machine, "_PlayerStand", position + new Vector3(-1.2f, 0f, 0f));
		Child(machine, "_Collision", position).AddComponent<CollisionBehavior>();
		GameObject usedStar = Engine.Prefab("UsedStar");
		Engine.Prefab("trail").transform.parent = usedStar.transform;
		UsedCollectable used = usedStar.AddComponent<UsedCollectable>();
		used._collectingSound = Clip();
		used._collectedSounds = new AudioClip[] { Clip() };

		Dispenser dispenser = machine.AddComponent<Dispenser>();
		dispenser._itemType = type;
		dispenser._cost = cost;
		dispenser._usedStar = usedStar;
		dispenser._textMesh = Child(machine, "Sign", position).AddComponent<TextMesh>();
		dispenser._signMesh = dispenser._textMesh.gameObject.AddComponent<MeshRenderer>();
		dispenser._itemTextures = new Texture[(int)BackpackItem.Type.None];
		dispenser._idleSound = dispenser._processingSound = dispenser._saleSound = dispenser._itemFullSound = dispenser._noStarsSound = Clip();
		dispenser._itemSounds = new AudioClip[] { Clip() };
	}

	/// <summary>The clips the player's model has for paying at a dispenser, on both player templates.</summary>
	public static void PayingClips(GameObject root)
	{
		foreach (string name in new string[] { "Boy", "Girl" })
		{
			Animation animation = root.transform.Find(name + "/_Fold/_Graphics").GetComponent<Animation>();
			foreach (string clip in new string[] { "backpack_loop", "temp_idle" }) animation.AddClip(Clip(clip, 0.5f), clip);
		}
	}

	/// <summary>A key the player carries: a carryable object, placed facing right.</summary>
	public static void Key(GameObject root, Vector3 position)
	{
		GameObject key = Child(root, "Key", position);
		key.AddComponent<KeyObject>()._attractSound = Clip();
		key.AddComponent<CarryableObject>()._pickUpSound = Clip();
	}

	/// <summary>
	/// A keyhole whose unlock event is connected to a door script that sets flag: the keyhole's own event script lists
	/// the door's.
	/// </summary>
	public static void KeyHole(GameObject root, Vector3 position, string flag)
	{
		GameObject door = Child(root, "Door", position);
		door.AddComponent<EventScript>();
		door.AddComponent<GameStateFlagModifier>()._flagName = flag;
		GameObject hole = Child(root, "KeyHole", position);
		hole.AddComponent<KeyHole>()._unlockSound = Clip();
		hole.AddComponent<EventScript>().connections.Add(door.GetComponent<EventScript>());
	}

	/// <summary>
	/// What the player's model has for carrying, on both player templates: the right hand's hold point and the carry
	/// clips.
	/// </summary>
	public static void CarryingHands(GameObject root)
	{
		foreach (string name in new string[] { "Boy", "Girl" })
		{
			Transform arm = root.transform.Find(name + "/_Fold/_Graphics/Player_Root/Player_Hips/Player_Spine/Player_Spine1/Player_Spine2/Player_RightShoulder/Player_RightArm/Player_RightForeArm/Player_RightForeArmRoll");
			GameObject hand = Child(arm.gameObject, "Player_RightHand", arm.position);
			Child(hand, "box_align", arm.position);
			Animation animation = root.transform.Find(name + "/_Fold/_Graphics").GetComponent<Animation>();
			foreach (string clip in new string[] { "temp_box_idle", "temp_box_walk", "float" }) animation.AddClip(Clip(clip, 0.5f), clip);
		}
	}

	/// <summary>A secret area: a 2×2 box the player walks into, saved by its id.</summary>
	public static void SecretArea(GameObject root, int id, Vector3 position, GameManager.Statistic statistic)
	{
		GameObject area = Child(root, "SecretArea" + id, position);
		area.AddComponent<ActivationControl>();
		area.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
		area.GetComponent<BoxCollider>().isTrigger = true;
		area.AddComponent<SaveObjectScript>()._uniqueID = id;
		area.AddComponent<SecretAreaTrigger>()._statistic = statistic;
	}

	// The Steam plug-in stand-in reads its folder with getenv, which .NET's SetEnvironmentVariable does not reach.
	[DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
	[DllImport("libc")] static extern int unsetenv(string name);

	/// <summary>
	/// The game started after this runs on Steam (trophies unlock only there), on a folder of the test's own; disposing
	/// it lets later tests run offline.
	/// </summary>
	public static IDisposable OnSteam()
	{
		// An earlier session's Steam object shuts the stand-in down in its finalizer: let it run now, while Steam is off.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		setenv("PIDSTEAM_DIR", Path.Combine(Directory.GetCurrentDirectory(), "steam"), 1);
		return new Offline();
	}

	class Offline : IDisposable
	{
		public void Dispose()
		{
			unsetenv("PIDSTEAM_DIR");
		}
	}

	/// <summary>A pickup's object with its trigger sphere below it, as the pickups find it.</summary>
	static GameObject Pickup(GameObject root, string name, Vector3 position)
	{
		GameObject pickup = Child(root, name, position);
		pickup.AddComponent<ActivationControl>();
		GameObject collision = Child(pickup, "_Collision", position);
		collision.layer = LayerMask.NameToLayer("CollisionBehaviourNoSelf");
		collision.AddComponent<SphereCollider>().isTrigger = true;
		collision.AddComponent<CollisionBehavior>();
		return pickup;
	}

	static GameObject Child(GameObject parent, string name, Vector3 position)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.position = position;
		return child;
	}

	static AnimationClip Clip(string name, float length)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, length, 0f));
		return clip;
	}

	static Texture2D Texture()
	{
		return new Texture2D(1, 1);
	}

	/// <summary>A clip (a placeholder from Resources: clips are assets).</summary>
	public static AudioClip Clip()
	{
		return (AudioClip)Resources.Load("Sounds/interact_Y_GUI", typeof(AudioClip));
	}
}
