/*
 * A thrown projectile that flies through the level and, on striking a suitable surface, spawns a
 * beam object there. Initialize must run after Awake, because Awake resets the owner and throw
 * time. Initialize sets the starting velocity and registers the grape in the static _ALL_GRAPES
 * list. Each frame, Update either integrates gravity and air friction or steers the grape into a
 * captured funnel. It then sweeps the step with raycasts, and any hit goes to CreateBeam.
 * CreateBeam enforces per-player beam limits and usually destroys the grape through Remove.
 * RemoveOverTime fades the grape out before calling Remove, and Remove takes it out of the shared
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class GravityGrape : MonoBehaviour, ICollisionBehaviour
{
    /// <summary>
    /// Reports this listener to the collision system as the gravityGrape kind.
    /// </summary>
    CollisionBehavior.Type ICollisionBehaviour._type
    {
        get { return CollisionBehavior.Type.gravityGrape; }
    }

    /// <summary>
    /// Selects the beam prefab in CreateBeam, where BurstBeam uses _beamObjectBurst and every other
    /// value uses _beamObjectNormal. BurstBeam grapes skip the beam limits, and only NormalBeam and
    /// ReverseBeam count toward the global cap and DisableOldestGrape.
    /// </summary>
    public enum Type
    {
        NormalBeam,
        BurstBeam,
        ReverseBeam,
        FirstBeam,
		WildBeam,
    };


    /// <summary>
    /// Gravity acceleration in units per second squared for free flight; Update also uses it as the
    /// stiffness of the pull toward a funnel's axis.
    /// </summary>
    public const float _GRAVITY = 30.0f;
    [HideInInspector]
    public Vector3 _standardSpeed = new Vector3(5.0f, 3.0f, 0.0f);
    /// <summary>
    /// Multiplied by the aim direction for charge throws, which then ignore gravity, friction and
    /// the speed cap.
    /// </summary>
    private float _chargeSpeed = 16.0f;
    public float _damageAmount = 1;

    public AudioClip _audioImpact;
    public AudioClip _audioImpactGP;

	public AudioClip _audioFuse;
	public AudioClip _audioFunnel;
    public AudioClip _audioCancel;

    /// <summary>
    /// Looped sound that follows the grape; it is released in CreateBeam and OnDestroy.
    /// </summary>
    private AudioObject _audioObjectFuse;
    private AudioObject _audioObjectFunnel;

    public GameObject _beamObjectNormal;
    public GameObject _beamObjectBurst;
    [HideInInspector]
    public float _gravityMod = 1.0f;
    [HideInInspector]
    public float _airFriction = 10.0f;

    [HideInInspector]
    public int _ownerID = 0;
    [HideInInspector]
    public float _throwTime = 0.0f;
	
    /// <summary>
    /// Velocity in units per second; Update zeroes z every frame so motion stays in the play plane.
    /// </summary>
    private Vector3 _speed = new Vector3(3, 3, 0);
    /// <summary>
    /// Awake sets this to every layer except layer 2 (Ignore Raycast); Initialize replaces it with
    /// Static|Dynamic for the spawn-path check.
    /// </summary>
    private int _mask = 0;
    /// <summary>
    /// Seconds left before Update destroys the grape without a fade.
    /// </summary>
    private float _lifeTime = 0.0f;
    private bool _isChargeThrow = false;
    private FunnelBase _funnel = null;
    /// <summary>
    /// Velocity captured just before funnel capture; the funnel blend starts from it.
    /// </summary>
    private Vector3 _oldSpeed = new Vector3(0, 0, 0);
    /// <summary>
    /// Funnel blend weight from 0 to 1, rising 3 per second, so capture is fully blended after
    /// about 0.33 s.
    /// </summary>
    private float _funnelSpeedRatio = 0.0f;
    private GameObject _trailEffect;
    private GameObject _cancelEffect;
    private Material _ballMaterial;
    private MeshRenderer[] _meshRenderers;
    [HideInInspector]
    public bool _removed = false;

    /// <summary>
    /// Beam made by the latest successful CreateBeam; the gravity pipe branch in Update links it to
    /// the pipe.
    /// </summary>
    private GravityBeam _beam = null;

    [HideInInspector]
    public Vector3 _startPosition;

    [HideInInspector]
    public Type _type = Type.NormalBeam;

    /// <summary>
    /// Grapes that have been initialized and not yet removed; DisableOldestGrape scans this list
    /// and RemoveAll empties it.
    /// </summary>
    public static List<GravityGrape> _ALL_GRAPES = new List<GravityGrape>();

    /// <summary>
    /// Subscribes to every child CollisionBehavior and caches optional children (trail, sphere
    /// material, cancel effect).
    /// </summary>
    void Awake()
    {
        CollisionBehavior[] collisions = GetComponentsInChildren<CollisionBehavior>();
        foreach (var col in collisions)
        {
            col.RegisterListner(this);
        }
			
        _speed = Vector3.zero;
        _funnel = null;
        _throwTime = PidTimer._time;
        _ownerID = 0;
        _mask = ~(1 << 2);

        _meshRenderers = GetComponentsInChildren<MeshRenderer>();

        Transform trail = transform.Find("TrailEffect");
        if (trail)
        {
            _trailEffect = trail.gameObject;
        }

        Transform sphere = transform.Find("sphere");
        if (sphere)
        {
            // Renderer.material returns a per-instance material, so the fade in
            // RemoveOverTimeUpdate changes only this grape.
            _ballMaterial = sphere.GetComponent<MeshRenderer>().material;
        }

        Transform cancel = transform.Find("CancelEffect");
        if (cancel)
        {
            _cancelEffect = cancel.gameObject;
        }

        // The prefab needs a child named _Collision that holds a CollisionBehavior; otherwise this
        // line throws.
        transform.Find("_Collision").GetComponent<CollisionBehavior>().RegisterListner(this);
    }

    /// <summary>
    /// Picks the spawn point and velocity from the owner and the throw mode. It checks the path
    /// from the owner's centre to the spawn point, so throwing into an adjacent wall plants a beam
    /// there. Call it once per instance.
    /// </summary>
    public void Initialize(Type type, PlayerBase owner, float throwDir, bool throwUp, bool throwDown, bool throwCharge, Vector3 aimDir)
    {
        _ALL_GRAPES.Add(this);

        _type = type;

        _ownerID = owner._playerNum;
        _mask = ((1 << LayerMask.NameToLayer("Static")) |
                 (1 << LayerMask.NameToLayer("Dynamic")));
        _funnelSpeedRatio = 0.0f;

        var startPosition = owner._aabb._position;
        var dstPosition = startPosition;

        // Downward throw spawns at the owner's bottom edge and moves straight down at 9 plus the
        // owner's vertical speed.
        if (throwDown)
        {
            dstPosition.y -= owner._aabb._extents.y;
            _speed = new Vector3(0, -9 + owner._speed.y, 0);
        }
        else if (throwCharge)
        {
            _speed = aimDir * _chargeSpeed;
            _isChargeThrow = throwCharge;
            // Charge throws keep whatever position the caller gave the object.
            dstPosition = transform.position;
        }
        else
        {
            dstPosition.x += throwDir * 0.6f;
            float throwSpeed = owner._speed.x;
            // Moving against the throw halves the inherited speed. Example: throwDir 1 and owner x
            // speed -4 give -2, so x = 5 - 2 = 3; owner x speed 4 gives x = 9. Mathf.Sign(0) is 1.
            if (Mathf.Sign(throwSpeed) != Mathf.Sign(throwDir))
            {
                throwSpeed *= 0.5f;
            }
            _speed = new Vector3(throwDir * _standardSpeed.x + throwSpeed, _standardSpeed.y + owner._speed.y * 0.5f, 0);
        }

		var prePosition = startPosition;
		
		//Raycast before StartCoroutine
		
        RaycastHit hit;
		// The ray runs from the owner's centre to the spawn point, with a 0.01 tolerance so a
		// surface exactly at the spawn point is still caught.
		var dir = dstPosition - startPosition;
        if(Physics.Raycast(
			prePosition,
			dir.normalized,
			out hit,
			(dstPosition - startPosition).magnitude + 0.01f,
			_mask))
        {
            DynamicPlatform dynamicPlatform;
            CollisionBehavior collisionBehaviour;
            FindParent(hit.transform, out dynamicPlatform, out collisionBehaviour);
			
			
			// A spawn point in front of an anti-gravity field that collides with beams swallows
			// the grape. Initialize then returns before it sets the lifetime, moves the grape or
			// starts the fuse sound.
			RaycastHit hit2;
			if( Physics.Linecast( 
				dstPosition, 
				dstPosition + Vector3.forward * 2.0f, 
				out hit2, 
				1 << LayerMask.NameToLayer("AntiGravity") ) == true )
			{
				CollisionBehavior cb = hit2.transform.GetComponent<CollisionBehavior>();
				if( cb != null && cb._collideWithBeam == true )
				{
                    AntiGravityField field = hit2.transform.GetComponent<AntiGravityField>();
                    if (field && !_removed)
                    {
                        field.PlaySwallowSound(transform.position);
                    }
                    RemoveOverTime();
	                return;
				}
			}

            // Beam creation waits for the end of the frame. Position and lifetime are still set
            // below in the meantime.
            StartCoroutine( CreateInstantly( hit, dynamicPlatform, collisionBehaviour ) );
        }
        
        _lifeTime = 5.0f;
        _oldSpeed = _speed;
        transform.position = _startPosition = dstPosition;

		if(_audioFuse != null)
		{
		    _audioObjectFuse = MM.Get._audioManager.PlaySound(_audioFuse, true, transform);
		}
    }
	
	
    /// <summary>
    /// Does nothing if a funnel caught the grape during the wait or if the hit has no transform.
    /// </summary>
    IEnumerator CreateInstantly( RaycastHit hit, DynamicPlatform dynamicPlatform, CollisionBehavior collisionBehaviour )
    {
		yield return new WaitForEndOfFrame();
		
        if (!_funnel && hit.transform != null)
        {
            CreateBeam(hit, dynamicPlatform, collisionBehaviour);		
        }
	}	
	

    public void OnDestroy()
    {
        AudioObject.Release(ref _audioObjectFuse);
    }
    // Update is called once per frame
    void Update()
    {
        if (PidTimer._isPaused)
        {
            return;
        }

        float deltaTime = PidTimer._deltaTime;

        // Funnel mode steers toward the funnel centre. Target speed runs from 7 at the radius to
        // 22 at the centre; for example, radius 4 and distance 2 give lerpVal 0.5 and speed 14.5.
        if (_funnel != null)
        {
            Vector3 diff = _funnel.GetCenter() - transform.position;
            if (_funnel._distanceCheckIs2D)
            {
                diff.z = 0.0f;
            }

            float lerpVal = 1.0f - Mathf.Clamp01(diff.magnitude / _funnel.GetRadius());
            Vector3 targetSpeed = diff.normalized * (7.0f + 15.0f * lerpVal);
            // Projects the centre-to-grape offset onto the funnel's forward axis. temporaryCenter
            // is then the nearest point on that axis, and temporaryDiff is the sideways offset
            // from it.
            Vector3 funnelForwardDis = Vector3.Project(-diff, _funnel.transform.forward);
            float dis = funnelForwardDis.magnitude;
            if(Vector3.Dot(funnelForwardDis, _funnel.transform.forward) < 0.0f )
            {
                dis = 0.0f;
            }
			
            Vector3 temporaryCenter = _funnel.GetCenter() + funnelForwardDis;
            Vector3 temporaryDiff = temporaryCenter - transform.position;

            // The sideways pull fades as the grape moves further along the axis. Example: scale 2
            // and dis 0.5 give a factor of 0.5; grapes behind the centre (dis 0) get the full
            // pull.
            targetSpeed += temporaryDiff * _GRAVITY * Mathf.Clamp01(1.0f - dis / (0.5f * _funnel.GetScale()));

            _funnelSpeedRatio = Mathf.Clamp01(_funnelSpeedRatio + deltaTime * 3.0f);
            _speed = Vector3.Lerp(_oldSpeed, targetSpeed, _funnelSpeedRatio);

            // Arrival means the grape is closer than one frame's step, which keeps it from
            // overshooting the centre. The funnel subtype then gets its damage or beam, and the
            // grape is removed.
            if (diff.sqrMagnitude < ( _speed * deltaTime ).sqrMagnitude )
            {
                if( (_funnel as Funnel) != null )
                {
                    Funnel funnel = _funnel as Funnel;
                    funnel.Damage( _damageAmount, _ownerID );
                }
                else if( (_funnel as CrookFunnel) != null )
                {
                    CrookFunnel crookFunnel = _funnel as CrookFunnel;
                    crookFunnel.Damage(_damageAmount);
                }
                else if( (_funnel as GourmandFunnel) != null )
                {
                    GourmandFunnel gourmandFunnel = _funnel as GourmandFunnel;
                    gourmandFunnel.Damage();
                }
                else if( (_funnel as GravityPipe) != null )
                {
                    // The pipe beam is placed 3 units in front of the pipe facing up, with no
                    // impact sound. Objects spawn only if CreateBeam reports success.
                    _audioImpact = null;
                    RaycastHit hit = new RaycastHit();
                    hit.normal = Vector3.up;
                    hit.point = _funnel.gameObject.transform.position + Vector3.forward * 3.0f;
                    bool gravityBeamWasCreated = CreateBeam(hit);
                    if( gravityBeamWasCreated == true )
                    {
                        GravityPipe gravityPipe = _funnel as GravityPipe;
                        gravityPipe.SpawnObjects();
                        _beam.SetInGravityPipe(gravityPipe);
 						_beam.GravityPipe = gravityPipe;
                    }
                }

                Remove();
                return;
            }

            if (_audioObjectFunnel != null)
            {
                // Pitch rises from 1 at the trigger radius to 3 at the centre; at half the radius
                // it is 2.
                float normDis = Mathf.Clamp01(diff.magnitude / _funnel._triggerRadius);
                float pitch = 1.0f + (1 - normDis) * 2;
                _audioObjectFunnel._source.pitch = pitch;
            }
        }
		
        else if (_isChargeThrow == false)
        {
            _speed.y -= _GRAVITY * _gravityMod * deltaTime;
            if (_speed.x > _standardSpeed.x)
            {
                _speed.x = Mathf.Max(_speed.x - deltaTime * _airFriction, _standardSpeed.x);
            }
            if (_speed.x < -_standardSpeed.x)
            {
                _speed.x = Mathf.Min(_speed.x + deltaTime * _airFriction, -_standardSpeed.x);
            }

            if (_speed.magnitude > 20.0f)
            {
                _speed = _speed.normalized * 20.0f;
            }
            // Kept current so a later funnel capture blends from the latest velocity.
            _oldSpeed = _speed;
        }

        _speed.z = 0.0f;

        Vector3 prevPosition = transform.position;
        Vector3 nextPosition = prevPosition + _speed * deltaTime;


        // check ower is dead
        if (!_removed && MM.Get._gameManager.IsCoop() && !MM.Get._playerManager.IsAlive(_ownerID))
        {
            RemoveOverTime();
        }


        // The Unity object check is true for null and for destroyed funnels. The tests run in
        // order, and the first CreateBeam that returns true ends the frame without moving the
        // grape.
        if (_funnel == false)
        {
            RaycastHit hit;
            float fixedDelta = 5.0f * deltaTime;

            if (Physics.Raycast(
			    prevPosition,
                (nextPosition - prevPosition).normalized,
			    out hit,
                (nextPosition - prevPosition).magnitude,
			    Masks.Get("Collidable") | (1 << LayerMask.NameToLayer("AntiGravity"))))
            {
                DynamicPlatform dynamicPlatform;
                CollisionBehavior collisionBehaviour;
                FindParent(hit.collider.attachedRigidbody ? hit.collider.attachedRigidbody.transform : hit.transform, out dynamicPlatform, out collisionBehaviour);
 
				if( CreateBeam( hit, dynamicPlatform, collisionBehaviour ) == true )
				{
					return;
				}
            }	
			
			if(Physics.Raycast( 
			    prevPosition, 
                (nextPosition - prevPosition).normalized, 
			    out hit, 
                (nextPosition - prevPosition).magnitude, 
			    Masks.Get("CollisionBehaviour")))
            {
                DynamicPlatform dynamicPlatform;
                CollisionBehavior collisionBehaviour;
                FindParent(hit.collider.attachedRigidbody ? hit.collider.attachedRigidbody.transform : hit.transform, out dynamicPlatform, out collisionBehaviour);
				
			    // Only objects with a grape callback react here. This assumes FindParent found a
			    // CollisionBehavior; a null would throw.
			    if (((collisionBehaviour._collideWithGrape == true) && 
                    (collisionBehaviour._onGrapeCollideCallback != null)) && 
                    (	CreateBeam( hit, dynamicPlatform, collisionBehaviour ) == true ))
			    {
				    return;
			    }
			}

            // The ray starts 5*dt behind the grape and ends at its current position, catching
            // surfaces it has already slightly entered. Example: dt 0.02 gives 0.1 units.
            if ((fixedDelta > 0) && 
                Physics.Raycast( 
				    prevPosition - _speed.normalized * fixedDelta, 
				    _speed.normalized, 
				    out hit, 
				    fixedDelta, 
				    Masks.Get("CollidableBehaviour") ) )
			{
                DynamicPlatform dynamicPlatform;
                CollisionBehavior collisionBehaviour;
                FindParent(hit.collider.attachedRigidbody ? hit.collider.attachedRigidbody.transform : hit.transform, out dynamicPlatform, out collisionBehaviour);
				
				if( CreateBeam(hit, dynamicPlatform, collisionBehaviour ) == true )
				{
					return;
				}
			}
			
			
			// Looks down the z axis at the next position. On a dynamic platform, the position and
			// direction are moved by the platform's last-frame motion. The platform's own collider
			// is then re-cast, so the beam lands on its current surface.
			if( Physics.Raycast(nextPosition + new Vector3(0, 0, -5), new Vector3(0, 0, 1), out hit, 5.0f, Masks.Get("CollidableBehaviour")))
			{				
				DynamicPlatform dynamicPlatform;
				CollisionBehavior collisionBehaviour;
				FindParent(hit.collider.attachedRigidbody ? hit.collider.attachedRigidbody.transform : hit.transform, out dynamicPlatform, out collisionBehaviour);
				
				if(dynamicPlatform != null)
				{
					Vector3 position = transform.position + dynamicPlatform.GetDeltaMovement(transform.position);
					Vector3 direction = (dynamicPlatform.GetDeltaRotation(transform.position) * _speed).normalized;

					RaycastHit relativeHit;
					if(hit.collider.Raycast(new Ray(position - direction * 10, direction), out relativeHit, 20.0f))
					{
						if(CreateBeam(relativeHit, dynamicPlatform, collisionBehaviour))
						{
							return;
						}
					}
				}
			}
			
	        // Swallowing here fades the grape, but it still moves this frame.
	        RaycastHit hit2;
	        if( Physics.Linecast( 
		        nextPosition, 
		        nextPosition + Vector3.forward * 2.0f, 
		        out hit2, 
		        1 << LayerMask.NameToLayer("AntiGravity") ) == true )
	        {
		        CollisionBehavior cb = hit2.transform.GetComponent<CollisionBehavior>();
		        if( cb != null && cb._collideWithBeam == true )
		        {
                    AntiGravityField field = hit2.transform.GetComponent<AntiGravityField>();
                    if (field && !_removed )
                    {
                        field.PlaySwallowSound(transform.position);
                    }
                    RemoveOverTime();
		        }
	        }
        }
			
		
        // Expiry destroys the grape at once, with no fade.
        _lifeTime -= deltaTime;
        if (_lifeTime < 0.0f)
        {
            Remove();
			return;
        }
        transform.position = nextPosition;
    }

    /// <summary>
    /// Burst grapes ignore gravity pipes. Only the first live funnel is taken, and the capture
    /// sound plays once while attached to the grape.
    /// </summary>
    public void SetFunnel(FunnelBase f)
    {
        if (_type == Type.BurstBeam && f as GravityPipe != null)
        {
            return;
        }

        if (_funnel == null || !_funnel)
        {
            _funnel = f;
			
			_audioObjectFunnel = MM.Get._audioManager.PlaySound(_audioFunnel, false, transform);
        }
    }

    bool CreateBeam(RaycastHit hit)
    {
        return CreateBeam(hit, null, null);
    }

    /// <summary>
    /// Returns true when a beam was made or a grape callback accepted the hit; false tells Update
    /// to keep testing. The callback and non-colliding paths return early and leave the grape
    /// alive; all others release the fuse sound and destroy the grape, even on false.
    /// </summary>
    bool CreateBeam(RaycastHit hit, DynamicPlatform dynamicPlatform, CollisionBehavior collisionBehavior)
    {
        bool createBeam = true;
		//beginning
		
		int beamCnt = 1;
        // Limit per player: 2, or 1 in co-op while the partner is alive. The ternary picks the
        // partner's player number.
        int maxBeams = 2;
        if (MM.Get._gameManager.IsCoop())
        {
            if (MM.Get._playerManager.IsAlive(_ownerID == 1 ? 0 : 1)) // check another player_num is alive
            {
                maxBeams = 1;
            }
            else
            {
                maxBeams = 2;
            }
        }

        // beamCnt starts at 1 for the new beam and adds each active, non-hack beam of this owner.
        // Example: with max 2, beams thrown at t=3 and t=4 refuse a grape thrown at t=2.
        if (_type != Type.BurstBeam)
        {
            // Count Later created Beams
            int moreRecentBeams = 0;
            foreach (var c in GravityBeam._ALL_BEAMS)
            {
                if (c._ownerID == _ownerID && !c.IsDisabled() && !c._isHack)
                {
                    beamCnt++;
                    if (c._throwTime > _throwTime)
                    {
                        moreRecentBeams++;
                    }
                }
            }

            if (moreRecentBeams >= maxBeams)
            {
                createBeam = false;
            }
        }

		//hit object exist
		CollisionBehavior newCollisionBehavior = null;

        // A fading grape makes no beam. The cancel effect fires at the hit point once, because it
        // is detached from the grape afterward.
        if (_removed)
        {
            createBeam = false;
            if (_cancelEffect && _cancelEffect.transform.parent != null)
            {
                _cancelEffect.transform.position = hit.point;
                _cancelEffect.particleEmitter.Emit();
                _cancelEffect.transform.parent = null;
            }
        }


        if (hit.collider != null)
        {
            newCollisionBehavior = collisionBehavior ?? hit.collider.gameObject.GetComponent<CollisionBehavior>();

            if (LayerMask.LayerToName(hit.collider.gameObject.layer) == "AntiGravity")
            {
                AntiGravityField field = hit.transform.GetComponent<AntiGravityField>();
                if (field && !_removed)
                {
                    field.PlaySwallowSound(transform.position);
                }

                createBeam = false;
                RemoveOverTime();
            }


        }
		
		//colliison detect
		if (newCollisionBehavior != null)
        {

            // A grape callback takes over completely, and its result is returned as is.
            if (newCollisionBehavior._collideWithGrape && newCollisionBehavior._onGrapeCollideCallback != null)
            {
                return newCollisionBehavior._onGrapeCollideCallback(this);
            }


            // Devouring objects play the special impact sound and cancel the beam; the grape is
            // still destroyed.
            if (newCollisionBehavior._devourBeam)
            {
                if (_audioImpactGP != null)
                {
                    MM.Get._audioManager.PlaySound(_audioImpactGP, false, transform.position);
                }
                createBeam = false;
            }
            else if (newCollisionBehavior._collideWithGrape == false)
            {
                return false;
            }
        }
		
		
		if( createBeam == true )
		{
			
	        //destroy enough beams
	        if (_type != Type.BurstBeam)
	        {
	            // Disables this owner's oldest beams until the count is within the limit; for
	            // example, 3 beams with max 2 means one disable.
	            for (; beamCnt > maxBeams; beamCnt--)
	            {
	                GravityBeam.DisableOldestBeam(_ownerID);
	            }

                if( MM.Get._gameManager.IsCoop() == false )
                {
	                // Outside co-op, other owners' Normal and Reverse beams add to this owner's
	                // count. A total above 2 disables the oldest beam of any owner once; for
	                // example, 1 + 2 = 3 causes one disable.
	                int maxAllBeams = beamCnt;
	                foreach (var c in GravityBeam._ALL_BEAMS)
	                {
	                    if( c._type == GravityGrape.Type.NormalBeam || c._type == GravityGrape.Type.ReverseBeam )
		                {
			                if(c._ownerID >= 0 && c._ownerID != _ownerID)
			                {
				                 maxAllBeams++;
			                }
		                }
	                }
	                if(maxAllBeams > 2)
	                {
		                GravityBeam.DisableOldestBeam();
	                }
                }
	        }

	        GameObject obj = null;

	        switch (_type)
	        {
	            case Type.BurstBeam:
	                obj = _beamObjectBurst;
	                break;
	            default:
	                obj = _beamObjectNormal;
	                break;
	        }
			

	        // The surface normal is flattened into the xy plane and becomes the beam's up, with
	        // forward kept as world forward.
	        Quaternion rot = new Quaternion();
	        Vector3 norm = hit.normal;
	        norm.z = 0;
	        norm.Normalize();
	        rot.SetLookRotation(Vector3.forward, norm);

	        GameObject gravityBeamObject = (GameObject)Object.Instantiate(obj, hit.point, rot);
            // Parented under the level root, so the beam outlives the grape.
            gravityBeamObject.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;

	        if (_audioImpact != null)
	        {
	            MM.Get._audioManager.PlaySound(_audioImpact, false, hit.point);
	        }

            _beam = gravityBeamObject.GetComponent<GravityBeam>();
            if (_beam != null)
            {
                _beam._throwTime = _throwTime;
                _beam._ownerID = _ownerID;
                _beam._parentCB = newCollisionBehavior;
                _beam._type = _type;
                if (dynamicPlatform != null)
                {
                    _beam._attachablePlatform = dynamicPlatform;
                }		

                // A grape switch takes the beam in preference to platform attachment, though
                // _attachablePlatform is set in both cases.
                if (hit.collider != null && hit.collider.gameObject.GetComponent<GrapeSwitch>() != null)
                {
                    _beam.SetInGrapeSwitch(hit.collider.gameObject);
                }
                else if (dynamicPlatform != null)
                {
                    dynamicPlatform.AttachBeam(_beam);
                }
            }

	        // Burst beams get the same owner data except the type.
	        var burstBeam = gravityBeamObject.GetComponent<BurstBeam>();
	        if (burstBeam != null)
	        {
	            burstBeam._throwTime = _throwTime;
	            burstBeam._ownerID = _ownerID;
	            burstBeam._parentCB = newCollisionBehavior;
	            if (dynamicPlatform != null)
	            {
	                burstBeam._attachablePlatform = dynamicPlatform;
	            }
	        }

		}
		
        AudioObject.Release(ref _audioObjectFuse);

        Remove();

        return createBeam;
    }
	
    /// <summary>
    /// Climbs from the hit transform toward the root and keeps the nearest DynamicPlatform and
    /// nearest CollisionBehavior, each resolved through ActivationControl. It stops once both are
    /// found.
    /// </summary>
    void FindParent(Transform hitTransform, out DynamicPlatform dynamicPlatform, out CollisionBehavior collisionBehaviour)
    {
        dynamicPlatform = null;
        collisionBehaviour = null;
        while (hitTransform != null && (dynamicPlatform == null || collisionBehaviour == null))
        {
            if (dynamicPlatform == null)
            {
                dynamicPlatform = ActivationControl.ResolveReference(hitTransform.gameObject.GetComponent<DynamicPlatform>());
            }

            if (collisionBehaviour == null)
            {
                collisionBehaviour = ActivationControl.ResolveReference(hitTransform.gameObject.GetComponent<CollisionBehavior>());
            }

            hitTransform = hitTransform.parent;
        }
    }

    public static bool DisableOldestGrape()
    {
        return DisableOldestGrape(-1);
    }

    /// <summary>
    /// Keeps the last matching Normal or Reverse grape in list order, which is the most recently
    /// initialized one; -1 matches any owner. Returns false if no grape matches.
    /// </summary>
    public static bool DisableOldestGrape(int ownerID)
    {
        GravityGrape grape = null;
        foreach (var c in GravityGrape._ALL_GRAPES)
        {
		    if( c._type == GravityGrape.Type.NormalBeam || c._type == GravityGrape.Type.ReverseBeam )
		    {
                if (ownerID < 0 || ((int)c._ownerID == ownerID))
                {
                    grape = c;    
                }
		    }
        }

        if (grape)
        {
            grape.RemoveOverTime();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs only once per grape. On one named level, a cancelled burst grape returns a BurstBeam
    /// item to its owner.
    /// </summary>
    public void RemoveOverTime()
    {
        if (!_removed)
        {
			
	        if(MM.Get._levelManager.GetCurrentLevel() == "Level_6_2_BreakingTheAtmosphere_a" && _type ==Type.BurstBeam)
	        {
		        MM.Get._gameState.AcquireItem(_ownerID, BackpackItem.Type.BurstBeam, 1);
	        }
	
            MM.Get._audioManager.PlaySound(_audioCancel, false, transform.position);

            StartCoroutine("RemoveOverTimeUpdate");
            _removed = true;
        }
    }

    /// <summary>
    /// Fades the tint alpha from 0.5 to 0 over 0.2 s. The loop stops when Lerp's clamped result
    /// reaches exactly 0, once time is at least 0.2, and then the grape is removed. The grape needs
    /// its sphere child, or _ballMaterial is null here.
    /// </summary>
    public IEnumerator RemoveOverTimeUpdate()
    {
        Transform particle = transform.Find("ParticleFuse");
        if (particle)
        {
			particle.particleEmitter.emit = false;
        }

        Color color = _ballMaterial.GetColor("_TintColor");
        var time = 0.0f;
        var timeEnd = 0.2f;
        while (color.a != 0.0f)
        {
            color.a = Mathf.Lerp(0.5f, 0.0f, time / timeEnd);

            if (_meshRenderers != null)
            {
                // The other renderers fade to a faint glow of 0.1 alpha instead of vanishing.
                var glowColor = new Color(color.r, color.g, color.b, Mathf.Lerp(0.5f, 0.1f, time / timeEnd));

                foreach (var mr in _meshRenderers)
                {
                    if (mr)
                    {
                        mr.material.SetColor("_TintColor", glowColor);
                    }
                }
            }

            // After half the fade (0.1 s), the cancel effect bursts once with the grape's velocity
            // and an upward force, then is detached.
            if (time > (timeEnd * 0.5f) && _cancelEffect && _cancelEffect.transform.parent != null)
            {
                _cancelEffect.particleEmitter.worldVelocity = _speed;
                _cancelEffect.GetComponent<ParticleAnimator>().force = Vector3.down * -10.0f;
                _cancelEffect.particleEmitter.Emit();
                _cancelEffect.transform.parent = null;
            }

            _ballMaterial.SetColor("_TintColor", color);
            if (_trailEffect)
            {
                // Shortens the trail in step with the fade.
                _trailEffect.GetComponent<TrailRenderer>().time = Mathf.Lerp(0.5f, 0.0f, time / timeEnd);
            }
            time += PidTimer._deltaTime;

            yield return 0;
        }

        Remove();
    }

    /// <summary>
    /// Unregisters the grape and destroys it. A visible trail is detached first so it can finish
    /// rendering on its own.
    /// </summary>
    public void Remove()
    {
        _ALL_GRAPES.Remove(this);
        if (_trailEffect && _trailEffect.GetComponent<TrailRenderer>().isVisible)
        {
            _trailEffect.transform.parent = null; // detach trail (as separate particle)
        }
		
		UnityEngine.Object.DestroyObject(gameObject);
    }
	
	
    /// <summary>
    /// Destroys every registered grape, then clears the list; Remove is not called, so the list is
    /// not changed during the loop.
    /// </summary>
    public static void RemoveAll()
    {
        foreach( var grape in _ALL_GRAPES )
		{
			UnityEngine.Object.DestroyObject(grape.gameObject);	
		}
		
		
		_ALL_GRAPES.Clear();
    }

    #region (is)CollisionBehaviour Members
    /// <summary>
    /// Touch events are ignored; collisions are found by the raycasts in Update.
    /// </summary>
    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
		
    }
    #endregion


}
