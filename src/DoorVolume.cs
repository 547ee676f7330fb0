/*
 * Sends players to another level when one stands inside this volume, either at once or on an
 * interact press. Each unpaused Update tests every player against the box and pushes or pops this
 * object as that player's interactable. On the first trigger it pops this object from all players
 * and calls LoadLevel. Entering a level clears the trigger latch again.
 */
using UnityEngine;

public class DoorVolume : InteractableObject
{
	public string	_loadLevelName;
	public string	_loadLevelEntryPointName	= string.Empty;
	public bool		_needsTriggering;
	
	public bool		_playerRunOut		= true;
	public bool		_turnOffMusic;
	
	bool			_triggered;
	bool			_drawRegistered;
	
	public override void Start() 
	{ 
		_triggered = false;
		// This is paired with the removal in OnDestroy, so the handler does not outlive this
		// object.
		MM.Get.OnLevelEntered += OnLevelEntered;
	}
	
	private void OnLevelEntered(string level)
	{
		_triggered = false;
	}
	
	void OnDrawGizmos()
	{
		if(EditorInterface.Get._layerGameplay)
		{
			Gizmos.DrawIcon(transform.position, "door.png");
			
			Color c = new Color(1,1,0,0.25f);
		}
	}
	
	public void LoadLevel()
	{
		// In Challenge difficulty the door leaves the game state instead of moving to the named
		// level.
		if (MM.Get._gameManager.CurrentDifficulty == GameManager.Difficulty.Challenge)
		{
			MM.Get.LeaveGameState();
			return;
		}
		
		if(_turnOffMusic)
		{
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience, 4.0f);
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music);
		}
		
		MM.Get._gameManager.TransitionStage(_loadLevelName, _loadLevelEntryPointName);
	}
	
	void DrawIcon()
	{
		float size = 50;
		
		Vector3 screenPos = PidGUI.WorldToScreenPoint(transform.position);
		Color c = new Color(1,1,0,0.25f);
		
		PidGUI.DrawRect(new Rect(screenPos.x - size, screenPos.y - size, size * 2, size * 2), c);
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		MM.Get.OnLevelEntered -= OnLevelEntered;
		
		if(_drawRegistered) MM.Get.FreeGUIHook(DrawIcon);
	}
	
	public override void Update() 
	{
		if(PidTimer._isPaused)
			return;
		
		// Keeps the debug GUI hook in step with the gameplay layer flag, registering it at most
		// once.
		if(EditorInterface.Get._layerGameplay && !_drawRegistered)
		{
			_drawRegistered = true;
			MM.Get.RegisterGUIHook(1000, DrawIcon);
		}
		else if(!EditorInterface.Get._layerGameplay && _drawRegistered)
		{
			_drawRegistered = false;
			MM.Get.FreeGUIHook(DrawIcon);
		}
		
		if(_triggered) return;
		
		bool initialize = false;
		
		foreach(PlayerBase player in MM.Get._playerManager.GetPlayers())
		{
			// Half of localScale serves as the box half-extents, and rotation is ignored. With
			// scale (4,2,2), a player offset of (-1.5,0.5,0) becomes (1.5,0.5,0), which is inside.
			Vector3 bnds = transform.localScale * 0.5f;
			
			Vector3 dif = player.transform.position - transform.position;
			dif.x = Mathf.Abs(dif.x);
			dif.y = Mathf.Abs(dif.y);
			dif.z = Mathf.Abs(dif.z);
			
			if(dif.x < bnds.x && dif.y < bnds.y && dif.z < bnds.z)
			{
				if(player.IsAlive())
				{
					player.PushInteractableObject(this);
					
					if(!_needsTriggering || player.GetInput().GetButtonDown(InputLayout.Button.INTERACT))
					{
						initialize = true;
						
						// With run-out enabled, the direction is +1 when the door lies to the
						// player's right and -1 when it lies to the left.
						if(!_playerRunOut)
							player.LeaveStage();
						else
							player.LeaveStage(Mathf.Sign(transform.position.x - player._position.x));
					}
				}
			}
			else if(player.CheckInteractableObject(this))
			{
				player.PopInteractableObject(this);
			}
		}

		if(initialize && !_triggered)
		{
			_triggered = true;
			
			foreach(PlayerBase player in MM.Get._playerManager.GetPlayers())
				player.PopInteractableObject(this);
			
			LoadLevel();
		}
	}
}
