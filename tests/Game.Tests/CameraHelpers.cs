using UnityEngine;

/// <summary>
/// The few scene objects the camera jobs need: the master manager object that runs MM and its
/// clock, a game camera, and a camera-controlling player that stands where a test puts it.
/// </summary>
public static class CameraHelpers
{
	/// <summary>The master manager object, as every level holds it, and a game camera.</summary>
	public static CameraBase Scene()
	{
		new GameObject("MasterManagerObject").AddComponent<MasterManagerObjectScript>();
		GameObject cam = new GameObject("Camera");
		cam.AddComponent<Camera>();
		return cam.AddComponent<CameraBase>();
	}

	/// <summary>
	/// A player in slot 0 of a player manager, which makes it the camera controller, with its box
	/// (1 x 2 units). Its object is inactive: the camera reads only its position and box, and a
	/// player that runs needs a level.
	/// </summary>
	public static PlayerBase Player(Vector3 position)
	{
		MM.Get._gameManager = new GameManager();
		PlayerManager players = new PlayerManager();
		MM.Get._playerManager = players;
		players.Initialize("Test");
		GameObject go = new GameObject("Player");
		go.active = false;
		go.transform.position = position;
		PlayerBase player = go.AddComponent<PlayerBase>();
		player._aabb = new BVAABB();
		player._aabb._position = position;
		player._aabb._extents = new Vector3(0.5f, 1f, 0.5f);
		players.GetPlayers().Add(player);
		players.GetPlayerSettings(0)._active = true;
		players.GetPlayerSettings(0)._instance = player;
		return player;
	}
}
