/*
 * Holds one run's progress: two backpacks indexed by player number, a checkpoint, and a table of
 * integer flags keyed by string. Initialize rebuilds all of it, then either reads a saved blob or
 * picks a starting level. SaveState writes the same blob, so the two must keep the same field
 * order. The item and souvenir methods change a backpack and then raise BackpackUpdated. Acquiring
 * or dropping an item also sets a shared "acquired" flag. SetCheckPoint records where to respawn
 * and hands saving off to the savegame manager.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class GameState : StatefulManager
{
	public Backpack[] _backPacks;
	public Checkpoint _checkPoint;

	private Dictionary<string, int> _flags;

	public bool _debugHackStartingItems;
	
	public event BackpackUpdatedEventHandler BackpackUpdated;

	#region Flags


	public void SetCheckPoint(Vector3 position, float direction)
	{
		// The single-position overload reuses position as position2, and Unity's implicit
		// Vector3-to-Vector2 conversion drops its z.
		SetCheckPoint(position, position, direction);
	}

	public void SetCheckPoint(Vector3 position, Vector2 position2, float direction)
	{
		_checkPoint._isValid = true;
		_checkPoint._position = position;
		_checkPoint._position2 = position2;
		_checkPoint._direction = direction;
		_checkPoint._level = MM.Get._levelManager.GetLevelRoot().GetName();

		// During a level load the checkpoint becomes the default state and the temporary slot is
		// cleared; trial users skip the disk write. Outside a load only the temporary slot is
		// written.
		if (MM.Get._gameManager.IsLoadingALevel)
		{
			MM.Get._savegameManager.ClearGameState(SavegameManager.StateId.TEMPORARY);
			MM.Get._savegameManager.SaveGameState(SavegameManager.StateId.DEFAULT);
			if (!MM.Get._userManager.IsTrial())
			{
				MM.Get._gameManager.InitiateSaveGameToDisk();
			}
		}
		else
		{
			MM.Get._savegameManager.SaveGameState(SavegameManager.StateId.TEMPORARY);
		}

		if (MM.Get._playerManager != null)
		{
			if (!MM.Get._playerManager.AllAlive())
			{
				MM.Get._playerManager.ReviveAllPlayers();
			}
			else
			{
				if (MM.Get._gameManager.IsCoop())
				{
					// Picks the player the camera controller is not following: a camera on player
					// 0 selects settings of player 1, anything else selects player 0.
					PlayerManager.PlayerSettings level1Player = MM.Get._playerManager.GetCameraController()._playerNum == 0 ? MM.Get._playerManager.GetPlayerSettings(1) : MM.Get._playerManager.GetPlayerSettings(0);
					// That player is teleported only if they have been off camera for some time
					// and are not in the Control state.
					if (level1Player._outOfCameraTime > 0.0f && level1Player._instance._currentState != PlayerStateID.Control)
					{
						MM.Get._playerManager.TeleportToSpawnLocation(level1Player, false);
					}
				}
			}
		}
	}

	#endregion

	#region Implementation
	
	public override void Initialize(StateMetaData metaData, byte[] data)
	{
		_flags = new Dictionary<string, int>();
		_backPacks = new Backpack[2];
		_backPacks[0] = new Backpack();
		_backPacks[1] = new Backpack();
		_backPacks[0].Initialize();
		_backPacks[1].Initialize();
		_checkPoint = new Checkpoint();
		
		// Flags are stored as 1 or 0, so a single BOY or GIRL run sets sp=1 and coop=0.
		SetFlag("sp", (metaData._playMode == GameManager.PlayMode.BOY || metaData._playMode == GameManager.PlayMode.GIRL));
		SetFlag("coop", metaData._playMode == GameManager.PlayMode.BOY_AND_GIRL);

		if (data != null && data.Length > 0)
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				BinaryReader reader = new BinaryReader(stream);
				int subDataSize = 0;
				// Each block is an Int32 byte length followed by that many bytes, in the order
				// backpack 0, backpack 1, checkpoint; then a flag count and key/value pairs.
				subDataSize = reader.ReadInt32();
				_backPacks[0].Load(reader.ReadBytes(subDataSize));
				subDataSize = reader.ReadInt32();
				_backPacks[1].Load(reader.ReadBytes(subDataSize));
				subDataSize = reader.ReadInt32();
				_checkPoint.Load(reader.ReadBytes(subDataSize));

				// The loaded table replaces the one seeded above, so sp and coop come from the
				// save, not from metaData.
				_flags = new Dictionary<string, int>();
				int flagSize = reader.ReadInt32();
				for (int i = 0; i < flagSize; i++)
				{
					string key = reader.ReadString();
					int value = reader.ReadInt32();
					// Dictionary.Add throws on a repeated key, so a blob with a duplicate flag
					// name aborts the load.
					_flags.Add(key, value);
				}
			}
		}
		else
		{
		    // With no saved data a trial forces the demo level, then a non-empty metaData level
		    // wins, then the landing level if the editor is not overriding and no level is set,
		    // else the editor's start level. The checkpoint stays invalid, so no position is used
		    // yet.
		    if (!metaData._debugStart)
		    {
                if (MM.Get._userManager.IsTrial())
                {
                    _checkPoint._level = "01_Demo_Cave_01";
                }
                else if(metaData._level != string.Empty)
                {
                    _checkPoint._level = metaData._level;
                }
                else if(!EditorInterface.Get._overrideStartGame && 
                    _checkPoint._level == string.Empty)
                {
                        _checkPoint._level = "Level_0_0_Landing";
                }
                else
                {
                    _checkPoint._level = EditorInterface.Get._startGameLevelName;
                }

                _checkPoint._isValid = false;
		    }
		    else
		    {
                _checkPoint._level = MM.Get._levelManager.CurrentLevel;
                _checkPoint._isValid = false;		        
		    }
		}
	}

	public Dictionary<string, int> GetAllFlags()
	{
		return _flags;
	}

	public bool GetFlag(string uniqueIdentifer)
	{
		// What happens when we check for a flag that doesn't exist?
		// we return false if the flag hasn't been set.
		if (_flags.ContainsKey(uniqueIdentifer))
		{
			// Any non-zero value reads as true, so a flag stored as 2 by the int overload also
			// counts as set.
			return (_flags[uniqueIdentifer]!=0);
		}
		else
		{
			return false;
		}
		
	}

	public int GetFlagAsInt(string uniqueIdentifer)
	{
		// What happens when we check for a flag that doesn't exist?
		// we return 0 if the flag hasn't been set.
		if (_flags.ContainsKey(uniqueIdentifer))
		{
			return _flags[uniqueIdentifer];
		}
		else
		{
			return 0;
		}

	}

	public void SetFlag(string uniqueIdentifer, bool b)
	{
		SetFlag(uniqueIdentifer, b?1:0);
	}

	public void SetFlag(string uniqueIdentifer,int n)
	{
		// The indexer inserts or overwrites, so setting an existing flag never throws.
		_flags[uniqueIdentifer] = n;	
	}

	public bool GetFlagExists(string uniqueIdentifer)
	{
		// What happens when we check for a flag that doesn't exist?
		// we return false if the flag hasn't been set.
		return _flags.ContainsKey(uniqueIdentifer);
	}
	
	
	
	public override byte[] SaveState()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(stream);
			byte[] subData = null;
			// The length prefix lets Initialize read each block without knowing the inner format
			// of Backpack or Checkpoint.
			subData = _backPacks[0].Save();
			writer.Write(subData.Length);
			writer.Write(subData);
			subData = _backPacks[1].Save();
			writer.Write(subData.Length);
			writer.Write(subData);
			subData = _checkPoint.Save();
			writer.Write(subData.Length);
			writer.Write(subData);

			writer.Write(_flags.Count);
			foreach (KeyValuePair<string, int> kvp in _flags)
			{
				// BinaryWriter.Write(string) writes a length-prefixed string that
				// BinaryReader.ReadString in Initialize reads back.
				writer.Write(kvp.Key);
				writer.Write(kvp.Value);
			}

			return stream.ToArray();
		}
	}

	public override void OnDestroy()
	{
		// clean up autosave indicator if it exists
		GameObject autosaveIndicator = GameObject.Find("Autosave Indicator");
		if (autosaveIndicator != null)
		{
			UnityEngine.Object.Destroy(autosaveIndicator);
		}
	}
	
	#endregion

	#region Update
	
	public override void InternalUpdate(float time, float deltaTime)
	{
	}
#endregion

	#region Backpack


	/// <summary>
	/// Returns how many items were actually taken in, capped at the free room. The count itself
	/// grows by that same amount. An infinite item returns 1. An
	/// unknown type returns 0 and changes nothing.
	/// </summary>
	public int AcquireItem(int playerNum, BackpackItem.Type type, int count)
	{
		int actualCount = 0;

		BackpackItem item = _backPacks[playerNum].GetByType(type);
		if (item != null)
		{
			// In the default backpack mode the item box appears only on the first pickup of a type
			// across both backpacks, and never on Challenge difficulty.
			if (EditorInterface.Get._backpackMode == 0)  // addtobackpack DEFAULT
			{
				bool	showFirstTimeItemBox = false;

				if (MM.Get._gameManager.CurrentDifficulty != GameManager.Difficulty.Challenge)
				{
					foreach (Backpack backpack in _backPacks)
					{
						// This runs before _isAquired is set below, so the very first pickup still
						// sees false in every backpack and shows the box.
						showFirstTimeItemBox = backpack.GetByType(type)._isAquired;
						if (showFirstTimeItemBox) break;
					}
				}
				else
				{
					showFirstTimeItemBox = true;
				}

				if (!showFirstTimeItemBox) 
				{
					MM.Get._playerManager.AddItemBox(type);
				}
			}

			item._isAquired = true;
			if (!item._isInfinite)
			{
				// Example: max 10, count 8, request 5 gives min(5, 2) = 2, and the count becomes
				// 10. A count already above the max gives 0.
				actualCount = Mathf.Max(0, Mathf.Min(count, item._maxCount-item._count));
				item._count += actualCount;
			}
			else
			{
				actualCount = 1;
			}

			if (type != BackpackItem.Type.None)
			{
				// The flag name has no player number, so either player's pickup sets the same
				// flag.
				SetFlag("acquired" + type.ToString(), true);
			}

			if (BackpackUpdated != null)
			{
				BackpackUpdated();
			}
		}

		return actualCount;
	}
	
	public void AddToMax(BackpackItem.Type type)
	{
		// After the cap is raised, each player also gets one unit through AcquireItem. Each of
		// those calls raises BackpackUpdated, and the method raises it once more at the end.
		for(int i=0;i<_backPacks.Length;i++)
		{
			_backPacks[i].AddToMax(type);
			//also acquire the item, if not already acquired
			AcquireItem(i, type, 1);
		}

		// add animation if it's the first time we've gotten this power up
		if(!GetFlag("cap_box_shown"))
		{
			SetFlag("cap_box_shown", true);
			MM.Get._playerManager.AddCapBox(type);
		}

		if (BackpackUpdated != null)
		{
			BackpackUpdated();
		}

	}

	public void UnaquireItem(int playerNum, BackpackItem.Type type)
	{
		BackpackItem item = _backPacks[playerNum].GetByType(type);
		if (item != null)
		{
			item._isAquired = false;
			// Infinite items keep their count; only finite ones are emptied.
			if (!item._isInfinite)
			{
				item._count = 0;
			}

			if (type != BackpackItem.Type.None)
			{
				// The flag is shared by both players, so dropping an item for one player clears it
				// even if the other still holds it.
				SetFlag("acquired" + type.ToString(), false);
			}

			if (BackpackUpdated != null)
			{
				BackpackUpdated();
			}
		}
	}

	public void UnlockSouvenirMenu()
	{
		foreach (Backpack backpack in _backPacks)
		{
			backpack.UnlockSouvenirMenu();
		}
	}

	public void AcquireSouvenir(int playerNum, BackpackSouvenir.Type type)
	{
		// Unlocks the souvenir menu in both backpacks, not only the collecting player's.
		UnlockSouvenirMenu();
		BackpackSouvenir souvenir = _backPacks[playerNum].GetSouvenirByType(type);
		souvenir._isAquired = true;
		// The trophy checks run on every souvenir pickup, so the same trophy can be requested
		// again on later pickups.
		float memories = MM.Get._gameManager.GetStatistic(GameManager.Statistic.SOUVENIRS_FOUND);

		// check for possible memory collected trophy unlocks
		if(memories >= 1.0) 
		{
			MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.THE_FIRST_MEMORY);
		}
		if(memories >= 5.0) 
		{
			MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.MEMORY_COLLECTOR);
		}


		if (BackpackUpdated != null)
		{
			BackpackUpdated();
		}
	}

	public void AcquireQuestItem(int playerNum, string name)
	{
		_backPacks[playerNum].AddQuestItem(name);
		if (BackpackUpdated != null)
		{
			BackpackUpdated();
		}
	}

	public void RemoveQuestItem(int playerNum, string name)
	{
		_backPacks[playerNum].RemoveQuestItem(name);
		if (BackpackUpdated != null)
		{
			BackpackUpdated();
		}
	}

	#endregion
}
