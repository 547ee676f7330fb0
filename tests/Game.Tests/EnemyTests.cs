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
		EnemyHelpers.Register(root =>
		{
			NavigationNode a = EnemyHelpers.Node(root, "A", new Vector3(6f, 0.5f, 0f));
			NavigationNode b = EnemyHelpers.Node(root, "B", new Vector3(12f, 0.5f, 0f));
			// Walk to B, look up there for 4 s, walk back, look ahead at A.
			EnemyHelpers.Oldbot(root, 1, a, b);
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
	public void ABeamLiftsAnOldbotOutOfItsPatrolAndAfterwardsItFoldsAwayAndReappearsAtItsNextCommand()
	{
		Fresh.Start();
		EnemyHelpers.Register(root =>
		{
			NavigationNode a = EnemyHelpers.Node(root, "A", new Vector3(6f, 0.5f, 0f));
			NavigationNode b = EnemyHelpers.Node(root, "B", new Vector3(12f, 0.5f, 0f));
			EnemyHelpers.Oldbot(root, 1, a, b);
		});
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
	public void ATurretFiresAPooledShotThatFoldsAwayPastItsRangeAndGoesBackToThePool()
	{
		Fresh.Start();
		EnemyHelpers.Register(root =>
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
	public void ABeamInANoiseTriggerSetsOffTheAlarmAndTheGameIsOver()
	{
		Fresh.Start();
		EnemyHelpers.Register(root => EnemyHelpers.Noise(root, 8f));
		PlayerBase player = Room.NewGame();
		Engine.RunFrames(60);
		Assert.Equal(0, MM.Get._gameManager.GetStatistic(GameManager.Statistic.TIMES_DIED));

		EnemyHelpers.Beam(8f);
		Engine.RunFrames(30);
		// A second's scream, then the game over fades out and restarts the level at its checkpoint.
		Assert.Equal(0, MM.Get._gameManager.GetStatistic(GameManager.Statistic.TIMES_DIED));
		Room.RunUntil(() => MM.Get._gameManager.GetStatistic(GameManager.Statistic.TIMES_DIED) == 1, 120);
		Room.RunUntil(() => MM.Get.InLevel() && Room.Player != null && Room.Player.IsAlive() && !MM.Get._gameManager.IsPaused());
		Assert.NotSame(player, Room.Player);
		Assert.Empty(Engine.Errors);
	}
}
