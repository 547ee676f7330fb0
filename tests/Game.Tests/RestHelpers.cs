using UnityEngine;

/// <summary>
/// The scene objects the rest group's tests build: the game's managers, a floor and breakable
/// blocks, as a level scene holds them.
/// </summary>
public static class RestHelpers
{
	/// <summary>The object that runs MM (and with it the game clock) every frame.</summary>
	public static void Managers()
	{
		new GameObject("MM").AddComponent<MasterManagerObjectScript>();
	}

	/// <summary>A static floor whose top is at y = 0.</summary>
	public static void Floor()
	{
		GameObject floor = new GameObject("Floor");
		floor.layer = LayerMask.NameToLayer("Static");
		floor.transform.position = new Vector3(0f, -0.5f, 0f);
		floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 2f);
	}

	/// <summary>A one-hit block standing on the floor at x, that is destroyed when it breaks.</summary>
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

	/// <summary>A thrown item from its prefab, as the player's item use throws it: here straight down from height 1 at x.</summary>
	public static T Throw<T>(string prefab, float x) where T : Bomb
	{
		Vector3 position = new Vector3(x, 1f, 0f);
		GameObject go = (GameObject)Object.Instantiate(Resources.Load("_Prefabs/Items/" + prefab), position, Quaternion.Euler(-90f, 0f, -90f));
		T bomb = go.GetComponent<T>();
		bomb.Init(position, Vector3.zero, 1f, true, true);
		return bomb;
	}
}
