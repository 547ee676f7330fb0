/*
 * Raises the item type's maximum instead of adding items, and reports one.
 */
using UnityEngine;

public class BackpackItemPickupAdd : BackpackItemPickup
{
    protected override int Pickup(int collidedPlayer)
    {
        MM.Get._gameState.AddToMax(_itemType);

        return 1;
    }
}
