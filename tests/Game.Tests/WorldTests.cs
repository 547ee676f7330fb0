using UnityEngine;
using Xunit;

/// <summary>
/// The level's mechanisms, event scripting, camera and sound in a room built by the Room helper, entered by a new
/// game, with the player run through it by keys.
/// </summary>
public class WorldTests
{
	[Fact]
	public void AMovingPlatformCarriesTheBoyStandingOnIt()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// A slab set in the floor under the start, that slides 4 units right and stops there.
			GameObject platform = WorldHelpers.Template(root, "Platform", new Vector3(0f, -0.25f, 0f));
			WorldHelpers.Collision(platform, new Vector3(0f, -0.25f, 0f), new Vector3(2f, 0.5f, 2f), "MovingPlatform");
			Assets.Child(platform, "End", new Vector3(4f, -0.25f, 0f)).tag = "ControlPoint";
			MovingPlatform moving = platform.AddComponent<MovingPlatform>();
			moving._mode = MovingPlatform.Mode.PINGPONG;
			moving._stopAfterPath = true;
			moving._speed = 2f;
			moving._startActive = true;
			// It tells its connections when it stops.
			WorldHelpers.Events(platform);
		});
		PlayerBase player = Room.NewGame();
		float start = player.transform.position.x;
		Transform platform = Room.Copy("Platform").transform;

		Engine.RunFrames(60);
		Assert.InRange(player.transform.position.x - start, 1.5f, 2.5f);
		Assert.Equal(platform.position.x - start, player.transform.position.x - start, 2);
		Engine.RunFrames(120);
		Assert.Equal(4f, platform.position.x, 3);
		Assert.Equal(4f, player.transform.position.x, 2);
		Assert.True(player.IsOnGround());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ARotatingPlatformPlacedTiltedKeepsItsTilt()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// A platform at x 6 tilted by 30 degrees, that does not turn until it is activated.
			GameObject platform = WorldHelpers.Template(root, "Platform", new Vector3(6f, 2f, 0f));
			platform.transform.rotation = Quaternion.Euler(0f, 0f, 30f);
			WorldHelpers.Collision(platform, new Vector3(6f, 2f, 0f), new Vector3(3f, 0.5f, 2f), "MovingPlatform");
			platform.AddComponent<RotatingPlatform>();
		});
		Room.NewGame();
		Engine.RunFrames(2);
		Assert.Equal(30f, Room.Copy("Platform").transform.eulerAngles.z, 3);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheDoorOpensWhenTheLeverIsPulledWithTheCrateOnThePressureButton()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// The door at x 6 opens on two activations: the lever's and the button's.
			GameObject door = WorldHelpers.Template(root, "Door", new Vector3(6f, 0f, 0f));
			EventScript doorEvents = WorldHelpers.Events(door);
			doorEvents.triggersRequired = 2;
			doorEvents.activateOnce = false;
			Door doorScript = door.AddComponent<Door>();
			Assets.Sounds(doorScript);
			doorScript._doorObject = Assets.Child(door, "Leaf", new Vector3(6f, 0f, 0f));
			GameObject blocker = Assets.Child(door, "Blocker", new Vector3(6f, 2f, 0f));
			blocker.layer = LayerMask.NameToLayer("Static");
			blocker.AddComponent<BoxCollider>().size = new Vector3(0.5f, 4f, 2f);
			blocker.AddComponent<CollisionBehavior>();
			doorScript._collisionObject = blocker;
			// The lamp over the door, switched off, and a relay that passes on what it gets to the lamp as a Toggle.
			GameObject lamp = Assets.Child(root, "Lamp", new Vector3(6f, 4f, 0f));
			lamp.AddComponent<EventScript>();
			lamp.AddComponent<EventActivation>();
			lamp.active = false;
			GameObject relay = WorldHelpers.Template(root, "Relay", new Vector3(6f, 4f, 0f));
			EventScript relayEvents = WorldHelpers.Events(relay, lamp.GetComponent<EventScript>());
			relayEvents.triggerConnections = true;
			relayEvents.eventAction.eventTypeOverride = true;
			relayEvents.eventAction.eventType = EventAction.EventActionType.Toggle;
			// The lever at x 3, connected to the relay and then to the door, which still gets the lever's own event.
			GameObject lever = WorldHelpers.Template(root, "Lever", new Vector3(3f, 0.75f, 0f));
			WorldHelpers.Events(lever, relayEvents, doorEvents);
			Assets.Clips(lever, 0.5f, "lever_pull", "lever_push");
			InteractableSwitch leverSwitch = lever.AddComponent<InteractableSwitch>();
			leverSwitch._activateAnimation = "lever_pull";
			leverSwitch._deactivateAnimation = "lever_push";
			leverSwitch._playerActivateAnimation = "lever_on";
			leverSwitch._playerDeactivateAnimation = "lever_off";
			leverSwitch.TRIGGER_DELAY = 0.3f;
			leverSwitch.DEACTIVATE_TRIGGER_DELAY = 0.3f;
			Assets.Sounds(leverSwitch);
			// The pressure button at x -3, its plate below the event script it reports to.
			GameObject button = WorldHelpers.Template(root, "Button", new Vector3(-3f, 0f, 0f));
			WorldHelpers.Events(button, doorEvents);
			GameObject plate = Assets.Child(button, "Plate", new Vector3(-3f, 0f, 0f));
			GameObject plateCollision = Assets.Child(plate, "_Collision", new Vector3(-3f, 0.15f, 0f));
			plateCollision.layer = LayerMask.NameToLayer("CollisionBehaviour");
			BoxCollider plateBox = plateCollision.AddComponent<BoxCollider>();
			plateBox.size = new Vector3(1.5f, 0.3f, 2f);
			plateBox.isTrigger = true;
			plateCollision.AddComponent<CollisionBehavior>();
			Assets.Sounds(plate.AddComponent<PressureButton>());
			// A crate dropped onto it.
			GameObject crate = WorldHelpers.Template(root, "Crate", new Vector3(-3f, 3f, 0f));
			GameObject crateCollision = Assets.Child(crate, "_Collision", new Vector3(-3f, 3f, 0f));
			crateCollision.layer = LayerMask.NameToLayer("MovableObject");
			crateCollision.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
			crateCollision.AddComponent<CollisionBehavior>();
			crateCollision.AddComponent<Rigidbody>().useGravity = false;
			crate.AddComponent<MovableObject>();
		});
		PlayerBase player = Room.NewGame();
		EventScript doorEvents = Room.Copy("Door").GetComponent<EventScript>();
		GameObject blocker = Room.Copy("Door").transform.Find("Blocker").gameObject;
		// The crate lands on the button: one of the two.
		Room.RunUntil(() => doorEvents.activationCount == 1, 120);
		Assert.True(blocker.active);

		// The boy walks to the lever and pulls it: the door opens on the lever's Activate, the lamp lights, and he
		// walks through.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => player.transform.position.x > 2.6f, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.Press(KeyCode.S);
		Room.RunUntil(() => !blocker.active, 120);
		Assert.Equal(2, doorEvents.activationCount);
		Assert.True(GameObject.Find("Lamp").active);
		Engine.RunFrames(30);
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => player.transform.position.x > 7f, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheBeamOfAThrownGrapeBreaksAGravityBlockForGood()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// A block on the floor a little ahead of the boy: his grape lands before it and its beam rises across it.
			GameObject block = WorldHelpers.Template(root, "Block", new Vector3(3f, 1f, 0f));
			block.AddComponent<SaveObjectScript>()._uniqueID = 12;
			GameObject collision = Assets.Child(block, "_Collision", new Vector3(3f, 1f, 0f));
			collision.layer = LayerMask.NameToLayer("Static");
			collision.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 2f);
			Assets.Child(block, "_Broken", new Vector3(3f, 1f, 0f));
			block.AddComponent<GravityBlock>()._audioBreak = new AudioClip[] { Assets.Sound("creak_SFX") };
		});
		Room.NewGame();
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.GravityBeam, 1);
		Engine.Press(KeyCode.X);
		Room.RunUntil(() => Room.Copy("Block") == null, 60);
		// Its debris stays in the level; the game state keeps it broken.
		Assert.True(GameObject.Find("_Broken").active);
		Assert.True(MM.Get._gameState.GetFlag("12"));

		// Without its beam (cancelled), the level entered again has no block.
		Engine.Press(KeyCode.C);
		Room.RunUntil(() => GravityBeam._ALL_BEAMS.Count == 0, 300);
		WorldHelpers.ChangeStage(Room.Landing);
		Assert.Null(Room.Copy("Block"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AGrapeThrownIntoAGravityPipeComesOutAsABeamAtItsExit()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			// The exit pipes high up at x 8 and x 11, the second with a shorter wait; the entrance at x 3, its mouth
			// facing the boy.
			GravityPipe exitPipe = WorldHelpers.ExitPipe(root, "PipeExit", new Vector3(8f, 6f, 0f));
			GravityPipe otherExit = WorldHelpers.ExitPipe(root, "PipeExit2", new Vector3(11f, 6f, 0f));
			GameObject entrance = WorldHelpers.Template(root, "PipeEntrance", new Vector3(3f, 1f, 0f));
			entrance.transform.rotation = Quaternion.LookRotation(Vector3.left, Vector3.up);
			Assets.Child(entrance, "_Graphics", new Vector3(3f, 1f, 0f));
			GravityPipe entrancePipe = entrance.AddComponent<GravityPipe>();
			entrancePipe._exitPipes = new GravityPipe[] { exitPipe, otherExit };
			entrancePipe._delays = new GravityPipe.Delay[]
			{
				new GravityPipe.Delay { _toConverter = 0.5f, _toExit = 0.5f },
				new GravityPipe.Delay { _toConverter = 0.5f, _toExit = 0.25f },
			};
			Assets.Sounds(entrancePipe);
			entrancePipe._idleSound = new AudioClip[0];
		});
		Room.NewGame();
		MM.Get._gameState.AcquireItem(0, BackpackItem.Type.GravityBeam, 1);
		Engine.Press(KeyCode.X);
		Engine.RunFrame();
		Assert.Single(GravityGrape._ALL_GRAPES);
		// The entrance pulls the grape in, and takes its beam.
		Room.RunUntil(() => GravityGrape._ALL_GRAPES.Count == 0, 60);
		Assert.Equal(0, Assert.Single(GravityBeam._ALL_BEAMS)._ownerID);

		// A second later each exit holds a beam of the pipe's own (the second's first), out of its mouth and pointing
		// its way.
		Room.RunUntil(() => GravityBeam._ALL_BEAMS.Count == 3, 90);
		GravityPipe other = Room.Copy("PipeExit2").GetComponent<GravityPipe>();
		Assert.Same(GravityBeam._ALL_BEAMS[1].gameObject, other.HeldObject);
		GravityBeam beam = GravityBeam._ALL_BEAMS[2];
		GravityPipe exit = Room.Copy("PipeExit").GetComponent<GravityPipe>();
		Assert.Equal(-1, beam._ownerID);
		Assert.Same(beam.gameObject, exit.HeldObject);
		Assert.Equal(exit.GetCenter(), beam.transform.position);
		Assert.True(Vector3.Dot(Vector3.down, beam.transform.up) > 0.999f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AVolumeTheBoyWalksIntoSetsItsFlagsAfterATimerAndTheNextVisitReplaysThem()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			GameObject.Find("Camera").AddComponent<WorldPlaneFog>();
			// The gate sets its flag when its event script is activated.
			GameObject gate = WorldHelpers.Template(root, "Gate", new Vector3(8f, 0f, 0f));
			EventScript gateEvents = WorldHelpers.Events(gate);
			gate.AddComponent<GameStateFlagModifier>()._flagName = "GateOpen";
			// The stored trigger passes on its activation and keeps it in the game state under its id.
			GameObject stored = WorldHelpers.Template(root, "Stored", new Vector3(6f, 0f, 0f));
			EventScript storedEvents = WorldHelpers.Events(stored, gateEvents);
			stored.AddComponent<SaveObjectScript>()._uniqueID = 7;
			stored.AddComponent<StoredAutoEventTrigger>();
			// A timer passes it on a second after it is started.
			GameObject timer = WorldHelpers.Template(root, "Timer", new Vector3(5f, 0f, 0f));
			EventScript timerEvents = WorldHelpers.Events(timer, storedEvents);
			TimeTrigger time = timer.AddComponent<TimeTrigger>();
			time._triggerTime = 1f;
			time._eventAction = EventAction.EventActionType.Activate;
			// The volume at x 4 starts it when the boy walks in.
			GameObject trigger = WorldHelpers.Template(root, "Trigger", new Vector3(4f, 1f, 0f));
			TriggerScript volume = trigger.AddComponent<TriggerScript>();
			volume.triggerType = TriggerScript.TriggerType.BOX;
			volume.boxSize = new Vector3(1f, 4f, 4f);
			volume.eventEnter = EventAction.EventActionType.Activate;
			WorldHelpers.Events(trigger, timerEvents);
			// Scenery that shows the gate open once its flag is set.
			GameObject scenery = WorldHelpers.Template(root, "Scenery", new Vector3(8f, 0f, 0f));
			ActivateOnFlag onFlag = scenery.AddComponent<ActivateOnFlag>();
			onFlag._flagName = "GateOpen";
			onFlag._activate = Assets.Child(scenery, "Open", new Vector3(8f, 0f, 0f));
			onFlag._deactivate = Assets.Child(scenery, "Closed", new Vector3(8f, 0f, 0f));
		});
		Room.NewGame();
		Assert.True(Room.Copy("Scenery").transform.Find("Closed").gameObject.active);
		Assert.False(Room.Copy("Scenery").transform.Find("Open").gameObject.active);

		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => Room.Player.transform.position.x > 3.6f, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(50);
		Assert.False(MM.Get._gameState.GetFlag("GateOpen"));
		Engine.RunFrames(20);
		Assert.True(MM.Get._gameState.GetFlag("GateOpen"));
		Assert.True(MM.Get._gameState.GetFlag("StoredAutoEventTrigger_7"));

		// The next visit starts with the stored trigger passing its activation on, and the scenery as the flag has it.
		WorldHelpers.ChangeStage(Room.Landing);
		Assert.Equal(1, Room.Copy("Gate").GetComponent<EventScript>().activationCount);
		Assert.True(Room.Copy("Scenery").transform.Find("Open").gameObject.active);
		Assert.False(Room.Copy("Scenery").transform.Find("Closed").gameObject.active);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ACameraVolumeTheBoyWalksIntoHoldsTheViewUntilHeWalksOut()
	{
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			GameObject volume = Assets.Child(root, "CameraVolume", new Vector3(8f, 2f, 0f));
			BoxCollider box = volume.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(4f, 6f, 4f);
			CameraModifier modifier = volume.AddComponent<CameraModifier>();
			modifier._trigger = box;
			modifier._cameraMutatorStatic = new CameraMutatorStatic(new CameraEffectFixedLocation(new Vector3(8f, 8f, 0f)), 0.5f, 0.5f, 100f);
		});
		PlayerBase player = Room.NewGame();
		CameraBase camera = MM.Get._cameraManager.GetCurrentCamera();
		Assert.Equal(new Vector3(0f, 0f, -24f), camera.transform.position);

		// Inside the volume the view rises to its fixed location.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => player.transform.position.x > 7f, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(90);
		Assert.InRange(camera.transform.position.y, 6.5f, 8.5f);

		// Out of it, the view follows the boy again.
		Engine.Hold(KeyCode.LeftArrow, true);
		Room.RunUntil(() => player.transform.position.x < 2f, 120);
		Engine.Hold(KeyCode.LeftArrow, false);
		Engine.RunFrames(90);
		Assert.InRange(camera.transform.position.y, -0.5f, 1f);
		Assert.InRange(camera.transform.position.x, player.transform.position.x - 1f, player.transform.position.x + 1f);

		// A disabled volume holds nothing.
		((CameraModifier)Object.FindObjectOfType(typeof(CameraModifier)))._trigger.enabled = false;
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => player.transform.position.x > 7f, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(90);
		Assert.InRange(camera.transform.position.y, -0.5f, 1f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheLevelsMusicAndAmbienceCarryAcrossAStageChangeAndAZoneSwapsTheAmbience()
	{
		const string Reception = "Level_0_1_Reception_a";
		Fresh.Start();
		Room.Register(Room.Landing, root =>
		{
			WorldHelpers.StartAudio(root);
			// Crossing x 6 swaps the ambience.
			GameObject zone = WorldHelpers.Template(root, "AmbienceZone", new Vector3(6f, 1f, 0f));
			zone.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
			AmbienceAudio zoneAudio = zone.AddComponent<AmbienceAudio>();
			zoneAudio._onStartup = false;
			zoneAudio._interpolationTime = 1f;
			zoneAudio._leftAmbianceClip = Assets.Sound("wind_AMB");
			zoneAudio._rightAmbianceClip = Assets.Sound("cave_AMB");
			// A prop whose animation creaks a little after it starts.
			GameObject prop = WorldHelpers.Template(root, "Prop", new Vector3(3f, 0f, 0f));
			AnimationClip swing = new AnimationClip();
			swing.name = "swing";
			AnimationEvent creak = new AnimationEvent();
			creak.functionName = "Event0";
			creak.time = 0.25f;
			swing.AddEvent(creak);
			Animation animation = prop.AddComponent<Animation>();
			animation.AddClip(swing, "swing");
			animation.clip = swing;
			prop.AddComponent<PlaySoundOnAnimationEvent>()._audio0 = new AudioClip[] { Assets.Sound("creak_SFX") };
		});
		Room.Register(Reception);
		Room.NewGame();
		AudioObject music = Assert.Single(Assets.Playing("landing_MUS"));
		Assert.Single(Assets.Playing("wind_AMB"));
		Assert.Equal(AudioType.Category.Music, music.Category);
		float landingVolume = music._source.volume;
		// The prop's creak is an effect of its kind, with that kind's priority and distances.
		Engine.RunFrames(20);
		AudioObject creak = Assert.Single(Assets.Playing("creak_SFX"));
		Assert.Equal(AudioType.Category.DynamicObjects, creak.Category);
		Assert.Equal(155, creak._source.priority);
		Assert.Equal(4f, creak._source.minDistance);

		// The boy walks across the zone: the cave's ambience fades in as the wind's fades out.
		Engine.Hold(KeyCode.RightArrow, true);
		Room.RunUntil(() => Room.Player.transform.position.x > 7f, 120);
		Engine.Hold(KeyCode.RightArrow, false);
		Engine.RunFrames(60);
		Assert.Empty(Assets.Playing("wind_AMB"));
		Assert.Equal(1f, Assert.Single(Assets.Playing("cave_AMB")).InterpolationValue);

		// In the next stage the music and the ambience play on, the music at that level's volume.
		WorldHelpers.ChangeStage(Reception);
		music = Assert.Single(Assets.Playing("landing_MUS"));
		Assert.Equal(1f, music.InterpolationValue);
		Assert.Equal(landingVolume * 0.6f / 0.8f, music._source.volume, 4);
		Assert.Single(Assets.Playing("cave_AMB"));
		Assert.Equal(0.5f, MM.Get._audioManager.KurtVolume);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ThePauseMenuHoldsTheLevelsMusicAndAmbienceAndClosingItResumesThem()
	{
		Fresh.Start();
		Room.Register(Room.Landing, WorldHelpers.StartAudio);
		Room.NewGame();
		AudioObject music = Assert.Single(Assets.Playing("landing_MUS"));
		AudioObject ambience = Assert.Single(Assets.Playing("wind_AMB"));
		// Escape opens the pause menu once the level has faded in.
		Engine.RunFrames(100);
		Engine.Press(KeyCode.Escape);
		Room.RunUntil(() => MM.Get._menuManager.IsMenuOpen(), 10);
		Engine.RunFrames(30);
		Assert.True(music._isPaused && !music._source.isPlaying);
		Assert.True(ambience._isPaused && !ambience._source.isPlaying);

		Engine.Press(KeyCode.Escape);
		Room.RunUntil(() => !MM.Get._menuManager.IsMenuOpen(), 60);
		Engine.RunFrame();
		Assert.True(!music._isPaused && music._source.isPlaying);
		Assert.True(!ambience._isPaused && ambience._source.isPlaying);
		Assert.Empty(Engine.Errors);
	}
}
