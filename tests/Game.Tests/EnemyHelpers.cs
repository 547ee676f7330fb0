using UnityEngine;

/// <summary>
/// The enemies and hazards of the enemy jobs, built in the Room's level scene as a level holds them: enemies as
/// respawn templates (ActivationControl) with the children their scripts look up, navigation nodes and hazards as
/// plain scene content.
/// </summary>
public static class EnemyHelpers
{
	/// <summary>The live copy of a template (a template is kept inactive), or null.</summary>
	public static T Live<T>() where T : Component
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	/// <summary>A navigation node of the level at a place.</summary>
	public static NavigationNode Node(GameObject root, string name, Vector3 position)
	{
		GameObject node = Assets.Child(root, name, position);
		return node.AddComponent<NavigationNode>();
	}

	/// <summary>
	/// An Oldbot template running one of its behaviour types over the nodes. What Oldbot looks up: the fold, the
	/// graphics with its clips and hip bone, the collision behaviour on its root (a trigger box on the
	/// CollisionBehaviour layer, which a death removes) and a lifebar. Its touch hurts by one.
	/// </summary>
	public static GameObject Oldbot(GameObject root, int behaviorType, params NavigationNode[] nodes)
	{
		GameObject bot = Assets.Child(root, "Oldbot", nodes[0].transform.position);
		bot.layer = LayerMask.NameToLayer("CollisionBehaviour");
		bot.AddComponent<ActivationControl>();
		bot.AddComponent<Rigidbody>().isKinematic = true;
		BoxCollider box = bot.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.center = new Vector3(0f, 1.45f, 0f);
		box.size = new Vector3(1.6f, 2.9f, 1f);
		bot.AddComponent<CollisionBehavior>();

		Assets.Child(bot, "_Fold").AddComponent<FoldBehavior>();
		GameObject graphics = Assets.Child(bot, "_Fold/_Graphics");
		Assets.Clips(graphics, 1f, "colide_up", "fall_beam", "hurt", "idle", "idle_to_look", "idle_to_walk",
			"landing_beam", "levitate_back", "levitate_forward", "levitate_up", "look_down", "look_front", "look_to_idle",
			"look_up", "teleport_landing", "turn", "turn_walk", "walk", "walk_down", "walk_up");
		Assets.Child(bot, "_Fold/_Graphics/Oldbot_Root/Oldbot_Hips");
		Assets.Lifebar<EnemyLifebar>(bot, "_Lifebar");

		Oldbot oldbot = bot.AddComponent<Oldbot>();
		oldbot._behaviorType = behaviorType;
		oldbot._waypoints = nodes;
		oldbot._damage = new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero);
		oldbot._landEffect = Engine.Prefab("LandEffect");
		Assets.Sounds(oldbot);
		return bot;
	}

	/// <summary>An Oldbot template running one of its behaviour types between the nodes A at ax and B at bx.</summary>
	public static GameObject Patrol(GameObject root, int behaviorType, float ax, float bx)
	{
		return Oldbot(root, behaviorType, Node(root, "A", new Vector3(ax, 0.5f, 0f)), Node(root, "B", new Vector3(bx, 0.5f, 0f)));
	}

	/// <summary>
	/// An EnemyTurret template on the floor at x, firing a shot a second from its stick 1 above, along -right (left,
	/// toward the player's start, unless turned). What it looks up: the graphics with its clips and fold, the collision
	/// child, the stick.
	/// </summary>
	public static EnemyTurret Turret(GameObject root, float x, BulletBuilder.BulletType type)
	{
		GameObject turret = Assets.Child(root, "Turret", new Vector3(x, 0f, 0f));
		turret.AddComponent<ActivationControl>();
		GameObject graphics = Assets.Child(turret, "_Graphics");
		graphics.AddComponent<FoldBehavior>();
		Assets.Clips(graphics, 1f, "charge_up", "fire", "hurt");
		GameObject stick = Assets.Child(turret, "_Graphics/stick");
		stick.transform.localPosition = new Vector3(0f, 1f, 0f);
		GameObject collision = Assets.Child(turret, "_Collision");
		collision.layer = LayerMask.NameToLayer("CollisionBehaviour");
		collision.AddComponent<SphereCollider>().isTrigger = true;
		collision.AddComponent<CollisionBehavior>();

		EnemyTurret script = turret.AddComponent<EnemyTurret>();
		script._stick = stick.transform;
		script._bulletType = type;
		script._fireInterval = 1f;
		// A serialized field, which the scene holds (EnemyTurret's own Start does not make it, as EnemyBase's does).
		script._aabb = new BVAABB();
		script._damage = new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero);
		Assets.Sounds(script);
		return script;
	}

	/// <summary>
	/// A gravity beam standing up from the floor at x, as a thrown grape leaves its beam prefab in the level (it lasts
	/// its life of 5 s, then is disabled and removed).
	/// </summary>
	public static GravityBeam Beam(float x)
	{
		GameObject beam = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("_Prefabs/Items/GravityBeam"), new Vector3(x, 0f, 0f), Quaternion.identity);
		beam.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		return beam.GetComponent<GravityBeam>();
	}

	/// <summary>
	/// The cloud of a smoke bomb let out at a place in the level (it grows to its radius, hides the players in it, and
	/// goes after 10 s).
	/// </summary>
	public static SmokeBombDeployed Smoke(Vector3 position)
	{
		GameObject smoke = new GameObject("SmokeBombDeployed");
		smoke.transform.position = position;
		smoke.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		smoke.layer = LayerMask.NameToLayer("CollisionBehaviour");
		smoke.AddComponent<SphereCollider>().isTrigger = true;
		return smoke.AddComponent<SmokeBombDeployed>();
	}

	/// <summary>
	/// A spotlight whose disk (radius 2.5) goes round a looping path through the points once in 10 s, its light coming
	/// from an opening above; the disk is a trigger that touches what it lights.
	/// </summary>
	public static SpotLight Spotlight(GameObject root, params Vector3[] path)
	{
		GameObject light = Assets.Child(root, "SpotLight", path[0]);
		light.layer = LayerMask.NameToLayer("CollisionBehaviour");
		SphereCollider disk = light.AddComponent<SphereCollider>();
		disk.isTrigger = true;
		disk.radius = 2.5f;
		GameObject spline = Assets.Child(light, "_Spline");
		spline.AddComponent<Spline>()._looping = true;
		for (int i = 0; i < path.Length; ++i)
			Assets.Child(spline, "Point" + i, path[i]);
		Assets.Child(light, "_Opening", path[0] + new Vector3(0f, 12f, 0f));
		Assets.Child(light, "_GraphicsCircle").AddComponent<MeshRenderer>();
		GameObject cone = Assets.Child(light, "_GraphicsCone");
		cone.AddComponent<MeshRenderer>();
		cone.AddComponent<MeshFilter>();
		SpotLight script = light.AddComponent<SpotLight>();
		Assets.Sounds(script);
		return script;
	}

	/// <summary>
	/// A noise trigger volume: a box over the floor around x, with the event script its alarm sends to (it calls
	/// nothing further here).
	/// </summary>
	public static NoiseTrigger Noise(GameObject root, float x)
	{
		GameObject noise = Assets.Child(root, "NoiseTrigger", new Vector3(x, 1.5f, 0f));
		noise.layer = LayerMask.NameToLayer("CollisionBehaviour");
		BoxCollider box = noise.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(4f, 3f, 2f);
		noise.AddComponent<EventScript>();
		NoiseTrigger trigger = noise.AddComponent<NoiseTrigger>();
		Assets.Sounds(trigger);
		return trigger;
	}
}
