using UnityEngine;
using System.Collections;

/// <summary>
/// Triggers the second half of the bridge lowering scene
/// </summary>
public class CutsceneWorkshopBridge : PidBehaviour, IInstanceReferencee
{
	/// <summary>
	/// The first turn off lit animation will be set off here
	/// </summary>
	public GameObject _turnOff;
	/// <summary>
	/// Effects to play in the second half of the scene
	/// </summary>
	public GameObject _effects;
	/// <summary>
	/// The bridge
	/// </summary>
	public GameObject _bridge;
	/// <summary>
	/// Sound to play after the last shake
	/// </summary>
	public SceneAudio _brokenSound;
	/// <summary>
	/// Shake before the wheel brakes
	/// </summary>
	public CameraModifier _constantShake;
	/// <summary>
	/// Shake after the wheel break to finish the scene
	/// </summary>
	public CameraModifier _finalShake;
	/// <summary>
	/// Lock the player from moving
	/// </summary>
	public bool _lockPlayer;

	public override void Start()
	{
		// If the bridge was already lowered, the bridge animation is jumped to time 100 and its
		// lit objects and sound are turned off.
		if (MM.Get._gameState.GetFlag("WorkshopBridgeLowered"))
		{
			_bridge.animation["Take 001"].time = 100;
			_turnOff.SetActiveRecursively(false);
			_brokenSound.TurnOffSound();
		}

		// turn off the final effects
		_effects.SetActiveRecursively(false);
	}

	/// <summary>
	/// Trigger entire scene
	/// </summary>
	public void Activate()
	{
		_constantShake.Trigger();
		// The flag is set when the scene starts, so leaving mid-scene still loads the lowered
		// bridge later.
		MM.Get._gameState.SetFlag("WorkshopBridgeLowered", true);
		StartCoroutine(WaitForEnd());
	}

	public override void Update()
	{
		// Input is disabled again every frame for as long as the lock lasts.
		if (_lockPlayer)
		{
			foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
				pb.GetInput().SetAllInputDisabled(true);
		}
	}

	/// <summary>
	/// Shake and finish animation
	/// </summary>
	/// <returns></returns>
	private IEnumerator WaitForEnd()
	{
		_lockPlayer = true;
		// The lock lasts exactly as long as the constant shake.
		yield return new WaitForSeconds(_constantShake._cameraMutatorTimed._duration);

		_lockPlayer = false;
		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
			pb.GetInput().SetAllInputDisabled(false);

		_finalShake.Trigger();
		_effects.SetActiveRecursively(true);
		_turnOff.SetActiveRecursively(false);
		_brokenSound.TurnOffSound();
	}

	#region IInstanceReferencee members

	public void ResolveReferences()
	{
		_bridge = ActivationControl.ResolveReference(_bridge);
		_brokenSound = ActivationControl.ResolveReference(_brokenSound);
	}

	#endregion
}
