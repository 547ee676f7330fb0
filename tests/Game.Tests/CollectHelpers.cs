using UnityEngine;

/// <summary>
/// The level objects of the collect jobs, built as a level scene holds them: stars, pickups, a dispenser, keys, secret
/// areas. The collectables are respawn templates (ActivationControl), spawned anew each time the level is entered.
/// </summary>
public static class Collect
{
	/// <summary>A star of the level: a collectable with its trigger sphere, saved by its id.</summary>
	public static void Star(GameObject root, int id, Vector3 position, int value, bool unique)
	{
		GameObject star = Assets.Child(root, "Star" + id, position);
		star.AddComponent<ActivationControl>();
		star.layer = LayerMask.NameToLayer("CollisionBehaviour");
		star.AddComponent<SphereCollider>().isTrigger = true;
		star.AddComponent<SaveObjectScript>()._uniqueID = id;
		Collectable collectable = star.AddComponent<Collectable>();
		collectable._value = value;
		collectable._isUnique = unique;
		collectable._audioPull = Assets.Sound("star_pull");
		collectable._audioCollect = new AudioClip[] { Assets.Sound("star_collect") };
	}

	/// <summary>A souvenir of the level, saved by its id.</summary>
	public static void Souvenir(GameObject root, int id, Vector3 position, BackpackSouvenir.Type type)
	{
		GameObject souvenir = Pickup(root, "Souvenir" + id, position);
		souvenir.AddComponent<SaveObjectScript>()._uniqueID = id;
		SouvenirPickup pickup = souvenir.AddComponent<SouvenirPickup>();
		pickup._souvenirType = type;
		pickup._pickupSound = Assets.Sound("souvenir_pickup");
	}

	/// <summary>A quest item of the level, saved by its id.</summary>
	public static void QuestItem(GameObject root, int id, Vector3 position, string name, bool robotLimb)
	{
		GameObject item = Pickup(root, "QuestItem" + id, position);
		item.AddComponent<SaveObjectScript>()._uniqueID = id;
		QuestItemPickup pickup = item.AddComponent<QuestItemPickup>();
		pickup._itemName = name;
		pickup._isRobotLimb = robotLimb;
		pickup._pickupSound = Assets.Sound("quest_item_pickup");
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
		GameObject machine = Assets.Child(root, "Dispenser", position);
		Assets.Clips(Assets.Child(machine, "Graphics", position + new Vector3(0f, 0f, 0.75f)), 1f, "dispenser", "dispenserend");
		Assets.Child(machine, "_CoinSlot", position + new Vector3(-0.8f, 1.2f, 0f));
		Assets.Child(machine, "_PlayerStand", position + new Vector3(-1.2f, 0f, 0f));
		Assets.Child(machine, "_Collision", position).AddComponent<CollisionBehavior>();
		GameObject usedStar = Engine.Prefab("UsedStar");
		Assets.PrefabChild(usedStar, "trail");
		UsedCollectable used = usedStar.AddComponent<UsedCollectable>();
		used._collectingSound = Assets.Sound("star_collecting");
		used._collectedSounds = new AudioClip[] { Assets.Sound("star_collected") };

		Dispenser dispenser = machine.AddComponent<Dispenser>();
		dispenser._itemType = type;
		dispenser._cost = cost;
		dispenser._usedStar = usedStar;
		dispenser._textMesh = Assets.Child(machine, "Sign", position).AddComponent<TextMesh>();
		dispenser._signMesh = dispenser._textMesh.gameObject.AddComponent<MeshRenderer>();
		dispenser._itemTextures = new Texture[(int)BackpackItem.Type.None];
		dispenser._idleSound = dispenser._processingSound = dispenser._saleSound = dispenser._itemFullSound = dispenser._noStarsSound = Assets.Sound("dispenser");
		dispenser._itemSounds = new AudioClip[] { Assets.Sound("dispenser_item") };
	}

	/// <summary>A key the player carries: a carryable object, placed facing right.</summary>
	public static void Key(GameObject root, Vector3 position)
	{
		GameObject key = Assets.Child(root, "Key", position);
		key.AddComponent<KeyObject>()._attractSound = Assets.Sound("key_attract");
		key.AddComponent<CarryableObject>()._pickUpSound = Assets.Sound("key_pickup");
	}

	/// <summary>
	/// A keyhole whose unlock event is connected to a door script that sets flag: the keyhole's own event script lists
	/// the door's.
	/// </summary>
	public static void KeyHole(GameObject root, Vector3 position, string flag)
	{
		GameObject door = Assets.Child(root, "Door", position);
		door.AddComponent<EventScript>();
		door.AddComponent<GameStateFlagModifier>()._flagName = flag;
		GameObject hole = Assets.Child(root, "KeyHole", position);
		hole.AddComponent<KeyHole>()._unlockSound = Assets.Sound("keyhole_unlock");
		hole.AddComponent<EventScript>().connections.Add(door.GetComponent<EventScript>());
	}

	/// <summary>A secret area: a 2×2 box the player walks into, saved by its id.</summary>
	public static void SecretArea(GameObject root, int id, Vector3 position, GameManager.Statistic statistic)
	{
		GameObject area = Assets.Child(root, "SecretArea" + id, position);
		area.AddComponent<ActivationControl>();
		area.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
		area.GetComponent<BoxCollider>().isTrigger = true;
		area.AddComponent<SaveObjectScript>()._uniqueID = id;
		area.AddComponent<SecretAreaTrigger>()._statistic = statistic;
	}

	/// <summary>A pickup's object with its trigger sphere below it, as the pickups find it.</summary>
	static GameObject Pickup(GameObject root, string name, Vector3 position)
	{
		GameObject pickup = Assets.Child(root, name, position);
		pickup.AddComponent<ActivationControl>();
		GameObject collision = Assets.Child(pickup, "_Collision", position);
		collision.layer = LayerMask.NameToLayer("CollisionBehaviourNoSelf");
		collision.AddComponent<SphereCollider>().isTrigger = true;
		collision.AddComponent<CollisionBehavior>();
		return pickup;
	}
}
