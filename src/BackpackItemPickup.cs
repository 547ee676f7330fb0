/*
 * A pickup that gives backpack items to a touching player, bobs in place, pushes neighbouring
 * pickups apart, works its way out of level geometry and can be thrown or dispensed. Start takes
 * off the amount a save flag records as already taken and registers this object as listener of its
 * child "_Collision" behaviour, so touches arrive in OnTouch, which calls Pickup, updates that
 * flag, plays a sound and may start PickUpAnimation. Coroutines and Update move the logical
 * position _pos rather than the transform. LateUpdate then copies _pos to the transform and
 * _floatOffset to the "Graphics" child every frame.
 */
using UnityEngine;
using System.Collections;

public class BackpackItemPickup : MonoBehaviour, ICollisionBehaviour
{
    /// <summary>
    /// Amount still to give. For unique pickups Start subtracts the amount saved under the object's
    /// ID, and Pickup lowers it by what was accepted.
    /// </summary>
    public int _count = 1;
    public BackpackItem.Type _itemType;
    public bool _isUnique = true;
    /// <summary>
    /// When set, Pickup offers the full _count to every backpack index instead of only the touching
    /// player.
    /// </summary>
    public bool _giveToAllPlayers;
    /// <summary>
    /// When set, Pickup always asks for 9 and never lowers _count, and Start removes the number
    /// mesh.
    /// </summary>
    public bool _giveMissingAmount;

    private Material _iconMaterial;
    private Material _numberMaterial;

    /// <summary>
    /// Seconds spent steering toward _safePos before FindSafeSpotExpensive may run again while
    /// still overlapping geometry.
    /// </summary>
    public const float EXPENSIVE_TEST_INTERVAL = 1;

    public const float FORCE = 100f;
    public const float MAX_VELOCITY = 100f;
    /// <summary>
    /// Deceleration per second applied to _velocity in Update, so a full MAX_VELOCITY of 100 dies
    /// out in 0.5 seconds.
    /// </summary>
    public const float BREAK = 200f;
    /// <summary>
    /// Used three ways: to shrink the overlap radius, as the bob amplitude, and as the final drift
    /// speed of DispendPickupUpdate.
    /// </summary>
    public const float BUFFER = -0.1f;

    private Vector3 _velocity = Vector3.zero;

    /// <summary>
    /// Largest scale axis times collider radius, recomputed each Update, used as the ground probe
    /// length while thrown.
    /// </summary>
    private float _rayLenght;

    private SphereCollider _collider;

    [HideInInspector]
    public Vector3 _pos;
    private float _expensiveTestCooldown;
    /// <summary>
    /// Last position found free of Collidable geometry, used as the steering target while the
    /// cooldown runs.
    /// </summary>
    private Vector3 _safePos;

    public Texture[] _itemTextures;

    private FoldBehavior _fold;

    [System.Serializable]
    public class AudioHolder
    {
        public BackpackItem.Type _itemType;
        public AudioClip _audio;
    }
    public AudioHolder[] _audioCollects;
    public AudioClip _audioCollectDefault;
    public AudioClip _audioFull;

    /// <summary>
    /// Bump animation phase: set to 1 by Pickup and run down to 0 in Update.
    /// </summary>
    private float _animationT;

    /// <summary>
    /// Starts at -999 in Start so the first enter passes the 0.5 second gap check.
    /// </summary>
    private float _pickupTimestamp;

    /// <summary>
    /// Positive values count down to a forced fold, after which it becomes -1 so the next fold to T
    /// 0 destroys the object.
    /// </summary>
    private float _despawnIn;

    /// <summary>
    /// While true, Update skips the idle bob so the throw and dispense coroutines own the vertical
    /// offset.
    /// </summary>
    private bool _thrown;

    private float _startTime;

    /// <summary>
    /// Local offset of the Graphics child; its z of -0.25 is also the depth DispendPickupUpdate
    /// eases toward.
    /// </summary>
    private Vector3 _floatOffset = new Vector3(0, 0, -0.25f);


    private Transform _graphics;

    CollisionBehavior.Type ICollisionBehaviour._type { get { return CollisionBehavior.Type.backpackItemPickup; } }
    void ICollisionBehaviour.OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        // Only players whose collision behaviour accepts the pickup category are served.
        if (icb._type == CollisionBehavior.Type.player && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pickup))
        {
            if (args._collisionType == CollisionBehavior.CollisionType.exit)
            {
                // Stamping on exit means a re-enter within 0.5 seconds is ignored; exit at 10.0
                // and enter at 10.3 gives nothing.
                _pickupTimestamp = PidTimer._time;
            }
            if (args._collisionType == CollisionBehavior.CollisionType.enter && PidTimer._time - _pickupTimestamp > 0.5f)
            {
                _pickupTimestamp = PidTimer._time;
                // Pickup returns the amount actually accepted; 0 takes the "full" sound branch.
                int amount = Pickup(((PlayerBase)icb)._playerNum);
                if (amount > 0)
                {
                    if (_isUnique)
                    {
                        // The flag holds a running total taken. With _count 3 and 2 accepted the
                        // flag becomes 2, and on the next Start _count is 3 - 2 = 1.
                        string id = GetComponent<SaveObjectScript>().GetID();
                        int currentCount = MM.Get._gameState.GetFlagAsInt(id);
                        MM.Get._gameState.SetFlag(id, currentCount + amount);
                    }

                    AudioClip audioClip = _audioCollectDefault;
                    // The add variant keeps the default clip; otherwise the last AudioHolder
                    // matching the item type with a clip wins.
                    if (!(this is BackpackItemPickupAdd))
                    {
                        foreach (AudioHolder a in _audioCollects)
                            if (a._itemType == _itemType && a._audio != null)
                                audioClip = a._audio;
                    }
                    MM.Get._audioManager.PlaySound(audioClip, false,
                        transform.position);
                    // The object only stays when it is unique with count left; a non-unique pickup
                    // is animated away after any successful pickup, even with some left.
                    if (!_isUnique || _count <= 0 || this is BackpackItemPickupAdd)
                        StartCoroutine(PickUpAnimation((PlayerBase)icb));
                }
                else
                {
                    MM.Get._audioManager.PlaySound(_audioFull, false,
                        transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Adds the force, then caps the length at MAX_VELOCITY while keeping the direction; (80,0,0)
    /// plus (60,0,0) becomes (100,0,0).
    /// </summary>
    public void AddForce(Vector3 force)
    {
        _velocity += force;
        _velocity = _velocity.normalized * Mathf.Min(_velocity.magnitude, MAX_VELOCITY);
    }

    public void SetDespawn(float seconds)
    {
        _despawnIn = seconds;
    }

    // Use this for initialization
    public void Start()
    {
        // Destroy is deferred to the end of the frame, so the rest of Start still runs for a spent
        // unique pickup.
        if (_isUnique)
        {
            _count -= MM.Get._gameState.GetFlagAsInt(GetComponent<SaveObjectScript>().GetID());
            if (_count <= 0)
                Destroy(gameObject);
        }

        // A "_Collision" child with CollisionBehavior and SphereCollider components is required;
        // its radius feeds every overlap test.
        Transform col = transform.FindChild("_Collision");
        col.GetComponent<CollisionBehavior>().RegisterListner(this);
        _collider = col.GetComponent<SphereCollider>();
        _pos = transform.position;
        // Random bob phase of up to 0.3 seconds so neighbouring pickups do not bob in step.
        _startTime = Random.Range(0, 0.3f);
        _rayLenght = Mathf.Max(Mathf.Max(transform.localScale.x, transform.localScale.y), transform.localScale.z) * _collider.radius;
        _animationT = 0;
        _pickupTimestamp = -999;
        GameObject g = transform.FindChild("Graphics").gameObject;
        // The icon sits in material slot 1 of the "pickup" mesh; _itemTextures is indexed by the
        // item type's enum value.
        _iconMaterial = g.transform.FindChild("pickup").gameObject.GetComponent<MeshRenderer>().materials[1];
        _iconMaterial.mainTexture = _itemTextures[(int)_itemType];
        //Hide the star icon if it's not part of the upgrades.
        bool hideStar = false;
        if (_itemType == BackpackItem.Type.BagOfGravel)
            hideStar = true;
        if (_itemType == BackpackItem.Type.Slingshot)
            hideStar = true;

        // The number child is removed for missing-amount pickups, loses its renderer for the two
        // star-hidden types, and otherwise shows the count.
        Transform numberTransf = g.transform.Find("number");
        if (numberTransf)
        {
            if (_giveMissingAmount)
                Destroy(numberTransf.gameObject);
            else
            {
                MeshRenderer m = numberTransf.GetComponent<MeshRenderer>();
                if (hideStar)
                    Destroy(m);
                else
                {
                    _numberMaterial = m.materials[0];
                    UpdateNumberMaterial();
                }
            }
        }

        _fold = GetComponent<FoldBehavior>();
    }

    public void ThrowPickup(float dir, float speed, float acc)
    {
        _thrown = true;
        StartCoroutine(ThrowPickupUpdate(dir, speed, acc));
    }

    /// <summary>
    /// Phase one falls at 10 per second until a Collidable surface lies within the step plus 0.5
    /// below. Phase two starts at 7.5 upward and eases to -2 at 15 per second, about 0.63 seconds,
    /// while levelling rotation and easing z. Phase three eases from -2 to BUFFER. MoveTowards
    /// lands exactly on its target, so the equality tests end each loop.
    /// </summary>
    public IEnumerator DispendPickupUpdate()
    {
        _thrown = true;
        bool moveDown = true;
        float speed = 10f;
        while (moveDown)
        {
            float distance = PidTimer._deltaTime * speed;
            if (Physics.Linecast(transform.position, transform.position - transform.up * (distance + 0.5f), Masks.Get("Collidable")))
            {
                moveDown = false;
            }
            transform.Translate(Vector3.down * distance);
            // Kept in step because LateUpdate would otherwise snap the transform back to the old
            // _pos.
            _pos = transform.position;
            yield return 0;
        }

        speed *= 0.75f;
        while (!moveDown)
        {
            float distance = PidTimer._deltaTime * speed;
            speed = Mathf.MoveTowards(speed, -2f, PidTimer._deltaTime * 15);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0f, 0f, 0f), PidTimer._deltaTime * 1.5f);
            _pos.y += distance;
            _pos.z = Mathf.MoveTowards(_pos.z, _floatOffset.z, PidTimer._deltaTime * 3);
            transform.position = _pos;
            if (speed == -2f)
                moveDown = true;
            yield return 0;
        }
		


        while (moveDown)
        {
            float distance = PidTimer._deltaTime * speed;
            speed = Mathf.MoveTowards(speed, BUFFER, PidTimer._deltaTime * 2f);
            _pos.y += distance;
            _pos.z = Mathf.MoveTowards(_pos.z, _floatOffset.z, PidTimer._deltaTime * 3f);
            transform.position = _pos;
            if (speed == BUFFER)
                moveDown = false;
            yield return 0;
        }

        _thrown = false;
        // Restarts the bob phase once the coroutine releases control.
        _startTime = 0;
    }

    /// <summary>
    /// Integrates vertical speed with gravity -16 clamped to ±30, and moves z linearly from the
    /// start depth to 0 over one second.
    /// </summary>
    public IEnumerator ThrowPickupUpdate(float dir, float speed, float y_speed)
    {
        Vector3 source = transform.position;
        float time = 0f; //seconds at which current position occured      
        float y_old_speed = y_speed;
        float y_acc = -16f;
        bool stop = false;
        Vector3 lastPos = Vector3.zero;

        while (true)
        {
            Vector3 newPos = new Vector3(0f, 0f);
            y_old_speed = y_speed;
            y_speed = y_speed + y_acc * PidTimer._deltaTime;
            y_speed = Mathf.Clamp(y_speed, -30f, 30f);
            newPos.y = y_speed * PidTimer._deltaTime;
            newPos = _pos + newPos;
            time = Mathf.Clamp(time + 1f * PidTimer._deltaTime, 0f, 1f);
            newPos.z = Mathf.Lerp(source.z, 0f, time);

            // After a bounce, ends at the apex of the rebound, once vertical speed turns from
            // positive to negative near the bounce point.
            if (stop && (newPos.y - lastPos.y) < _rayLenght + 0.5f && 0f < y_old_speed && y_speed < 0f)
                break;

            //cast ray at the end of object and test collision with wall
            if (_rayLenght > 0f && y_speed < 0f)
            {
                Ray ray = new Ray(_pos, Vector3.down);

                // Probes down by the ray length plus this frame's fall. A slow hit ends the throw;
                // a fast one keeps the height and rebounds at 40%, so -20 becomes 8.
                if (Physics.Raycast(ray, _rayLenght + Mathf.Abs(y_speed * PidTimer._deltaTime), Masks.Get("Collidable")))
                {
                    if (-6 + y_acc * PidTimer._deltaTime < y_speed)
                        break;
                    newPos.y = _pos.y;
                    lastPos = _pos;
                    stop = true;
                    y_speed = -y_speed * 0.4f;
                }
            }
            _pos = newPos;

            yield return 0;

        }


        _thrown = false;
        _startTime = 0;
        // _startTime is 0 here, so the sine terms vanish: the current offset folds into _pos and
        // the offset becomes 0, with no visible jump.
        _pos.y = _pos.y + _floatOffset.y - Mathf.Sin(_startTime * 3) * 0.1f;
        _floatOffset.y = Mathf.Sin(_startTime * 3) * 0.1f;
    }

    public void Update()
    {
        if (PidTimer._isPaused)
            return;

        // At a fold T of 0, a pickup with _despawnIn of 0 or more folds out, while one whose
        // despawn already fired (-1) is destroyed.
        if (_fold.GetT() == 0)
        {
            if (_despawnIn >= 0) _fold.FoldOut();
            else Destroy(gameObject);
        }


        float dt = PidTimer._deltaTime;

        // Each neighbour pickup is pushed away in the XY plane. The push lerps from 30 at the
        // shrunken radius to 100 at the centre, so half the radius away gives 65, times dt.
        Collider[] cols = Physics.OverlapSphere(_pos, _collider.radius + BUFFER, 1 << LayerMask.NameToLayer("CollisionBehaviourNoSelf"));
        foreach (Collider c in cols)
        {
            if (c.transform.parent != null)
            {
                BackpackItemPickup bip = c.transform.parent.GetComponent<BackpackItemPickup>();
                QuestItemPickup qip;
                if (bip && bip != this)
                {
                    Vector3 delta = bip._pos - _pos;
                    delta.z = 0;
                    delta.Normalize();
                    bip.AddForce(delta * Mathf.Lerp(FORCE * 0.3f, MAX_VELOCITY, 1 - (Vector3.Distance(bip._pos, _pos) / (_collider.radius + BUFFER))) * dt);
                }
                else if((qip = c.transform.parent.GetComponent<QuestItemPickup>()) != null)
                {
                    Vector3 delta = qip._pos - _pos;
                    delta.z = 0;
                    delta.Normalize();
                    qip.AddForce(delta * Mathf.Lerp(FORCE * 0.3f, MAX_VELOCITY, 1 - (Vector3.Distance(qip._pos, _pos) / (_collider.radius + BUFFER))) * dt);
                }
            }
        }

        // While overlapping geometry, a search first stores a free spot in _safePos or destroys
        // the object when none is found. For the next second the pickup is pushed toward that spot
        // in proportion to the gap. Reaching it clears the cooldown, so the next overlapping frame
        // searches again.
        if (Physics.CheckSphere(_pos, _collider.radius + BUFFER, Masks.Get("Collidable")))
        {
            if (_expensiveTestCooldown > 0)
            {
                float m = (_safePos - _pos).sqrMagnitude;
                if (m > float.Epsilon) AddForce((_safePos - _pos) * dt * MAX_VELOCITY);
                else _expensiveTestCooldown = 0;
                _expensiveTestCooldown = Mathf.Max(0, _expensiveTestCooldown - dt);
            }
            else
            {
                _safePos = _pos;
                if (!FindSafeSpotExpensive(ref _safePos, _collider.radius + BUFFER))
                {
                    Destroy(this.gameObject);
                    return;
                }
                _expensiveTestCooldown = EXPENSIVE_TEST_INTERVAL;
            }
        }
        else
        {
            _expensiveTestCooldown = 0f;
            _safePos = _pos;
        }

        _pos += _velocity * dt;
        _velocity = Vector3.MoveTowards(_velocity, Vector3.zero, dt * BREAK);

        //Update collider values
        _rayLenght = Mathf.Max(Mathf.Max(transform.localScale.x, transform.localScale.y), transform.localScale.z) * _collider.radius;

        if (!_thrown)
        {
            _startTime += PidTimer._deltaTime;
            // Bob of amplitude 0.1 at 3 radians per second, applied to Graphics in LateUpdate.
            _floatOffset.y = Mathf.Sin(_startTime * 3) * BUFFER;
        }

        if (_animationT > 0f)
        {
            // Runs from 1 to 0 in 0.2 seconds; the scale peaks at 1.3 halfway and this overwrites
            // localScale.
            _animationT = Mathf.Max(0f, _animationT - dt * 5f);
            float z = Mathf.Sin(_animationT * Mathf.PI);
            transform.localScale = Vector3.one * (1f + 0.3f * z);
        }
        if (_despawnIn > 0f)
        {
            _despawnIn -= dt;
            if (_despawnIn <= 0f)
            {
                // Forced fold with _despawnIn at -1 leads the fold check above to destroy the
                // object.
                _fold.ForceFold();
                _despawnIn = -1f;
            }
        }
    }

    /// <summary>
    /// Breadth search of up to three rounds. A candidate that CheckPosition finds clear is written
    /// to position and returns true. Otherwise its push-out points are queued, keyed by squared
    /// distance from the original position so the nearest are tried first; points at an equal
    /// distance keep only the first. On failure position is left unchanged.
    /// </summary>
    public static bool FindSafeSpotExpensive(ref Vector3 position, float radius)
    {
        System.Collections.Generic.SortedList<float, Vector3> positionsToCheck = new System.Collections.Generic.SortedList<float, Vector3>();
        positionsToCheck.Add(0, position);

        for (int extensive = 0; extensive < 3; extensive++)
        {
            System.Collections.Generic.SortedList<float, Vector3> todo = new System.Collections.Generic.SortedList<float, Vector3>();
            foreach (System.Collections.Generic.KeyValuePair<float, Vector3> positionToCheck in positionsToCheck)
            {
                Vector3[] possibilities;
                if (CheckPosition(positionToCheck.Value, radius, 16, out possibilities))
                {
                    position = positionToCheck.Value;
                    return true;
                }
                foreach (Vector3 possibility in possibilities)
                {
                    float m = (possibility - position).sqrMagnitude;
                    if (!todo.ContainsKey(m)) todo.Add(m, possibility);
                }
            }
            positionsToCheck = todo;
        }
        return false;
    }
    /// <summary>
    /// Casts 16 rays in the XY plane, starting at +Y. An outward ray that hits within the radius
    /// yields a point 1.1 radii back from the hit. Otherwise an inward ray from the rim catches
    /// surfaces the centre sits inside, since Physics.Raycast ignores colliders containing its
    /// origin, and yields a point 1.1 radii outward. No hit at all means the position is clear.
    /// </summary>
    private static bool CheckPosition(Vector3 position, float radius, int steps, out Vector3[] followups)
    {
        bool hit = false;
        System.Collections.Generic.List<Vector3> potentialFollowups = new System.Collections.Generic.List<Vector3>();
        for (int i = 0; i < steps; i++)
        {
            const float TAU = Mathf.PI * 2;
            float dir = (TAU / steps) * i;
            Vector3 vectorDir = new Vector3(Mathf.Sin(dir), Mathf.Cos(dir), 0);

            RaycastHit hitInfo;
            if (Physics.Raycast(new Ray(position, vectorDir), out hitInfo, radius, Masks.Get("Collidable")))
            {
                hit = true;
                potentialFollowups.Add(hitInfo.point - vectorDir * radius * 1.1f);
            }
            else if (Physics.Raycast(new Ray(position + vectorDir * radius, -vectorDir), out hitInfo, radius, Masks.Get("Collidable")))
            {
                hit = true;
                potentialFollowups.Add(hitInfo.point + vectorDir * radius * 1.1f);
            }
        }

        if (!hit)
        {
            followups = new Vector3[0];
            return true;
        }
        followups = potentialFollowups.ToArray();
        return false;
    }

    public void LateUpdate()
    {
        transform.position = _pos;
        if (_graphics == null)
            _graphics = transform.FindChild("Graphics");
        // Graphics is looked up lazily here, so it works even if LateUpdate runs before Start.
        _graphics.localPosition = _floatOffset;
    }

    /// <summary>
    /// Dispensed pickups are made non-unique so no save flag is kept, start unfolded, then run the
    /// drop-and-float coroutine.
    /// </summary>
    public void DispendTo()
    {
        _isUnique = false;
        _fold = GetComponent<FoldBehavior>();
        _fold._startFolded = false;
        StartCoroutine(DispendPickupUpdate());
    }

    private void OnDrawGizmos()
    {
        string filename = string.Empty;
        if (_itemType == BackpackItem.Type.AntiGravityBoots) filename = "pickups/GravityProofBoots";
        if (_itemType == BackpackItem.Type.BagOfGravel) filename = "pickups/BagOfGravel";
        if (_itemType == BackpackItem.Type.Bomb) filename = "pickups/Bomb";
        if (_itemType == BackpackItem.Type.BurstBeam) filename = "pickups/BurstBeam";
        if (_itemType == BackpackItem.Type.LaserBeam) filename = "pickups/LaserBeam";
        if (_itemType == BackpackItem.Type.LifeVest) filename = "pickups/Vest";
        if (_itemType == BackpackItem.Type.MusicalBox) filename = "pickups/MusicBox";
        if (_itemType == BackpackItem.Type.Slingshot) filename = "pickups/Slingshot";
        if (_itemType == BackpackItem.Type.SmokeBomb) filename = "pickups/SmokeBomb";
        if (_itemType == BackpackItem.Type.TimedBomb) filename = "pickups/TimedBomb";
        if (filename != string.Empty) Gizmos.DrawIcon(transform.position, filename);
    }

    protected virtual int Pickup(int collidedPlayer)
    {
        int addedAmount = 0;
        // Asks for 9 per backpack; the count is neither lowered nor shown.
        if (_giveMissingAmount)
            _count = 9;

            //Pick up all of it
        if (_giveToAllPlayers)
        {
            // Each backpack is offered the full _count, so the summed amount can exceed _count and
            // drive it below zero.
            for (int i = 0; i < MM.Get._gameState._backPacks.Length; i++)
            {
                addedAmount += MM.Get._gameState.AcquireItem(i, _itemType, _count);
            }
        }
        else
            addedAmount = MM.Get._gameState.AcquireItem(collidedPlayer, _itemType, _count);

        if (_giveMissingAmount)
        {
            _animationT = 1;
            if (addedAmount == 0)
                return 0;
            // Reports 9 when anything was added, 0 otherwise.
            return _count;
        }

        //Update remaining count
        if (addedAmount > 0)
        {
            _count -= addedAmount;
            if (_count > 0 && _numberMaterial != null)
                UpdateNumberMaterial();
        }
        // The bump plays even when nothing was accepted.
        _animationT = 1;

        return addedAmount;
    }

    /// <summary>
    /// Grows to twice size in 1/12 second, then shrinks to zero over 1/16 second while lerping
    /// toward the player's AABB position, then destroys the object.
    /// </summary>
    private IEnumerator PickUpAnimation(PlayerBase player)
    {
        float timer = 0f;
        while (timer < 1f)
        {
            timer = Mathf.Min(timer + PidTimer._deltaTime * 12, 1);
            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 2, timer);
            yield return 0;
        }
        while (timer > 0f)
        {
            timer = Mathf.Max(timer - PidTimer._deltaTime * 16, 0);
            transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * 2, timer);
            transform.position = Vector3.Lerp(player._aabb._position, _pos + _floatOffset, timer);
            yield return 0;
        }
        Destroy(gameObject);
    }

    private void UpdateNumberMaterial()
    {
        // Digits sit in a 3 by 3 atlas read from the top. _count 5 gives index 4, column 1 and row
        // 1, so the offset is (0.333, 0.333).
        int count = Mathf.Clamp(_count - 1, 0, 9);
        _numberMaterial.SetTextureOffset("_MainTex", new Vector2(0.3333333f * (count % 3), 1 - 0.3333333f * (count / 3) - 0.3333333f));
        _numberMaterial.SetTextureScale("_MainTex", Vector2.one * 0.3333333f);
    }
}
