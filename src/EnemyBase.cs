/*
 * Shared enemy behaviour. Start registers the enemy with the enemy manager, creates its collision
 * box and collision handler, sets full health and finds a lifebar. Touch contacts deal _damage to
 * damageable partners, TakeDamage lowers health and calls Kill at zero, and Kill runs the death
 * effects once, moves the lifebar out to the parent and removes the object through the overridable
 * Destroy. CheckBeams, called by subclasses with their bounding volume, picks the gravity beam and
 * the burst beam that act on the enemy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class EnemyBase : EntityBase
{
    [HideInInspector]
    public EnemyCollision _collision;
    [HideInInspector]
    public BVAABB _aabb;
    [HideInInspector]
    public Vector3 _targetCollisionMin;
    [HideInInspector]
    public Vector3 _targetCollisionMax;
    [HideInInspector]
    public Vector3 _beamDir;
    public float _startHealth = 1f;
    public Damage _damage;
    public GameObject _despawnEffect;
    public GameObject _hurtEffect;

    public AudioClip _hurtSound;
    public AudioClip _deathSound;

    protected EnemyLifebar _lifeBar;
    protected float _health;
    protected bool _dead;

    [HideInInspector]
    public GravityBeam _currentBeam;
    [HideInInspector]
    public BurstBeam _currentBurstBeam;

    /// <summary>
    /// Beams touching the enemy this frame, and the same set kept in the order the enemy entered
    /// them.
    /// </summary>
    private List<GravityBeam> _beamsCurrent = new List<GravityBeam>();
    private List<GravityBeam> _beamsSorted = new List<GravityBeam>();
    public bool _gravityProof = false;
    public bool _invincible = false;

    public override void Start()
    {
        MM.Get._enemyManager.AddEnemy(this);
        
        _aabb = new BVAABB();
        _aabb._position = transform.position;
        _collision = new EnemyCollision(this.gameObject, _aabb);
        _targetCollisionMin = Vector3.zero;
        _targetCollisionMax = Vector3.zero;
        _health = _startHealth;

        FindLifebar();
    }

    /// <summary>
    /// Registers the listener and category on the CollisionBehavior of this object and on those of
    /// its children.
    /// </summary>
    protected void RegisterCollisionBehavior(ICollisionBehaviour icb, CollisionBehavior.Category cats)
    {
        CollisionBehavior cb = GetComponent<CollisionBehavior>();
        if (cb)
        {
            cb.RegisterListner(icb);
            cb._categoryFlag = cats;
        }

        foreach (CollisionBehavior c in GetComponentsInChildren<CollisionBehavior>())
        {
            c.RegisterListner(icb);
            c._categoryFlag = cats;
        }
    }

    public override void OnDestroy()
    {
        MM.Get._enemyManager.RemoveEnemy(this);
    }

    public virtual void SetStartupValues()
    {
        _currentBeam = null;
        _currentBurstBeam = null;
        if (_aabb != null)
        {
            _aabb._position = transform.position;
        }
    }

    public override void Update(){}

    public void CheckBeams(BoundingVolume boundingVolume)
    {
        if (_gravityProof)
        {
            return;
        }
        
        _beamsCurrent.Clear();
        foreach (GravityBeam gb in GravityBeam._ALL_BEAMS)
        {
            if (gb.IsInBeam(boundingVolume))
            {
                _beamsCurrent.Add(gb);
            }
        }

        // Newly entered beams are appended and beams that were left are removed, so _beamsSorted
        // keeps entry order across frames.
        foreach (GravityBeam gb in _beamsCurrent)
        {
            if (!_beamsSorted.Contains(gb))
            {
                _beamsSorted.Add(gb);
            }
        }

        for (int i = _beamsSorted.Count - 1; i >= 0; --i)
        {
            if (!_beamsCurrent.Contains(_beamsSorted[i]))
            {
                _beamsSorted.RemoveAt(i);
            }
        }

        GravityBeam previousGravityBeam = _currentBeam;
        _currentBeam = null;
        _beamDir = Vector3.zero;

        // The highest _typePriority wins, and ties go to the beam entered last, since only lower
        // priorities are skipped.
        int priority = -1;
        foreach(GravityBeam gb in _beamsSorted)
        {
            if (gb._typePriority < priority)
            {
                continue;
            }

            // A beam nearly opposite to last frame's beam is skipped (a dot product below -0.9; up
            // against down gives -1), so the enemy does not flip between opposing beams.
            if (previousGravityBeam != null && Vector3.Dot(previousGravityBeam._dir, gb._dir) < -0.9f)
            {
                continue;
            }

            _currentBeam = gb;
            _beamDir = gb._dir;
            priority = gb._typePriority;
        }

        _currentBurstBeam = null;
        // If several burst beams contain the enemy, the last one in _ALL_BEAMS wins.
        foreach (BurstBeam bb in BurstBeam._ALL_BEAMS)
        {
            if (bb.IsInBeam(boundingVolume))
            {
                _currentBurstBeam = bb;
            }
        }
    }

    /// <summary>
    /// Moves each collision edge toward its target by at most 3 units per second: at dt 0.1, an
    /// edge at -1 with a target of -2 moves to -1.3.
    /// </summary>
    protected void UpdateCollisionSize(float t, float dt)
    {
        Vector3 min = -_aabb._extents + _collision.GetOffset();
        Vector3 max = _aabb._extents + _collision.GetOffset();

        min.x = Mathf.Clamp(_targetCollisionMin.x, min.x - 3 * dt, min.x + 3 * dt);
        min.y = Mathf.Clamp(_targetCollisionMin.y, min.y - 3 * dt, min.y + 3 * dt);
        max.x = Mathf.Clamp(_targetCollisionMax.x, max.x - 3 * dt, max.x + 3 * dt);
        max.y = Mathf.Clamp(_targetCollisionMax.y, max.y - 3 * dt, max.y + 3 * dt);

        _collision.SetBounds(min, max);
    }

    public virtual void SetVisible(bool b)
    {
        Transform graphics = transform.FindChild("_Graphics");

        if (graphics)
        {
            graphics.gameObject.SetActiveRecursively(b);
        }
        else
        {
            Debug.LogError("SetVisible failed, please tell Alex! :) (" + gameObject.name + ")");
        }
    }


    public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        base.OnTouch(icb, args);

        if (icb is IDamageable)
        {
            IDamageable target = icb as IDamageable;
            // was bug, can't collide with ourself!
            if (args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage) && args._myCollisionBehavior._id != "outer")
            {
                // _onlyPlayer limits damage to player partners, and _ignorePlayer excludes any
                // PlayerBase.
                if (_damage._onlyPlayer && icb._type != CollisionBehavior.Type.player)
                {
                    return;
                }

                if (_damage._ignorePlayer && icb is PlayerBase)
                {
                    return;
                }

                target.TakeDamage(_damage);
                InflictDamage(target);
            }
        }
    }

    protected virtual void InflictDamage(IDamageable damagable) { }


    public override CollisionBehavior.Type _type
    {
        get { return CollisionBehavior.Type.enemy; }
    }

    /// <summary>
    /// The lifebar shows the health fraction and keeps its starting local position as its offset
    /// from this transform.
    /// </summary>
    public virtual void FindLifebar()
    {
        // Adds a lifebar almost anywhere
        _lifeBar = GetComponentInChildren<EnemyLifebar>();

        if (_lifeBar)
        {
            _lifeBar._value = _health / _startHealth;
            _lifeBar._parent = transform;
            _lifeBar._offset = _lifeBar.transform.localPosition;
        }
    }

    /// <summary>
    /// Invincibility lasts for time seconds; while it is set, TakeDamage and Kill do nothing.
    /// </summary>
    public void SetInvincible(float time)
    {
        StartCoroutine(Invicibility(time));
    }

    IEnumerator Invicibility(float time)
    {
        _invincible = true;
        yield return new WaitForSeconds(time);
        _invincible = false;
    }

    /// <summary>
    /// Health never drops below zero. The lifebar, hurt effect and hurt sound react only when
    /// health actually changed: 1.0 minus 0.4 shows 0.6, while zero damage shows nothing.
    /// </summary>
    public override void TakeDamage(Damage damage)
    {
        if (_invincible) { return; }
        
        float htb4 = _health;

        _health = Mathf.Max(_health - damage._amount, 0);

        if (_lifeBar && !Mathf.Approximately(_health, htb4))
        {
            _lifeBar._value = _health / _startHealth;
            _lifeBar.LightUp();
        }

        // Reaching zero calls Kill, whose _dead check makes any later hits have no effect.
        if (_health <= 0)
        {
            Kill();
        }
        else if (_health > 0 && !Mathf.Approximately(_health, htb4))
        {
            if (_hurtEffect)
            {
                GameObject go = MM.Get._prefabPoolManager.GetInstance(_hurtEffect, _aabb._position, Quaternion.identity);
                go.transform.parent = transform.parent;
            }


            if (_hurtSound)
            {
                AudioObject ao = MM.Get._audioManager.PlaySound(_hurtSound, false, _aabb._position);
                ao._immuneToMusicBox = true;
            }
        }
    }

    /// <summary>
    /// Runs the death sequence once. It marks the enemy dead, shows an empty lifebar, spawns the
    /// despawn effect and the death sound, and lets SpawnOnDestroy drop items at ItemOffset from
    /// the enemy's position. It then calls Destroy.
    /// </summary>
    public virtual void Kill()
    {
        if (_invincible) { return; }
        if (!_dead)
        {
            _dead = true;
            _health = 0;

            if(_lifeBar)
            {
                _lifeBar._value = _health / _startHealth;
                _lifeBar.LightUp();
                // Moving the lifebar to the parent keeps it in the scene after this object is
                // destroyed.
                _lifeBar.transform.parent = transform.parent;

                // So it will never be deactivated if a player respawns and stuff
                ActivationControl ac = _lifeBar.gameObject.AddComponent<ActivationControl>();
                ac._deactivateMonoBehavior = false;
                ac._deactivateAnimation = false;
            }

            if (_despawnEffect)
            {
                GameObject go = MM.Get._prefabPoolManager.GetInstance(_despawnEffect, _aabb._position, Quaternion.identity);
                go.transform.parent = transform.parent;
            }

            if (_deathSound)
            {
                AudioObject ao = MM.Get._audioManager.PlaySound(_deathSound, false, _aabb._position);
                ao._immuneToMusicBox = true;
            }

            SpawnOnDestroy sod = GetComponent<SpawnOnDestroy>();
            if (sod)
            {
                sod.OnDeath(_aabb._position + ItemOffset());
            }
            Destroy();
        }
    }

    /// <summary>
    /// Offset from the enemy's position where SpawnOnDestroy drops items; by default it is one unit
    /// along the enemy's up axis.
    /// </summary>
    public virtual Vector3 ItemOffset()
    {
        return transform.up;
    }

    public bool IsDead()
    {
        return _dead;
    }

    /// <summary>
    /// Overridable removal step, called at the end of Kill.
    /// </summary>
    public virtual void Destroy()
    {
        Destroy(gameObject);
    }
}
