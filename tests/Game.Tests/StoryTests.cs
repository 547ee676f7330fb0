using UnityEngine;
using Xunit;

public class StoryTests
{
	[Fact]
	public void AShopkeepersConversationSpawnsTheRewardThePlayerPicksUp()
	{
		Fresh.Start();
		DialogController dialog = null;
		Room.Register(Room.Landing, root =>
		{
			StoryHelpers.PlayerActor(root, "Boy");
			GameObject spawn = StoryHelpers.Child(root, "RewardSpawn");
			spawn.transform.position = new Vector3(3f, 1f, 0f);
			DialogItemSpawn reward = spawn.AddComponent<DialogItemSpawn>();
			reward._spawnItem = StoryHelpers.Pickup().transform;
			reward._type = BackpackItem.Type.Bomb;
			reward._giveToAll = true;
			dialog = StoryHelpers.Conversation(root, "Shop", 3f, "{\"script\":[{\"npc\":0,\"text\":\"shop_reward_01\"},{\"object\":0,\"call\":\"SpawnItem\"},{\"player\":0,\"text\":\"shop_reward_02\"}]}",
				new Actor[] { StoryHelpers.Speaker(root, "Shopkeeper", 4.5f) }, spawn);
		});
		PlayerBase player = Room.NewGame();
		// The level's script lets the players start it (as Gourmand and KenChase do).
		dialog.ActivateObject();

		// Walking into its trigger starts it: the player is taken to his mark and faces the shopkeeper.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => dialog.DialogActive, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Room.RunUntil(() => StoryHelpers.Drawn("You look like you could use these."), 300);
		Assert.Equal(PlayerStateID.Control, player._currentState);
		Assert.Equal(3f, player.transform.position.x, 1);
		Assert.True(player._dir > 0f);

		// The script's call spawns the reward over the mark, which gives every player as many bombs as they can carry,
		// and the player answers.
		Room.RunUntil(() => StoryHelpers.Drawn("Thank you!"), 600);
		Assert.Equal(3, MM.Get._gameState._backPacks[0].GetByType(BackpackItem.Type.Bomb)._count);
		Assert.Equal(3, MM.Get._gameState._backPacks[1].GetByType(BackpackItem.Type.Bomb)._count);
		Assert.Null(Object.FindObjectOfType(typeof(BackpackItemPickup)));

		Room.RunUntil(() => !dialog.DialogActive, 600);
		Engine.RunFrame();
		Assert.Equal(PlayerStateID.OnGround, player._currentState);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// INTERACT by an NPC: the player walks to its mark and turns to it, the NPC goes from idle into its talk loop and
	/// its line (the behaviour's MainText) types out over its head; the line stays a while and fades, and then the player
	/// has control again and the NPC goes back to idling.
	/// </summary>
	[Fact]
	public void InteractingWithAnNpcWalksThePlayerToItsMarkAndShowsItsLine()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => StoryHelpers.Npc(root, "TestNPC", 3f, 1.5f));
		PlayerBase player = Room.NewGame();
		Animation npc = GameObject.Find("NPC/_Graphics").animation;
		Engine.RunFrame();

		Engine.Press(KeyCode.S);
		Room.RunUntil(() => StoryHelpers.Drawn("Mind the"), 300);
		Assert.Equal(PlayerStateID.Control, player._currentState);
		Assert.Equal(1.5f, player.transform.position.x, 1);
		Assert.Equal(1f, player._dir);
		Assert.True(npc.IsPlaying("talk"));
		Room.RunUntil(() => StoryHelpers.Drawn("Mind the gap on your way out."), 60);

		Room.RunUntil(() => player._currentState == PlayerStateID.OnGround, 300);
		Assert.Empty(Engine.GuiText);
		Engine.RunFrames(60);
		Assert.True(npc.IsPlaying("idle"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// CANCEL while the NPC talks takes its line down and gives the player control at once; once the NPC has gone back
	/// to idling it can be talked to again.
	/// </summary>
	[Fact]
	public void CancellingAnNpcTalkHidesItsLineAndLetsThePlayerGo()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root => StoryHelpers.Npc(root, "TestNPC", 3f, 1.5f));
		PlayerBase player = Room.NewGame();
		Engine.RunFrame();
		Engine.Press(KeyCode.S);
		Room.RunUntil(() => StoryHelpers.Drawn("Mind the"), 300);

		Engine.Press(KeyCode.C);
		Engine.RunFrames(2);
		Assert.Equal(PlayerStateID.OnGround, player._currentState);
		Assert.Empty(Engine.GuiText);

		Engine.RunFrames(60);
		Engine.Press(KeyCode.S);
		Room.RunUntil(() => StoryHelpers.Drawn("Mind the"), 300);
		Assert.Empty(Engine.Errors);
	}
}
