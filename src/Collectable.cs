/*
 * A star that homes in on the first player who touches it while accepting pickups. On the way it
 * speeds up, shrinks near the player and raises the pitch of a looping pull sound, then credits
 * its value and destroys itself. Untouched stars can be tugged by others through BeingDraggedBy
 * and drift with Velocity, reflecting off Collidable geometry. A unique star is destroyed on Start
 * when its save flag is set.
 */
using UnityEngine;

public class Collectable : CollisionBehavior, ICollisionBehaviour
{
    public bool _isUnique = true;
    public int _value = 1;

    private const float MIN_SPEED = 5f;
    private const float MAX_SPEED = 50f;
    private const float SPEED_ACC = 25f;
    private const float MAX_DRAG_SPEED = 1f;
    private const float DRAG_SPEED_ACC = 70f;
    private const float DRAG_SPEED_DEACC = 0.5f;

    private int _mask;
    /// <summary>
    /// Once set it stays set, so the star serves only the first player and ignores later touches
    /// and drags.
    /// </summary>
    private bool _touched;

    private Vector3 _velocity = Vector3.zero;

    private float _speed;

    private PlayerBase _owner;

    private Vector3 _startScale;

    private Vector3 _dragVelocity;

    public Animation _a1;
    public Animation _a2;

    private float _pullTime;
    private float _pullVolume;

    public Material _connectionMaterial;

    public AudioClip[] _audioCollect;
    public AudioClip _audioPull;
    private AudioObject _audioObjectPull;

    CollisionBehavior.Type ICollisionBehaviour._type { get { return CollisionBehavior.Type.collectable; } }

    void ICollisionBehaviour.OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        // Did we hit the player?
        if (!_touched && icb._type == CollisionBehavior.Type.player && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pickup))
        {
            _touched = true;
            _owner = (PlayerBase)icb;
            _speed = MIN_SPEED;
            AudioType audioType;
            _audioObjectPull = MM.Get._audioManager.PlaySound(
                _audioPull, true,
                 transform, out audioType);
            // A random loop start keeps overlapping pull sounds out of phase; volume starts at 0
            // and Update fades it up to the audio type's volume.
            _audioObjectPull._source.time = Random.Range(0f, _audioObjectPull._source.clip.length);
            _pullTime = 0f;
            _pullVolume = audioType._volume;
            _audioObjectPull.SetVolume(0f);
        }
    }

    public Vector3 Velocity
    {
        get
        {
            return _velocity;
        }
        set
        {
            _velocity = value;
        }
    }

    public override void Start()
    {
        // Destroy is deferred, so the rest of Start still runs.
        if (_isUnique && MM.Get._gameState.GetFlag(GetComponent<SaveObjectScript>().GetID()))
            Destroy(gameObject);
        RegisterListner(this);
        SphereCollider col = GetComponent<SphereCollider>();
        if (col)
            col.radius = 1 / transform.localScale.magnitude;
        _mask = Masks.Get("Collidable");
        _dragVelocity = Vector3.zero;
        _startScale = transform.localScale;
        _touched = false;
        _pullTime = 0f;
        _pullVolume = 0f;
        if (_a1 != null && _a1["pickupStar"] != null)
        {
            _a1.Play("pickupStar");
            _a1["pickupStar"].time = Random.Range(0f, 1f) * _a1["pickupStar"].length;
        }
        if (_a2 != null && _a2["pickupStar_beam"] != null)
        {
            _a2.Play("pickupStar_beam");
            _a2["pickupStar_beam"].time = Random.Range(0f, 1f) * _a2["pickupStar_beam"].length;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        AudioObject.Release(ref _audioObjectPull);
    }

    public override void Update()
    {
        //Move towards the player if touched
        float dt = PidTimer._deltaTime;
        Vector3 move = Vector3.zero;
        if (_touched)
        {
            Vector3 delta = _owner._aabb._position - transform.position;
            float dist = delta.magnitude;

            //Picked up
            if (dist < _speed * dt)
            {
                _owner._backpack._starCount += _value;
                _owner._backpack._starCountTotal += _value;

                if (_value == 2)
                    MM.Get._playerManager.AddStarsBox();

                MM.Get._gameManager.AddStatistic(GameManager.Statistic.STARS_COLLECTED, _value);
                if (_isUnique)
                    MM.Get._gameState.SetFlag(GetComponent<SaveObjectScript>().GetID(), true);

                MM.Get._audioManager.PlaySound(_audioCollect[Random.Range(0, _audioCollect.Length)], false,
                transform.position);

                AudioObject.Release(ref _audioObjectPull);

                Destroy(gameObject);
                return;
            }
            // Speed grows by 25 per second from 5 to the cap of 50 in about 1.8 seconds.
            _speed = Mathf.Min(_speed + SPEED_ACC * dt, MAX_SPEED);
            move += delta.normalized * _speed * dt;
            float r = Mathf.Clamp01(delta.magnitude);
            // Shrinks linearly once within one unit of the player.
            transform.localScale = _startScale * r;

            if (_audioObjectPull)
            {
                _pullTime += dt;
                float dist01 = delta.magnitude / 2;
                // Pitch lerps from 2 down to 1 as distance goes 0 to 2, plus 3 per second of
                // pulling, capped at 8; at distance 1 after 0.5 seconds that is 1.5 + 1.5 = 3.
                float pitchAdd = Mathf.Min(Mathf.Lerp(2, 1, dist01) + _pullTime * 3, 8);
                _audioObjectPull._source.pitch = pitchAdd;
                _audioObjectPull.SetVolume(Mathf.Min(_audioObjectPull.Volume + dt * 2, _pullVolume));
            }
        }

        //Apply drag from other star
        if (_dragVelocity.sqrMagnitude > MAX_DRAG_SPEED)
            _dragVelocity = _dragVelocity.normalized * MAX_DRAG_SPEED;
        if (_dragVelocity.sqrMagnitude > 0)
        {
            float mag = _dragVelocity.magnitude;
            // Drag loses 0.5 speed per second.
            _dragVelocity = Mathf.Max(0, mag - DRAG_SPEED_DEACC * dt) * _dragVelocity.normalized;
            move += _dragVelocity * dt;
        }

        //Should we move?
        if (_velocity.sqrMagnitude + move.sqrMagnitude > float.Epsilon)
        {
            //Break velocity
            _velocity = Vector3.MoveTowards(_velocity, Vector3.zero, dt * 5f);
            //Apply movement
            Vector3 p = transform.position;
            p += move + _velocity * dt;
            //Raycast for movement
            RaycastHit hit;
            // On a hit, both velocity and step are reflected across the surface normal, and the
            // reflected step is added to the target point.
            if (Physics.Linecast(transform.position, p, out hit, _mask))
            {
                //Reflect
                _velocity = Vector3.Reflect(_velocity, hit.normal);
                move = Vector3.Reflect(move, hit.normal);
                p = p + move + _velocity * dt;
            }
            if (p != transform.position)
                transform.position = p;
        }
    }

    /// <summary>
    /// Adds a pull toward c of 70 per second scaled by 1 - distRatio; distRatio 0.5 gives 35.
    /// Ignored once touched.
    /// </summary>
    public void BeingDraggedBy(Collectable c, float distRatio)
    {
        if (_touched)
            return;

        Vector3 drag = c.transform.position - transform.position;

        _dragVelocity += drag.normalized * (1 - Mathf.Clamp01(distRatio)) * DRAG_SPEED_ACC * PidTimer._deltaTime;
    }

    public bool IsTouched()
    {
        return _touched;
    }
}
