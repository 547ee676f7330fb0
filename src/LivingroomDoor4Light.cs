/*
 * Keeps the door shut while lighting each of four lamps once its game-state flag is set, and opens
 * it when the SittingRoomLimbs flag is set or OpenDoor is called.
 */
using UnityEngine;

public class LivingroomDoor4Light : LivingroomDoor
{
	public SwitchLamp _UL;

	public SwitchLamp _UR;

	public SwitchLamp _DL;

	public SwitchLamp _DR;

	public string _flagUL;

	public string _flagUR;

	public string _flagDL;

	public string _flagDR;

	protected override void Start()
	{
		base.Start();
	}

	public void OpenDoor()
	{
		_isOpen = true;
	}

	protected override void Logic(float t, float dt)
	{
		if (!_isOpen)
		{
			bool ulFlagSet = MM.Get._gameState.GetFlag(_flagUL);
			bool urFlagSet = MM.Get._gameState.GetFlag(_flagUR);
			bool dlFlagSet = MM.Get._gameState.GetFlag(_flagDL);
			bool drFlagSet = MM.Get._gameState.GetFlag(_flagDR);
			// Each lamp is toggled only while unlit, so a set flag lights it once instead of
			// switching it back off next frame.
			if (!_UL.IsActive() && ulFlagSet)
			{
				_UL.Toggle();
			}
			if (!_UR.IsActive() && urFlagSet)
			{
				_UR.Toggle();
			}
			if (!_DL.IsActive() && dlFlagSet)
			{
				_DL.Toggle();
			}
			if (!_DR.IsActive() && drFlagSet)
			{
				_DR.Toggle();
			}
			if (MM.Get._gameState.GetFlag("SittingRoomLimbs"))
			{
				_isOpen = true;
			}
		}
	}
}
