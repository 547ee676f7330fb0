using UnityEngine;

/// <summary>
/// The level objects of the world jobs, built as a level scene holds them: each gameplay object a respawn template
/// (an ActivationControl, so that a copy of it runs each time the level is entered), joined by event scripts.
/// </summary>
public static class WorldHelpers
{
	/// <summary>A gameplay object: a respawn template of the level.</summary>
	public static GameObject Template(GameObject root, string name, Vector3 position)
	{
		GameObject go = Assets.Child(root, name, position);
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
		GameObject collision = Assets.Child(parent, "_Collision", position);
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

	/// <summary>An exit pipe of a gravity pipe entrance, pointing down, that gives out gravity beams.</summary>
	public static GravityPipe ExitPipe(GameObject root, string name, Vector3 position)
	{
		GameObject exit = Template(root, name, position);
		exit.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
		Assets.Child(exit, "_Graphics", position);
		GravityPipe pipe = exit.AddComponent<GravityPipe>();
		pipe._eatsGrapes = false;
		pipe._spawnObject = (GameObject)Resources.Load("_Prefabs/Items/GravityBeam");
		pipe._exitPipes = new GravityPipe[0];
		pipe._delays = new GravityPipe.Delay[0];
		Assets.Sounds(pipe);
		pipe._idleSound = new AudioClip[0];
		return pipe;
	}

	/// <summary>The zone around the start, which starts the level's music (landing_MUS) and ambience (wind_AMB).</summary>
	public static void StartAudio(GameObject root)
	{
		GameObject start = Template(root, "StartAudio", new Vector3(0f, 1f, 0f));
		start.AddComponent<BoxCollider>().size = new Vector3(6f, 4f, 4f);
		AmbienceAudio audio = start.AddComponent<AmbienceAudio>();
		audio._rightMusicClip = Assets.Sound("landing_MUS");
		audio._rightAmbianceClip = Assets.Sound("wind_AMB");
	}

	/// <summary>
	/// Changes the stage as a door does, to the level's start door, and runs frames until the level is entered again
	/// with the boy alive and the game running.
	/// </summary>
	public static void ChangeStage(string levelName)
	{
		PlayerBase left = Room.Player;
		MM.Get._gameManager.TransitionStage(levelName, "DoorEntryPointStart");
		Room.RunUntil(() => left == null && Room.Running);
		// The level's copies start with the next frame.
		Engine.RunFrame();
	}
}
