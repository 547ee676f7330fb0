/*
 * Pushes a 2D axis-aligned box out of world geometry, and out of other boxes of this type, once
 * per frame. WorldCollision sweeps from the last resolved position to the current one in sub-steps
 * and calls ResolveCollision at each sample. ResolveCollision measures free space around a point
 * with raycasts (RaycastAABB, or RaycastAABBMulti for boxes wider or taller than two units). It
 * also uses boxes already resolved this frame, held in a static registry, then tries push-out
 * candidates through RefinePosition, which recurses back into ResolveCollision at most three
 * levels deep. The sweep reads and writes _aabb, _lastPosition and _lastFrame. When no resolution
 * succeeds, the object is flagged crushed and its box position is left where it was.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CollisionAABB : Collision
{
    /// <summary>
    /// Upper limit on how far one sweep sub-step may move along either axis. MultiRaycastHit also
    /// uses it as its ray back-off and as its normal threshold.
    /// </summary>
    private const float MinStepSize = 0.1f;
    //Value equal to approximately 1/sqrt(2) = 1/sqrt(1+1)
    private const float dLen = 0.70710677f;

    /// <summary>
    /// Set by the Teleport setter. It makes the next WorldCollision skip the sweep and lets
    /// GetMaxOverlap return the full extents; WorldCollision clears it at the end.
    /// </summary>
    private bool _teleport = false;
    /// <summary>
    /// True when this object's own collider sits on a layer inside _mask. WorldCollision then
    /// disables that collider while it casts, so the object's casts, which use the same mask,
    /// cannot hit the object itself.
    /// </summary>
    private bool _deactivateCollider = false;

    /// <summary>
    /// Centre of the bounds given to SetBounds, relative to the object origin; _aabb._position
    /// already includes it.
    /// </summary>
    protected Vector3 _offset = Vector3.zero;
    /// <summary>
    /// Current world box: the centre in _position and the half sizes in _extents, with z forced to
    /// 0 on the position.
    /// </summary>
    protected BVAABB _aabb;

    /// <summary>
    /// Frame of the last SetBoundingVolume or WorldCollision. Sweeping only happens when
    /// WorldCollision runs in the very next frame.
    /// </summary>
    protected int _lastFrame = -2;
    /// <summary>
    /// NaN marks "not set yet", and SetBounds checks for it. Otherwise this is the resolved
    /// position the next sweep starts from.
    /// </summary>
    protected Vector3 _lastPosition = new Vector3(float.NaN, float.NaN, float.NaN);

    protected Collider _collider;

    /// <summary>
    /// Added to horizontal push-out depths in ResolveCollision.
    /// </summary>
    private float _bonusEpsilon = 0.0f;
    /// <summary>
    /// Added to the 0.75 factor in GetMaxOverlap, which widens how far a resolved position may move
    /// from a sample.
    /// </summary>
    private float _bonusOverlap = 0.0f;

    /// <summary>
    /// Creates a collision object from a GameObject with a Collider.
    /// </summary>
    /// <param name="o">GameObject to base the collision object on.</param>
    /// <param name="bv">World collider bounding box</param>
    public CollisionAABB(GameObject o, BVAABB bv) : base(o)
    {
        // The collider comes from the object itself, or else from a child named "_Collision". If
        // neither has one, _collider stays null and _deactivateCollider stays false.
        if (o.collider != null)
        {
            _collider = o.collider;
        }
        else
        {
            Transform t = o.transform.FindChild("_Collision");
            if(t != null)
            {
                if (t.collider != null)
                    _collider = t.collider;
            }
        }

        // SetBoundingVolume runs first so _lastFrame and _lastPosition are set. SetBounds then
        // forces a unit box: min -0.5 and max 0.5 give extents 0.5 on every axis and an offset of
        // zero.
        SetBoundingVolume(bv);
        SetBounds(Vector3.one * -0.5f, Vector3.one * 0.5f);

        // Tests the collider layer's bit against _mask; layer 3 checks bit value 8.
        _deactivateCollider = _collider != null && (1 << _collider.gameObject.layer & _mask) > 0;
    }

    /// <summary>
    /// Creates a collision object from a rigidbody with a specified bounding volume and Collider.
    /// </summary>
    /// <param name="body">Rigidbody to base the collision object on.</param>
    /// <param name="bv">World collider bounding box</param>
    /// <param name="collider">Collider for collisions with the predefined mask</param>
    public CollisionAABB(Rigidbody body, BVAABB bv, Collider collider) : base(body)
    {
        // This constructor leaves _deactivateCollider false, so the given collider is never
        // switched off during WorldCollision.
        SetBoundingVolume(bv);
        SetBounds(Vector3.one * -0.5f, Vector3.one * 0.5f);
        _collider = collider;
    }

    /// <summary>
    /// Frame the registry was last cleared in. The first WorldCollision of a new frame empties the
    /// registry.
    /// </summary>
    private static int _interCollisionRegistryFrame = 0;
    /// <summary>
    /// Objects whose WorldCollision succeeded in the current frame. ResolveCollision treats those
    /// on masked layers as obstacles, so objects processed later in a frame collide with earlier
    /// ones, but not the reverse.
    /// </summary>
    private static HashSet<CollisionAABB> _interCollisionRegistry = new HashSet<CollisionAABB>();

    /// <summary>
    /// Any assigned value, even false, turns teleport on. It also resets _lastFrame and
    /// _lastPosition to the current box.
    /// </summary>
    public bool Teleport
    {
        set
        {
            _teleport = true;
            SetBoundingVolume(_aabb);
        }
    }

    /// <summary>
    /// Only stores the values; they take effect in the next resolution.
    /// </summary>
    public void SetBonus(float epsilon, float overlap)
    {
        _bonusEpsilon = epsilon;
        _bonusOverlap = overlap;
    }

    /// <summary>
    /// Sets the bounding volume of the collision object.
    /// </summary>
    /// <param name="bv">World collider bounding box</param>
    public void SetBoundingVolume(BVAABB bv)
    {
        // Whatever position is set here becomes the starting point of the next frame's sweep.
        _aabb = bv;

        //Make sure collider is 2D
        _aabb._position.z = 0.0f;

        _lastFrame = Time.frameCount;
        // Copied after the z reset, so the sweep's direction never has a z part from this source.
        _lastPosition = _aabb._position;
    }

    //Returns a refernce to the bounding volume
    public BVAABB GetBoundingVolume()
    {
        return _aabb;
    }

    /// <summary>
    /// Retrieves the collider's origin offset from its Transform, used for collision calculations.
    /// </summary>
    /// <returns>Collider origin offset from Transform.</returns>
    public Vector3 GetOffset()
    {
        return _offset;
    }

    /// <summary>
    /// Sets the bounds of the collision object.
    /// </summary>
    /// <param name="min">Min extent</param>
    /// <param name="max">Max extent</param>
    public void SetBounds(Vector3 min, Vector3 max)
    {
        //Extents, therefore half
        _aabb._extents = (max - min) * 0.5f;
        //Make sure collider is 2D
        _aabb._extents.z = Mathf.Max(_aabb._extents.z, 0.5f);

        // Example: min (0,0,0) and max (1,2,0) give extents (0.5,1,0.5) after the z clamp and an
        // offset of (0.5,1,0).
        Vector3 offsetNew = (max + min) * 0.5f;
        // Only the change in offset is applied, so calling SetBounds twice with the same bounds
        // leaves the position unchanged.
        _aabb._position += offsetNew - _offset;
        // _lastPosition is shifted by the same amount, so a bounds change does not look like
        // motion to the next sweep.
        if (float.IsNaN(_lastPosition.x))
            _lastPosition = _aabb._position - offsetNew;
        else
            _lastPosition += offsetNew - _offset;
        _offset = offsetNew;
    }

    public void GetBounds(out Vector3 min, out Vector3 max)
    {
        // The reverse of SetBounds for x and y. z can come back larger than it was set, because
        // SetBounds clamps the z extent to at least 0.5.
        min = -_aabb._extents + _offset;
        max = _aabb._extents + _offset;
    }

    /// <summary>
    /// The maximum amount two world colliders can overlap before being considered a collision.
    /// </summary>
    /// <returns>X and Y scalar scales for vector overlap.</returns>
    protected virtual Vector2 GetMaxOverlap()
    {
        //Full teleport means full extents
        if (_teleport)
        {
            // Lets a resolved position move up to a whole half size away from the sample.
            return new Vector2(_aabb._extents.x, _aabb._extents.y);
        }

        // Example: extents (0.5,0.5) with no bonus give (0.375,0.375). RefinePosition rejects any
        // candidate at that distance or farther on an axis.
        return new Vector2(_aabb._extents.x * (0.75f + _bonusOverlap), _aabb._extents.y * (0.75f + _bonusOverlap));
    }

    /// <summary>
    /// Performs collision detection with world geometry. This is the core function of WorldCollider classes.
    /// </summary>
    public override void WorldCollision()
    {
        if (_deactivateCollider)
        {
            // Turned back on after resolution, before the crushed check.
            _collider.enabled = false;
        }
        
        // Clears the registry only once per frame, on the first WorldCollision call in it.
        if(_interCollisionRegistryFrame != Time.frameCount)
        {
            _interCollisionRegistry.Clear();
            _interCollisionRegistryFrame = Time.frameCount;
        }
        
        // Reads inverted: true means no resolution has succeeded yet, and if it is still true at
        // the end, the object counts as crushed. ch receives ResolveCollision's crush flag but is
        // not read afterwards.
        bool inSuccess = true;
        bool ch = false;

        // Starts at the requested position. This is also the input for the teleport path.
        CollisionResolutionResult _result = new CollisionResolutionResult();
        _result._position = _aabb._position;

        //No teleportation, generate raycasts

        if (_lastFrame + 1 == Time.frameCount && !_teleport)
        {
            // Sweep path: the previous update was last frame and no teleport is pending.
            _lastFrame = Time.frameCount;

            // Motion to split into samples, from the last resolved position to the requested one.
            Vector3 dirBegin = (_result._position - _lastPosition);
            // For a box with extents 0.1, the maximum overlap is 0.075, so the step drops below
            // MinStepSize to 0.075.
            float stepX = Mathf.Min(MinStepSize, GetMaxOverlap().x);
            float stepY = Mathf.Min(MinStepSize, GetMaxOverlap().y);
            
            // Fraction of the motion per sample, chosen so neither axis moves more than its step.
            // Example: motion (0.5,0.02) with steps 0.1 gives x 0.2 and y 1, so the ratio is 0.2
            // and samples fall at 0.2, 0.4 … 1.0. With zero motion the ratio is 1, which gives one
            // sample at the end.
            float stepRatio = Mathf.Min((stepX / Mathf.Max(Mathf.Abs(dirBegin.x), stepX)), 
                                        (stepY / Mathf.Max(Mathf.Abs(dirBegin.y), stepY)));

            float progressFrom = Mathf.Min(1.0f, stepRatio);
            // The cursor starts at the first sample. The first loop pass adds a delta of 0, so
            // that sample is resolved where it is.
            Vector3 posCursor = _lastPosition + progressFrom * dirBegin;

            // Min keeps the last sample exactly at 1. Without the break at 1 below, the loop would
            // repeat there forever.
            for (float progressTo = progressFrom; progressTo <= 1.0f; progressTo = Mathf.Min(1.0f, progressTo + stepRatio))
            {
                CollisionResolutionResult result = new CollisionResolutionResult();
                float progressDelta = progressTo - progressFrom;

                //Start previous hit point, end sample projected position
                progressFrom = progressTo;

                posCursor += progressDelta * dirBegin;
                result._position = posCursor;

                // True when the sample was free or could be pushed free; false when it was
                // crushed.
                if (ResolveCollision(ref result, ref ch, 0))
                {
                    //Fill in the destination axis if its 0
                    if (result._colX == 0) result._colX = _result._colX;
                    // Contact flags found by earlier samples carry over when this sample reports
                    // none on an axis.
                    if (result._colY == 0) result._colY = _result._colY;

                    _result = result;

                    // At least one sample resolved, so the fallback and the crushed state are
                    // skipped.
                    inSuccess = false;

                    // After the first sample, a resolved position that moved more than 1.5 times
                    // this sub-step's travel on either axis stops the sweep, keeping the result
                    // reached so far instead of sampling further from a displaced cursor.
                    if (progressDelta > 0.0f)
                    {
                        //If there is a big jump, something's horribly wrong.
                        if (Mathf.Abs(posCursor.x - _result._position.x) > Mathf.Abs((progressDelta * dirBegin).x) * 1.5f ||
                            Mathf.Abs(posCursor.y - _result._position.y) > Mathf.Abs((progressDelta * dirBegin).y) * 1.5f)
                        {
                            break;
                        }
                    }
                    // Later samples continue from the pushed-out position rather than the straight
                    // path.
                    posCursor = _result._position;
                }
                else
                {
                    // A crushed sample ends the sweep. _result keeps the last good sample, and if
                    // the first sample failed, the fallback below runs.
                    break;
                }

                //Edge-case: Trigger this to properly update values
                if (progressTo == 1.0f)
                    break;
            }

            //Fallback to non-sampled calculation
            if (inSuccess)
            {
                // Resolves once from the last good position instead of the requested one.
                _result._position = _lastPosition;
                inSuccess = !ResolveCollision(ref _result, ref ch, 0);
            }

            //Neutralize the axes
            if (_result._colX == 0.0f)
            {
                // With no x contact, the requested x is taken directly, which undoes any sideways
                // drift from resolving along the path.
                _result._position.x = _aabb._position.x;
            }
            if (_result._colY == 0.0f)
            {
                _result._position.y = _aabb._position.y;
            }
        }
        else
        {
            // Teleport or missed frame: resolve once at the requested position. _teleport stays
            // true during that call, so candidates may move by the full extents.
            _teleport = true;
            inSuccess = !ResolveCollision(ref _result, ref ch, 0);
            _lastFrame = Time.frameCount;
        }
        
        // Teleport lasts one WorldCollision call.
        _teleport = false;

        if (_deactivateCollider)
        {
            _collider.enabled = true;
        }

        if (inSuccess)
        {
            // Nothing is written back: the box, _lastPosition and the contact fields keep their
            // previous values.
            Debug.Log("Resolution failed: crushed!");
            this._isCrushed = true;
        }
        else
        {
            // Only objects that resolved enter the registry, so a crushed object does not block
            // others this frame.
            if (!_interCollisionRegistry.Contains(this))
                _interCollisionRegistry.Add(this);

            _colX = _result._colX;
            _colY = _result._colY;
            _floorNormal = _result._floorNormal;
            // 1 means the box was pushed up, off something below. This method sets _touchGround
            // but never clears it.
            if (_colY == 1)
            {
                _touchGround = true;
            }
            // The result becomes both the box position and the start of the next frame's sweep.
            _aabb._position = _result._position;
            _lastPosition = _result._position;
            this._isCrushed = false;
        }
        
    }

    //Resolves a collision by raycasting
    protected virtual bool ResolveCollision(ref CollisionResolutionResult result, ref bool crush, int iterationCount)
    {
        // Nothing nearby, nothing to resolve
        if (Physics.OverlapSphere(result._position, Mathf.Sqrt(2.0f) * Mathf.Max(_aabb._extents.x, _aabb._extents.y), _mask).Length == 0)
        {
            // The sphere reaches the box corners (√2 times the larger half size). With nothing
            // nearby, the result returns as free with its contact flags untouched.
            return true;
        }
        
        // Kept unchanged so the direction flags at the end can compare the final position with the
        // sample.
        Vector3 originalPosition = result._position;
        Vector3 basePosition = originalPosition;
        bool colR = false;
        bool colL = false;
        bool colU = false;
        bool colD = false;
                
        //Lower extents for raycasting (-0.05 units), otherwise we encounter raycast misses and vertical clipping
        Vector3 extentsInset = _aabb._extents - Vector3.one * 0.05f;
        // Rays reach 0.05 past the true box edge. The inset size decides which hits count as
        // beside the box rather than at its corners.
        Vector3 extentsInsetMax = _aabb._extents + Vector3.one * 0.05f;
        
        Vector2 minPos, maxPos;

        // minPos and maxPos become the nearest blocking surfaces on each side. Where nothing is
        // hit, they stay at the outer extents.
        RaycastAABB(originalPosition, new Vector2(Mathf.Abs(extentsInset.x), Mathf.Abs(extentsInset.y)), 
            new Vector2(Mathf.Abs(extentsInsetMax.x), Mathf.Abs(extentsInsetMax.y)),
            out minPos, out maxPos, out result._floorNormal);
        
         //Fix collisions with inter-collision registry

        // The registry is tested at the sample, so the box stands there for the loop.
        Vector3 storedPosition = _aabb._position;
        _aabb._position = originalPosition;
        // Only other objects whose collider layer is in _mask count, and the object never blocks
        // itself.
        foreach (CollisionAABB co in _interCollisionRegistry)
        {
            if (co._collider != null && (1 << co._collider.gameObject.layer & _mask) > 0 && co != this)
            {
                if (co._aabb.Intersects(_aabb))
                {
                    int axis;

                    // Separation runs along the axis where the centres are farther apart relative
                    // to their combined half sizes. Example: dx 0.2 over 1.0 gives 0.2, dy 0.8
                    // over 1.0 gives 0.8, so the axis is vertical.
                    bool verticalEvenBetter = Mathf.Abs(_aabb._position.x - co._aabb._position.x) / (_aabb._extents.x+co._aabb._extents.x) < 
                                    Mathf.Abs(_aabb._position.y - co._aabb._position.y) / (_aabb._extents.y + co._aabb._extents.y);

                    if (verticalEvenBetter)
                        axis = 1;
                    else
                        axis = 0;
                    
                    // If this box is on the greater side, the other box's far face becomes the
                    // lower bound; otherwise its near face caps the upper bound.
                    if (_aabb._position[axis] > co._aabb._position[axis])
                    {
                        //Grab our min extent
                        minPos[axis] = Mathf.Max(co._aabb._position[axis] + co._aabb._extents[axis], minPos[axis]);
                    }
                    else
                    {
                        //Grab our max extent
                        maxPos[axis] = Mathf.Min(co._aabb._position[axis] - co._aabb._extents[axis], maxPos[axis]);
                    }
                }
            }
        }
        // Restores the box, since ResolveCollision must not move it.
        _aabb._position = storedPosition;

        // Penetration depths past each bound, and their names point at the blocking side. Example:
        // inset 0.45 with a wall hit at 0.3 left of centre gives overlapMaxL 0.15, which is a push
        // of +0.15 in x. The D and U depths come from the ceiling and the floor.
        float overlapMaxL = extentsInset.x - Mathf.Max(0.0f, originalPosition.x - minPos.x);
        float overlapMaxR = extentsInset.x - Mathf.Max(0.0f, maxPos.x - originalPosition.x);
        float overlapMaxD = extentsInset.y - Mathf.Max(0.0f ,maxPos.y - originalPosition.y);
        float overlapMaxU = extentsInset.y - Mathf.Max(0.0f, originalPosition.y - minPos.y); 

        //Better diamonds        
        float diamondEpsilonX = (extentsInset.x - extentsInsetMax.x)*0.75f;
        float diamondEpsilonY = (extentsInset.y - extentsInsetMax.y)*0.75f;
        
        // The checks run in order, so a touch on the right overrides a left one in _colX, and a
        // floor overrides a ceiling in _colY.
        if (overlapMaxL > diamondEpsilonX)
        {
            result._colX = 1;
            if (overlapMaxL > 0)
            {
                colR = true;
                // Only horizontal depths get _bonusEpsilon.
                overlapMaxL = Mathf.Max(0.0f, overlapMaxL + _bonusEpsilon);
            }
        }
        if (overlapMaxR > diamondEpsilonX)
        {
            result._colX = -1;
            if (overlapMaxR > 0)
            {
                colL = true;
                overlapMaxR = Mathf.Max(0.0f, overlapMaxR + _bonusEpsilon);
            }
        }
        if (overlapMaxD > diamondEpsilonY)
        {
            result._colY = -1;
            if (overlapMaxD > 0)
            {
                colU = true;
                overlapMaxD = Mathf.Max(0.0f, overlapMaxD);
            }
        }
        if (overlapMaxU > diamondEpsilonY)
        {
            result._colY = 1;
            if (overlapMaxU > 0)
            {
                colD = true;
                overlapMaxU = Mathf.Max(0.0f, overlapMaxU);
            }
        }

        // Fast-path for constrainted collisions
        if (!colR &&
            !colL &&
            !colD &&
            !colU)
        {
            // Touching but not penetrating: the position stays as it is, and the contact flags set
            // above are kept.
            return true;
        }
        // Depth limit for the recursion through RefinePosition. The first call is 0, so at most
        // three nested levels try candidates.
        if (iterationCount >= 3)
        {
            //Otherwise, crushed
            crush = true;
            return false;
        }

        //Do a promising position pre-scan for the least traveling position

        CollisionResolutionResult closestResult = new CollisionResolutionResult();
        // The fallback starts from the sample if no candidate is accepted.
        closestResult._position = basePosition;
        float closestDistance = float.PositiveInfinity;

        // Up to five rounds with a growing margin ep, from 0.00125 to 0.00625. Once any candidate
        // is accepted, closestDistance is finite and the remaining rounds do nothing.
        for (int overlapMul = 1; overlapMul < 6; overlapMul++)
        {
            if (float.IsInfinity(closestDistance))
            {
                float ep = 0.05f * overlapMul * 0.025f;
                
                // Floor only: try straight up, plus diagonal moves when a wall also penetrates.
                if (colD && !colU)
                {
                    RefinePosition(originalPosition, new Vector3(originalPosition.x, originalPosition.y + overlapMaxU + ep, originalPosition.z), 
                        ref closestResult, ref closestDistance, iterationCount);
                    
                    if (colL)
                    {
                        RefinePosition(originalPosition, new Vector3(originalPosition.x - overlapMaxR - ep, originalPosition.y + overlapMaxU + ep, originalPosition.z), 
                            ref closestResult, ref closestDistance, iterationCount);
                    }
                    if (colR)
                    {
                        RefinePosition(originalPosition, new Vector3(originalPosition.x + overlapMaxL + ep, originalPosition.y + overlapMaxU + ep, originalPosition.z), 
                            ref closestResult, ref closestDistance, iterationCount);
                    }
                }

                // Ceiling only: the same moves, pushing down.
                if (colU && !colD)
                {
                    RefinePosition(originalPosition, new Vector3(originalPosition.x, originalPosition.y - overlapMaxD - ep, originalPosition.z), 
                        ref closestResult, ref closestDistance, iterationCount);
                    if (colL)
                    {
                        RefinePosition(originalPosition, new Vector3(originalPosition.x - overlapMaxR - ep, originalPosition.y - overlapMaxD - ep, originalPosition.z), 
                            ref closestResult, ref closestDistance, iterationCount);
                    }
                    if (colR)
                    {
                        RefinePosition(originalPosition, new Vector3(originalPosition.x + overlapMaxL + ep, originalPosition.y - overlapMaxD - ep, originalPosition.z), 
                            ref closestResult, ref closestDistance, iterationCount);
                    }
                }

                // A wall on one side only. When both walls penetrate, no horizontal-only candidate
                // is tried.
                if (colL && !colR)
                {

                    RefinePosition(originalPosition, new Vector3(originalPosition.x - overlapMaxR - ep, originalPosition.y, originalPosition.z), 
                        ref closestResult, ref closestDistance, iterationCount);
                }

                if (colR && !colL)
                {

                    RefinePosition(originalPosition, new Vector3(originalPosition.x + overlapMaxL + ep, originalPosition.y, originalPosition.z), 
                        ref closestResult, ref closestDistance, iterationCount);
                }
            }
        }
        
        //If we still got nothing ... well, to hell with nice solutions, I guess.
        if (float.IsInfinity(closestDistance))
        {
            // No candidate fit. A total depth over 0.05 on opposite sides means the box is
            // squeezed and crushed. Example: depths of 0.02 left and 0.04 right sum to 0.06, which
            // is crushed.
            if (overlapMaxL + overlapMaxR > 0.05f ||
                overlapMaxD + overlapMaxU > 0.05f)
            {
                Debug.Log("No valid position found!");
                Debug.Log("Two side overlap crush! up "+overlapMaxD+" down "+overlapMaxU+" left "+overlapMaxL+" right "+
                    overlapMaxR+" at: "+originalPosition);
                crush = true;
                return false;
            }
            else
            {
                // A small overlap is nudged out directly. Example: L 0.02 and R 0.01 give a shift
                // of +0.02 in x, because the left check wins.
                Vector3 positionDelta = Vector3.zero;
                if (overlapMaxL > 0.0f)
                {
                    positionDelta.x = overlapMaxL;
                }
                else if (overlapMaxR > 0.0f)
                {
                    positionDelta.x = -overlapMaxR;
                }

                if (overlapMaxD > 0.0f)
                {
                    positionDelta.y = -overlapMaxD;
                }
                else if (overlapMaxU > 0.0f)
                {
                    positionDelta.y = overlapMaxU;
                }

                //We may be off-sampling here for setting floorNormal
                closestResult = result;

                // This keeps result's contact flags and floor normal, but the flags are
                // overwritten just below.
                closestResult._position = originalPosition + positionDelta;
            }
        }

        //Calculate collision directions

        if (basePosition.y < closestResult._position.y)
            closestResult._colY = 1;
        else if (basePosition.y > closestResult._position.y)
            closestResult._colY = -1;
        else closestResult._colY = 0;

        // Both flags come from the actual move: 1 means pushed toward positive, −1 toward
        // negative, and 0 means not moved on that axis.
        if (basePosition.x < closestResult._position.x)
            closestResult._colX = 1;
        else if (basePosition.x > closestResult._position.x)
            closestResult._colX = -1;
        else closestResult._colX = 0;

        //We're done here
        result = closestResult;
        // Writing false to crush is the only change this makes for the caller.
        crush = false;
        return true;
    }

    //Attempts to raycast adjust our position to a sampled position 
    bool RefinePosition(Vector3 basePosition, Vector3 samplePosition, ref CollisionResolutionResult closestResult, 
        ref float closestDistance, int iterationCount)
    {
        // Resolves the candidate one level deeper, then keeps it only if it stays within
        // GetMaxOverlap of the sample on both axes and scores lowest so far. x is weighted 1.5, so
        // (0.1,0) scores 0.15 and loses to (0,0.12) at 0.12. The nested crush flag is not used.
        CollisionResolutionResult promisingResult = new CollisionResolutionResult();
        bool iceCrushed = false;
        promisingResult._position = samplePosition;
        if (ResolveCollision(ref promisingResult, ref iceCrushed, iterationCount + 1))
        {
            Vector3 delta = basePosition - promisingResult._position;

            if (Mathf.Abs(delta.x) < GetMaxOverlap().x)
            {
                if (Mathf.Abs(delta.y) < GetMaxOverlap().y)
                {
                    float distance = Mathf.Abs(delta.x) * 1.5f + Mathf.Abs(delta.y);

                    if (distance < closestDistance)
                    {
                        closestResult = promisingResult;
                        closestDistance = distance;
                        return true;
                    }
                }
            }

        }

        return false;
    }

    void RaycastAABB(Vector3 center, Vector2 extentsMin, Vector2 extentsMax, out Vector2 minPos, out Vector2 maxPos, 
        out Vector3 floorNormal)
    {
        // For voluminous objects, we require a more precise approach
        if (extentsMax.x > 1.0f || extentsMax.y > 1.0f)
        {
            // Larger boxes need rays along their whole outline, not just to the corners and
            // mid-edges.
            RaycastAABBMulti(center, extentsMin, extentsMax, out minPos, out maxPos, out floorNormal);
            return;
        }
        
        // Bounds start at the outer extents, so a side with no accepted hit reports no
        // penetration.
        minPos.x = center.x - extentsMax.x;
        minPos.y = center.y - extentsMax.y;
        maxPos.x = center.x + extentsMax.x;
        maxPos.y = center.y + extentsMax.y;
        floorNormal = Vector3.zero;

        // Despite its name, this is the length of extentsMax, so (dLenX, dLenY) is the unit
        // direction toward the outer corner.
        float distSq = extentsMax.magnitude;
        float dLenX = extentsMax.x / distSq;
        float dLenY = extentsMax.y / distSq;

        RaycastHit rh;

        // ########
        // # Left # -------------------------------------------------------------------
        // ########
        if (DoubleRaycast(center, new Vector3(-1.0f, 0.0f, 0.0f), out rh, extentsMax.x, _mask))
        {
            // Discard non-collisions
            if (rh.normal.x > 0.7f)
            {
                //Discard "breezing" against walls or floors
                if (Mathf.Abs(rh.point.y - center.y) < extentsMin.y)
                {
                    // A left wall counts only if its normal points mostly right and the hit lies
                    // within the inset height; edges grazed at the corners do not count. Max keeps
                    // the nearest wall.
                    minPos.x = Mathf.Max(rh.point.x, minPos.x);
                }
            }
        }
        // #########
        // # Right # ------------------------------------------------------------------
        // #########
        if (DoubleRaycast(center, new Vector3(1.0f, 0.0f, 0.0f), out rh, extentsMax.x, _mask))
        {
            // Discard non-collisions
            if (-rh.normal.x > 0.7f)
            {
                if (Mathf.Abs(rh.point.y - center.y) < extentsMin.y)
                {
                    // Same filter, mirrored for walls on the right.
                    maxPos.x = Mathf.Min(rh.point.x, maxPos.x);
                }
            }
        }
        // #######
        // # Top # ---------------------------------------------------------------------
        // #######
        if (DoubleRaycast(center, new Vector3(0.0f, 1.0f, 0.0f), out rh, extentsMax.y, _mask))
        {
            if (-rh.normal.y > 0.7f)
            {
                if (Mathf.Abs(rh.point.x - center.x) < extentsMin.x)
                {
                    // The ceiling hit must face down and lie within the inset width.
                    maxPos.y = Mathf.Min(rh.point.y, maxPos.y);
                }
            }
        }
        // ##########
        // # Bottom # ------------------------------------------------------------------
        // ##########
        if (DoubleRaycast(center, new Vector3(0.0f, -1.0f, 0.0f), out rh, extentsMax.y, _mask))
        {
            if (rh.normal.y > 0.7f)
            {
                if (Mathf.Abs(rh.point.x - center.x) < extentsMin.x)
                {
                    minPos.y = Mathf.Max(rh.point.y, minPos.y);
                    // The floor normal comes from the last accepted floor hit, which can be a
                    // diagonal ray below.
                    floorNormal = rh.normal;
                }
            }
        }

        // ##################
        // # Alternate axis # -----------------------------------------------------------
        // ##################

        //Make ourselves less dependent on axis parallel raycasting
        if (DoubleRaycast(center, new Vector3(-dLenX, dLenY, 0.0f), out rh, distSq, _mask))
        {
            // Corner rays reach exactly the outer corner. One hit can tighten both a horizontal
            // and a vertical bound when its normal fits either test.
            if (rh.normal.x > 0.7f)
            {
                if (Mathf.Abs(rh.point.y - center.y) < extentsMin.y)
                {
                    minPos.x = Mathf.Max(rh.point.x, minPos.x);
                }
            }
            if (-rh.normal.y > 0.7f)
            {
                if (Mathf.Abs(rh.point.x - center.x) < extentsMin.x)
                {
                    maxPos.y = Mathf.Min(rh.point.y, maxPos.y);
                }
            }
        }
        // Down-left corner ray; it may also supply the floor normal.
        if (DoubleRaycast(center, new Vector3(-dLenX, -dLenY, 0.0f), out rh, distSq, _mask))
        {
            if (rh.normal.x > 0.7f)
            {
                if (Mathf.Abs(rh.point.y - center.y) < extentsMin.y)
                {
                    minPos.x = Mathf.Max(rh.point.x, minPos.x);
                }
            }
            if (rh.normal.y > 0.7f)
            {
                if (Mathf.Abs(rh.point.x - center.x) < extentsMin.x)
                {
                    minPos.y = Mathf.Max(rh.point.y, minPos.y);
                    floorNormal = rh.normal;
                }
            }
        }
        // Up-right corner ray.
        if (DoubleRaycast(center, new Vector3(dLenX, dLenY, 0.0f), out rh, distSq, _mask))
        {
            if (-rh.normal.x > 0.7f)
            {
                if (Mathf.Abs(rh.point.y - center.y) < extentsMin.y)
                {
                    maxPos.x = Mathf.Min(rh.point.x, maxPos.x);
                }
            }
            if (-rh.normal.y > 0.7f)
            {
                if (Mathf.Abs(rh.point.x - center.x) < extentsMin.x)
                {
                    maxPos.y = Mathf.Min(rh.point.y, maxPos.y);
                }
            }
        }
        // Down-right corner ray; it may also supply the floor normal.
        if (DoubleRaycast(center, new Vector3(dLenX, -dLenY, 0.0f), out rh, distSq, _mask))
        {
            if (-rh.normal.x > 0.7f)
            {
                if (Mathf.Abs(rh.point.y - center.y) < extentsMin.y)
                {
                    maxPos.x = Mathf.Min(rh.point.x, maxPos.x);
                }
            }
            if (rh.normal.y > 0.7f)
            {
                if (Mathf.Abs(rh.point.x - center.x) < extentsMin.x)
                {
                    minPos.y = Mathf.Max(rh.point.y, minPos.y);
                    floorNormal = rh.normal;
                }
            }
        }
        
    }

    void RaycastAABBMulti(Vector3 center, Vector2 extentsMin, Vector2 extentsMax, out Vector2 minPos, out Vector2 maxPos, out Vector3 floorNormal)
    {
        // Bounds default to the outer extents, as in RaycastAABB.
        minPos.x = center.x - extentsMax.x;
        minPos.y = center.y - extentsMax.y;
        maxPos.x = center.x + extentsMax.x;
        maxPos.y = center.y + extentsMax.y;
        floorNormal = Vector3.zero;

        // Despite the names, yStep spaces rays along the width and xStep along the height, with at
        // least two segments each. Example: extents (1.05,0.55) give widths 2.1 and 1.1, which
        // split into 3 and 2 segments of 0.7 and 0.55.
        float yStep = (extentsMax.x * 2.0f) / Mathf.Max(Mathf.Ceil(extentsMax.x * 2.0f), 2.0f);
        float xStep = (extentsMax.y * 2.0f) / Mathf.Max(Mathf.Ceil(extentsMax.y * 2.0f), 2.0f);

        Vector2 step = new Vector2(yStep, 0.0f);
        // Starts at the bottom-left corner and walks the outline: right along the bottom, up the
        // right side, left along the top, then down the left side. Each corner gets one ray.
        Vector2 stepSample = new Vector2(-extentsMax.x, -extentsMax.y);

        RaycastHit rh;

        //Ray from center to corner and other corners
        for (; ; )
        {
            //Cast the ray!
            
            float distSq = stepSample.magnitude;
            // The ray is normalised, and its length is the distance to the outline point, so no
            // ray reaches beyond the outer box.
            Vector3 ray = new Vector3(stepSample.x, stepSample.y, 0.0f) / distSq;
            if (DoubleRaycast(center, ray, out rh, distSq, _mask))
            {
                // Discard non-collisions
                if (Mathf.Abs(rh.point.y - center.y) < extentsMin.y)
                {
                    // Rays are sorted by their sign on each axis. A ray with zero x, such as one
                    // to the middle of the top edge, can only tighten vertical bounds.
                    if (ray.x < 0.0f)
                    {
                        //We have a left collison
                        if (rh.normal.x > 0.7f)
                        {
                            //Discard "breezing" against walls or floors
                            minPos.x = Mathf.Max(rh.point.x, minPos.x);
                        }
                    }
                    else if (ray.x > 0.0f)
                    {
                        //Right
                        if (-rh.normal.x > 0.7f)
                        {
                            maxPos.x = Mathf.Min(rh.point.x, maxPos.x);
                        }
                    }
                }
                if (Mathf.Abs(rh.point.x - center.x) < extentsMin.x)
                {
                    if (ray.y > 0.0f)
                    {
                        //Top
                        if (-rh.normal.y > 0.7f)
                        {
                            maxPos.y = Mathf.Min(rh.point.y, maxPos.y);
                        }
                    }
                    else if (ray.y < 0.0f)
                    {
                        //Lower
                        if (rh.normal.y > 0.7f)
                        {
                            //Discard "breezing" against walls or ceilings
                            minPos.y = Mathf.Max(rh.point.y, minPos.y);
                            floorNormal = rh.normal;
                        }
                    }
                }
            }
            
            //This will update the ray position in a periodic fashion

            stepSample += step;
            // Turning points of the walk. Meeting the bottom-left corner again ends the loop
            // before that corner is cast a second time.
            if (stepSample.x >= extentsMax.x && step.x > float.Epsilon)
            {
                step = new Vector2(0.0f, xStep);
            }
            else if (stepSample.y >= extentsMax.y && step.y > float.Epsilon)
            {
                step = new Vector2(-yStep, 0.0f);
            }
            else if (stepSample.x <= -extentsMax.x && step.x < -float.Epsilon)
            {
                step = new Vector2(0.0f, -xStep);
            }
            else if (stepSample.y <= -extentsMax.y && step.y < -float.Epsilon)
            {
                break;
            }
        }
    }
    
    void CapsuleCastAABB(Vector3 center, Vector2 extentsMin, Vector2 extentsMax, out Vector2 minPos, out Vector2 maxPos, out Vector3 floorNormal)
    {
        // Four thin capsules, radius 0.01, spanning the inset size are swept up, down, left and
        // right out to the outer extents minus 0.01.
        RaycastHit[] rh = new RaycastHit[4];
        bool[] res = new bool[4];
        
        minPos.x = center.x - extentsMax.x;
        minPos.y = center.y - extentsMax.y;
        maxPos.x = center.x + extentsMax.x;
        maxPos.y = center.y + extentsMax.y;
        floorNormal = Vector3.zero;

        res[0] = Physics.CapsuleCast(new Vector3(center.x - extentsMin.x + 0.01f, center.y, center.z),
                              new Vector3(center.x + extentsMin.x - 0.01f, center.y, center.z), 0.01f, new Vector3(0.0f, 1.0f, 0.0f), out rh[0], extentsMax.y - 0.01f, _mask);

        res[1] = Physics.CapsuleCast(new Vector3(center.x - extentsMin.x + 0.01f, center.y, center.z),
                              new Vector3(center.x + extentsMin.x - 0.01f, center.y, center.z), 0.01f, new Vector3(0.0f, -1.0f, 0.0f), out rh[1], extentsMax.y - 0.01f, _mask);

        res[2] = Physics.CapsuleCast(new Vector3(center.x, center.y - extentsMin.y + 0.01f, center.z),
                              new Vector3(center.x, center.y + extentsMin.y - 0.01f, center.z), 0.01f, Vector3.left, out rh[2], extentsMax.x - 0.01f, _mask);

        res[3] = Physics.CapsuleCast(new Vector3(center.x, center.y - extentsMin.y + 0.01f, center.z),
                              new Vector3(center.x, center.y + extentsMin.y - 0.01f, center.z), 0.01f, Vector3.right, out rh[3], extentsMax.x - 0.01f, _mask);
        
        // Each hit is sorted by its normal with a looser 0.3 dot test, so one hit can tighten
        // several bounds at once.
        for (int i = 0; i < 4; i++)
        {
            if (res[i])
            {
                if (Vector3.Dot(rh[i].normal, Vector3.left) > 0.3f)
                {
                    if (Mathf.Abs(rh[i].point.y - center.y) < extentsMin.y)
                    {
                        maxPos.x = Mathf.Min(rh[i].point.x, maxPos.x);
                    }
                }
                if (Vector3.Dot(rh[i].normal, Vector3.right) > 0.3f)
                {
                    if (Mathf.Abs(rh[i].point.y - center.y) < extentsMin.y)
                    {
                        minPos.x = Mathf.Max(rh[i].point.x, minPos.x);
                    }
                }
                if (Vector3.Dot(rh[i].normal, Vector3.down) > 0.3f)
                {
                    if (Mathf.Abs(rh[i].point.x - center.x) < extentsMin.x)
                    {
                        maxPos.y = Mathf.Min(rh[i].point.y, maxPos.y);
                    }
                }
                if (Vector3.Dot(rh[i].normal, Vector3.up) > 0.3f)
                {
                    if (Mathf.Abs(rh[i].point.x - center.x) < extentsMin.x)
                    {
                        minPos.y = Mathf.Max(rh[i].point.y, minPos.y);
                        floorNormal = rh[i].normal;
                    }
                }


            }
        }


    }

    bool MultiRaycastHit(Vector3 pos, Vector3 dirBegin, Vector3 dirEnd, int count, out RaycastHit bestHit, Vector3 normalCheck)
    {
        // Casts count+1 rays whose directions blend from dirBegin to dirEnd and returns the first
        // hit that qualifies. Example: count 2 gives a step of 0.499 and blends at 0.001, 0.5 and
        // 0.999.
        float bestDist = float.PositiveInfinity;
        float step = 0.998f / count;
        bestHit = new RaycastHit();
        float travel = 0.001f;

        for (int i = 0; i < count + 1; i++)
        {
            Vector3 ray = dirBegin * (1.0f - travel) + dirEnd * (travel);

            // Length of the blended vector, which is also the distance limit for this ray.
            float distSq = ray.magnitude;

            ray = ray / distSq;

            distSq -= 0.001f;

            RaycastHit rh;

            // The ray starts MinStepSize behind pos so that a surface right at pos is still
            // reported. Subtracting MinStepSize afterwards measures the distance from pos again.
            bool check = DoubleRaycast(pos - (ray * MinStepSize), ray, out rh, distSq + MinStepSize, _mask);

            rh.distance -= MinStepSize;

            // A hit beyond the blended length, or near-parallel to normalCheck within MinStepSize,
            // is ignored, and the fan moves on.
            if (check && rh.distance < distSq)
            {
                //Check if we are hitting a proper stretch, otherwise we are likely to be phazing something
                if (rh.distance < bestDist && Mathf.Abs(Vector3.Dot(rh.normal, normalCheck)) > MinStepSize)
                {
                    bestHit = rh;
                    bestDist = rh.distance;
                    break;
                }
            }

            travel = Mathf.Min(travel + step, 0.999f);
        }

        // Finite only when a hit was accepted.
        if (!float.IsInfinity(bestDist))
            return true;
        return false;
    }

    /// <summary>
    /// Makes one Physics.Raycast, passing its hit data and result straight through.
    /// </summary>
    bool DoubleRaycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
    {
        if (Physics.Raycast(origin, direction, out hitInfo, distance, layerMask))
        {
            return true;
        }

        return false;
    }

    //Struct used by collisions internally
    protected struct CollisionResolutionResult
    {
        /// <summary>
        /// Resolved centre of the box.
        /// </summary>
        public Vector3 _position;
        /// <summary>
        /// Normal of the accepted floor hit; zero when the raycasts found none.
        /// </summary>
        public Vector3 _floorNormal;
        /// <summary>
        /// −1, 0 or 1 for the direction the box was pushed or touches on x.
        /// </summary>
        public int _colX;
        /// <summary>
        /// −1, 0 or 1 on y; 1 means pushed up off a floor.
        /// </summary>
        public int _colY;
    }
}
