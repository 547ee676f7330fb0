using UnityEngine;
using Xunit;

/// <summary>
/// The level flow and the player's moves in a room built by the Room helper, entered by a new game as the save slot
/// menu starts one: keys pressed through the stand-in's input, frames run.
/// </summary>
public class RoomTests
{
	[Fact]
	public void ANewGameEntersItsFirstLevelAtTheStartDoorWithItsHudAndFadesIn()
	{
		Fresh.Start();
		Room.Register(Room.Landing);

		PlayerBase player = Room.NewGame();

		Assert.True(MM.Get.InGameState());
		Assert.Equal(Room.Landing, MM.Get._levelManager.CurrentLevel);
		// At the entry point, snapped onto the floor, facing away from its door.
		Assert.Equal(new Vector3(0f, 0f, 0f), player.transform.position);
		Assert.Equal(1f, player._dir);
		Assert.True(MM.Get._gameState._checkPoint._isValid);
		Assert.Equal(Room.Landing, MM.Get._gameState._checkPoint._level);
		// The player's HUD runs on his object.
		Assert.Same(player.transform, player._hud.transform.parent);
		Assert.True(player._hud.gameObject.active && player._hud.enabled);

		// The level fades in over 1.5 s (from black, held while the loading screen closes): a fade queued behind it ends
		// after that.
		float start = Time.time;
		float? faded = null;
		MM.Get._fade.StartFade(Fade.FadeState.FadeOut, 0f, f => faded = Time.time);
		Room.RunUntil(() => faded != null);
		Assert.InRange(faded.Value - start, 1f, 2f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void HoldingRightRunsThePlayerRightAlongTheFloorAndLeftTurnsHimBack()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();

		Engine.Hold(KeyCode.RightArrow, true);
		Engine.RunFrames(60);
		Engine.Hold(KeyCode.RightArrow, false);

		Assert.InRange(player.transform.position.x, 3f, 4.6f);
		Assert.Equal(0f, player.transform.position.y, 3);
		Assert.True(player.IsOnGround());
		Assert.Equal(1f, player._dir);

		float x = player.transform.position.x;
		Engine.Hold(KeyCode.LeftArrow, true);
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.LeftArrow, false);

		Assert.True(player.transform.position.x < x);
		Assert.Equal(-1f, player._dir);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AJumpLiftsThePlayerOffTheFloorHigherWhileJumpIsHeldAndHeLandsOnItAgain()
	{
		Fresh.Start();
		Room.Register(Room.Landing);
		PlayerBase player = Room.NewGame();

		Engine.Press(KeyCode.Z);
		float tap = Jump(player);
		Engine.Hold(KeyCode.Z, true);
		float held = Jump(player);
		Engine.Hold(KeyCode.Z, false);

		Assert.InRange(tap, 1f, 1.5f);
		Assert.InRange(held, 2.5f, 3.5f);
		Assert.True(MM.Get._gameManager.GetStatistic(GameManager.Statistic.AIR_TIME) > 1f);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Runs frames until the player is back on the floor, and returns the height he reached.</summary>
	static float Jump(PlayerBase player)
	{
		float top = 0f;
		Engine.RunFrame();
		Assert.True(player.IsInAir());
		Room.RunUntil(() =>
		{
			top = Mathf.Max(top, player.transform.position.y);
			return player.IsOnGround();
		}, 120);
		Assert.Equal(0f, player.transform.position.y, 3);
		return top;
	}
}
