/*
 * Resolves the player's box against the world once per WorldCollision call, using rays and capsule
 * casts around the box. Downward probes find a floor height, with extra handling for slopes and
 * ledges, and upward probes find a ceiling. Sideways capsules find walls. The position is then
 * clamped and _colX, _colY, _touchGround and _deathSqueeze are set. Colliders on the ethereal
 * layer count only as floor while the player is not rising and the feet are at or above their top.
 * Before snapping onto a flat floor, SpecialHoleCheck may narrow the bounds to let the box drop
 * into a gap. _feetHeight and _lastPos carry over from one call to the next, and _dir comes from
 * SetDir.
 */
using UnityEngine;

[System.Serializable]
public class PlayerCollision : CollisionAABB
{
	/// <summary>
	/// A floor whose normal y is at or below this value (0.6, steeper than about 53 degrees) still
	/// sets _touchGround, but does not stop the box or set _colY.
	/// </summary>
	public float _floorMinYNormal      = 0.6f;
	/// <summary>
	/// When both side probes hit and one surface is not flat, _floorNormal2 follows the segment
	/// from the right hit to the centre hit and _floorNormal3 the one from the centre hit to the
	/// left hit. Otherwise both copy _floorNormal.
	/// </summary>
	public Vector3 _floorNormal2;
	public Vector3 _floorNormal3;
	/// <summary>
	/// Set when the free space between floor and ceiling, or between the two walls, is 0.65 or
	/// less.
	/// </summary>
	public bool _deathSqueeze          = false;

	private bool _narrowHole           = false;
	private bool _heelHackFall         = false;
	/// <summary>
	/// Widest span, in units, that SpecialHoleCheck tests for a hole. Wider boxes are narrowed
	/// toward the _dir side first.
	/// </summary>
	private float _maxWidth            = 0.8f;

	/// <summary>
	/// NaN marks that there is no previous position, so the first WorldCollision call gets zero
	/// speed.
	/// </summary>
	private Vector3 _lastPos           = new Vector3(float.NaN, float.NaN, float.NaN);
	/// <summary>
	/// Displacement between two WorldCollision calls, not a per-second rate. Only the sign of y is
	/// read, to choose the plain casts while rising.
	/// </summary>
	private Vector3 _speed             = Vector3.zero;
	/// <summary>
	/// Set 0.05 above the box origin at the end of each WorldCollision. Ethereal hits whose
	/// collider top lies above it are discarded.
	/// </summary>
	private float _feetHeight;

	private float _dir                 = 0.0f;
	private int _etherealMask;

	PlayerBase _player;

	public PlayerCollision( Rigidbody body, BVAABB bv, PlayerBase player ) : base(player.gameObject, bv)
	{
		_player           = player;
		// Single-bit mask for the ethereal layer, cast separately from _mask so its hits can be
		// filtered by height.
		_etherealMask     = 1 << LayerMask.NameToLayer("EtherealColliders");
		_feetHeight       = _aabb._position.y + 0.01f;
	}

	public void SetDir(float dir)
	{
		_dir = dir;
	}

	//etherial aware: custom raycast
	private bool EtherealAwareRaycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
	{
		// While moving up, only _mask is cast, with no separate ethereal cast.
		if(_speed.y > 0)
			return Physics.Raycast(origin, direction, out hitInfo, distance, _mask);
		
		
		RaycastHit hitInfoNonEth; bool hitNonEth = Physics.Raycast(origin, direction, out hitInfoNonEth, distance, _mask);
		RaycastHit hitInfoEth; bool hitEth = Physics.Raycast(origin, direction, out hitInfoEth, distance, _etherealMask);
		
		// An ethereal hit is kept only if the feet are at or above the top of the hit body's
		// BoxCollider. For example, feet at 2.01 keep a top at 2.0 but drop a top at 2.5. The hit
		// must have a rigidbody carrying a BoxCollider.
		if(hitEth && _feetHeight < hitInfoEth.rigidbody.GetComponent<BoxCollider>().bounds.max.y)
		{
			hitEth = false;
		}
		
		// The nearer hit wins, and on equal distance the ethereal hit wins.
		if(hitEth && hitNonEth)
		{
			if(hitInfoNonEth.distance < hitInfoEth.distance)
			{
				hitInfo = hitInfoNonEth;
			}
			else
			{
				hitInfo = hitInfoEth;
			}
			return true;
		}
		if(hitNonEth)
		{
			hitInfo = hitInfoNonEth;
			return true;
		}
		if(hitEth)
		{
			hitInfo = hitInfoEth;
			return true;
		}
		
		// The out value must be assigned even on a miss, so the empty non-ethereal result is
		// passed back.
		hitInfo = hitInfoNonEth;
		return false;
	}
	
		//etherial aware: custom capsule cast
	private bool EtherealAwareCapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float distance)
	{
		if(_speed.y > 0)
			return Physics.CapsuleCast(point1, point2, radius, direction, out hitInfo, distance, _mask);
			
			
		RaycastHit hitInfoNonEth; bool hitNonEth = Physics.CapsuleCast(point1, point2, radius, direction, out hitInfoNonEth, distance, _mask);
		// The ethereal layer is probed by two rays at feet height, 0.3 left and right of the
		// capsule's midpoint, not by a capsule.
		RaycastHit hitInfoEth; bool hitEth = Physics.Raycast(new Vector3((point1.x + point2.x) * 0.5f - 0.3f, _feetHeight, (point1.z + point2.z) * 0.5f), direction, out hitInfoEth, distance, _etherealMask);
		
		RaycastHit hitInfoEth2; bool hitEth2 = Physics.Raycast(new Vector3((point1.x + point2.x) * 0.5f + 0.3f, _feetHeight, (point1.z + point2.z) * 0.5f), direction, out hitInfoEth2, distance, _etherealMask);

		// Takes the second ray's hit when the first missed or the second is nearer.
		if(!hitEth || (hitEth2 && hitInfoEth.distance > hitInfoEth2.distance))
		{
			hitEth     = hitEth2;
			hitInfoEth = hitInfoEth2;
		}
		
		if(hitEth && _feetHeight < hitInfoEth.rigidbody.GetComponent<BoxCollider>().bounds.max.y)
		{
			hitEth = false;
		}
		
		if(hitNonEth && hitEth)
		{
			if(hitInfoNonEth.distance < hitInfoEth.distance)
			{
				hitInfo = hitInfoNonEth;
			}
			else
			{
				hitInfo = hitInfoEth;
			}
			return true;
		}
		if(hitNonEth)
		{
			hitInfo = hitInfoNonEth;
			return true;
		}
		if(hitEth)
		{
			hitInfo = hitInfoEth;
			return true;
		}
		
		hitInfo = hitInfoNonEth;
		return false;
	}


	//xy collision of a carried object, runned in carried object update, not player update
	public void UpdateCarriedobjectCollision(float dt)
	{
		RaycastHit hitInfo = new RaycastHit();
		// Two horizontal rays along _dir, 0.3 below and 0.4 above the box centre, push the box
		// back from a wall found within 1 unit. The lower ray reacts only to near-vertical walls
		// with |normal.x| above 0.8.
		if(Physics.Raycast(_aabb._position + new Vector3(0.0f, -0.3f, 0.0f), new Vector3(_dir, 0.0f, 0.0f), out hitInfo, 1.0f, _mask))
		{
			if(Mathf.Abs(hitInfo.normal.x) > 0.8f)
			{
				if(_dir > 0.0f)
				{
					// Backs off at most 5 units per second and stops one unit before the hit
					// point. For example, at x 10 with a hit at 10.5 and dt 0.02, max(9.9, 9.5)
					// gives 9.9.
					_aabb._position.x = Mathf.Max(_aabb._position.x - dt * 5.0f, hitInfo.point.x - 1.0f);
				}
				else
				{
					_aabb._position.x = Mathf.Min(_aabb._position.x + dt * 5.0f, hitInfo.point.x + 1.0f);
				}
				// _colX takes the sign opposite to _dir, and is 0 when _dir is 0.
				_colX = (int)-_dir;
			}
		}
		if(Physics.Raycast(_aabb._position + new Vector3(0.0f, 0.4f, 0.0f), new Vector3(_dir, 0.0f, 0.0f), out hitInfo, 1.0f, _mask))
		{
			if(_dir > 0.0f)
			{
				_aabb._position.x = Mathf.Max(_aabb._position.x - dt * 5.0f, hitInfo.point.x - 1.0f);
			}
			else
			{
				_aabb._position.x = Mathf.Min(_aabb._position.x + dt * 5.0f, hitInfo.point.x + 1.0f);
			}
			_colX = (int)-_dir;
		}
	}

	public override void WorldCollision()
	{
		// p is the box origin without _offset, and oldPos is kept for undoing the move on a
		// squeeze.
		Vector3 p                   = _aabb._position - _offset;
		Vector3 oldPos              = p;
		
		if(float.IsNaN(_lastPos.x))
		{
			_speed                  = Vector3.zero;
			_lastPos                = p;
		}
		else
		{
			_speed                  = p - _lastPos;
			_lastPos                = p;
		}
		
		Vector3 bmin;
		Vector3 bmax;
		GetBounds(out bmin, out bmax);
		// Widening ensures the box spans x = 0 by at least 0.01 on each side.
		bmin.x                      = Mathf.Min(bmin.x, -0.01f);
		bmax.x                      = Mathf.Max(bmax.x, 0.01f);

		// Sentinels of ±10000 mean no contact: miny is the floor, maxy the ceiling, maxxl the left
		// wall and minxr the right wall.
		float miny                  = -10000.0f;
		float maxy                  =  10000.0f;
		float maxxl                 = -10000.0f;
		float minxr                 =  10000.0f;

		_floorNormal                = Vector3.zero;
		_floorNormal2               = Vector3.zero;
		_floorNormal3               = Vector3.zero;
		RaycastHit hitInfo          = new RaycastHit();
		RaycastHit hitInfoCapsule;
		bool hitSideR               = false;
		bool hitExtraL2             = false;

		bool hitExtraR              = false;
		bool hitExtraL              = false;

		Vector3 centerExtents       = _aabb._extents;

		bool hitSideL               = false;
		bool hitDirectCenter        = false;
		bool hitDirectR             = false;
		bool hitDirectL             = false;

		float sizefix               = 0.01f;
		
			
		if(EditorInterface.Get._layerCollision)
		{
			Vector3 top             = _aabb._position;
			Vector3 bottom          = _aabb._position;
			Vector3 extentsFix      = _aabb._extents + new Vector3(1, 1, 1) * -sizefix;
			
			top.y                  += extentsFix.y;
			bottom.y               -= extentsFix.y;
			top.x                  -= extentsFix.x;
			bottom.x               -= extentsFix.x;
		}

		// cn and cx are the left and right edges relative to p, and cm is their midpoint.
		float cx                    = bmax.x;
		float cn                    = bmin.x;
		float cm                    = (cx + cn) * 0.5f;

		// Boxes under 1 unit tall take the offset ceiling rays in the else branch below instead of
		// the full-width capsule.
		bool isSmall                = bmax.y < 1.0f;

		// The centre ray starts at half height. The capsule spans the width less 0.1 at each end,
		// at 30% of the height, and casts down.
		hitDirectCenter     = EtherealAwareRaycast(p + new Vector3(0.0f, bmax.y * 0.5f, 0.0f), Vector3.down, out hitInfo, centerExtents.y + centerExtents.x + 2.0f);
		hitExtraL2          = EtherealAwareCapsuleCast(p + new Vector3(cn + 0.1f, bmax.y * 0.3f, 0.0f), p + new Vector3(cx - 0.1f, bmax.y * 0.3f, 0.0f), sizefix, Vector3.down, out hitInfoCapsule, centerExtents.y + 1.0f);

		Vector3 hitNormal           = Vector3.up;
		bool manuallySetFloor       = false;
		_heelHackFall               = false;
		_deathSqueeze               = false;

		if(hitDirectCenter || hitExtraL2)
		{
			RaycastHit hitInfoL;
			RaycastHit hitInfoR;

			// Side probes sit 0.09 inside each edge.
			float cp                    = cn + 0.09f;
			float co                    = cx - 0.09f;
			
			// Each side probe starts higher by its distance from the centre. For example,
			// extents.y 1 and cn -0.5 give cp -0.41, a start 2.21 above p and a length of 2.8.
			hitSideL         = EtherealAwareRaycast(p + new Vector3(cp, centerExtents.y *                  1.8f - cp, 0.0f), Vector3.down, out hitInfoL, centerExtents.y * 1.8f + 1.0f);
			hitSideR         = EtherealAwareRaycast(p + new Vector3(co, centerExtents.y *                  1.8f + co, 0.0f), Vector3.down, out hitInfoR, centerExtents.y * 1.8f + 1.0f);

			bool slopeFloor  = false;

			// Left-slope case: the left probe hits a surface facing left (normal.x < -0.1,
			// normal.y > 0.7), and the centre missed or hit lower on a surface not facing right.
			// floorY extends the slope to the centre line. For example, a hit at y 1.0 with cp
			// -0.41 and normal (-0.6, 0.8) gives 1.0 + 0.41 * 0.75 = 1.3075, capped by the capsule
			// hit.
			if(hitSideL && hitInfoL.normal.x < -0.1f && hitInfoL.normal.y > 0.7f && (!hitDirectCenter || (hitInfo.point.y < hitInfoL.point.y && hitInfo.normal.x <= 0.0f)))
			{
				float floorY        = hitInfoL.point.y + Mathf.Abs(cp * hitInfoL.normal.x / hitInfoL.normal.y);
				if(hitExtraL2)
				{
					floorY          = Mathf.Min(floorY, hitInfoCapsule.point.y);
				}
				hitExtraL2          = false;
				hitDirectCenter     = false;
				hitExtraR           = true;
				hitExtraL           = true;
				miny                = Mathf.Max(miny, floorY);
				hitNormal           = hitInfoL.normal;
				slopeFloor          = true;
			}
			else if(hitSideR && hitInfoR.normal.x > 0.1f && hitInfoR.normal.y > 0.7f && (!hitDirectCenter || (hitInfo.point.y < hitInfoR.point.y && hitInfo.normal.x >= 0.0f)))
			{
				float floorY        = hitInfoR.point.y + Mathf.Abs(co * hitInfoR.normal.x / hitInfoR.normal.y);
				if(hitExtraL2)
				{
					floorY          = Mathf.Min(floorY, hitInfoCapsule.point.y);
				}
				hitExtraL2          = false;
				hitDirectCenter     = false;
				hitExtraR           = true;
				hitExtraL           = true;
				miny                = Mathf.Max(miny, floorY);
				hitNormal           = hitInfoR.normal;
				slopeFloor          = true;
			}

			if(!slopeFloor)
			{
				if(hitDirectCenter)
				{
					// A flat left hit 0.45 or more above a centre floor near the feet is recast
					// from 0.1 above p. A flat result is discarded as a ledge. A non-flat one is
					// kept and disables the capsule floor.
					if(hitSideL && hitInfoL.normal.y >= 0.99)
					{
						if(hitInfoL.point.y > hitInfo.point.y + 0.45f)
						{
							if(hitInfo.point.y >= p.y - 0.2f)
							{
								hitSideL = EtherealAwareRaycast(p + new Vector3(cp, 0.1f, 0.0f), new Vector3(0.0f, -1.0f, 0.0f), out hitInfoL, centerExtents.y * 1.8f + Mathf.Abs(cp * 2.0f) + 1.0f);
								if(hitInfoL.normal.y >= 0.99)
								{
									hitSideL          = false;
								}
								if(hitSideL)
								{
									hitExtraL2        = false;
								}
							}
						}
					}
				}
				if(hitDirectCenter)
				{
					if(hitSideR && hitInfoR.normal.y >= 0.99)
					{
						if(hitInfoR.point.y > hitInfo.point.y + 0.45f)
						{
							if(hitInfo.point.y >= p.y - 0.2f)
							{
								hitSideR = EtherealAwareRaycast(p + new Vector3(co, 0.1f, 0.0f), new Vector3(0.0f, -1.0f, 0.0f), out hitInfoR, centerExtents.y * 1.8f + Mathf.Abs(co * 2.0f) + 1.0f);
								if(hitInfoR.normal.y >= 0.99)
								{
									hitSideR          = false;
								}
								if(hitSideR)
								{
									hitExtraL2        = false;
								}
							}
						}
					}
				}


				//hitting a right slope with a higher floor to your right side
				//or just hitting a higher floor to your right side
				if((hitSideL && hitInfoL.normal.x >  0.1 && (!hitDirectCenter || hitInfoL.point.y <= hitInfo.point.y)) || 
				   (hitDirectCenter && hitInfo.normal.x >  0.1) ||
				   (hitDirectCenter && hitSideL && hitInfoL.normal.x < -0.1 && hitInfoL.point.y > hitInfo.point.y))
				{
					// With a sloped centre hit, the flag is set only if the side point lies below
					// the centre slope extended to the edge, plus 0.02. For example, a centre at y
					// 1.0, normal (0.6, 0.8) and cn -0.5 give a limit of 1.395.
					if(hitDirectCenter && Mathf.Abs(hitInfo.normal.x) > 0.1f)
					{
						if(hitInfoL.point.y < hitInfo.point.y + 0.02f - cn * (hitInfo.normal.x / hitInfo.normal.y))
						{
							hitExtraL = true;
						}
					}
					else
					{
						hitExtraL = true;
					}
				}
				//hitting a left slope with a higher floor to your left side
				//or just hitting a higher floor to your left side
				if((hitSideR && hitInfoR.normal.x < -0.1 && (!hitDirectCenter || hitInfoR.point.y <= hitInfo.point.y)) || 
				   (hitDirectCenter && hitInfo.normal.x < -0.1) || 
				   (hitDirectCenter && hitSideR && hitInfoR.normal.x >  0.1 && hitInfoR.point.y > hitInfo.point.y))
				{
					if(hitDirectCenter && Mathf.Abs(hitInfo.normal.x) > 0.1f)
					{
						if(hitInfoR.point.y < hitInfo.point.y + 0.02f - cx * (hitInfo.normal.x / hitInfo.normal.y))
						{
							hitExtraR = true;
						}
					}
					else
					{
						hitExtraR = true;
					}
				}

				// hitDirectL/R mark a side slope that lies lower than the centre hit.
				if(hitSideL && hitInfoL.normal.x < -0.1 && hitDirectCenter)
				{
					if(hitInfo.point.y > hitInfoL.point.y)
					{
						hitDirectL = true;
					}
				}
				if(hitSideR && hitInfoR.normal.x >  0.1 && hitDirectCenter)
				{
					if(hitInfo.point.y > hitInfoR.point.y)
					{
						hitDirectR = true;
					}
				}

				//collision with the floor
				if(hitDirectCenter && (hitExtraR || hitExtraL))
				{
					// The first matching case sets the floor: a centre hit with a slope flag, then
					// a flagged side probe extended to the centre, then the capsule, then the
					// centre ray alone.
					miny            = Mathf.Max(miny, hitInfo.point.y);
					hitNormal       = hitInfo.normal;
				}
				else if(hitExtraL && hitSideL)
				{
					miny            = Mathf.Max(miny, hitInfoL.point.y + cp * (hitInfoL.normal.x / hitInfoL.normal.y));
					hitNormal       = hitInfoL.normal;
				}
				else if(hitExtraR && hitSideR)
				{
					miny            = Mathf.Max(miny, hitInfoR.point.y + co * (hitInfoR.normal.x / hitInfoR.normal.y));
					hitNormal       = hitInfoR.normal;
				}
				//both sides capsule cast hit floor
				else if(hitExtraL2)
				{
					miny            = Mathf.Max(miny, hitInfoCapsule.point.y);
					hitNormal       = Vector3.up;
				}
				else
				{
					miny            = Mathf.Max(miny, hitInfo.point.y);
					hitNormal       = hitInfo.normal;
				}

				if(hitSideL && hitInfoL.normal.x < 0.0f)
				{
					if(hitSideR && hitInfoR.normal.x > 0.0f)
					{
						//direct hit on an acute angle, possibly among two slopes, a correction is in need
						hitNormal = Vector3.up;
						manuallySetFloor = true;
					}
				}
			}

			if(hitSideR && hitSideL && (hitInfoL.normal.y <= 0.9f || hitInfoR.normal.y <= 0.9f))
			{
				// The cross product with forward turns the left-to-right hit segment into an
				// upward normal in the xy plane. For example, L - R = (-1, 0, 0) gives (0, 1, 0).
				_floorNormal        = Vector3.Cross(hitInfoL.point - hitInfoR.point, Vector3.forward);
				_floorNormal.Normalize();
				if(hitDirectCenter)
				{
					_floorNormal2   = Vector3.Cross(hitInfo.point - hitInfoR.point, Vector3.forward);
					_floorNormal3   = Vector3.Cross(hitInfoL.point - hitInfo.point, Vector3.forward);
					_floorNormal2.Normalize();
					_floorNormal3.Normalize();
				}
				else
				{
					_floorNormal2   = _floorNormal;
					_floorNormal3   = _floorNormal;
				}
			}
			else
			{
				_floorNormal        = hitNormal;
				_floorNormal2       = _floorNormal;
				_floorNormal3       = _floorNormal;
			}
		}

		// p.y + bmin.y is the box bottom, and this branch runs when it reaches or sinks below the
		// floor.
		if(p.y <= miny - bmin.y)
		{
			// On a flat floor a hole check runs first. If it reports a hole, the method returns at
			// once, skipping the ceiling, wall and squeeze steps and the final position write
			// here.
			if(!manuallySetFloor && hitNormal.y > 0.99f)
			{
				if(SpecialHoleCheck(sizefix))
				{
					return;
				}
			}
			_touchGround        = true;
			if(hitNormal.y > _floorMinYNormal)
			{
				_colY           = 1;
				// Snaps the bottom onto the floor, but only for floors flatter than
				// _floorMinYNormal.
				p.y             = miny - bmin.y;
			}
		}

		if(!isSmall && (_colY == 0 || (!hitExtraL && !hitExtraR && !hitDirectL && !hitDirectL)))
		{
			Vector3 point1      = p + new Vector3(cn + 0.1f, centerExtents.y, 0);
			Vector3 point2      = p + new Vector3(cx - 0.1f, centerExtents.y, 0);
			// A full-width capsule casts up from half height. Only near-horizontal ceilings with
			// |normal.x| below 0.3 limit maxy.
			if(Physics.CapsuleCast(point1, point2, sizefix, Vector3.up, out hitInfo, centerExtents.y, _mask))
			{
				if(Mathf.Abs(hitInfo.normal.x) < 0.3f)
				{
					maxy    = Mathf.Min(maxy, hitInfo.point.y);
				}
			}
		}
		else
		{
			Vector3 point1          = p + new Vector3(cn + 0.1f, centerExtents.y, 0);
			Vector3 point2          = p + new Vector3(cx - 0.1f, centerExtents.y, 0);
			if(hitExtraL)
			{
				// Slope flags shift the ray start on each side by that edge's distance, following
				// the slope.
				point1.y           += -cn;
			}
			if(hitExtraR)
			{
				point2.y           +=  cx;
			}
			if(hitDirectL || hitExtraR)
			{
				point1.y           +=  cn;
			}
			if(hitDirectR || hitExtraL)
			{
				point2.y           += -cx;
			}
			
			// Ray starts never go below the box bottom. Only the ray on the side the player faces
			// (_dir) is cast.
			point1.y                = Mathf.Max(point1.y, p.y + bmin.y);
			point2.y                = Mathf.Max(point2.y, p.y + bmin.y);
			float up_raycast        = centerExtents.y + 0.1f;
			//ExtraCheckUp
			if(_dir < 0.0f && Physics.Raycast(point1, Vector3.up, out hitInfo, up_raycast, _mask))
			{
				maxy = Mathf.Min(maxy, hitInfo.point.y);
			}
			if(_dir > 0.0f && Physics.Raycast(point2, Vector3.up, out hitInfo, up_raycast, _mask))
			{
				maxy = Mathf.Min(maxy, hitInfo.point.y);
			}
		}
			
		bool isOnGround             = false;
		if(p.y >= maxy - bmax.y)
		{
			isOnGround              = true;
			// A floor snap in this call sets _colY to 1, which keeps the ceiling from pushing the
			// box back down.
			if(_colY < 0.5f) //this looks a bit sketchy
			{
				_colY               = -1;
				p.y                 = maxy - bmax.y;
			}
		}

		// Wall capsules run from 0.15 above the bottom to 0.04 below the top. Slope flags raise
		// the low end or lower the high end by the edge distance, so a slope is not read as a
		// wall. They also shift the capsule a quarter of the edge distance off the midpoint.
		float maxBmax               = bmin.y + 0.15f;
		float maxBmin               = bmin.y + 0.15f;
		float minBmax               = bmax.y - 0.04f;
		float minBmin               = bmax.y - 0.04f;
		float cr2                   = cm;
		float cf2                   = cm;

		// With a rising floor to the right and a ceiling contact, a short ray at bottom height
		// from 0.3 left of p stops x at a right-hand hit.
		if(isOnGround && hitExtraR && Physics.Raycast(p + new Vector3(-0.3f, bmin.y, 0.0f), new Vector3(1.0f, 0.0f, 0.0f), out hitInfo, 0.4f, _mask))
		{
			p.x             = Mathf.Min(hitInfo.point.x, p.x);
			_colX           = -1;
		}
		if(hitExtraR)
		{
			maxBmax            = bmin.y + Mathf.Abs(cx) + 0.15f;
			cf2                = cm + cx * 0.25f;
		}
		if(hitDirectR || hitExtraL)
		{
			minBmax            = bmax.y - Mathf.Abs(cx) - 0.04f;
			cf2                = cm + cx * 0.25f;
		}
		if(isOnGround && hitExtraL && Physics.Raycast(p + new Vector3(0.3f, bmin.y, 0.0f), new Vector3(-1.0f, 0.0f, 0.0f), out hitInfo, 0.4f, _mask))
		{
			p.x             = Mathf.Max(hitInfo.point.x, p.x);
			_colX           = 1;
		}
		if(hitExtraL)
		{
			maxBmin            = bmin.y + Mathf.Abs(cn) + 0.15f;
			cr2                = cm + cn * 0.25f;
		} 
		if(hitDirectL || hitExtraR)
		{
			minBmin            = bmax.y - Mathf.Abs(cn) - 0.04f;
			cr2                = cm + cn * 0.25f;
		}

		// When raising the low end passes the high end, both ends meet, so the capsule never
		// inverts.
		if(minBmax < maxBmax)
		{
			minBmax = maxBmax;
		}
		if(minBmin < maxBmin)
		{
			minBmin = maxBmin;
		}

		RaycastHit hitRaycastCapsleCast = new RaycastHit();
		// Each wall capsule casts from its x outward by the distance from the midpoint to that
		// edge.
		if(Physics.CapsuleCast(p + new Vector3(cr2, maxBmin, 0.0f), p + new Vector3(cr2, minBmin, 0.0f), sizefix, Vector3.left, out hitRaycastCapsleCast, Mathf.Abs(cm - cn), _mask))
		{
			maxxl = Mathf.Max(maxxl, hitRaycastCapsleCast.point.x);
		}
		if(Physics.CapsuleCast(p + new Vector3(cf2, maxBmax, 0.0f), p + new Vector3(cf2, minBmax, 0.0f), sizefix, Vector3.right, out hitRaycastCapsleCast, Mathf.Abs(cm - cx), _mask))
		{
			minxr = Mathf.Min(minxr, hitRaycastCapsleCast.point.x);
		}

		// The 0.01 tolerance makes a box just touching a wall count as in contact.
		if(p.x <= maxxl - bmin.x + 0.01f)
		{
			p.x = Mathf.Max( maxxl - bmin.x, p.x);
			_colX = 1;
		}
		if(p.x >= minxr - bmax.x - 0.01f)
		{
			p.x = Mathf.Min( minxr - bmax.x, p.x);
			_colX = -1;
		}

		// Fires only when both opposing contacts were found, because the ±10000 sentinels leave a
		// large gap. The move is then undone to the start position.
		if(maxy - miny <= 0.65f || minxr - maxxl <= 0.65f)
		{
			Debug.Log("squeeze!");
			Debug.Log("maxX: " + minxr + " minX " + maxxl);
			Debug.Log("maxY: " + maxy + " minY " + miny);
			Debug.Log("bounds: " + bmax + "  - " + bmin);
			p = oldPos;
			_deathSqueeze = true;
		}

		// The feet height is stored for the ethereal filtering in the next call.
		_feetHeight = p.y + 0.05f;
		_aabb._position = p + _offset;
	}

	public bool HeelHackFall()
	{
		return _heelHackFall;
	}
	public bool CheckNarrowHole()
	{
		return _narrowHole;
	}

	/// <summary>
	/// Runs only when the box meets a flat floor. It returns true when it has changed the bounds or
	/// position itself, and the caller then returns. _heelHackFall and _narrowHole report what it
	/// found.
	/// </summary>
	public bool SpecialHoleCheck(float capsuleSize)
	{
		_narrowHole                 = false;
		Vector3 bmin;
		Vector3 bmax;
		GetBounds(out bmin, out bmax);

		float cx                    = bmax.x;
		float cn                    = bmin.x;

		// Boxes narrower than _maxWidth skip the check. For example, with width 1.0, _dir > 0 and
		// edges -0.5 and 0.5, cn becomes max(-0.25, -0.3) = -0.25.
		if(cx - cn < _maxWidth)
		{
			return false;
		}

		if(_dir > 0)
		{
			cn                      = Mathf.Max(cn + 0.25f, cx - _maxWidth);
		}
		else
		{
			cx                      = Mathf.Min(cx - 0.25f, cn + _maxWidth);
		}

		Vector3 p                   = _aabb._position - _offset;
		float yheight               = bmax.y * 0.3f;
		float rayHitSize            = 0.5f;

		Vector3 raytestl            = p + Vector3.right * (cn - 0.2f) + Vector3.up * yheight;
		Vector3 raytestr            = p + Vector3.right * (cx + 0.2f) + Vector3.up * yheight;
		
		bool hitraycastl            = Physics.Raycast(raytestl, Vector3.down, yheight + rayHitSize, _mask);
		bool hitraycastr            = Physics.Raycast(raytestr, Vector3.down, yheight + rayHitSize, _mask);
		// Floor must be found within 0.5 below the bottom, 0.2 beyond each edge of the narrowed
		// span, so the gap has ground on both sides.
		if(!hitraycastl || !hitraycastr)
		{
			return false;
		}

		RaycastHit hitInfo;
		bool hitInFloor             = EtherealAwareCapsuleCast(p + new Vector3(cn, bmax.y * 0.3f, 0), p + new Vector3(cx, bmax.y * 0.3f, 0), capsuleSize, Vector3.down, out hitInfo, bmax.y * 0.3f + 0.2f);
		
		if(!hitInFloor)
		{
			// SetBounds changes the box itself, moving the trailing edge to the narrowed span so
			// the box can drop into the gap.
			if(_player.IsOnGround() || (bmax.x - bmin.x) > 1.3f) //only small hacks can get through small holes
			{
				_heelHackFall       = true;

				if(_dir > 0)
				{
					_colX           = -1;
					bmin.x          = cn;
					SetBounds(bmin, bmax);
					return true;
				}
				else if(_dir < 0)
				{
					_colX           = 1;
					bmax.x          = cx;
					SetBounds(bmin, bmax);
					return true;
				}
			}
			_narrowHole             = false;
			// In the air, a ray from 0.2 below the bottom along _dir finds a wall. If the wall is
			// within 0.3 of the leading edge, x is pinned so that edge meets it. For example, a
			// hit at 5.2 with cx 0.5 limits p.x to 4.7.
			if(!_player.IsOnGround() && Physics.Raycast(_aabb._position - _offset + new Vector3(0.0f, bmin.y - 0.2f, 0.0f), Vector3.right * _dir, out hitInfo, bmax.x - bmin.x, _mask))
			{
				if(_dir > 0)
				{
					if(hitInfo.point.x < p.x + bmax.x + 0.3f)
					{
						_colX     = -1;
						p.x       = Mathf.Min(hitInfo.point.x - cx, p.x);
						_aabb._position = p + _offset;
						_narrowHole = true;
						return true;
					}
				}
				else if(_dir < 0)
				{
					if(hitInfo.point.x > p.x + bmin.x - 0.3f)
					{
						_colX     = 1;
						p.x       = Mathf.Max(hitInfo.point.x - cn, p.x);
						_aabb._position = p + _offset;
						_narrowHole = true;
						return true;
					}
				}

			}
		}

		// A second pass repeats the floor capsule across the full, unnarrowed width.
		cx                          = bmax.x;
		cn                          = bmin.x;

		hitInFloor                  = EtherealAwareCapsuleCast(p + new Vector3(cn, bmax.y * 0.3f, 0), p + new Vector3(cx, bmax.y * 0.3f, 0), capsuleSize, new Vector3(0.0f, -1.0f, 0.0f), out hitInfo, bmax.y * 0.3f + 0.2f);
		
		if(!hitInFloor && _player.IsOnGround())
		{
			_heelHackFall           = true;
			if(_dir < 0)
			{
				_colX               = -1;
				bmin.x              = cn;
				SetBounds(bmin, bmax);
				return true;
			}
			else if(_dir > 0)
			{
				_colX               = 1;
				bmax.x              = cx;
				SetBounds(bmin, bmax);
				return true;
			}
		}
	
		// False lets WorldCollision snap onto the floor as usual.
		return false;
	}
}
