using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The items group's builders: what the player prefab holds for the items (the grapes it throws and their beams, the
/// HUD's item slots, the effects of a hit), and the player given an item as the game grants and equips it.
/// </summary>
public static class ItemHelpers
{
	const string Spine = "_Fold/_Graphics/Player_Root/Player_Hips/Player_Spine/Player_Spine1";

	/// <summary>
	/// What the player prefab holds for the items, on both templates of a room: the gravity and burst grapes with
	/// the beams they make, the HUD's slot icons and count digits, a boots-off sound of its own, the mesh of the vest's
	/// lifebar, the left hand at chest height (the slingshot shoots from it) and the effects that a hit spawns.
	/// </summary>
	public static void Templates(GameObject root)
	{
		GameObject gravityGrape = Grape("GravityGrape");
		gravityGrape.GetComponent<GravityGrape>()._beamObjectNormal = GravityBeam();
		GameObject burstGrape = Grape("BurstGrape");
		burstGrape.GetComponent<GravityGrape>()._beamObjectBurst = BurstBeam();
		foreach (string name in new string[] { "Boy", "Girl" })
		{
			PlayerBase pb = root.transform.Find(name).GetComponent<PlayerBase>();
			pb._gravityGrape = gravityGrape;
			pb._burstGrape = burstGrape;
			HUD hud = pb._hudPrefab.GetComponent<HUD>();
			BackpackItem.Type[] types = (BackpackItem.Type[])Enum.GetValues(typeof(BackpackItem.Type));
			hud._items = new HUD.ItemSlot[types.Length - 1];
			for (int i = 0; i < hud._items.Length; i++)
			{
				hud._items[i] = new HUD.ItemSlot();
				hud._items[i]._type = types[i];
				hud._items[i]._normal = new Texture2D(1, 1);
				hud._items[i]._black = new Texture2D(1, 1);
			}
			hud._numbers = new Texture2D[10];
			for (int i = 0; i < hud._numbers.Length; i++) hud._numbers[i] = new Texture2D(1, 1);
			pb.transform.Find("_Sound").GetComponent<PlayerSound>()._bootsOff = Clip("boots_off");
			pb.transform.Find("_BackpackLifebar/_Graphics/_value").gameObject.AddComponent<MeshFilter>();
			pb.transform.Find(Spine + "/Player_Spine2/Player_LeftShoulder/Player_LeftArm/Player_LeftForeArm/Player_LeftForeArmRoll/Player_LeftHand").localPosition = Vector3.up;
			pb._hurtEffect = Engine.Prefab("HurtEffect");
			pb._brokenVest = Engine.Prefab("BrokenVest");
		}
	}

	/// <summary>Gives the boy count of an item, as a pickup or cutscene grants it, and equips it in slot (0: D, 1: F).</summary>
	public static BackpackItem Equip(BackpackItem.Type type, int count, int slot = 0)
	{
		MM.Get._gameState.AcquireItem(0, type, count);
		Backpack backpack = MM.Get._gameState._backPacks[0];
		backpack.TryEquipItem(type, slot);
		return backpack.GetByType(type);
	}

	/// <summary>Whether a sound of the clip named so plays.</summary>
	public static bool Playing(string clip)
	{
		foreach (AudioSource source in Object.FindObjectsOfType(typeof(AudioSource)))
		{
			if (source.isPlaying && source.clip != null && source.clip.name == clip) return true;
		}
		return false;
	}

	/// <summary>A one-hit block standing on the floor at x, breaking (destroyed) at the first damage its collision takes.</summary>
	public static GameObject Block(float x)
	{
		GameObject block = new GameObject("Block");
		block.layer = LayerMask.NameToLayer("Dynamic");
		block.transform.position = new Vector3(x, 0.5f, 0f);
		block.AddComponent<BoxCollider>();
		block.AddComponent<CollisionBehavior>();
		DestructableScript destruct = block.AddComponent<DestructableScript>();
		destruct._chainDestroy = true;
		destruct._state = new DestructableScript.DestructableState();
		destruct._state._states = new DestructableScript.DestructableState.State[] { new DestructableScript.DestructableState.State() };
		return block;
	}

	/// <summary>A wall from x to x + 1, from the floor up to 10.</summary>
	public static void Wall(float x)
	{
		GameObject wall = new GameObject("Wall");
		wall.layer = LayerMask.NameToLayer("Static");
		wall.transform.position = new Vector3(x + 0.5f, 5f, 0f);
		wall.AddComponent<BoxCollider>().size = new Vector3(1f, 10f, 4f);
	}

	/// <summary>Spikes on the floor from x to x + 1, which hurt a player by one hit on touching.</summary>
	public static void Spikes(float x)
	{
		GameObject spikes = new GameObject("Spikes");
		spikes.layer = LayerMask.NameToLayer("CollisionBehaviour");
		spikes.transform.position = new Vector3(x + 0.5f, 0.25f, 0f);
		BoxCollider box = spikes.AddComponent<BoxCollider>();
		box.size = new Vector3(1f, 0.5f, 2f);
		box.isTrigger = true;
		spikes.AddComponent<StaticDamage>()._damage = new Damage(Damage.DamageFlags.Spike, 1, Vector3.zero);
	}

	/// <summary>A placeholder clip from Resources (clips are assets).</summary>
	static AudioClip Clip()
	{
		return (AudioClip)Resources.Load("Sounds/interact_Y_GUI", typeof(AudioClip));
	}

	/// <summary>A placeholder clip of its own name, as the sound set of the player prefab holds one for each action.</summary>
	static AudioClip Clip(string name)
	{
		AudioClip clip = (AudioClip)Activator.CreateInstance(typeof(AudioClip), true);
		clip.name = name;
		return clip;
	}

	/// <summary>A grape: the thrown ball with the collision its listeners register on.</summary>
	static GameObject Grape(string name)
	{
		GameObject grape = Engine.Prefab(name);
		Child(grape, "_Collision").AddComponent<CollisionBehavior>();
		grape.AddComponent<GravityGrape>();
		return grape;
	}

	/// <summary>The gravity beam a grape makes where it lands, with its sounds.</summary>
	static GameObject GravityBeam()
	{
		GameObject beam = Engine.Prefab("GravityBeam");
		GravityBeam gb = beam.AddComponent<GravityBeam>();
		gb._audioAmbient1 = gb._audioAmbient2 = gb._audioClose = Clip();
		return beam;
	}

	/// <summary>The burst beam a burst grape makes: its collision box, its graphics with the rays, its camera shake and
	/// the stars it sends off.</summary>
	static GameObject BurstBeam()
	{
		GameObject beam = Engine.Prefab("BurstBeam");
		GameObject collision = Child(beam, "_Collision");
		collision.AddComponent<BoxCollider>().size = new Vector3(2f, 4f, 2f);
		collision.AddComponent<CollisionBehavior>();
		Child(beam, "_Graphics/_Scaling");
		Child(beam, "_Graphics/rays").AddComponent<MeshRenderer>();
		Child(beam, "shake").AddComponent<CameraModifier>();
		BurstBeam bb = beam.AddComponent<BurstBeam>();
		bb._effectStars = Stars("Stars");
		bb._effectStarsUp = Stars("StarsUp");
		return beam;
	}

	/// <summary>Stars that a burst beam scatters, each a piece from the pool.</summary>
	static GameObject Stars(string name)
	{
		GameObject stars = Engine.Prefab(name);
		stars.AddComponent<MeshExplosionScript>()._meshes.Add(Engine.Prefab("Star"));
		return stars;
	}

	/// <summary>The object at a path below a prefab's object, made with the missing objects on the way.</summary>
	static GameObject Child(GameObject parent, string path)
	{
		Transform t = parent.transform;
		foreach (string part in path.Split('/'))
		{
			Transform next = t.Find(part);
			if (next == null)
			{
				next = Engine.Prefab(part).transform;
				next.parent = t;
			}
			t = next;
		}
		return t.gameObject;
	}
}
