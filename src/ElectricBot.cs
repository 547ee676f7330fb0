/*
 * Drives a chain of floating laser bots. Each bot points at the next bot through
 * _closestElectricBot and draws a beam with a collision box to it, and _pointingElectricBot holds
 * the reverse link. A bot whose Update runs with no back link and no chain builds the chain with
 * SetConnections. It then shares one Center object, one movement box and per-bot target offsets
 * with every member, and it alone runs SetSpeed, which moves the center toward a visible player
 * and turns every member toward it. Each bot then pushes its own velocity toward its target, grows
 * its beam and bobs up and down. Kill splices a dying bot out and has the next bot rebuild the
 * chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ElectricBot : EnemyBase, IInstanceReferencee
{
    /// <summary>
    /// Interval between sight checks in SetSpeed. Each check tests only one member, so testing
    /// every bot in a chain of three takes 0.3 seconds.
    /// </summary>
    private const float CHECK_FOR_PLAYER = 0.1f; // Seconds
    /// <summary>
    /// Scale that shrinks the beam collision box to almost nothing while the beam is off.
    /// </summary>
    private const float EPSILON = 0.001f;

    public AudioClip _sparkClip;
    public AudioClip _laserClip;

    private AudioObject _sparkObject;
    private AudioObject _laserObject;

    /// <summary>
    /// Acceleration toward the target, in units per second per second.
    /// </summary>
    float _speed = 0.8f;
    /// <summary>
    /// Range within which a member can spot the player in CanSeePlayer.
    /// </summary>
    float _maxFindPlayerDistance = 12f;
    /// <summary>
    /// Speed above which the push toward the target can no longer raise the speed.
    /// </summary>
    float _maxSpeed = 2f;

    /// <summary>
    /// _velocity persists across frames, and _oldVelocity holds the previous value for the speed
    /// cap.
    /// </summary>
    Vector3 _velocity = Vector3.zero;
    Vector3 _oldVelocity = Vector3.zero;

    float _laserVolume;

    /// <summary>
    /// This frame's bob offset, within ±0.15 units; it is added to the transform only.
    /// </summary>
    float _y;
    /// <summary>
    /// Upper bound for the random phase picked in Start, so that bots in one chain bob out of step.
    /// </summary>
    float _randomYOffset = 10f;
    float _time;

    /// <summary>
    /// Current beam length, which moves toward the clear distance to the next bot at up to 50 units
    /// per second.
    /// </summary>
    float _length;

    BVSphere _bv;

    Transform _laser;
    Transform _laserBase;
    Transform _laserCtrl;
    Transform _laserCollision;
    Transform _beamRaysTransform;
    Material _beamRaysMaterial;

    /// <summary>
    /// Forward link to the bot this bot's beam reaches; in a closed loop it leads back around to
    /// the starting bot.
    /// </summary>
    public ElectricBot _closestElectricBot;
    /// <summary>
    /// Back link set by SetConnections. A bot with none that does not control a chain rebuilds the
    /// chain in Update.
    /// </summary>
    ElectricBot _pointingElectricBot;

    /// <summary>
    /// True only on the bot that owns _electricBots and runs SetSpeed for the whole chain.
    /// </summary>
    bool _controlSpeed = false;
    /// <summary>
    /// Cleared on a lone bot and on the non-controlling bot of a two-bot chain, so only one beam
    /// shows between two bots.
    /// </summary>
    bool _laserActive = true;
    /// <summary>
    /// Movement box for the chain's center; after SetConnections every member holds the union of
    /// all members' boxes.
    /// </summary>
    Vector2 _min;
    Vector2 _max;
    CollisionAABB _collisionAABB;
    int _masks;

    /// <summary>
    /// Shared Center object, created once per chain; every member's target is parented to it.
    /// </summary>
    GameObject _center;
    GameObject _target;
    Vector3 _originalTargetPos = Vector3.zero;
    /// <summary>
    /// _raycastFrom is the index of the member tested in the next sight check, and _firstInSight is
    /// the index of the last member that saw the player.
    /// </summary>
    int _raycastFrom = 0;
    int _firstInSight = 0;
    float _raycastTimer = 0f;
    bool _couldSeePlayer = false;
    /// <summary>
    /// True when nothing blocks this bot's beam, or when the bot has no beam; a member whose beam
    /// is blocked cannot spot the player.
    /// </summary>
    bool _seesTarget = false;

    /// <summary>
    /// Chain members in link order, starting with the controller; it is null on every other member.
    /// </summary>
    List<ElectricBot> _electricBots;

    /// <summary>
    /// Returns true when eb is this bot or is reached by following forward links from it.
    /// </summary>
    private bool InChain(ElectricBot eb)
    {
        bool isInChain = false;
        if (this == eb)
        {
            isInChain = true;
            return isInChain;
        }
        if (_closestElectricBot != null)
        {
            isInChain = _closestElectricBot.InChain(eb);
        }
        return isInChain;
    }

    /// <summary>
    /// Follows back links from this bot and returns the bot that has none, stopping early if the
    /// walk comes back to start.
    /// </summary>
    ElectricBot GetTop(ElectricBot start)
    {
        ElectricBot result = this;
        if (_pointingElectricBot && _pointingElectricBot != start)
        {
            result = _pointingElectricBot.GetTop(start);
        }
        return result; 
    }

    void Awake()
    {
    }

    #region IInstanceReferencee implementation

    /// <summary>
    /// Copies the objects reached along forward links into the ActivationControl's linked objects,
    /// then swaps the forward link for the reference that ActivationControl.ResolveReference
    /// returns.
    /// </summary>
    public void ResolveReferences()
    {
        ActivationControl activationControl = GetComponent<ActivationControl>();
        List<GameObject> linkedObjects = new List<GameObject>();
        ElectricBot currElectricBot = _closestElectricBot;
        // The walk ends at this bot, at the end of an open chain, or when it comes back to the
        // first linked bot, as happens on a loop that does not pass through this bot.
        while (currElectricBot != this && currElectricBot != null)
        {
            linkedObjects.Add(currElectricBot.gameObject);
            currElectricBot = currElectricBot._closestElectricBot;

            if (currElectricBot == _closestElectricBot)
            {
                break;
            }
        }
        // The linked objects are replaced only when the walk found at least one bot.
        if (linkedObjects.Count > 0)
        {
            activationControl._linkedObjects = new GameObject[linkedObjects.Count];
            for (int i = 0; i < linkedObjects.Count; i++)
            {
                activationControl._linkedObjects[i] = linkedObjects[i].gameObject;
            }
        }
        // This runs after the walk, so the list uses the links as they were before they were
        // resolved.
        if (_closestElectricBot != null)
        {
            _closestElectricBot = ActivationControl.ResolveReference(_closestElectricBot.gameObject).GetComponent<ElectricBot>();
        }
    }

    #endregion

    public override void Start()
    {
        base.Start();

        // Set up collision with player
        Transform collision = transform.Find("_Collision");
        CollisionBehavior collisionBehavior = collision.GetComponent<CollisionBehavior>();
        collisionBehavior.RegisterListner(this);
        collisionBehavior._categoryFlag = CollisionBehavior.Category.damage;

        _laser = transform.Find("_Graphics/laserBeam");
        _laserBase = _laser.Find("_Graphics/ctrl_beamLaserOuter");
        _laserCtrl = _laserBase.Find("ctrl_top");
        // The beam starts retracted, and its collision box is shrunk by EPSILON until Update sizes
        // it.
        _laserCtrl.localPosition = Vector3.zero;
        _laserCollision = _laser.Find("_Collision");
        _laserCollision.localScale = Vector3.one * EPSILON;

        _beamRaysTransform = _laser.FindChild("_Graphics/rays");
        _beamRaysMaterial = _beamRaysTransform.renderer.material;

        // Chain stuff
        _min = transform.Find("_Min").position;
        // Together with _Min, this marker bounds where the chain's center may follow the player;
        // SetConnections later widens both to cover every member.
        _max = transform.Find("_Max").position;

        _masks = Masks.Get("Collidable");
        _collision._mask = _masks;

        // Second box of ±0.4 units around the bot, used in Update for world collision, for
        // blocking velocity and for crush detection.
        _collisionAABB = new CollisionAABB(this.gameObject, _aabb);

        _collisionAABB.SetBounds(new Vector3(-0.4f, -0.4f), new Vector3(0.4f, 0.4f));
        _collisionAABB._mask = Masks.Get("Collidable");

        // Sphere of radius 0.25 that CheckBeams tests against gravity and burst beams.
        _bv = new BVSphere();
        _bv._radius = 0.25f;
        _bv._position = transform.position;

        // Replaces the bound of 10 with a random phase between 0 and 10 for the sine bob.
        _randomYOffset = UnityEngine.Random.Range(0f, _randomYOffset);

        // The target starts at the bot's position; once it is parented to the center, its offset
        // from the center becomes _originalTargetPos.
        _target = new GameObject("Target");
        _target.transform.position = transform.position;

        // Both sounds loop and follow the bot. Update sets the laser volume and pitch from the
        // beam length each frame, and OnDestroy releases both sounds.
        _sparkObject = MM.Get._audioManager.PlaySound(_sparkClip, true, this.transform);
        AudioType audioType;
        _laserObject = MM.Get._audioManager.PlaySound(_laserClip, true, this.transform, out audioType);
    }

    /// <summary>
    /// Appends this bot and every bot after it along forward links. The walk stops at eb, the bot
    /// that started it, which closes a loop, or at the end of an open chain. Each appended bot
    /// drops its own chain list and its controller role.
    /// </summary>
    void GetChain(ref List<ElectricBot> l, ElectricBot eb)
    {
        if (this != eb)
        {
            _electricBots = null;
            _controlSpeed = false;
            l.Add(this);
        } else {
            return;
        }

        if (_closestElectricBot)
        {
            _closestElectricBot.GetChain(ref l, eb);
        }
    }

    /// <summary>
    /// Vector3.zero tells the overload to place a new center at the members' middle.
    /// </summary>
    void SetConnections()
    {
        SetConnections(Vector3.zero);
    }

    /// <summary>
    /// Makes this bot the chain's controller: it collects the members, merges their movement boxes,
    /// creates or reuses the shared center, and gives every member the center, the box, its back
    /// link and its target offset. centerPos places a newly created center; Vector3.zero means use
    /// the members' middle.
    /// </summary>
    void SetConnections(Vector3 centerPos)
    {
        if (_electricBots == null)
        {
            _electricBots = new List<ElectricBot>();
        } else {
            _electricBots.Clear();
        }
        _electricBots.Add(this);
        // A bot left without a forward link (the tail of an open chain whose head died) forms a
        // chain of one.
        if (_closestElectricBot != null)
        {
            _closestElectricBot.GetChain(ref _electricBots, this);
        }

        // A count of one is also reached when the forward link points back at this bot, since
        // GetChain then adds nothing.
        if (_electricBots.Count == 1)
        {
            // This is working as it should - a disabled electricbot will have no chain and _laserActive = false
            _pointingElectricBot = _closestElectricBot;
            // The forward link moves into the back link slot, so no beam is drawn; Update sets
            // _controlSpeed after this returns, so the chain is not rebuilt every frame.
            _closestElectricBot = null;
            _laserActive = false;
            return;
        }

        // Sight checks restart at the controller.
        _raycastFrom = 0;

        Vector3 centerPosition = Vector3.zero;
        for (int i = 0; i < _electricBots.Count; i++)
        {
            centerPosition += _electricBots[i].transform.position;
            _min.x = Mathf.Min(_min.x, _electricBots[i]._min.x);
            _min.y = Mathf.Min(_min.y, _electricBots[i]._min.y);
            _max.x = Mathf.Max(_max.x, _electricBots[i]._max.x);
            _max.y = Mathf.Max(_max.y, _electricBots[i]._max.y);
        }

        // Mean position of the members: bots at (0,0), (3,0) and (0,3) give (1,1). Two bots use
        // their midpoint.
        if (_electricBots.Count > 2)
        {
            centerPosition /= _electricBots.Count;
        } else {
            centerPosition = Vector3.Lerp(_electricBots[0].transform.position, _electricBots[1].transform.position, 0.5f);
        }
        // A bot that already shares a center reuses it where it stands, so centerPos and
        // centerPosition only place a new center.
        if (!_center)
        {
            _center = new GameObject("Center");
            if (centerPos == Vector3.zero)
            {
                _center.transform.position = centerPosition;
            } else {
                _center.transform.position = centerPos;
            }
            _center.transform.parent = transform.parent;
        }

        foreach (ElectricBot eb in _electricBots)
        {
            eb._center = _center;
            eb._min = _min;
            eb._max = _max;
            // Reparenting keeps the target's world position, so its local position is now its
            // offset from the center.
            eb._target.transform.parent = _center.transform;

            if (eb._closestElectricBot != null)
            {
                eb._closestElectricBot._pointingElectricBot = eb;
            }

            // Vector3.zero marks an offset that has not been captured yet; later rebuilds restore
            // the first offset instead of recording a target that has moved.
            if (eb._originalTargetPos == Vector3.zero)
            {
                eb._originalTargetPos = eb._target.transform.localPosition;
            } else {
                eb._target.transform.localPosition = eb._originalTargetPos;
            }

            // In a two-bot chain only the controller keeps its beam on, so a pair that links both
            // ways shows one beam.
            if (_electricBots.Count == 2 && eb != this)
            {
                eb._laserActive = false;
            }
        }
    }

    /// <summary>
    /// Runs on the controller only. Every CHECK_FOR_PLAYER seconds it moves the shared center onto
    /// the player, clamped to the chain's box, or back to the members' middle once the player is
    /// lost. Every frame it places each member's target and turns each member toward the center.
    /// </summary>
    void SetSpeed()
    {
        PlayerBase player = MM.Get._playerManager.GetClosestPlayer(_center.transform.position);
        float dt = PidTimer._deltaTime;

        _raycastTimer += dt;
        if (_raycastTimer >= CHECK_FOR_PLAYER)
        {
            // Arbitrarily hard coded values, why not?
            if (CanSeePlayer(player))
            {
                _center.transform.position = player._aabb._position;
                // The clamp keeps the center inside the merged box: a player at x = 20 with a box
                // x range of [-5, 5] puts the center at x = 5.
                _center.transform.position = new Vector3(Mathf.Clamp(_center.transform.position.x, _min.x, _max.x), Mathf.Clamp(_center.transform.position.y, _min.y, _max.y));
                _couldSeePlayer = true;
            } else if (_couldSeePlayer)
            {
                // Calculate a new mid-position
                Vector3 centerPosition = Vector3.zero;
                for (int i = 0; i < _electricBots.Count; i++)
                {
                    centerPosition += _electricBots[i].transform.position;
                }
                if (_electricBots.Count > 2)
                {
                    centerPosition /= _electricBots.Count;
                } else {
                    centerPosition = Vector3.Lerp(_electricBots[0].transform.position, _electricBots[1].transform.position, 0.5f);
                }
                _center.transform.position = centerPosition;
                _couldSeePlayer = false;
            }
            _raycastTimer = 0f;
        }

        for (int i = 0; i < _electricBots.Count; i++)
        {
            if (_electricBots[i]._target == null)
            {
                Debug.Log("ERROR");
            }

            // Adjust targets if they are behind an obstacle (raycast)
            RaycastHit hit;
            // If an obstacle lies between the center and a member's target offset, the target is
            // pulled in to the hit point so that the bot does not aim through the wall.
            if (Physics.Linecast(_center.transform.position, _center.transform.TransformPoint(_electricBots[i]._originalTargetPos), out hit, _masks))
            {
                _electricBots[i]._target.transform.position = hit.point;
            } else {
                _electricBots[i]._target.transform.localPosition = _electricBots[i]._originalTargetPos;
            }

            // Rotate towards the new target
            Vector3 relativeDirectionTop = Vector3.Normalize(_center.transform.position - _electricBots[i].transform.position);
            // Adding 270 degrees to the direction angle turns the bot's local up axis to face the
            // center.
            Vector3 rotationTop = new Vector3(0, 0, 270 + Mathf.Atan2(relativeDirectionTop.y, relativeDirectionTop.x) * Mathf.Rad2Deg);

            // A Slerp factor of dt*10 covers 10 percent of the remaining turn when dt is 0.01.
            Quaternion finalRotation = Quaternion.Slerp(_electricBots[i].transform.rotation, Quaternion.Euler(rotationTop), dt * 10);

            // Rotate the little beeper
            if (_electricBots[i].transform.rotation != finalRotation)
            {
                _electricBots[i].transform.rotation = finalRotation;
            }
        }

    }

    /// <summary>
    /// Tests one member per call, taking turns by index. A member sees the player when its own beam
    /// is clear, the player is within _maxFindPlayerDistance, and neither an obstacle nor a smoke
    /// bomb blocks the line. After a sighting, failed checks still return true until the turn comes
    /// back to the member that last saw. With three members and member 0 the last to see, failures
    /// at 0 and 1 return true and the failure at 2 returns false.
    /// </summary>
    bool CanSeePlayer(PlayerBase pb)
    {
        if (pb == null)
        {
            return false;
        }

        if (_electricBots[_raycastFrom]._seesTarget && Vector3.Distance(_electricBots[_raycastFrom].transform.position, pb._aabb._position) < _maxFindPlayerDistance && !Physics.Linecast(_electricBots[_raycastFrom].transform.position, pb._aabb._position, _masks) && !SmokeBombDeployed.TestRay(_electricBots[_raycastFrom].transform.position, pb._aabb._position))
        {
            _firstInSight = _raycastFrom;
            return true;
        }
        _raycastFrom = (_raycastFrom + 1) % _electricBots.Count;
        if (_raycastFrom != _firstInSight && _couldSeePlayer)
        {
            return true;
        }
        return false;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        AudioObject.Release(ref _laserObject);
        AudioObject.Release(ref _sparkObject);
    }

    public override void Update()
    {
        // A bot with no back link that does not yet control a chain becomes its controller;
        // setting _controlSpeed afterwards stops this from running every frame.
        if (!_pointingElectricBot && !_controlSpeed)
        {
            SetConnections();
            _controlSpeed = true;
        }

        base.Update();
        float dt = PidTimer._deltaTime;
        _time += dt;

        // A lone bot skips SetSpeed and keeps whatever target it already has.
        if (_controlSpeed && _electricBots.Count > 1)
        {
            SetSpeed();
        }

        CheckBeams(_bv);

        // Each collision result removes the velocity component whose sign is opposite to it: a
        // positive vertical result removes downward velocity, and a negative one removes upward
        // velocity.
        if (_collisionAABB.GetVerticalCollision() > 0)
        {
            _velocity.y = Mathf.Max(0f, _velocity.y);
        }
        if (_collisionAABB.GetVerticalCollision() < 0)
        {
            _velocity.y = Mathf.Min(0f, _velocity.y);
        }
        if (_collisionAABB.GetHorizontalCollision() > 0)
        {
            _velocity.x = Mathf.Max(0f, _velocity.x);
        }
        if (_collisionAABB.GetHorizontalCollision() < 0)
        {
            _velocity.x = Mathf.Min(0f, _velocity.x);
        }

        Vector3 speed = Vector3.zero;
        // A burst beam sets velocity outright to 75 percent of the beam's speed. A gravity beam
        // only steers velocity toward its pull, changing each axis by at most 10 units per second
        // per second.
        if (_currentBurstBeam != null)
        {
            speed = (Vector3)_currentBurstBeam._dir * _currentBurstBeam._speed * 0.75f; 
            _velocity.x = speed.x;
            _velocity.y = speed.y;
        }
        else if (_currentBeam != null)
        {
            speed += (Vector3)_currentBeam.GetBeamSpeed(_aabb._position, 2f, 2f);
            _velocity.x = Mathf.Clamp(speed.x, _velocity.x - dt * 10f, _velocity.x + dt * 10f);
            _velocity.y = Mathf.Clamp(speed.y, _velocity.y - dt * 10f, _velocity.y + dt * 10f);
        }

        float length = float.PositiveInfinity;
        if (_closestElectricBot != null)
        {
            // The beam runs between points 0.35 units along each bot's up axis.
            length = Vector3.Distance(transform.position + transform.up * 0.35f, _closestElectricBot.transform.position + _closestElectricBot.transform.up * 0.35f);
            Vector3 relativeDirectionTop = Vector3.Normalize(_closestElectricBot.transform.position + _closestElectricBot.transform.up * 0.35f - (transform.position + transform.up * 0.35f));
            Vector3 rotationTop = new Vector3(0, 0, 270 + Mathf.Atan2(relativeDirectionTop.y, relativeDirectionTop.x) * Mathf.Rad2Deg);
            // Rotate the little beeper
            Quaternion finalRotationBeam = Quaternion.Euler(rotationTop);
            if (_laser.rotation != finalRotationBeam)
            {
                _laser.rotation = finalRotationBeam;
            }
            float possibleMaxLength = length;
            // Rotate towards the new target
            relativeDirectionTop = Vector3.Normalize(_target.transform.position - (transform.position + transform.up * 0.7f));
            rotationTop = new Vector3(0, 0, 270 + Mathf.Atan2(relativeDirectionTop.y, relativeDirectionTop.x) * Mathf.Rad2Deg);
            RaycastHit hit;
            // A blocked beam drops to zero length and marks this bot as unable to spot the player
            // in CanSeePlayer.
            if (Physics.Linecast(transform.position + transform.up * 0.35f, _closestElectricBot.transform.position + _closestElectricBot.transform.up * 0.35f, out hit, _collision._mask))
            {
                possibleMaxLength = 0f;
                _seesTarget = false;
            } else {
                _seesTarget = true;
            }

            // Example at dt 0.02: a beam of length 2 heading for 8 grows to 3 this frame.
            _length = Mathf.Clamp(possibleMaxLength, _length - 50f * dt, _length + 50f * dt);
            // Volume is the fraction of the gap the beam covers, and it is silent when the beam is
            // blocked. Pitch falls as the beam grows: length 5 gives a pitch of 1.5.
            _laserObject.SetVolume(possibleMaxLength == 0 ? 0f : _length / (possibleMaxLength));
            _laserObject._source.pitch = 2f - _length / 10f;

            // rotationTop.z plus 90 degrees is again the angle of the direction to the target, so
            // the force points at the target.
            float angle = rotationTop.z + 90f;
            Vector3 forceDirection = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
            _oldVelocity = _velocity;
            _velocity += forceDirection * _speed * dt;
            // Control acceleration to avoid too much power?
            float magnitudeOldVelocity = _oldVelocity.magnitude;
            float magnitudeVelocity = _velocity.magnitude;

            // Past _maxSpeed, the speed may not rise above the previous frame's speed, and above
            // 2.2 it also decays by 2*dt per frame. Example: old speed 3 and new speed 3.05 at dt
            // 0.02 are capped to 3, then reduced to 2.88.
            if (magnitudeVelocity > _maxSpeed)
            {
                magnitudeVelocity = Mathf.Min(magnitudeVelocity, Mathf.Max(magnitudeOldVelocity, _maxSpeed));
                _velocity = _velocity.normalized * (magnitudeVelocity) * (magnitudeVelocity > _maxSpeed * 1.1f ? 1f - dt * 2f : 1f);
            }
            _length = Mathf.Max(_length, 0f);
        } else {
            // Without a forward link the beam retracts, velocity slows at 1.6 units per second per
            // second, and _seesTarget stays true so that the tail of an open chain can still spot
            // the player.
            _laserCtrl.localPosition = Vector3.forward * Mathf.MoveTowards(_laserCtrl.localPosition.z, 0f, dt * 25f);
            _velocity = Vector3.MoveTowards(_velocity, Vector3.zero, dt * _speed * 2f);
            _laserCollision.localScale = Vector3.one * EPSILON;
            length = 0f;

            _length = Mathf.Clamp(0f, _length - 50f * dt, _length + 50f * dt);
            _seesTarget = true;
        }


        // Velocity moves the collision box position; the bob added below changes only the
        // transform, so it never builds up in _aabb.
        Vector3 targetPos = _aabb._position + _velocity * dt;

        _oldVelocity = _velocity;
        _aabb._position = targetPos;

        BVSphere bvs = _bv;
        Vector3 fp = _aabb._position;
        transform.position = fp;
        bvs._position = fp;

        _y = Mathf.Sin(_time + _randomYOffset) * 0.15f;

        transform.position += Vector3.up * _y;

        _collisionAABB.SetStartupValues();
        _collisionAABB.WorldCollision();

        // Being crushed by world collision kills the bot and ends this frame's update.
        if (_collisionAABB.IsGettingCrushed())
        {
            Kill();
            return;
        }

        float length2 = 0f;
        if (_closestElectricBot != null)
        {
            // Beam thickness: the fraction of the gap covered, times 10, multiplied by two sine
            // flickers of up to 6 and 8 percent. A fully extended beam gives about 10, so the base
            // scale below is about 1.
            length2 = _length / length;
            length2 *= 10f;
            length2 *= (1f + 0.06f * Mathf.Sin(50000f * _time * Mathf.PI / 180)) + (0.08f * Mathf.Sin(5000f * _time * Mathf.PI / 180));
        }
        length2 = Mathf.Max(length2, 0.001f);
        if (_closestElectricBot != null && _laserActive)
        {
            _laserBase.localScale = new Vector3(length2 / 10, length2 / 10, 1f);
        } else {
            _laserBase.localScale = 0.001f * Vector3.one;
        }

        // The ray texture scrolls at 0.75 units per second and spins at 30 degrees per second.
        _beamRaysMaterial.SetTextureOffset("_MainTex", new Vector2(0f, -_time * 0.5f * 1.5f));
        _beamRaysTransform.localRotation = Quaternion.Euler(new Vector3(270f, 0f, _time * 30f));
        _beamRaysTransform.localScale = Vector3.MoveTowards(_beamRaysTransform.localScale, new Vector3(0.5f, 0.5f, 1), dt * 10f);

        _laserCtrl.localPosition = Vector3.forward * _length;

        if (_closestElectricBot != null && _laserActive)
        {
            // The collision box is centered at half the beam length and is as tall as the beam, so
            // it spans from the bot to the beam tip.
            _laserCollision.transform.localPosition = new Vector3(0f, _length / 2, 0f);
            _laserCollision.transform.localScale = new Vector3(0.2f, Mathf.Max(_length, 0.001f), 3f);
        } else {
            _laserCollision.transform.localPosition = new Vector3(0f, 0f, 0f);
            _laserCollision.transform.localScale = EPSILON * Vector3.one;
        }
    }

    /// <summary>
    /// When the bot sits between two others, it links them to each other and has the next bot
    /// rebuild and control the chain, keeping the current center position. A bot at either end only
    /// drops its links. Its own links, chain list and target are then cleared before the base death
    /// sequence runs.
    /// </summary>
    public override void Kill()
    {
        if (_pointingElectricBot && _closestElectricBot)
        {
            _pointingElectricBot._closestElectricBot = _closestElectricBot;
            _closestElectricBot._pointingElectricBot = _pointingElectricBot;

            Vector3 pos = Vector3.zero;
            if (_center)
            {
                pos = _center.transform.position;
            }
            _closestElectricBot._controlSpeed = true;
            _closestElectricBot.SetConnections(pos);
        }
        _controlSpeed = false;
        _closestElectricBot = null;
        _pointingElectricBot = null;
        _electricBots = null;
        if (_target)
        {
            GameObject.Destroy(_target);
        }
        base.Kill();
    }
}
