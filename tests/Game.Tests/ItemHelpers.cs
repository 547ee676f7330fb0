/// <summary>
/// The items group's builder: the player given an item as the game grants and equips it.
/// </summary>
public static class ItemHelpers
{
	/// <summary>Gives the boy count of an item, as a pickup or cutscene grants it, and equips it in slot (0: D, 1: F).</summary>
	public static BackpackItem Equip(BackpackItem.Type type, int count, int slot = 0)
	{
		MM.Get._gameState.AcquireItem(0, type, count);
		Backpack backpack = MM.Get._gameState._backPacks[0];
		backpack.TryEquipItem(type, slot);
		return backpack.GetByType(type);
	}
}
