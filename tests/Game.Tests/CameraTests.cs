using UnityEngine;
using Xunit;

public class CameraTests
{
	[Fact]
	public void CameraFollowsThePlayerAndAShakeMovesItUntilItEnds()
	{
		Fresh.Start();
		CameraBase cam = CameraHelpers.Scene();
		PlayerBase player = CameraHelpers.Player(new Vector3(5f, 2f, 0f));
		CameraModifier shake = new GameObject("Shake").AddComponent<CameraModifier>();
		shake._cameraMutatorTimed = new CameraMutatorTimed(new CameraEffectShake(), 1f, 0.2f, 0.2f, 100f);

		// The first frame snaps the view onto the player, from the track distance in front.
		Engine.RunFrames(2);
		Assert.Same(cam, MM.Get._cameraManager.GetCurrentCamera());
		Assert.Equal(new Vector3(5f, 2f, -24f), cam.transform.position);

		// The player walks 6 units right in a second, and the camera follows.
		for (int i = 0; i < 60; i++)
		{
			player.transform.position += new Vector3(0.1f, 0f, 0f);
			Engine.RunFrame();
		}
		Engine.RunFrames(60);
		Assert.InRange(cam.transform.position.x, 10f, 11.1f);
		Assert.True(cam.CheckPointVisible(player.transform.position));

		Vector3 rest = cam.transform.position;
		shake.Trigger();
		float moved = 0f;
		for (int i = 0; i < 60; i++)
		{
			Engine.RunFrame();
			moved = Mathf.Max(moved, (cam.transform.position - rest).magnitude);
		}
		Assert.True(moved > 0.3f, "the shake moved the camera by " + moved);

		// The shake lasts a second; after it the roll is gone and the view is still.
		Engine.RunFrames(120);
		Vector3 after = cam.transform.position;
		Engine.RunFrames(10);
		Assert.Equal(Quaternion.identity, cam.transform.rotation);
		Assert.Equal(after, cam.transform.position);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheHighestPriorityViewWinsAndADeactivatedOneFadesBackToThePlayer()
	{
		Fresh.Start();
		CameraBase cam = CameraHelpers.Scene();
		PlayerBase player = CameraHelpers.Player(new Vector3(5f, 2f, 0f));
		Engine.RunFrames(2);

		// A restart freezes the view where it is, as GameManager.Restart does, while the player
		// runs off.
		CameraMutatorStatic freeze = new CameraMutatorStatic(new CameraEffectFixedLocation(cam.LastTrackPosition), 0, 0, 500000);
		freeze.Activate(Vector3.zero);
		// A vent focus below it fades in, but does not move the frozen view.
		CameraMutatorStatic vent = new CameraMutatorStatic(new CameraEffectFixedLocation(new Vector3(-10f, 6f, 0f)), 1, 1, 400001);
		vent.Activate(new Vector3(-10f, 6f, 0f));
		player.transform.position = new Vector3(30f, 2f, 0f);
		Engine.RunFrames(90);
		Assert.Equal(new Vector3(5f, 2f, -24f), cam.transform.position);

		// The track smoother stops within about 0.8 of a target that stands still.
		freeze.Deactivate();
		Engine.RunFrames(90);
		Assert.InRange(cam.transform.position.x, -11f, -9f);
		Assert.InRange(cam.transform.position.y, 5f, 7f);

		// The vent fades out over a second, and the view goes back to the player.
		vent.Deactivate();
		Engine.RunFrames(30);
		Assert.InRange(cam.transform.position.x, -9f, 29f);
		Engine.RunFrames(90);
		Assert.InRange(cam.transform.position.x, 29f, 31f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ViewsSetByValueMoveTheCameraToTheirLocationAndTurnItToTheirAngles()
	{
		Fresh.Start();
		CameraBase cam = CameraHelpers.Scene();
		CameraHelpers.Player(new Vector3(5f, 2f, 0f));
		CameraEffectSetValue location = new CameraEffectSetValue();
		location._changeValue = CameraEffectSetValue.CameraModifyValue.TrackLocation;
		location._vectorValue = new Vector3(-4f, 6f, 0f);
		CameraModifier view = new GameObject("View").AddComponent<CameraModifier>();
		view._cameraMutatorStatic = new CameraMutatorStatic(location, 0.5f, 0.5f, 100f);
		CameraEffectSetValue roll = new CameraEffectSetValue();
		roll._changeValue = CameraEffectSetValue.CameraModifyValue.Rotation;
		roll._anglesValue = new Vector3(0f, 0f, 15f);
		CameraModifier tilt = new GameObject("Tilt").AddComponent<CameraModifier>();
		tilt._cameraMutatorStatic = new CameraMutatorStatic(roll, 0.5f, 0.5f, 100f);
		Engine.RunFrames(2);

		// The track smoother stops within about 0.8 of the location; a roll keeps the view's distance in front.
		view.Activate();
		tilt.Activate();
		Engine.RunFrames(120);
		Assert.InRange(cam.transform.position.x, -4.9f, -3.1f);
		Assert.InRange(cam.transform.position.y, 5.1f, 6.9f);
		Assert.Equal(-24f, cam.transform.position.z, 3);
		Assert.Equal(15f, cam.transform.eulerAngles.z, 2);

		// Both fade out, and the view goes back to the player, level.
		view.Deactivate();
		tilt.Deactivate();
		Engine.RunFrames(120);
		Assert.InRange(cam.transform.position.x, 4.1f, 5.9f);
		Assert.Equal(Quaternion.identity, cam.transform.rotation);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ASwitchedOffCameraRendersNothingAndSnapsToThePlayerWhenSwitchedOn()
	{
		Fresh.Start();
		CameraBase cam = CameraHelpers.Scene();
		PlayerBase player = CameraHelpers.Player(new Vector3(5f, 2f, 0f));
		Engine.RunFrames(2);
		Assert.True(cam.RenderCamera());

		cam.SetEnabled(false);
		player.transform.position = new Vector3(40f, 12f, 0f);
		Engine.RunFrames(10);
		Assert.False(cam.RenderCamera());
		Assert.Equal(new Vector3(5f, 2f, -24f), cam.transform.position);
		Assert.False(cam.CheckPointVisible(player.transform.position));

		// Switched on, as a level is entered, the view jumps to the player in one frame.
		cam.SetEnabled(true);
		Engine.RunFrame();
		Assert.Equal(new Vector3(40f, 12f, -24f), cam.transform.position);
		Assert.True(cam.CheckPointVisible(player.transform.position));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void InteriorBoundsKeepTheViewAndThePlayersInside()
	{
		Fresh.Start();
		CameraBase cam = CameraHelpers.Scene();
		PlayerBase player = CameraHelpers.Player(new Vector3(50f, 30f, 0f));
		GameObject room = new GameObject("Room");
		room.transform.position = new Vector3(50f, 30f, 0f);
		BoxCollider box = room.AddComponent<BoxCollider>();
		box.size = new Vector3(100f, 60f, 1f);
		PlayerLimiter limiter = room.AddComponent<PlayerLimiter>();
		CameraEffectBoundsInterior bounds = new CameraEffectBoundsInterior();
		bounds._collider = box;
		bounds._playerLimiter = limiter;
		CameraModifier mod = room.AddComponent<CameraModifier>();
		mod._cameraMutatorStatic = new CameraMutatorStatic(bounds, 0f, 0f, 100f);
		Engine.RunFrame();
		mod.Activate();

		// The player runs into the bottom left corner: the view stops at the room's edges.
		player.transform.position = new Vector3(2f, 3f, 0f);
		Engine.RunFrames(180);
		Rect view = cam.GetVisibleRect();
		Assert.InRange(view.xMin, -0.01f, 1f);
		Assert.InRange(view.yMin, -0.01f, 1f);

		// Players who leave the room are put back at its edge.
		player._aabb._position = new Vector3(-3f, 30f, 0f);
		Engine.RunFrame();
		Assert.Equal(new Vector3(0.5f, 30f, 0f), player._aabb._position);
		Assert.Empty(Engine.Errors);
	}
}
