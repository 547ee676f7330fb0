/*
 * An enemy that hovers in place, watches a rectangular zone for players, charges one in a straight
 * line, then coasts to a stop and resumes watching. Update runs a state machine over four flags:
 * looking (bobbing and scanning for players), alerted (a short swell of the graphics), chasing
 * (fixed speed with sphere casts ahead), and bouncing (slowing down after a hit, a timeout or
 * leaving the zone). GetMinAndMax builds the zone, and Start and the editor gizmo both call it.
 * While the enemy manager reports an active music box, alert and chase are cancelled and motion
 * winds down.
 */
using UnityEngine;

public class AirChargeBot : EnemyBase
{
    public Transform	   _minObject;
    public Transform	   _maxObject;
    /// <summary>
    /// Corners of the watch zone. When marker objects are used, only their x and y are copied.
    /// </summary>
    Vector3				   _min, _max;
    GameObject			   _graphics;
    bool				   _isLooking, _isAlerted, _isChasing, _isBouncing;
    /// <summary>
    /// Set when a charge begins with this enemy already outside the zone, so leaving the zone
    /// cannot end that charge until the enemy has been inside it once.
    /// </summary>
    bool				   _startedOutside;
    Vector3				   _direction;
    float				   _speed;
    float				   _timer;
    /// <summary>
    /// Bob offset applied last frame. It is subtracted before the new one is added, so the bobbing
    /// never drifts the rest height.
    /// </summary>
    float				   _y;
    float				   _lookTimer;
    float				   _floatFrequency;
    float				   _radius			   = 0.4f;
    public GameObject	   _graphicsAngry;
    float				   _lookDistance;
    float				   _lookAngle;
    public float		   _aggressionDistance = 7f;
    float				   _startScale;
    public AudioClip	   _audioAwake;
    public AudioClip	   _audioCharge;

    override public void Start()
    {
        base.Start();
        _isLooking = true;
        _isAlerted = false;
        _isChasing = false;
        _isBouncing = false;
        _direction = Vector3.zero;
        _speed = 0.0f;
        _lookTimer = 0f;
        _floatFrequency = 3f + Random.Range(-1f, 1f) * 0.25f;
        _lookDistance = 0f;
        _lookAngle = 0f;
        // f is r·√2. With r = 0.4 that is about 0.566, so the bounds span about ±0.283 on each
        // axis.
        float f = Mathf.Sqrt(_radius * _radius * 2f);
        _collision.SetBounds(Vector3.one * f * -0.5f, Vector3.one * f * 0.5f);
        _graphics = transform.Find("_Graphics").gameObject;
        RegisterCollisionBehavior(this, CollisionBehavior.Category.damage | CollisionBehavior.Category.pressure);
        _startScale = _graphics.transform.localScale.x;
        SetAngry(false);
        GetMinAndMax();
    }

    /// <summary>
    /// Shows either the angry object or the parent's skinned mesh, never both.
    /// </summary>
    void SetAngry(bool b)
    {
        _graphicsAngry.SetActiveRecursively(b);
        _graphicsAngry.transform.parent.GetComponent<SkinnedMeshRenderer>().enabled = !b;
    }

    override public void Update()
    {
        if (PidTimer._isPaused) return;
        base.Update();
        float dt = PidTimer._deltaTime;
        if (_isChasing && ! MM.Get._enemyManager.ActiveMusicBox)
        {
            // While chasing, the tilt grows by 4 per second, capped at 0.8.
            _lookDistance = Mathf.Clamp(_lookDistance + dt * 4f, 0f, 0.8f);
        }

        if (_isAlerted && ! MM.Get._enemyManager.ActiveMusicBox)
        {
            _timer += dt;
            // The sine peaks at 1 when the timer reaches 0.125 s and returns to 0 at 0.25 s, so
            // the graphics swell by up to one unit and then hold the start scale until the 0.5 s
            // switch to chasing.
            float size = _startScale + Mathf.Sin(Mathf.Min(_timer * 4, 1f) * Mathf.PI);
            _graphics.transform.localScale = Vector3.one * size;
            if (_timer > 0.5f)
            {
                _isAlerted = false;
                _isChasing = true;
                _timer = 0f;
                MM.Get._audioManager.PlaySound(_audioCharge, false, _aabb._position);
            }
        }

        if (_isChasing && ! MM.Get._enemyManager.ActiveMusicBox)
        {
            _speed = 8f;
            _timer += dt;
            RaycastHit hit;
            // The cast looks ahead exactly one frame's travel. On a hit, the direction is
            // reflected off the surface and kept in the xy plane.
            if (Physics.SphereCast(new Ray(_aabb._position, _direction), _radius, out hit,
                                   _speed * dt, _collision._mask))
            {
                _direction = Vector3.Reflect(_direction, hit.normal);
                _direction.z = 0f;
                _direction.Normalize();
                _isChasing = false;
                _isBouncing = true;
                _speed *= 0.5f;
            }

            // A charge lasts at most one second. The end checks are not exclusive, so a hit plus a
            // timeout in the same frame halves the speed twice, from 8 to 2.
            if (_timer > 1f)
            {
                _isChasing = false;
                _isBouncing = true;
                _speed *= 0.5f;
            }

            if (Mathf.Abs(_collision.GetVerticalCollision()) > 0.5f
             || Mathf.Abs(_collision.GetHorizontalCollision()) > 0.5f)
            {
                _isChasing = false;
                _isBouncing = true;
                _speed *= 0.5f;
            }

            // The enemy has left the zone once its centre is farther from the zone centre than the
            // zone's half-size plus its own extents, on either axis.
            Vector3 distFromBerry = _aabb._position - (_max + _min) * 0.5f;
            if (Mathf.Abs(distFromBerry.x) > (_max.x - _min.x) * 0.5f + _aabb._extents.x
             || Mathf.Abs(distFromBerry.y) > (_max.y - _min.y) * 0.5f + _aabb._extents.y)
            {
                if (! _startedOutside)
                {
                    _isChasing = false;
                    _isBouncing = true;
                    _speed *= 0.5f;
                }
            }
            else
            {
                _startedOutside = false;
            }
        }

        if (_isBouncing)
        {
            // Speed falls by 8 per second, so a bounce that starts at 4 stops in 0.5 s. The enemy
            // only returns to looking once the tilt has also faded to zero.
            _speed -= dt * 8f;
            _lookDistance = Mathf.Clamp01(_lookDistance - dt * 2f);
            if (_speed < 0f && _lookDistance < float.Epsilon)
            {
                _speed = 0f;
                _isBouncing = false;
                _isLooking = true;
                _lookTimer = 0f;
                SetAngry(false);
            }
        }

        if (MM.Get._enemyManager.ActiveMusicBox)
        {
            _speed = Mathf.MoveTowards(_speed, 0f, dt * 10f);
            _isAlerted = false;
            _isChasing = false;
            _isLooking = true;
            SetAngry(false);
            _lookDistance = Mathf.MoveTowards(_lookDistance, 0f, dt);
        }

        // The move is skipped for the whole frame if anything lies within this frame's step.
        if (_speed * dt > 0f
         && ! Physics.SphereCast(new Ray(_aabb._position, _direction), _radius, _speed * dt, _collision._mask))
        {
            _aabb._position += _direction * _speed * dt;
        }

        // Collision is resolved after the move, and being crushed kills the enemy.
        _collision.SetStartupValues();
        _collision.WorldCollision();

        if (_collision.IsGettingCrushed())
        {
            Kill();
        }

        transform.position = _aabb._position;

        // The tilt points along _lookAngle, and _lookDistance (treated as radians) sets how far it
        // leans.
        _graphics.transform.rotation = Quaternion.Euler(Mathf.Cos(_lookAngle) * _lookDistance * Mathf.Rad2Deg,
        												Mathf.Sin(_lookAngle) * _lookDistance * Mathf.Rad2Deg,
        												0f);


		if (EditorInterface.Get._layerCollision)
			_aabb.RenderWireframe(Color.red);

        if (_isLooking && ! MM.Get._enemyManager.ActiveMusicBox)
        {
            _lookTimer += dt;
            // The old bob offset is removed before the new one is applied.
            _aabb._position.y -= _y;
            _aabb._position.y += Mathf.Sin(_lookTimer * _floatFrequency) * 0.15f;
            _y = Mathf.Sin(_lookTimer * _floatFrequency) * 0.15f;
        }

        foreach (PlayerBase p in MM.Get._playerManager.GetPlayers())
        {
            if (_isLooking && ! MM.Get._enemyManager.ActiveMusicBox)
            {
                // Players inside a smoke bomb are never noticed.
                if (p._inSmokeBomb == 0f)
                {
                    Vector3 distFromBerry = p._aabb._position - (_max + _min) * 0.5f;
                    // This only checks that the player's box overlaps the zone. The enemy's own
                    // position is checked separately below.
                    if (Mathf.Abs(distFromBerry.x) < (_max.x - _min.x) * 0.5f + p._aabb._extents.x
                     && Mathf.Abs(distFromBerry.y) < (_max.y - _min.y) * 0.5f + p._aabb._extents.y)
                    {
                        Vector3 v = p._aabb._position - _aabb._position;
                        if (v.sqrMagnitude < _aggressionDistance * _aggressionDistance)
                        {
                            Vector3 direction = v.normalized;
                            float distance = v.magnitude;
                            // Two rays, offset sideways by the radius perpendicular to the line of
                            // sight, must both be clear, so the whole body width has an
                            // unobstructed path.
                            Vector3 off = Vector3.Cross(direction, Vector3.forward) * _radius;
                            if (! Physics.Raycast(new Ray(transform.position - off, direction), distance, _collision._mask)
                             && ! Physics.Raycast(new Ray(transform.position + off, direction), distance, _collision._mask))
                            {
                                _direction = p._aabb._position - _aabb._position;
                                _direction.z = 0f;
                                _direction.Normalize();
                                _isAlerted = true;
                                _isLooking = false;
                                _timer = 0f;
                                _speed = 0f;
                                // The angle is measured from the up axis rather than the x axis.
                                _lookAngle = Mathf.Atan2(_direction.y, _direction.x) - Mathf.PI / 2;
                                _lookDistance = 0f;
                                SetAngry(true);
                                MM.Get._audioManager.PlaySound(_audioAwake, false, _aabb._position);

                                _startedOutside = false;
                                // Records whether the charge starts from outside the zone, using
                                // the same test as the chase exit check.
                                Vector3 distFromBerryToPlayer = _aabb._position - (_max + _min) * 0.5f;
                                if (Mathf.Abs(distFromBerryToPlayer.x) > (_max.x - _min.x) * 0.5f + _aabb._extents.x
                                 || Mathf.Abs(distFromBerryToPlayer.y) > (_max.y - _min.y) * 0.5f + _aabb._extents.y)
                                {
                                    _startedOutside = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    void OnDrawGizmos()
    {
        if (! EditorInterface.Get._layerAI) return;

        // In the editor Start has not run, so the zone is rebuilt for every draw.
        if (! Application.isPlaying)
        {
            GetMinAndMax();
        }
        Gizmos.color = Color.red;
        Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0f), new Vector3(_max.x, _max.y, 0f));
        Gizmos.DrawLine(new Vector3(_min.x, _min.y, 0f), new Vector3(_max.x, _min.y, 0f));
        Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0f), new Vector3(_min.x, _min.y, 0f));
        Gizmos.DrawLine(new Vector3(_max.x, _max.y, 0f), new Vector3(_max.x, _min.y, 0f));
        Gizmos.color = Color.white;
    }

    void GetMinAndMax()
    {
        // The two markers may be placed at any corners. Without both of them, the zone defaults to
        // 2 by 2 units centred on the enemy.
        if (_minObject && _maxObject)
        {
            Vector3 s = _minObject.transform.position, t = _maxObject.transform.position;
            _min.x = Mathf.Min(s.x, t.x);
            _min.y = Mathf.Min(s.y, t.y);
            _max.x = Mathf.Max(s.x, t.x);
            _max.y = Mathf.Max(s.y, t.y);
        }
        else
        {
            _min = _max = transform.position;
            _min.x -= 1;
            _min.y -= 1;
            _max.x += 1;
            _max.y += 1;
        }
    }
}
