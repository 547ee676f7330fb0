/*
 * Runs a short-lived beam that is cast along its up axis, stops at the nearest blocking collider
 * and grows its graphics and collider to full size. Each frame it follows an attached platform,
 * casts again, eases its length and repositions an oriented box that other code queries through
 * IsInBeam and Intersects. Once _lifeLength passes, the beam counts as disabled and its visuals
 * fade. About 0.1 s later it releases any held gravity-pipe object and hides itself through
 * Remove. A static list of live beams lets callers cancel the oldest beam or destroy all of them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements a burst beam - the well-known player's "devour" power.
/// </summary>
public class BurstBeam : MonoBehaviour, ICollisionBehaviour
{
    public GameObject _effectStars;     // Flying stars! Yeah!
    public GameObject _effectStarsUp;   // Star trail! Losers cry...
    [HideInInspector]
    public CollisionBehavior _parentCB; // who's beam is this anyway?
    [HideInInspector]
    public float _length;               // Beam length
    private float _targetLength;        // Target length
    [HideInInspector]
    public Vector3 _dir;                // Direction
    private float _time;                // Lifetime, lol
    private BVOBB _obb;                 // Bounding OBB
    private int _mask;                  // Raycast layer mask
    [HideInInspector]
    public int _ownerID;                // Who owns this beam
    [HideInInspector]
    public float _throwTime;            // Some attribute that is used in "DisableOldestBeam()"
    [HideInInspector]
    public float _startTime;            // Time the beam started
    [HideInInspector]
    public IAttachablePlatform _attachablePlatform;
    private BoxCollider      _collision; 
    private Transform        _graphics;
    private Transform        _graphicsScaling;
    private Vector3          _collisionSize;
    private Transform        _beamRaysTransform;
    private Material         _beamRaysMaterial;
    public float             _speed = 25f;
    public float             _lifeLength = 0.25f;
    public float             _maxLength = 2f;
    public float             _timeToFullScale = 0.2f;
    private bool             _isDead;            // Am I dead yet?
    private GravityPipe      _gravityPipe;
    public bool              _challenge;

    /// <summary>
    /// Awake adds each beam here and Remove takes it out, so DisableOldestBeam only sees beams not
    /// yet removed.
    /// </summary>
    public static List<BurstBeam> _ALL_BEAMS = new List<BurstBeam>();

    CollisionBehavior.Type ICollisionBehaviour._type
    {
        get { return CollisionBehavior.Type.beam; } // self-explanatory
    }
    public GravityPipe GravityPipe
    {
        get { return _gravityPipe; }
        set { _gravityPipe = value; }
    }
    private void Awake()
    {
        // The "_Collision" child reports touches back to this beam and is registered with category
        // none.
        _collision = transform.Find("_Collision").GetComponent<BoxCollider>();  // getting all the stuff from the UnityEditor
        CollisionBehavior cb = _collision.GetComponent<CollisionBehavior>();    // this would be the children that are relative to the main BurstBeam gameObject
        cb.RegisterListner(this);
        cb._categoryFlag = CollisionBehavior.Category.none;

        _obb = new BVOBB(); //New reference . . .

        // Until the first Update places it, the box sits far from the origin with zero size.
        _obb._position = Vector3.forward * -1000f; // This needs to be like this . . . 
        _obb._extents = Vector3.zero;

        _graphics = transform.FindChild("_Graphics");
        _graphicsScaling = _graphics.FindChild("_Scaling");
        _graphicsScaling.transform.localScale = Vector3.zero;
        _beamRaysTransform = _graphics.FindChild("rays");
        
        // The "rays" child's renderer supplies the animated material; without it, the outer beam
        // mesh under _Scaling is used.
        if (_beamRaysTransform)
        {
            _beamRaysMaterial = _beamRaysTransform.GetComponent<MeshRenderer>().material;
        }
        else
        {
            _beamRaysMaterial = _graphicsScaling.Find("ctrl_beamBurstOuter/beamBurstOuter").renderer.material;
        }
        if(!_challenge)
        {
            GameObject go = null;
            go = MM.Get._prefabPoolManager.GetInstance(_effectStars);
            go.GetComponent<MeshExplosionScript>().SetPrefab(_effectStars);
            go.transform.position = transform.position + Vector3.up * 0.45f;
            go = MM.Get._prefabPoolManager.GetInstance(_effectStarsUp);
            go.transform.position = transform.position + Vector3.up * 0.45f;
            go.GetComponent<MeshExplosionScript>().SetPrefab(_effectStarsUp);
        }
        _ALL_BEAMS.Add(this);
        
        _isDead = false;

        // Every hack zone containing the spawn point overwrites the multiplier with its value for
        // the current platform, so the last matching zone found wins; with no match the multiplier
        // stays 1.
        float multiplier = 1f;
        BurstBeamHackTrigger[] hackZones = (BurstBeamHackTrigger[]) FindObjectsOfType(typeof(BurstBeamHackTrigger));
        
        foreach (BurstBeamHackTrigger hz in hackZones)
        {
            if (hz.IsInside(this.transform.position))
            {
                if (Platform.IsPc())
                {
                    multiplier = hz._scaleMultiplierPC;
                }
                if (Platform.IsPs3())
                {
                    multiplier = hz._scaleMultiplierPS3;
                }
                if (Platform.IsXbox360())
                {
                    multiplier = hz._scaleMultiplierXbox;
                }
            }
        }

        // This is captured once as the full-size extents; Update scales from this value rather
        // than from the collider's current size.
        _collisionSize = _collision.extents * multiplier;
    }

    private void Start()
    {
        _dir = transform.up;
        _mask = 1 << LayerMask.NameToLayer("Static") | 1 << LayerMask.NameToLayer("Dynamic"); // Get static&&dynamic layers
        _startTime = PidTimer._time;
        _time = 0;
        // Starting at the full length and shortening to the first hit means the first frame begins
        // at the obstacle distance instead of easing in.
        _length = _maxLength;

        RaycastHit? rah = RaycastBeam();
        if (rah.HasValue)
        {
            _length = rah.Value.distance;
        }

        if(!_challenge)
        {
            transform.FindChild("shake").GetComponent<CameraModifier>().Activate();
        }
    }    

    /// <summary>
    /// Returns the closest hit within _maxLength that should stop the beam, or null if none does.
    /// </summary>
    private RaycastHit? RaycastBeam()
    {
        RaycastHit[] rayHits = Physics.RaycastAll(transform.position, _dir, _maxLength, _mask);
        RaycastHit? nearest = null;

        foreach (RaycastHit hit in rayHits)
        {
            CollisionBehavior cb = hit.collider.GetComponent<CollisionBehavior>();
            
            // Hits without a CollisionBehavior always stop the beam; others stop it only when
            // flagged to collide with beams. RaycastAll results are not sorted by distance, so the
            // nearest match is tracked.
            if ((cb == null || cb._collideWithBeam) && (!nearest.HasValue || hit.distance < nearest.Value.distance))
            {
                nearest = hit; // Get informations
            }
        }
        return nearest;
    }

    private void Update()
    {
        if (PidTimer._isPaused || _isDead) // You can't use Update on the dead!
        {
            return;
        }

        float dt = PidTimer._deltaTime;

        if (_attachablePlatform != null)
        {
            Vector3 movement = _attachablePlatform.GetDeltaMovement(transform.position);
            Quaternion rotationDelta = _attachablePlatform.GetDeltaRotation(transform.position);

            transform.position += movement;
            transform.rotation = transform.rotation * rotationDelta;
        }

        // This is checked every frame, but Cancel only has an effect while the beam is still
        // active.
        if (_parentCB != null && _parentCB._devourBeam)
        {
            Cancel();
        }

        _dir = transform.up;
        _targetLength = _maxLength;
        RaycastHit? rah = RaycastBeam();
        if (rah.HasValue)
        {
            _targetLength = rah.Value.distance;
        }
        // Length moves toward the target by at most 40 units per second: with dt 0.02 the step is
        // 0.8, so a length of 2 with a target of 0.5 becomes 1.2.
        _length = Mathf.Clamp(_targetLength, _length - 40f * dt, _length + 40f * dt);

        _time += dt;

        // This is an ease-out growth curve. With _time 0.1 and _timeToFullScale 0.2 it gives 1 -
        // 0.5^1.5 ≈ 0.65, and it holds at 1 from 0.2 s on.
        float scale = 1f - Mathf.Pow(1f - Mathf.Clamp01(_time / _timeToFullScale), 1.5f);
        _graphicsScaling.transform.localScale = Vector3.one * scale;
        _collision.extents = _collisionSize * scale;
        // Raising the center by one y-extent makes the box start at the beam origin and extend
        // along its up axis.
        _collision.center = Vector3.up * _collisionSize.y * scale;
        _obb._position = transform.position + transform.TransformDirection(Vector3.up) * _length * 0.5f * scale;
        _obb.SetAxes(transform.right, transform.up);
        _obb._extents = _collisionSize * scale;

        // The ratio stays 1 until _lifeLength and then falls to 0 over 0.1 s, eased. With
        // _lifeLength 0.25 at _time 0.3, the linear value is 0.5 and the eased value is 0.75, so x
        // shrinks toward 0 and y toward 0.5.
        float ratio = Mathf.Clamp01(1f - (_time - _lifeLength) / 0.1f);
        ratio = 1f - Mathf.Pow(1f - ratio, 2f);
        Vector3 pv = Vector3.one;
        pv.x = ratio;
        pv.y = 0.5f + 0.5f * ratio;
        _graphics.localScale = pv;

        // Ray scale rises 20 per second, capped at 10. After _lifeLength it falls 40 per second
        // from 12, so at removal time (_lifeLength + 0.1) it is 8. The sine terms add a small
        // wobble with angles in degrees.
        float scl = _time * 20f;
        if (_time > _lifeLength)
        {
            scl = (_lifeLength + 0.3f - _time) * 40f;
        }
        scl = Mathf.Clamp(scl, 0f, 10f);
        scl *= 1f + 0.03f * Mathf.Sin(5000f * _time * Mathf.PI / 180f) + 0.04f * Mathf.Sin(500f * _time * Mathf.PI / 180f);


        if (!_challenge)
        {
            _beamRaysMaterial.SetTextureOffset("_MainTex", new Vector2(0f, -_time * 0.5f * 1.5f));
            _beamRaysTransform.localScale = new Vector3(scl / 8f, scl / 8f, 1f);
            _beamRaysTransform.localRotation = Quaternion.Euler(new Vector3(270f, 0f, _time * 30f));
        }
        else
        {
            _beamRaysMaterial.SetTextureOffset("_AlphaSubTex", new Vector2(0f, -_time * 2.5f));
        }

        if (EditorInterface.Get._layerCollision)
        {
            _obb.RenderWireframe(Color.green);
        }

        // The held object is released only when the pipe does not eat grapes. Remove then hides
        // the beam and stops further updates.
        if (_time > _lifeLength + 0.1f)
        {
            if (_gravityPipe && !_gravityPipe._eatsGrapes)
            {
                _gravityPipe.HeldObject = null;
                _gravityPipe = null;
            }
            Remove();
            return;
        }
    }

    /// <summary>
    /// Jumping the clock to the end of the active phase starts the fade. If the clock is already
    /// past that point, nothing changes.
    /// </summary>
    public void Cancel()
    {
        if (_time <= _lifeLength)
        {
            _time = _lifeLength;
        }
    }

    /// <summary>
    /// Once the beam is disabled, nothing counts as inside it, even though the box keeps its last
    /// placement.
    /// </summary>
    public bool IsInBeam(BoundingVolume boundingVolume)
    {
        if (IsDisabled())
        {
            return false;
        }
        return _obb.Intersects(boundingVolume);
    }

    public bool IsInBeam(Vector3 point)
    {
        if (IsDisabled())
        {
            return false;
        }
        return _obb.Contains(point);
    }

    /// <summary>
    /// Returns true from _lifeLength onward, until Remove marks the beam dead.
    /// </summary>
    public bool IsDisabled() // No more bullets?
    {
        return _time >= _lifeLength && !_isDead;
    }

    public bool Intersects(Vector3 a, Vector3 b)
    {
        return _obb.Intersects(a, b);
    }

    public bool Intersects(Ray ray, float length)
    {
        return _obb.Intersects(ray, length);
    }

    /// <summary>
    /// Remove can be called repeatedly; only the first call hides the graphics and unlists the
    /// beam.
    /// </summary>
    public void Remove() // Not deleting stuff, just hiding it -> object pool ftw
    {
        if (!_isDead)
        {
            _isDead = true;
            _ALL_BEAMS.Remove(this);
            _graphics.gameObject.SetActiveRecursively(false);
        }
    }


    /// <summary>
    /// An owner ID of -1 matches beams of any owner.
    /// </summary>
    public static bool DisableOldestBeam()
    {
        return DisableOldestBeam(-1);
    }

    /// <summary>
    /// Picks the still-active matching beam with the smallest _throwTime and cancels it. On equal
    /// times the earlier beam in the list is kept. Returns whether a beam was found.
    /// </summary>
    public static bool DisableOldestBeam(int ownerID)
    {
        BurstBeam beam = null;
        float min = float.MaxValue;
        foreach (BurstBeam burstBeam in _ALL_BEAMS)
        {
            if (ownerID < 0 || burstBeam._ownerID == ownerID)
            {
                if (!burstBeam.IsDisabled() && burstBeam._throwTime < min)
                {
                    beam = burstBeam;
                    min = burstBeam._throwTime;
                }
            }
        }
        if (beam != null)
        {
            beam.Cancel();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Destroys every listed beam's object, then empties the list.
    /// </summary>
    public static void RemoveAll()
    {
        foreach (BurstBeam burstBeam in _ALL_BEAMS)
        {
            Destroy(burstBeam.gameObject);
        }
        _ALL_BEAMS.Clear();
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
    }

    


}
