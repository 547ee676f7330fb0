using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The boss fights, each in its arena in a Room level: the fight's phases advance on the hits it expects (grapes
/// thrown into funnels, bombs, crates fed), and it ends in its defeat, saved as the game saves it.
/// </summary>
public class BossTests
{
	[Fact]
	public void ButlersFightStartsOnBrokenChinaAndHisFourFunnelsFilledDefeatHim()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			BossHelpers.Players(root);
			BossHelpers.ButlerHall(root);
		});
		PlayerBase player = Room.NewGame();
		BossHelpers.GiveBeam();
		Butler butler = (Butler)Object.FindObjectOfType(typeof(Butler));
		BreakableChina[] china = (BreakableChina[])Object.FindObjectsOfType(typeof(BreakableChina));
		Assert.InRange(china.Length, 2, 3);
		Assert.False(butler.HasBegun());

		// A broken pile brings the Butler's line, then him.
		BossHelpers.BombOnto(FarthestPile(player));
		Room.RunUntil(() => Engine.GuiText.Contains("Who dares to break the china?"), 120);
		Assert.False(butler.HasBegun());
		Room.RunUntil(() => butler.HasBegun(), 600);

		for (int i = 0; i < 4; i++)
		{
			Funnel funnel = butler._funnels[i];
			Room.RunUntil(() => funnel.enabled, 1200);
			BossHelpers.ThrowAt(player, funnel.GetExitPoint());
			Room.RunUntil(() => funnel.IsFull(), 120);
			if (i == 3) break;
			// Hurt, he flies back to the background; the next broken pile brings him again.
			Assert.False(butler.IsDead());
			Room.RunUntil(() => BossHelpers.Field(butler, "_state").ToString() == "IDLE_BACKGROUND" && butler._animation.IsPlaying("normal_idle"), 1200);
			Room.RunUntil(() => FarthestPile(player) != null, 600);
			BossHelpers.BombOnto(FarthestPile(player));
		}
		Assert.True(butler.IsDead());
		Room.RunUntil(() => MM.Get._gameState.GetFlag("ButlerDefeated"), 600);
		Assert.Equal(Vector3.up * 2, MM.Get._gameState._checkPoint._position);
		Assert.True(((ButlerDefeated)Object.FindObjectOfType(typeof(ButlerDefeated))).gameObject.active);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>The pile of china farthest from the player (out of the blast), or null when none stands.</summary>
	static GameObject FarthestPile(PlayerBase player)
	{
		GameObject farthest = null;
		foreach (BreakableChina pile in Object.FindObjectsOfType(typeof(BreakableChina)))
		{
			if (farthest == null || Mathf.Abs(pile.transform.position.x - player.transform.position.x) > Mathf.Abs(farthest.transform.position.x - player.transform.position.x))
			{
				farthest = pile.gameObject;
			}
		}
		return farthest;
	}
}
