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
		Room.Register(Room.Landing, BossHelpers.ButlerHall);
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
			BossHelpers.GrapeInto(player, funnel);
			Assert.True(funnel.IsFull());
			if (i == 3) break;
			// Hurt, he flies back to the background; the next broken pile brings him again.
			Assert.False(butler.IsDead());
			Room.RunUntil(() => Assets.Field(butler, "_state").ToString() == "IDLE_BACKGROUND" && butler._animation.IsPlaying("normal_idle"), 1200);
			Room.RunUntil(() => FarthestPile(player) != null, 600);
			BossHelpers.BombOnto(FarthestPile(player));
		}
		Assert.True(butler.IsDead());
		Room.RunUntil(() => MM.Get._gameState.GetFlag("ButlerDefeated"), 600);
		Assert.Equal(Vector3.up * 2, MM.Get._gameState._checkPoint._position);
		Assert.True(((ButlerDefeated)Object.FindObjectOfType(typeof(ButlerDefeated))).gameObject.active);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void BricesOuterShieldBrokenThreeGrapesIntoHimDefeatHimAndTheDefeatedBriceGivesTheKey()
	{
		Fresh.Start();
		Room.Register(Room.Landing, BossHelpers.BriceCave);
		PlayerBase player = Room.NewGame();
		BossHelpers.GiveBeam();
		// His bullets do not harm the player: the fight's phases are what is tested.
		player.SetCanTakeDamage(false);
		Brice brice = null;
		Room.RunUntil(() => (brice = (Brice)Object.FindObjectOfType(typeof(Brice))) != null, 60);

		// He talks first; the fight starts as he ends.
		Room.RunUntil(() => MM.Get._gameState.GetFlag("spokenToBriceMasterPlan"), 900);
		BriceShieldPart[] parts = brice.GetComponentsInChildren<BriceShieldPart>();
		for (int health = 3; health > 0; health--)
		{
			Room.RunUntil(() => (bool)Assets.Field(brice, "_canTakeDamage"), 2400);
			if (health == 3)
			{
				// Behind a whole outer ring a grape into him does nothing.
				BossHelpers.Throw(player).transform.position = brice.transform.position;
				Engine.RunFrames(10);
				Assert.Equal(3, (int)Assets.Field(brice, "_health"));
			}
			foreach (BriceShieldPart part in parts)
			{
				if (part._layer == 2 && part.IsActive())
				{
					BossHelpers.Reach(BossHelpers.Throw(player), part.transform.Find("_Collision").collider);
					Room.RunUntil(() => !part.IsActive(), 10);
					break;
				}
			}
			GravityGrape grape = BossHelpers.Throw(player);
			grape.transform.position = brice.transform.position;
			int before = health;
			Room.RunUntil(() => (int)Assets.Field(brice, "_health") == before - 1, 10);
		}
		Room.RunUntil(() => MM.Get._gameState.GetFlag("brice_defeated"), 900);
		Assert.True(brice == null);

		// Beaten, he climbs up as the player comes near; walked into, he talks and hands over the key.
		BriceDefeated defeated = null;
		Room.RunUntil(() => (defeated = (BriceDefeated)Object.FindObjectOfType(typeof(BriceDefeated))) != null, 120);
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => defeated._dialog.DialogActive, 300);
		Engine.Hold(KeyCode.RightArrow, false);
		Room.RunUntil(() => defeated == null, 900);
		GameObject key = GameObject.Find("Key(Clone)");
		Assert.Equal(new Vector3(10f, 1f, 0f), key.transform.position);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheCrookStealsTheItemsABombOpensHisHeadGrapesInItDefeatHimAndTheItemsRainBack()
	{
		Fresh.Start();
		Room.Register(Room.Landing, BossHelpers.CrookLair);
		PlayerBase player = Room.NewGame();
		BossHelpers.GiveBeam();
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.Bomb, 3);
		// His bombs and bullets do not harm the player: the fight's phases are what is tested.
		player.SetCanTakeDamage(false);
		Crook crook = (Crook)Object.FindObjectOfType(typeof(Crook));

		// Walking in, the player is spied on, then shot at; he wakes up before the Crook and hears him out.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => MM.Get._gameState.GetFlag("crook_dialog"), 600);
		Engine.Hold(KeyCode.RightArrow, false);
		Room.RunUntil(() => MM.Get._gameState.GetFlag("crook_active"), 900);
		Assert.Equal(0, MM.Get._gameState._backPacks[0].GetByType(BackpackItem.Type.Bomb)._count);
		// His second collider, below his body, stops a grape as the first does.
		GravityGrape grape = BossHelpers.Throw(player);
		BossHelpers.Reach(grape, crook.transform.Find("Graphics/Collision2").collider);
		Room.RunUntil(() => grape == null, 5);

		// A bomb opens his head; grapes into it hurt him.
		BossHelpers.BombAt(crook.transform.position);
		Room.RunUntil(() => crook.LidOpen(), 600);
		CrookFunnel funnel = crook.GetComponentInChildren<CrookFunnel>();
		for (int health = 9; health > 0; health--)
		{
			Assert.Equal(health, (float)Assets.Field(crook, "_health"));
			BossHelpers.GrapeInto(player, funnel);
		}
		Assert.True(MM.Get._gameState.GetFlag("crook_defeated"));
		Assert.Equal(new Vector3(-8f, 0.75f, 0f), MM.Get._gameState._checkPoint._position);

		// The three stolen bombs rain back, one a pickup.
		Room.RunUntil(() => Object.FindObjectsOfType(typeof(BackpackItemPickup)).Length == 3, 300);
		foreach (BackpackItemPickup pickup in Object.FindObjectsOfType(typeof(BackpackItemPickup)))
		{
			Assert.Equal(BackpackItem.Type.Bomb, pickup._itemType);
			Assert.Equal(1, pickup._count);
		}
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheGourmandFedTwoOrdersTurnsAngryAndForcedOpenAndFedTwiceMoreFallsToHisDeath()
	{
		Fresh.Start();
		Room.Register(Room.Landing, BossHelpers.DiningHall);
		PlayerBase player = Room.NewGame();
		BossHelpers.GiveBeam();
		// His lasers and spikes do not harm the player: the fight's phases are what is tested.
		player.SetCanTakeDamage(false);
		Gourmand gourmand = (Gourmand)Object.FindObjectOfType(typeof(Gourmand));
		GourmandFunnel funnel = gourmand.GetComponentInChildren<GourmandFunnel>();

		// Walked up to, he talks, then opens his mouth and shows his first order; two orders eaten fill him.
		Engine.Hold(KeyCode.LeftArrow, true);
		Room.RunUntil(() => gourmand._dialog.DialogActive, 300);
		Engine.Hold(KeyCode.LeftArrow, false);
		GourmandFoodCrate.Type[] order = Order(gourmand);
		for (int meal = 1; meal <= 2; meal++)
		{
			Room.RunUntil(() => gourmand._mouthOpen && Order(gourmand) != order && Order(gourmand).Length == 3, 900);
			order = Order(gourmand);
			foreach (GourmandFoodCrate.Type food in order)
			{
				BossHelpers.Feed(gourmand, food);
			}
			Room.RunUntil(() => (int)Assets.Field(gourmand, "_timesFed") == meal, 120);
		}
		Assert.True(MM.Get._gameState.GetFlag("gourmand_full"));
		Assert.False(gourmand._mouthOpen);

		// Full, he talks again; then a grape into his funnel forces his mouth open, angry, and the level's event
		// that follows has him order again: twice more fed, he falls through the floor.
		Room.RunUntil(() => gourmand._dialog._active, 300);
		player.Teleport(new Vector3(2f, 0f, 0f), -1f, true);
		Engine.Hold(KeyCode.LeftArrow, true);
		Room.RunUntil(() => gourmand._dialog.DialogActive, 300);
		Engine.Hold(KeyCode.LeftArrow, false);
		for (int round = 0; round < 2; round++)
		{
			Room.RunUntil(() => gourmand.Active && !gourmand._mouthOpen, 600);
			BossHelpers.GrapeInto(player, funnel);
			Assert.True(gourmand._mouthOpen);
			ConveyorBeltSpike spike = round == 0 ? gourmand._spikeSetOne[0] : gourmand._spikeSetTwo[0];
			Room.RunUntil(() => spike.GetComponentInChildren<MeshRenderer>().enabled, 120);
			gourmand.SendMessage("OnActivateEvent", new EventAction(EventAction.EventActionType.Deactivate));
			Assert.Equal(3, Order(gourmand).Length);
			foreach (GourmandFoodCrate.Type food in Order(gourmand))
			{
				BossHelpers.Feed(gourmand, food);
			}
			Room.RunUntil(() => (int)Assets.Field(gourmand, "_timesFed") == 3 + round, 120);
		}
		Room.RunUntil(() => MM.Get._gameState.GetFlag("gourmand_dead"), 300);
		Assert.Equal(new Vector3(-2f, 0.5f, 0f), MM.Get._gameState._checkPoint._position);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheGourmandsLasersKillAPlayerInTheirField()
	{
		Fresh.Start();
		Room.Register(Room.Landing, BossHelpers.DiningHall);
		PlayerBase player = Room.NewGame();
		GourmandLaserField field = (GourmandLaserField)Object.FindObjectOfType(typeof(GourmandLaserField));

		field.SetRect(GourmandLaserField.LaserRectangle.NORMAL, 3f);
		field.Active = true;
		Engine.RunFrame();
		Assert.False(player.IsAlive());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void KensChaseRunsFromTheTriggerToItsEndSetsItsFlagAndCheckpointAndEndsInHisFall()
	{
		Fresh.Start();
		Room.Register(Room.Landing, BossHelpers.KenRun);
		PlayerBase player = Room.NewGame();
		KenChase chase = (KenChase)Object.FindObjectOfType(typeof(KenChase));

		// Walking in sets him off: he presses the button, then runs and jumps.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => (bool)Assets.Field(chase, "_hasStarted"), 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.False(MM.Get._gameState.GetFlag("ken_fall_exit"));
		Room.RunUntil(() => chase._animation.IsPlaying("Ken_run_jump"), 300);
		Room.RunUntil(() => MM.Get._gameState.GetFlag("ken_fall_exit"), 300);
		Assert.Equal(new Vector3(-1f, 0.5f, 0f), MM.Get._gameState._checkPoint._position);

		// At the end of his run the player walks up to him; once he has talked, he falls.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => chase._dialog.DialogActive, 300);
		Engine.Hold(KeyCode.RightArrow, false);
		Room.RunUntil(() => chase._animation.IsPlaying("fall"), 900);
		Assert.False(chase._dialog.DialogActive);
		Assert.True(chase._folds[0].gameObject.active);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void KensSiegeStartsWithHisEyesAndHeHuntsTeleportingWhileTheKeyManOpensTheWay()
	{
		Fresh.Start();
		Room.Register(Room.Landing, BossHelpers.KenSiege);
		PlayerBase player = Room.NewGame();
		Ken ken = (Ken)Object.FindObjectOfType(typeof(Ken));
		KensEye eye = ken._eyes[0];
		EventScript door = GameObject.Find("Door").GetComponent<EventScript>();
		player.Teleport(new Vector3(-8f, 0f, 0f), 1f, true);
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.LifeVest, 1);

		// His eyes come off and fly out; then he searches, walking on.
		Room.RunUntil(() => Assets.Field(ken, "_state").ToString() == "SEARCH", 600);
		Assert.True(eye.gameObject.active);
		float x = ken.transform.position.x;
		Engine.RunFrames(60);
		Assert.True(ken.transform.position.x < x);

		// Walked out, he folds away and comes back near the player, on the floor below him, and walks at him: his
		// touch costs the player his vest.
		Room.RunUntil(() => Assets.Field(ken, "_state").ToString() == "TELEPORTING", 1200);
		Room.RunUntil(() => Assets.Field(ken, "_state").ToString() == "SEARCH", 120);
		Assert.Equal(-2f, ken.transform.position.y);
		Assert.InRange(Mathf.Abs(ken.transform.position.x - player._aabb._position.x), 5f, 12f);
		Room.RunUntil(() => MM.Get._gameState._backPacks[0].GetByType(BackpackItem.Type.LifeVest)._count == 0, 900);
		Assert.True(player.IsAlive());

		// Meanwhile the key man has unlocked the door.
		Assert.Equal(1, door.activationCount);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>The Gourmand's order shown on his slot screens.</summary>
	static GourmandFoodCrate.Type[] Order(Gourmand gourmand)
	{
		return (GourmandFoodCrate.Type[])Assets.Field(gourmand, "_currentOrder");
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
