/*
 * Keeps two player slots, slot 0 spawned with the boy spawn control and slot 1 with the girl one,
 * and turns the current play mode into spawned, reset or destroyed player objects. SetPlayMode and
 * ReviveAllPlayers push each slot through UpdatePlayerActiveState, which spawns, resets or
 * destroys its instance and keeps _activePlayers in step; OnPlayerDied takes players back out.
 * Each frame InternalUpdate animates a queue of item text boxes, teleports a partner who stays off
 * camera too long and ends the game once no slot holds a living instance. Queries such as
 * GetClosestPlayer read _activePlayers only.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerManager : TempManager
{
	/// <summary>
	/// Per-slot state: _died and _active together pick the action UpdatePlayerActiveState takes,
	/// _user is the input user index or -1 while none is assigned, and _outOfCameraTime counts
	/// seconds spent off camera.
	/// </summary>
	public class PlayerSettings
	{
		public bool			_died;
		public bool			_active;
		public PlayerBase	_instance						= null;
		public float		_outOfCameraTime				= 0.0f;
		public bool			_doTeleport						= true;
		public int			_user							= -1;
	}
	
	/// <summary>
	/// Seconds each item box stays at the head of the queue: one second sliding in, one sliding
	/// out, the rest fully shown.
	/// </summary>
	public		const float			TEXT_BOX_TIME			= 10.0f;
	/// <summary>
	/// Seconds a player the camera does not follow may stay off screen before a teleport to the
	/// partner is tried; at twice this value the teleport happens whatever the partner's footing.
	/// </summary>
	public		static float		TeleportPlayerTime		= 3.0f;
	
	private		PlayerSettings[]	_playerSettings			= new PlayerSettings[2];
	/// <summary>
	/// Slot index of the player the camera follows; the value lives in the game manager, so writes
	/// here change it there.
	/// </summary>
	public		int					_cameraController {
										get { return MM.Get._gameManager.CurrentCameraController; }
										set { MM.Get._gameManager.CurrentCameraController = value; }
									}
	private		List<PlayerBase>					_activePlayers	= new List<PlayerBase>();
	/// <summary>
	/// Boxes waiting to be shown; only index 0 is animated and handed to the dialog manager each
	/// frame.
	/// </summary>
	private		List<DialogManager.DialogBox>		_itemBoxes;
	/// <summary>
	/// Countdown for the head box. It starts at 0, so the first AddBox arms it; after that
	/// InternalUpdate rearms it whenever it drops a box.
	/// </summary>
	private		float								_itemTimer;
	/// <summary>
	/// Audio categories silenced once no living player remains.
	/// </summary>
	AudioType.Category[] _categories = new AudioType.Category[]
	{
		AudioType.Category.AmbientEffect,
		AudioType.Category.Effect,
		AudioType.Category.Enemy,
		AudioType.Category.ItemsKurt,
		AudioType.Category.DynamicObjects,
	};
	
	
	public override void Initialize(string levelName)
	{
		_playerSettings[0] = new PlayerSettings();
		_playerSettings[1] = new PlayerSettings();
		
		_itemBoxes = new List<DialogManager.DialogBox>();
		
		// Registers OnGUI with priority 100; OnDestroy frees the same hook.
		MM.Get.RegisterGUIHook(100, OnGUI);
	}
	
	public void AddItemBox(BackpackItem.Type type)
	{
		AddBox(Backpack.GetTutorial(type));
	}
	
	public void AddCapBox(BackpackItem.Type type)
	{
		AddBox(Backpack.GetCapText(type));
	}
	
	public void AddStarsBox()
	{
		// The flag lives in game state, so the star tutorial box is queued at most once while the
		// flag stays set.
		if (MM.Get._gameState.GetFlag("secret_star_collected"))
			return;
		
		MM.Get._gameState.SetFlag("secret_star_collected", true);
		AddBox(Localize.Get("tutorial_02", Localize.Type.Tutorial));
	}
	
	public int GetItemBoxesCount()
	{
		return _itemBoxes.Count;
	}
	
	private void AddBox(string text)
	{
		// Empty text queues nothing and leaves the timer untouched.
		if (text == string.Empty)
		{
			return;
		}
		
		DialogManager.DialogBox box = DialogManager.GetTextBox(text, "dialog style", 60, TutorialController.PADDING, false);
		// Centres the box on x = 640: a 300-wide box gets x = 490.
		box._rect.x = 640.0f - box._rect.width * 0.5f;
		box._overflow = true;
		
		if (_itemTimer == 0.0f)
		{
			_itemTimer = TEXT_BOX_TIME;
		}
		
		_itemBoxes.Add(box);
	}
	
	public void ClearBoxes()
	{
		// Removes everything after index 0: since i returns to 1 after each removal, it keeps
		// deleting at index 1 until one box remains, so the box on screen runs out its timer.
		for (int i = 1; i < _itemBoxes.Count; ++i)
		{
			_itemBoxes.RemoveAt(i);
			--i;
		}
	}
	
	public void SetPlayMode(GameManager.PlayMode pm)
	{
		PlayerSettings person1 = _playerSettings[0];
		PlayerSettings person2 = _playerSettings[1];
		
		// Each branch sets _active first because UpdatePlayerActiveState reads it to choose
		// between spawning and destroying.
		if (pm == GameManager.PlayMode.BOY_AND_GIRL)
		{
			person1._active = true;
			person2._active = true;

			// With fold and force false an existing active instance stays where it is; only
			// missing instances spawn and inactive ones are destroyed.
			UpdatePlayerActiveState(person1, false, false);
			UpdatePlayerActiveState(person2, false, false);
		}
		else if (pm == GameManager.PlayMode.BOY)
		{
			person1._active = true;
			person2._active = false;

			UpdatePlayerActiveState(person1, false, false);
			UpdatePlayerActiveState(person2, false, false);
		}
		else if (pm == GameManager.PlayMode.GIRL)
		{
			person1._active = false;
			person2._active = true;

			// Mirrors BOY: activates slot 1 and deactivates slot 0.
			UpdatePlayerActiveState(person2, false, false);
			UpdatePlayerActiveState(person1, false, false);
		}
		else
		{
			Debug.Log("Unknown play mode");
		}
	}
	
	public void SetUsers()
	{
		// Users are numbered in slot order over slots holding an instance: if only slot 1 has one,
		// it gets user 0. Slots without an instance keep their previous value.
		int user = 0;
		
		PlayerSettings[] settings = _playerSettings;
		foreach(PlayerSettings player in settings)
		{
			if (player._instance != null)
			{
				player._user = user;
				++user;
			}
		}
	}
	
	public void SetInvincible(bool i)
	{
		List<PlayerBase> players = GetPlayers();
		foreach(PlayerBase player in players)
		{
			// Only players currently in _activePlayers are changed; players spawned later keep
			// their own damage setting.
			player.SetCanTakeDamage(!i);
		}
	}
	
	public void ReviveAllPlayers()
	{
		// Re-applies the current play mode first so slots are spawned or destroyed to match it
		// before dead ones are revived.
		SetPlayMode(MM.Get._gameManager.CurrentPlayMode);
		
		PlayerSettings[] settings = _playerSettings;
		foreach(PlayerSettings player in settings)
		{
			RevivePlayer(player);
		}
		
		// Users are renumbered afterwards because reviving can spawn new instances.
		SetUsers();
	}
	
	private void RevivePlayer(PlayerSettings t)
	{
		t._outOfCameraTime = 0.0f;

		// Only dead slots change: an active one is forced through UpdatePlayerActiveState with
		// fold true, which respawns a missing instance or resets, shows and moves an existing one;
		// an inactive one just loses its dead mark.
		if(t._died)
		{
			if(t._active)
			{
				t._died = false;
				t._active = true;

				UpdatePlayerActiveState(t, true, true);
			}
			else
			{
				t._died = false;
			}
		}
	}
	
	/// <summary>
	/// Three cases: an instance in an inactive slot is destroyed; a missing instance for an active,
	/// living slot is spawned and moved to the spawn location; with force, an existing active
	/// instance is reset, shown and moved there. Any other combination does nothing.
	/// </summary>
	private void UpdatePlayerActiveState(PlayerSettings t, bool fold, bool force)
	{
		// If the player is setup in a non-active state, it has to be destroyed
		if (t._instance && !t._active)
		{
			_activePlayers.Remove(t._instance);
			
			t._instance.SetVisible(false);
			t._instance.SetActive(false);
			
			// After DestroyImmediate, Unity's equality check reports t._instance as null, so a
			// later activation of this slot takes the spawn branch.
			Object.DestroyImmediate(t._instance.gameObject);
		}
		else if (t._instance == null && !t._died && t._active)
		{
			GameObject[] instances = null;
			if (t == _playerSettings[0])
			{
				// The slot decides the spawn control; the first spawned object must carry a
				// PlayerBase component.
				instances = MM.Get._spawnManager.SpawnImmediate(ActivationControl.SpawnControl.BoyEnabled);
			}
			else if (t == _playerSettings[1])
			{
				instances = MM.Get._spawnManager.SpawnImmediate(ActivationControl.SpawnControl.GirlEnabled);
			}
			
			t._instance = instances[0].GetComponent<PlayerBase>();
			t._instance.ResolveReferences();
			
			t._died = false;
			t._active = true;
			
			TeleportToSpawnLocation(t, fold);
			
			_activePlayers.Add(t._instance);
		}
		else if (t._instance != null && !t._died && t._active && force)
		{
			t._died = false;
			t._active = true;

			t._instance.Reset();
			t._instance.SetActive(true);
			t._instance.SetVisible(true);

			TeleportToSpawnLocation(t, fold);
			
			// Guarded so a forced reset of a player still listed does not add it twice.
			if (_activePlayers.Contains(t._instance) == false)
			{
				_activePlayers.Add(t._instance);
			}
		}
	}
	
	/// <summary>
	/// Eases out: value 0.5 gives sin(pi/4), about 0.707 of the way from start to end, and value 1
	/// gives end.
	/// </summary>
	public float Sinerp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}
	
	public override void InternalUpdate(float time, float deltaTime)
	{
		// Box animation pauses while the dialog manager shows a tutorial, so the timer does not
		// run down behind it.
		if(_itemBoxes.Count > 0 && !MM.Get._dialogManager.DisplayingTutorial)
		{
			_itemTimer -= deltaTime;
			
			if (_itemTimer > 0.0f)
			{
				float interval = 0.0f;

				// Slide in
				if (_itemTimer > TEXT_BOX_TIME - 1.0f)
				{
					interval = TEXT_BOX_TIME - _itemTimer;
				}
				// Slide out
				else if (_itemTimer <= 1.0f)
				{
					interval = _itemTimer;
				}
				else
				{
					interval = 1.0f;
				}
				
				// y moves from 752 at interval 0 to 43 pixels above 720 less the box height at
				// interval 1; a 100-high box rests at y = 577.
				_itemBoxes[ 0 ]._rect.y = Mathf.Lerp(752.0f, 720.0f - _itemBoxes[ 0 ]._rect.height - 43.0f, Sinerp(0.0f, 1.0f, interval));
				
				// Re-submitted every frame while its timer runs.
				MM.Get._dialogManager.AddBox(_itemBoxes[ 0 ]);
			}
			else if (_itemBoxes.Count > 0)
			{
				// Once the timer passes 0 the head box is dropped and the next one gets a full
				// TEXT_BOX_TIME.
				_itemBoxes.RemoveAt(0);
				_itemTimer = TEXT_BOX_TIME;
			}
		}
		
		int numAlivePlayers = 0;
		for(int i = 0; i < _playerSettings.Length; i++)
		{
			// Counts slots whose instance exists and is not marked dead; this count, not
			// _activePlayers, triggers game over.
			if(_playerSettings[i]._instance != null && !_playerSettings[i]._died)
			{
				numAlivePlayers++;
			}
			
			// Only a living, active slot the camera does not follow, with a current camera that
			// cannot see it, accrues off-camera time; every other case resets its timer.
			if (_playerSettings[i]._died == false &&
				_playerSettings[i]._active == true &&
				_cameraController != i && 
				_playerSettings[i]._instance != null &&
				MM.Get._cameraManager.GetCurrentCamera() != null && 
				MM.Get._cameraManager.GetCurrentCamera().CheckPointVisible(_playerSettings[i]._instance.transform.position) == false)
			{
				// With teleport turned off through SetTeleport the timer stops growing but keeps
				// its value.
				if (_playerSettings[i]._doTeleport)
				{
					_playerSettings[i]._outOfCameraTime += deltaTime;
				}
				
				if (_playerSettings[i]._outOfCameraTime > TeleportPlayerTime &&
					_playerSettings[i]._instance != null)
				{
					// A player in the Control state is not teleported, however long it stays off
					// camera.
					if (_playerSettings[i]._instance._currentState != PlayerStateID.Control)
					{
						// The partner is the other index. With TeleportPlayerTime = 3 the teleport
						// happens after 3 s if the partner is on ground or in a beam, otherwise
						// after 6 s.
						if (_playerSettings[i == 0 ? 1 : 0]._instance.IsOnGround() ||
							_playerSettings[i == 0 ? 1 : 0]._instance.IsInBeam() ||
							_playerSettings[i]._outOfCameraTime > TeleportPlayerTime * 2.0f)
						{
							_playerSettings[i]._outOfCameraTime = 0.0f;
							TeleportToOtherPlayer(_playerSettings[i]);
						}
					}
				}
			}
			else
			{
				_playerSettings[i]._outOfCameraTime = 0.0f;
			}
		}
		
		// With no living instance, GameOver is called unless PidTimer is paused, and inside a
		// level the listed audio categories go silent; this repeats every frame while the count
		// stays 0.
		if (numAlivePlayers == 0)
		{
			if (!PidTimer._isPaused)
			{
				MM.Get._gameManager.GameOver();
			}
			if(MM.Get.InLevel())
			{
				MM.Get._audioManager.SetCategoryVolumes(_categories, 0.0f);
			}
		}
	}
	
	public void OnGUI()
	{
		// The active HUD renders first; the loop then renders each player HUD that is not that
		// one, so no HUD draws twice.
		if(HUD.GetActiveHUD() != null)
		{
			HUD.GetActiveHUD().Render();
		}
		
		PlayerSettings[] settings = _playerSettings;
		foreach(PlayerSettings player in settings)
		{
			if(player._instance && HUD.GetActiveHUD() != player._instance._hud)
			{
				player._instance._hud.Render();
			}
		}
	}
	
	public PlayerSettings GetPlayerSettings(int playerIndex)
	{
		// playerIndex must be 0 or 1, the two slots of the array.
		return _playerSettings[playerIndex];
	}
	
	public int GetPlayerUser(int playerIndex)
	{
		return _playerSettings[playerIndex]._user;
	}
	
	public Controller GetPlayerInput(int playerIndex)
	{
		int user = GetPlayerUser(playerIndex);
		// -1 means no user is assigned, so there is no controller.
		if(user == -1) return null;
		return MM.Get._userManager.GetUserController(user);
	}
	
	public void SetTeleport( PlayerBase pb, bool teleport )
	{
		foreach(PlayerSettings player in _playerSettings)
		{
			if(player._instance == pb)
				player._doTeleport = teleport;
		}

	}
	
	public void TeleportToSpawnLocation(PlayerSettings t, bool fold)
	{
		if (t._instance == null)
			return;
		
		// A valid checkpoint wins: player number 0 takes _position, others _position2, and a
		// 0.5-unit downward linecast against Collidable snaps the point onto a floor just below
		// it.
		if (MM.Get._gameState._checkPoint._isValid)
		{
			Vector3 spawnPosition = t._instance._playerNum == 0 ? MM.Get._gameState._checkPoint._position : MM.Get._gameState._checkPoint._position2;
			
			// Adjust for height
			RaycastHit hit;
			if (Physics.Linecast(spawnPosition, spawnPosition - Vector3.up * 0.5f, out hit, Masks.Get("Collidable")))
			{
				spawnPosition = hit.point;
			}
			
			t._instance.Teleport(spawnPosition, MM.Get._gameState._checkPoint._direction, true);
			t._instance.ReviveReset(fold);
		}
		else if (TeleportToOtherPlayer(t))
		{
			t._instance.ReviveReset(fold);
			return;
		}
		
		// Reached after a checkpoint spawn and when no partner was found.
		t._instance.MoveToGround();
	}
	
	public void TeleportPlayerToOther(int num)
	{
		TeleportToOtherPlayer(_playerSettings[num]);
	}
	
	private bool TeleportToOtherPlayer(PlayerSettings t)
	{
		foreach(PlayerSettings playerSetting in _playerSettings)
		{
			// Picks the first slot other than t that is active, alive and spawned; with two slots
			// that is the partner.
			if (playerSetting != t && playerSetting._active && !playerSetting._died && playerSetting._instance != null)
			{
				// A carried object is dropped first: told of the death, killed if it is a
				// MovableObject, and released.
				if (t._instance._carriedObject)
				{
					t._instance._carriedObject.OnPlayerDied();
					
					MovableObject mo = t._instance._carriedObject.GetComponent<MovableObject>();
					if (mo)
					{
						mo.Kill();
					}
					
					t._instance._carriedObject = null;
				}
				
				t._instance.CopyCollision(playerSetting._instance);
				// Takes the partner's x and y, forces z to 0, and faces the partner's direction.
				t._instance.Teleport(new Vector3(playerSetting._instance._position.x, playerSetting._instance._position.y, 0.0f), playerSetting._instance._dir);
				t._instance._fold.ForceFoldOut ();
				return true;
			}
		}
		
		// false when no partner qualifies; TeleportToSpawnLocation then falls back to
		// MoveToGround.
		return false;
	}
	
	public void OnPlayerDied(PlayerBase player)
	{
		foreach (PlayerSettings setting in _playerSettings)
		{
			if (setting._instance == player)
			{
				setting._died = true;
				if (_activePlayers.Contains(player))
				{
					_activePlayers.Remove(player);
				}
				
				// Compares the player number with the camera slot index; GetCameraController then
				// moves the camera to the first remaining active, living slot.
				if (player._playerNum == _cameraController)
				{
					GetCameraController();
				}
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Looks up by player number among listed players only, so a dead or inactive player gives
	/// null.
	/// </summary>
	public PlayerBase GetPlayer(int index)
	{
		foreach (PlayerBase ap in _activePlayers)
		{
			if (ap._playerNum == index)
			{
				return ap;
			}
		}
		
		return null;
	}
	
	public PlayerBase GetCameraController()
	{
		// Keeps the current camera slot while it is active and alive; otherwise the first slot
		// that is becomes the camera slot. Returns null when none qualifies, leaving the index
		// unchanged.
		if (_playerSettings[_cameraController]._active && !_playerSettings[_cameraController]._died)
		{
			return _playerSettings[_cameraController]._instance;
		}
		else
		{
			for (int i = 0; i < _playerSettings.Length; i++)
			{
				if (_playerSettings[i]._active && !_playerSettings[i]._died)
				{
					_cameraController = i;
					return _playerSettings[_cameraController]._instance;
				}
			}
		}
		
		return null;
	}
	
	public override void OnDestroy()
	{
		MM.Get.FreeGUIHook(OnGUI);
	}
	
	public List<PlayerBase> GetPlayers()
	{
		// Returns the list itself, so callers see later additions and removals.
		return _activePlayers;
	}
	
	public bool IsAlive()
	{
		if (_activePlayers.Count > 0)
		{
			return true;
		}
		
		return false;
	}
	
	public bool IsAlive(int index)
	{
		foreach (PlayerBase ap in _activePlayers)
		{
			if (ap._playerNum == index)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool AllAlive()
	{
		// Outside coop one listed player is enough; in coop both must be listed, so one player in
		// coop gives false.
		if (!MM.Get._gameManager.IsCoop() && _activePlayers.Count > 0)
		{
			return true;
		}
		else
		{
			if (_activePlayers.Count > 1)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public PlayerBase GetClosestPlayer(Vector3 position)
	{
		// float.MaxValue squared overflows to infinity, so no distance is excluded.
		return GetClosestPlayer(position, float.MaxValue);
	}
	
	public PlayerBase GetClosestPlayer(Vector3 position, float distanceThreshold)
	{
		float dist = float.MaxValue;
		
		PlayerBase closest = null;
		
		foreach (PlayerBase ap in _activePlayers)
		{
			// Squared distances from the bounding box centre avoid square roots; the threshold is
			// squared to match.
			float distModiff = (ap._aabb._position - position).sqrMagnitude;
			
			if (distModiff < dist && distModiff < distanceThreshold * distanceThreshold)
			{
				dist = distModiff;
				closest = ap;
			}
		}
		
		return closest;
	}
	
	public PlayerBase GetRandomPlayer()
	{
		if (_activePlayers.Count > 0)
		{
			// Unity's integer Random.Range excludes the upper bound, so the index is always within
			// the list.
			return _activePlayers[Random.Range(0, _activePlayers.Count)];
		}
		
		return null;
	}
	
	public bool IsPlayerAlive(PlayerBase pb)
	{
		if (_activePlayers.Contains(pb))
		{
			return true;
		}
		return false;
	}
}
