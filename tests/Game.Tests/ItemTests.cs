using UnityEngine;
using Xunit;

/// <summary>
/// The backpack items in a room: the boy given an item as the game grants it and equipped in a slot, the item used
/// with the player's keys (X throw, D item 1, F item 2), what it does to what it reaches, and its count and the
/// ITEMS_USED statistic (infinite items are not counted).
/// </summary>
public class ItemTests
{
	static float ItemsUsed { get { return MM.Get._gameManager.GetStatistic(GameManager.Statistic.ITEMS_USED); } }

	static T Find<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

	/// <summary>The mean velocity (or position) of a gravel burst's particles.</summary>
	static Vector3 Mean(Gravel gravel, bool velocity)
	{
		Vector3 sum = Vector3.zero;
		foreach (Particle p in gravel.particleEmitter.particles) sum += velocity ? p.velocity : p.position;
		return sum / gravel.particleEmitter.particleCount;
	}

	static void Walk(KeyCode key, int frames)
	{
		Engine.Hold(key, true);
		Engine.RunFrames(frames);
		Engine.Hold(key, false);
	}

	[Fact]
	public void AntiGravityBootsLetThePlayerWalkThroughABeamUntilTheyRunOut()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();
		ItemHelpers.Equip(BackpackItem.Type.GravityBeam, 1);
		BackpackItem boots = ItemHelpers.Equip(BackpackItem.Type.AntiGravityBoots, 3);
		Engine.Press(KeyCode.X);
		Room.RunUntil(() => Find<GravityBeam>() != null, 60);

		Engine.Press(KeyCode.D);
		Engine.RunFrame();
		Assert.Equal(2, boots._count);
		Assert.False(player.BeamEffect);
		Assert.True(player._leftFootLight.active);

		float top = 0f;
		Engine.Hold(KeyCode.RightArrow, true);
		for (int i = 0; i < 60; i++)
		{
			Engine.RunFrame();
			top = Mathf.Max(top, player.transform.position.y);
		}
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.True(player.transform.position.x > 3f);
		Assert.Equal(0f, top, 3);

		// Boots that are on are not spent again.
		Engine.Press(KeyCode.D);
		Engine.RunFrame();
		Assert.Equal(2, boots._count);

		Room.RunUntil(() => player.BeamEffect, 600);
		Assert.NotEmpty(Assets.Playing("bootsOff"));
		Assert.False(player._leftFootLight.active);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ASmokeBombsCloudHidesThePlayerFromEnemiesAndKeepsHimFromHarm()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => PlayerHelpers.Spikes(root, 3f, 4f));
		PlayerBase player = Room.NewGame();
		BackpackItem smoke = ItemHelpers.Equip(BackpackItem.Type.SmokeBomb, 3);

		Engine.Press(KeyCode.D);
		Room.RunUntil(() => Find<SmokeBombDeployed>() != null, 60);
		Engine.RunFrames(30);

		Assert.Equal(2, smoke._count);
		Assert.Equal(1f, ItemsUsed);
		Assert.True(player._inSmokeBomb > 0f);
		Assert.Equal(4f, Find<SmokeBombDeployed>().GetComponent<SphereCollider>().radius);
		// An enemy's line of sight to him crosses the cloud; one away from it does not.
		Assert.True(SmokeBombDeployed.TestRay(new Vector3(-10f, 1f, 0f), player._aabb._position));
		Assert.False(SmokeBombDeployed.TestRay(new Vector3(-10f, 1f, 0f), new Vector3(-8f, 1f, 0f)));

		// The spikes inside the cloud do not hurt him.
		Walk(KeyCode.RightArrow, 60);
		Assert.True(player.transform.position.x > 3f);
		Assert.True(player.IsAlive());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheSlingshotShootsAGrapeAlongTheAimRaisedWhileItsKeyIsHeld()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => PlayerHelpers.Block(root, 6f, 7f, 0f, 10f));
		PlayerBase player = Room.NewGame();
		ItemHelpers.Equip(BackpackItem.Type.GravityBeam, 1);
		BackpackItem slingshot = ItemHelpers.Equip(BackpackItem.Type.Slingshot, 1);

		Engine.Hold(KeyCode.D, true);
		Engine.RunFrames(5);
		Assert.True(player._slingshotAim.gameObject.active);
		Walk(KeyCode.UpArrow, 40);
		Vector3 aim = player._aimDir;
		Assert.True(aim.y > 0.3f);
		Engine.Hold(KeyCode.D, false);
		Engine.RunFrame();
		Vector3 hand = Find<GravityGrape>().transform.position;

		// The grape flies straight along the aim and makes its beam on the wall it reaches.
		Room.RunUntil(() => Find<GravityBeam>() != null, 60);
		Vector3 beam = Find<GravityBeam>().transform.position;
		Assert.Equal(6f, beam.x, 2);
		Assert.Equal(aim.y / aim.x, (beam.y - hand.y) / (beam.x - hand.x), 2);
		Assert.Equal(0, slingshot._count);
		Assert.Equal(0f, ItemsUsed);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ALaserChargeStandsUpAsALaserWallThatKillsWhoWalksIntoIt()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();
		BackpackItem laser = ItemHelpers.Equip(BackpackItem.Type.LaserBeam, 3);

		Engine.Press(KeyCode.D);
		Room.RunUntil(() => Find<LaserBeam>() != null, 60);
		LaserBeam beam = Find<LaserBeam>();
		Assert.Null(Find<LaserGrape>());
		Assert.Equal(2, laser._count);
		Assert.Equal(1f, ItemsUsed);

		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => !player.IsAlive(), 60);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.Equal(beam._maxLength, beam._length);
		Assert.True(player.transform.position.x < beam.transform.position.x);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ABurstBeamThrownAtThePlayersFeetFlingsHimHighUp()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();
		BackpackItem burst = ItemHelpers.Equip(BackpackItem.Type.BurstBeam, 3);

		Engine.Hold(KeyCode.DownArrow, true);
		Engine.RunFrame();
		Engine.Press(KeyCode.D);
		float top = 0f;
		for (int i = 0; i < 60; i++)
		{
			Engine.RunFrame();
			top = Mathf.Max(top, player.transform.position.y);
		}
		Engine.Hold(KeyCode.DownArrow, false);

		Assert.Equal(0f, Find<BurstBeam>().transform.position.y, 3);
		Assert.True(top > 5f);
		Assert.Equal(2, burst._count);
		Assert.Equal(1f, ItemsUsed);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ABombThrownFromAJumpBreaksTheBlockWhereItLands()
	{
		Fresh.Start();
		GameObject block = null;
		Room.Register(Room.Landing, root => block = RestHelpers.Block(4f));
		PlayerBase player = Room.NewGame();
		BackpackItem bomb = ItemHelpers.Equip(BackpackItem.Type.Bomb, 3);

		Engine.Hold(KeyCode.Z, true);
		Room.RunUntil(() => player._speed.y > 0f, 10);
		Room.RunUntil(() => player._speed.y <= 0f, 120);
		Engine.Hold(KeyCode.Z, false);
		Engine.Press(KeyCode.D);
		Engine.RunFrames(2);
		Assert.NotNull(Find<Bomb>());
		Room.RunUntil(() => block == null, 120);

		Assert.Null(Find<Bomb>());
		Assert.True(player.IsAlive());
		Assert.Equal(2, bomb._count);
		Assert.Equal(1f, ItemsUsed);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ATimedBombOnItem2GoesOffWhenItsFuseRunsOut()
	{
		Fresh.Start();
		GameObject block = null;
		Room.Register(Room.Landing, root => block = RestHelpers.Block(3f));
		PlayerBase player = Room.NewGame();
		BackpackItem timed = ItemHelpers.Equip(BackpackItem.Type.TimedBomb, 3, 1);

		Engine.Press(KeyCode.F);
		Engine.RunFrames(2);
		Walk(KeyCode.LeftArrow, 90);
		Assert.Equal(0.3f, Find<BombTimed>().transform.position.y, 2);
		Assert.NotNull(block);
		Room.RunUntil(() => block == null, 120);

		Assert.Null(Find<BombTimed>());
		Assert.True(player.IsAlive());
		Assert.Equal(2, timed._count);
		Assert.Equal(1f, ItemsUsed);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AMusicBoxSlowsTheEnemiesForTenSecondsThenFoldsAway()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => EnemyHelpers.Patrol(root, 333, 4f, 16f));
		Room.NewGame();
		BackpackItem box = ItemHelpers.Equip(BackpackItem.Type.MusicalBox, 3);
		Oldbot bot = Find<Oldbot>();

		// Its clips play: no warning of a missing animation state is logged.
		System.IO.TextWriter console = System.Console.Error;
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.Console.SetError(log);
		Engine.Press(KeyCode.D);
		Engine.RunFrames(60);
		System.Console.SetError(console);
		Assert.DoesNotContain("could not be played", log.ToString());
		MusicBox musicBox = Find<MusicBox>();
		Assert.InRange(musicBox.transform.position.x, 1f, 3f);
		Assert.True(MM.Get._enemyManager.ActiveMusicBox);
		Assert.Equal(0.5f, MM.Get._enemyManager.GetMusicMod);
		Assert.Equal(0.8f, MM.Get._enemyManager.GetSoundMod);
		Assert.Equal(2, box._count);
		Assert.Equal(1f, ItemsUsed);
		// An Oldbot walks a quarter of his 1.2 a second: his walk clip is halved, and his moves too.
		float x = bot.transform.position.x;
		Engine.RunFrames(60);
		Assert.InRange(Mathf.Abs(bot.transform.position.x - x), 0.25f, 0.35f);

		// Folded away, the enemies are back to their pace (EntourageDoor waits for exactly 1).
		Room.RunUntil(() => musicBox == null, 600);
		Assert.False(MM.Get._enemyManager.ActiveMusicBox);
		Engine.RunFrames(60);
		Assert.Equal(1f, MM.Get._enemyManager.GetMusicMod);

		// A reset (a level's start, the ending) ends a playing box's effect at once; its fold afterwards
		// leaves the next box its effect.
		Engine.Press(KeyCode.D);
		Engine.RunFrames(60);
		MM.Get._enemyManager.ResetMusicBoxes();
		Assert.Equal(1f, MM.Get._enemyManager.GetMusicMod);
		Room.RunUntil(() => Find<MusicBox>() == null, 600);
		Engine.Press(KeyCode.D);
		Engine.RunFrames(60);
		Assert.True(MM.Get._enemyManager.ActiveMusicBox);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void GravelIsThrownAsOneBurstAtATimeThatCarriesHalfThePlayersSpeedFallsAndSoundsWhereItLands()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();
		BackpackItem gravel = ItemHelpers.Equip(BackpackItem.Type.BagOfGravel, 3);

		// Thrown standing, then running: the burst flies on from the hand with half the player's speed and falls, its
		// first hit on the floor sounds once, and it is gone within its despawn time (2 s).
		float standing = 0f;
		foreach (bool running in new[] { false, true })
		{
			Engine.Hold(KeyCode.RightArrow, running);
			Engine.RunFrames(30);
			float half = player._speed.x * 0.5f;
			Engine.Press(KeyCode.D);
			Engine.RunFrame();
			Engine.Hold(KeyCode.RightArrow, false);
			Gravel burst = Find<Gravel>();
			Vector3 hand = burst.transform.position;
			if (running) Assert.Equal(standing + half, Mean(burst, true).x, 3);
			standing = Mean(burst, true).x;
			Engine.RunFrames(20);
			Assert.True(Mean(burst, false).x > hand.x + 1f);
			Assert.True(Mean(burst, false).y < hand.y - 0.5f);
			Assert.Single(Assets.Playing("gravel_short"));
			Engine.RunFrames(99);
			Assert.True(burst == null);
		}
		Assert.Empty(Assets.Playing("gravel_long"));

		// A second burst sends the first away.
		Engine.Press(KeyCode.D);
		Engine.RunFrame();
		Gravel first = Find<Gravel>();
		Engine.RunFrames(30);
		Engine.Press(KeyCode.D);
		Engine.RunFrame();
		Assert.Equal(2, Object.FindObjectsOfType(typeof(Gravel)).Length);
		Room.RunUntil(() => first == null, 40);
		Assert.NotNull(Find<Gravel>());
		Assert.Equal(0, gravel._count);
		Assert.Equal(0f, ItemsUsed);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheLastItemIsUsedUpAndItsKeyThenDoesNothing()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();
		BackpackItem box = ItemHelpers.Equip(BackpackItem.Type.MusicalBox, 1);

		Engine.Press(KeyCode.D);
		Engine.RunFrames(60);
		Engine.Press(KeyCode.D);
		Engine.RunFrames(60);

		Assert.Single(Object.FindObjectsOfType(typeof(MusicBox)));
		Assert.Equal(0, box._count);
		Assert.Equal(1f, ItemsUsed);
		Assert.Empty(Engine.Errors);
	}
}
