using UnityEngine;
using Xunit;

/// <summary>
/// The player in a room built by the Room helper, entered by a new game: his moves, what he does with the level's
/// objects, his hits, scripted control, the co-op partner and the HUD; keys pressed through the stand-in's input,
/// frames run.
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

		// Out from under it he gets up and runs on.
		Room.RunUntil(() => !player.IsCrouching(), 120);
		Assert.True(player.transform.position.x > 6f);
		Engine.RunFrames(30);
		Assert.True(player._isRunning);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.Equal(0f, player.transform.position.y, 3);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AThrownGrapeMakesABeamThatLiftsThePlayerWhoJumpsOutOfItAndCancelsIt()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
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
		Assert.Equal(0f, MM.Get._gameManager.GetStatistic(GameManager.Statistic.ITEMS_USED));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void WithNoBeamStandingCCancelsTheGrapeInFlightWhichThenMakesNone()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		Room.NewGame();
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.GravityBeam, 1);

		Engine.Press(KeyCode.X);
		Engine.RunFrames(3);
		Assert.Single(GravityGrape._ALL_GRAPES);
		Engine.Press(KeyCode.C);
		Engine.RunFrames(60);
		Assert.Empty(GravityGrape._ALL_GRAPES);
		Assert.Empty(GravityBeam._ALL_BEAMS);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SByALeverWalksThePlayerToItAndPullsItWhichSwitchesOnWhatItIsConnectedTo()
	{
		Fresh.Start();
		GameObject lamp = null;
		Room.Register(Room.Landing, root => lamp = PlayerHelpers.Lever<InteractableSwitch>(root, 0.8f));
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
		// At rest it keeps still: what it sinks into the floor each frame is pushed back out, no more.
		float rest = crate.transform.position.y;
		for (int frame = 0; frame < 20; frame++)
		{
			Engine.RunFrame();
			Assert.Equal(rest, crate.transform.position.y, 3);
		}
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ACrateFlungIntoAnotherOrDroppedOntoItsEdgeStopsAgainstIt()
	{
		Fresh.Start();
		MovableObject flung = null, struck = null;
		MovableObject[] below = new MovableObject[6], dropped = new MovableObject[6];
		Room.Register(Room.Landing, root =>
		{
			// A wall ahead of the boy for a burst grape, whose beam out of it reaches the crate behind him.
			PlayerHelpers.Block(root, 1.6f, 3f, 0f, 4f);
			flung = PlayerHelpers.Crate(Assets.Child(root, "Flung"), -1.5f);
			struck = PlayerHelpers.Crate(Assets.Child(root, "Struck"), -3.5f);
			// Beyond the wall, crates dropped onto the edges of crates on the floor. They fall 0.22 a frame by the
			// time they land; heights 0.05 apart meet the crates below at every point of a frame's fall.
			for (int i = 0; i < 6; i++)
			{
				below[i] = PlayerHelpers.Crate(Assets.Child(root, "Below" + i), 4.5f + 2.5f * i);
				dropped[i] = PlayerHelpers.Crate(Assets.Child(root, "Dropped" + i), 5.35f + 2.5f * i);
				dropped[i].transform.position = new Vector3(5.35f + 2.5f * i, 6f + 0.05f * i, 0f);
			}
		});
		Room.NewGame();
		ItemHelpers.Equip(BackpackItem.Type.BurstBeam, 3);

		// The beam flings the crate along the floor, further each frame than one step of its sweep, into the other
		// crate, which stops it without being shoved.
		Engine.RunFrames(5);
		Engine.Press(KeyCode.D);
		float nearest = float.MaxValue;
		for (int frame = 0; frame < 120; frame++)
		{
			Engine.RunFrame();
			nearest = Mathf.Min(nearest, flung.transform.position.x - struck.transform.position.x);
		}
		Assert.InRange(nearest, 0.9f, 1f);
		Assert.Equal(-3.5f, struck.transform.position.x, 3);

		// Each dropped crate rests on the edge it landed on rather than being pushed off it.
		for (int i = 0; i < 6; i++)
		{
			Assert.Equal(5.35f + 2.5f * i, dropped[i].transform.position.x, 3);
			Assert.InRange(dropped[i].transform.position.y, 1.4f, 1.5f);
			Assert.Equal(4.5f + 2.5f * i, below[i].transform.position.x, 3);
		}
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void OnSpikesTheLifeVestTakesTheFirstHitThenAfterAMomentOfSafetyTheNextHitKillsThePlayer()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => PlayerHelpers.Spikes(root, 1.5f, 10f));
		PlayerBase player = Room.NewGame();
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.LifeVest, 1);
		BackpackItem vest = player._backpack.GetByType(BackpackItem.Type.LifeVest);

		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => vest._count == 0, 60);
		float hit = Time.time;
		Assert.True(player.IsAlive());
		Assert.Equal(PlayerStateID.TakingDamage, player._currentState);

		// Still on the spikes, he is safe for a moment, then the next hit kills him.
		Room.RunUntil(() => !player.IsAlive(), 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.InRange(Time.time - hit, 0.8f, 1.2f);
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

	[Fact]
	public void InACoopGameAudreyJoinsAsPlayerTwoWhereSheStoodWhenHerEventSpawnsHer()
	{
		Fresh.Start();
		SpawnPlayer2Script spawn = null;
		Room.Register(Room.Landing, root => spawn = PlayerHelpers.Audrey(root, 3f));
		Room.NewGame(Room.Landing, true);

		// Until she joins, the boy plays alone and she is an actor in the level.
		Assert.Equal(GameManager.PlayMode.BOY, MM.Get._gameManager.CurrentPlayMode);
		Assert.True(Room.Girl == null);
		Assert.True(spawn._actor.active);

		spawn.Spawn();
		Room.RunUntil(() => Room.Girl != null, 180);
		Assert.False(spawn._actor.active);
		Assert.Equal(GameManager.PlayMode.BOY_AND_GIRL, MM.Get._gameManager.CurrentPlayMode);
		Assert.True(MM.Get._gameState.GetFlag("joinedAudrey"));
		PlayerBase girl = Room.Girl;
		Assert.True(girl.IsAlive());
		Assert.Equal(new Vector3(3f, 0f, 0f), girl.transform.position);

		// She unfolds into the level; then player two's keys move her.
		Room.RunUntil(() => girl._fold.GetT() == 1f, 120);
		Engine.Hold(KeyCode.Keypad3, true);
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.Keypad3, false);
		Assert.True(girl.transform.position.x > 4f);
		Assert.Equal(0f, Room.Player.transform.position.x);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void WhenOneCoopPlayerDiesTheCameraFollowsTheOtherAndTheNextCheckpointRevivesHim()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => Flow.CheckPoint(root, new Vector3(7f, 0.5f, 0f), true));
		PlayerBase boy = Room.NewGame(Room.Landing, true);
		PlayerBase girl = Room.Girl;
		CameraBase camera = MM.Get._cameraManager.GetCurrentCamera();
		Engine.Hold(KeyCode.Keypad3, true);
		Engine.RunFrames(60);
		Engine.Hold(KeyCode.Keypad3, false);
		Assert.Equal(0f, camera.LastTrackPosition.x, 1);

		boy.TakeDamage(new Damage(Damage.DamageFlags.EnemyTouch, 1, Vector3.zero));
		Assert.False(boy.IsAlive());
		Assert.Equal(1, MM.Get._gameManager.CurrentCameraController);
		Engine.RunFrames(100);
		Assert.True(camera.LastTrackPosition.x > 3f);
		// He has folded away; the game goes on with her.
		Assert.False(boy.gameObject.active);
		Assert.True(MM.Get._playerManager.IsAlive());
		Assert.Equal(Room.Landing, MM.Get._levelManager.CurrentLevel);

		// She reaches a checkpoint: he comes back there.
		Engine.Hold(KeyCode.Keypad3, true);
		Room.RunUntil(boy.IsAlive, 60);
		Engine.Hold(KeyCode.Keypad3, false);
		Assert.Equal(new Vector3(7f, 0f, 0f), boy.transform.position);
		Room.RunUntil(() => boy._fold.GetT() == 1f, 120);
		Assert.True(boy.gameObject.active);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ACoopPlayerLeftOutOfViewIsTeleportedToThePlayerTheCameraFollows()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => PlayerHelpers.Block(root, 20f, 60f, -1f, 0f));
		PlayerBase boy = Room.NewGame(Room.Landing, true);
		PlayerBase girl = Room.Girl;
		CameraBase camera = MM.Get._cameraManager.GetCurrentCamera();

		// They run apart; the camera stays with the boy.
		Engine.Hold(KeyCode.RightArrow, true);
		Engine.Hold(KeyCode.Keypad1, true);
		Room.RunUntil(() => !camera.CheckPointVisible(girl.transform.position), 360);
		Engine.Hold(KeyCode.Keypad1, false);
		float gone = Time.time;
		Room.RunUntil(() => girl.transform.position.x > 0f, 360);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.InRange(Time.time - gone, 3f, 3.2f);
		Assert.InRange(girl.transform.position.x, boy.transform.position.x - 1f, boy.transform.position.x + 1f);
		Assert.True(camera.CheckPointVisible(girl.transform.position));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheHudCountsCollectedStarsAndTheBackpackShowsEachItemWithItsCountForEquipping()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();
		Engine.RunFrame();
		Assert.Empty(Engine.GuiText);

		// Collected stars show on the counter for a few seconds.
		player._backpack._starCount += 5;
		Engine.RunFrames(10);
		Assert.Equal(new string[] { "5" }, Engine.GuiText);
		Engine.RunFrames(420);
		Assert.Empty(Engine.GuiText);

		// The backpack pauses the game and shows the bombs held out of their maximum; down selects them, D equips them.
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.Bomb, 2);
		Engine.Press(KeyCode.A);
		Room.RunUntil(() => Engine.GuiText.Contains("Backpack"), 120);
		Assert.True(MM.Get._gameManager.IsPaused());
		// Its grid takes a moment to open before it takes a selection.
		Engine.RunFrames(60);
		Assert.Equal(new string[] { "/", "2", "3" }, new string[] { Engine.GuiText[0], Engine.GuiText[1], Engine.GuiText[2] });
		Engine.Hold(KeyCode.DownArrow, true);
		Engine.RunFrames(5);
		Engine.Hold(KeyCode.DownArrow, false);
		Engine.RunFrame();
		Assert.Contains("Bomb", Engine.GuiText);
		Engine.Press(KeyCode.D);
		Engine.RunFrame();
		Engine.Press(KeyCode.A);
		Room.RunUntil(() => !MM.Get._gameManager.IsPaused(), 120);
		Assert.Equal(BackpackItem.Type.Bomb, player._backpack.GetCurrentItem(0)._type);
		Assert.Empty(Engine.Errors);
	}
}
