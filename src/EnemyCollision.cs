/*
 * Adds ground handling for enemies on top of the base AABB resolution, only on the first
 * resolution pass. Downward raycasts near both sides and the centre find the floor height and a
 * floor normal. The enemy is snapped onto that floor when below it, or when already grounded and
 * within 0.5 above it. The base resolution then runs with shrunken vertical extents at a position
 * shifted along the normal. The shift is undone and the base result is merged with the snap, with
 * crush set on failure.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCollision : CollisionAABB
{
	public bool _ongroundState;
	
	public float _FLOOR_MIN_Y_NORMAL = 0.7f;
	
	public EnemyCollision(GameObject o, BVAABB bv)
		: base(o, bv)
	{
		
	}
	
	protected override Vector2 GetMaxOverlap()
	{
		// Horizontal overlap is unchanged; vertical overlap allowance is three times the base
		// value.
		return new Vector2(base.GetMaxOverlap().x, base.GetMaxOverlap().y * 3f);
		
	}
	
	protected override bool ResolveCollision(ref CollisionAABB.CollisionResolutionResult result, ref bool crush, int iterationCount)
	{
		// Later iterations skip ground probing and defer to the base resolution.
		if (iterationCount > 0)
		{
			return base.ResolveCollision(ref result, ref crush, iterationCount);
		}
		
		Vector3 position = result._position - GetOffset();
		Vector3 max;
		Vector3 min;
		GetBounds(out min, out max);
		// Sentinel low enough that any qualifying hit replaces it; if none does, the snap test
		// below cannot pass.
		float max_min_y = -10000f;
		
		// Sort out floor normal first
		result._floorNormal = Vector3.zero;
		result._colX = 0;
		result._colY = 0;
		
		// With nothing within radius 3, the zeroed normal and flags are returned unchanged.
		Collider[] cols = Physics.OverlapSphere(position + new Vector3(0, 1, 0), 3, _mask);
		if (cols.Length == 0)
		{
			return true;
		}
		// normals
		float model_x_extent = max.x * 0.8f;
		float model_neg_x_extent = min.x * 0.8f;
		RaycastHit rh_n;
		bool bn = Physics.Raycast(position + new Vector3(model_neg_x_extent, 0.6f * max.y, 0), new Vector3(0, -1, 0), out rh_n, max.y * 1.1f, _mask);
		RaycastHit rh_p;
		bool bp =Physics.Raycast(position + new Vector3(model_x_extent, 0.6f *  max.y, 0), new Vector3(0, -1, 0), out rh_p, max.y * 1.1f, _mask);
		if (bn && bp)
		{
			max_min_y = Mathf.Max(max_min_y, (rh_n.point.y + rh_p.point.y) * 0.5f );
			// Gives the perpendicular to the line between the hits, e.g. hits at x=-1 and x=1 at
			// equal height give (2,0,0) × (0,0,-1) = (0,2,0), normalized (0,1,0).
			result._floorNormal = Vector3.Cross((rh_p.point - rh_n.point), Vector3.back).normalized;
		}
		else
		{
			RaycastHit rh;
			bool b = Physics.Raycast(position + new Vector3(0, max.y * 0.6f, 0), new Vector3(0, -1, 0), out rh, max.y * 1.1f, _mask);
			// A normal y above 0.707, about cos 45°, counts as floor.
			if (b && rh.normal.y > 0.707f)
			{
				max_min_y = Mathf.Max(max_min_y, rh.point.y);
				result._floorNormal = rh.normal;
			}
			else if (bn && rh_n.normal.y > 0.707f)
			{
				max_min_y = Mathf.Max(max_min_y, rh_n.point.y);
				result._floorNormal = rh_n.normal;
			}
			else if (bp && rh_p.normal.y > 0.707f)
			{
				max_min_y = Mathf.Max(max_min_y, rh_p.point.y);
				result._floorNormal = rh_p.normal;
			}
			else
			{
				result._floorNormal = new Vector3(0, 1, 0);
			}
		}
		// Covers a zero normal from coincident hit points.
		if (result._floorNormal.sqrMagnitude < 0.9f)
		{
			result._floorNormal = new Vector3(0, 1, 0);
		}
		// Tell it to jump to the ground
		if ((max_min_y - min.y > position.y) || (_ongroundState && max_min_y - min.y > position.y - 0.5f) )
		{
			position.y = max_min_y - min.y;
			result._colY = 1;
		}
		

		CollisionAABB.CollisionResolutionResult collisionResult = new CollisionAABB.CollisionResolutionResult();
		// Fake the extents
		Vector3 oldExtents = _aabb._extents;
		Vector3 floorNormal = result._floorNormal;
		floorNormal.x *= 0.3f;
		// For a flat floor, (0,1,0) becomes (0,1.25,0) + (0,-1,0) = (0,0.25,0).
		floorNormal = floorNormal.normalized * 1.25f + new Vector3(0, -1, 0);
		if (result._colY != 1)
		{
			floorNormal += new Vector3(0, 1, 0) * oldExtents.y * 0.25f;
			_aabb._extents.y *= 0.5f;
		}
		else
		{
			_aabb._extents.y *= 0.25f;
		}
		collisionResult._position = position + GetOffset() + floorNormal;
		
		
		// This here to allow us to descend the slope
		bool res = base.ResolveCollision(ref collisionResult, ref crush, 0);
		// The shift is removed so the caller gets an unshifted position.
		collisionResult._position = collisionResult._position - floorNormal;
	
		_aabb._extents = oldExtents;
		if (!res)
		{
			crush = true;
			return false;
		}
			
		// Check if the collisions have matter
		if (collisionResult._colY == 0)
		{
			collisionResult._colY = result._colY;
			collisionResult._floorNormal = result._floorNormal;
		}
		
		// Remake the position for the sake of consistency
		else if (result._colY == 1)
		{
			Vector3 position2 = collisionResult._position - GetOffset();
			// Then we need to check in collisionY is still relevant
			if (max_min_y - min.y > position2.y)
			{
				Debug.Log("Position: " + position2.y + " minimum: " + (max_min_y - min.y) );
				crush = true;
				return false;
			}
		}
		result = collisionResult;
		return true;
	}
}
