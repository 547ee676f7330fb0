using System.Reflection;
using UnityEngine;

/// <summary>
/// The level objects of the player's jobs, built in a Room as a level scene holds them.
/// </summary>
public static class PlayerHelpers
{
	/// <summary>A static block spanning x from x0 to x1 and y from y0 to y1.</summary>
	public static GameObject Block(GameObject root, float x0, float x1, float y0, float y1)
	{
		GameObject block = Child(root, "Block", new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, 0f));
		block.layer = LayerMask.NameToLayer("Static");
		block.AddComponent<BoxCollider>().size = new Vector3(x1 - x0, y1 - y0, 4f);
		return block;
	}

	/// <summary>The gravity grape prefab in the player templates' inspector field, as the player prefab holds it.</summary>
	public static void Grapes(GameObject root)
	{
		GameObject grape = (GameObject)Resources.Load("_Prefabs/Items/GravityGrape");
		foreach (string player in new string[] { "Boy", "Girl" })
			root.transform.Find(player).GetComponent<PlayerBase>()._gravityGrape = grape;
	}

	/// <summary>
	/// A lever standing on the floor at x, with its prompt and its animations, pulled with the player's lever clips;
	/// its event connection switches on a lamp that starts switched off (returned).
	/// </summary>
	public static GameObject Lever(GameObject root, float x)
	{
		GameObject lamp = Child(root, "Lamp", new Vector3(x, 3f, 0f));
		lamp.AddComponent<EventScript>();
		lamp.AddComponent<EventActivation>();
		lamp.active = false;

		GameObject lever = Child(root, "Lever", new Vector3(x, 0.5f, 0f));
		Animation animation = lever.AddComponent<Animation>();
		animation.AddClip(Clip("lever_pull"), "lever_pull");
		animation.AddClip(Clip("lever_push"), "lever_push");
		InteractableSwitch pull = lever.AddComponent<InteractableSwitch>();
		pull._toggle = true;
		pull.TRIGGER_DELAY = pull.DEACTIVATE_TRIGGER_DELAY = 0.3f;
		pull._playerActivateAnimation = "lever_on";
		pull._playerDeactivateAnimation = "lever_off";
		pull._activateAnimation = "lever_pull";
		pull._deactivateAnimation = "lever_push";
		lever.AddComponent<EventScript>().connections.Add(lamp.GetComponent<EventScript>());
		Child(lever, "InteractGUIObject", lever.transform.position + Vector3.up).AddComponent<GUIWorldScript>();
		return lamp;
	}

	/// <summary>
	/// A crate that can be carried, resting on the floor at x (its box 1 wide), and the hand bone of the player
	/// templates that holds it.
	/// </summary>
	public static MovableObject Crate(GameObject root, float x)
	{
		string hand = "_Fold/_Graphics/Player_Root/Player_Hips/Player_Spine/Player_Spine1/Player_Spine2/Player_RightShoulder/Player_RightArm/Player_RightForeArm/Player_RightForeArmRoll/Player_RightHand";
		foreach (string player in new string[] { "Boy", "Girl" })
		{
			Transform t = root.transform.Find(player);
			foreach (string part in hand.Split('/'))
				t = t.Find(part) ?? Child(t.gameObject, part, t.position).transform;
			// The crate is held before the chest.
			Child(t.gameObject, "box_align", t.position).transform.localPosition = new Vector3(0f, 1f, 0.6f);
		}

		GameObject crate = Child(root, "Crate", new Vector3(x, 0.5f, 0f));
		GameObject collision = Child(crate, "_Collision", crate.transform.position);
		collision.layer = LayerMask.NameToLayer("MovableObject");
		collision.AddComponent<CollisionBehavior>();
		collision.AddComponent<Rigidbody>().isKinematic = true;
		collision.AddComponent<BoxCollider>();
		// Reachable from beside the crate, wider than its box.
		crate.AddComponent<CarryableObject>()._size = 2f;
		return crate.AddComponent<MovableObject>();
	}

	/// <summary>Spikes on the floor from x0 to x1, which hurt a player by one point on touching.</summary>
	public static void Spikes(GameObject root, float x0, float x1)
	{
		GameObject spikes = Child(root, "Spikes", new Vector3((x0 + x1) * 0.5f, 0.25f, 0f));
		spikes.layer = LayerMask.NameToLayer("CollisionBehaviour");
		BoxCollider box = spikes.AddComponent<BoxCollider>();
		box.size = new Vector3(x1 - x0, 0.5f, 2f);
		box.isTrigger = true;
		spikes.AddComponent<StaticDamage>()._damage = new Damage(Damage.DamageFlags.Spike, 1, Vector3.zero);
	}

	/// <summary>
	/// What the player templates need to be hit: the hurt puff and broken vest prefabs they instantiate, and the mesh
	/// of the vest lifebar's value bar (its delimiters copy it).
	/// </summary>
	public static void Hurt(GameObject root)
	{
		foreach (string player in new string[] { "Boy", "Girl" })
		{
			PlayerBase pb = root.transform.Find(player).GetComponent<PlayerBase>();
			pb._hurtEffect = Engine.Prefab("HurtEffect");
			pb._brokenVest = Engine.Prefab("BrokenVest");
			pb.transform.Find("_BackpackLifebar/_Graphics/_value").gameObject.AddComponent<MeshFilter>();
		}
	}

	/// <summary>
	/// The art of the player templates' HUD prefab, as the prefab holds it: an icon slot for each item, the digit
	/// textures of the counts, the frames and tags, the star, and the backpack's sounds.
	/// </summary>
	public static void HudArt(GameObject root)
	{
		foreach (string player in new string[] { "Boy", "Girl" })
		{
			HUD hud = root.transform.Find(player).GetComponent<PlayerBase>()._hudPrefab.GetComponent<HUD>();
			// The backpack grid's 14 cells: the 11 items, then 3 quest items.
			hud._items = new HUD.ItemSlot[14];
			for (int i = 0; i < hud._items.Length; i++)
			{
				hud._items[i] = new HUD.ItemSlot();
				hud._items[i]._questItem = i >= (int)BackpackItem.Type.None;
				hud._items[i]._type = hud._items[i]._questItem ? BackpackItem.Type.None : (BackpackItem.Type)i;
				hud._items[i]._normal = Texture(hud._items[i]._type + "Icon");
				hud._items[i]._black = Texture(hud._items[i]._type + "IconBlack");
			}
			hud._numbers = new Texture2D[10];
			for (int i = 0; i < 10; i++)
				hud._numbers[i] = Texture("Number" + i);
			foreach (FieldInfo f in typeof(HUD).GetFields())
				if (f.FieldType == typeof(Texture2D) && f.GetValue(hud) == null) f.SetValue(hud, Texture(f.Name));
			hud._openSound = (AudioClip)Resources.Load("Sounds/GUI/menu_open_GUI");
			hud._closeSound = (AudioClip)Resources.Load("Sounds/GUI/menu_close_GUI");
			hud._switchSound = (AudioClip)Resources.Load("Sounds/GUI/select_menu_GUI");
			hud._flickSounds = new AudioClip[] { (AudioClip)Resources.Load("Sounds/GUI/flick_GUI") };
			AudioClip select = (AudioClip)Resources.Load("Sounds/GUI/select_GUI");
			hud._selectSounds = new AudioClip[] { select, select };
		}
	}

	/// <summary>Audrey standing in the level at x as an actor, and the script that swaps her for player 2 there.</summary>
	public static SpawnPlayer2Script Audrey(GameObject root, float x)
	{
		GameObject actor = Child(root, "Audrey", new Vector3(x, 0f, 0f));
		actor.AddComponent<MeshRenderer>();
		SpawnPlayer2Script spawn = Child(root, "SpawnPlayer2", new Vector3(x, 0.75f, 0f)).AddComponent<SpawnPlayer2Script>();
		spawn._actor = actor;
		return spawn;
	}

	static GameObject Child(GameObject parent, string name, Vector3 position)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.position = position;
		return child;
	}

	/// <summary>A clip half a second long.</summary>
	static AnimationClip Clip(string name)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, 0.5f, 0f));
		return clip;
	}

	/// <summary>A blank texture of the name.</summary>
	static Texture2D Texture(string name)
	{
		Texture2D texture = new Texture2D(1, 1);
		texture.name = name;
		return texture;
	}
}
