using UnityEngine;

/// <summary>
/// The root object of a level scene, named after the level. It tells LevelManager that its level
/// has loaded, runs the level's activation pass each frame, and names the game area the level
/// belongs to.
/// </summary>
public class LevelRoot : MonoBehaviour
{
	/// <summary>
	/// The game's areas; the value is saved with a game and is the key of the area's name in the
	/// Levels table ("name_<n>", "name_short_<n>").
	/// </summary>
	public enum Area
	{
		None,
		Landing,
		Reception,
		Cave,
		Attic,
		Halls,
		SittingRoom,
		Dormatory,
		Library,
		Dawn,
		RoofTop,
		Sunset,
		Midnight,
		Factory,
		Workshop,
		Maze,
		Kitchens,
		Catacombs,
		Backstage,
		Stages,
		CastleExit,
		Mountains,
		BreakingTheAtmosphere,
		YellowGrounds,
		PlaygroundStronghold,
		InsideTheMoon
	}

	public Area _area = Area.None;

	void Awake()
	{
		MM.Get._levelManager.OnLevelLoadInternal(this);
	}

	void Update()
	{
		ActivationControl.UpdateControls();
	}

	/// <summary>
	/// The level's name, kept in the checkpoint to load the level again.
	/// </summary>
	public string GetName()
	{
		return name;
	}
}
