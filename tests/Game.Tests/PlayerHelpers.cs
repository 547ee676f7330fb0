using UnityEngine;

/// <summary>
/// The level objects of the player's jobs, built in a Room as a level scene holds them.
/// </summary>
public static class PlayerHelpers
{
	/// <summary>A static block spanning x from x0 to x1 and y from y0 to y1.</summary>
	public static GameObject Block(GameObject root, float x0, float x1, float y0, float y1)
	{
		GameObject block = Assets.Child(root, "Block", new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, 0f));
		block.layer = LayerMask.NameToLayer("Static");
		block.AddComponent<BoxCollider>().size = new Vector3(x1 - x0, y1 - y0, 4f);
		return block;
	}

	/// <summary>
	/// A lever of the kind T standing on the floor at x, with its prompt, animations and sounds, pulled with the
	/// player's lever clips; its event connection switches on a lamp that starts switched off (returned).
	/// </summary>
	public static GameObject Lever<T>(GameObject root, float x) where T : InteractableTriggerObj
	{
		GameObject lamp = Assets.Child(root, "Lamp", new Vector3(x, 3f, 0f));
		lamp.AddComponent<EventScript>();
		lamp.AddComponent<EventActivation>();
		lamp.active = false;

		GameObject lever = Assets.Child(root, "Lever", new Vector3(x, 0.5f, 0f));
		Assets.Clips(lever, 0.5f, "lever_pull", "lever_push");
		T pull = lever.AddComponent<T>();
		Assets.Sounds(pull);
		pull._toggle = true;
		pull.TRIGGER_DELAY = pull.DEACTIVATE_TRIGGER_DELAY = 0.3f;
		pull._playerActivateAnimation = "lever_on";
		pull._playerDeactivateAnimation = "lever_off";
		pull._activateAnimation = "lever_pull";
		pull._deactivateAnimation = "lever_push";
		lever.AddComponent<EventScript>().connections.Add(lamp.GetComponent<EventScript>());
		Assets.Child(lever, "InteractGUIObject", lever.transform.position + Vector3.up).AddComponent<GUIWorldScript>();
		return lamp;
	}

	/// <summary>A crate that can be carried, resting on the floor at x (its box 1 wide).</summary>
	public static MovableObject Crate(GameObject root, float x)
	{
		GameObject crate = Assets.Child(root, "Crate", new Vector3(x, 0.5f, 0f));
		GameObject collision = Assets.Child(crate, "_Collision", crate.transform.position);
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
		GameObject spikes = Assets.Child(root, "Spikes", new Vector3((x0 + x1) * 0.5f, 0.25f, 0f));
		spikes.layer = LayerMask.NameToLayer("CollisionBehaviour");
		BoxCollider box = spikes.AddComponent<BoxCollider>();
		box.size = new Vector3(x1 - x0, 0.5f, 2f);
		box.isTrigger = true;
		spikes.AddComponent<StaticDamage>()._damage = new Damage(Damage.DamageFlags.Spike, 1, Vector3.zero);
	}

	/// <summary>Audrey standing in the level at x as an actor, and the script that swaps her for player 2 there.</summary>
	public static SpawnPlayer2Script Audrey(GameObject root, float x)
	{
		GameObject actor = Assets.Child(root, "Audrey", new Vector3(x, 0f, 0f));
		actor.AddComponent<MeshRenderer>();
		SpawnPlayer2Script spawn = Assets.Child(root, "SpawnPlayer2", new Vector3(x, 0.75f, 0f)).AddComponent<SpawnPlayer2Script>();
		spawn._actor = actor;
		return spawn;
	}
}
