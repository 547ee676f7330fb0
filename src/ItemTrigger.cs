/*
 * A one-shot trigger volume. Start copies the collider's bounds into a box and removes the
 * collider. Then, on each unpaused frame, a player overlapping the box applies the configured
 * souvenir unlock, item change, equip and infinite marking, and the object is destroyed.
 */
using UnityEngine;

public class ItemTrigger : MonoBehaviour
{
	public enum ItemAction
	{
		None,
		Add,
		Remove
	}
	
	public ItemAction _itemAction = ItemAction.None;
	public BackpackItem.Type _itemType;
	public int _count = 1;
	
	public bool _addSouvenirMenu = false;
	public bool _markAsInfinite = false;

	public bool _equip = false;
	public int _slot = 0;
	
	private BVAABB _aabb;
	
	public void Start()
	{
		_aabb = new BVAABB();
		_aabb._position = transform.position;
		_aabb._extents = collider.bounds.extents;
		
		Destroy(collider);
	}
	
	public void Update()
	{
		if (PidTimer._isPaused) return;
		
		bool destroy = false;
		
		foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
		{
			if (_aabb.Intersects(p._aabb))
			{
				destroy = true;
				if (_addSouvenirMenu)
				{
					MM.Get._gameState.UnlockSouvenirMenu();
				}

				if (_itemAction != ItemAction.None)
				{
					if (_itemAction == ItemAction.Remove)
					{
						// Adding or removing an item loops over every player index, not just the
						// player who touched.
						for(int i = 0; i < MM.Get._playerManager.GetPlayers().Count; ++i)
						{
							MM.Get._gameState.UnaquireItem(i, _itemType);
						}
					}
					else
					{
						for(int i = 0; i < MM.Get._playerManager.GetPlayers().Count; ++i)
						{
							MM.Get._gameState.AcquireItem(i, _itemType, _count);
						}
					}
				}

				if (_equip)
				{
					// Equipping and infinite marking act only on the touching player's backpack.
					p._backpack.TryEquipItem(_itemType, _slot);
				}

				if (_markAsInfinite)
				{
					p._backpack.MarkAsInfinite(_itemType);
				}
			}
		}
		
		if (destroy)
			Destroy(gameObject);
	}
}
