using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The level objects of the world jobs, built as a level scene holds them: each gameplay object a respawn template
/// (an ActivationControl, so that a copy of it runs each time the level is entered), joined by event scripts.
/// </summary>
public static class WorldHelpers
{
	/// <summary>An object of the level, placed below parent.</summary>
	public static GameObject Child(GameObject parent, string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.position = position;
		return go;
	}

	/// <summary>A gameplay object: a respawn template of the level.</summary>
	public static GameObject Template(GameObject root, string name, Vector3 position)
	{
		GameObject go = Child(root, name, position);
		go.AddComponent<ActivationControl>();
		return go;
	}

	/// <summary>
	/// The collision child of a level mechanism: a box on the layer, with the CollisionBehavior its script listens to
	/// and, as the game's touchable level objects have, a frozen rigidbody without gravity that gets the contact
	/// messages of the (kinematic) players.
	/// </summary>
	public static GameObject Collision(GameObject parent, Vector3 position, Vector3 size, string layer)
	{
		GameObject collision = Child(parent, "_Collision", position);
		collision.layer = LayerMask.NameToLayer(layer);
		collision.AddComponent<BoxCollider>().size = size;
		collision.AddComponent<CollisionBehavior>();
		Rigidbody body = collision.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.constraints = RigidbodyConstraints.FreezeAll;
		return collision;
	}

	/// <summary>An event script on the object, connected to the event scripts given.</summary>
	public static EventScript Events(GameObject go, params EventScript[] connections)
	{
		EventScript events = go.AddComponent<EventScript>();
		events.connections.AddRange(connections);
		return events;
	}

	/// <summary>
	/// Changes the stage as a door does, to the level's start door, and runs frames until the level is entered again
	/// with the boy alive and the game running.
	/// </summary>
	public static void ChangeStage(string levelName)
	{
		PlayerBase left = Room.Player;
		MM.Get._gameManager.TransitionStage(levelName, "DoorEntryPointStart");
		Room.RunUntil(() => left == null && MM.Get.InLevel() && Room.Player != null && Room.Player.IsAlive() && !MM.Get._gameManager.IsPaused());
		// The level's copies start with the next frame.
		Engine.RunFrame();
	}

	/// <summary>The spawned copy of a template of the level, by name.</summary>
	public static GameObject Copy(string name)
	{
		foreach (ActivationControl c in Object.FindObjectsOfType(typeof(ActivationControl)))
			if (c.name == name && c.transform.parent != null && c.transform.parent.GetComponent<LevelRoot>() != null) return c.gameObject;
		return null;
	}

	/// <summary>An animation clip of a level object's model, of the given length.</summary>
	public static AnimationClip AnimationClip(string name, float length)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, length, 0f));
		return clip;
	}

	/// <summary>A clip asset of the level, by name (a copy of a placeholder clip from Resources: clips are assets).</summary>
	public static AudioClip Clip(string name)
	{
		AudioClip clip = (AudioClip)Object.Instantiate(Resources.Load("Sounds/GUI/gui_AMB", typeof(AudioClip)));
		clip.name = name;
		return clip;
	}

	/// <summary>The prefab of a gravity beam.</summary>
	public static GameObject BeamPrefab()
	{
		GameObject beam = Engine.Prefab("GravityBeam");
		Sounds(beam.AddComponent<GravityBeam>());
		return beam;
	}

	/// <summary>A clip in each of the script's sound fields, as its prefab has them.</summary>
	public static void Sounds(MonoBehaviour script)
	{
		foreach (FieldInfo f in script.GetType().GetFields())
			if (f.FieldType == typeof(AudioClip)) f.SetValue(script, Clip(f.Name.TrimStart('_')));
	}

	/// <summary>The game's audio objects that are playing the clip.</summary>
	public static List<AudioObject> Playing(string clip)
	{
		List<AudioObject> playing = new List<AudioObject>();
		foreach (AudioObject o in Object.FindObjectsOfType(typeof(AudioObject)))
			if (o._source.isPlaying && o._source.clip != null && o._source.clip.name == clip) playing.Add(o);
		return playing;
	}

	/// <summary>
	/// Gives the boy the gravity beam, with the grape he throws: a prefab with its collision child, whose normal beam is
	/// a prefab of its own.
	/// </summary>
	public static void GiveGravityBeam(PlayerBase player)
	{
		GameObject beam = BeamPrefab();
		GameObject grape = Engine.Prefab("GravityGrape");
		GameObject collision = Engine.Prefab("_Collision");
		collision.transform.parent = grape.transform;
		collision.AddComponent<CollisionBehavior>();
		GravityGrape gravityGrape = grape.AddComponent<GravityGrape>();
		Sounds(gravityGrape);
		gravityGrape._beamObjectNormal = beam;
		player._gravityGrape = grape;
		MM.Get._gameState.AcquireItem(player._playerNum, BackpackItem.Type.GravityBeam, 1);
	}
}
