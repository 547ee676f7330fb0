/*
 * Keeps the player's inventory: eleven equipment items, twelve souvenirs and a variable list of
 * quest items, plus two equipped-item slots, star counters and a souvenir-menu flag. Initialize
 * must run first. It builds both arrays in a fixed order, reads starting and maximum capacities
 * from the Config/Backpack JSON resource, and sets both slots to the empty value SIZE. Quest items
 * are kept in a Hashtable keyed by name, with a parallel list that gives them a stable display
 * order. Their names, descriptions and textures come from the Config/QuestItems JSON and from
 * localized text. Save and Load convert this state to and from a versioned binary record that
 * depends on the item and souvenir order set in Initialize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class Backpack
{
	/// <summary>
	/// Save writes this first. Load accepts any header up to this value and ignores the buffer when
	/// the header is higher.
	/// </summary>
	public const uint SAVE_VERSION = 1;
	/// <summary>
	/// Number of equipment items. It also serves as the "nothing equipped" value for both slots,
	/// since no valid item index reaches it.
	/// </summary>
	public const int SIZE = 11;
			
	/// <summary>
	/// Initialize fixes the slot order, and Save and Load store items by position, so reordering
	/// entries breaks reading of older saves.
	/// </summary>
	public BackpackItem[] _items;
	public BackpackSouvenir[] _souvenirs;
	
	/// <summary>
	/// Maps a quest item name to its BackpackQuestItem.
	/// </summary>
	private Hashtable _questItems;
	/// <summary>
	/// Holds the same keys as _questItems in the order they were added. The number-based getters
	/// index into this list.
	/// </summary>
	private List<string> _questItemNames;
	/// <summary>
	/// The maxCap section of the Backpack config maps an item type name to a cap stored as a
	/// string, which is parsed with int.TryParse on each use.
	/// </summary>
	private Hashtable _maxCounts;
	
	public int _starCount;
	public int _starCountTotal;
	
	/// <summary>
	/// Position in _items of the item in the first equipped slot, or SIZE when the slot is empty.
	/// _itemIndex2 plays the same role for the second slot.
	/// </summary>
	private int _itemIndex1;
	private int _itemIndex2;
	
	private bool _souvenirMenuUnlocked;
	public bool SouvenirMenuUnlocked
	{
		get {return _souvenirMenuUnlocked; }
	}
	
	
	public void UnlockSouvenirMenu()
	{
		_souvenirMenuUnlocked = true;
	}
	
	
	/// <summary>
	/// A name already held only has its count raised by one, and the config is not read. Otherwise
	/// the config is read, and a name it lacks is ignored. A new entry starts at count 1, takes its
	/// maxCount from MaxCount (or 1 when absent), and is appended to _questItemNames so it gets the
	/// next display position.
	/// </summary>
	public void AddQuestItem(string name)
	{
		if (_questItems.ContainsKey(name))
		{
			((BackpackQuestItem)_questItems[name])._count++;
			return;
		}
		
		TextAsset _configAsset = (TextAsset)Resources.Load("Config/QuestItems", typeof(TextAsset));
		Hashtable inHashtable = JSON.Decode(_configAsset.bytes);
		
		if (inHashtable.ContainsKey(name))
		{
			Hashtable item = (Hashtable)inHashtable[name];
			
			if (item != null)
			{
				BackpackQuestItem backpackItem = new BackpackQuestItem();
				backpackItem._name = name;
				
				// JSON numbers come back boxed as double, so they are unboxed to double first and
				// then converted. Unboxing straight to int would throw.
				int id = (int)(double)item["Id"];
				
				// Text is looked up by the config Id rather than the item name; for example, Id 7
				// gives the key "quest_item_7".
				backpackItem._backpackName = Localize.Get("quest_item_" + id, Localize.Type.Backpack);
				backpackItem._description = Localize.Get("quest_item_desc_" + id, Localize.Type.Backpack);
				
				if (item.ContainsKey("Texture"))
				{
					backpackItem._texture = "Textures/" + (string)item["Texture"];
				}
				if (item.ContainsKey("MaxCount"))
				{
					backpackItem._maxCount = (int)(double)item["MaxCount"];
				}
				else
				{
					backpackItem._maxCount = 1;
				}
				
				backpackItem._count = 1;
				backpackItem._isInfinite = false;
				
				if (item.Contains("Infinite"))
				{
					backpackItem._isInfinite = (bool)item["Infinite"];
				}
				
				_questItems[name] = backpackItem;
				
				_questItemNames.Add(name);
			}
		}
	}
	
	
	/// <summary>
	/// The count is returned through the out parameter. A name that is not held gives count 0 and a
	/// null texture.
	/// </summary>
	public Texture2D GetQuestItem(string name, out int count)
	{
		if (_questItems.ContainsKey(name))
		{
			count = ((BackpackQuestItem)_questItems[name])._count;
			return (Texture2D)Resources.Load(((BackpackQuestItem)_questItems[name])._texture);
		}
		
		count = 0;
		
		return null;
	}
	
	/// <summary>
	/// number is a position in _questItemNames (insertion order), so 0 is the earliest-added quest
	/// item still held. Past the end of the list, every out value is zero or false and the texture
	/// is null.
	/// </summary>
	public Texture2D GetQuestItemTexture(int number, out int count, out int maxCount, out bool isInfinite)
	{
		BackpackQuestItem item = null;
		
		if (number < _questItemNames.Count)
		{
			string key = _questItemNames[number];
			
			if (key != null && key != string.Empty)
			{
				item = (BackpackQuestItem)_questItems[key];
			}
		}
		
		if (item != null)
		{
			count = item._count;
			maxCount = item._maxCount;
			isInfinite = item._isInfinite;
			return (Texture2D)Resources.Load(item._texture);
		}
		
		count = 0;
		maxCount = 0;
		isInfinite = false;
		return null;
	}
	
	/// <summary>
	/// Uses the same positional lookup as GetQuestItemTexture and returns the localized name, or an
	/// empty string past the end of the list.
	/// </summary>
	public string GetQuestItemName(int number)
	{
		if (number < _questItemNames.Count)
		{
			string key = _questItemNames[number];
			
			if (key != null && key != string.Empty)
			{
				return ((BackpackQuestItem)_questItems[key])._backpackName;
			}
		}
		
		return string.Empty;
	}
	
	public string GetQuestItemDescription(int number)
	{
		if (number < _questItemNames.Count)
		{
			string key = _questItemNames[number];
			
			if (key != null && key != string.Empty)
			{
				return ((BackpackQuestItem)_questItems[key])._description;
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Drops the item from both collections and sets the game-state flag name + "_collected". The
	/// flag is set even when the name was not held, and only the first matching list entry is
	/// removed.
	/// </summary>
	public void RemoveQuestItem(string name)
	{
		_questItems.Remove(name);
		
		MM.Get._gameState.SetFlag(name + "_collected", true);
		
		for (int i = 0; i < _questItemNames.Count; i++)
		{
			if (_questItemNames[i] == name)
			{
				_questItemNames.RemoveAt(i);
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Sets the flag that HasItem checks, so an acquired item counts as available even at a zero
	/// count.
	/// </summary>
	public void MarkAsInfinite(BackpackItem.Type type)
	{
		GetByType(type)._isInfinite = true;
	}
	
	
	/// <summary>
	/// An indexKey of 1 selects the second slot, and any other value selects the first. None
	/// empties the chosen slot and returns true. Otherwise the slot gets the item's position in
	/// _items (for example, Slingshot gives 3). When _canEquip is false it returns false and leaves
	/// the slot unchanged; acquisition and count are not checked here.
	/// </summary>
	public bool TryEquipItem(BackpackItem.Type type, int indexKey = 0)
	{
		if (type == BackpackItem.Type.None)
		{
			if (indexKey == 1)
			{
				_itemIndex2 = Backpack.SIZE;
			}
			else
			{
				_itemIndex1 = Backpack.SIZE;
			}
			return true;
		}
		
		BackpackItem item = GetByType(type);
		int index = -1;
		
		if (item._canEquip)
		{
			for (int i = 0; i < _items.Length; i++)
			{
				if (_items[i]._type == type)
				{
					index = i;
					break;
				}
			}
		}

		if (index == -1)
		{
			return false;
		}
		
		if (indexKey == 1)
		{
			_itemIndex2 = index;
		}
		else
		{
			_itemIndex1 = index;
		}
		
		return true;
	}
	
	public BackpackItem GetCurrentItem()
	{
		return GetCurrentItem(0);
	}
	
	/// <summary>
	/// An indexKey of 0 reads the first slot and any other value reads the second, which matches
	/// TryEquipItem only for 0 and 1. A slot holding SIZE is empty and gives null.
	/// </summary>
	public BackpackItem GetCurrentItem(int indexKey)
	{
		int index = indexKey == 0 ? _itemIndex1 : _itemIndex2;
		
		if (index == SIZE)
		{
			return null;
		}
		
		return _items[index];
	}
	
	
	/// <summary>
	/// Raises the maximum by one, clamped to the config cap. With a cap of 5, a maximum of 3
	/// becomes 4, and 5 stays 5. A type with no maxCap entry passes null to TryParse, which fails,
	/// so nothing changes.
	/// </summary>
	public void AddToMax(BackpackItem.Type type)
	{
		int max;
		if (int.TryParse((string)_maxCounts[type.ToString()], out max))
		{
			BackpackItem item = GetByType(type);
			
			item._maxCount = Mathf.Min(item._maxCount + 1, max);
		}
	}
	
	/// <summary>
	/// Sets every item straight to its maxCap value. Items without an entry keep their current
	/// maximum.
	/// </summary>
	public void SetFullMaxCap()
	{
		foreach (BackpackItem item in _items)
		{
			int max;
			if (int.TryParse((string)_maxCounts[item._type.ToString()], out max))
			{
				item._maxCount = max;
			}
		}
	}
	
	
	/// <summary>
	/// Counts acquired items regardless of their count or infinite flag.
	/// </summary>
	public int GetNumberOfAcquiredItems()
	{
		int number = 0;
		
		for (int i = 0; i < _items.Length; i++)
		{
			if (_items[i]._isAquired)
			{
				number++;
			}
		}
		
		return number;
	}
	
	
	public void Initialize()
	{
		// SIZE marks both slots empty, and GetCurrentItem returns null for them.
		_itemIndex1 = SIZE;
		_itemIndex2 = SIZE;
		
		_starCount = 0;
		_starCountTotal = 0;
		
		_items = new BackpackItem[SIZE];
		_souvenirs = new BackpackSouvenir[12];
		
		_questItems = new Hashtable();
		_questItemNames = new List<string>();
		
		// The config must hold startMaxCap and maxCap tables keyed by item type name, with string
		// values.
		TextAsset _configAsset = (TextAsset)Resources.Load("Config/Backpack");
		Hashtable inHashtable = JSON.Decode(_configAsset.bytes);
		
		Hashtable startItemCounts = (Hashtable)inHashtable["startMaxCap"];
		_maxCounts = (Hashtable)inHashtable["maxCap"];
		
		// Each item's array position is both its index in the save record and the value stored in
		// an equipped slot.
		_items[0] = new BackpackItem(BackpackItem.Type.GravityBeam, true, false);
		_items[0]._name = Localize.Get("gravity_beam", Localize.Type.Backpack);
		_items[0]._description = Localize.Get("gravity_beam_desc", Localize.Type.Backpack);
			
		_items[1] = new BackpackItem(BackpackItem.Type.AntiGravityBoots);
		_items[1]._name = Localize.Get("anti_gravity_boots", Localize.Type.Backpack);
		_items[1]._description = Localize.Get("anti_gravity_boots_desc", Localize.Type.Backpack);
				
		_items[2] = new BackpackItem(BackpackItem.Type.SmokeBomb);
		_items[2]._name = Localize.Get("smoke_bomb", Localize.Type.Backpack);
		_items[2]._description = Localize.Get("smoke_bomb_desc", Localize.Type.Backpack);
				
		_items[3] = new BackpackItem(BackpackItem.Type.Slingshot, true, true);
		_items[3]._name = Localize.Get("slingshot", Localize.Type.Backpack);
		_items[3]._description = Localize.Get("slingshot_desc", Localize.Type.Backpack);
				
		_items[4] = new BackpackItem(BackpackItem.Type.LaserBeam);
		_items[4]._name = Localize.Get("laser_beam", Localize.Type.Backpack);
		_items[4]._description = Localize.Get("laser_beam_desc", Localize.Type.Backpack);
				
		_items[5] = new BackpackItem(BackpackItem.Type.LifeVest, false, false);
		_items[5]._name = Localize.Get("life_vest", Localize.Type.Backpack);
		_items[5]._description = Localize.Get("life_vest_desc", Localize.Type.Backpack);
				
		_items[6] = new BackpackItem(BackpackItem.Type.BurstBeam);
		_items[6]._name = Localize.Get("burst_beam", Localize.Type.Backpack);
		_items[6]._description = Localize.Get("burst_beam_desc", Localize.Type.Backpack);
				
		_items[7] = new BackpackItem(BackpackItem.Type.Bomb);
		_items[7]._name = Localize.Get("bomb", Localize.Type.Backpack);
		_items[7]._description = Localize.Get("bomb_desc", Localize.Type.Backpack);
				
		_items[8] = new BackpackItem(BackpackItem.Type.TimedBomb);
		_items[8]._name = Localize.Get("timed_bomb", Localize.Type.Backpack);
		_items[8]._description = Localize.Get("timed_bomb_desc", Localize.Type.Backpack);
				
		_items[9] = new BackpackItem(BackpackItem.Type.MusicalBox);
		_items[9]._name = Localize.Get("musical_box", Localize.Type.Backpack);
		_items[9]._description = Localize.Get("musical_box_desc", Localize.Type.Backpack);
				
		_items[10] = new BackpackItem(BackpackItem.Type.BagOfGravel, true, true);
		_items[10]._name = Localize.Get("bag_of_gravel", Localize.Type.Backpack);
		_items[10]._description = Localize.Get("bag_of_gravel_desc", Localize.Type.Backpack);
		
		// Starting maxima from startMaxCap apply only to items that are not already infinite.
		// Items missing from the table keep the value their constructor set.
		foreach (BackpackItem item in _items)
		{
			int max;
			if (!item._isInfinite)
			{
				if (int.TryParse((string)startItemCounts[item._type.ToString()], out max))
				{
					item._maxCount = max;
				}
			}
		}
		
		_souvenirs[0] = new BackpackSouvenir(BackpackSouvenir.Type.BusTicket);
		_souvenirs[0]._name = Localize.Get("souvenir_01", Localize.Type.Backpack);
		_souvenirs[0]._description = Localize.Get("souvenir_01_desc", Localize.Type.Backpack);
	
		_souvenirs[1] = new BackpackSouvenir(BackpackSouvenir.Type.DinnerMenu);
		_souvenirs[1]._name = Localize.Get("souvenir_02", Localize.Type.Backpack);
		_souvenirs[1]._description = Localize.Get("souvenir_02_desc", Localize.Type.Backpack);
	
		_souvenirs[2] = new BackpackSouvenir(BackpackSouvenir.Type.Pillow);
		_souvenirs[2]._name = Localize.Get("souvenir_03", Localize.Type.Backpack);
		_souvenirs[2]._description = Localize.Get("souvenir_03_desc", Localize.Type.Backpack);
	
		_souvenirs[3] = new BackpackSouvenir(BackpackSouvenir.Type.ChildrensBook);
		_souvenirs[3]._name = Localize.Get("souvenir_04", Localize.Type.Backpack);
		_souvenirs[3]._description = Localize.Get("souvenir_04_desc", Localize.Type.Backpack);
	
		_souvenirs[4] = new BackpackSouvenir(BackpackSouvenir.Type.MiniaturePlanet);
		_souvenirs[4]._name = Localize.Get("souvenir_05", Localize.Type.Backpack);
		_souvenirs[4]._description = Localize.Get("souvenir_05_desc", Localize.Type.Backpack);
	
		_souvenirs[5] = new BackpackSouvenir(BackpackSouvenir.Type.Matches);
		_souvenirs[5]._name = Localize.Get("souvenir_06", Localize.Type.Backpack);
		_souvenirs[5]._description = Localize.Get("souvenir_06_desc", Localize.Type.Backpack);
	
		_souvenirs[6] = new BackpackSouvenir(BackpackSouvenir.Type.Crayons);
		_souvenirs[6]._name = Localize.Get("souvenir_07", Localize.Type.Backpack);
		_souvenirs[6]._description = Localize.Get("souvenir_07_desc", Localize.Type.Backpack);
	
		_souvenirs[7] = new BackpackSouvenir(BackpackSouvenir.Type.Statue);
		_souvenirs[7]._name = Localize.Get("souvenir_08", Localize.Type.Backpack);
		_souvenirs[7]._description = Localize.Get("souvenir_08_desc", Localize.Type.Backpack);
	
		_souvenirs[8] = new BackpackSouvenir(BackpackSouvenir.Type.SilverTeeth);
		_souvenirs[8]._name = Localize.Get("souvenir_09", Localize.Type.Backpack);
		_souvenirs[8]._description = Localize.Get("souvenir_09_desc", Localize.Type.Backpack);
	
		_souvenirs[9] = new BackpackSouvenir(BackpackSouvenir.Type.MeteroidStone);
		_souvenirs[9]._name = Localize.Get("souvenir_10", Localize.Type.Backpack);
		_souvenirs[9]._description = Localize.Get("souvenir_10_desc", Localize.Type.Backpack);
	
		_souvenirs[10] = new BackpackSouvenir(BackpackSouvenir.Type.Whistle);
		_souvenirs[10]._name = Localize.Get("souvenir_11", Localize.Type.Backpack);
		_souvenirs[10]._description = Localize.Get("souvenir_11_desc", Localize.Type.Backpack);
	
		// SIZE is 11 here, which is the last index of the 12-entry souvenir array.
		_souvenirs[SIZE] = new BackpackSouvenir(BackpackSouvenir.Type.Rat);
		_souvenirs[SIZE]._name = Localize.Get("souvenir_12", Localize.Type.Backpack);
		_souvenirs[SIZE]._description = Localize.Get("souvenir_12_desc", Localize.Type.Backpack);
	}
	
	
	/// <summary>
	/// Casts the int directly to the enum, so it must match the enum's underlying values.
	/// </summary>
	public BackpackItem GetByType(int type)
	{
		return GetByType((BackpackItem.Type)type);
	}
	
	/// <summary>
	/// Linear search that returns null when no item has the type.
	/// </summary>
	public BackpackItem GetByType(BackpackItem.Type type)
	{
		for (int i=0; i < _items.Length; i++)
		{
			if (_items[i]._type == type)
			{
				return _items[i];
			}
		}
		
		return null;
	}
	
	public BackpackSouvenir GetSouvenirByType(BackpackSouvenir.Type type)
	{
		for (int i=0; i < _souvenirs.Length; i++)
		{
			if (_souvenirs[i]._type == type)
			{
				return _souvenirs[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// True only for an acquired item that has a positive count or is infinite. An unknown type
	/// gives false.
	/// </summary>
	public bool HasItem(BackpackItem.Type type)
	{
		BackpackItem item = GetByType(type);
		
		return item != null && item._isAquired && (item._count > 0 || item._isInfinite);
	}
	
	/// <summary>
	/// Clears counts and acquired flags only. Max counts, equipped slots, stars, souvenirs and
	/// quest items are left as they are.
	/// </summary>
	public void RemoveAll()
	{
		for (int i = 0; i < _items.Length; i++)
		{
			_items[i]._count = 0;
			_items[i]._isAquired = false;
		}
	}

	
	/// <summary>
	/// Maps item types to their tutorial text. GravityBeam and any other unlisted type give an
	/// empty string.
	/// </summary>
	public static string GetTutorial(BackpackItem.Type type)
	{
		switch (type)
		{
			case BackpackItem.Type.MusicalBox: return Localize.Get("tutorial_03", Localize.Type.Tutorial);
			case BackpackItem.Type.LaserBeam: return Localize.Get("tutorial_04", Localize.Type.Tutorial);
			case BackpackItem.Type.AntiGravityBoots: return Localize.Get("tutorial_05", Localize.Type.Tutorial);
			case BackpackItem.Type.LifeVest: return Localize.Get("tutorial_17", Localize.Type.Tutorial);
			case BackpackItem.Type.Bomb: return Localize.Get("tutorial_19", Localize.Type.Tutorial);
			case BackpackItem.Type.BurstBeam: return Localize.Get("tutorial_22", Localize.Type.Tutorial);
			case BackpackItem.Type.Slingshot: return Localize.Get("tutorial_23", Localize.Type.Tutorial);
			case BackpackItem.Type.SmokeBomb: return Localize.Get("tutorial_27", Localize.Type.Tutorial);
			case BackpackItem.Type.BagOfGravel: return Localize.Get("tutorial_28", Localize.Type.Tutorial);
			case BackpackItem.Type.TimedBomb: return Localize.Get("tutorial_43", Localize.Type.Tutorial);
			default: return string.Empty;
		}
	}
	
	
	/// <summary>
	/// Gives the capacity-upgrade text. Slingshot, BagOfGravel, GravityBeam and any other unlisted
	/// type give an empty string.
	/// </summary>
	public static string GetCapText(BackpackItem.Type type)
	{
		switch (type)
		{
			case BackpackItem.Type.MusicalBox: return Localize.Get("upgrade_04", Localize.Type.Tutorial);
			case BackpackItem.Type.LaserBeam: return Localize.Get("upgrade_03", Localize.Type.Tutorial);
			case BackpackItem.Type.AntiGravityBoots: return Localize.Get("upgrade_08", Localize.Type.Tutorial);
			case BackpackItem.Type.LifeVest: return Localize.Get("upgrade_05", Localize.Type.Tutorial);
			case BackpackItem.Type.Bomb: return Localize.Get("upgrade_01", Localize.Type.Tutorial);
			case BackpackItem.Type.BurstBeam: return Localize.Get("upgrade_06", Localize.Type.Tutorial);
			case BackpackItem.Type.SmokeBomb: return Localize.Get("upgrade_02", Localize.Type.Tutorial);
			case BackpackItem.Type.TimedBomb: return Localize.Get("upgrade_07", Localize.Type.Tutorial);
			default: return string.Empty;
		}
	}
	
	
	/// <summary>
	/// Layout: a uint version; four ints (slot 1, slot 2, stars, total stars); a bool menu flag; a
	/// uint item count, then per item a bool acquired, int count and int max; a uint souvenir
	/// count, then one bool each; a uint quest count, then per quest a length-prefixed name string
	/// and a uint count. With no quest items the record is 4+16+1+4+11×9+4+12+4 = 144 bytes.
	/// </summary>
	public byte[] Save()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(stream);
			
			writer.Write(SAVE_VERSION);
			
			writer.Write(_itemIndex1);
			writer.Write(_itemIndex2);
			writer.Write(_starCount);
			writer.Write(_starCountTotal);
			writer.Write(_souvenirMenuUnlocked);
			
			uint itemCount = (uint)_items.Length;
			
			writer.Write(itemCount);

			for (int i = 0; i < itemCount; i = i + 1)
			{
				writer.Write(_items[i]._isAquired);
				writer.Write(_items[i]._count);
				writer.Write(_items[i]._maxCount);
			}
			
			uint souvenirCount = (uint)_souvenirs.Length;
			
			writer.Write(souvenirCount);
			
			for (int i = 0; i < souvenirCount; i = i + 1)
			{
				writer.Write(_souvenirs[i]._isAquired);
			}
			
			uint questCount = (uint)_questItemNames.Count;
			
			writer.Write(questCount);
			
			foreach (string key in _questItemNames)
			{
				BackpackQuestItem item = (BackpackQuestItem)_questItems[key];
				
				writer.Write(key);
				// The count is written as a uint, and Load casts it back to int.
				writer.Write((uint)item._count);
			}
			
			return stream.ToArray();
		}
	}
	
	/// <summary>
	/// Must be called after Initialize, because it writes into existing item and souvenir objects
	/// and appends quest items instead of rebuilding the collections. A header above SAVE_VERSION
	/// skips the whole body and leaves state unchanged. Fields must be read in exactly the order
	/// Save writes them.
	/// </summary>
	public void Load(byte[] data)
	{
		using (MemoryStream stream = new MemoryStream(data))
		{
			BinaryReader reader = new BinaryReader(stream);

			uint header = reader.ReadUInt32();

			if (header <= SAVE_VERSION)
			{
				_itemIndex1 = reader.ReadInt32();
				_itemIndex2 = reader.ReadInt32();
				_starCount = reader.ReadInt32();
				_starCountTotal = reader.ReadInt32();
				_souvenirMenuUnlocked = reader.ReadBoolean();
				
				uint itemCount = reader.ReadUInt32();
				
				// Reads at most as many entries as the array holds and applies them by position.
				for (int i = 0; i < Mathf.Min(itemCount, _items.Length); i = i + 1)
				{
					_items[i]._isAquired = reader.ReadBoolean();
					// The count is read before the maximum because Save writes them in that order.
					int count = reader.ReadInt32();
					
					_items[i]._maxCount = reader.ReadInt32();
					
					_items[i]._count = count;
				}
				
				uint souvenirCount = reader.ReadUInt32();
				
				for (int i = 0; i < Mathf.Min(souvenirCount, _souvenirs.Length); i = i + 1)
				{
					_souvenirs[i]._isAquired = reader.ReadBoolean();
				}
				
				uint questCount = reader.ReadUInt32();

				// Loaded once, outside the loop, and shared by all restored quest items.
				TextAsset _configAsset = (TextAsset)Resources.Load("Config/QuestItems", typeof(TextAsset));
				Hashtable inHashtable = JSON.Decode(_configAsset.bytes);
				
				for (int i = 0; i < questCount; i = i + 1)
				{
					string key = reader.ReadString();
					int _count = (int)reader.ReadUInt32();
								
					BackpackQuestItem backpackItem = new BackpackQuestItem();
					backpackItem._name = key;
					backpackItem._count = _count;
					
					// A saved name missing from the config is restored with only its name and
					// count, so it gets no text, texture or maxCount.
					if (inHashtable.ContainsKey(key))
					{
						Hashtable item = (Hashtable)inHashtable[key];
						int pId = (int)(double)item["Id"];
						
						backpackItem._backpackName = Localize.Get("quest_item_" + pId, Localize.Type.Backpack);
						backpackItem._description = Localize.Get("quest_item_desc_" + pId, Localize.Type.Backpack);
						
						if (item.ContainsKey("Infinite"))
						{
							backpackItem._isInfinite = (bool)item["Infinite"];
						}
						
						if (item.ContainsKey("Texture"))
						{
							backpackItem._texture = "Textures/" + (string)item["Texture"];
						}
						if (item.ContainsKey("MaxCount"))
						{
							backpackItem._maxCount = (int)(double)item["MaxCount"];
						}
						else
						{
							backpackItem._maxCount = 1;
						}
					}
					
					_questItems[key] = backpackItem;
					
					_questItemNames.Add(key);
				}
			}
		}
	}
}
