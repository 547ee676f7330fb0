using UnityEngine;
using Xunit;

/// <summary>
/// The player's moves, items and co-op partner in a room built by the Room helper, entered by a new game: keys
/// pressed through the stand-in's input, frames run.
/// </summary>
public class PlayerTests
{
	[Fact]
	public void DownCrouchesThePlayerWhoCrawlsUnderALowCeilingAndStandsUpBeyondIt()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => PlayerHelpers.Block(root, 3f, 6f, 1.2f, 3f));
		PlayerBase player = Room.NewGame();

		Engine.Hold(KeyCode.DownArrow, true);
		Engine.RunFrames(10);
		Assert.True(player.IsCrouching());
		Assert.Equal(0f, player.transform.position.x);

		// Down and right crawl under the ceiling; there he stays down with down released.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => player.transform.position.x > 4f, 240);
		Engine.Hold(KeyCode.DownArrow, false);
		Engine.RunFrames(30);
		Assert.True(player.IsCrouching());
		Assert.InRange(player.transform.position.x, 4.9f, 5.1f);

		Room.RunUntil(() => !player.IsCrouching(), 120);
		Assert.True(player.transform.position.x > 6f);
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.True(player._isRunning || player.transform.position.x > 8f);
		Assert.Equal(0f, player.transform.position.y, 3);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AThrownGrapeMakesABeamThatLiftsThePlayerWhoJumpsOutOfItAndCancelsIt()
	{
		Fresh.Start();
		Room.Register(Room.Landing, PlayerHelpers.Grapes);
		PlayerBase player = Room.NewGame();
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.GravityBeam, 1);

		// The grape flies ahead and lands on the floor, where it makes a beam standing up from it.
		Engine.Press(KeyCode.X);
		Room.RunUntil(() => GravityBeam._ALL_BEAMS.Count == 1, 60);
		GravityBeam beam = GravityBeam._ALL_BEAMS[0];
		Assert.Empty(GravityGrape._ALL_GRAPES);
		Assert.InRange(beam.transform.position.x, 1.5f, 3f);
		Assert.Equal(0f, beam.transform.position.y, 3);
		Assert.Equal(Vector3.up, beam.transform.up);

		// Walked into, it lifts him and centres him in it.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(player.IsInBeam, 60);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(90);
		Assert.True(player.IsInBeam() && player.IsInAir());
		Assert.InRange(player.transform.position.y, 2f, 5f);
		Assert.InRange(player.transform.position.x, beam.transform.position.x - 0.1f, beam.transform.position.x + 0.1f);

		// Jump leaves it up and forward; he lands beside it.
		Engine.Hold(KeyCode.RightArrow, true);
		Engine.Press(KeyCode.Z);
		Engine.RunFrames(2);
		Assert.False(player.IsInBeam());
		Assert.True(player._speed.y > 0f);
		Room.RunUntil(player.IsOnGround, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.True(player.transform.position.x > beam.transform.position.x + 1.5f);

		// Back in it, C cancels it and he falls.
		Engine.Hold(KeyCode.LeftArrow, true);
		Room.RunUntil(player.IsInBeam, 60);
		Engine.Hold(KeyCode.LeftArrow, false);
		Engine.RunFrames(30);
		Engine.Press(KeyCode.C);
		Engine.RunFrame();
		Assert.True(beam.IsDisabled());
		Room.RunUntil(player.IsOnGround, 120);
		Assert.Equal(0f, player.transform.position.y, 3);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SByALeverWalksThePlayerToItAndPullsItWhichSwitchesOnWhatItIsConnectedTo()
	{
		Fresh.Start();
		GameObject lamp = null;
		Room.Register(Room.Landing, root => lamp = PlayerHelpers.Lever(root, 0.8f));
		PlayerBase player = Room.NewGame();
		GUIWorldScript prompt = GameObject.Find("Lever").GetComponentInChildren<GUIWorldScript>();

		// Beside it, its prompt shows.
		Engine.RunFrame();
		Assert.True(prompt.IsShowing());

		Engine.Press(KeyCode.S);
		Room.RunUntil(() => lamp.active, 120);
		Assert.Equal(0.8f, player.transform.position.x, 3);
		Assert.True(player._animation.IsPlaying("lever_on"));
		Room.RunUntil(player.IsOnGround, 60);

		// Control is his again.
		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.True(player.transform.position.x > 1.5f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SLiftsACrateThatThePlayerCarriesAlongAndThrowsAheadWithS()
	{
		Fresh.Start();
		MovableObject crate = null;
		Room.Register(Room.Landing, root => crate = PlayerHelpers.Crate(root, 1.2f));
		PlayerBase player = Room.NewGame();

		// Beside it, once it has settled on the floor.
		Engine.RunFrames(5);
		Engine.Press(KeyCode.S);
		Engine.RunFrame();
		Assert.True(player.IsCarrying());
		Engine.RunFrames(40);
		Assert.Equal("box_align", crate.transform.parent.name);
		Assert.True(crate.transform.position.y > 0.5f);

		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(60);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.True(player.IsCarrying());
		Assert.InRange(player.transform.position.x, 2f, 3f);
		Assert.InRange(crate.transform.position.x, player.transform.position.x, player.transform.position.x + 1f);

		// Thrown, it flies ahead of him and comes to rest on the floor.
		Engine.Press(KeyCode.S);
		Engine.RunFrames(60);
		Assert.False(player.IsCarrying());
		Assert.True(player.IsOnGround());
		Assert.Equal(player.transform.parent, crate.transform.parent);
		Assert.True(crate.transform.position.x > player.transform.position.x + 1f);
		Assert.Equal(0.5f, crate.transform.position.y, 1);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheLifeVestTakesAHitThenAfterAMomentOfSafetyTheNextHitKillsThePlayer()
	{
		Fresh.Start();
		Room.Register(Room.Landing, PlayerHelpers.Hurt);
		PlayerBase player = Room.NewGame();
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.LifeVest, 1);
		BackpackItem vest = player._backpack.GetByType(BackpackItem.Type.LifeVest);

		player.TakeDamage(new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero));
		Assert.True(player.IsAlive());
		Assert.Equal(0, vest._count);
		Assert.Equal(PlayerStateID.TakingDamage, player._currentState);

		// Hit again at once, he is not hurt; once he is back on his feet, he is.
		Engine.RunFrames(10);
		player.TakeDamage(new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero));
		Assert.True(player.IsAlive());
		Room.RunUntil(player.IsOnGround, 120);
		Engine.RunFrames(30);
		player.TakeDamage(new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero));
		Assert.False(player.IsAlive());
		Assert.False(MM.Get._playerManager.IsAlive());
		Assert.True(MM.Get._playerManager.GetPlayerSettings(0)._died);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AScriptRunsThePlayerToAPointWhileHisKeysDoNothingThenGivesHimControlBack()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();

		player.ControlStart(null);
		player.ControlRunTo(null, new Vector3(4f, 0.75f, 0f));
		player.ControlIdle(null, 0.5f);
		player.ControlEnd(null);
		Engine.Hold(KeyCode.LeftArrow, true);
		Engine.Press(KeyCode.Z);
		Engine.RunFrames(30);
		Assert.True(player.IsControlledByScript());
		Assert.True(player.transform.position.x > 1f);
		Assert.Equal(0f, player.transform.position.y, 3);

		Room.RunUntil(() => !player.IsControlledByScript(), 120);
		Assert.Equal(4f, player.transform.position.x, 1);
		Assert.True(player.IsOnGround());
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.LeftArrow, false);
		Assert.True(player.transform.position.x < 3f);
		Assert.Empty(Engine.Errors);
	}
}
public class PlayerExplore
{
	readonly Xunit.Abstractions.ITestOutputHelper _out;
	public PlayerExplore(Xunit.Abstractions.ITestOutputHelper o) { _out = o; }

	[Fact]
	public void Explore()
	{
		Fresh.Start();
		Room.Register(Room.Landing, PlayerHelpers.Hurt);
		PlayerBase player = Room.NewGame();
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.LifeVest, 1);
		BackpackItem vest = player._backpack.GetByType(BackpackItem.Type.LifeVest);
		_out.WriteLine("vest=" + vest._count + "/" + vest._maxCount);
		for (int i = 0; i < 400; i++)
		{
			if (i == 10 || i == 20 || i == 80) player.TakeDamage(new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero));
			Engine.RunFrame();
			if (i % 5 == 0 || (i > 8 && i < 25)) _out.WriteLine(i + " p=" + player.transform.position + " state=" + player._currentState + " alive=" + player.IsAlive() + " vest=" + vest._count + " pmalive=" + MM.Get._playerManager.IsAlive() + " lvl=" + MM.Get._levelManager.CurrentLevel + " menu=" + MM.Get._menuManager.IsMenuOpen());
		}
		foreach (var e in Engine.Errors) _out.WriteLine("ERR " + e);
	}
}
