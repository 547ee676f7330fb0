/*
 * Loot table asset. Each enumeration rolls a drop count between the min and max and picks that
 * many entries by weighted chance. In play mode, entries for items the first backpack has not
 * acquired are filtered out unless _canAquire is set. The remaining weights are then scaled up so
 * they again sum to about 100. Each picked entry is removed from the pool, and the rest are
 * rescaled once more.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class DropItemsObject : ScriptableObject, IEnumerable
{
	public enum DropState
	{
		StarsAndItem,
		IfNoItemDropStars
	}
	
	[System.Serializable]
	public class Drop
	{
		public int _probability = 0;
		public BackpackItem.Type _type = BackpackItem.Type.None;
		public int _noItems = 1;
		

		public bool _canAquire = false;

		public Drop()
		{			
		}
		
		public Drop(Drop d)
		{
			_type = d._type;
			_probability = d._probability;
			_noItems = d._noItems;
		}
	}
	
	public int _starsMin = 0;
	public int _starsMax = 0;
	
	public DropState _dropState = DropState.IfNoItemDropStars;
	
	public int _minNoDrops = 1;
	public int _maxNoDrops = 1;
	
	public Drop[] _drop;
	
	/// <summary>
	/// Seeds one Drop per BackpackItem.Type value, in enum order, each with zero probability.
	/// </summary>
	private DropItemsObject()
	{
		System.Array values = System.Enum.GetValues(typeof(BackpackItem.Type));
		_drop = new Drop[values.Length];
		
		for(int i = 0; i < values.Length; ++i)
		{
			_drop[i] = new Drop();
			_drop[i]._type = (BackpackItem.Type)values.GetValue(i);
		}
	}
	
	public int Stars()
	{
		return Random.Range(_starsMin, _starsMax+1);
	}
	
	private List<Drop> GetFilteredItems()
	{
		List<Drop> items = new List<Drop>();

		float scale = 0;

		Backpack backpack = null;
		// Outside play mode the backpack stays null, so no entry is filtered.
		if (Application.isPlaying)
		{
			backpack = MM.Get._gameState._backPacks[0];
		}

		for(int i = _drop.Length - 1; i >= 0; --i)
		{
			if (backpack != null && _drop[i]._type != BackpackItem.Type.None && !backpack.GetByType(_drop[i]._type)._isAquired && !_drop[i]._canAquire)
			{
				scale += _drop[i]._probability;
				continue;
			}
			items.Add(new Drop(_drop[i]));
		}

		Rescale(items, scale);
		
		return items;
	}
	
	/// <summary>
	/// Rescalles the probability of the items based on the scale
	/// </summary>
	private void Rescale(List<Drop> drops, float scale)
	{
		// Example: filtered weights summing 20 leave 80, so every weight is multiplied by 100/80 =
		// 1.25 and a 40 becomes 50. If more than 99 was removed, the weights are left unchanged.
		scale = 100 - scale;
		if (scale < 1) return;
		
		float v = 100f / scale;
		
		foreach(Drop d in drops)
		{
			d._probability = (int)Mathf.Round(d._probability * v);
		}
	}
	
	/// <summary>
	/// Picks one item based on its probability
	/// </summary>
	private Drop GetItem(List<Drop> drops)
	{
		// The draw is 1 to 99. If the weights sum to less than the draw, null is returned and no
		// drop is made for that roll.
		int v = Random.Range(1, 100);
		
		int sum = 0;
		
		for(int i = 0; i < drops.Count; ++i)
		{
			sum += drops[i]._probability;
			if (v <= sum)
			{
				Drop d = drops[i];
				drops.RemoveAt(i);
				Rescale(drops, d._probability);
				return d;
			}
		}

		return null;
	}

	/// <summary>
	/// Every enumeration rolls afresh, so two foreach loops over the same asset can yield different
	/// drops.
	/// </summary>
	public IEnumerator GetEnumerator()
	{
		List<Drop> drops = new List<Drop>();
		
		List<Drop> items = GetFilteredItems();
		
		int amount = Random.Range(_minNoDrops, _maxNoDrops + 1);
		
		for(int i = 0; i < amount; ++i)
		{
			Drop d = GetItem(items);
			if (d != null) drops.Add(d);
		}
		
		return drops.GetEnumerator();
	}
}
