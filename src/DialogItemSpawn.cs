/*
 * Spawns a dialog reward at this object's position. SpawnItem clones the item prefab once, folds
 * it out and sets up its backpack pickup. SpawnQuestItem reveals a quest pickup that Start hid,
 * and ResolveReferences swaps that pickup for its resolved instance.
 */
using UnityEngine;

public class DialogItemSpawn : PidBehaviour, IInstanceReferencee
{
	public Transform _spawnItem;
	public BackpackItem.Type _type;
	public bool _giveToAll;
	
	public QuestItemPickup _questItem;
	
	private Transform _currentItem;
	
	public override void Start()
	{
		if (_questItem) _questItem.gameObject.SetActiveRecursively(false);
	}
	
	public void SpawnItem()
	{
		// Only one spawned item exists at a time, so a further call while it is alive does
		// nothing.
		if (_currentItem) return;
		
		_currentItem = (Transform)Instantiate(_spawnItem, transform.position, Quaternion.identity);
		
		FoldBehavior fb = _currentItem.GetComponent<FoldBehavior>();
		// A quarter-second fold-out makes the item appear almost at once.
		fb._foldOutInSeconds = 0.25f;
		fb.FoldOut();
		
		
		BackpackItemPickup bip = _currentItem.GetComponent<BackpackItemPickup>();
		if (bip)
		{
			bip._itemType = _type;
			bip._giveToAllPlayers = _giveToAll;
			bip._giveMissingAmount = true;
			bip._isUnique = false;
		}
	}
	
	
	public void SpawnQuestItem()
	{
		if (!_questItem) return;
		
		_questItem.gameObject.SetActiveRecursively(true);

		//! Duplicate script code, might not be over smart, but the sane solution would lead to too many requests
		FoldBehavior fb = _questItem.GetComponent<FoldBehavior>();
		if (fb)
		{
			fb.ForceFoldOut();
		}
	}
	
	public void ResolveReferences()
	{
		if (_questItem) _questItem = ActivationControl.ResolveReference<QuestItemPickup>(_questItem);
	}
}
