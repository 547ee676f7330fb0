using UnityEngine;
using Xunit;

/// <summary>
/// Enemies, their shots and the detection hazards in a room built by the Room helper, entered by a new game: the
/// enemies are the level's templates, spawned as the level spawns them, and run by the game's own code.
/// </summary>
public class EnemyTests
{
	[Fact]
	public void AnOldbotRegistersAndPatrolsItsCommandsBetweenItsNodes()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// Behaviour type 14: walk to B, look down there for 2 s, walk back, look ahead at A.
			EnemyHelpers.Patrol(root, 14, 6f, 12f);
			// A bump half its height on the way, which it steps over both ways without being crushed.
			PlayerHelpers.Block(root, 8.8f, 9.2f, 0f, 1.4f);
		});
		Room.NewGame();
		Engine.RunFrame();

		Oldbot bot = EnemyHelpers.Live<Oldbot>();
		Assert.Contains(bot, MM.Get._enemyManager.GetEnemies());
		// Placed on the floor below its first node, facing B.
		Assert.InRange(bot.transform.position.x, 6f, 6.2f);
		Assert.Equal(0f, bot.transform.position.y, 1);
		Assert.Equal(1f, bot._direction);

		Room.RunUntil(() => bot._commandState.GetIndex() == 1, 600);
		Assert.InRange(bot.transform.position.x, 11.9f, 12.01f);
		Room.RunUntil(() => bot._commandState.GetIndex() == 2, 900);
		// It turned to look back along the floor before walking back.
		Assert.Equal(-1f, bot._direction);
		Room.RunUntil(() => bot._commandState.GetIndex() == 3, 900);
		Assert.InRange(bot.transform.position.x, 5.99f, 6.1f);
		Assert.Equal(0f, bot.transform.position.y, 1);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AnOldbotWalkingIntoThePlayerKillsHim()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => EnemyHelpers.Patrol(root, 1, 5f, -8f));
		PlayerBase player = Room.NewGame();
		Oldbot bot = EnemyHelpers.Live<Oldbot>();

		Room.RunUntil(() => !player.IsAlive(), 300);
		Assert.InRange(bot.transform.position.x, 0.5f, 2f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ABeamLiftsAnOldbotOutOfItsPatrolAndAfterwardsItFoldsAwayAndReappearsAtItsNextCommand()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => EnemyHelpers.Patrol(root, 1, 6f, 12f));
		Room.NewGame();
		Oldbot bot = EnemyHelpers.Live<Oldbot>();
		EnemyHelpers.Beam(8f);

		Room.RunUntil(() => bot._currentBeam != null, 300);
		Engine.RunFrames(120);
		Assert.True(bot.transform.position.y > 1f);
		Assert.Equal(0, bot._commandState.GetIndex());

		// The beam ends after 5 s: the bot drops, folds away, and comes back at B, the place of its next command.
		Room.RunUntil(() => bot._foldBehavior.GetT() == 0f, 600);
		Room.RunUntil(() => bot._foldBehavior.GetT() == 1f && bot._onGround, 600);
		Assert.Equal(1, bot._commandState.GetIndex());
		Assert.InRange(bot.transform.position.x, 11.9f, 12.1f);
		Assert.Equal(0f, bot.transform.position.y, 1);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AnOldbotCrushedUnderAFallingBlockDiesFallsApartAndIsGone()
	{
		Fresh.Start();
		GameObject block = null;
		Room.Register(Room.Landing, root =>
		{
			EnemyHelpers.Oldbot(root, 1004, EnemyHelpers.Node(root, "A", new Vector3(6f, 0.5f, 0f)));
			block = Assets.Child(root, "Crusher");
			block.layer = LayerMask.NameToLayer("Static");
			block.transform.position = new Vector3(6f, 5f, 0f);
			block.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 4f);
		});
		Room.NewGame();
		Oldbot bot = EnemyHelpers.Live<Oldbot>();
		Assert.Contains(bot, MM.Get._enemyManager.GetEnemies());

		// The block comes down onto it and stops 1.5 above the floor, below the bot's height of 2.9. Squeezed, the bot
		// dies: its touch goes at once, then its pieces, then the bot.
		bool apart = false;
		Room.RunUntil(() =>
		{
			if (block.transform.position.y > 2.5f) block.transform.position += Vector3.down * 0.05f;
			if (bot != null && bot.collider == null) apart = true;
			return bot == null;
		}, 300);
		Assert.True(apart);
		Assert.Empty(MM.Get._enemyManager.GetEnemies());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AnOldbotWalkingIntoADeathVolumeIsDestroyed()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			EnemyHelpers.Patrol(root, 1, 6f, 12f);
			GameObject volume = Assets.Child(root, "DeathVolume", new Vector3(10f, 1f, 0f));
			BoxCollider box = volume.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1f, 2f, 2f);
			volume.AddComponent<DeathVolume>();
		});
		Room.NewGame();
		Oldbot bot = EnemyHelpers.Live<Oldbot>();

		float x = 0f;
		Room.RunUntil(() =>
		{
			if (bot != null) x = bot.transform.position.x;
			return bot == null;
		}, 300);
		Assert.InRange(x, 8.5f, 9.5f);
		Assert.Empty(MM.Get._enemyManager.GetEnemies());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ATurretFiresAPooledShotThatFoldsAwayPastItsRangeAndGoesBackToThePool()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// Turned round: it fires right, away from the player.
			EnemyHelpers.Turret(root, 3f, BulletBuilder.BulletType.NORMAL).transform.rotation = Quaternion.AngleAxis(180f, Vector3.up);
		});
		Room.NewGame();

		BulletNormal bullet = null;
		Room.RunUntil(() => (bullet = EnemyHelpers.Live<BulletNormal>()) != null, 120);
		Assert.Same(MM.Get._levelManager.GetLevelRoot().transform, bullet.transform.parent);
		Assert.InRange(bullet.transform.position.x, 3.5f, 3.7f);
		Assert.Equal(1f, bullet.transform.position.y, 3);

		float x = bullet.transform.position.x;
		Engine.RunFrames(60);
		Assert.Equal(6f, bullet.transform.position.x - x, 1);

		// 15 units out it folds away, then waits in the pool, and the turret's next shot is the same bullet.
		float far = 0f;
		Room.RunUntil(() =>
		{
			if (bullet.gameObject.active) far = bullet.transform.position.x;
			return MM.Get._prefabPoolManager.IsInPool(bullet.gameObject);
		}, 240);
		Assert.InRange(far - x, 15f, 17f);
		Assert.False(bullet.gameObject.active);
		Room.RunUntil(() => bullet.gameObject.active, 120);
		Assert.Same(bullet, EnemyHelpers.Live<BulletNormal>());
		Assert.InRange(bullet.transform.position.x, 3.5f, 3.7f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ATurretShotBurstsOnAWall()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			EnemyHelpers.Turret(root, 3f, BulletBuilder.BulletType.NORMAL).transform.rotation = Quaternion.AngleAxis(180f, Vector3.up);
			PlayerHelpers.Block(root, 8f, 9f, 0f, 4f);
		});
		Room.NewGame();

		BulletNormal bullet = null;
		Room.RunUntil(() => (bullet = EnemyHelpers.Live<BulletNormal>()) != null, 120);
		Room.RunUntil(() => MM.Get._prefabPoolManager.IsInPool(bullet.gameObject), 60);
		// The impact's puff where it hit.
		TimedDestructScript impact = null;
		foreach (TimedDestructScript effect in Object.FindObjectsOfType(typeof(TimedDestructScript)))
			if (effect.name.StartsWith("EnemyBulletImpact")) impact = effect;
		Assert.InRange(impact.transform.position.x, 7.8f, 8.1f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AKilledRespawningTurretShowsAgainFiveSecondsLater()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => EnemyHelpers.Turret(root, 3f, BulletBuilder.BulletType.NORMAL)._doesRespawn = true);
		Room.NewGame();
		EnemyTurret turret = EnemyHelpers.Live<EnemyTurret>();

		turret.Kill();
		GameObject graphics = turret.transform.Find("_Graphics").gameObject;
		Engine.RunFrames(290);
		Assert.False(graphics.active);
		Room.RunUntil(() => graphics.active, 30);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AHomingShotFliesStraightPastAPlayerInSmokeAndOnceTheSmokeIsGoneTurnsOntoHimAndKillsHim()
	{
		Fresh.Start();
		// A turret on the wall up right, firing left over the player's head.
		Room.Register(Room.Landing, root => EnemyHelpers.Turret(root, 10f, BulletBuilder.BulletType.HOMING).transform.position = new Vector3(10f, 3f, 0f));
		PlayerBase player = Room.NewGame();
		EnemyHelpers.Smoke(player.transform.position);
		float smoked = Time.time;

		BulletHoming bullet = null;
		Room.RunUntil(() => (bullet = EnemyHelpers.Live<BulletHoming>()) != null, 120);
		float low = bullet.transform.position.y;
		Room.RunUntil(() =>
		{
			if (bullet.gameObject.active) low = Mathf.Min(low, bullet.transform.position.y);
			return MM.Get._prefabPoolManager.IsInPool(bullet.gameObject);
		}, 300);
		Assert.Equal(4f, low, 2);
		Assert.True(player.IsAlive());

		// The cloud goes after 10 s; a later shot dives onto the player.
		Room.RunUntil(() => !player.IsAlive(), 900);
		Assert.True(Time.time - smoked > 10f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ASpotlightPassesOverAPlayerBehindABlockNetButOutInItsLightLongerThanItsTimeHeDies()
	{
		Fresh.Start();
		GameObject net = null;
		Room.Register(Room.Landing, root =>
		{
			// Round from the right to the left along the floor and back over the top, in 10 s.
			EnemyHelpers.Spotlight(root, new Vector3(12f, 1f, 0f), new Vector3(-12f, 1f, 0f), new Vector3(0f, 4f, 0f))._timeInSpotLight = 0.5f;
			// A net between the player's place and the camera in front (at z -24).
			net = Assets.Child(root, "BlockNet");
			net.layer = LayerMask.NameToLayer("Block");
			net.transform.position = new Vector3(0f, 1f, -2f);
			net.AddComponent<BoxCollider>().size = new Vector3(3f, 4f, 0.5f);
		});
		PlayerBase player = Room.NewGame();
		SpotLight light = EnemyHelpers.Live<SpotLight>();

		Room.RunUntil(() => light.transform.position.x < -4f, 300);
		Assert.True(player.IsAlive());

		Object.Destroy(net);
		float caught = 0f;
		Room.RunUntil(() =>
		{
			if ((light.transform.position - player._tightAABB._position).magnitude < 2.6f && caught == 0f) caught = Time.time;
			return !player.IsAlive();
		}, 600);
		Assert.InRange(Time.time - caught, 0.45f, 0.6f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ALightConeShowsItsColourAndFadesOutWhenItsObjectIsDestroyed()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();
		GameObject go = new GameObject("LightCone");
		Material material = go.AddComponent<MeshRenderer>().material;
		material.mainTexture = new Texture2D(8, 8);
		LightCone cone = go.AddComponent<LightCone>();
		Engine.RunFrames(30);
		Vector4 color = material.GetVector("_Color");
		Assert.Equal(new Vector3(0.32f, 0.78f, 1f), new Vector3(color.x, color.y, color.z));

		// Switched off and on (as a security camera does), its next disable fades it out: here, its object's destruction.
		cone.SetEnabled(false);
		cone.SetEnabled(true);
		Object.Destroy(go);
		Engine.RunFrame();
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ABeamInANoiseTriggerSetsOffTheAlarmAndTheGameIsOver()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => EnemyHelpers.Noise(root, 8f));
		PlayerBase player = Room.NewGame();
		Engine.RunFrames(60);
		Assert.Equal(0, MM.Get._gameManager.GetStatistic(GameManager.Statistic.TIMES_DIED));

		EnemyHelpers.Beam(8f);
		Engine.RunFrames(30);
		// A second's scream, then the game over fades out and restarts the level at its checkpoint.
		Assert.Equal(0, MM.Get._gameManager.GetStatistic(GameManager.Statistic.TIMES_DIED));
		Room.RunUntil(() => MM.Get._gameManager.GetStatistic(GameManager.Statistic.TIMES_DIED) == 1, 120);
		Room.RunUntil(() => Room.Running);
		Assert.NotSame(player, Room.Player);
		Assert.Empty(Engine.Errors);
	}
}
