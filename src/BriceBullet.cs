/*
 * Drives one pooled bullet fired by a Brice. Each frame until it is placed, it picks a landing
 * spot near the target player. Spots over water are rejected, and so are spots near other placed
 * bullets, unless a 2.5-second allowance has passed. Once placed, it flies to the spot, shows a
 * falloff marker there, then grows into an explosion whose collider damages what it touches. The
 * static _bullets list and _timestamp are shared by every instance and coordinate the spacing.
 * Initialize must run before Start, and Destroy, Kill or the pool's Reset clear audio, scale and
 * list membership.
 */
using System.Collections.Generic;
using UnityEngine;

public class BriceBullet : MonoBehaviour, IPrefabPoolObject, ICollisionBehaviour
{
    /// <summary>
    /// Passed with a zero vector into each Damage dealt on contact.
    /// </summary>
    public Damage _damage;
    private Brice _brice;
    private PlayerBase _targetPlayer;
    private float _speed;
    private float _radiusEnd;
    private float _scaleSpeed;
    private GameObject _collision;
    private SphereCollider _collider;
    private Vector3 _targetPosition;
    /// <summary>
    /// Explosion graphic scale captured in Initialize; CleanUp restores it, so the next reuse
    /// captures the same value again.
    /// </summary>
    private Vector3 _initialExplosionScale;
    private bool _hasTargetPosition;
    /// <summary>
    /// Frames spent failing to find a placement; past 90 the bullet gives up.
    /// </summary>
    private int _targetPositionTryCount;
    /// <summary>
    /// Expansion progress from 0 to 1; reaching 1 marks full size and starts the destroy timer.
    /// </summary>
    private float _scale;
    private float _destroyTimer;
    private bool _isAggressive;
    private bool _isCrazy;
    private bool _isExpanding;
    private Transform _graphicsExplosion;
    private Transform _graphicsFalloff;
    private Material _materialFallOff;
    private Material _materialExplosion;
    private bool _isFullSize;
    private float _lightingTimer;
    public AudioClip[] _audioShoot;
    public AudioClip _audioLock;
    public AudioClip _audioExplode;
    public AudioClip _audioHit;
    public AudioClip _audioStop;
    private AudioObject _audioObjectShoot;
    private AudioObject _audioObjectExplode;
    private bool _audioLockPlayed;

    /// <summary>
    /// Shared by all bullets: time of the last placement that ignored the spacing check.
    /// </summary>
    private static float _timestamp;

    /// <summary>
    /// Bullets that have chosen a target; they join on placement and leave in CleanUp, so spacing
    /// checks only see bullets still placed.
    /// </summary>
    public static List<BriceBullet> _bullets = new List<BriceBullet>();

    public void Start()
    {
        _collision = transform.FindChild("_Collision").gameObject;
        _collision.GetComponent<CollisionBehavior>().RegisterListner(this);
        // The collider stays off until the bullet reaches its target and starts expanding.
        _collision.SetActiveRecursively(false);
        _collider = _collision.GetComponent<SphereCollider>();
        // The explosion and falloff transforms are found in Initialize, so Initialize must have
        // run before this; reading .material creates per-instance copies, which OnDestroy
        // destroys.
        _materialExplosion = _graphicsExplosion.GetComponent<MeshRenderer>().material;
        _materialFallOff = _graphicsFalloff.GetComponent<MeshRenderer>().material;
    }

    public void Initialize(Brice brice, PlayerBase targetPlayer, bool isAggressive, bool isCrazy)
    {
        if (!isAggressive)
        {
            _speed = 7;
            _radiusEnd = 1.3f;
            _scaleSpeed = 0.333f;
        }
        else
        {
            _speed = 7;
            _radiusEnd = 1.3f;
            _scaleSpeed = 0.333f;
        }

        _isAggressive = isAggressive;
        _isCrazy = isCrazy;
        // Every field changed by a previous use is reset here, because pooled instances are
        // reused.
        _hasTargetPosition = false;
        _targetPlayer = targetPlayer;
        _brice = brice;
        _targetPositionTryCount = 0;
        _scale = 0;
        _destroyTimer = 0;
        _isExpanding = false;
        _audioLockPlayed = false;
        _isFullSize = false;

        _graphicsExplosion = transform.FindChild("_Graphics/_Explosion");
        _graphicsFalloff = transform.FindChild("_Graphics/_Falloff");
        _graphicsExplosion.gameObject.SetActiveRecursively(false);
        _graphicsFalloff.gameObject.SetActiveRecursively(false);

        // Captured while the graphic is at its unscaled size, which CleanUp restores before the
        // instance goes back to the pool.
        _initialExplosionScale = _graphicsExplosion.localScale;

        // Re-shows the bullet mesh, which is hidden when a previous use reached full size.
        transform.FindChild("_Graphics/_Bullet").gameObject.active = true;
    }

    public void Update()
    {
        // Paused frames neither move, grow nor count down.
        if (PidTimer._isPaused)
        {
            return;
        }

        float deltaTime = PidTimer._deltaTime;

        // Placement is retried every frame until it succeeds, and the target is recomputed from
        // the player's current position each time.
        if (!_hasTargetPosition)
        {
            _targetPosition = _targetPlayer._aabb._position;
            _targetPosition.z = 0;

            if (_isAggressive)
            {
                // Leads the target by the player's speed times 1.0.
                _targetPosition += _targetPlayer._speed * 1.0f;
            }

            if (_isCrazy)
            {
                // Random offset of 1 to 5 units in a random direction.
                float angle = Random.value * Mathf.PI * 2;
                float crazyJump = Random.Range(1.0f, 5.0f);
                _targetPosition.x += Mathf.Cos(angle) * crazyJump;
                _targetPosition.y += Mathf.Sin(angle) * crazyJump;
            }

            // Up to five tries per frame. Each adds a random offset of radius _radiusEnd times
            // tries/5, and the offsets pile up on _targetPosition. With _radiusEnd 1.3 the radii
            // are 0, 0.26, 0.52, 0.78 and 1.04.
            for (int tryPlacing = 0; tryPlacing < 5; tryPlacing++)
            {
                float angle = Random.value * Mathf.PI * 2;
                float r = _radiusEnd * Mathf.Clamp01(tryPlacing / 5.0f);

                Vector3 offset = Vector3.zero;
                offset.x += Mathf.Cos(angle) * r;
                offset.y += Mathf.Sin(angle) * r;

                _targetPosition += offset;

                // Casts from 10 units back on z forward through 20 units; a hit on the Water mask
                // rejects this try.
                if (Physics.Raycast(_targetPosition + Vector3.back * 10.0f, Vector3.forward, 20, Masks.Get("Water")))
                {
                    continue;
                }

                bool canPlace = false;

                // The flag is raised when another placed bullet's target lies closer than both
                // radii plus 1.5; with two radii of 1.3 that is within 4.1 units.
                foreach (BriceBullet bb in _bullets)
                {
                    if (bb._hasTargetPosition)
                    {
                        float dist = _radiusEnd + bb._radiusEnd + 1.5f;
                        Vector3 direction = bb._targetPosition - _targetPosition;
                        if (direction.sqrMagnitude < dist * dist)
                        {
                            canPlace = true;
                            break;
                        }
                    }
                }

                // Unless allowed timer has run out
                bool allowed = PidTimer._time - _timestamp > 2.5f;
                // Placement goes ahead when no nearby bullet raised the flag, or when 2.5 seconds
                // have passed since the last override; in that case this bullet claims the shared
                // timestamp.
                if (!canPlace || allowed)
                {
                    if ( allowed )
                    {
                        _timestamp = PidTimer._time;
                    }
                    // The bullet is moved to Brice's shoot position only once a target is
                    // accepted.
                    transform.position = _brice.GetShootPosition();
                    _hasTargetPosition = true;
                    _bullets.Add(this);

                    // Picks one shoot clip at random; Random.Range with ints excludes the upper
                    // bound.
                    _audioObjectShoot = MM.Get._audioManager.PlaySound(_audioShoot[Random.Range(0, _audioShoot.Length)], false, transform);

                    return;
                }
            }

            // Post-increment means the check sees 0 through 91, so the bullet is returned to the
            // pool on the 92nd frame without a placement; it plays no stop sound because Destroy
            // is used, not Kill.
            if (_targetPositionTryCount++ > 90)
            {
                Destroy();
            }
        }
        else
        {
            Vector3 position = transform.position;
            Vector3 direction = _targetPosition - position;
            direction.z = 0;
            // Steps at _speed per second but never past the remaining distance, so it lands
            // exactly on the target; z stays unchanged because direction.z is zeroed.
            position += direction.normalized * Mathf.Min(_speed * deltaTime, direction.magnitude);
            transform.position = position;

            if (_hasTargetPosition)
            {
                // Marker alpha is 1 within 5 units of the target and fades linearly to 0 at 10;
                // for example, 7.5 units gives 0.5.
                float falloffAlpha = 1.0f - Mathf.Clamp01((((transform.position - _targetPosition).magnitude) - 5) / 5);

                Color mainColor = Color.white;
                mainColor.a = falloffAlpha;

                if (!_graphicsFalloff.gameObject.active)
                {
                    _graphicsFalloff.gameObject.SetActiveRecursively(true);
                }
                _graphicsFalloff.position = _targetPosition;
                _materialFallOff.SetColor("_MainColor", mainColor);

                // The lock sound plays once, on the first frame the bullet is inside 10 units.
                if (falloffAlpha > 0 && !_audioLockPlayed)
                {
                    MM.Get._audioManager.PlaySound(_audioLock, false, _targetPosition);
                    _audioLockPlayed = true;
                }
            }

            // direction was measured before this frame's step, so expansion starts on the frame
            // that begins within 0.1 units of the target.
            if (direction.sqrMagnitude < 0.01f && !_isExpanding)
            {
                _isExpanding = true;
                _collision.SetActiveRecursively(true);

                // The shoot sound is interpolated toward 0 while the explosion sound starts; the
                // null guard keeps the explosion sound to a single play.
                if (_audioObjectShoot != null)
                {
                    _audioObjectShoot.Interpolate(0.0f, 0.5f);
                }

                if (_audioObjectExplode == null)
                {
                    _audioObjectExplode = MM.Get._audioManager.PlaySound(_audioExplode, false, transform.position);
                }

                _graphicsExplosion.gameObject.SetActiveRecursively(true);
            }

            if (_isExpanding)
            {
                // With _scaleSpeed 0.333, _scale goes from 0 to 1 in about three seconds.
                _scale = Mathf.Clamp01(_scale + deltaTime * _scaleSpeed);

                // Lightning.
                _lightingTimer += deltaTime;

                // Every 0.05 seconds the explosion spins to a random angle and its alpha texture
                // offset jumps to 0, 0.25 or 0.5.
                if (_lightingTimer > 0.05f)
                {
                    _lightingTimer = 0;
                    _graphicsExplosion.Rotate(Vector3.forward, Random.Range(0.0f, 360.0f));
                    _materialExplosion.SetTextureOffset("_AlphaTex", new Vector2(Random.Range(0,3) * 0.25f, 0));
                }

                if (!_isFullSize)
                {
                    // Scale the explosion.
                    float expansion = Mathf.Pow(_scale, 0.333f);
                    _graphicsExplosion.localScale = Vector3.one * 2.9f * expansion;
                    _collider.radius = expansion * _radiusEnd;

                    if (_scale >= 1)
                    {
                        // Once full size is reached, scale is no longer written in this block, so
                        // the shrink below is not overwritten.
                        _isFullSize = true;
                        transform.FindChild("_Graphics/_Bullet").gameObject.active = false;
                    }
                }
            }

            if (_scale >= 1)
            {
                _destroyTimer += deltaTime;

                if (_destroyTimer > 7.9f)
                {
                    // Over the last 0.1 of the 8 seconds, t falls from 1 to a floor of 0.01. This
                    // shrinks the explosion relative to its initial scale and fades the marker; a
                    // timer of 7.95 gives t 0.5.
                    float t = Mathf.Max(0.01f, (8 - _destroyTimer) / 0.1f);
                    _graphicsExplosion.localScale = _initialExplosionScale * t;
                    _materialFallOff.SetColor("_MainColor", new Color(1, 1, 1, t));
                }

                if (_destroyTimer > 8)
                {
                    // Kill, unlike Destroy, plays the stop sound for a placed bullet.
                    Kill();
                }
            }
        }
    }

    /// <summary>
    /// Ends the bullet with a stop sound if it had been placed, then returns it to the pool.
    /// </summary>
    public void Kill()
    {
        if (_hasTargetPosition)
        {
            MM.Get._audioManager.PlaySound(_audioStop, false, transform.position);
        }
        Destroy();
    }

    public void Destroy()
    {
        CleanUp();
        // Relies on SetPrefab having supplied the prefab the pool expects.
        MM.Get._prefabPoolManager.ReturnInstance(gameObject, _prefab);
    }

    private void CleanUp()
    {
        AudioObject.Release(ref _audioObjectShoot);
        AudioObject.Release(ref _audioObjectExplode);

        if (_graphicsExplosion != null)
        {
            _graphicsExplosion.localScale = _initialExplosionScale;
        }

        // Leaving the shared list frees this spot for other bullets' spacing checks.
        _bullets.Remove(this);
    }

    /// <summary>
    /// On engine destruction this also clears shared state and frees the per-instance material
    /// copies made in Start.
    /// </summary>
    public void OnDestroy()
    {
        CleanUp();
        Destroy(_materialFallOff);
        Destroy(_materialExplosion);
    }

    public CollisionBehavior.Type _type
    {
        get { return CollisionBehavior.Type.bullet; }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        // Contacts only count once expansion has begun, which is also when the collider becomes
        // active.
        bool explodedAndReady = _isExpanding;

        // Only hit if it has already exploded.
        if (explodedAndReady)
        {
            // Only hit player that hasn't smokebomb.
            if (icb is PlayerBase && (icb as PlayerBase)._inSmokeBomb > 0)
            {
                return;
            }

            // Only enter events deal damage.
            if (args._collisionType == CollisionBehavior.CollisionType.enter)
            {
                IDamageable damageable = icb as IDamageable;
                if (null != damageable && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage))
                {
                    damageable.TakeDamage(new Damage(_damage, Vector3.zero));

                    if (icb is PlayerBase)
                    {
                        _brice.OnPlayerWasHitByBullet();
                        // A player hit jumps straight to the last 0.1 seconds of the lifetime.
                        // With _scale at 1, the next Update marks full size and hides the bullet
                        // mesh, then the shrink-out runs and Kill follows.
                        _destroyTimer = 7.9f;
                        _scale = 1.0f;
                        AudioObject.Release(ref _audioObjectExplode);
                        MM.Get._audioManager.PlaySound(_audioHit, false, transform.position);
                    }
                }
            }
        }
    }

    private GameObject _prefab;
    public void SetPrefab(GameObject prefab)
    {
        _prefab = prefab;
    }

    /// <summary>
    /// Pool callback; it only clears audio, scale and list membership, and Initialize resets the
    /// rest.
    /// </summary>
    public void Reset()
    {
        CleanUp();
    }
}
