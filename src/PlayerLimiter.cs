using UnityEngine;

/// <summary>
/// Keeps the players inside (_inside) or outside the bounds of this object's collider, in x and
/// y. The camera bounds effects set _inside to match their bounds when they attach.
/// </summary>
public class PlayerLimiter : MonoBehaviour
{
	public bool _inside;

	void LateUpdate()
	{
		if (PidTimer._isPaused)
		{
			return;
		}
		Bounds bounds = collider.bounds;
		foreach (PlayerBase player in MM.Get._playerManager.GetPlayers())
		{
			// The player's box, not only its centre, is kept in or out.
			Vector3 extents = player._aabb._extents;
			Vector3 p = player._aabb._position;
			if (_inside)
			{
				p.x = Mathf.Clamp(p.x, bounds.min.x + extents.x, bounds.max.x - extents.x);
				p.y = Mathf.Clamp(p.y, bounds.min.y + extents.y, bounds.max.y - extents.y);
			}
			else
			{
				// Pushed out the shortest way. With bounds x 0..10, a box half a unit wide at x 9.8
				// overlaps by 0.7 on the right, so it moves to 10.5.
				float left = p.x + extents.x - bounds.min.x;
				float right = bounds.max.x + extents.x - p.x;
				float down = p.y + extents.y - bounds.min.y;
				float up = bounds.max.y + extents.y - p.y;
				float least = Mathf.Min(Mathf.Min(left, right), Mathf.Min(down, up));
				if (least <= 0f)
				{
					continue;
				}
				if (least == left)
				{
					p.x -= left;
				}
				else if (least == right)
				{
					p.x += right;
				}
				else if (least == down)
				{
					p.y -= down;
				}
				else
				{
					p.y += up;
				}
			}
			// All three positions are set, so no stale value moves the player back.
			player._aabb._position = player._position = player._newPosition = p;
		}
	}
}
