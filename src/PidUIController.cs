/*
 * UI texture rectangle that shows a controller icon chosen by player number: texture index is
 * player + 1, so -1 shows the base icon and 0 to 6 the numbered ones. Every change of player,
 * position, rotation or scale reloads that texture.
 */
using UnityEngine;
using System;

#region custom PidUI element type - controller rects

public class PidUIController : PidUITextureRect
{
	private PidUICharacter _character;
	private static String[] ControllerTexture = {
		"Textures/HUD/menu_controller_icon", "Textures/HUD/menu_controller_icon_1",
		"Textures/HUD/menu_controller_icon_2", "Textures/HUD/menu_controller_icon_3",
		"Textures/HUD/menu_controller_icon_4", "Textures/HUD/menu_controller_icon_5",
		"Textures/HUD/menu_controller_icon_6", "Textures/HUD/menu_controller_icon_7" };
	private int _player;

	/// <summary>
	/// Player -1 through 6 are valid, since any other value indexes outside the eight-entry texture
	/// table; all eight textures are loaded once up front.
	/// </summary>
	public PidUIController(Vector2 size, Color c, int i ) : 
		base((Texture2D)Resources.Load(ControllerTexture[i + 1], typeof(Texture2D)), 
		     c, new Rect(0.0f, 0.0f, size.x, size.y))
	{
		// Load all textures
		for (int x = 0; x < ControllerTexture.Length; x++)
			Resources.Load(ControllerTexture[x], typeof(Texture2D));

		_player = i;
		UpdateGraphics();
	}

	public override Vector2 Position
	{
		get
		{
			return base.Position;
		}
		set
		{
			base.Position = value;
			UpdateGraphics();
		}
	}

	public override float Rotation
	{
		get
		{
			return base.Rotation;
		}
		set
		{
			base.Rotation = value;
			UpdateGraphics();
		}
	}

	public override Vector2 Scale
	{
		get
		{
			return base.Scale;
		}
		set
		{
			base.Scale = value;
			UpdateGraphics();
		}
	}

	public override PidUIElement Clone()
	{
		// MemberwiseClone makes a shallow copy, so the clone shares texture and character
		// references with the original.
		PidUIController rect = (PidUIController)this.MemberwiseClone() ;
		return rect;
	}
		
	public int Player
	{
		get
		{
			return _player;
		}
		set
		{
			_player = value;
			UpdateGraphics();
		}
	}
	
	private void UpdateGraphics()
	{
		this.Texture = (Texture2D)Resources.Load(ControllerTexture[_player + 1], typeof(Texture2D));
	}
	
	public override void Render()
	{
		base.Render();
	}
}

#endregion
