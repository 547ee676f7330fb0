/*
 * Builds layer bitmasks from group names by ORing 1 << layer index. Any name other than the three
 * groups is taken as a single layer.
 */
using UnityEngine;

/// <summary>
/// Layer masks of the named layer groups.
/// </summary>
public static class Masks
{
	public static int Get(string name)
	{
		switch (name)
		{
			case "Collidable":
				return Layers("Static", "Dynamic", "MovableObject", "MovingPlatform");
			case "CollisionBehaviour":
				return Layers("CollisionBehaviour", "CollisionBehaviourNoSelf");
			case "CollidableBehaviour":
				// Gives the same mask as listing all six layers at once.
				return Get("Collidable") | Get("CollisionBehaviour");
			default:
				return Layers(name);
		}
	}

	private static int Layers(params string[] names)
	{
		int mask = 0;
		foreach (string layer in names)
		{
			// For example, layer 3 sets bit value 8.
			mask |= 1 << LayerMask.NameToLayer(layer);
		}
		return mask;
	}
}
