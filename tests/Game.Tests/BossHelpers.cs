using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The boss arenas of the boss tests, built in a Room level as the level scenes hold them: each boss is a respawn
/// template (an ActivationControl that keeps it running wherever the camera is) whose scripts find the children,
/// clips, sounds and prefabs they look up; and the hits the fights expect, through the game's own paths.
/// </summary>
public static class BossHelpers
{
	/// <summary>Gives the players the gravity beam, as the cave's cutscene does.</summary>
	public static void GiveBeam()
	{
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.GravityBeam, 1);
		MM.Get._gameState.AcquireItem(1, BackpackItem.Type.GravityBeam, 1);
	}

	/// <summary>
	/// The player steps up to a funnel's mouth (on the floor, or in the air below it), his hands at its height left
	/// of it, and throws a grape (the throw key) as soon as he can: it flies into the funnel, and is gone.
	/// </summary>
	public static void GrapeInto(PlayerBase player, FunnelBase funnel)
	{
		float hands = player._aabb._position.y - player.transform.position.y;
		GravityGrape thrown = Throw(player, () =>
		{
			Vector3 mouth = funnel.GetExitPoint();
			player.Teleport(new Vector3(mouth.x - 1.2f, Mathf.Max(0f, mouth.y - hands), 0f), 1f, true);
		});
		Room.RunUntil(() => thrown == null, 60);
	}

	/// <summary>A bomb (the player's bomb prefab) that goes off where it is, on its fuse.</summary>
	public static void BombAt(Vector3 position)
	{
		GameObject go = (GameObject)Object.Instantiate(Resources.Load("_Prefabs/Items/Bomb"), position, Quaternion.identity);
		Bomb bomb = go.GetComponent<Bomb>();
		bomb.Init(position, Vector3.zero, 1f, false, false);
		bomb._fuseTime = 0f;
		Room.RunUntil(() => go == null, 10);
	}

	/// <summary>A grape the player throws (the throw key, pressed as soon as he can throw again).</summary>
	public static GravityGrape Throw(PlayerBase player)
	{
		return Throw(player, () => { });
	}

	/// <summary>A grape the player throws, each try made where aim puts him.</summary>
	static GravityGrape Throw(PlayerBase player, Action aim)
	{
		List<GravityGrape> before = new List<GravityGrape>(GravityGrape._ALL_GRAPES);
		GravityGrape thrown = null;
		Room.RunUntil(() =>
		{
			aim();
			Engine.Press(KeyCode.X);
			Engine.RunFrame();
			thrown = GravityGrape._ALL_GRAPES.Find(g => !before.Contains(g));
			return thrown != null;
		}, 60);
		return thrown;
	}

	/// <summary>The grape as it reaches the collider on its way: its next step takes it into the collider.</summary>
	public static void Reach(GravityGrape grape, Collider target)
	{
		Vector3 way = ((Vector3)Assets.Field(grape, "_speed")).normalized;
		RaycastHit hit;
		Xunit.Assert.True(target.Raycast(new Ray(target.bounds.center - way * 10f, way), out hit, 20f));
		grape.transform.position = hit.point - way * 0.02f;
	}

	/// <summary>
	/// A bomb (the prefab that the player's bomb item throws) dropped onto the object: it goes off on the floor
	/// beside it, and its blast touches what is near.
	/// </summary>
	public static void BombOnto(GameObject target)
	{
		Vector3 position = new Vector3(target.transform.position.x, 2f, 0f);
		GameObject go = (GameObject)Object.Instantiate(Resources.Load("_Prefabs/Items/Bomb"), position, Quaternion.identity);
		go.GetComponent<Bomb>().Init(position, Vector3.zero, 1f, false, true);
		Room.RunUntil(() => go == null, 60);
	}

	/// <summary>
	/// A player carries the crate of the food to the Gourmand's mouth and drops it in (a crate that is carried goes
	/// where its carrier holds it).
	/// </summary>
	public static void Feed(Gourmand gourmand, GourmandFoodCrate.Type food)
	{
		GourmandFoodCrate crate = null;
		Room.RunUntil(() =>
		{
			crate = null;
			foreach (GourmandFoodCrate c in Object.FindObjectsOfType(typeof(GourmandFoodCrate)))
			{
				if (c._foodType == food && !c.BeingEaten && c.GetComponent<FoldBehavior>().GetT() == 1f) crate = c;
			}
			return crate != null;
		}, 1200);
		MovableObject carried = crate.GetComponent<MovableObject>();
		carried.PlayerPickup();
		crate.transform.position = gourmand._mouth.position + Vector3.up * 2f;
		Engine.RunFrame();
		carried.PlayerThrow(Vector3.zero);
		Room.RunUntil(() => crate.BeingEaten, 60);
	}

	/// <summary>
	/// The Butler's hall: the director with its camera shakes, the china prefab and its limits (x -15 to 15), the
	/// enemy death volumes far off, the appearing platform; the Butler (at the origin, bounds x -12 to 12) with its
	/// clips (the sweep loop lasts 4 s, the others 1 s), its sound point and hand trigger, the four funnels along
	/// its front (one grape fills each; their mouths open upward at the height of the players' hands), the lids
	/// and the points and effects it uses; and the defeated Butler.
	/// </summary>
	public static void ButlerHall(GameObject root)
	{
		GameObject arena = Template(root, "ButlerHall", Vector3.zero);

		GameObject d = Assets.Child(arena, "ButlerEventDirector");
		foreach (string shake in new string[] { "FlyIn", "FlyOut", "FunnelHit", "FunnelDestroy", "Figure8", "Died", "DiedCollide" })
		{
			Modifier(d, "_Shake" + shake);
		}
		ButlerEventDirector director = d.AddComponent<ButlerEventDirector>();
		Assets.Sounds(director);
		director._chinaPrefab = ChinaPiles();
		director._chinaLimitLeft = Assets.Child(arena, "ChinaLimitLeft").transform;
		director._chinaLimitLeft.position = new Vector3(-15f, 0f, 0f);
		director._chinaLimitRight = Assets.Child(arena, "ChinaLimitRight").transform;
		director._chinaLimitRight.position = new Vector3(15f, 0f, 0f);
		director._appearingPlatform = Assets.Child(arena, "AppearingPlatform");
		director._pushSpeed = 10f;
		director._enemyDeathVolumes = new DeathVolume[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject volume = Assets.Child(arena, "EnemyDeathVolume" + i, new Vector3(i == 0 ? -60f : 60f, 0f, 0f));
			volume.AddComponent<BoxCollider>().isTrigger = true;
			director._enemyDeathVolumes[i] = volume.AddComponent<DeathVolume>();
		}

		GameObject b = Assets.Child(arena, "Butler");
		GameObject g = Assets.Child(b, "_Graphics");
		Assets.Clips(g, 1f, "normal_idle", "sweep_loop_attack", "sweep_attack_to_idle", "fly_to_sweep", "detect", "head_fire", "explode",
			"enter_player_layer", "enter_player_layer_attack", "sweep_loop_hurt_right", "sweep_loop_hurt_left", "sweep_left_hurt",
			"sweep_middle_hurt", "sweep_right_hurt", "sweep_to_idle", "hurt", "figure_8", "figur_8_to_idle");
		Assets.Clips(g, 4f, "sweep_loop");
		Assets.Child(g, "Butler_Root/Butler_Hips/Butler_Spine/Butler_Spine1/Butler_Spine2/Butler_Neck");
		Assets.Child(g, "butler").AddComponent<SkinnedMeshRenderer>();
		// The hand that sweeps the china away, high above the players' throws.
		GameObject hand = Assets.Child(g, "Butler_Root/Butler_Hips/HandTrigger");
		hand.transform.localPosition = new Vector3(0f, 8f, 0f);
		hand.layer = LayerMask.NameToLayer("CollisionBehaviour");
		hand.AddComponent<BoxCollider>();
		hand.AddComponent<CollisionBehavior>();
		hand.AddComponent<ButlerTrigger>();
		Assets.Child(b, "_SoundPoint");

		Butler butler = b.AddComponent<Butler>();
		Assets.Sounds(butler);
		butler._director = director;
		butler._boundsMin = -12f;
		butler._boundsMax = 12f;
		butler._funnels = new Funnel[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject f = Assets.Child(g, "Funnel" + i);
			f.transform.localPosition = new Vector3(-4.5f + 3f * i, -0.6f, 0f);
			f.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
			Assets.Child(f, "funnel/spinner");
			Assets.Child(f, "funnelBroken");
			Funnel funnel = f.AddComponent<Funnel>();
			funnel._idleSound = new AudioClip[0];
			funnel._distanceCheckIs2D = true;
			funnel._lifebar = Assets.Lifebar<Lifebar>(f, "_Lifebar");
			funnel._listener = b;
			butler._funnels[i] = funnel;
		}
		butler._funnelbotSpawnLidL = Assets.Clips(Assets.Child(b, "LidL"), 0.5f, "ButlerLidOpening", "ButlerLidClosing");
		butler._funnelbotSpawnLidR = Assets.Clips(Assets.Child(b, "LidR"), 0.5f, "ButlerLidOpening", "ButlerLidClosing");
		butler._funnelbotSpawnPointL = Assets.Child(b, "FunnelbotSpawnL").transform;
		butler._funnelbotSpawnPointR = Assets.Child(b, "FunnelbotSpawnR").transform;
		butler._missileSpawnPointL = Assets.Child(b, "MissileSpawnL").transform;
		butler._missileSpawnPointR = Assets.Child(b, "MissileSpawnR").transform;
		butler._missilePrefab = Engine.Prefab("ButlerHomingMissile");
		butler._noseExplosion = Engine.Prefab("NoseExplosion");
		butler._dieExplosion = Engine.Prefab("DieExplosion");
		butler._dieExplosionPoints = new Transform[] { Assets.Child(b, "DieExplosionPoint").transform };
		butler._funnelEffectHurt = Engine.Prefab("FunnelHurt");
		butler._funnelEffectFinalHurt = Engine.Prefab("FunnelFinalHurt");
		butler._transformDustpan = Assets.Child(g, "Dustpan").transform;
		butler._transformBrush = Assets.Child(g, "Brush").transform;
		butler._effectDustpanExplosion = Engine.Prefab("DustpanExplosion");
		butler._effectBrushExplosion = Engine.Prefab("BrushExplosion");
		butler._transformHandL = Assets.Child(g, "HandL").transform;
		butler._transformHandR = Assets.Child(g, "HandR").transform;
		director._butler = butler;

		GameObject bd = Assets.Child(arena, "ButlerDefeated");
		Assets.Clips(Assets.Child(bd, "_Graphics"), 1f, "normal_idle_dialog", "lastword", "normal_enter_dialog", "normal_listen_dialog", "dialog_normal_talk");
		Assets.Sounds(Assets.Child(bd, "_Ambience").AddComponent<SceneAudio>());
		Assets.Child(bd, "_EnemySpawnPoint");
		ButlerDefeated defeated = bd.AddComponent<ButlerDefeated>();
		Assets.Sounds(defeated);
		defeated._lastWordTriggerX = 100f;
		defeated._enemy = Engine.Prefab("Funnelbot");
		defeated._enemy.AddComponent<ActivationControl>();
		defeated._enemy.AddComponent<SpawnOnDestroy>();
		defeated._playerOne = Assets.Child(bd, "PlayerOne").transform;
		defeated._playerTwo = Assets.Child(bd, "PlayerTwo").transform;
		director._butlerDefeated = defeated;
	}

	/// <summary>
	/// The china prefab: a container of pile variants (the director keeps one). A pile stands on its pivot: its box,
	/// its damage collision, and its dishes above the floor.
	/// </summary>
	static GameObject ChinaPiles()
	{
		GameObject piles = Engine.Prefab("ChinaPiles");
		for (int i = 0; i < 2; i++)
		{
			GameObject pile = Assets.PrefabChild(piles, "Pile" + i);
			pile.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
			GameObject g = Assets.PrefabChild(pile, "_Graphics");
			g.AddComponent<Animation>().AddClip(Assets.Clip("DishPile", 1f), "DishPile");
			for (int dish = 0; dish < 3; dish++)
			{
				GameObject d = Assets.PrefabChild(g, "Dish" + dish);
				d.transform.localPosition = new Vector3(0f, 0.5f * dish, 0f);
				d.AddComponent<MeshRenderer>();
			}
			GameObject collision = Assets.PrefabChild(pile, "_Collision");
			collision.layer = LayerMask.NameToLayer("CollisionBehaviour");
			collision.AddComponent<BoxCollider>().isTrigger = true;
			collision.AddComponent<CollisionBehavior>();
			BreakableChina china = pile.AddComponent<BreakableChina>();
			Assets.Sounds(china);
			china._shatterEffect = Engine.Prefab("ChinaShatter");
			china._landEffect = Engine.Prefab("ChinaLand");
		}
		return piles;
	}

	/// <summary>
	/// Brice's cave: the director (the intro starts as a player is below y 5) with its camera modifiers and the
	/// fight's checkpoint; Brice (hovering at x 6, y 5) with his clips (1 s), his collisions (the hurting one
	/// "hurtPlayer"), his three shield rings of two parts each, the protect and GP shields, his camera shakes and
	/// lifebar, his bullet, pickup and effects, and his conversation (one line, then StartFight; the player steps
	/// to x 2 for it); and the defeated Brice below him, whose conversation (walked into) gives the key.
	/// </summary>
	public static void BriceCave(GameObject root)
	{
		GameObject arena = Template(root, "BriceCave", Vector3.zero);

		GameObject d = Assets.Child(arena, "BriceEventDirector");
		BriceEventDirector director = d.AddComponent<BriceEventDirector>();
		Assets.Sounds(director);
		director._introductionTriggerY = 5f;
		director._timeToWaitBeforeCrawlUp = 1f;
		director._cameraModifierAfterDefeat = Modifier(arena, "CameraAfterDefeat");
		director._cameraModifierFight = Modifier(arena, "CameraFight");
		director._cameraModifierCave = Modifier(arena, "CameraCave");
		director._cameraModifierPostFight = Modifier(arena, "CameraPostFight");
		director._checkPoint = Assets.Child(arena, "CheckPoint").AddComponent<CheckPointVolume>();

		GameObject b = Assets.Child(arena, "Brice", new Vector3(6f, 5f, 0f));
		Assets.Clips(Assets.Child(b, "_Graphics"), 1f, "normal_idle", "angry_idle", "falling_loop", "falling_start", "in_place", "normal_idle_dialog",
			"normal_talk_dialog", "normal_listen_dialog", "damage", "open_shield");
		GameObject collision = Assets.Child(b, "_Collision");
		collision.layer = LayerMask.NameToLayer("CollisionBehaviour");
		SphereCollider body = collision.AddComponent<SphereCollider>();
		body.isTrigger = true;
		// An id left empty in the inspector is an empty string.
		collision.AddComponent<CollisionBehavior>()._id = string.Empty;
		GameObject hurt = Assets.Child(b, "_CollisionHurtPlayer");
		hurt.layer = LayerMask.NameToLayer("CollisionBehaviour");
		hurt.AddComponent<SphereCollider>().isTrigger = true;
		hurt.AddComponent<CollisionBehavior>()._id = "hurtPlayer";
		Brice brice = b.AddComponent<Brice>();
		string[] rings = { "inner_ctrl", "middle_ctrl", "outer_ctrl" };
		for (int layer = 0; layer < 3; layer++)
		{
			for (int i = 0; i < 2; i++)
			{
				GameObject part = Assets.Child(b, "_Shield/" + rings[layer] + "/part" + i);
				part.transform.localPosition = new Vector3((i == 0 ? -1f : 1f) * (1.5f + layer), 0f, 0f);
				part.AddComponent<MeshRenderer>();
				GameObject partCollision = Assets.Child(part, "_Collision");
				partCollision.AddComponent<BoxCollider>();
				partCollision.AddComponent<CollisionBehavior>();
				BriceShieldPart shieldPart = part.AddComponent<BriceShieldPart>();
				Assets.Sounds(shieldPart);
				shieldPart._brice = brice;
				shieldPart._layer = layer;
			}
		}
		Assets.Child(b, "_ShieldGP");
		Assets.Child(b, "_ShieldProtect");
		Modifier(b, "_Shakes/Hit");
		Modifier(b, "_Shakes/HitFinal");
		Assets.Sounds(brice);
		brice._director = director;
		brice._centerPosition = new Vector3(0f, 8f, 0f);
		brice._lifebar = Assets.Lifebar<Lifebar>(b, "_Lifebar");
		brice._prefabBriceBullet = BriceBullet();
		brice._pickupPrefab = (GameObject)Resources.Load("_Prefabs/BackpackItemPickup");
		brice._pickupSpawnPoints = new Transform[] { Assets.Child(arena, "PickupSpawn0").transform, Assets.Child(arena, "PickupSpawn1").transform };
		brice._pickupSpawnPoints[0].position = new Vector3(-10f, 1f, 0f);
		brice._pickupSpawnPoints[1].position = new Vector3(-14f, 1f, 0f);
		brice._effectHit = Engine.Prefab("BriceHit");
		brice._effectHitFinal = Engine.Prefab("BriceHitFinal");
		brice._damage = new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero);
		brice._lightFight = Assets.Child(arena, "LightFight");
		brice._lightPostFight = Assets.Child(arena, "LightPostFight");
		GameObject talk = Assets.Child(arena, "BriceDialog");
		Assets.Child(talk, "PlayerTargetPosition0", new Vector3(2f, 0f, 0f));
		Assets.Child(talk, "PlayerTargetPosition1", new Vector3(1f, 0f, 0f));
		brice._dialog = Assets.Dialog(talk, "{\"script\":[{\"npc\":0,\"text\":\"test_dialog_01\"},{\"object\":0,\"call\":\"StartFight\"}]}", new Actor[] { Assets.Speaker(b) }, b);
		director._brice = brice;

		GameObject bd = Assets.Child(arena, "BriceDefeated", new Vector3(12f, 0f, 0f));
		Assets.Child(bd, "_Fold").AddComponent<FoldBehavior>();
		Assets.Clips(Assets.Child(bd, "_Fold/_Graphics"), 1f, "crawl_up", "normal_idle_dialog", "normal_talk_dialog", "normal_listen_dialog");
		BriceDefeated defeated = bd.AddComponent<BriceDefeated>();
		Assets.Sounds(defeated);
		defeated._director = director;
		defeated._keyPrefab = Engine.Prefab("Key");
		defeated._keyHole = Assets.Child(arena, "KeyHole").AddComponent<KeyHole>();
		defeated._dropKeyPosition = new Vector3(10f, 1f, 0f);
		defeated._smokeAndEffects = new GameObject[0];
		GameObject handOver = Assets.Child(bd, "Dialog");
		GameObject trigger = Assets.Child(handOver, "_Collision");
		trigger.layer = LayerMask.NameToLayer("CollisionBehaviour");
		trigger.AddComponent<BoxCollider>().isTrigger = true;
		trigger.AddComponent<CollisionBehavior>();
		Assets.Child(handOver, "PlayerTargetPosition0", new Vector3(10f, 0f, 0f));
		Assets.Child(handOver, "PlayerTargetPosition1", new Vector3(9f, 0f, 0f));
		defeated._dialog = Assets.Dialog(handOver, "{\"script\":[{\"npc\":0,\"text\":\"test_dialog_02\"},{\"object\":0,\"call\":\"GiveKey\"}]}", new Actor[] { Assets.Speaker(bd) }, bd);
		defeated._dialog._active = true;
		director._briceDefeated = defeated;
	}

	/// <summary>Brice's bullet: its collision (off until it bursts), and its bullet, explosion and falloff graphics.</summary>
	static GameObject BriceBullet()
	{
		GameObject bullet = Engine.Prefab("BriceBullet");
		GameObject collision = Assets.PrefabChild(bullet, "_Collision");
		collision.layer = LayerMask.NameToLayer("CollisionBehaviour");
		collision.AddComponent<SphereCollider>().isTrigger = true;
		collision.AddComponent<CollisionBehavior>();
		Assets.PrefabChild(bullet, "_Graphics/_Bullet").AddComponent<MeshRenderer>();
		Assets.PrefabChild(bullet, "_Graphics/_Explosion").AddComponent<MeshRenderer>();
		Assets.PrefabChild(bullet, "_Graphics/_Falloff").AddComponent<MeshRenderer>();
		BriceBullet bb = bullet.AddComponent<BriceBullet>();
		Assets.Sounds(bb);
		bb._damage = new Damage(Damage.DamageFlags.Explosion, 1, Vector3.zero);
		return bullet;
	}

	/// <summary>
	/// The Crook's lair: the cinematic with its look zone (x 3 to 4) and shoot zone (x 6 to 7), the look and
	/// shooting spots, the spline he comes down along, its camera effects, the players' wake-up clip (3 s) and the
	/// conversation (one line); and the Crook, drawn at fifteen times his model's size, with his clips (1 s), his two
	/// collisions (the second below the first), his bones, the funnel under his lid (its mouth opens upward), his
	/// lifebar, camera effects, paths, the spots he shoots from and spawns at, his bombs, bullets and minions.
	/// </summary>
	public static void CrookLair(GameObject root)
	{
		GameObject arena = Template(root, "CrookLair", Vector3.zero);

		GameObject c = Assets.Child(arena, "Crook");
		GameObject g = Assets.Child(c, "Graphics");
		Crook crook = c.AddComponent<Crook>();
		crook._animation = Assets.Clips(g, 1f, "idle", "loading", "load_shoot_ones", "load_shoot_many", "angry_pose", "hurt_bomb", "dizzy",
			"dizzy_angry", "lift", "lock", "looking_intro", "loading_intro_1", "normal_listen_dialog", "normal_talk_dialog");
		Mesh[] meshes = new Mesh[2];
		for (int i = 0; i < meshes.Length; i++)
		{
			meshes[i] = new Mesh();
			meshes[i].bounds = new Bounds(Vector3.zero, Vector3.one * (0.1f + 0.01f * i));
		}
		crook._collisionMeshes = meshes;
		foreach (string name in new string[] { "Collision", "Collision2" })
		{
			GameObject collision = Assets.Child(g, name);
			collision.layer = LayerMask.NameToLayer("CollisionBehaviour");
			collision.AddComponent<MeshCollider>().sharedMesh = new Mesh();
			collision.GetComponent<MeshCollider>().sharedMesh.bounds = new Bounds(name == "Collision" ? Vector3.zero : Vector3.down * 0.12f, Vector3.one * 0.1f);
			collision.AddComponent<CollisionBehavior>();
		}
		string hips = "Graphics/crook_Root/crook_Hips";
		crook._hipJoint = Assets.Child(c, hips).transform;
		crook._bombJoint = Assets.Child(c, hips + "/crook_RightUpLeg").transform;
		Assets.Child(c, hips + "/crook_RightUpLeg/SpawnBomb");
		crook._spineJoint = Assets.Child(c, hips + "/crook_Spine").transform;
		crook._spine1Joint = Assets.Child(c, hips + "/crook_Spine/crook_Spine1").transform;
		crook._lidJoint = Assets.Child(c, hips + "/crook_Spine/crook_Spine1/crook_Lid").transform;
		crook._leftEye = Assets.Child(c, hips + "/crook_Spine/crook_Spine1/crook_LeftEye").transform;
		crook._rightEye = Assets.Child(c, hips + "/crook_Spine/crook_Spine1/crook_RightEye").transform;
		crook._gunJoint = Assets.Child(c, "Graphics/gun_Root").transform;
		Assets.Child(c, "Graphics/gun_Root/gun_Pipe/SpawnBullet");
		// The funnel sits in world units under the lid, above his body (the model is drawn fifteen times its size).
		GameObject holder = Assets.Child(crook._lidJoint.gameObject, "FunnelHolder");
		holder.transform.localPosition = Vector3.up * 0.15f;
		holder.transform.localScale = Vector3.one / 15f;
		GameObject f = Assets.Child(holder, "CrookFunnel");
		f.transform.localScale = Vector3.one;
		f.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
		Assets.Child(f, "funnel/_Graphics");
		CrookFunnel funnel = f.AddComponent<CrookFunnel>();
		funnel._crook = crook;
		funnel._explosion = Engine.Prefab("FunnelExplosion");
		funnel._idleSound = new AudioClip[0];
		funnel._distanceCheckIs2D = true;

		Assets.Sounds(crook);
		crook._deathEffect = Assets.Child(c, "DeathEffect");
		crook._lifeBar = Assets.Lifebar<EnemyLifebar>(c, "_Lifebar");
		crook._startPoint = Spot(arena, "StartPoint", new Vector3(0f, 8f, 0f));
		crook._shootingPoint = Spot(arena, "ShootingPoint", new Vector3(0f, 6f, 0f));
		crook._playerPosition = Spot(arena, "PlayerPosition", new Vector3(-8f, 0f, 0f));
		crook._path = Path(arena, "Path", true, new Vector3(-8f, 8f, 0f), new Vector3(0f, 12f, 0f), new Vector3(8f, 8f, 0f), new Vector3(0f, 6f, 0f));
		crook._deathPath = Path(arena, "DeathPath", false, Vector3.zero, new Vector3(2f, 4f, 0f), new Vector3(4f, -10f, 0f));
		crook._appearingPlatforms = new AppearingPlatform[0];
		crook._foldingSprings = new FoldBehavior[0];
		crook._bulletSpawns = new Transform[6];
		for (int i = 0; i < 6; i++)
		{
			crook._bulletSpawns[i] = Spot(arena, "BulletSpawn" + i, new Vector3(-10f + 4f * i, 0.5f, 0f));
		}
		crook._enemySpawns = new Transform[] { Spot(arena, "EnemySpawn0", new Vector3(-12f, 1f, 0f)), Spot(arena, "EnemySpawn1", new Vector3(12f, 1f, 0f)) };
		crook._enemies = new Transform[] { Minion("Minion").transform, Minion("MinionWithVest").transform };
		crook._items = new DropItemsObject[] { null, null };
		crook._originalMod = Modifier(arena, "CameraOriginal");
		crook._shootingMod = Modifier(arena, "CameraShooting");
		crook._shootShake = Modifier(arena, "ShakeShoot");
		crook._deathShake = Modifier(arena, "ShakeDeath");
		crook._bombPrefab = CrookBomb("CrookBomb").transform;
		crook._redBombPrefab = CrookBomb("CrookBombRed").transform;
		crook._bulletPrefab = CrookBullet().transform;
		crook._smokePrefab = Engine.Prefab("GunSmoke").transform;
		crook._damage = new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero);

		GameObject cin = Assets.Child(arena, "CrookCinematic");
		foreach (string zone in new string[] { "Look", "Shoot" })
		{
			GameObject z = Assets.Child(cin, zone == "Look" ? "_Collision1" : "_Collision2", new Vector3(zone == "Look" ? 3.5f : 6.5f, 1f, 0f));
			z.layer = LayerMask.NameToLayer("CollisionBehaviour");
			z.AddComponent<BoxCollider>().isTrigger = true;
			z.AddComponent<CollisionBehavior>()._id = zone;
		}
		CrookCinematic cinematic = cin.AddComponent<CrookCinematic>();
		Assets.Sounds(cinematic);
		cinematic._crook = crook;
		cinematic._lookPosition = Spot(arena, "LookPosition", new Vector3(10f, 2f, 0f));
		cinematic._playerPosition = crook._playerPosition;
		cinematic._shootSpline = Path(arena, "ShootSpline", false, new Vector3(12f, 10f, 0f), new Vector3(8f, 8f, 0f), new Vector3(2f, 8f, 0f));
		cinematic._shootShake = crook._shootShake;
		cinematic._wakeUpMod = Modifier(arena, "CameraWakeUp");
		cinematic._wakeUpClip = Assets.Clip("wakeUp", 3f);
		cinematic._dialog = Assets.Dialog(Assets.Child(arena, "CrookDialog"), "{\"script\":[{\"npc\":0,\"text\":\"test_dialog_01\"}]}", new Actor[] { Assets.Speaker(c) });
	}

	/// <summary>
	/// The Gourmand's dining hall: the Gourmand (at x -10) with his clips (1 s), his body collision, his mouth (a
	/// trigger at x -6, y 1.5) and jaw, the funnel on his head (its mouth opens upward at x -8, y 5.7), his event
	/// script; his conversation (walked into at x -2; one line, then ActivateBottomSwitch); the four dispensers
	/// (x 8 to 14), each dropping its own food crate; the three slot wheels and screens; four conveyor belts high
	/// up, with a spike of each set on the first; the laser field and its fold, the enemy dispenser fold, the bottom
	/// dispenser's event, the floor that gives way, the lighting and the checkpoint.
	/// </summary>
	public static void DiningHall(GameObject root)
	{
		GameObject arena = Template(root, "DiningHall", Vector3.zero);

		GameObject go = Assets.Child(arena, "Gourmand", new Vector3(-10f, 0f, 0f));
		GameObject g = Assets.Child(go, "_Graphics");
		Assets.Clips(g, 1f, "normal_idle_open_mouth", "angry_idle_open_mouth", "pull_levers", "open_mouth_beam", "angry_close_mouth", "chew",
			"angry_chew_II", "rumble", "angry_rumble", "fall_through_floor", "open_mouth", "spit", "normal_idle_dialog", "angry_idle_dialog");
		Assets.Child(g, "gourmand").AddComponent<SkinnedMeshRenderer>();
		GameObject body = Assets.Child(go, "_Collision", new Vector3(-10f, 1f, 0f));
		body.layer = LayerMask.NameToLayer("CollisionBehaviour");
		body.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
		body.AddComponent<CollisionBehavior>();
		GameObject mouth = Assets.Child(go, "_Mouth", new Vector3(-6f, 1.5f, 0f));
		mouth.layer = LayerMask.NameToLayer("CollisionBehaviour");
		BoxCollider mouthBox = mouth.AddComponent<BoxCollider>();
		mouthBox.size = new Vector3(2f, 2f, 2f);
		mouthBox.isTrigger = true;
		mouth.AddComponent<CollisionBehavior>()._id = "mouth";
		go.AddComponent<EventScript>();
		Gourmand gourmand = go.AddComponent<Gourmand>();
		Assets.Sounds(gourmand);
		gourmand._mouth = mouth.transform;
		gourmand._jaw = Assets.Child(g, "Jaw").transform;
		gourmand._spitPos = Assets.Child(g, "Jaw/SpitPos").transform;
		gourmand._spit = Engine.Prefab("Spit").transform;
		gourmand._spitMats = new Material[] { new Material(Shader.Find("Diffuse")), new Material(Shader.Find("Diffuse")), new Material(Shader.Find("Diffuse")), new Material(Shader.Find("Diffuse")) };
		gourmand._redMaterial = new Material(Shader.Find("Diffuse"));
		gourmand._beamPrefab = Engine.Prefab("GourmandBeam");
		gourmand._damage = new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero);
		gourmand._inhale = Assets.Child(go, "Inhale");
		gourmand._angryShake = Modifier(arena, "ShakeAngry");
		gourmand._deathShake = Modifier(arena, "ShakeDeath");
		gourmand._preCombatLighting = Assets.Child(arena, "LightingPreCombat");
		gourmand._postCombatLighting = Assets.Child(arena, "LightingPostCombat");
		gourmand._checkPoint = Spot(arena, "CheckPoint", new Vector3(-2f, 0.5f, 0f));

		GameObject f = Assets.Child(go, "GourmandFunnel", new Vector3(-8f, 4f, 0f));
		f.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
		GourmandFunnel funnel = f.AddComponent<GourmandFunnel>();
		funnel._gourmand = gourmand;
		funnel._idleSound = new AudioClip[0];
		funnel._distanceCheckIs2D = true;

		GameObject talk = Assets.Child(arena, "GourmandDialog");
		GameObject trigger = Assets.Child(talk, "_Collision", new Vector3(-2f, 1f, 0f));
		trigger.layer = LayerMask.NameToLayer("CollisionBehaviour");
		trigger.AddComponent<BoxCollider>().isTrigger = true;
		trigger.AddComponent<CollisionBehavior>();
		Assets.Child(talk, "PlayerTargetPosition0", new Vector3(-3f, 0f, 0f));
		Assets.Child(talk, "PlayerTargetPosition1", new Vector3(-4f, 0f, 0f));
		gourmand._dialog = Assets.Dialog(talk, "{\"script\":[{\"npc\":0,\"text\":\"test_dialog_01\"},{\"object\":0,\"call\":\"ActivateBottomSwitch\"}]}", new Actor[] { Assets.Speaker(go) }, go);
		gourmand._dialog._active = true;

		gourmand._dispensers = new GourmandDispenser[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject d = Assets.Child(arena, "Dispenser" + i, new Vector3(8f + 2f * i, 4f, 0f));
			Assets.Child(d, "_SpawnPoint");
			GourmandDispenser dispenser = d.AddComponent<GourmandDispenser>();
			Assets.Sounds(dispenser);
			dispenser._crate = Crate((GourmandFoodCrate.Type)i);
			gourmand._dispensers[i] = dispenser;
		}
		GameObject slots = Assets.Child(arena, "Slots");
		gourmand._slots = new SlotWheel[3];
		gourmand._screens = new Renderer[3];
		for (int i = 0; i < 3; i++)
		{
			gourmand._slots[i] = Assets.Child(slots, "Wheel" + i).AddComponent<SlotWheel>();
			gourmand._screens[i] = Assets.Child(slots, "Screen" + i).AddComponent<MeshRenderer>();
		}
		gourmand._conveyorBelts = new ConveyorBelt[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject belt = Assets.Child(arena, "ConveyorBelt" + i, new Vector3(-12f + 8f * i, 12f, 0f));
			ConveyorBelt cb = belt.AddComponent<ConveyorBelt>();
			cb._endA = Assets.Child(belt, "EndA").transform;
			cb._endB = Assets.Child(belt, "EndB").transform;
			cb._endB.localPosition = Vector3.right * 4f;
			Assets.Child(belt, "_Collision").AddComponent<CollisionBehavior>();
			Assets.Child(belt, "_Graphics/part/belt").AddComponent<MeshRenderer>();
			cb._endAGraphicsWheel = Assets.Child(belt, "WheelA").transform;
			cb._endBGraphicsWheel = Assets.Child(belt, "WheelB").transform;
			Assets.Sounds(cb);
			gourmand._conveyorBelts[i] = cb;
		}
		gourmand._spikeSetOne = new ConveyorBeltSpike[] { Spike(arena, "SpikeOne", gourmand._conveyorBelts[0]) };
		gourmand._spikeSetTwo = new ConveyorBeltSpike[] { Spike(arena, "SpikeTwo", gourmand._conveyorBelts[0]) };
		gourmand._foldOutCombat = new FoldBehavior[] { Assets.Child(arena, "LaserFold").AddComponent<FoldBehavior>() };
		gourmand._dispenserFoldBehaviours = new FoldBehavior[] { Assets.Child(arena, "EnemyDispenserFold").AddComponent<FoldBehavior>() };
		gourmand._bottomDispenser = Assets.Child(arena, "BottomDispenser").AddComponent<EventScript>();
		GourmandLaserField field = Assets.Child(arena, "LaserField").AddComponent<GourmandLaserField>();
		field._normalRect = new Rect(-4f, 0f, 8f, 3f);
		field._wasFedRect = new Rect(-16f, 0f, 32f, 3f);
		gourmand._laserField = field;
		GameObject floor = Assets.Child(arena, "GourmandFloor", new Vector3(-10f, -2f, 0f));
		floor.AddComponent<BoxCollider>();
		gourmand._floor = floor.AddComponent<GourmandFloor>();
	}

	/// <summary>A food crate: a movable crate of its food that unfolds as it is dropped.</summary>
	static GameObject Crate(GourmandFoodCrate.Type type)
	{
		GameObject crate = Engine.Prefab("FoodCrate" + type);
		GameObject collision = Assets.PrefabChild(crate, "_Collision");
		collision.layer = LayerMask.NameToLayer("MovableObject");
		collision.AddComponent<Rigidbody>().isKinematic = true;
		collision.AddComponent<BoxCollider>();
		collision.AddComponent<CollisionBehavior>();
		crate.AddComponent<FoldBehavior>();
		crate.AddComponent<MovableObject>();
		crate.AddComponent<GourmandFoodCrate>()._foodType = type;
		return crate;
	}

	/// <summary>A spike that rides a conveyor belt, folded away until its set comes out.</summary>
	static ConveyorBeltSpike Spike(GameObject arena, string name, ConveyorBelt belt)
	{
		GameObject spike = Assets.Child(arena, name, belt.transform.position);
		GameObject collision = Assets.Child(spike, "_Collision");
		collision.AddComponent<BoxCollider>().isTrigger = true;
		collision.AddComponent<CollisionBehavior>();
		collision.AddComponent<MeshRenderer>();
		spike.AddComponent<FoldBehavior>();
		ConveyorBeltSpike cbs = spike.AddComponent<ConveyorBeltSpike>();
		cbs._conveyorBelt = belt;
		cbs._damage = new Damage(Damage.DamageFlags.Spike, 1, Vector3.zero);
		return cbs;
	}

	/// <summary>
	/// Ken's chase: the trigger the players walk into (x 3) and Ken (at x 10, out of their way) with his clips (the
	/// button pressed over 3 s at half speed, the run and jump over 3 s, 1 s others), his hips, his collision and
	/// event script, the explosions along the run, the tiles, the checkpoint (x -1) and the box whose players it
	/// takes (x -2 to 6), the folds of the fall, and the conversation at the run's end (walked into at x 7: Dialog,
	/// one line, DialogEnd).
	/// </summary>
	public static void KenRun(GameObject root)
	{
		GameObject arena = Template(root, "KenRun", Vector3.zero);

		GameObject k = Assets.Child(arena, "Ken", new Vector3(10f, 0f, 0f));
		Animation animation = Assets.Clips(k, 1f, "normal_talk_dialog", "normal_listen_dialog", "fall");
		Assets.Clips(k, 3f, "push_the_button", "Ken_run_jump");
		Assets.Child(k, "Slybot_Root/Slybot_Hips");
		k.AddComponent<BoxCollider>().isTrigger = true;
		k.AddComponent<CollisionBehavior>();
		EventScript follow = k.AddComponent<EventScript>();
		KenChase chase = k.AddComponent<KenChase>();
		Assets.Sounds(chase);
		chase._explosions = Assets.Child(arena, "Explosions").transform;
		Spot(chase._explosions.gameObject, "Explosion0", new Vector3(4f, 1f, 0f));
		chase._explosionEffect = Engine.Prefab("Explosion");
		chase._tiles = Assets.Child(arena, "Tiles");
		chase._checkPoint = Spot(arena, "CheckPoint", new Vector3(-1f, 0.5f, 0f));
		GameObject box = Assets.Child(arena, "CheckPointBox", new Vector3(2f, 1f, 0f));
		box.AddComponent<BoxCollider>().size = new Vector3(8f, 2f, 1f);
		chase._checkPointCollider = box.collider;
		chase._folds = new FoldBehavior[] { Assets.Child(arena, "FallFold").AddComponent<FoldBehavior>() };
		chase._damage = new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero);
		GameObject talk = Assets.Child(k, "KenDialog");
		GameObject trigger = Assets.Child(talk, "_Collision", new Vector3(7f, 1f, 0f));
		trigger.layer = LayerMask.NameToLayer("CollisionBehaviour");
		trigger.AddComponent<BoxCollider>().isTrigger = true;
		trigger.AddComponent<CollisionBehavior>();
		Assets.Child(talk, "PlayerTargetPosition0", new Vector3(7f, 0f, 0f));
		Assets.Child(talk, "PlayerTargetPosition1", new Vector3(6f, 0f, 0f));
		chase._dialog = Assets.Dialog(talk, "{\"script\":[{\"object\":0,\"call\":\"Dialog\"},{\"npc\":0,\"text\":\"test_dialog_01\"},{\"object\":0,\"call\":\"DialogEnd\"}]}", new Actor[] { Assets.Speaker(k) }, k);

		GameObject area = Assets.Child(arena, "ChaseTrigger", new Vector3(3f, 1f, 0f));
		area.layer = LayerMask.NameToLayer("CollisionBehaviour");
		area.AddComponent<BoxCollider>().isTrigger = true;
		area.AddComponent<AreaTrigger>()._doesReset = false;
		area.AddComponent<EventScript>().connections.Add(k.GetComponent<EventScript>());
	}

	/// <summary>
	/// Ken's siege: Ken (at x 10) with his fold, his clips (his eyes come off over 5 s, his walk loops each second,
	/// moving him a unit), his collision (four units tall: he stands on the floors of the siege, two below the
	/// room's) and sparks, and one of his eyes (its light roams x -15 to 15, y 0 to 8);
	/// and the key man (at x -10) whose unlock takes 5 s (8 s on Hard) and then opens the door.
	/// </summary>
	public static void KenSiege(GameObject root)
	{
		GameObject arena = Template(root, "KenSiege", Vector3.zero);

		GameObject k = Assets.Child(arena, "Ken", new Vector3(10f, 0f, 0f));
		Assets.Child(k, "_Fold").AddComponent<FoldBehavior>();
		GameObject g = Assets.Child(k, "_Fold/_Rotate/_Graphics");
		Assets.Clips(g, 1f, "Take 003");
		Assets.Clips(g, 5f, "eye_off");
		g.AddComponent<RootMotionCurve>()._positionX = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		GameObject collision = Assets.Child(k, "_Fold/_Rotate/_Collision");
		collision.transform.localPosition = Vector3.up * 2f;
		collision.layer = LayerMask.NameToLayer("CollisionBehaviour");
		BoxCollider body = collision.AddComponent<BoxCollider>();
		body.size = new Vector3(1f, 4f, 1f);
		body.isTrigger = true;
		collision.AddComponent<CollisionBehavior>();
		Ken ken = k.AddComponent<Ken>();
		Assets.Sounds(ken);
		ken._damage = new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero);
		ken._meshEyeL = Assets.Child(g, "EyeL").transform;
		ken._meshEyeR = Assets.Child(g, "EyeR").transform;
		ken._sparksGameObject = Assets.Child(k, "Sparks");
		ken._sparksGameObject.AddComponent<ParticleSystem>();

		GameObject e = Assets.Child(arena, "KensEye", new Vector3(0f, 4f, 0f));
		e.layer = LayerMask.NameToLayer("CollisionBehaviour");
		e.AddComponent<SphereCollider>().isTrigger = true;
		Assets.Child(e, "_GraphicsCircle").AddComponent<MeshRenderer>();
		GameObject cone = Assets.Child(e, "_GraphicsCone");
		cone.AddComponent<MeshRenderer>();
		cone.AddComponent<MeshFilter>();
		GameObject opening = Assets.Child(arena, "KensEyeOpening", new Vector3(0f, 6f, 0f));
		Assets.Child(opening, "sparks").AddComponent<ParticleSystem>();
		Assets.Child(opening, "conePoint");
		KensEye eye = e.AddComponent<KensEye>();
		Assets.Sounds(eye);
		eye._opening = opening.transform;
		eye._limitMin = new Vector3(-15f, 0f, 0f);
		eye._limitMax = new Vector3(15f, 8f, 0f);
		eye._damage = new Damage(Damage.DamageFlags.SpotLight, 1, Vector3.zero);
		ken._eyes = new KensEye[] { eye };

		GameObject door = Assets.Child(arena, "Door");
		EventScript opens = door.AddComponent<EventScript>();
		GameObject man = Assets.Child(arena, "KeyMan", new Vector3(-10f, 0f, 0f));
		Assets.Clips(Assets.Child(man, "_Graphics"), 1f, "normal_idle_dialog", "normal_listen_dialog");
		Assets.Lifebar<Lifebar>(man, "_Lifebar");
		man.AddComponent<EventScript>().connections.Add(opens);
		KenKeyMan keyMan = man.AddComponent<KenKeyMan>();
		Assets.Sounds(keyMan);
		keyMan._secondsToUnlock = 5f;
		keyMan._secondsToUnlockHard = 8f;
		keyMan._barFadeAwayTime = 0.5f;
		keyMan._teleportTo = Spot(arena, "KeyManTeleport", new Vector3(-12f, 0f, 0f));
	}

	/// <summary>A placed transform below the parent.</summary>
	static Transform Spot(GameObject parent, string name, Vector3 position)
	{
		return Assets.Child(parent, name, position).transform;
	}

	/// <summary>A spline through the points (its children, in order).</summary>
	static Spline Path(GameObject arena, string name, bool looping, params Vector3[] points)
	{
		GameObject path = Assets.Child(arena, name);
		for (int i = 0; i < points.Length; i++)
		{
			Assets.Child(path, "Point" + i, points[i]);
		}
		Spline spline = path.AddComponent<Spline>();
		spline._looping = looping;
		return spline;
	}

	/// <summary>A minion the Crook drops: a spring spike with its graphics, its hurting top and its takeoff box.</summary>
	static GameObject Minion(string name)
	{
		GameObject minion = Engine.Prefab(name);
		minion.AddComponent<ActivationControl>();
		Assets.PrefabChild(minion, "_Graphics").AddComponent<Animation>().AddClip(Assets.Clip("Take 001", 1f), "Take 001");
		GameObject top = Assets.PrefabChild(minion, "_Graphics/springTop/_Collision");
		top.layer = LayerMask.NameToLayer("CollisionBehaviour");
		top.AddComponent<BoxCollider>().isTrigger = true;
		top.AddComponent<CollisionBehavior>();
		Assets.PrefabChild(minion, "_TakeoffBox").AddComponent<BoxCollider>();
		SpringSpike spike = minion.AddComponent<SpringSpike>();
		Assets.Sounds(spike);
		spike._trail = Engine.Prefab("SpringTrail").transform;
		return minion;
	}

	/// <summary>The Crook's bomb, as the player's bomb prefab is built: its collision, and its blast.</summary>
	static GameObject CrookBomb(string name)
	{
		GameObject bomb = Engine.Prefab(name);
		GameObject collision = Assets.PrefabChild(bomb, "_Collision");
		collision.AddComponent<SphereCollider>().isTrigger = true;
		collision.AddComponent<CollisionBehavior>();
		GameObject explosion = Assets.PrefabChild(bomb, "_Explosion");
		explosion.AddComponent<SphereCollider>().isTrigger = true;
		explosion.AddComponent<InstantDamage>();
		explosion.AddComponent<TimedDestructScript>();
		Assets.Sounds(bomb.AddComponent<CrookBomb>());
		return bomb;
	}

	/// <summary>The Crook's bullet: its collision and its trail.</summary>
	static GameObject CrookBullet()
	{
		GameObject bullet = Engine.Prefab("CrookBullet");
		GameObject collision = Assets.PrefabChild(bullet, "Collision");
		collision.AddComponent<SphereCollider>().isTrigger = true;
		collision.AddComponent<CollisionBehavior>();
		CrookBullet cb = bullet.AddComponent<CrookBullet>();
		Assets.Sounds(cb);
		GameObject trail = Engine.Prefab("BulletTrail");
		trail.AddComponent<TrailRenderer>();
		cb._trailPrefab = trail.transform;
		cb._damage = new Damage(Damage.DamageFlags.Bullet, 1, Vector3.zero);
		return bullet;
	}

	/// <summary>A respawn template of the level: it stays active wherever the camera looks.</summary>
	static GameObject Template(GameObject root, string name, Vector3 position)
	{
		GameObject go = Assets.Child(root, name, position);
		ActivationControl control = go.AddComponent<ActivationControl>();
		control._activationDistance = new Vector2(1000f, 1000f);
		return go;
	}

	/// <summary>A camera effect of the scene, under parent.</summary>
	static CameraModifier Modifier(GameObject parent, string name)
	{
		return Assets.Child(parent, name).AddComponent<CameraModifier>();
	}
}
